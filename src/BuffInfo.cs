/*
 * Holds one buff type's values per rank, as one list for each RankDependentType, indexed by buff
 * level; a list that was never set reads as zero.
 */
using System;
using System.Collections.Generic;

public class BuffInfo
{
    private List<float>[] rankDependentValues;
    private float coeff;

    public BuffInfo(BuffManager.Type buffType)
    {
        // Two slots, so only RankDependentType values that cast to 0 or 1 fit.
        rankDependentValues = new List<float>[2];
        BuffType = buffType;
    }

    public float Coeff { 
        // A stored value of 25 at the manager's current level gives 1 + 25 / 100 = 1.25, and an
        // unset list gives 1.
        get { return 1 + GetRankDependentValue(BuffManager.RankDependentType.Value, BuffManager.Instance.Level) / 100;  }  }

    public BuffManager.Type BuffType { get; private set; }

    public float GetRankDependentValue(BuffManager.RankDependentType type, int buffLevel)
    {
        List<float> values = rankDependentValues[(int)type];
        if (values == null)
        {
            return 0;
        }
        // A level past the end of the list throws ArgumentOutOfRangeException.
        return values[buffLevel];
    }

    public void SetRankDependentValues(BuffManager.RankDependentType buffValue, List<float> values)
    {
        rankDependentValues[(int)buffValue] = values;
    }

}
