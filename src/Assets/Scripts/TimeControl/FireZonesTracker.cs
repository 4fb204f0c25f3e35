/*
 * Keeps a list of area zones and answers whether an object lies in at least one of them. A zone
 * added twice stays listed until it is removed twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireZonesTracker : IFireZonesTracker
{
    List<AoeObject> fireZones = new List<AoeObject>();

    public void Track(AoeObject zone)
    {
        this.fireZones.Add(zone);
    }

    public void Untrack(AoeObject zone)
    {
        this.fireZones.Remove(zone);
    }

    public bool IsInAnyFireZone(IBounds obj)
    {
        // Returns at the first zone containing the object; with no tracked zones the loop is
        // skipped and the result is false.
        for (var i = 0; i < this.fireZones.Count; i++)
        {
            var zone = this.fireZones[i];

            if (zone.IsObjectInZone(obj) == true)
            {
                return true;
            }
        }

        return false;
    }
}
