/*
 * Simulates the PVP server on the device: it builds a room of bot rivals for the current league
 * period, tracks their scores and the player's, and answers IPVPServerSide calls by invoking the
 * callback at once. GetLeagueData and the two Start methods first run RefreshRoom. It detects a
 * new league period from PVPScheduler, applies promotion or the season reset, and rebuilds the
 * room through CreateRoom and FillTeam. Bots are seeded from the league and the period end, so the
 * same league and period rebuild the same room. Fight results arrive through the Post methods, and
 * every field round-trips through the local saver.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

#endregion

/// <summary>
/// Server-side PVP contract: queries and deck saving answer through callbacks, while the Post
/// methods only report fight outcomes.
/// </summary>
public interface IPVPServerSide
{
    void GetLeagueData(Action<PVPPlayer[], int, int> callback);

    void GetReward(Action<QuestReward> callback);

    void SaveDeck(System.Collections.Generic.List<CreatureTemplate.CreatureType> units,
        System.Collections.Generic.List<UnitUpgradeManager.BonusBattle> bonuses, System.Collections.Generic.List<int> positions,
        Action<PVPPlayer[], int, int> callback);

    void StartSingleFightBattle(string rivalGcid,
        PVPServerStub.Action<bool, System.Collections.Generic.List<CreatureTemplate.CreatureType>, System.Collections.Generic.List<UnitUpgradeManager.BonusBattle>,
            System.Collections.Generic.List<int>, System.Collections.Generic.List<int>> callback);

    void PostSingleFightBattle(string rivalGcid, bool win);

    void StartMultiFightBattle(Action<bool, System.Collections.Generic.Dictionary<string, PVPPlayerTeamView>> callback);

    void PostMultiFightBattle(System.Collections.Generic.Dictionary<string, bool> wins);
}

/// <summary>
/// The PVP server of this machine: keeps the player's room of rivals, their scores and teams, and the player's deck.
/// </summary>
public class PVPServerStub : IPVPServerSide, SaveGame.ISaveable
{
    /// <summary>
    /// Five-argument callback shape used by StartSingleFightBattle: success flag, then the rival's
    /// units, bonuses, positions and levels.
    /// </summary>
    public delegate void Action<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

    private const string SavePrefix = "PVPServerStub.";
    /// <summary>
    /// Number of deck cells a bot team can occupy; FillTeam shuffles indices 0 to 15 to place
    /// units.
    /// </summary>
    private const int DeckCellsCount = 16;
    /// <summary>
    /// Water budget per bot team; FillTeam skips any unit whose cost exceeds what remains.
    /// </summary>
    private const int MaxWater = 100;

    private static readonly string[] BotNicks =
    {
        "Sarge", "Doc", "Hammer", "Rookie", "Viper", "Ghost", "Tank", "Bishop", "Ranger", "Moose", "Patch", "Duke"
    };

    /// <summary>
    /// Shared instance created by the static field initializer.
    /// </summary>
    private static PVPServerStub instance = new PVPServerStub();

    /// <summary>
    /// Current league, starting at 1; it rises by promotion up to PVPRewards.MaxLeague and is
    /// remapped when a season ends.
    /// </summary>
    private int league = 1;
    private int myScore;
    /// <summary>
    /// End of the league period the current room belongs to; MinValue means no room exists yet, so
    /// RefreshRoom skips promotion on its first run.
    /// </summary>
    private DateTime roomEnds = DateTime.MinValue;
    /// <summary>
    /// Season end captured with the room; once a room's end reaches it, the next refresh resets the
    /// league instead of promoting.
    /// </summary>
    private DateTime seasonEnds = DateTime.MinValue;
    /// <summary>
    /// Bots of the current room; the player is not in this list.
    /// </summary>
    private List<Regiment.Rival> rivals = new List<Regiment.Rival>();
    /// <summary>
    /// Deck stored by SaveDeck; while it is null, both Start methods report failure.
    /// </summary>
    private PVPPlayerTeamView myTeam;

    public static PVPServerStub Instance
    {
        get { return instance; }
    }

    public void GetLeagueData(Action<PVPPlayer[], int, int> callback)
    {
        RefreshRoom();
        // The player joins the ranking as an extra entry with an empty Gcid, which never equals a
        // bot Gcid.
        var me = new Regiment.Rival { Nick = Settings.Instance.PlayerName, Score = myScore, Gcid = string.Empty };
        // OrderByDescending is stable and the player is appended last, so on a tied score the
        // player ranks below the tied bots: bot scores 2, 1, 0 with myScore 1 put the player at
        // position 3.
        var ordered = rivals.Concat(new[] { me }).OrderByDescending(r => r.Score).ToList();
        var players = ordered.Select((r, i) => new PVPPlayer(i + 1, r.Nick, r.Score, r.DefeatedByMe, r.Gcid)).ToArray();
        // Callback gets the ranked players, the player's 1-based position and the current league.
        callback(players, ordered.IndexOf(me) + 1, league);
    }

    public void GetReward(Action<QuestReward> callback)
    {
        // The reward depends only on the current league; this call does not refresh the room.
        callback(PVPRewards.Instance.GetReward(PVPRewards.RewardType.SimpleReward, league));
    }

    public void SaveDeck(List<CreatureTemplate.CreatureType> units, List<UnitUpgradeManager.BonusBattle> bonuses, List<int> positions,
        Action<PVPPlayer[], int, int> callback)
    {
        // Only the latest deck is kept, and the answer is the refreshed league table from
        // GetLeagueData.
        myTeam = new PVPPlayerTeamView { Units = units, Bonuses = bonuses, Positions = positions };
        GetLeagueData(callback);
    }

    public void StartSingleFightBattle(string rivalGcid,
        Action<bool, List<CreatureTemplate.CreatureType>, List<UnitUpgradeManager.BonusBattle>, List<int>, List<int>> callback)
    {
        RefreshRoom();
        var rival = rivals.FirstOrDefault(r => r.Gcid == rivalGcid);
        // A Gcid not in the current room, for instance one from a room that RefreshRoom replaced,
        // or no saved deck fails the start with every list null.
        if (rival == null || myTeam == null)
        {
            callback(false, null, null, null, null);
            return;
        }

        callback(true, rival.Team.Units, rival.Team.Bonuses, rival.Team.Positions, rival.Team.Levels);
    }

    public void PostSingleFightBattle(string rivalGcid, bool win)
    {
        // Unknown Gcids are ignored; unlike the Start methods, this does not refresh the room
        // first.
        var rival = rivals.FirstOrDefault(r => r.Gcid == rivalGcid);
        if (rival == null)
        {
            return;
        }

        // Each loss raises the bot's score by one, while a win credits the player only once per
        // bot through DefeatedByMe, so beating the same bot again adds nothing.
        if (!win)
        {
            rival.Score++;
        }
        else if (!rival.DefeatedByMe)
        {
            rival.DefeatedByMe = true;
            myScore++;
        }
    }

    public void StartMultiFightBattle(Action<bool, Dictionary<string, PVPPlayerTeamView>> callback)
    {
        RefreshRoom();
        if (rivals.Count == 0 || myTeam == null)
        {
            callback(false, null);
            return;
        }

        // Every bot's team is returned, keyed by its Gcid.
        callback(true, rivals.OrderByDescending(r => r.Score).ToDictionary(r => r.Gcid, r => r.Team));
    }

    public void PostMultiFightBattle(Dictionary<string, bool> wins)
    {
        foreach (var win in wins)
        {
            PostSingleFightBattle(win.Key, win.Value);
        }

        // Enough wins in one multi fight promote at once, capped at MaxLeague; the room is then
        // rebuilt for the new league within the same period, which resets myScore and replaces
        // every bot.
        if (wins.Count(w => w.Value) >= PVPRewards.Instance.InstaPromoteWins && league < PVPRewards.Instance.MaxLeague)
        {
            league++;
            CreateRoom();
        }
    }

    private void RefreshRoom()
    {
        // The room is tied to the scheduler's current league end; an unchanged end means the room
        // stays.
        var leagueEndsAt = PVPScheduler.Instance.LeagueEndsAt;
        if (roomEnds == leagueEndsAt)
        {
            return;
        }

        if (roomEnds != DateTime.MinValue)
        {
            // Place counts only bots with a strictly higher score, so ties go to the player: bot
            // scores 3, 2, 2 with myScore 2 give place 2.
            int place = rivals.Count(r => r.Score > myScore) + 1;
            // A finished season takes precedence over promotion, and the league is mapped through
            // GetSeasonLeaguesReset.
            if (roomEnds >= seasonEnds)
            {
                league = PVPRewards.Instance.GetSeasonLeaguesReset(league);
            }
            else if (place <= PVPRewards.Instance.PromotePlaces && league < PVPRewards.Instance.MaxLeague)
            {
                league++;
            }
        }

        // Period ends are stored before CreateRoom because the bot seed and Gcids are built from
        // roomEnds.
        roomEnds = leagueEndsAt;
        seasonEnds = PVPScheduler.Instance.SeasonEndsAt;
        CreateRoom();
    }

    private void CreateRoom()
    {
        // The seed is (league * 397) XOR the period-end timestamp, since * binds tighter than ^,
        // so the same league and period rebuild identical bots, names and teams.
        var random = new System.Random(league * 397 ^ TimeUtils.ConvertToUnixTimestamp(roomEnds));
        var units = UnitsManager.Instance.UnitsAvailableForPVP.ToList();
        // A new room restarts the player's score at zero.
        myScore = 0;
        rivals.Clear();
        // Starting at 1 gives RoomSize - 1 bots, leaving the last seat for the player; i also
        // numbers each Gcid.
        for (int i = 1; i < PVPRewards.Instance.RoomSize; i++)
        {
            // Each bot gets a random nickname with a suffix from 10 to 99 and a starting score of
            // 0, 1 or 2.
            var rival = new Regiment.Rival
            {
                Gcid = string.Format("bot_{0}_{1}_{2}", league, TimeUtils.ConvertToUnixTimestamp(roomEnds), i),
                Nick = BotNicks[random.Next(BotNicks.Length)] + random.Next(10, 100),
                Score = random.Next(0, 3)
            };
            FillTeam(rival.Team, units, random);
            rivals.Add(rival);
        }
    }

    private void FillTeam(PVPPlayerTeamView team, List<CreatureTemplate.CreatureType> units, System.Random random)
    {
        // Shuffled cell indices; taking them in order gives each unit a distinct position.
        var cells = Enumerable.Range(0, DeckCellsCount).OrderBy(c => random.Next()).ToList();
        int water = MaxWater;
        // Integer division: leagues 1, 2, 3, 4 give levels 1, 1, 2, 3, and the level also sets the
        // stat bonuses below.
        int level = 1 + league / 2;
        foreach (var unit in units.OrderBy(u => random.Next()))
        {
            int cost = UnitsManager.Instance.GetUnitCost(unit).Amount;
            // An unaffordable unit is skipped without ending the loop, so cheaper units later in
            // the shuffle can still fit; the cell check caps the team at 16 units.
            if (cost > water || team.Units.Count == cells.Count)
            {
                continue;
            }

            water -= cost;
            team.Units.Add(unit);
            // After Add, Count is the 1-based unit number, so minus one takes the next unused
            // shuffled cell.
            team.Positions.Add(cells[team.Units.Count - 1]);
            team.Levels.Add(level);
            // Agility uses integer halving: level 1 gives 0, levels 2 and 3 give 3, level 4 gives
            // 6.
            team.Bonuses.Add(new UnitUpgradeManager.BonusBattle
            {
                Health = level, MeleeDamage = level, RangedDamage = level, Agility = 3 * (level / 2)
            });
        }
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverLocal.SaveItem(SavePrefix + "league", league);
        saverLocal.SaveItem(SavePrefix + "myScore", myScore);
        saverLocal.SaveItem(SavePrefix + "roomEnds", roomEnds);
        saverLocal.SaveItem(SavePrefix + "seasonEnds", seasonEnds);
        saverLocal.SaveItem(SavePrefix + "rivals", JArray.FromObject(rivals));
        // A null team is stored as an empty object, which OnLoad turns back into null through
        // HasValues.
        saverLocal.SaveItem(SavePrefix + "myTeam", myTeam == null ? new JObject() : JObject.FromObject(myTeam));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        // These defaults match the fallbacks OnLoad uses for missing keys.
        league = 1;
        myScore = 0;
        roomEnds = DateTime.MinValue;
        seasonEnds = DateTime.MinValue;
        rivals.Clear();
        myTeam = null;
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        JArray savedRivals;
        JObject savedTeam;
        loaderLocal.LoadItem(SavePrefix + "league", out league, 1);
        loaderLocal.LoadItem(SavePrefix + "myScore", out myScore, 0);
        loaderLocal.LoadItem(SavePrefix + "roomEnds", out roomEnds, DateTime.MinValue);
        loaderLocal.LoadItem(SavePrefix + "seasonEnds", out seasonEnds, DateTime.MinValue);
        loaderLocal.LoadItem(SavePrefix + "rivals", out savedRivals, new JArray());
        loaderLocal.LoadItem(SavePrefix + "myTeam", out savedTeam, new JObject());
        // Restoring roomEnds with the rivals lets RefreshRoom keep this room while the scheduler's
        // period is unchanged.
        rivals = savedRivals.ToObject<List<Regiment.Rival>>();
        myTeam = savedTeam.HasValues ? savedTeam.ToObject<PVPPlayerTeamView>() : null;
    }
}
