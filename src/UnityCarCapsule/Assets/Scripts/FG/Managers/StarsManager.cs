/*
 * Tracks the stars road, a list of reward steps that unlock as the player's total mission stars
 * grow. The total is recomputed from mission data plus a cheat delta outside app store builds, and
 * it is not saved. Claimed progress and the compensation flag are the only persisted state. A step
 * can be claimed only when it is the first step above claimed progress that the player has
 * reached. Claiming gives its rewards and moves claimed progress up to its star count. Units that
 * are already owned are turned into coins or a shop box, both when a step is claimed through the
 * alternative reward and when compensation is paid out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SaveGame;
using UnityEngine;

public class StarsManager : CommonReader, ISaveable
{
    public static StarsManager Instance { get; }

    public List<StarsRoadConfig> RoadElements { get; } = new List<StarsRoadConfig>();

    public int ClaimedProgress { get; private set; }

    /// <summary>
    /// Stays null until CalcStars runs. NextToReach, CanClaim and OnStarsCalculated read .Value, so
    /// they need a prior calculation.
    /// </summary>
    public int? Stars { get; private set; }

    /// <summary>
    /// Stars that have been moved out of Stars for an animation and are handed back one at a time.
    /// </summary>
    public int FakeStars { get; private set; }

    /// <summary>
    /// Counts steps above claimed progress and at or below current stars. For example, with 10
    /// claimed and 25 stars, steps at 15 and 25 count but a step at 30 does not.
    /// </summary>
    public int StepsCountToClaim => RoadElements.Count(e => e.CanClaim);

    /// <summary>
    /// Takes the first claimable step in list order, so the list order set by LoadItems decides
    /// which step must be claimed next.
    /// </summary>
    public StarsRoadConfig NextToClaim => RoadElements.FirstOrDefault(e => e.CanClaim);

    public StarsRoadConfig NextToReach => RoadElements.FirstOrDefault(e => e.Stars > Stars.Value);

    public bool CompensationTaken { get; private set; }

    public event Action StarsChanged = () => { };

    public event Action ProgressClaimed = () => { };

    public int? StarsToUnlockUnit(CreatureTemplate.CreatureType creatureType)
    {
        // Returns the lowest star count of any step whose main or extra reward contains the unit,
        // or null if no step has it.
        IEnumerable<StarsRoadConfig> matching = RoadElements.Where(e =>
            e.MainReward.Units.Contains(creatureType) || e.ExtraReward.Units.Contains(creatureType));
        if (matching.Any())
        {
            return matching.Min(c => c.Stars);
        }
        return null;
    }

    public int? StarsToUnlockFeature(string featureId)
    {
        return RoadElements.FirstOrDefault(e =>
            e.MainReward.Features.Contains(featureId) || e.ExtraReward.Features.Contains(featureId))?.Stars;
    }

    public void CalcStars()
    {
        // Sums the stars of missions in visible sets only, so missions in hidden sets do not count
        // toward the road.
        var stars = MissionsStorage.Instance.AllMissionsData.Where(mission => MissionsStorage.Instance.GetMission(mission.Id).SetId <= SetManager.VisibleSetCount).Sum(mission => mission.Stars);
        if (!Game.IsAppStore)
        {
            stars += Settings.Instance.LocalSave.CheatStarsDelta;
        }
        // Events fire only on the first calculation or on a real change, so repeated calls with
        // the same total stay silent.
        if (!Stars.HasValue || Stars.Value != stars)
        {
            Stars = stars;
            StarsChanged();
            OnStarsCalculated();
        }
    }

    public void FakeAnimateStars(int amount)
    {
        // Moves the amount from Stars into FakeStars so the display can count it back up step by
        // step. While Stars is null, the nullable subtraction leaves it null.
        FakeStars += amount;
        Stars -= amount;
        StarsChanged();
    }

    public void FakeAnimateStarStep()
    {
        FakeStars--;
        Stars++;
        StarsChanged();
    }

    private void OnStarsCalculated()
    {
        // A total of three or fewer stars marks compensation as taken, so TakeCompensation is not
        // expected for such players.
        if (Stars.Value <= 3)
        {
            CompensationTaken = true;
        }
    }

    public void AddCheatStars(int starsToAdd)
    {
        // The delta is stored in local settings and then applied through a full recalculation.
        // CalcStars ignores it in app store builds.
        Settings.Instance.LocalSave.CheatStarsDelta += starsToAdd;
        CalcStars();
    }

    public QuestReward GetAlternativeReward(int configIndex)
    {
        // Returns null for an unknown index, for a step that fails validation (which also shows a
        // warning), or when the step's first main unit is not owned.
        var config = RoadElements.FirstOrDefault(c => c.ConfigIndex == configIndex);
        if (config == null)
        {
            return null;
        }
        if (!ValidateClaimProgress(config))
        {
            return null;
        }
        // Only the first main-reward unit is checked; if there is no unit, this yields the default
        // value, assumed here to be None.
        var unit = config.MainReward.Units.FirstOrDefault();
        if (unit != CreatureTemplate.CreatureType.None && UnitsManager.Instance.IsUnitOwned(unit))
        {
            var reward = new QuestReward();
            AddAlternativeUnitCostToReward(unit, reward);
            if (!reward.IsEmpty)
            {
                return reward;
            }
        }
        return null;
    }

    public StarsRoadConfig ClaimProgress(int configIndex, bool animate)
    {
        var config = RoadElements.FirstOrDefault(c => c.ConfigIndex == configIndex);
        if (config == null)
        {
            return null;
        }
        if (!ValidateClaimProgress(config))
        {
            return null;
        }
        // Gives a clone of each reward, so the step's configured rewards stay as they are. The
        // extra reward is given only when it is not empty.
        config.MainReward.Clone().Give(animate, true, DropManager.RandomSeed.StarsRoad);
        if (!config.ExtraReward.IsEmpty)
        {
            config.ExtraReward.Clone().Give(animate, true, DropManager.RandomSeed.StarsRoad);
        }
        // Claimed progress becomes the step's star count, which makes every step at or below it
        // unclaimable.
        DirectClaimProgress(config.Stars);
        return config;
    }

    public void DirectClaimProgress(int stars)
    {
        // Sets progress directly, with no validation and no reward.
        ClaimedProgress = stars;
        ProgressClaimed();
    }

    public void TakeCompensation()
    {
        if (!Stars.HasValue)
        {
            return;
        }
        // Pays out everything reached so far, features included, then marks compensation as taken
        // and moves claimed progress up to the current star total.
        GetCompensation(true).Give(true, true, DropManager.RandomSeed.Common);
        CompensationTaken = true;
        DirectClaimProgress(Stars.Value);
    }

    public QuestReward GetCompensation(bool withFeatures = false)
    {
        // Sums the main and extra rewards of every step at or below the current stars. The
        // nullable comparison matches no step while Stars is null, so the result is then empty.
        var reward = new QuestReward();
        foreach (var config in RoadElements)
        {
            if (config.Stars <= Stars)
            {
                var rewardElement = config.MainReward + config.ExtraReward;
                foreach (var boxCounterPair in rewardElement.Packs)
                {
                    // Packs and currencies are merged by key, so counts from several steps add up
                    // rather than overwrite each other.
                    if (!reward.Packs.ContainsKey(boxCounterPair.Key))
                    {
                        reward.Packs[boxCounterPair.Key] = 0;
                    }
                    reward.Packs[boxCounterPair.Key] += boxCounterPair.Value;
                }
                foreach (var curencyCountPair in rewardElement.Currencies)
                {
                    if (!reward.Currencies.ContainsKey(curencyCountPair.Key))
                    {
                        reward.Currencies[curencyCountPair.Key] = 0;
                    }
                    reward.Currencies[curencyCountPair.Key] += curencyCountPair.Value;
                }
                reward.Stamina += rewardElement.Stamina;
                if (rewardElement.Units.Any())
                {
                    foreach (var unit in rewardElement.Units)
                    {
                        // Ownership is checked at call time. An owned unit becomes coins or a box
                        // through AddAlternativeUnitCostToReward; any other unit is listed as a
                        // unit.
                        if (UnitsManager.Instance.IsUnitOwned(unit))
                        {
                            AddAlternativeUnitCostToReward(unit, reward);
                        }
                        else
                        {
                            reward.Units.Add(unit);
                        }
                    }
                }
                if (withFeatures && rewardElement.Features.Any())
                {
                    foreach (var feature in rewardElement.Features)
                    {
                        reward.Features.Add(feature);
                    }
                }
            }
        }
        return reward;
    }
    
    private bool ValidateClaimProgress(StarsRoadConfig config)
    {
        // Any step other than the next claimable one is rejected. The checks below choose the
        // warning in order: already claimed, not enough stars, then an earlier step still
        // unclaimed.
        if (NextToClaim != config)
        {
            var warningMessage = (string)null;
            if (config.Stars <= ClaimedProgress)
            {
                warningMessage = LocalizationManager.Instance.Get("menu.StarsRewardMenu.Warn.AlreadyReached");
            }
            else if (config.Stars > Stars)
            {
                warningMessage = string.Format(LocalizationManager.Instance.Get("menu.StarsRewardMenu.Warn.MoreStars"), config.Stars);
            }
            else if (NextToClaim != null && NextToClaim != config)
            {
                warningMessage = LocalizationManager.Instance.Get("menu.StarsRewardMenu.Warn.CollectPrevious");
            }
            if (string.IsNullOrEmpty(warningMessage))
            {
                // A rejected step that matches none of the warning cases is only logged and is not
                // shown to the player.
                Debug.LogWarning("Reward not ready for claim, but wasn't UI warning message");
            }
            else
            {
                WarningMessageManager.Instance.ShowMessage(warningMessage);
            }
            return false;
        }
        return true;
    }
    private void AddAlternativeUnitCostToReward(CreatureTemplate.CreatureType unit, QuestReward reward)
    {
        // An owned unit listed in the cost table adds its cost in coins. For example, 100 coins
        // plus h_judi becomes 250. A unit not in the table adds one Shop_Box1 instead.
        if (PreviousHumanCosts.TryGetValue(unit, out var cost))
        {
            if (reward.Currencies.ContainsKey(InGameCurrencies.Coins))
            {
                reward.Currencies[InGameCurrencies.Coins] += cost;
                return;
            }
            reward.Currencies[InGameCurrencies.Coins] = cost;
            return;
        }
        if (reward.Packs.ContainsKey(Shop.Box.Shop_Box1))
        {
            reward.Packs[Shop.Box.Shop_Box1]++;
            return;
        }
        reward.Packs[Shop.Box.Shop_Box1] = 1;
    }

    public override void ClearLoadedItems()
    {
        RoadElements.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // The first delegate builds a step from its index and values, and the second appends it,
        // so RoadElements keeps the order in which steps are parsed. Returns false when parsing
        // fails.
        if (!ParseIncrementValues(dict,
         delegate(int index, Dictionary<string, object> values)
          {
             return StarsRoadConfig.Parse(index, values);
          },
         delegate(StarsRoadConfig element)
          {
             RoadElements.Add(element);
          }))
        {
            return false;
        }
        return true;
    }

    public class StarsRoadConfig
    {
        public int ConfigIndex { get; private set; }

        public int Stars { get; private set; }

        public QuestReward MainReward { get; private set; }

        public QuestReward ExtraReward { get; private set; }

        public bool CanClaim
        {
            get
            {
                // A step can be claimed when claimed progress is below its stars and its stars are
                // at most the current total.
                if (StarsManager.Instance.ClaimedProgress < Stars)
                {
                    return Stars <= StarsManager.Instance.Stars.Value;
                }
                return false;
            }
        }

        public static StarsRoadConfig Parse(int index, Dictionary<string, object> values)
        {
            var config = new StarsRoadConfig
            {
                ConfigIndex = index,
                Stars = Convert.ToInt32(values["Stars"].ToString(), CultureInfo.InvariantCulture),
                MainReward = QuestReward.Parse(values["MainReward"].ToString()),
                ExtraReward = QuestReward.Parse(values.TryGetValue("ExtraReward", out var refText) ? refText.ToString() : string.Empty)
            };
            return config;
        }
    }
    static StarsManager()
    {
        // Coin values paid instead of already owned units. Any unit that is not listed falls back
        // to one shop box.
        Dictionary<CreatureTemplate.CreatureType, int> dictionary = new Dictionary<CreatureTemplate.CreatureType, int>();
        dictionary.Add(CreatureTemplate.CreatureType.item_barrel, 0);
        dictionary.Add(CreatureTemplate.CreatureType.h_farmer, 18);
        dictionary.Add(CreatureTemplate.CreatureType.h_builder, 90);
        dictionary.Add(CreatureTemplate.CreatureType.h_judi, 150);
        dictionary.Add(CreatureTemplate.CreatureType.h_chopper, 350);
        dictionary.Add(CreatureTemplate.CreatureType.h_jailerrifle, 1750);
        dictionary.Add(CreatureTemplate.CreatureType.h_charlotte, 850);
        PreviousHumanCosts = dictionary;
        Instance = new StarsManager();
    }
    private StarsManager() : base("StarsRoad_")
    {
    }
    private static readonly Dictionary<CreatureTemplate.CreatureType, int> PreviousHumanCosts;

    public void CleanupBeforeOnLoad()
    {
        // Resets to defaults before loading, because OnLoad reads only the server values and Stars
        // must be recalculated.
        ClaimedProgress = 0;
        CompensationTaken = false;
        Stars = null;
    }
    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    { 
        // Both values come from the server loader, with 0 and false as defaults when they are
        // absent.
        ClaimedProgress = loaderServer.LoadItem("StarsManager.StarsRoadProgress", 0); 
        CompensationTaken = loaderServer.LoadItem("StarsManager.CompensationTaken", false);
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Only non-default values are written; missing keys load back as the same defaults.
        if (ClaimedProgress != 0)
        {
            saverServer.SaveItem("StarsManager.StarsRoadProgress", ClaimedProgress);
        }
        if (CompensationTaken)
        {
            saverServer.SaveItem("StarsManager.CompensationTaken", CompensationTaken);
        }
    }
}
