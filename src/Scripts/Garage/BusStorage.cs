/*
 * Finds a bus model by CarId with a linear scan and returns the first match. If none matches, it
 * logs a warning and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class BusStorage : MonoBehaviour
{
    [SerializeField]
    private List<BusModel> busCollection;

    public BusModel GetModel(CarId id)
    {
        foreach (BusModel busModel in busCollection)
        {
            if (busModel.Id == id)
                return busModel;
        }
        Debug.LogWarning("Bus not found! " + id);
        return null;
    }
}
