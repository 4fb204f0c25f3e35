using System;
using System.Collections.Generic;
using System.Linq;

// The features that open with progress (sets, seller, time boxes, quests, PVP, weekly events): their ids in rewards
// and the events that ask their views to check whether they are still locked.
public class FeaturesLocker
{
    public enum FeatureTypes
    {
        None,
        Set,
        WeeklyEvent,
        TimeBoxes,
        Seller,
        Quest,
        PVP
    }

    private const string SetFeaturePrefix = "set_";

    private static FeaturesLocker instance = new FeaturesLocker();

    private FeaturesLocker()
    {
        RequireCheckLocking = Enum.GetValues(typeof(FeatureTypes)).Cast<FeatureTypes>().ToDictionary(t => t, t => new Action(() => { }));
        MissionsStorage.Instance.TotalEarnedStarsChanged += (oldStars, newStars) => RaiseRequireCheckLocking();
        RankStorage.Instance.LevelGained += RaiseRequireCheckLocking;
    }

    public static FeaturesLocker Instance
    {
        get { return instance; }
    }

    public Dictionary<FeatureTypes, Action> RequireCheckLocking { get; private set; }

    public static int GetSetFromFeatureId(string featureId)
    {
        return int.Parse(featureId.Substring(SetFeaturePrefix.Length));
    }

    public FeatureTypes GetTypeByID(string featureId)
    {
        if (featureId.StartsWith(SetFeaturePrefix, StringComparison.OrdinalIgnoreCase))
            return FeatureTypes.Set;

        FeatureTypes type;
        return Enum.TryParse(featureId, true, out type) ? type : FeatureTypes.None;
    }

    private void RaiseRequireCheckLocking()
    {
        foreach (var check in RequireCheckLocking.Values.ToList())
            check();
    }
}
