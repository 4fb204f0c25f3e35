/*
 * Holds the unit types of one PvP spawn wave, parsed from a space-separated string, and sums their
 * water cost through the units manager.
 */
using System.Collections.Generic;
using System;

public class PVPSpawnWave
{
    private List<CreatureTemplate.CreatureType> units;

    public PVPSpawnWave(List<CreatureTemplate.CreatureType> units)
    {
        this.units = units;
    }

    public int Count
    {
        get { return units.Count; }
    }

    public IEnumerable<CreatureTemplate.CreatureType> Units
    {
        get { return units; }
    }

    /// <summary>
    /// Recomputed on every read by adding the Water part of each unit's cost: two units costing 3
    /// and 5 water give 8, and an empty wave gives 0.
    /// </summary>
    public int Cost
    {
        get
        {
            UnitsManager unitsManager = UnitsManager.Instance;
            int water = 0;
            foreach (CreatureTemplate.CreatureType unit in Units)
            {
                int cost = unitsManager.GetUnitCost(unit).Water;
                water += cost;
            }
            return water;
        }
    }

    public static PVPSpawnWave FromString(string s)
    {
        var sUnits = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        List<CreatureTemplate.CreatureType> list = new List<CreatureTemplate.CreatureType>();

        foreach (string sUnit in sUnits)
        {
            CreatureTemplate.CreatureType unit;
            // Tokens that fail to parse or are not human units are silently dropped, so the wave
            // can be shorter than the token count or empty.
            if (CreatureTemplate.ParseUnit(sUnit, out unit, true)
                && UnitsManager.IsHumanPerson(unit))
            {
                list.Add(unit);
            }
        }
        PVPSpawnWave wave = new PVPSpawnWave(list);
        return wave;
    }
}
