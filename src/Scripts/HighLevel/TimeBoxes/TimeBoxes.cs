/*
 * Manages all time boxes as one singleton: config parsing builds TimeBox definitions, save loading
 * wraps each in a TimeBoxInfo, and NTP date changes refresh their states and the combined CanClaim
 * flag. Until the tutorial is done every index maps to the single tutorial box; claiming it
 * restarts all regular boxes and switches to the configured list. It also turns Spins into clock
 * box packs on a repeating cost cycle and counts claims to prompt for notifications. OnLoad wraps
 * only the TimeBox list present at that moment, so configs read later get no info objects.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

#endregion

//Manager for time boxes interactions.
//Contains Box configurations from config, and info about boxes that should persist
public class TimeBoxes : CommonReader, ISaveable
{
    #region Nested members

    public enum BoxState
    {
        Opening,
        ReadyToClaim
    }

    /// <summary>
    /// Reusable snapshot that GetClockBoxOpeningProgress fills in place.
    /// </summary>
    public class ClockBoxOpeningProgress
    {
        public Shop.Box Box { get; private set; }

        public int CurrentClocks { get; private set; }

        public int NeedClocks { get; private set; }

        public void Set(Shop.Box box, int currentClocks, int needClocks)
        {
            Box = box;
            CurrentClocks = currentClocks;
            NeedClocks = needClocks;
        }
    }

    #endregion

    #region Constants

    public const InGameCurrencies BoxCompleteCurrency = InGameCurrencies.Spins;

    #endregion

    #region Fields

    private TimeBox tutorialTimeBox;
    private TimeBoxInfo tutorialTimeBoxInfo;
    private List<TimeBox> timeBoxes;
    private List<TimeBoxInfo> timeBoxInfos;
    private int claimCounter;
    /// <summary>
    /// Position in the clock box cycle, from 0 to ClockRepeatsBox1: 0 selects the LegBox cost and
    /// pack, any other value selects the Box1 cost and pack.
    /// </summary>
    private int clockBoxOpenCounter;

    #endregion

    #region Properties

    public event Action TutorialCompleted = () => { };
    public event Action<TimeBoxInfo> BoxStateChanged = _ => { };

    public event Action FeatureBecameAvailable = () => { };
    public event Action<bool> CanClaimStateChanged = _ => { };

    public event Action TimeBoxesViewed = () => { };

    public bool IsFeatureAvailable { get; private set; }
    public bool IsTutorialDone { get; private set; }
    public bool CanStart { get; private set; }
    public bool CanClaim { get; private set; }

    /// <summary>
    /// Before the tutorial ends there is no box to speed up; afterwards it is always the regular
    /// box at index 1.
    /// </summary>
    public TimeBoxInfo BoxInfoWithSpeedUp
    {
        get { return IsTutorialDone ? GetBoxInfo(1) : null; }
    }

    public int ClockPointsBox1 { get; private set; }
    public int ClockPointsLegBox { get; private set; }

    public int ClockRepeatsBox1 { get; private set; }
    public TimeSpan TimeUntilClaim
    {
        get
        {
            // Gives the soonest remaining time among opening boxes, or zero when none is opening,
            // which includes the case where every box is ready to claim.
            var boxInfos = BoxInfos.Where(i => i.State == BoxState.Opening);
            if (!boxInfos.Any())
                return TimeSpan.Zero;
            return boxInfos.Min(i => i.TimeRemaining);
        }
    }

    public IEnumerable<TimeBoxInfo> BoxInfos
    {
        get
        {
            int count = GetBoxCount();
            for (int i = 0; i < count; i++)
                yield return GetBoxInfo(i);
        }
    }

    // The box claimed next, as the debug menu shows it: its index, its state and when it began to open.
    public int? ActiveDayID
    {
        get
        {
            var infos = BoxInfos.ToList();
            return infos.Count == 0 ? (int?)null : infos.IndexOf(infos.OrderBy(i => i.TimeRemaining).First());
        }
    }

    public BoxState? ActiveDayState
    {
        get { return ActiveDayID.HasValue ? GetBoxInfo(ActiveDayID.Value).State : (BoxState?)null; }
    }

    public DateTime? StartOpenDate
    {
        get
        {
            if (!ActiveDayID.HasValue)
                return null;
            var startDate = GetBoxInfo(ActiveDayID.Value).StartDate;
            return startDate == DateTime.MinValue ? (DateTime?)null : startDate;
        }
    }

    public DateTime Now
    {
        get { return ConfigAndDateLoader.Instance.NTPBasedDate; }
    }

    #endregion

    #region Singleton

    public static TimeBoxes Instance { get { return instance; } }

    private static TimeBoxes instance = new TimeBoxes();

    private TimeBoxes() : base(string.Empty)
    {
    }

    #endregion

    /// <summary>
    /// Hooks the config, NTP, save-load and star events that drive every refresh below; without
    /// these subscriptions states and flags never update.
    /// </summary>
    public void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    public bool CanClaimWithCurrency(InGameCurrencies currency)
    {
        return BoxInfos.Any(i => i.State == BoxState.ReadyToClaim && i.Reward.Currencies[currency] > 0);
    }

    /// <summary>
    /// LoadItems only appends, so this reset keeps a reload from doubling the list.
    /// </summary>
    public override void ClearLoadedItems()
    {
        timeBoxes = new List<TimeBox>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        tutorialTimeBox = LoadItem(dict, "tut", warn: true);
        // Reads "timeBox1_0", "timeBox1_1" and so on up to the first missing id; only index 1
        // warns when absent, so a missing index 0 quietly leaves the list empty.
        for (int i = 0;; i++)
        {
            TimeBox timeBox = LoadItem(dict, i.ToString(), i == 1);
            if (timeBox != null)
                timeBoxes.Add(timeBox);
            else
                break;
        }

        ClockPointsBox1 = Convert.ToInt32(GetValue(dict, "timeboxes_points_Shop_Box1", 98, warn: true));
        ClockPointsLegBox = Convert.ToInt32(GetValue(dict, "timeboxes_points_LegBox", 99, warn: true));
        ClockRepeatsBox1 = Convert.ToInt32(GetValue(dict, "timeboxes_repeats_Shop_Box1", 9, warn : true));

        return true;
    }

    #region Events

    public void TimeBoxesMenuShowed()
    {
        if (!IsTutorialDone)
            tutorialTimeBoxInfo.OnFirstShow();
        TimeBoxesViewed();
    }

    public void SpeedUpCoinsBox()
    {
        if (!IsTutorialDone)
            return;
        BoxInfoWithSpeedUp.ForceEnd();
    }
    #endregion

    private TimeBox LoadItem(Dictionary<string, object> dict, string id, bool warn = false)
    {
        var values = GetValues(dict, "timeBox1_" + id, warn);
        if (values == null)
            return null;

        // Duration is given in fractional hours, so 1.5 gives 90 minutes, and a missing value
        // gives zero.
        var hourCount_float = Convert.ToSingle(GetValue(values, "Duration", (int)0, warn: true));
        var duration = TimeSpan.FromHours(hourCount_float);

        // Ranks start at 1 and stop at the first missing "timeBoxReward1_<id>_<rank>", which
        // yields the gap-free 1..N keys that ValidateRewards requires.
        int rank_Index = 1;
        var rewards = new SortedList<int, string>();
        while (true)
        {
            var values1 = GetValues(dict, "timeBoxReward1_" + id + "_" + rank_Index, rank_Index == 1);
            if (values1 == null)
                break;

            var reward = (string)GetValue(values1, "Reward", null, warn: true);
            rewards.Add(rank_Index, reward);
            rank_Index++;
        }

        return new TimeBox(id, duration, rewards);
    }

    #region ISaveable

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("TimeBoxes.IsTutorialDone", IsTutorialDone);
        saverServer.SaveItem("TimeBoxes.ClaimCounter", claimCounter);
        saverServer.SaveItem("TimeBoxes.ClockBoxOpenCounter", clockBoxOpenCounter);
        tutorialTimeBoxInfo.OnSave(saverLocal, saverServer);
        foreach (var timeBoxInfo in timeBoxInfos)
            timeBoxInfo.OnSave(saverLocal, saverServer);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        timeBoxInfos = new List<TimeBoxInfo>();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // A fresh save starts with the tutorial not done, claimCounter 3 and the clock cycle at 0;
        // the tutorial box is wrapped before the regular ones.
        IsTutorialDone = loaderServer.LoadItem("TimeBoxes.IsTutorialDone", false);
        claimCounter = loaderServer.LoadItem("TimeBoxes.ClaimCounter", 3);
        clockBoxOpenCounter = loaderServer.LoadItem("TimeBoxes.ClockBoxOpenCounter", 0);
        tutorialTimeBoxInfo = OnLoadBox(tutorialTimeBox, loaderLocal, loaderServer, isTutorial: true);
        foreach (var timeBox in timeBoxes)
            this.timeBoxInfos.Add(OnLoadBox(timeBox, loaderLocal, loaderServer, isTutorial: false));
    }

    #endregion

    /// <summary>
    /// Handlers are attached after OnLoad, so the state set while loading raises nothing here.
    /// </summary>
    private TimeBoxInfo OnLoadBox(TimeBox box, ILoader loaderLocal, ILoader loaderServer, bool isTutorial)
    {
        var boxInfo = new TimeBoxInfo(box);
        boxInfo.OnLoad(loaderLocal, loaderServer, isTutorial);
        boxInfo.RewardClaimed += OnRewardClaimed;
        boxInfo.StateChanged += OnBoxStateChanged;
        return boxInfo;
    }

    /// <summary>
    /// Any box whose rewards fail validation throws out of this handler.
    /// </summary>
    void OnConfigLoaded()
    {
        foreach (var box in timeBoxes)
            box.ValidateRewards();
    }

    void OnSaveGameLoaded()
    {
        // After a save load both flags are recomputed quietly, so listeners get no event for
        // restored state.
        UpdateIsFeatureAvailable(raiseEvent : false);
        UpdateCanClaimState(raiseEvent : false);
    }

    private void OnNTPDateChanged(DateTime ntpDate)
    {
        UpdateBoxStates();
        UpdateCanClaimState();
    }

    private void OnTotalEarnedStarsChanged(int lastTotalStars, int totalStars)
    {
        UpdateIsFeatureAvailable();
    }

    private void UpdateIsFeatureAvailable(bool raiseEvent = true)
    {
        // Availability is sticky: once the star total reaches TimeBoxesUnlockStars it is never
        // rechecked or cleared.
        if (IsFeatureAvailable)
            return;

        int totalStars = MissionsStorage.Instance.GetTotalEarnedStars();
        int config = WebConfigParams.Instance.TimeBoxesUnlockStars;
        IsFeatureAvailable = totalStars >= config;
        if (raiseEvent && IsFeatureAvailable)
            FeatureBecameAvailable();
    }

    public TimeBoxInfo GetBoxInfo(int index)
    {
        // Before the tutorial ends every index returns the tutorial info, matching the count of 1
        // from GetBoxCount.
        return IsTutorialDone ? timeBoxInfos[index] : tutorialTimeBoxInfo;
    }

    public int GetBoxCount()
    {
        return IsTutorialDone ? timeBoxes.Count : 1;
    }

    /// <summary>
    /// The tutorial claim ends the tutorial and skips the counter; claimCounter is pre-incremented
    /// and loads as 3, so a fresh save prompts on the third regular claim (4, 5, 6) and then every
    /// sixth.
    /// </summary>
    private void OnRewardClaimed(TimeBoxInfo info)
    {
        if (info == tutorialTimeBoxInfo)
        {
            OnTutorialBoxClaimed();
            return;
        }

        // Every 6th tap on the claim button - we show the notification menu
        if ( ++claimCounter % 6 == 0 )
        {
            NotificationManager.Instance.TryShowNotificationRequestMenu();
        }
}

    void OnTutorialBoxClaimed()
    {
        // Restarts every regular box from now before switching over, so none of them is ready to
        // claim straight away.
        foreach (var timeBoxInfo in timeBoxInfos)
        {
            timeBoxInfo.OnFirstShow();
        }
        CompleteTutorial();
    }

    public void CompleteTutorial()
    {
        IsTutorialDone = true;
        TutorialCompleted();
    }

    void UpdateBoxStates()
    {
        int boxCount = GetBoxCount();
        DateTime date = ConfigAndDateLoader.Instance.NTPBasedDate;
        for (int i = 0; i < boxCount; i++)
        {
            var boxInfo = GetBoxInfo(i);
            boxInfo.UpdateState(date);
        }
    }

    void OnBoxStateChanged(TimeBoxInfo boxInfo)
    {
        BoxStateChanged(boxInfo);
    }

    void UpdateCanClaimState(bool raiseEvent = true)
    {
        // Raises CanClaimStateChanged only when the flag actually flips.
        bool canClaim = BoxInfos.Any(i => i.State == BoxState.ReadyToClaim);
        if (canClaim != CanClaim)
        {
            CanClaim = canClaim;
            if(raiseEvent)
                CanClaimStateChanged(canClaim);
        }
    }

    private int GetClocksNeededForCurrentBox()
    {
        if (clockBoxOpenCounter == 0)
            return ClockPointsLegBox;

        return ClockPointsBox1;
    }

    private Shop.Box GetCurrentOpeningClockBox()
    {
        // Casts 1 for counter 0 and 0 otherwise, paired with the costs chosen in
        // GetClocksNeededForCurrentBox.
        return (Shop.Box)(clockBoxOpenCounter == 0 ? 1 : 0);
    }

    /// <summary>
    /// Opens as many clock boxes as Spins allow, requiring both the real and the visual amount to
    /// cover each cost, sums one pack per opening and gives the total once; returns null if nothing
    /// opened. With costs 99 then 98 and 200 Spins it opens at 99 (101 left), then at 98 (3 left),
    /// then stops with two packs.
    /// </summary>
    public QuestReward ProcessClockReward()
    {
        QuestReward sumReward = null;
        while (true)
        {
            int needSpins = GetClocksNeededForCurrentBox();
            int visualCurrentSpins = MoneyManager.Instance.CurrencyVisualAmount(InGameCurrencies.Spins);
            int currentSpins = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Spins);

            if (visualCurrentSpins < needSpins || currentSpins < needSpins)
                break;
   
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Spins, needSpins);
            QuestReward reward = new QuestReward();
            reward.Packs[GetCurrentOpeningClockBox()] = 1;
            sumReward = sumReward == null ? reward : sumReward + reward;
            clockBoxOpenCounter++;

            // With ClockRepeatsBox1 at 9 the counter runs 0..9: one LegBox-cost opening, then nine
            // Box1-cost openings, then it wraps to 0.
            if (clockBoxOpenCounter >= ClockRepeatsBox1 + 1)
                clockBoxOpenCounter = 0;
        }

        if (sumReward != null)
            sumReward.Give(seed: DropManager.RandomSeed.Common);

        return sumReward;
    }

    /// <summary>
    /// One shared instance is overwritten on every call, so a reference kept by a caller changes on
    /// the next call.
    /// </summary>
    private ClockBoxOpeningProgress clockBoxOpeningProgress = new ClockBoxOpeningProgress();
    public ClockBoxOpeningProgress GetClockBoxOpeningProgress()
    {
        clockBoxOpeningProgress.Set(
            GetCurrentOpeningClockBox(),
            MoneyManager.Instance.CurrencyVisualAmount(InGameCurrencies.Spins),
            GetClocksNeededForCurrentBox());
        return clockBoxOpeningProgress;
    }
}
