using UnityEngine;

// A layer of a car's body: the parts and roof items of the layer are put under it and roll with it.
public class CarLayer : MonoBehaviour
{
    public enum LayerType
    {
        Back,
        Middle,
        Front,
    }

    [SerializeField] private LayerType type;

    public LayerType Type
    {
        get { return type; }
    }
}
