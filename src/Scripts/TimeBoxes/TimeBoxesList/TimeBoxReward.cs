/*
 * Maps player ranks to reward strings for one time box day and parses a rank's string into a
 * QuestReward on request. ValidateRewards checks that the table is complete and that every string
 * parses.
 */
using System;
using System.Collections.Generic;

public class TimeBoxReward
{
    public int Day { get; private set; }

    private SortedList<int, string> rewards;

    public TimeBoxReward(int day, SortedList<int, string> rewards)
    {
        Day = day;
        this.rewards = rewards;
    }

    public QuestReward ParseReward(int rank)
    {
        // An unknown rank throws, with the rank and day in the message.
        if (!rewards.ContainsKey(rank))
            throw new Exception(string.Format("Trying to get reward for invalid rank: {0}. TimeBox day: {1}.", rank, Day));
        return QuestReward.Parse(rewards[rank]);
    }

    public void ValidateRewards()
    {
        if (rewards.Count != RankStorage.Instance.MaxPlayerLevel)
            throw new Exception(string.Format("Invalid rewards count {0}, expected {1} for {2}", rewards.Count, RankStorage.Instance.MaxPlayerLevel, this));

        for (int i = 0; i < rewards.Count; i++)
        {
            
            // SortedList keys are in ascending order, so once the count is checked, key i must be
            // i + 1. For example, with MaxPlayerLevel 3 only keys 1, 2 and 3 pass.
            if (rewards.Keys[i] != i + 1)
                throw new Exception(string.Format("Invalid reward index {0}, expected {1} for {2}", rewards.Keys[i], i + 1, this));

            // The result is thrown away; the call runs Parse on every string during validation.
            QuestReward.Parse(rewards.Values[i]);
        }
    }
}
