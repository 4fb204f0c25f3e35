/*
 * Keeps the player's PVP deck and the last known room, and talks to the PVP server through
 * IPVPServerSide. GetStatus is the entry point: it answers from the cached room within 30 seconds,
 * and otherwise sends the deck if one is pending or asks for league data. ApplyLeagueData rebuilds
 * a Room from the answer, compares it with the previous room to pick a status code and the user
 * changes, and stores it. The fight methods start battles through MapController and keep their
 * settings for EndFightRoom. Ending a fight clears the cache time, so the next GetStatus asks the
 * server again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

/// <summary>
/// The player's side of PVP: the deck, the room and its statuses, the fights, talking to the PVP server.
/// </summary>
public class PVPManager : ISaveable
{
    /// <summary>
    /// FightAvailable requires at least MinUnitsForPVP units available for PVP.
    /// </summary>
    public enum PVPAvailability
    {
        NotEnoughUnits,
        FightAvailable
    }

    /// <summary>
    /// Checked only when a result is delivered: a cancelled request still runs on the server and
    /// still updates the cached room, and only the caller's callback is skipped.
    /// </summary>
    public class CancellationToken
    {
        public bool Cancel;
    }

    public class BalloonState
    {
        public enum State
        {
            None,
            NeedShow,
            CloseForever
        }

        public event Action StateChanged = () => { };

        public State Current { get; private set; }

        /// <summary>
        /// The state only moves forward in the order None, NeedShow, CloseForever. A lower or equal
        /// state is ignored, and StateChanged fires only on a real change.
        /// </summary>
        public void TrySetState(State state)
        {
            if (state <= Current)
            {
                return;
            }

            Current = state;
            StateChanged();
        }

        /// <summary>
        /// Skips the forward-only rule and raises no event; used by load and cleanup.
        /// </summary>
        public void Reset(State state)
        {
            Current = state;
        }
    }

    private const string SavePrefix = "PVPManager.";
    private const int MinUnitsForPVP = 4;
    /// <summary>
    /// Deck positions index an array of this size, so they must lie in 0..15.
    /// </summary>
    private const int DeckCellCount = 16;
    private const int MaxDeckWater = 100;
    private const float StatusCacheSeconds = 30f;

    /// <summary>
    /// Status codes passed to the GetStatus callback.
    /// </summary>
    private const int StatusNoDeck = 0;
    private const int StatusPromoted = 1;
    private const int StatusLeagueEnded = 2;
    private const int StatusInstaPromoted = 3;
    private const int StatusMaxLeagueReward = 4;
    private const int StatusOk = 5;

    private static PVPManager instance = new PVPManager();

    private readonly IPVPServerSide server = PVPServerStub.Instance;
    private Room currentRoom;
    /// <summary>
    /// MinValue makes the first cache check fail, so the first status request goes to the server.
    /// </summary>
    private float lastStatusTime = float.MinValue;
    /// <summary>
    /// Set by StartBattle. EndFightRoom reads its enemies, so it has to follow a battle started
    /// here.
    /// </summary>
    private PVPBattleSettings battleSettings;

    private PVPManager()
    {
        PVPDeck = new List<PVPUnit>();
        UsersWithDroppedItems = new HashSet<string>();
        LeaguesMenuBalloonState = new BalloonState();
    }

    public static PVPManager Instance
    {
        get { return instance; }
    }

    public PVPAvailability PVPAvailabilityState
    {
        get
        {
            return UnitsManager.Instance.UnitsAvailableForPVP.Count() >= MinUnitsForPVP
                ? PVPAvailability.FightAvailable
                : PVPAvailability.NotEnoughUnits;
        }
    }

    public List<PVPUnit> PVPDeck { get; set; }

    /// <summary>The deck by cell (16 cells, None where empty).</summary>
    public CreatureTemplate.CreatureType[] SavedUnits
    {
        get
        {
            // Two units on the same cell leave the type of the later unit.
            var units = Enumerable.Repeat(CreatureTemplate.CreatureType.None, DeckCellCount).ToArray();
            foreach (var unit in PVPDeck)
            {
                units[unit.Position] = unit.CreatureType;
            }
            return units;
        }
    }

    /// <summary>The water left of MaxDeckWater after the deck's units.</summary>
    public int SavedWater
    {
        // Units costing 20 and 35 water leave 45. The result goes negative if the deck costs more
        // than 100.
        get { return MaxDeckWater - PVPDeck.Sum(u => UnitsManager.Instance.GetUnitCost(u.CreatureType).Water); }
    }

    /// <summary>
    /// The deck or the upgrades of its units changed: the server gets the deck with the next status request.
    /// </summary>
    public bool NeedSendDeck { get; set; }

    /// <summary>
    /// Rivals of the current room from whom an item already dropped in a battle.
    /// </summary>
    public HashSet<string> UsersWithDroppedItems { get; private set; }

    public BalloonState LeaguesMenuBalloonState { get; private set; }

    public void OnPVPAvailableMenuShowed()
    {
        LeaguesMenuBalloonState.TrySetState(BalloonState.State.NeedShow);
    }

    /// <summary>
    /// The room and a copy of the deck, which the deck editor changes (its save hands it back as PVPDeck).
    /// </summary>
    public void GetStatus(bool force, CancellationToken token, Action<Room, List<PVPUnit>, int, StatusData> callback)
    {
        // On a cache hit the callback runs synchronously with the cached room, a fresh copy of the
        // deck, NoDeck or Ok, and no status data.
        if (!force && currentRoom != null && Time.realtimeSinceStartup - lastStatusTime < StatusCacheSeconds)
        {
            callback(currentRoom, new List<PVPUnit>(PVPDeck), PVPDeck.Count == 0 ? StatusNoDeck : StatusOk, null);
            return;
        }

        // This handler is shared by both server paths. ApplyLeagueData runs even when the token is
        // cancelled, so only the callback is skipped.
        Action<PVPPlayer[], int, int> onLeagueData = delegate (PVPPlayer[] players, int position, int league)
        {
            int statusCode;
            StatusData statusData;
            var room = ApplyLeagueData(players, position, league, out statusCode, out statusData);
            if (!token.Cancel)
            {
                callback(room, new List<PVPUnit>(PVPDeck), statusCode, statusData);
            }
        };

        // The flag is cleared before the request, so the deck is not sent twice. An empty deck is
        // never sent and leaves the flag set.
        if (NeedSendDeck && PVPDeck.Count > 0)
        {
            NeedSendDeck = false;
            server.SaveDeck(PVPDeck.Select(u => u.CreatureType).ToList(),
                PVPDeck.Select(u => UnitUpgradeManager.Instance.GetBonusBattle(u.CreatureType)).ToList(),
                PVPDeck.Select(u => u.Position).ToList(),
                onLeagueData);
        }
        else
        {
            server.GetLeagueData(onLeagueData);
        }
    }

    public void BeginFightUser(string userId, string nick, CancellationToken token, Action<Room> callback)
    {
        server.StartSingleFightBattle(userId, delegate (bool success, List<CreatureTemplate.CreatureType> units,
            List<UnitUpgradeManager.BonusBattle> bonuses, List<int> positions, List<int> levels)
        {
            if (!success)
            {
                // If the fight cannot start, a forced status refresh runs and its room is handed
                // to the callback; on success the callback gets null.
                GetStatus(true, token, (room, deck, statusCode, statusData) => callback(room));
                return;
            }

            var enemy = CreateEnemy(userId, new PVPPlayerTeamView { Units = units, Bonuses = bonuses, Positions = positions, Levels = levels });
            // Single fights pass -1 as the insta-promote win count. currentRoom must already be
            // set here.
            StartBattle(new PVPBattleSettings(PVPBattleSettings.BattleMode.User, PVPDeck, new List<PVPEnemy> { enemy }, -1, currentRoom.League));
            if (!token.Cancel)
            {
                callback(null);
            }
        });
    }

    public void BeginFightRoom(CancellationToken token, Action callback)
    {
        server.StartMultiFightBattle(delegate (bool success, Dictionary<string, PVPPlayerTeamView> teams)
        {
            if (success)
            {
                // Only teams whose user id belongs to the current room become enemies.
                var enemies = teams.Where(t => currentRoom.UserIds.Contains(t.Key)).Select(t => CreateEnemy(t.Key, t.Value)).ToList();
                // In the top league there is no insta-promotion, so -1 is passed.
                int instaPromoteWins = currentRoom.League < currentRoom.MaxLeague ? PVPRewards.Instance.InstaPromoteWins : -1;
                StartBattle(new PVPBattleSettings(PVPBattleSettings.BattleMode.Room, PVPDeck, enemies, instaPromoteWins, currentRoom.League));
            }

            // The callback runs on failure too, with no battle started.
            if (!token.Cancel)
            {
                callback();
            }
        });
    }

    public void EndFightUser(string userId, CancellationToken token, Action callback)
    {
        server.PostSingleFightBattle(userId, true);
        // Clearing the cache time makes the next GetStatus ask the server.
        lastStatusTime = float.MinValue;
        if (!token.Cancel)
        {
            callback();
        }
    }

    public void EndFightRoom(string[] defeatedUserIds)
    {
        // Maps each enemy of the current battle to whether its id is in defeatedUserIds.
        server.PostMultiFightBattle(battleSettings.Enemies.ToDictionary(e => e.UserId, e => defeatedUserIds.Contains(e.UserId)));
        lastStatusTime = float.MinValue;
    }

    private void StartBattle(PVPBattleSettings settings)
    {
        battleSettings = settings;
        MapController.Instance.LoadPVPBattle(settings);
    }

    private PVPEnemy CreateEnemy(string userId, PVPPlayerTeamView team)
    {
        // The enemy's index in the room gives its nick and its medal flag, so the user must be in
        // currentRoom.
        int index = Array.IndexOf(currentRoom.UserIds, userId);
        // Builds one PVPUnit per unit. The damage bonus is the melee or the ranged one depending
        // on the unit type, and agility is divided by 3 with integer division (10 becomes 3).
        // Every value is cast to byte.
        var deck = team.Units.Select((unit, i) => new PVPUnit(unit,
            (byte)team.Levels[i],
            (byte)team.Bonuses[i].Health,
            (byte)(UnitsManager.Instance.GetCreature(unit).IsMeleeUnit ? team.Bonuses[i].MeleeDamage : team.Bonuses[i].RangedDamage),
            (byte)(team.Bonuses[i].Agility / 3),
            (byte)team.Positions[i])).ToList();
        return new PVPEnemy(userId, currentRoom.Nicks[index], deck, PaintManager.Paint.yellow, new List<OwnedPart>(), currentRoom.CurUserMedals.Contains(index));
    }

    private Room ApplyLeagueData(PVPPlayer[] players, int position, int league, out int statusCode, out StatusData statusData)
    {
        // Server positions count from 1, while room indexes count from 0, hence the position - 1
        // conversions.
        var room = Room.FromJson(new JObject
        {
            { "League", league },
            { "Ends", TimeUtils.ConvertToUnixTimestamp(PVPScheduler.Instance.LeagueEndsAt) },
            { "UserIds", new JArray(players.Select(p => p.Gcid)) },
            { "Nicks", new JArray(players.Select(p => p.Nick)) },
            { "Medals", new JArray(players.Select(p => p.Score)) },
            { "CurUserIdx", position - 1 },
            { "CurUserMedals", new JArray(players.Where(p => p.WasDefeated).Select(p => p.Position - 1)) },
            { "CurUserLostTo", new JArray() },
            { "Size", PVPRewards.Instance.RoomSize },
            { "MinPromotePlace", PVPRewards.Instance.PromotePlaces },
            { "MaxLeague", PVPRewards.Instance.MaxLeague }
        });

        var previous = currentRoom;
        statusData = null;
        // The code is computed while currentRoom still holds the previous room.
        statusCode = GetStatusCode(previous, room);
        if (statusCode == StatusLeagueEnded)
        {
            // GetStatusCode returns LeagueEnded only when a previous room exists, so previous is
            // non-null here. The data takes the first three nicks and medals of the old room.
            statusData = StatusData.FromJson(new JObject
            {
                { "PlayerIndex", previous.CurUserIdx },
                { "TopPlace", 1 },
                { "Nicks", new JArray(previous.Nicks.Take(3)) },
                { "Medals", new JArray(previous.Medals.Take(3)) }
            });
        }

        // Same league period: the room records new users as indexes, users who left by nick, and
        // medals won since the last update. Medals are compared by user id because indexes may
        // shift between updates.
        if (previous != null && previous.Ends == room.Ends && previous.League == room.League)
        {
            var oldMedals = previous.CurUserMedals.Select(i => previous.UserIds[i]).ToList();
            room.NewUsers = room.GetAppearedUsers(previous, Room.UsersGetOption.UserId).Select(id => Array.IndexOf(room.UserIds, id)).ToArray();
            room.PromotedUsers = room.GetDisappearedUsers(previous, Room.UsersGetOption.Nick);
            room.DogTagsToMe = room.CurUserMedals.Where(i => !oldMedals.Contains(room.UserIds[i])).ToArray();
        }
        else
        {
            // A new period or a first room restarts the tracking of rivals who dropped items.
            UsersWithDroppedItems.Clear();
        }

        currentRoom = room;
        lastStatusTime = Time.realtimeSinceStartup;
        PVPScheduler.Instance.MarkLeagueSeen();
        return room;
    }

    /// <summary>
    /// A changed end time means the league period is over. A higher league then gives Promoted. The
    /// top league with a 0-based index below MinPromotePlace gives MaxLeagueReward; with 3 places,
    /// indexes 0 to 2 qualify. Any other case gives LeagueEnded. Within the same period, a higher
    /// league means InstaPromoted.
    /// </summary>
    private int GetStatusCode(Room previous, Room room)
    {
        if (previous != null && previous.Ends != room.Ends)
        {
            if (room.League > previous.League)
            {
                return StatusPromoted;
            }

            if (previous.League == previous.MaxLeague && previous.CurUserIdx < previous.MinPromotePlace)
            {
                return StatusMaxLeagueReward;
            }

            return StatusLeagueEnded;
        }

        if (previous != null && room.League > previous.League)
        {
            return StatusInstaPromoted;
        }

        return PVPDeck.Count == 0 ? StatusNoDeck : StatusOk;
    }

    #region ISaveable implementation

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverLocal.SaveItem(SavePrefix + "Deck", PVPUnitsSerializer.Serialize(PVPDeck, PVPUnitsSerializer.PVPUnitsSerializerOptions.OnlyPositions));
        saverLocal.SaveItem(SavePrefix + "NeedSendDeck", NeedSendDeck);
        // No room is saved as an empty object, which OnLoad reads back as null through HasValues.
        saverLocal.SaveItem(SavePrefix + "Room", currentRoom == null ? new JObject() : currentRoom.ToJson());
        saverLocal.SaveItem(SavePrefix + "UsersWithDroppedItems", new JArray(UsersWithDroppedItems));
        saverLocal.SaveItem(SavePrefix + "LeaguesMenuBalloonState", (int)LeaguesMenuBalloonState.Current);
    }

    /// <summary>
    /// Resets everything, so keys missing from the save fall back to these defaults.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        PVPDeck = new List<PVPUnit>();
        NeedSendDeck = false;
        currentRoom = null;
        lastStatusTime = float.MinValue;
        UsersWithDroppedItems.Clear();
        LeaguesMenuBalloonState.Reset(BalloonState.State.None);
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        JArray deck;
        JObject room;
        JArray users;
        bool needSendDeck;
        int balloonState;
        loaderLocal.LoadItem(SavePrefix + "Deck", out deck, new JArray());
        loaderLocal.LoadItem(SavePrefix + "NeedSendDeck", out needSendDeck, false);
        loaderLocal.LoadItem(SavePrefix + "Room", out room, new JObject());
        loaderLocal.LoadItem(SavePrefix + "UsersWithDroppedItems", out users, new JArray());
        loaderLocal.LoadItem(SavePrefix + "LeaguesMenuBalloonState", out balloonState, 0);
        // The deck is read back as bytes with the same positions-only option used by OnSave.
        PVPDeck = PVPUnitsSerializer.Deserialize(deck.Values<byte>().ToArray(), PVPUnitsSerializer.PVPUnitsSerializerOptions.OnlyPositions);
        NeedSendDeck = needSendDeck;
        currentRoom = room.HasValues ? Room.FromJson(room) : null;
        UsersWithDroppedItems = new HashSet<string>(users.Values<string>());
        // Reset restores the saved state directly, without the forward-only rule or an event.
        LeaguesMenuBalloonState.Reset((BalloonState.State)balloonState);
    }

    #endregion ISaveable implementation
}
