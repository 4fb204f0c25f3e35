/*
 * Tracks the player's stamina as a singleton. Time refills it up to a configured maximum, while
 * explicit additions may go past that up to a hard cap of 999. Each NTP date change and each load
 * runs Regenerate, which turns the whole intervals elapsed since lastGainTime into stamina. A
 * stash lets callers add stamina at once while the displayed value (StaminaVisual) waits until
 * AddFromStash or a scene controller change releases it. Only stamina and lastGainTime are saved,
 * and the stash is cleared before a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StaminaManager : SaveGame.ISaveable
{
    public const int MinStaminaDropFromCase = 2;
    private const int TotalMaxStamina = 999;

    [Serializable]
    public enum StaminaDropType
    {
        Common = 0,
        Rare,
    }

    [Serializable]
    public class StaminaDrop
    {
        public StaminaDrop(StaminaDropType dropType, int count, int weight, bool isRare, int cost, string localizationKey)
        {
            DropType = dropType;
            Count = count;
            Weight = weight;
            IsRare = isRare;
            Cost = cost;
            LocalizationKey = localizationKey;
        }

        public StaminaDropType DropType { get; private set; }
        public int Count { get; private set; }
        public int Weight { get; private set; }
        public bool IsRare { get; private set; }
        public int Cost { get; private set; }

        public string LocalizationKey { get; private set; }
    }

    /// <summary>
    /// Built statically, so the drop table exists before Init or OnLoad run; the regeneration
    /// interval is read only in OnLoad.
    /// </summary>
    private static StaminaManager instance = new StaminaManager();

    private int maxStamina;
    private int stamina;
    private int staminaStash;

    /// <summary>
    /// Start of the current regeneration interval; Regenerate advances it by whole intervals, so
    /// partial time carries over.
    /// </summary>
    private DateTime lastGainTime;
    
    private float staminaMinutesToGain;
    private SortedList<StaminaDropType, StaminaDrop> staminaDropInfo;

    private StaminaManager()
    {
        // Keyed by type, so Values is ordered Common then Rare; GetRandomStaminaDrop picks by that
        // index order, with weights 80 and 20.
        SortedList<StaminaDropType, StaminaDrop> tmp = new SortedList<StaminaDropType, StaminaDrop>();
        tmp.Add(StaminaDropType.Common, new StaminaDrop(StaminaDropType.Common, 2, 80, false, 60, "gui.menu.AssistantPackOpen.barrel"));
        tmp.Add(StaminaDropType.Rare, new StaminaDrop(StaminaDropType.Rare, 8, 20, true, 120, "gui.menu.AssistantPackOpen.fullBarrel"));
        staminaDropInfo = tmp;
    }

    public event Action<int> StaminaVisualChanged = delegate { };
    public event Action<int, int> StaminaChanged = delegate { };

    public static StaminaManager Instance
    {
        get { return instance; }
    }

    public int StaminaVisual
    {
        get { return stamina - staminaStash; }
    }

    public int Stamina
    {
        get { return stamina; }
    }

    public bool IsFull
    {
        get { return Stamina >= MaxStamina; }
    }

    public int MaxStamina
    {
        // Lazily cached from config; zero is treated as not yet read, so the config is queried
        // again on every access while it stays zero.
        get { return maxStamina == 0 ? maxStamina = WebConfigParams.Instance.MaxStamina : maxStamina; }
    }

    public TimeSpan RemainingTime
    {
        get
        {
            // Time left until the next regeneration tick; it can be negative when the clock has
            // passed the tick before Regenerate runs.
            return lastGainTime + TimeSpan.FromMinutes(staminaMinutesToGain) - ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }
    
    public static bool ParseStamina(string s, out StaminaDropType type, bool logWarning = false)
    {
        try
        {
            // Enum.Parse throws ArgumentException for an unknown name; the catch falls back to
            // Common and reports false.
            type = (StaminaDropType) Enum.Parse(typeof (StaminaDropType), s);
        }
        catch (ArgumentException)
        {
            if (logWarning)
            {
                Debug.LogWarning("Can't parse stamina: " + s);
            }

            type = StaminaDropType.Common;
            return false;
        }

        return true;
    }

    public void Init()
    {
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPBasedDateChanged;
        // Whenever the scene controller changes, the whole stash is released to the visual value.
        Game.Instance.SceneControllerChanged += c => AddFromStash(staminaStash);
    }

    public void Add(int amount)
    {
        AddInternal(amount, true);
    }

    private void AddInternal(int amount, bool raiseEvent)
    {
        if (amount == 0 || stamina >= TotalMaxStamina)
        {
            return;
        }

        if (amount < 0)
        {
            throw new InvalidOperationException();
        }

        int oldValue = stamina;
        stamina += amount;

        if (stamina > TotalMaxStamina)
        {
            stamina = TotalMaxStamina;
        }

        if (raiseEvent)
        {
            StaminaVisualChanged(StaminaVisual);
            StaminaChanged(oldValue, Stamina);
        }
    }

    public void Remove(int amount)
    {
        if (amount < 0 || amount > stamina)
        {
            throw new InvalidOperationException();
        }

        int oldValue = stamina;
        stamina -= amount;

        // Leaving the full state restarts the interval clock, so time spent full does not count
        // toward regeneration.
        if (oldValue >= MaxStamina && stamina < MaxStamina)
        {
            lastGainTime = ConfigAndDateLoader.Instance.NTPBasedDate;
        }

        StaminaChanged(oldValue, Stamina);
        StaminaVisualChanged(StaminaVisual);
    }

    public void AddToStash(int amount)
    {
        // Clamped to keep stamina within 999: at 990, a request of 20 adds and stashes 9.
        if (amount > TotalMaxStamina - stamina)
        {
            amount = TotalMaxStamina - stamina;
        }

        int oldValue = stamina;
        stamina += amount;
        staminaStash += amount;
        StaminaChanged(oldValue, Stamina);
    }

    public void AddFromStash(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        // Asking for more than is stashed releases only what is there and logs a warning.
        int actualStashAmount = Mathf.Min(staminaStash, amount);

        if (amount > staminaStash)
        {
            Debug.LogWarning(
                string.Format(
                    "StaminaManager.AddFromStash: not enough stamina in stash, requested {0}, in stash {1}", amount,
                    staminaStash));
        }

        staminaStash -= actualStashAmount;
        StaminaVisualChanged(StaminaVisual);
    }

	void Refill()
	{
		var missingStamina = MaxStamina - stamina;
		if (missingStamina > 0)
			Add(missingStamina);
	}

    private void OnNTPBasedDateChanged(DateTime ntpBasedDate)
    {
        Regenerate(ntpBasedDate, true);
    }

    private void Regenerate(DateTime ntpBasedDate, bool raiseEvent)
    {
        // A date at or before the last gain, as when the clock moves back, only resets the
        // interval start and grants nothing.
        if (lastGainTime >= ntpBasedDate)
        {
            lastGainTime = ntpBasedDate;
            return;
        }

        // While full, lastGainTime is left as it is; Remove resets it once stamina drops below the
        // maximum.
        if (stamina >= MaxStamina)
        {
            return;
        }

        float staminaMinutesToGain = this.staminaMinutesToGain;

        TimeSpan diff = (ntpBasedDate - lastGainTime);
        // Counts whole intervals elapsed: with 5 minutes per point and 17 minutes passed, ticks is
        // 3.
        int ticks = (int) ((float) diff.TotalMinutes / staminaMinutesToGain);

        if (ticks > 0)
        {
            // The start advances by every elapsed interval even when ticks is capped below, so
            // surplus time is dropped; in the example it moves 15 minutes and keeps 2.
            lastGainTime += TimeSpan.FromMinutes(ticks * staminaMinutesToGain);

            if (ticks > MaxStamina - stamina)
            {
                ticks = MaxStamina - stamina;
            }

            AddInternal(ticks, raiseEvent);
        }
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Stashed amounts are already part of stamina, so they are saved as real stamina.
        saverServer.SaveItem("StaminaManager.stamina", stamina);
        saverServer.SaveItem("StaminaManager.lastGainTime", lastGainTime);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        staminaStash = 0;
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A missing save starts full; the interval is loaded before Regenerate, which then credits
        // time passed offline without raising events.
        stamina = loaderServer.LoadItem("StaminaManager.stamina", MaxStamina);
        lastGainTime = loaderServer.LoadItem("StaminaManager.lastGainTime", ConfigAndDateLoader.Instance.NTPBasedDate);
        staminaMinutesToGain = WebConfigParams.Instance.StaminaMinutesToGain;
        Regenerate(ConfigAndDateLoader.Instance.NTPBasedDate, false);
    }

    public TimeSpan GetTimeUntilStaminaFill()
    {
        int missingPounds = MaxStamina - stamina;

        if (missingPounds <= 0)
        {
            return TimeSpan.Zero;
        }

        // Remaining full intervals plus the current partial one: a 10-minute interval, 3 missing
        // and 4 minutes remaining give 10*2+4 = 24 minutes.
        float totalMinutes = staminaMinutesToGain * (missingPounds - 1) + (float) RemainingTime.TotalMinutes;
        TimeSpan res = TimeSpan.FromMinutes(totalMinutes);
        return res;
    }

    public StaminaDrop GetStaminaDrop(StaminaDropType type)
    {
        return staminaDropInfo[type];
    }

    public StaminaDrop GetRandomStaminaDrop()
    {
        return DropManager.GenerateDrop(staminaDropInfo.Count, i => staminaDropInfo.Values[i],
            i => staminaDropInfo.Values[i].Weight);
    }

    public string GetStaminaDropName(StaminaDropType type)
    {
        StaminaDrop drop = staminaDropInfo[type];
        return LocalizationManager.Instance.Get(drop.LocalizationKey);
    }
}
