/*
 * Collects numbered reward entries from configuration and passes them to the weekly event reward
 * storage once loading finishes. LoadItems looks up keys "1", "2" and so on under the reader's
 * prefix until one is missing, and queues each entry in a pending list. The loader's Loaded event
 * then hands every queued entry to AddReward. ClearLoadedItems empties both the storage and the
 * queue.
 */
using System.Collections.Generic;

public class WeeklyEventRewardsDataReader : CommonReader
{
    private static WeeklyEventRewardsDataReader instance = new WeeklyEventRewardsDataReader();
    private List<Dictionary<string, object>> hackRewardList = new List<Dictionary<string, object>>();

    public static WeeklyEventRewardsDataReader Instance
    {
        get { return instance; }
    }

    public WeeklyEventRewardsDataReader() : base("weeklyEventReward_")
    {
        ConfigAndDateLoader.Instance.Loaded += Instance_Loaded;
    }

    private void Instance_Loaded()
    {
        foreach (var item in hackRewardList)
        {
            WeeklyEventManager.EventRewards.AddReward(item);
        }
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int counter = 0;

        while (true)
        {
            ++counter;
            var variation = GetPrefixedValue(dict, counter.ToString()) as Dictionary<string, object>;
            if (variation == null)
            {
                break;
            }

            hackRewardList.Add(variation);
        }

        // counter is incremented before the first lookup, so it is at least 1 here and the result
        // is true even when key "1" was missing.
        return counter != 0;
    }

    public override void ClearLoadedItems()
    {
        WeeklyEventManager.EventRewards.Clear();

        hackRewardList.Clear();
    }
}
