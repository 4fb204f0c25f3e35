/*
 * Ties the schedule, the server state and the local event score together through a singleton built
 * on first use. The constructor wires the real and fake channels to the same handlers, so a
 * response on either reaches them whichever channel Communication picks. After Init, each date
 * change updates the timer and asks for state when the active event changes. SetServerState stores
 * each answer, and full answers also refresh the player and top data and sync the local score. A
 * battle goes RequestStartEventBattle → start success or fail → SendEventBattleResults →
 * leaderboard refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Leaderboards;
using PRILEVIO.WeeklyEvent.ConfigReaders;
using SaveGame;

// Runs the weekly events: the schedule and the events' config, the events and the results that the events server tells
// (its fake, unless the settings' debug switch picks the real one), starting an event battle, sending its result, the
// rewards and the event units. Init() is called at start to follow the date.
public class WeeklyEventManager : WeeklyEvent, ISaveable
{
    /// <summary>
    /// Prev asks for the last reward already reached; Next asks for the first reward above the
    /// score.
    /// </summary>
    public enum GetRewardMode
    {
        Prev,
        Next
    }

    public static readonly GeneralReader Config = new GeneralReader();
    public static readonly WeeklyEventRewardsStorage EventRewards = new WeeklyEventRewardsStorage();
    public static readonly WeeklyEventBarricadeLevelsStorage BarricadeLevels = new WeeklyEventBarricadeLevelsStorage();

    private const string SavePrefix = "WeeklyEvent.";
    private const string UnitRewardPrefix = "unit ";
    /// <summary>
    /// Stands in the save for "absent" ids and scores; OnLoad turns it back into null.
    /// </summary>
    private const int NoValue = -1;

    private static WeeklyEventManager instance;

    private readonly WECommunication communication = new WECommunication();
    private readonly WECommunicationFake communicationFake = new WECommunicationFake();
    private readonly HashSet<CreatureTemplate.CreatureType> unlockedEventUnits = new HashSet<CreatureTemplate.CreatureType>();

    /// <summary>
    /// Null until the first state arrives or after a null state. While null, no event counts as
    /// active or next.
    /// </summary>
    private EventServerState serverState;
    /// <summary>
    /// The active event id seen at the last date change. State is requested again only when this id
    /// changes.
    /// </summary>
    private int? lastActiveEventId;

    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised with no null check.
    /// </summary>
    public event Action TopUpdated = delegate { };
    public event Action MeUpdated = delegate { };
    public event Action EventApplied = delegate { };
    public event Action StartWaitingIndicator = delegate { };
    public event Action StopWaitingIndicator = delegate { };
    public event Action<bool> StartEventBattleAuthorized = delegate { };
    public event Action StartEventBattleAuthorizeFail = delegate { };
    public event Action ResultsSuccessfullySent = delegate { };
    public event Action ResultsSendFail = delegate { };
    public event Action<int, int> GiveRewardForParticipationInEvent = delegate { };
    public event Action CloseWeeklyEventMenu = delegate { };
    public event Action UnitAvailableForUnlockingChanged = delegate { };

    private WeeklyEventManager()
    {
        CommuncationHelper = new WeeklyEventCommunicationHelper();
        Timer = new WETimerState();
        Top = new TopListPlayer[0];
        FbFriendsResults = new Dictionary<FbFriend, TopListPlayer>();

        foreach (var c in new IWeeklyEventCommunication[] { communication, communicationFake })
        {
            c.StartSuccess += OnStartSuccess;
            c.StartFail += OnStartFail;
            c.SendResultsSuccess += OnSendResultsSuccess;
            c.SendResultsFail += OnSendResultsFail;
            c.RewardByTopSuccess += OnRewardByTopSuccess;
            c.StartWaitingIndicator += OnStartWaitingIndicator;
            c.StopWaitingIndicator += OnStopWaitingIndicator;
        }
    }

    public static WeeklyEventManager Instance
    {
        get { return instance ?? (instance = new WeeklyEventManager()); }
    }

    public WeeklyEventData EventData
    {
        get { return Config.EventData; }
    }

    /// <summary>
    /// Read on every call, so switching the setting changes the channel for the next request.
    /// </summary>
    public IWeeklyEventCommunication Communication
    {
        get { return Settings.Instance.LocalSave.WeeklyEventFakeCommunication ? (IWeeklyEventCommunication)communicationFake : communication; }
    }

    public WeeklyEventCommunicationHelper CommuncationHelper { get; private set; }

    public WETimerState Timer { get; private set; }

    /// <summary>
    /// Needs loaded event data and enough total earned stars.
    /// </summary>
    public bool IsFeatureAvailable
    {
        get { return EventData != null && MissionsStorage.Instance.GetTotalEarnedStars() >= EventData.UnlockStars; }
    }

    /// <summary>
    /// The range is half-open. For example, with Start 100 and End 200, Now 199 is active but Now
    /// 200 is not.
    /// </summary>
    public EventInfo ActiveEvent
    {
        get { return GetEvent(e => e.Start <= Now && Now < e.End); }
    }

    public EventInfo NextEvent
    {
        get { return GetEvent(e => Now < e.Start); }
    }

    public EventTypes ActiveOrNextType
    {
        get
        {
            EventInfo info = ActiveEvent ?? NextEvent;
            return info == null ? EventTypes.None : info.EventType;
        }
    }

    /// <summary>
    /// The key is built from the enum name, for example "weeklyevent.menu.title.Rage", or "...None"
    /// when no event is known.
    /// </summary>
    public string ActiveOrNextTitle
    {
        get { return LocalizationManager.Instance.Get("weeklyevent.menu.title." + ActiveOrNextType); }
    }

    public PlayerResults Me { get; private set; }

    /// <summary>
    /// A copy of Me taken before the start request. OnStartSuccess reads the attempt count from it.
    /// </summary>
    public PlayerResults StartMe { get; private set; }

    public TopListPlayer[] Top { get; private set; }

    public int CurrentPlayerTopPosition { get; private set; }

    public int TotalUsers { get; private set; }

    public int GlobalKills { get; private set; }

    public Dictionary<FbFriend, TopListPlayer> FbFriendsResults { get; private set; }

    public EventScore PersonalScore { get; set; }

    /// <summary>
    /// Copies only the id, type and score, leaving Attempts and Best at 0.
    /// </summary>
    public EventScore BeforeBattleScore { get; private set; }

    public string OnStartEventBattleLocalPlayerAlias { get; private set; }

    public int? EventIdForGiveRewardByTop { get; set; }

    public EventTypes EventTypeForGiveRewardByTop { get; set; }

    public int? EventScoreForGiveRewardByTop { get; set; }

    public bool NeedShowRewardMenu
    {
        get { return CommuncationHelper.CanClaimRewardByTop(); }
    }

    public int BarricadeLevelsPassed { get; set; }

    public int BarricadeLevelsPassedEventId { get; set; }

    public int RememberedTotal { get; set; }

    public int MaxXmasRewardStageReceived { get; set; }

    public int PresentationsAmount { get; set; }

    public int LastScreenPresentationVersion { get; set; }

    public DateTime LastScreenPresentationDate { get; set; }

    private static int Now
    {
        get { return TimeUtils.ConvertToUnixTimestamp(ConfigAndDateLoader.Instance.NTPBasedDate); }
    }

    /// <summary>
    /// TimeSpan arguments: 10 days 6 hours in production, otherwise 1 hour 45 minutes.
    /// </summary>
    private static TimeSpan HolidayDuration
    {
        get { return Game.IsProduction ? new TimeSpan(10, 6, 0, 0) : new TimeSpan(1, 45, 0); }
    }

    /// <summary>
    /// Rebuilt on every read from the Xmas rewards whose text starts with "unit ". The rest is
    /// parsed as a creature type name, so "unit z_xmasCop" gives z_xmasCop. A name that is not a
    /// creature type makes Enum.Parse throw.
    /// </summary>
    private IEnumerable<CreatureTemplate.CreatureType> EventUnits
    {
        get
        {
            if (Config.Xmas == null)
            {
                return Enumerable.Empty<CreatureTemplate.CreatureType>();
            }

            return Config.Xmas.PersonalRewards
                .Where(r => r.Reward.StartsWith(UnitRewardPrefix))
                .Select(r => (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), r.Reward.Substring(UnitRewardPrefix.Length).Trim()));
        }
    }

    /// <summary>
    /// Every event type except Rage uses the unit deck.
    /// </summary>
    public static bool IsEventUseUnitsDeck(EventTypes eventType)
    {
        return eventType != EventTypes.Rage;
    }

    /// <summary>
    /// Each call adds another subscription, so a second call would handle every date change twice.
    /// </summary>
    public void Init()
    {
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
    }

    /// <summary>
    /// True inside a holiday window that opens at a fixed moment, a different one in production,
    /// and lasts HolidayDuration.
    /// </summary>
    public bool ItsTimeToXmas()
    {
        return IsHolidayNow(Game.IsProduction ? new DateTime(2018, 12, 19, 1, 0, 0) : new DateTime(2018, 12, 6, 1, 0, 0));
    }

    public bool ItsTimeToHalloween()
    {
        return IsHolidayNow(Game.IsProduction ? new DateTime(2018, 10, 24, 1, 0, 0) : new DateTime(2018, 10, 4, 1, 0, 0));
    }

    public bool IsXmasZombie(CreatureTemplate.CreatureType type)
    {
        return type == CreatureTemplate.CreatureType.z_xmasCop
            || type == CreatureTemplate.CreatureType.z_xmasGirl
            || type == CreatureTemplate.CreatureType.z_xmasNaked
            || type == CreatureTemplate.CreatureType.z_xmasNakedRun;
    }

    /// <summary>
    /// Clears the helper's state before the new request, so the answer is applied from a clean
    /// start.
    /// </summary>
    public void OnEventStateChanged(WeeklyEventData.EventStates state)
    {
        UnitAvailableForUnlockingChanged();

        CommuncationHelper.Reset();
        Communication.RequestState(true, false);
    }

    /// <summary>
    /// A null state clears the stored state and requests it again. A light request updates only the
    /// schedule and timer, keeping Me, Top and friends as they were. On a full request,
    /// SyncPersonalScore runs before MeUpdated, so listeners already see the synced score.
    /// </summary>
    public void SetServerState(EventServerState state, bool isLightRequest = false)
    {
        if (state == null)
        {
            serverState = null;
            CommuncationHelper.Reset();
            Communication.RequestState(false, false);
            return;
        }

        serverState = state;

        if (!isLightRequest)
        {
            Me = state.Me;
            Top = state.Top ?? new TopListPlayer[0];
            CurrentPlayerTopPosition = state.Position;
            TotalUsers = state.Users;
            GlobalKills = state.Kills;
            FbFriendsResults = GetFbFriendsResults(state.Friends);
            SyncPersonalScore();

            MeUpdated();
            TopUpdated();
        }

        Timer.SetStateByDate(Now);
        EventApplied();
    }

    public void RequestLeaderBoardInfo()
    {
        Communication.RequestState(false, true);
    }

    public void RequestReward()
    {
        Communication.RequestRewardByTop();
    }

    public void LeaderBoardMenuShown()
    {
        SpecialQuestManager.Instance.WeeklyEventQuest.RemoveNewState();

        if (NeedShowRewardMenu)
        {
            RequestReward();
        }
    }

    /// <summary>
    /// The snapshots are taken before the helper check, so they are set even when the start is
    /// refused. A stale or missing score is replaced by a fresh one for the active event, or by
    /// null when no event is active.
    /// </summary>
    public void RequestStartEventBattle()
    {
        StartMe = Me == null ? new PlayerResults() : new PlayerResults { Attempt = Me.Attempt, Best = Me.Best, Total = Me.Total };

        if (!IsScoreActual(PersonalScore))
        {
            PersonalScore = CreateScoreForActiveEvent();
        }
        BeforeBattleScore = PersonalScore == null ? null : new EventScore { EventID = PersonalScore.EventID, EventType = PersonalScore.EventType, Score = PersonalScore.Score };

        OnStartEventBattleLocalPlayerAlias = LeaderboardService.Instance.IsAuthenticated ? LeaderboardService.Instance.PlayerAlias : Settings.Instance.PlayerName;

        if (!CommuncationHelper.CanRequestStartBattle())
        {
            StartEventBattleAuthorizeFail();
            return;
        }

        Communication.RequestStart();
    }

    /// <summary>
    /// Kills are added locally only to the current event's score, but they are sent to the server
    /// in every case.
    /// </summary>
    public void SendEventBattleResults(int kills)
    {
        if (IsScoreActual(PersonalScore))
        {
            PersonalScore.ApplyScore(kills);
        }

        Communication.SendResults(kills);
    }

    public bool IsScoreActual(EventScore score)
    {
        EventInfo activeEvent = ActiveEvent;
        return score != null && activeEvent != null && score.EventID == activeEvent.ID;
    }

    public EventScore CreateScoreForActiveEvent()
    {
        EventInfo activeEvent = ActiveEvent;
        return activeEvent == null ? null : new EventScore { EventID = activeEvent.ID, EventType = activeEvent.EventType };
    }

    /// <summary>
    /// Example: with rewards at scores 100, 300 and 600 and a score of 300, Next gives 600 and Prev
    /// gives 300. With a score of 50, Prev gives null. Lookup follows ascending key order, and the
    /// rewards table is rebuilt on every call.
    /// </summary>
    public RangedPersonalReward GetPersonalReward(EventTypes eventType, int score, GetRewardMode mode)
    {
        SortedDictionary<int, RangedPersonalReward> rewards;
        if (!PersonalWeeklyEventRewardsMgr.Instance.Rewards.TryGetValue(eventType, out rewards))
        {
            return null;
        }

        return mode == GetRewardMode.Next
            ? rewards.Values.FirstOrDefault(r => r.Score > score)
            : rewards.Values.LastOrDefault(r => r.Score <= score);
    }

    /// <summary>
    /// Layout: player level, then a (unit id, rank) pair for each selected unit. For example, 2
    /// units give 5 ints. Without the units deck only the level is sent.
    /// </summary>
    public int[] GetBattleDeckInfo(bool useUnitsDeck)
    {
        var deck = new List<int> { RankStorage.Instance.PlayerLevel };
        if (useUnitsDeck)
        {
            // Items (barrels, medkits) have no upgrades: level 0.
            foreach (var unit in UnitsManager.Instance.UnitsSelectedForBattle)
            {
                var record = UnitUpgradeManager.Instance.GetRecord(unit);
                deck.Add((int)unit);
                deck.Add(record == null ? 0 : record.CurrentRank);
            }
        }
        return deck.ToArray();
    }

    /// <summary>
    /// Clears the saved reward-by-top claim, then closes the menu if the event button should no
    /// longer show.
    /// </summary>
    public void WeeklyEventRewardClaimed()
    {
        CleanRewardByTop();

        if (!EventData.EventButtonVisible)
        {
            CloseWeeklyEventMenu();
        }
    }

    public void CleanRewardByTop()
    {
        EventIdForGiveRewardByTop = null;
        EventTypeForGiveRewardByTop = EventTypes.None;
        EventScoreForGiveRewardByTop = null;
    }

    /// <summary>
    /// Only alerts for user-initiated requests. It uses a text keyed by the response code if one
    /// exists, for example "weeklyevent.menu.error.404", and otherwise the common text. Outside
    /// production it appends the code and message.
    /// </summary>
    public void ShowErrorNativeAlert(long responseCode, bool isUserActionRequest, string message)
    {
        if (!isUserActionRequest)
        {
            return;
        }

        string key = "weeklyevent.menu.error." + responseCode;
        string text = LocalizationManager.Instance.Get(LocalizationManager.Instance.Contains(key) ? key : "weeklyevent.menu.error.common");
        if (!Game.IsProduction)
        {
            text += string.Format("\n{0}: {1}", responseCode, message);
        }

        NativeAlert.Instance.Show(text, null);
    }

    /// <summary>
    /// Only event units can be locked; any other type is always unlocked.
    /// </summary>
    public bool GetIsUnitLocked(CreatureTemplate.CreatureType type)
    {
        return EventUnits.Contains(type) && !unlockedEventUnits.Contains(type);
    }

    public bool IsUnitAvailableForUnlocking(CreatureTemplate.CreatureType type)
    {
        return ItsTimeToXmas() && EventUnits.Contains(type);
    }

    public void SetEventUnitLocked(CreatureTemplate.CreatureType type, bool locked)
    {
        if (locked)
        {
            unlockedEventUnits.Remove(type);
        }
        else
        {
            unlockedEventUnits.Add(type);
        }

        UnitAvailableForUnlockingChanged();
    }

    /// <summary>
    /// Everything goes to the server saver, and the local saver is not used. A missing score is
    /// written with EventID NoValue, which OnLoad reads back as no score. Unlocked units are saved
    /// as comma-joined enum names.
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(SavePrefix + "PersonalScore.EventID", PersonalScore == null ? NoValue : PersonalScore.EventID);
        saverServer.SaveItem(SavePrefix + "PersonalScore.EventType", PersonalScore == null ? 0 : (int)PersonalScore.EventType);
        saverServer.SaveItem(SavePrefix + "PersonalScore.Score", PersonalScore == null ? 0 : PersonalScore.Score);
        saverServer.SaveItem(SavePrefix + "PersonalScore.Attempts", PersonalScore == null ? 0 : PersonalScore.Attempts);
        saverServer.SaveItem(SavePrefix + "PersonalScore.Best", PersonalScore == null ? 0 : PersonalScore.Best);
        saverServer.SaveItem(SavePrefix + "EventIdForGiveRewardByTop", EventIdForGiveRewardByTop ?? NoValue);
        saverServer.SaveItem(SavePrefix + "EventTypeForGiveRewardByTop", (int)EventTypeForGiveRewardByTop);
        saverServer.SaveItem(SavePrefix + "EventScoreForGiveRewardByTop", EventScoreForGiveRewardByTop ?? NoValue);
        saverServer.SaveItem(SavePrefix + "BarricadeLevelsPassed", BarricadeLevelsPassed);
        saverServer.SaveItem(SavePrefix + "BarricadeLevelsPassedEventId", BarricadeLevelsPassedEventId);
        saverServer.SaveItem(SavePrefix + "RememberedTotal", RememberedTotal);
        saverServer.SaveItem(SavePrefix + "MaxXmasRewardStageReceived", MaxXmasRewardStageReceived);
        saverServer.SaveItem(SavePrefix + "PresentationsAmount", PresentationsAmount);
        saverServer.SaveItem(SavePrefix + "LastScreenPresentationVersion", LastScreenPresentationVersion);
        saverServer.SaveItem(SavePrefix + "LastScreenPresentationDate", LastScreenPresentationDate);
        saverServer.SaveItem(SavePrefix + "UnlockedEventUnits", string.Join(",", unlockedEventUnits));
    }

    /// <summary>
    /// OnLoad only sets the score when an id was saved and only adds units, so clearing first stops
    /// earlier data from surviving the load.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        communication.CleanupBeforeOnLoad();
        communicationFake.CleanupBeforeOnLoad();
        unlockedEventUnits.Clear();
        PersonalScore = null;
        CleanRewardByTop();
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        int eventId = loaderServer.LoadItem(SavePrefix + "PersonalScore.EventID", NoValue);
        if (eventId != NoValue)
        {
            PersonalScore = new EventScore
            {
                EventID = eventId,
                EventType = (EventTypes)loaderServer.LoadItem(SavePrefix + "PersonalScore.EventType", 0),
                Score = loaderServer.LoadItem(SavePrefix + "PersonalScore.Score", 0),
                Attempts = loaderServer.LoadItem(SavePrefix + "PersonalScore.Attempts", 0),
                Best = loaderServer.LoadItem(SavePrefix + "PersonalScore.Best", 0)
            };
        }

        int rewardEventId = loaderServer.LoadItem(SavePrefix + "EventIdForGiveRewardByTop", NoValue);
        int rewardScore = loaderServer.LoadItem(SavePrefix + "EventScoreForGiveRewardByTop", NoValue);
        EventIdForGiveRewardByTop = rewardEventId == NoValue ? (int?)null : rewardEventId;
        EventTypeForGiveRewardByTop = (EventTypes)loaderServer.LoadItem(SavePrefix + "EventTypeForGiveRewardByTop", 0);
        EventScoreForGiveRewardByTop = rewardScore == NoValue ? (int?)null : rewardScore;

        BarricadeLevelsPassed = loaderServer.LoadItem(SavePrefix + "BarricadeLevelsPassed", 0);
        BarricadeLevelsPassedEventId = loaderServer.LoadItem(SavePrefix + "BarricadeLevelsPassedEventId", 0);
        RememberedTotal = loaderServer.LoadItem(SavePrefix + "RememberedTotal", 0);
        // Unlike its neighbours, this defaults to NoValue (−1) when nothing was saved.
        MaxXmasRewardStageReceived = loaderServer.LoadItem(SavePrefix + "MaxXmasRewardStageReceived", NoValue);
        PresentationsAmount = loaderServer.LoadItem(SavePrefix + "PresentationsAmount", 0);
        LastScreenPresentationVersion = loaderServer.LoadItem(SavePrefix + "LastScreenPresentationVersion", 0);
        LastScreenPresentationDate = loaderServer.LoadItem(SavePrefix + "LastScreenPresentationDate", DateTime.MinValue);

        string units = loaderServer.LoadItem(SavePrefix + "UnlockedEventUnits", string.Empty);
        // RemoveEmptyEntries makes an empty saved string give no units.
        foreach (var unit in units.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            unlockedEventUnits.Add((CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), unit));
        }
    }

    private EventInfo GetEvent(Func<EventInfo, bool> predicate)
    {
        if (serverState == null)
        {
            return null;
        }

        // Current is checked before Next, so an event matching in both places resolves to the
        // current one.
        return new[] { serverState.Current, serverState.Next }.FirstOrDefault(e => e != null && predicate(e));
    }

    /// <summary>
    /// The server total replaces the local score only when a total exists and an event is active. A
    /// missing Best becomes 0.
    /// </summary>
    private void SyncPersonalScore()
    {
        if (Me == null || !Me.Total.HasValue || ActiveEvent == null)
        {
            return;
        }

        if (!IsScoreActual(PersonalScore))
        {
            PersonalScore = CreateScoreForActiveEvent();
        }
        PersonalScore.Score = Me.Total.Value;
        PersonalScore.Attempts = Me.Attempt;
        PersonalScore.Best = Me.Best ?? 0;
    }

    private bool IsHolidayNow(DateTime start)
    {
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
        return now >= start && now < start + HolidayDuration;
    }

    /// <summary>
    /// Entries that match no known friend are skipped, except the player's own id, which is built
    /// from the login data. Repeated friends keep the later entry.
    /// </summary>
    private Dictionary<FbFriend, TopListPlayer> GetFbFriendsResults(TopListPlayer[] friends)
    {
        var results = new Dictionary<FbFriend, TopListPlayer>();
        if (friends == null)
        {
            return results;
        }

        foreach (var player in friends)
        {
            FbFriend friend = FacebookManager.FbFriends.GetFriendById(player.Id);
            if (friend == null && player.Id == FacebookManager.FbLogin.UserId)
            {
                friend = new FbFriend(FacebookManager.FbLogin.UserName, player.Id, FacebookManager.FbLogin.UserPictureUrl);
            }

            if (friend != null)
            {
                results[friend] = player;
            }
        }
        return results;
    }

    /// <summary>
    /// The timer is updated on every date change. State is requested when none is held or when the
    /// active id changes, for example from 7 to null as an event ends.
    /// </summary>
    private void OnNTPDateChanged(DateTime date)
    {
        Timer.SetStateByDate(Now);

        EventInfo activeEvent = ActiveEvent;
        int? activeEventId = activeEvent == null ? (int?)null : activeEvent.ID;
        if (serverState == null || activeEventId != lastActiveEventId)
        {
            lastActiveEventId = activeEventId;
            Communication.RequestState(true, false);
        }
    }

    private void OnStartSuccess()
    {
        // Passes true while the attempt count taken at start is below the free attempts. For
        // example, with 3 free attempts, attempt 2 gives true and attempt 3 gives false.
        StartEventBattleAuthorized(StartMe.Attempt < EventData.FreeAttempts);
    }

    private void OnStartFail()
    {
        StartEventBattleAuthorizeFail();
    }

    private void OnSendResultsSuccess()
    {
        ResultsSuccessfullySent();
        // After a successful send, the leaderboard is requested again so the new result shows.
        RequestLeaderBoardInfo();
    }

    private void OnSendResultsFail()
    {
        ResultsSendFail();
    }

    private void OnRewardByTopSuccess(bool success, int position, int? score, int? users, Neighbour[] neighbours)
    {
        // A failed claim is ignored. The reward uses GlobalKills from the last full state.
        if (success)
        {
            GiveRewardForParticipationInEvent(position, GlobalKills);
        }
    }

    private void OnStartWaitingIndicator()
    {
        StartWaitingIndicator();
    }

    private void OnStopWaitingIndicator()
    {
        StopWaitingIndicator();
    }
}
