/*
 * Reads PVP league settings from the config under the "pvp_" prefix. Leagues are read as league1,
 * league2 and so on until the first missing one, each giving a reward string for every RewardType
 * plus item-drop and season settings. A separate schedule entry supplies room and timing values,
 * with defaults. League numbers count from 1, and every query clamps the number into the loaded
 * range.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// PVP leagues from the config: rewards, in-battle drops, season resets and the schedule.
/// </summary>
public class PVPRewards : CommonReader
{
    public enum RewardType
    {
        SimpleReward,
        CoolReward,
        EndBattleReward,
        InBattleReward
    }

    private class LeagueInfo
    {
        /// <summary>
        /// Holds an entry for every RewardType, with an empty string when the config lacks it.
        /// </summary>
        public Dictionary<RewardType, string> Rewards = new Dictionary<RewardType, string>();
        public int MaxItems;
        public int Chance;
        public int SeasonReset;
    }

    private static PVPRewards instance = new PVPRewards();

    private List<LeagueInfo> leagues = new List<LeagueInfo>();

    private PVPRewards() : base("pvp_")
    {
    }

    public static PVPRewards Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The highest league number equals the number of leagues loaded.
    /// </summary>
    public int MaxLeague
    {
        get { return leagues.Count; }
    }

    public int InstaPromoteWins { get; private set; }

    public int RoomSize { get; private set; }

    public int PromotePlaces { get; private set; }

    public TimeSpan LeagueDuration { get; private set; }

    public int LeaguesPerSeason { get; private set; }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Leagues must be numbered without gaps: with league1, league2 and league4, only two are
        // loaded.
        for (int i = 1; ; i++)
        {
            var values = GetValues(dict, ItemPrefix + "league" + i, i == 1);
            if (values == null)
            {
                break;
            }

            var info = new LeagueInfo();
            foreach (RewardType type in Enum.GetValues(typeof(RewardType)))
            {
                info.Rewards[type] = (string)GetValue(values, type.ToString(), string.Empty);
            }
            info.MaxItems = Convert.ToInt32(GetValue(values, "MaxItems", 0));
            info.Chance = Convert.ToInt32(GetValue(values, "Chance", 0));
            info.SeasonReset = Convert.ToInt32(GetValue(values, "SeasonReset", 1));
            leagues.Add(info);
        }

        // Without a schedule entry every default applies: 5 wins, rooms of 10, 3 promote places,
        // 168 hours and 4 leagues per season.
        var schedule = GetValues(dict, ItemPrefix + "schedule") ?? new Dictionary<string, object>();
        InstaPromoteWins = Convert.ToInt32(GetValue(schedule, "InstaPromoteWins", 5));
        RoomSize = Convert.ToInt32(GetValue(schedule, "RoomSize", 10));
        PromotePlaces = Convert.ToInt32(GetValue(schedule, "PromotePlaces", 3));
        LeagueDuration = TimeSpan.FromHours(Convert.ToDouble(GetValue(schedule, "LeagueHours", 168)));
        LeaguesPerSeason = Convert.ToInt32(GetValue(schedule, "LeaguesPerSeason", 4));
        // Loading counts as successful only when at least one league was read.
        return leagues.Count > 0;
    }

    /// <summary>
    /// Clears only the leagues; the schedule values keep whatever was last loaded.
    /// </summary>
    public override void ClearLoadedItems()
    {
        leagues.Clear();
    }

    public QuestReward GetReward(RewardType type, int league)
    {
        // The reward string is parsed again on every call.
        return QuestReward.Parse(GetLeague(league).Rewards[type]);
    }

    public int GetMaxItemsNumber(int league)
    {
        return GetLeague(league).MaxItems;
    }

    public int GetChance(int league)
    {
        return GetLeague(league).Chance;
    }

    public int GetSeasonLeaguesReset(int league)
    {
        return GetLeague(league).SeasonReset;
    }

    private LeagueInfo GetLeague(int league)
    {
        // Out-of-range league numbers go to the nearest end: with 5 leagues, league 0 reads
        // leagues[0] and league 7 reads leagues[4].
        return leagues[UnityEngine.Mathf.Clamp(league, 1, leagues.Count) - 1];
    }
}
