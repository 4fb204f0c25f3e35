/*
 * A part slot set up in the inspector, with a numeric id and a CarPartCategory, both read-only at
 * runtime.
 */
using UnityEngine;

public class CarPartSlot : MonoBehaviour
{
    [SerializeField]
    private int id;
    [SerializeField]
    private CarPartCategory category;

    public int Id
    {
        get { return id; }
    }

    public CarPartCategory Category
    {
        get { return category; }
    }
}
