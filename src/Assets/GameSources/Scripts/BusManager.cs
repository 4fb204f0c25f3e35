/*
 * Keeps the bus level, the current bus, and which upgrade slots are unlocked, along with reference
 * counts for loaded skin and part asset bundles. The slots are fixed in the constructor.
 * UpdateSlotsLocking sets their unlock state from the per-level characteristics in
 * BusCharacteristicsStorage, and it runs after a load, after an upgrade and when config arrives,
 * because a save can be read before config exists. Feature values add sums over the parts equipped
 * on CurrentBus, from CarPartsManager, to level characteristics. Upgrade spends coins, raises the
 * level, refreshes slots and raises BusUpgraded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SaveGame;
using Newtonsoft.Json.Linq;

public class BusManager : ISaveable
{
    /// <summary>
    /// Used by CleanupBeforeOnLoad and as the load default when no level is saved.
    /// </summary>
    const int StartLevel = 1;
    const CarId StartBus = CarId.Bus1;
    const string BusSaveablePrefix = "BusManager.";

    /// <summary>
    /// Maps a slot id to the part position ids it can hold; only UpdateSlotsLocking sets
    /// IsUnlocked.
    /// </summary>
    public class Slot
    {
        public string ID { get; set; }
        public BusSlotButton.ButtonType ButtonType { get; set; }
        public int[] AvailablePositionIDs { get; set; }
        public bool IsUnlocked { get; set; }
    }

    public enum Feature
    {
        None,
        Durability,
        Damage,
        Slots,
        Shield,
    }

    /// <summary>
    /// Current resolves to Level and Next to Level + 1 in GetFeatureValue.
    /// </summary>
    public enum FeatureLevel
    {
        None,
        Current,
        Next,
    }

    /// <summary>
    /// Full adds the parts sum to the level value; the other two members return one part alone.
    /// </summary>
    public enum FeatureSource
    {
        None,
        Full,
        PlacedParts,
        BusLevel,
    }

    /// <summary>
    /// Both events start with empty handlers, so raising them needs no null check.
    /// </summary>
    public event Action BusUpgraded = () => { };
    public event Action RequireRedMarkRefresh = () => { };

    /// <summary>
    /// For each part id, the number of RequestPart calls not yet matched by CancelRequestPart. It
    /// is created lazily with bundleLoaderParts.
    /// </summary>
    Dictionary<string, int> partsBundlesRequiests;
    AssetBundleLoader<string, GameObject> bundleLoaderParts;
    AssetBundleLoader<PaintManager.Paint, GameObject> bundleLoaderSkins;
    /// <summary>
    /// For each paint, the number of LoadSkin calls not yet matched by UnloadSkin.
    /// </summary>
    Dictionary<PaintManager.Paint, int> usedSkinCounters = new Dictionary<PaintManager.Paint, int>();

    BusManager()
    {
        Slots = new Dictionary<string, Slot>();
        // Paint1 has no positions, so GetNewPartsInSlot always returns an empty list for it.
        CreateSlot("Paint1", BusSlotButton.ButtonType.Paint, new int[0]);
        CreateSlot("Wheel1", BusSlotButton.ButtonType.Wheel, new int[] { 13 });
        CreateSlot("Step1", BusSlotButton.ButtonType.Step, new int[] { 10 });
        CreateSlot("Tube1", BusSlotButton.ButtonType.Tube, new int[] { 11 });
        CreateSlot("TopPipe1", BusSlotButton.ButtonType.TopPipe, new int[] { 12 });
        CreateSlot("Shield1", BusSlotButton.ButtonType.Shield, new int[] { 9 });
        CreateSlot("Shield2", BusSlotButton.ButtonType.Shield, new int[] { 8 });
        CreateSlot("Shield3", BusSlotButton.ButtonType.Shield, new int[] { 7 });
        CreateSlot("Shield4", BusSlotButton.ButtonType.Shield, new int[] { 6 });
        CreateSlot("Shield5", BusSlotButton.ButtonType.Shield, new int[] { 5 });
        CreateSlot("Shield6", BusSlotButton.ButtonType.Shield, new int[] { 4 });
        CreateSlot("Shield7", BusSlotButton.ButtonType.Shield, new int[] { 3 });
        CreateSlot("Shield8", BusSlotButton.ButtonType.Shield, new int[] { 2 });

        bundleLoaderSkins = new AssetBundleLoader<PaintManager.Paint, GameObject>("busskin");
        usedSkinCounters = new Dictionary<PaintManager.Paint, int>();

        // Slot locking needs config, so a config that loads later triggers the refresh again.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
    }

    public static BusManager Instance { get { return instance; } }

    static BusManager instance = new BusManager();

    /// <summary>
    /// Stays 0 until CleanupBeforeOnLoad or OnLoad sets it.
    /// </summary>
    public int Level { get; private set; }

    public int MaxLevel
    {
        get { return RankStorage.Instance.MaxPlayerLevel; }
    }

    public bool MaxLevelReached
    {
        get { return Level == MaxLevel; }
    }

    public Dictionary<string, Slot> Slots { get; private set; }

    public CarId CurrentBus { get; private set; }

    public bool UpgradeAvailable
    {
        // For example, at Level 4 with player rank 5, an upgrade cost of 500 and 600 coins, all
        // three checks pass. MaxLevelReached is tested first, so UpgradeCost is not read at max
        // level.
        get { return !MaxLevelReached && UpgradeAvailableByRank && UpgradeAvailableByCoins; }
    }

    public bool UpgradeAvailableByRank
    {
        get { return Level < RankStorage.Instance.PlayerLevel; }
    }

    public bool UpgradeAvailableByCoins
    {
        get { return UpgradeCost <= MoneyManager.Instance.Coins; }
    }

    public int UpgradeCost
    {
        // Reads the characteristics of the next level. GetCharacteristics throws at MaxLevel,
        // since no entry exists for MaxLevel + 1.
        get { return BusCharacteristicsStorage.Instance.GetCharacteristics(Level + 1).UpgradeCost; }
    }

    public HashSet<int> UnlockedPositionIDs
    {
        // Builds a new set on each call; positions shared by unlocked slots appear once.
        get { return new HashSet<int>(Slots.Values.Where(slot => slot.IsUnlocked).SelectMany(slot => slot.AvailablePositionIDs)); }
    }

    public bool IsRedMarkActive
    {
        get { return PaintManager.Instance.HaveNewPaint || HaveAnyNewPartForInsert; }
    }

    bool HaveAnyNewPartForInsert
    {
        get
        {
            // Any slot whose GetNewPartsInSlot result is not empty sets the red mark.
            return Slots.Values.Any(slot => GetNewPartsInSlot(slot.ID).Count() > 0);
        }
    }

    void CreateSlot(string id, BusSlotButton.ButtonType slotType, int[] positionsIDs)
    {
        Slots.Add(id, new Slot
        {
            ID = id,
            ButtonType = slotType,
            AvailablePositionIDs = positionsIDs,
        });
    }

    public void RaiseRequireRedMarkRefresh()
    {
        RequireRedMarkRefresh();
    }

    /// <summary>
    /// Counts the use before loading. Each call instantiates a new copy, while the bundle stays
    /// loaded until the count falls back to zero.
    /// </summary>
    public BusSkin LoadSkin(PaintManager.Paint paint)
    {
        int counter;
        usedSkinCounters.TryGetValue(paint, out counter);
        ++counter;
        usedSkinCounters[paint] = counter;

        Debug.LogFormat("BusManager.LoadSkin: {0}", paint);
        var go = UnityEngine.Object.Instantiate(bundleLoaderSkins.LoadBundle(paint));
        return go.GetComponent<BusSkin>();
    }

    public void UnloadSkin(PaintManager.Paint paint)
    {
        // Unloading more often than loading throws instead of driving the count negative.
        if (!usedSkinCounters.ContainsKey(paint) || usedSkinCounters[paint] <= 0)
        {
            throw new ArgumentException("Try to unload not loaded skin");
        }

        --usedSkinCounters[paint];
        // Only the last release unloads the bundle.
        if (usedSkinCounters[paint] == 0)
        {
            Debug.LogFormat("BusManager.UnloadSkin: {0}", paint);
            bundleLoaderSkins.UnloadBundle(paint, false);
        }
    }

    bool FilterPositionByInsertedParts(int positionID)
    {
        // True means the position can still take a new part.
        var carPartPosition = CarPartPositionsStorage.Default.GetPosition(positionID);

        // для особых деталей подставляем другие детали такой же категории и удаляем то, что уже прикручено
        if (carPartPosition.Category == CarPartCategory.BusWheels)
        {
            return true;
        }

        // Any other position counts only while nothing is placed in it on the current bus.
        return CarPartsManager.Instance.GetPartInPosition(CurrentBus, positionID) == null;
    }

    public IEnumerable<OwnedPart> GetNewPartsInSlot(string slotID)
    {
        var slot = GetSlot(slotID);
        // Locked slots and slots with no positions never report new parts.
        if (!slot.IsUnlocked || slot.AvailablePositionIDs.Length == 0)
        {
            return Enumerable.Empty<OwnedPart>();
        }

        // Built lazily, so each Contains call in the filter below runs the position lookups and
        // occupancy checks again.
        var availableCategories = slot.AvailablePositionIDs
                                      .Where(positionID => FilterPositionByInsertedParts(positionID))
                                      .Select(positionID =>
                                              CarPartPositionsStorage.Default.GetPosition(positionID).Category);
        // A part qualifies only when it is not placed, not used in any car, marked new, and its
        // category fits an open position.
        return CarPartsManager.Instance.GetOwnedParts(p =>
                                                      p.PositionID == -1 &&
                                                      p.UsedInCar == CarId.None &&
                                                      p.IsNew &&
                                                      availableCategories.Contains(p.Category)
                                                     );
    }

    #region ISaveable
    public void CleanupBeforeOnLoad()
    {
        Level = StartLevel;
        CurrentBus = StartBus;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Falls back to StartLevel when no level is saved.
        Level = loaderServer.LoadItem(BusSaveablePrefix + "Level", StartLevel);

        string carIdString = loaderServer.LoadItem(BusSaveablePrefix + "CurrentBus", string.Empty);
        // A missing or unrecognised bus id falls back to StartBus.
        if (string.IsNullOrEmpty(carIdString))
        {
            CurrentBus = StartBus;
        }
        else
        {
            CurrentBus = CarUtils.GetCarIdFromString(carIdString);
            if (CurrentBus == CarId.None)
            {
                CurrentBus = StartBus;
            }
        }

        // Runs after Level is known. If config has not arrived yet, the slots stay locked until
        // OnConfigLoaded.
        UpdateSlotsLocking();
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Writes only the level; CurrentBus is read in OnLoad but not written here.
        saverServer.SaveItem(BusSaveablePrefix + "Level", Level);
    }
    #endregion

    /// <summary>
    /// Full succeeds only for Durability, because the parts branch covers Durability and Shield
    /// while the level branch covers Damage, Durability and Slots. Next with a parts source throws,
    /// and so does any level past MaxLevel.
    /// </summary>
    public int GetFeatureValue(Feature feature,
                               FeatureSource option = FeatureSource.Full,
                               FeatureLevel level = FeatureLevel.Current)
    {
        int lvl;
        switch (level)
        {
            case FeatureLevel.Current:
                lvl = Level;
                break;
            case FeatureLevel.Next:
                lvl = Level + 1;
                break;
            default:
                throw new Exception(string.Format("Invalid FeatureLevel: {0} {1} {2}", feature, option, level));
        }

        if (lvl > MaxLevel)
        {
            string msg = string.Format(
                "BusManager.GetFeatureValue({0} {1} {2}) for lvl > MaxLevel",
                feature, option, level
            );
            throw new Exception(msg);
        }

        switch (option)
        {
            case FeatureSource.Full:
                // For example, equipped parts with durability 5 and 7 at a level whose base
                // durability is 100 give 112.
                return GetFeatureValueByParts(feature, level) + GetFeatureValueByLevel(feature, lvl);
            case FeatureSource.PlacedParts:
                return GetFeatureValueByParts(feature, level);
            case FeatureSource.BusLevel:
                return GetFeatureValueByLevel(feature, lvl);
            default:
                throw new Exception(string.Format("Invalid FeatureSource: {0} {1} {2}", feature, option, level));
        }
    }

    int SumEquippedPartsInfos(Func<CarPartsManager.CarPartInfo, int> selector)
    {
        // Sums over the parts equipped on CurrentBus; a bus with no parts gives 0.
        return CarPartsManager.Instance.GetEquippedParts(CurrentBus).Sum(part => selector(part.Info));
    }

    int GetFeatureValueByParts(Feature feature, FeatureLevel level)
    {
        if (level != FeatureLevel.Current)
        {
            throw new Exception("GetFeatureValueByParts available only for current level, requested: " + level);
        }

        switch (feature)
        {
            case Feature.Durability:
                return SumEquippedPartsInfos(part => part.Durability);
            case Feature.Shield:
                return SumEquippedPartsInfos(part => part.Shield);
            default:
                throw new Exception("Unexpected GetFeatureValue by Parts: " + feature);
        }
    }

    IEnumerable<int> GetLevels(int max)
    {
        // Yields 1 to max inclusive; a max below 1 yields nothing.
        for (int i = 1; i <= max; ++i)
        {
            yield return i;
        }
    }

    int GetFeatureValueByLevel(Feature feature, int level)
    {
        switch (feature)
        {
            case Feature.Damage:
                return BusCharacteristicsStorage.Instance.GetCharacteristics(level).Damage;
            case Feature.Durability:
                return BusCharacteristicsStorage.Instance.GetCharacteristics(level).Durability;
            case Feature.Slots:
                // Counts slots added at every level up to this one. If level 1 adds "A B", level 2
                // adds nothing and level 3 adds "C", level 3 gives 3.
                return GetLevels(level).Select(lvl => BusCharacteristicsStorage.Instance.GetCharacteristics(lvl))
                                       .Where(characteristics => characteristics.UnlockedSlots != null)
                                       .Sum(characteristics => characteristics.UnlockedSlots.Length);
            default:
                throw new Exception("Unexpected GetFeatureValue by Level: " + feature);
        }
    }


    public void Upgrade()
    {
        if (!UpgradeAvailable)
        {
            throw new Exception(string.Format(
                "Can't upgrade. MaxLevelReached {0}, UpgradeAvailableByRank {1}, UpgradeAvailableByCoins {2}",
                MaxLevelReached,
                UpgradeAvailableByRank,
                UpgradeAvailableByCoins));
        }

        // Taken before ++Level, because UpgradeCost reads Level + 1 and would give the following
        // level's cost afterwards.
        int price = UpgradeCost;
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, price);
        ++Level;

        // Refreshed before BusUpgraded is raised, so handlers see the slots for the new level.
        UpdateSlotsLocking();

        Analytics.Instance.LogEventCoinsSpent("BusUpgradeLvl" + Level, price);
        BusUpgraded();
        UnitUpgradeManager.Instance.UpgradeSpecialUpgradableUnit();
    }

    void OnConfigLoaded()
    {
        UpdateSlotsLocking();
    }

    IEnumerable<string> GetUnlockedSlotsIDs(int level)
    {
        // Slot ids from every level up to this one. An id that was not created in the constructor
        // makes GetSlot throw in UpdateSlotsLocking.
        return GetLevels(level).Select(lvl => BusCharacteristicsStorage.Instance.GetCharacteristics(lvl))
                               .Where(characteristics => characteristics.UnlockedSlots != null)
                               .SelectMany(characteristics => characteristics.UnlockedSlots);
    }

    public Slot GetSlot(string id)
    {
        Slot result;
        if (!Slots.TryGetValue(id, out result))
        {
            throw new Exception("Slot not found: " + id);
        }
        return result;
    }

    void UpdateSlotsLocking()
    {
        // Locks everything first, so slots that no longer qualify end up locked.
        foreach (var slot in Slots.Values)
        {
            slot.IsUnlocked = false;
        }

        // если сохранение подгрузилось при загрузке уровня, то
        // конфиг уже должен быть загружен. Если конфиг еще не загружен, то обновление пройдет
        // в обработчике OnConfigLoaded

        if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
        {
            return;
        }

        var unlockedSlots = GetUnlockedSlotsIDs(Level);
        foreach (var unlockedSlot in unlockedSlots)
        {
            GetSlot(unlockedSlot).IsUnlocked = true;
        }
    }

    /// <summary>
    /// Builds the paint as a byte, then a pair of packed part id and position id for each part
    /// equipped on Bus1. Two parts give five elements.
    /// </summary>
    public JArray GetBusInfoForPVPServer()
    {
        var bus1parts = CarPartsManager.Instance.GetEquippedParts(CarId.Bus1).ToList();
        var busInfo = new JArray();
        busInfo.Add((byte)PaintManager.Instance.Current);
        for (int i = 0; i < bus1parts.Count; ++i)
        {
            busInfo.Add(CarPartsPacker.PackCarPartIdToByte(bus1parts[i].Id));
            busInfo.Add(bus1parts[i].PositionID);
        }
        return busInfo;
    }

    public GameObject RequestPart(string partId)
    {
        // The loader and the request counts are created on the first request.
        if (bundleLoaderParts == null)
        {
            bundleLoaderParts = new AssetBundleLoader<string, GameObject>("busparts");
            partsBundlesRequiests = new Dictionary<string, int>();
        }

        if (partsBundlesRequiests.ContainsKey(partId))
        {
            partsBundlesRequiests[partId]++;
        }
        else
        {
            partsBundlesRequiests[partId] = 1;
        }

        return bundleLoaderParts.LoadBundle(partId);
    }

    public void CancelRequestPart(string partId)
    {
        // Cancelling more often than requesting throws instead of driving the count negative.
        if (!partsBundlesRequiests.ContainsKey(partId) || partsBundlesRequiests[partId] <= 0)
        {
            throw new Exception("Part wasn't requested. " + partId);
        }

        partsBundlesRequiests[partId]--;

        // The bundle is unloaded only when the last request is cancelled.
        if (partsBundlesRequiests[partId] == 0)
        {
            bundleLoaderParts.UnloadBundle(partId, false);
        }
    }
}
