/*
 * Holds an offer's discount percentage, converts it to a fraction, and applies that fraction to
 * integer costs.
 */
using UnityEngine;
using System;

public class DiscountInfo
{
    private float multiplier;

    /// <summary>
    /// Only 0 to 100 passes the check, because 150 gives 1.5 and throws. Percent is assigned before
    /// the check, but a throw leaves no object behind.
    /// </summary>
    public DiscountInfo(int percent)
    {
        Percent = percent;

        var multi = percent * 0.01f;

        if (multi < 0 || multi > 1.0f)
            throw new Exception("Invalid multiplier detected for discount info: " + multi);

        multiplier = multi;
    }

    public int Percent
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns the cost scaled by the fraction and rounded, so cost 7 at 30 percent gives 2.1,
    /// which rounds to 2.
    /// </summary>
    public int Apply(int cost)
    {
        if (cost < 0)
            throw new Exception("Invalid cost detected while applying discount: " + cost);

        return Mathf.RoundToInt(cost * multiplier);
    }

    /// <summary>
    /// A percent of 30 prints as -30%.
    /// </summary>
    public override string ToString()
    {
        return string.Format("-{0}%", Percent);
    }
}
