using System.Collections.Generic;
using PRILEVIO.WeeklyEvent.ConfigReaders;

// The personal rewards of each weekly event type by the score that earns them, as the weekly events' config gives them:
// a loot box for the personal score of the common events, the listed rewards of the Xmas event.
public class PersonalWeeklyEventRewardsMgr
{
    private const string LootBoxReward = "Shop_Box1 1";

    private static readonly PersonalWeeklyEventRewardsMgr instance = new PersonalWeeklyEventRewardsMgr();

    public static PersonalWeeklyEventRewardsMgr Instance
    {
        get { return instance; }
    }

    public Dictionary<WeeklyEvent.EventTypes, SortedDictionary<int, RangedPersonalReward>> Rewards
    {
        get
        {
            GeneralReader config = WeeklyEventManager.Config;
            var rewards = new Dictionary<WeeklyEvent.EventTypes, SortedDictionary<int, RangedPersonalReward>>
            {
                { WeeklyEvent.EventTypes.CornFarm, CreateLootBoxReward(config.CornFarm.PersonalScoreForLootBox) },
                { WeeklyEvent.EventTypes.WallMart, CreateLootBoxReward(config.WallMart.PersonalScoreForLootBox) },
                { WeeklyEvent.EventTypes.Rage, CreateLootBoxReward(config.Rage.PersonalScoreForLootBox) },
                { WeeklyEvent.EventTypes.Xmas, new SortedDictionary<int, RangedPersonalReward>() }
            };

            foreach (var reward in config.Xmas.PersonalRewards)
            {
                rewards[WeeklyEvent.EventTypes.Xmas][reward.Score] = reward;
            }

            return rewards;
        }
    }

    private static SortedDictionary<int, RangedPersonalReward> CreateLootBoxReward(int score)
    {
        var reward = RangedPersonalReward.Create(new Dictionary<string, object> { { "Score", score }, { "Reward", LootBoxReward } });
        return new SortedDictionary<int, RangedPersonalReward> { { score, reward } };
    }
}
