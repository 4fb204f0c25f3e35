/*
 * Holds configured buff values and the player's stored buff counts. Config comes through the
 * CommonReader hooks: ClearLoadedItems must create buffInfos before LoadItems fills one BuffInfo
 * per buff type, and each one is then queried per bus level. Stored counts are saved only through
 * the server saver. Each change raises BuffStorageChanged, and changes made while suspended are
 * merged into one event raised on resume. Init subscribes to save loads and star changes, which
 * set IsFeatureAvailable from the star threshold in web config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SaveGame;
using Newtonsoft.Json.Linq;
using System.Globalization;

public class BuffManager : CommonReader, ISaveable
{
    /// <summary>
    /// Each member before Count names a key that LoadItems requires in every buff entry; Count only
    /// bounds that loop.
    /// </summary>
    public enum RankDependentType
    {
        Value,
        InGameDuration,
        Count,
    }

    /// <summary>
    /// LoadItems walks the values from 0 to Count - 1; None and Count are markers that
    /// AddBuffToStorage rejects.
    /// </summary>
    public enum Type
    {
        None = -1,

        EnhancedTeam,       // усиление: кол-во жизней членов команды (присоединенных через эгриды)
        ImprovedGenerator,  // усиление: скорость перезарядки хабов
        EnergyDrink,        // усиление: скорость монетки
        Count,
    }

    /// <summary>
    /// Starts with an empty handler, so raising it with no subscribers does not hit a null
    /// delegate.
    /// </summary>
    public event Action BuffStorageChanged = () => { };
    /// <summary>
    /// Created only in ClearLoadedItems, so it stays null until that hook runs.
    /// </summary>
    private Dictionary<Type, BuffInfo> buffInfos;
    /// <summary>
    /// A missing key means a count of zero; see GetBuffCount.
    /// </summary>
    private Dictionary<Type, int> buffStorage = new Dictionary<Type, int>();
    private bool eventItemAddedIsSuspended;
    private bool eventItemAddedWillRaiseOnResume;

    static BuffManager instance = new BuffManager();
    public static BuffManager Instance { get { return instance; } }

    public int TotalBuffCount
    {
        // Sums every stored count, so empty storage gives 0.
        get { return buffStorage.Sum(b => b.Value); }
    }

    /// <summary>
    /// Returns the live dictionary, so changes made through it raise no BuffStorageChanged.
    /// </summary>
    public Dictionary<Type, int> BuffStorage
    {
        get { return buffStorage; }
    }

    public int Level
    {
        // Rank-dependent lookups default to this bus level.
        get { return BusManager.Instance.Level; }
    }

    public int MaxLevel
    {
        get { return BusManager.Instance.MaxLevel; }
    }

    public bool IsFeatureAvailable { get; private set; }

    private BuffManager() : base("buff_")
    {
    }

    public static Sprite GetBuffLight(Type type, SpriteHolder lightsHolder)
    {
        switch (type)
        {
            case Type.EnhancedTeam:
                return lightsHolder.GetSprite("Red");
            case Type.ImprovedGenerator:
                return lightsHolder.GetSprite("LightBlue");
            case Type.EnergyDrink:
                return lightsHolder.GetSprite("Magenta");
            default:
                return null;
        }
    }

    public static bool IsRageEventBuff(Type buffType)
    {
        return buffType == Type.EnergyDrink;
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here: "EnergyDrink" parses, "energydrink" does not. A null
    /// string throws ArgumentNullException, which is an ArgumentException, so it is also turned
    /// into false with Type.None.
    /// </summary>
    public static bool ParseBuff(string s, out Type type, bool logWarning = false)
    {
        try
        {
            type = (Type)System.Enum.Parse(typeof(Type), s);
        }
        catch (System.ArgumentException)
        {
            if (logWarning)
            {
                UnityEngine.Debug.LogWarning("Can't parse buff: " + s);
            }
            type = Type.None;
            return false;
        }
        return true;
    }

    //CommonReader
    public override void ClearLoadedItems()
    {
        // Uses a fresh dictionary rather than clearing, so the Add calls in LoadItems start empty.
        buffInfos = new Dictionary<Type, BuffInfo>();
    }

    /// <summary>
    /// Any buff entry or rank-dependent field that is missing throws rather than being skipped.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        for (int buff = 0; buff < (int)Type.Count; ++buff)
        {
            var values = GetValues(dict, ItemPrefix + (Type)buff, needLog: false);
            if (values == null)
            {
                throw new Exception("BuffManager, missing buff " + buff);
            }
            var buffInfo = new BuffInfo((Type)buff);
            for (int rankDependent = 0; rankDependent < (int)RankDependentType.Count; ++rankDependent)
            {
                RankDependentType dependentType = (RankDependentType)rankDependent;
                object oValue;
                if (!values.TryGetValue(dependentType.ToString(), out oValue))
                {
                    throw new Exception("BuffManager.LoadItems missing value " + (Type)buff + " " + dependentType);
                }
                string stringValue = oValue.ToString();
                // The value is a comma list parsed with InvariantCulture, so '.' is always the
                // decimal mark; RemoveEmptyEntries turns "1,2," into [1, 2].
                var values2 = stringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                         .Select(s => Single.Parse(s, CultureInfo.InvariantCulture)).ToList();
                int valuesCount = MaxLevel;
                // A list must be empty or have MaxLevel + 1 entries. With MaxLevel 3, "1,1.5,2,3"
                // passes, "1,2" throws, and "" gives an empty list that passes.
                if (values2.Count != valuesCount + 1 && values2.Count > 0)
                {
                    throw new Exception(string.Format("BuffManager.LoadItems {0} {1}, list size is {2} but expected {3}",
                        (Type)buff, dependentType, values2.Count, valuesCount + 1));
                }
                buffInfo.SetRankDependentValues(dependentType, values2);
            }
            // Dictionary.Add throws on a duplicate type, so a reload needs ClearLoadedItems first.
            buffInfos.Add((Type)buff, buffInfo);
        }
        return true;
    }

    public void Init()
    {
        // Each call adds another subscription, so calling it twice runs the handlers twice.
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    private void OnSaveGameLoaded()
    {
        UpdateIsFeatureAvailable(false);
    }

    private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
    {
        UpdateIsFeatureAvailable(true);
    }

    private void UpdateIsFeatureAvailable(bool raiseEvent)
    {
        // Latches: once true, the stars are never checked again.
        if (!IsFeatureAvailable)
        {
            int totalEarnedStars = MissionsStorage.Instance.GetTotalEarnedStars();
            int minTotalEarnedStarsToUnbuffBonus = WebConfigParams.Instance.BuffUnlockStars;
            // For example, 12 earned stars against a threshold of 10 gives true.
            IsFeatureAvailable = totalEarnedStars >= minTotalEarnedStarsToUnbuffBonus;
        }
    }

    public BuffInfo GetBuffInfo(Type type)
    {
        // Throws KeyNotFoundException for a type that was never loaded, such as None.
        return buffInfos[type];
    }

    public float GetBuffCoeff(Type type)
    {
        return buffInfos[type].Coeff;
    }

    public float GetBuffRankDependentValue(Type type, RankDependentType dependentType, int level = -1)
    {
        // -1 stands for the current bus level.
        if (level == -1)
        {
            level = Level;
        }
        return buffInfos[type].GetRankDependentValue(dependentType, level);
    }

    #region ISaveable
    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Json.NET writes enum dictionary keys as their names, for example {"EnergyDrink": 2}.
        saverServer.SaveItem("BuffManager.JBuffCounts", JObject.FromObject(buffStorage));
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // The empty JObject default gives an empty storage when nothing was saved.
        var jBuffCounts = loaderServer.LoadItem("BuffManager.JBuffCounts", new JObject());
        // Replaces the dictionary without raising BuffStorageChanged.
        buffStorage = jBuffCounts.ToObject<Dictionary<Type, int>>();
    }

    public void CleanupBeforeOnLoad()
    {
        buffStorage.Clear();
    }
    #endregion

    /// <summary>
    /// A negative count removes buffs. With 2 stored, -2 leaves the key at 0, while -3 throws
    /// before anything is changed.
    /// </summary>
    public void AddBuffToStorage(Type type, int count = 1)
    {
        if (type == Type.Count || type == Type.None)
        {
            throw new Exception("Invalid type of buff to add to storage: " + type);
        }

        int initialSize;
        // An absent key leaves initialSize at 0.
        buffStorage.TryGetValue(type, out initialSize);
        if (initialSize + count < 0)
        {
            throw new InvalidOperationException("AddBuffToStorage: " + initialSize + " + " + count);
        }
        initialSize += count;
        buffStorage[type] = initialSize;

        // While suspended, this only records that a change happened, so several adds produce one
        // event on resume.
        if (eventItemAddedIsSuspended)
        {
            eventItemAddedWillRaiseOnResume = true;
        }
        else
        {
            BuffStorageChanged();
        }
    }

    /// <summary>
    /// Not nested: the first ResumeEventItemAdded ends the suspension however many times this was
    /// called.
    /// </summary>
    public void SuspendEventItemAdded()
    {
        eventItemAddedIsSuspended = true;
    }

    public void ResumeEventItemAdded()
    {
        // Resuming when not suspended does nothing.
        if (!eventItemAddedIsSuspended)
        {
            return;
        }
        eventItemAddedIsSuspended = false;
        if (eventItemAddedWillRaiseOnResume)
        {
            eventItemAddedWillRaiseOnResume = false;
            BuffStorageChanged();
        }
    }

    public int GetBuffCount(Type type)
    {
        int initialSize;
        buffStorage.TryGetValue(type, out initialSize);
        return initialSize;
    }

    public Type GetRandomBuffType(DropManager.RandomSeed seed = DropManager.RandomSeed.Common)
    {
        // Draws an integer from DropManager using the given seed stream and casts it to a buff
        // type, passing 0 and Count as the bounds.
        return (Type)DropManager.Instance.RandomInt(0, (int)BuffManager.Type.Count, seed);
    }
}
