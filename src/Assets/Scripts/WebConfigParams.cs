/*
 * LoadItems reads every tuning value on each config load, mostly as integers that default to 0.
 * Strings default to empty, floats tolerate a decimal comma, and durations are given in seconds.
 * ComingSoonSets is parsed into a list of numbers. Loading reports success unconditionally, and
 * ClearLoadedItems resets only ComingSoonSets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// The game's tuning values (stamina, video rewards, unlocks, prices), read from the config keys "param_*".
public class WebConfigParams : CommonReader
{
    /// <summary>
    /// Built once when the type initializes; the private constructor keeps it the only one.
    /// </summary>
    private static WebConfigParams instance = new WebConfigParams();

    /// <summary>
    /// The prefix is handed to CommonReader, and each key below is looked up with it.
    /// </summary>
    private WebConfigParams() : base("param_")
    {
    }

    public static WebConfigParams Instance
    {
        get { return instance; }
    }

    public int MaxStamina { get; private set; }
    public float StaminaMinutesToGain { get; private set; }
    public int StaminaSpendBattle { get; private set; }
    public int StaminaSpendSideBattle { get; private set; }
    public int StaminaSpendTile { get; private set; }
    public int StaminaPerFacebookRequest { get; private set; }
    public int StaminaSellerPricePerOne { get; private set; }
    public int VideoLowStamina { get; private set; }
    public string VideoStaminaReward { get; private set; }
    public string VideoRewardFirstVictory { get; private set; }
    public string VideoRewardFirstThreeStars { get; private set; }
    public int VideoUnlockStars { get; private set; }
    public string VideoCoinsReward { get; private set; }
    public string VideoCoinsRewardBonus { get; private set; }
    public TimeSpan VideoCoinsCooldown { get; private set; }
    public int VideoCoinsMaxRewardsInARow { get; private set; }
    public int VideoBoxCountView { get; private set; }
    public TimeSpan VideoBoxCooldown { get; private set; }
    public TimeSpan CrossPromoDA_Cooldown { get; private set; }
    public int CrossPromoDA_Stars { get; private set; }
    public int TimeBoxesUnlockStars { get; private set; }
    public int TimeBoxesRefundAmountPerDay { get; private set; }
    public float SpinsRestoreMinutes { get; private set; }
    public int SpinsRestoreAmount { get; private set; }
    public int RouletteUnlockStrars { get; private set; }
    public int BuffUnlockStars { get; private set; }
    public int ValuePacksMinRank { get; private set; }
    public int RankToUnlockUnitReset { get; private set; }
    public int UnitResetPrice { get; private set; }
    public int CraftCostCommonItem { get; private set; }
    public int CraftCostRareItem { get; private set; }
    public TimeSpan WeeklyEventSoonToBeCompleted { get; private set; }
    public int AdWeightUnityAds { get; private set; }
    public int AdBreakVictories { get; private set; }
    public TimeSpan AdBreakCooldown { get; private set; }
    public float WebConfigABTestChance { get; private set; }
    public IdList ComingSoonSets { get; private set; }

    public class IdList
    {
        /// <summary>
        /// Parses space-separated numbers: "3 17  42" gives [3, 17, 42], because repeated spaces
        /// are skipped. An empty string gives an empty list, and any token that isn't an integer
        /// makes int.Parse throw.
        /// </summary>
        public IdList(string ids)
        {
            IDs = ids.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        public List<int> IDs { get; private set; }
    }

    public override void ClearLoadedItems()
    {
        // Only this list is reset; the other values keep their last loaded settings until the next
        // LoadItems.
        ComingSoonSets = null;
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        MaxStamina = GetPrefixedIntValue(dict, "MaxStamina", 0);
        StaminaMinutesToGain = GetFloat(dict, "StaminaMinutesToGain");
        StaminaSpendBattle = GetPrefixedIntValue(dict, "StaminaSpendBattle", 0);
        StaminaSpendSideBattle = GetPrefixedIntValue(dict, "StaminaSpendSideBattle", 0);
        StaminaSpendTile = GetPrefixedIntValue(dict, "StaminaSpendTile", 0);
        StaminaPerFacebookRequest = GetPrefixedIntValue(dict, "StaminaPerFacebookRequest", 0);
        StaminaSellerPricePerOne = GetPrefixedIntValue(dict, "StaminaSellerPricePerOne", 0);
        VideoLowStamina = GetPrefixedIntValue(dict, "VideoLowStamina", 0);
        VideoStaminaReward = GetString(dict, "VideoStaminaReward");
        VideoRewardFirstVictory = GetString(dict, "VideoRewardFirstVictory");
        VideoRewardFirstThreeStars = GetString(dict, "VideoRewardFirstThreeStars");
        VideoUnlockStars = GetPrefixedIntValue(dict, "VideoUnlockStars", 0);
        VideoCoinsReward = GetString(dict, "VideoCoinsReward");
        VideoCoinsRewardBonus = GetString(dict, "VideoCoinsRewardBonus");
        // Given in seconds, so a value of 90 becomes one and a half minutes.
        VideoCoinsCooldown = GetSeconds(dict, "VideoCoinsCooldown");
        VideoCoinsMaxRewardsInARow = GetPrefixedIntValue(dict, "VideoCoinsMaxRewardsInARow", 0);
        VideoBoxCountView = GetPrefixedIntValue(dict, "VideoBoxCountView", 0);
        VideoBoxCooldown = GetSeconds(dict, "VideoBoxCooldown");
        CrossPromoDA_Cooldown = GetSeconds(dict, "CrossPromoDA_Cooldown");
        CrossPromoDA_Stars = GetPrefixedIntValue(dict, "CrossPromoDA_Stars", 0);
        TimeBoxesUnlockStars = GetPrefixedIntValue(dict, "TimeBoxesUnlockStars", 0);
        TimeBoxesRefundAmountPerDay = GetPrefixedIntValue(dict, "TimeBoxesRefundAmountPerDay", 0);
        SpinsRestoreMinutes = GetFloat(dict, "SpinsRestoreMinutes");
        SpinsRestoreAmount = GetPrefixedIntValue(dict, "SpinsRestoreAmount", 0);
        RouletteUnlockStrars = GetPrefixedIntValue(dict, "RouletteUnlockStars", 0);
        BuffUnlockStars = GetPrefixedIntValue(dict, "BuffUnlockStars", 0);
        ValuePacksMinRank = GetPrefixedIntValue(dict, "ValuePacksMinRank", 0);
        RankToUnlockUnitReset = GetPrefixedIntValue(dict, "RankToUnlockUnitReset", 0);
        UnitResetPrice = GetPrefixedIntValue(dict, "UnitResetPrice", 0);
        CraftCostCommonItem = GetPrefixedIntValue(dict, "CraftCostCommonItem", 0);
        CraftCostRareItem = GetPrefixedIntValue(dict, "CraftCostRareItem", 0);
        WeeklyEventSoonToBeCompleted = GetSeconds(dict, "WeeklyEventSoonToBeCompleted");
        AdWeightUnityAds = GetPrefixedIntValue(dict, "AdWeightUnityAds", 0);
        AdBreakVictories = GetPrefixedIntValue(dict, "AdBreakVictories", 0);
        AdBreakCooldown = GetSeconds(dict, "AdBreakCooldown");
        WebConfigABTestChance = GetFloat(dict, "WebConfigABTestChance");
        // A missing key reaches IdList as an empty string and so yields an empty list.
        ComingSoonSets = new IdList(GetString(dict, "ComingSoonSets"));
        // Success is reported whether or not the keys were present.
        return true;
    }

    private string GetString(Dictionary<string, object> dict, string key)
    {
        // The default passed is string.Empty, so the caller receives a string rather than null for
        // that case.
        return GetPrefixedValue(dict, key, string.Empty).ToString();
    }

    private float GetFloat(Dictionary<string, object> dict, string key)
    {
        // "1,5" becomes "1.5" and parses as 1.5 under the invariant culture, whatever the device
        // locale; the default 0 parses as 0.
        return float.Parse(GetPrefixedValue(dict, key, 0).ToString().Replace(",", "."), CultureInfo.InvariantCulture);
    }

    private TimeSpan GetSeconds(Dictionary<string, object> dict, string key)
    {
        // Fractional seconds are allowed: "0.5" gives half a second.
        return TimeSpan.FromSeconds(GetFloat(dict, key));
    }
}
