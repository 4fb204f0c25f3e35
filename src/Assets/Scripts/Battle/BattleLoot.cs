using UnityEngine;

// What a battle gives: the loot picked up on the road and, after a won mission, its reward.
public class BattleLoot
{
    public enum InBattleItemType
    {
        Coins,
        Fuel,
        Water,
        Rage,
        XmasBox
    }

    public BattleLoot()
    {
        ActualMissionItemsReward = new QuestReward();
    }

    public QuestReward ActualMissionItemsReward { get; private set; }

    // The mission's reward with the possible items that dropped this time; given at once, its items shown on the road.
    public void GiveMissionReward(MissionInfo mission)
    {
        QuestReward reward = mission.Reward.Clone();
        foreach (var possibleItem in mission.PossibleItems)
        {
            if (Random.Range(0, 100) >= possibleItem.Value)
            {
                continue;
            }

            CollectableItem item = ItemStorage.Instance.GetAbstractItem(possibleItem.Key);
            int count;
            reward.Items.TryGetValue(item, out count);
            reward.Items[item] = count + 1;
        }

        reward.Resolve(DropManager.RandomSeed.Common);
        reward.Give(false, true);
        ActualMissionItemsReward = reward;
    }
}
