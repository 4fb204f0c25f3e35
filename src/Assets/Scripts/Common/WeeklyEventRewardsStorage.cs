/*
 * Holds parsed weekly event rewards and looks up the reward for a ranking position. AddReward
 * parses each raw entry's "Range" and "Reward" strings into a WeeklyEventReward. GetReward returns
 * a clone of the first reward whose range contains the position, or null if none does. The
 * read-only view only exists after the config loader raises Loaded, so Rewards is null before
 * then. Disposing unsubscribes from that event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

public class WeeklyEventRewardsStorage : IDisposable
{
    private List<WeeklyEventReward> rewards = new List<WeeklyEventReward>();

    private ReadOnlyCollection<WeeklyEventReward> readOnlyRewards;

    public WeeklyEventRewardsStorage()
    {
        ConfigAndDateLoader.Instance.Loaded += Instance_Loaded;
    }

    public ReadOnlyCollection<WeeklyEventReward> Rewards
    {
        get { return readOnlyRewards; }
    }

    private void Instance_Loaded()
    {
        readOnlyRewards = new ReadOnlyCollection<WeeklyEventReward>(rewards);
    }

    public void AddReward(Dictionary<string, object> rewardEntry)
    {
        var reward = WeeklyEventReward.Parse(
            rewardEntry["Range"].ToString(),
            rewardEntry["Reward"].ToString());
        rewards.Add(reward);
    }

    public QuestReward GetReward(int position)
    {
        // Ranges are tested in the order entries were added, so if two ranges overlap the earlier
        // entry wins.
        var weeklyEventReward = rewards.FirstOrDefault(x => x.PositionsForReward.IsValueInRange(position));
        if (weeklyEventReward == null)
        {
            return null;
        }

        return weeklyEventReward.Reward.Clone();
    }

    public void Clear()
    {
        rewards.Clear();
    }

    #region IDisposable implementation

    void IDisposable.Dispose()
    {
        ConfigAndDateLoader.Instance.Loaded -= Instance_Loaded;
    }

    #endregion
}
