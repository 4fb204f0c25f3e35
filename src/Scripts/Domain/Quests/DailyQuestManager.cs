/*
 * Runs one timed daily quest at a time. Quest definitions come from config, and they become
 * available as the player's total earned stars reach each quest's range. Each time the current
 * quest's expiry passes, one unused available quest is picked at random. While a quest is active,
 * exactly one game event handler counts progress into doneTarget, and every visible change is
 * reported through DailyQuestChanged. A coroutine checks the network-based clock once a second to
 * expire unfinished quests, while finished ones wait for ClaimReward. Quest id, progress, expiry
 * and the used-quest list are stored through the server saver, and OnLoad rebuilds the event
 * subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

internal class DailyQuestManager : CommonReader, ISaveable
{
    /// <summary>
    /// Parsed by name from the config "type" field; None also ends the config list in LoadItems.
    /// Only Kill, TakeStars, WinMissions and SpendFuel have a handler in Subscribe, so any other
    /// type makes Subscribe throw.
    /// </summary>
    public enum DailyQuestType
    {
        None         = 0,
        BarrelKill   = 1,
        Win3         = 2,
        WoFarmer     = 3,
        Generator    = 4,
        Use          = 5,
        FindItem     = 6,
        Kill         = 7,
        TakeStars    = 8,
        WinMissions  = 9,
        SpendFuel    = 10,
    }

    /// <summary>
    /// One config entry; the quest can be unlocked while UnlockStars &lt;= total stars &lt;
    /// LockStars.
    /// </summary>
    public struct DailyQuestData
    {
        public DailyQuestType Type { get; set; }

        public int Target { get; set; }

        public string Param { get; set; }

        public QuestReward Reward { get; set; }

        public string Description { get; set; }

        public int UnlockStars { get; set; }

        public int LockStars { get; set; }
    }

    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check; the flags are "has
    /// unseen changes" and "is complete".
    /// </summary>
    public event Action<DailyQuestData, bool, bool> DailyQuestChanged = (quest, isUpdated, isComplete) => {};

    /// <summary>
    /// LoadItems numbers quests from 1, so 0 means no current quest.
    /// </summary>
    const int InvalidQuestId = 0;

    public static DailyQuestManager Instance
    {
        get { return instance; }
    }

    DailyQuestData CurrentQuestConfig
    {
        // Whenever HasQuest is true, currentQuest must be a key of dailyQuestsConfig, or the
        // indexer throws.
        get { return HasQuest ? dailyQuestsConfig[currentQuest] : new DailyQuestData(); }
    }

    public bool HasQuest
    {
        get { return currentQuest != InvalidQuestId; }
    }

    public bool IsUpdated { get; private set; }

    public bool IsComplete
    {
        get { return HasQuest && doneTarget >= CurrentQuestConfig.Target; }
    }

    public QuestReward Reward
    {
        get { return HasQuest ? CurrentQuestConfig.Reward : new QuestReward(); }
    }

    public float Progress
    {
        // Example: 3 done of target 5 gives 0.6, and overshooting clamps to 1.
        get { return HasQuest ? Mathf.Clamp01((float)doneTarget / CurrentQuestConfig.Target) : 0f; }
    }

    public string ProgressText
    {
        get { return HasQuest ? string.Format("{0}/{1}", doneTarget, CurrentQuestConfig.Target) : String.Empty; }
    }

    public string Description
    {
        get
        {
            if (!HasQuest)
                return String.Empty;

            // The prefix depends on progress (none yet, finished, in progress), and the quest's
            // own description follows after a blank line.
            var description = doneTarget == 0 ?
                LocalizationManager.Instance.Get("gui.menu.dailyquest.begin") :
                    IsComplete ? LocalizationManager.Instance.Get("gui.menu.dailyquest.complete") : LocalizationManager.Instance.Get("gui.menu.dailyquest.agitation");
            
            description += "\n\n" + LocalizationManager.Instance.Get(CurrentQuestConfig.Description);
            
            return description;
        }
    }

    int currentQuest = InvalidQuestId;
    int doneTarget = 0;
    string param;
    /// <summary>
    /// Advanced in whole steps of duration seconds by SelectNewQuest.
    /// </summary>
    DateTime expireCurrentQuestDateTime = new DateTime();
    int duration = 0;

    Dictionary<int, DailyQuestData> dailyQuestsConfig = new Dictionary<int, DailyQuestData>();
    /// <summary>
    /// Only CheckQuestUnlock adds to this list, and OnSaveLoaded rebuilds it from the restored star
    /// total.
    /// </summary>
    List<int> unlockedQuests = new List<int>();
    /// <summary>
    /// Quests used this cycle, excluded from selection until every unlocked quest has been used.
    /// </summary>
    List<int> doneQuests = new List<int>();

    /// <summary>
    /// True only when the current step is the quest's first progress, so CheckQuestState notifies
    /// on the first step and on completion only.
    /// </summary>
    bool doUpdate;
    bool isTimerStarted;
    bool isSubscribed;
    
    static DailyQuestManager instance = new DailyQuestManager();

    DailyQuestManager() : base("quests_")
    {
        SaveGameService.Instance.LoadedMultiple += OnSaveLoaded;
    }
    
    void OnSaveLoaded()
    {
        unlockedQuests.Clear();
        CheckQuestUnlock(InvalidQuestId, MissionsStorage.Instance.GetTotalEarnedStars());

        StartTimer();
    }

    void StartTimer()
    {
        // Without an unlocked quest, selection would have nothing to pick, so the loop is not
        // started.
        if (unlockedQuests.Count > 0 && !isTimerStarted)
            Game.Instance.StartCoroutine(CoCheckTimer());
    }

    IEnumerator CoCheckTimer()
    {
        // isTimerStarted is set only after this wait, and from then on later StartTimer calls
        // start no second loop.
        yield return new WaitForEndOfFrame();
        isTimerStarted = true;

        while (true)
        {
            // A finished but unclaimed quest never expires here. After ClaimReward, currentQuest
            // is 0, so the next quest is picked once the expiry time passes.
            if (expireCurrentQuestDateTime < ConfigAndDateLoader.Instance.NTPBasedDate && !IsComplete)
                ExpireQuest();

            yield return new WaitForSeconds(1f);
        }
    }

    void ExpireQuest()
    {
        // After a claim, currentQuest is already 0 and the quest is already in doneQuests.
        if (currentQuest != InvalidQuestId)
            doneQuests.Add(currentQuest);

        // Must run before SelectNewQuest replaces currentQuest, because UnSubscribe picks the
        // event by the current quest's type.
        UnSubscribe();
        SelectNewQuest();
    }

    void SelectNewQuest()
    {
        var availableQuests = new List<int>(unlockedQuests);

        foreach (var q in doneQuests)
            availableQuests.Remove(q);

        // When all unlocked quests are used, doneQuests is cleared and selection retried once;
        // with nothing unlocked, no quest is set.
        if (availableQuests.Count == 0)
        {
            if (doneQuests.Count != 0)
            {
                doneQuests.Clear();
                SelectNewQuest();
            }
            
            return;
        }

        // Keeps expiry aligned to its start. Example: expiry at midnight, duration 86400, now 2.5
        // days later gives three steps, landing on the next midnight.
        while (expireCurrentQuestDateTime < ConfigAndDateLoader.Instance.NTPBasedDate)
            expireCurrentQuestDateTime = expireCurrentQuestDateTime.AddSeconds(duration);

        currentQuest = availableQuests[UnityEngine.Random.Range(0, availableQuests.Count)];
        doneTarget   = 0;
        param        = CurrentQuestConfig.Param;

        SetupDailyQuest(true);
    }

    /// <summary>
    /// Fires the event before Subscribe, which throws for unsupported types.
    /// </summary>
    void SetupDailyQuest(bool isUpdated)
    {
        IsUpdated = isUpdated;
        DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        Subscribe();
    }

    void OnUnitKilled(CommonUnitBehaviour unit)
    {
        // Captured before counting, so it is true only on the first progress.
        doUpdate = doneTarget == 0;

        // The checks are independent, so a unit that is both a zombie and a big zombie adds 2.
        if (unit.Type == UnitType.Zombie)
            doneTarget++;
        if (UnitsManager.IsBigZombie(unit.CreatureType))
            doneTarget++;

        CheckQuestState();
    }

    void OnMissionWin(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        doUpdate = doneTarget == 0;
        doneTarget++;
        CheckQuestState();
    }

    void OnStarsEarned(int oldValue, int newValue)
    {
        doUpdate = doneTarget == 0;
        doneTarget += (newValue - oldValue);
        CheckQuestState();
    }

    void OnStaminaChanged(int oldValue, int newValue)
    {
        // Only decreases count: stamina 10 to 7 adds 3, while rises are ignored.
        if (oldValue - newValue > 0)
        {
            doUpdate = doneTarget == 0;
            doneTarget += (oldValue - newValue);
            CheckQuestState();
        }
    }

    void CheckQuestState()
    {
        if (IsComplete)
            FinishQuest();
        else if (doUpdate)
        {
            IsUpdated = true;
            DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        }
    }

    void FinishQuest()
    {
        // Stops counting past the target; currentQuest stays set until ClaimReward.
        UnSubscribe();
        IsUpdated = true;
        DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        StartTimer();
    }

    void Subscribe()
    {
        // UnSubscribe mirrors this switch, so both must list the same types and events.
        switch (CurrentQuestConfig.Type)
        {
            case DailyQuestType.Kill:
                Events.Instance.UnitKilled += OnUnitKilled;
                break;
            case DailyQuestType.TakeStars:
                MissionsStorage.Instance.TotalEarnedStarsChanged += OnStarsEarned;
                break;
            case DailyQuestType.WinMissions:
                MissionsStorage.Instance.MissionWon += OnMissionWin;
                break;
            case DailyQuestType.SpendFuel:
                StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
                break;
            default:
                throw new NotSupportedException("Invalid daily quest type");
        }
        
        isSubscribed = true;
    }

    void UnSubscribe()
    {
        // Skips when nothing is subscribed or there is no quest type to look up.
        if (!isSubscribed || currentQuest == InvalidQuestId)
            return;
        
        switch (CurrentQuestConfig.Type)
        {
            case DailyQuestType.Kill:
                Events.Instance.UnitKilled -= OnUnitKilled;
                break;
            case DailyQuestType.TakeStars:
                MissionsStorage.Instance.TotalEarnedStarsChanged -= OnStarsEarned;
                break;
            case DailyQuestType.WinMissions:
                MissionsStorage.Instance.MissionWon -= OnMissionWin;
                break;
            case DailyQuestType.SpendFuel:
                StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
                break;
        }
        isSubscribed = false;
    }

    public void SetViewed()
    {
        // IsComplete is false without a quest, so this returns exactly when there is no current
        // quest.
        if (currentQuest == InvalidQuestId && !IsComplete)
            return;
        
        IsUpdated = false;
        DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
    }

    public QuestReward ClaimReward()
    {
        // null means there is nothing to claim: no quest, unfinished, or id missing from config.
        if (currentQuest == InvalidQuestId || !IsComplete)
            return null;

        if (!dailyQuestsConfig.ContainsKey(currentQuest))
            return null;

        var reward = CurrentQuestConfig.Reward.Clone();
        reward.Give(true, true, DropManager.RandomSeed.Common);
        // Recorded as used so it is not picked again this cycle.
        doneQuests.Add(currentQuest);
        currentQuest = InvalidQuestId;
        // Listeners receive an empty quest with both flags false, showing that no quest is active.
        DailyQuestChanged(new DailyQuestData(), false, false);
        return reward;
    }

    public void CleanupBeforeOnLoad()
    {
        UnSubscribe();
        doneQuests.Clear();
        // Defaults expiry to the start of the network-based day; OnLoad replaces this with the
        // saved value when present.
        expireCurrentQuestDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // OnSave stores the id as a string, hence the conversion.
        currentQuest = Convert.ToInt32(loaderServer.LoadItem("DailyQuest.currentQuest", InvalidQuestId));

        expireCurrentQuestDateTime = loaderServer.LoadItem("DailyQuest.expireQuest", ConfigAndDateLoader.Instance.NTPBasedDate.Date);

        JArray arr = loaderServer.LoadItem("DailyQuest.doneQuests", (JArray)null);
        if (arr != null)
            doneQuests = (List<int>) arr.ToObject(typeof (List<int>));

        doneTarget = loaderServer.LoadItem("DailyQuest.doneTarget", InvalidQuestId);

        param = loaderServer.LoadItem("DailyQuest.param", String.Empty);

        IsUpdated = loaderServer.LoadItem("DailyQuest.isUpdated", false);

        if (!HasQuest)
            return;

        // An unfinished quest resubscribes with its saved unseen flag; a finished one stays
        // unsubscribed and is reported as updated.
        if (!IsComplete)
            SetupDailyQuest(IsUpdated);
        else if (currentQuest != InvalidQuestId)
        {
            IsUpdated = true;
            DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        }
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("DailyQuest.currentQuest", currentQuest.ToString());
        
        saverServer.SaveItem("DailyQuest.expireQuest", expireCurrentQuestDateTime);

        saverServer.SaveItem("DailyQuest.doneQuests", JArray.FromObject(doneQuests));

        saverServer.SaveItem("DailyQuest.doneTarget", doneTarget);

        saverServer.SaveItem("DailyQuest.param", param);

        saverServer.SaveItem("DailyQuest.isUpdated", IsUpdated);
    }

    public override void ClearLoadedItems()
    {
        // Pairs with the subscription added in LoadItems, so a reload does not register
        // CheckQuestUnlock twice.
        MissionsStorage.Instance.TotalEarnedStarsChanged -= CheckQuestUnlock;
        dailyQuestsConfig.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        MissionsStorage.Instance.TotalEarnedStarsChanged += CheckQuestUnlock;
        
        // Ids are consecutive from 1; the first missing or None-typed entry ends the list.
        var i = 1;
        while (true)
        {
            var data = LoadData(dict, i);
            if (data.Type == DailyQuestType.None)
                break;

            // Add throws on a duplicate id, so ClearLoadedItems must run before loading again.
            dailyQuestsConfig.Add(i, data);

            ++i;
        }
        return true;
    }

    /// <summary>
    /// Example: UnlockStars 10 and LockStars 50 unlock the quest at 10 to 49 stars. Nothing is
    /// removed here, so passing LockStars later leaves the quest unlocked until OnSaveLoaded
    /// rebuilds the list.
    /// </summary>
    void CheckQuestUnlock(int oldStars, int newStars)
    {
        foreach (var q in dailyQuestsConfig)
        {
            if (q.Value.UnlockStars <= newStars)
            {
                if (q.Value.LockStars > newStars && !unlockedQuests.Contains(q.Key))
                    unlockedQuests.Add(q.Key);
            }
        }

        if (unlockedQuests.Count >= 1)
            StartTimer();
    }

    DailyQuestData LoadData(Dictionary<string, object> dict, int id)
    {
        // Reread for every entry; 86400 seconds is one day.
        duration = Convert.ToInt32(GetValue(dict, "param_DailyBonusDuration", 86400, false));

        const string key = "quest_";
        var values = GetValues(dict, key + id, false);
        var data = new DailyQuestData();
        // A missing entry keeps the default struct, whose Type None stops LoadItems.
        if (values != null)
        {
            // Enum.Parse is case-sensitive and throws for names not in DailyQuestType.
            data.Type = (DailyQuestType) Enum.Parse(typeof (DailyQuestType), (string) GetValue(values, "type", "None"));
            data.Target = Convert.ToInt32(GetValue(values, "target", 1));
            data.Param = Convert.ToString(GetValue(values, "param", String.Empty, false));
            data.Reward = QuestReward.Parse((string)GetValue(values, "reward", String.Empty));
            data.Description = (string)GetValue(values, "description", String.Empty);
            // With both bounds defaulted to 999, the range is empty and the quest never unlocks.
            data.UnlockStars = Convert.ToInt32(GetValue(values, "unlockStars", 999));
            data.LockStars = Convert.ToInt32(GetValue(values, "lockStars", 999, false));
        }

        return data;
    }
}
