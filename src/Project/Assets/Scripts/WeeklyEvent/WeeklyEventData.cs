/*
 * Models a repeating timed event cycle through Active, RewardWaiting, Inactive and Preparation
 * phases, measured from a fixed start point against ConfigAndDateLoader's date. The constructor
 * reads config values and subscribes to the loader. On Loaded, OnDateLoaded turns the phase
 * lengths into cumulative offsets and then runs SetEventState. SetEventState picks the cycle,
 * event type, phase and next change time, then derives the notification and button-hide times.
 * Each NTPDateChanged tick reports countdowns and reruns SetEventState once the change time is
 * reached. Dispose removes both subscriptions.
 */
using System;
using System.Collections.Generic;

public class WeeklyEventData : IDisposable
{
    /// <summary>
    /// Each event starts with an empty handler, so Invoke never runs on null when there are no
    /// subscribers.
    /// </summary>
    public event Action Initialized = () => {};
    public event Action<EventStates> EventStateChanged = a => {};
    public event Action<TimeSpan> TimerUpdated = a =>{};
    public event Action<TimeSpan> TimerToNextEvent = a =>{};
    public event Action<bool> EventVisibleStateChanged = a =>{};
    /// <summary>
    /// Every key is read with the indexer, so a missing key throws. Values go through
    /// Convert.ToInt32, so both numbers and numeric strings are accepted.
    /// </summary>
    public WeeklyEventData(Dictionary<string, object> dict)
    {
        KillsToComplete = Convert.ToInt32(dict["KillsToComplete"]);
        StartCost = Convert.ToInt32(dict["StartCost"]);
        FreeAttemptsPerDay = Convert.ToInt32(dict["FreeAttempts"]);
        Reward = QuestReward.Parse(dict["Reward"].ToString());
        MissionID = Convert.ToInt32(dict["MissionID"]);
        UnlockStars = Convert.ToInt32(dict["UnlockStars"]);

        StartingTimePoint = new DateTime(2017, 6, 23, 1, 0,0);
        XmasStartingTimePoint = Game.IsProduction ? new DateTime(2018, 12, 19, 1, 0, 0) : new DateTime(2018, 12, 6, 1, 0, 0);
        HalloweenStartingTimePoint = Game.IsProduction ? new DateTime(2018, 10, 24, 1, 0, 0) : new DateTime(2018, 10, 4, 1, 0, 0);
        ConfigAndDateLoader.Instance.Loaded += OnDateLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
    }

    public enum EventStates
    {
        Active,
        Inactive,
        RewardWaiting,
        Preparation
    }

    public WeeklyEventManager.EventTypes EventType { get; private set; }

    /// <summary>
    /// In production, the Xmas and Halloween checks return fixed ids. Otherwise the id is the cycle
    /// number from the last SetEventState, which changes once per full cycle.
    /// </summary>
    public int CurrentEventId
    {
        get
        {
            if (WeeklyEventManager.Instance.ItsTimeToXmas() && Game.IsProduction) {
                return 78;
            } else 
            if (WeeklyEventManager.Instance.ItsTimeToHalloween() && Game.IsProduction) {
                return 70;
            }
            else return currentCycle;
        }
    }
    public int KillsToComplete { get; private set; }
    public int StartCost { get; private set; }
    public int FreeAttemptsPerDay { get; private set; }
    public int FreeAttempts { get { return FreeAttemptsPerDay; } }
    public QuestReward Reward { get; private set; }
    public int MissionID { get; private set; }
    public int UnlockStars { get; private set; }
    /// <summary>
    /// False while TimeToHideButton is DateTime.MaxValue, which marks no pending hide, and false
    /// once that time has passed on the loader's date.
    /// </summary>
    public bool EventButtonVisible
    {
        get { return TimeToHideButton < DateTime.MaxValue && TimeToHideButton > ConfigAndDateLoader.Instance.NTPBasedDate; }
    }

    public string EventName { get { return EventType.ToString(); } }

    #region EventLengthDependOnEventType

    /// <summary>
    /// With production values, one default cycle is 3d6h + 1h30m + 2d16h30m + 1d = 7 days, or 14
    /// days with the longer Active phase. Outside production it is 1h45m + 1m + 4m + 10m = 2 hours.
    /// </summary>
    TimeSpan defaultActiveStateDuration = Game.IsProduction ? new TimeSpan(3, 6, 0, 0) : new TimeSpan(1, 45, 0);

    TimeSpan halloweenActiveStateDuration = Game.IsProduction ? new TimeSpan(10, 6, 0, 0) : new TimeSpan(1, 45, 0);
    TimeSpan xmasActiveStateDuration = Game.IsProduction ? new TimeSpan(10, 6, 0, 0) : new TimeSpan(1, 45, 0);

    TimeSpan defaultRewardWaitingStateDuration = Game.IsProduction ? new TimeSpan(1, 30, 0) : new TimeSpan(0, 1, 0);

    TimeSpan defaultInactiveStateDuration = Game.IsProduction ? new TimeSpan(2, 16, 30, 0) : new TimeSpan(0, 4, 0);
    TimeSpan defaultPreparationStateDuration = Game.IsProduction ? new TimeSpan(1, 0, 0, 0) : new TimeSpan(0, 10, 0);
    #endregion

    DateTime StartingTimePoint { get; set; }
    DateTime XmasStartingTimePoint { get; set; }
    DateTime HalloweenStartingTimePoint { get; set; }

    /// <summary>
    /// Checks Halloween before Xmas, while CurrentEventId and SetEventState check Xmas first.
    /// </summary>
    public TimeSpan ActiveStateDuration
    {
        get
        {
            if (WeeklyEventManager.Instance.ItsTimeToHalloween()) {
                return halloweenActiveStateDuration;
            }
            if (WeeklyEventManager.Instance.ItsTimeToXmas()) {
                return xmasActiveStateDuration;
            }
            else return defaultActiveStateDuration;
        }
    }
    public TimeSpan RewardWaitingStateDuration { get {return defaultRewardWaitingStateDuration;} }
    public TimeSpan InactiveStateDuration { get {return defaultInactiveStateDuration;} }
    public TimeSpan PreparationStateDuration { get { return defaultPreparationStateDuration; } }
    /// <summary>
    /// Offsets from a cycle's start at which each phase ends. They are set in OnDateLoaded and stay
    /// zero until then.
    /// </summary>
    TimeSpan rewardWaitingAfter;
    TimeSpan finishAfter;
    TimeSpan preparationAfter;
    TimeSpan startAfter;
    TimeSpan fullCycleDuration;

    EventStates eventState;

    public EventStates EventState
    {
        get
        {
            return eventState;
        }
        set 
        { 
            // Every assignment raises EventStateChanged, even when the value is unchanged.
            eventState = value;
            EventStateChanged.Invoke(eventState);
        }
    }

    DateTime nextEventStateChangedDateTime;
    int currentCycle;

    public DateTime TimeToSoonToBeCompletedNotification { get; private set; }
    public DateTime TimeToEventStartedNotification { get; private set; }
    public DateTime TimeToGetRewardNotification { get; private set; }
    public DateTime TimeToHideButton { get; private set; }

    void OnDateLoaded()
    {
        // Cumulative offsets: with production defaults they are 3d6h, 3d7h30m, 6d and 7d, and the
        // last one is also the cycle length. ActiveStateDuration is read only here, so the offsets
        // keep the length that held at load time.
        rewardWaitingAfter = ActiveStateDuration;
        finishAfter = rewardWaitingAfter + RewardWaitingStateDuration;
        preparationAfter = finishAfter + InactiveStateDuration;
        startAfter = preparationAfter + PreparationStateDuration;
        fullCycleDuration = startAfter;
        SetEventState();

        UnityEngine.Debug.LogFormat("{0}. Event state changed from WeeklyEvent.OnDateLoaded(). Current state: {1}. Next state change dateTime: {2}", GetType(), EventState, nextEventStateChangedDateTime);
        Initialized.Invoke();
    }

    void OnNTPDateChanged(DateTime currentDateTime)
    {
        // A positive delta is the time left until the next phase change. TimerToNextEvent gets the
        // time left until the next Active start.
        TimeSpan delta = nextEventStateChangedDateTime - currentDateTime;
        TimerUpdated.Invoke(delta);
        TimerToNextEvent.Invoke(TimeToEventStartedNotification - currentDateTime);
        // Once the change time is reached, the state is recomputed from the current date, which
        // also moves nextEventStateChangedDateTime forward.
        if (delta.TotalSeconds <= 0)
        {
            SetEventState();
            if (EventState == EventStates.Active)
            {
                EventVisibleStateChanged(true);
            }

            UnityEngine.Debug.LogFormat("{0}. Event state changed from WeeklyEvent.OnNTPDateChanged(). Current state: {1}. Next state change dateTime: {2}", GetType(), EventState, nextEventStateChangedDateTime);
        }
        if ((TimeToHideButton - currentDateTime).TotalSeconds <= 0)
        {
            // Setting MaxValue makes this branch fire once per hide time, until SetEventState sets
            // a new one.
            TimeToHideButton = DateTime.MaxValue;

            if (!WeeklyEventManager.Instance.NeedShowRewardMenu)
            {
                EventVisibleStateChanged.Invoke(false);
            }
        }
    }

    public void TryHideButton()
    {
        // Raises the hide event without changing TimeToHideButton, so it fires on every call once
        // that time has passed.
        if ((TimeToHideButton - ConfigAndDateLoader.Instance.NTPBasedDate).TotalSeconds <= 0)
        {
            EventVisibleStateChanged.Invoke(false);
        }
    }

    void SetEventState()
    {
        TimeSpan timeSinceStart;
        // Xmas is checked first, so when both checks hold, the Xmas start point is used.
        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            timeSinceStart = ConfigAndDateLoader.Instance.NTPBasedDate - XmasStartingTimePoint;
        }
        else if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            timeSinceStart = ConfigAndDateLoader.Instance.NTPBasedDate - HalloweenStartingTimePoint;
        }
        else
        {
            timeSinceStart = ConfigAndDateLoader.Instance.NTPBasedDate - StartingTimePoint;
        }
        
        // Before the start point, the phase is Preparation until that point. The method then
        // returns before the cycle, event type and notification times are set, so they keep their
        // previous values.
        if (timeSinceStart.TotalSeconds < 0)
        {
            EventState = EventStates.Preparation;
            nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(timeSinceStart.Negate());
            return;
        }

        // Cycle number: 15 days past the start with a 7-day cycle gives 2, and 2 % 3 selects Rage.
        // The type rotates CornFarm, WallMart, Rage, and Xmas overrides all three.
        currentCycle = UnityEngine.Mathf.FloorToInt((float)(timeSinceStart.TotalSeconds / fullCycleDuration.TotalSeconds));
        if (currentCycle % 3 == 0)
        {
            EventType = WeeklyEventManager.EventTypes.CornFarm;
        }
        else if(currentCycle % 3 == 1) 
        {
            EventType = WeeklyEventManager.EventTypes.WallMart;
        }
        else 
        {
            EventType = WeeklyEventManager.EventTypes.Rage;
        }
        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            EventType = WeeklyEventManager.EventTypes.Xmas;
        }

        // When the id changes, the stored id is updated and the passed-levels counter is reset, so
        // progress restarts once per new event id.
        if (WeeklyEventManager.Instance.EventData.CurrentEventId != WeeklyEventManager.Instance.BarricadeLevelsPassedEventId)
        {
            WeeklyEventManager.Instance.BarricadeLevelsPassedEventId = WeeklyEventManager.Instance.EventData.CurrentEventId;
            WeeklyEventManager.Instance.BarricadeLevelsPassed = 0;
        }

        // Time into the current cycle: continuing the example, 15 - 2*7 = 1 day, which is under
        // 3d6h. The phase is therefore Active, with the next change 2d6h away.
        TimeSpan sinceLastCycleStart = TimeSpan.FromSeconds(timeSinceStart.TotalSeconds - fullCycleDuration.TotalSeconds * currentCycle);

        if (sinceLastCycleStart < rewardWaitingAfter)
        {
            EventState = EventStates.Active;
            nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(rewardWaitingAfter - sinceLastCycleStart);
        }
        else if (sinceLastCycleStart < finishAfter)
        {
            EventState = EventStates.RewardWaiting;
            nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(finishAfter - sinceLastCycleStart);
        }
        else if (sinceLastCycleStart < preparationAfter)
        {
            EventState = EventStates.Inactive;
            nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(preparationAfter - sinceLastCycleStart); 
        }
        else
        {
            EventState = EventStates.Preparation;
            nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(startAfter - sinceLastCycleStart);
        }

        // These run last because each one reads the phase and the next change time set above.
        SetTimeToBeCompletedNotification();
        SetTimeToEventStartedNotification();
        SetTimeToGetRewardNotification();
        SetTimeToHideButton();
    }

    /// <summary>
    /// Aims at WeeklyEventSoonToBeCompleted before the Active phase ends. In Preparation the next
    /// change is the Active start, so one Active length is added. In Active, if that moment has
    /// already passed, MaxValue means no notification; Inactive and RewardWaiting always get
    /// MaxValue.
    /// </summary>
    void SetTimeToBeCompletedNotification()
    {
        TimeToSoonToBeCompletedNotification = nextEventStateChangedDateTime.Add(WebConfigParams.Instance.WeeklyEventSoonToBeCompleted.Negate());

        switch (EventState)
        {
            case EventStates.Preparation:
                TimeToSoonToBeCompletedNotification += ActiveStateDuration;
                break;
            case EventStates.Active:
                if (TimeToSoonToBeCompletedNotification <= ConfigAndDateLoader.Instance.NTPBasedDate)
                {
                    TimeToSoonToBeCompletedNotification = DateTime.MaxValue;
                }
                break;
            case EventStates.Inactive:
            case EventStates.RewardWaiting:
                TimeToSoonToBeCompletedNotification = DateTime.MaxValue;
                break;
        }
    }

    /// <summary>
    /// Moves to the start of the next Active phase. From Active it adds the remaining three phases;
    /// in Preparation the next change already is that start.
    /// </summary>
    void SetTimeToEventStartedNotification()
    {
        TimeToEventStartedNotification = nextEventStateChangedDateTime;

        switch (EventState)
        {
            case EventStates.Preparation:
                break;
            case EventStates.Active:
                TimeToEventStartedNotification += RewardWaitingStateDuration + InactiveStateDuration + PreparationStateDuration;
                break;
            case EventStates.RewardWaiting:
                TimeToEventStartedNotification += InactiveStateDuration + PreparationStateDuration;
                break;
            case EventStates.Inactive:
                TimeToEventStartedNotification += PreparationStateDuration;
                break;
        }
    }

    /// <summary>
    /// Points at the end of the current or next RewardWaiting phase. From Inactive it adds the next
    /// cycle's Preparation, Active and RewardWaiting.
    /// </summary>
    void SetTimeToGetRewardNotification()
    {
        TimeToGetRewardNotification = nextEventStateChangedDateTime;

        switch (EventState)
        {
            case EventStates.Preparation:
                TimeToGetRewardNotification += ActiveStateDuration + RewardWaitingStateDuration;
                break;
            case EventStates.Active:
                TimeToGetRewardNotification += RewardWaitingStateDuration;
                break;
            case EventStates.RewardWaiting:
                break;
            case EventStates.Inactive:
                TimeToGetRewardNotification += PreparationStateDuration + ActiveStateDuration + RewardWaitingStateDuration;
                break;
        }
    }

    /// <summary>
    /// Hide time is one minute after RewardWaiting ends. In Inactive, subtracting that phase's
    /// length from its end gives its start, so the time is already past and the next tick acts on
    /// it. In Preparation, MaxValue means no hide is pending.
    /// </summary>
    void SetTimeToHideButton()
    {
        TimeToHideButton = nextEventStateChangedDateTime;

        switch (EventState)
        {
            case EventStates.Preparation:
                TimeToHideButton = DateTime.MaxValue;
                break;
            case EventStates.Active:
                TimeToHideButton += RewardWaitingStateDuration + TimeSpan.FromMinutes(1);
                break;
            case EventStates.RewardWaiting:
                TimeToHideButton += TimeSpan.FromMinutes(1);
                break;
            case EventStates.Inactive:
                TimeToHideButton -= InactiveStateDuration;
                TimeToHideButton += TimeSpan.FromMinutes(1);
                break;
        }
    }

    public void Dispose()
    {
        ConfigAndDateLoader.Instance.Loaded -= OnDateLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
    }
}
