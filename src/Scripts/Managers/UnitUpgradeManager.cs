/*
 * Tracks upgrade progress for human units: per-level coin costs come from config, per-unit upgrade
 * records go to and from save games, and each record yields cached battle bonuses.
 * ClearLoadedItems, LoadItems and PostLoadItems build and check one cost list per unit.
 * CleanupBeforeOnLoad and OnLoad rebuild the records, reading the V2 keys or falling back to the
 * legacy keys. After the save service reports LoadedMultiple, bonuses are recomputed and Golden
 * units are reset and re-upgraded to the bus level. Each upgrade path refreshes the unit's cached
 * BonusBattle through UpdateBonus, and most also raise UnitUpgraded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class UnitUpgradeManager : CommonReader, SaveGame.ISaveable
{
    public delegate void UnitUpgradedEventHandler(object sender, UnitUpgradedEventArgs e);

    /// <summary>
    /// Values index the per-type arrays in UnitUpgradeRecord and BonusTotal, and Count sizes those
    /// arrays, so a new type must be numbered below Count.
    /// </summary>
    public enum UpgradeType : byte
    {
        Health = 0,
        Melee = 1,
        Ranged = 2,
        Speed = 3,
        Fortune = 4,

        Count = 5
    }

    /// <summary>
    /// One shared instance is returned for every unit without an entry, so all such callers see the
    /// same object.
    /// </summary>
    private static readonly BonusBattle EmptyBonusBattle = new BonusBattle();

    /// <summary>
    /// Matches the slot cases 0 to 2 handled by GetUpgradeTypeForSlot.
    /// </summary>
    public const int UpgradeSlotCount = 3;

    /// <summary>
    /// Filled by LoadItems; each list holds levels 1..N in order, one coin cost per level.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, List<UnitUpgradeRequirement>> requirements;
    /// <summary>
    /// Stays null until CleanupBeforeOnLoad creates it; after OnLoad it holds an entry for every
    /// human unit.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, UpgradeInfo> infos;

    /// <summary>
    /// Created eagerly; the private constructor passes an empty string to the CommonReader base.
    /// </summary>
    private static UnitUpgradeManager instance = new UnitUpgradeManager();

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check.
    /// </summary>
    public event UnitUpgradedEventHandler UnitUpgraded = delegate { };

    private UnitUpgradeManager()
        : base(string.Empty)
    {
    }

    public static UnitUpgradeManager Instance
    {
        get
        {
            return instance;
        }
    }

    public static bool UpgradeTypeBiggerIsBetter(UpgradeType type)
    {
        return true;
    }

    public static string GetUpgradeIconSpriteName(UpgradeType upgradeType)
    {
        switch (upgradeType)
        {
            case UpgradeType.Health:
                return "icon_health";

            case UpgradeType.Melee:
                return "icon_melee";

            case UpgradeType.Ranged:
                return "icon_ranged";

            case UpgradeType.Speed:
                return "icon_speed";

            case UpgradeType.Fortune:
                return "icon_fortune";

            default:
                {
                    throw new ArgumentException(upgradeType.ToString());
                }
        }
    }

    /// <summary>
    /// Slot 1 is Ranged when the creature has a Weapon and Melee otherwise; Speed is never given a
    /// slot, and any index outside 0..2 throws.
    /// </summary>
    public static UpgradeType GetUpgradeTypeForSlot(int slotIndex, CreatureTemplate creature)
    {
        switch (slotIndex)
        {
            case 0:
                return UpgradeType.Health;
            case 1:
                return (creature.Weapon != null) ? UpgradeType.Ranged : UpgradeType.Melee;
            case 2:
                return UpgradeType.Fortune;
            default:
                throw new ArgumentException("slotIndex is " + slotIndex);
        }
    }

    /// <summary>
    /// Must run once before loading; each further call adds another subscription to both events.
    /// </summary>
    public void Init()
    {
        SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
    }

    /// <summary>
    /// Must run before LoadItems, which uses Dictionary.Add, so a second load without clearing
    /// would throw on duplicate units.
    /// </summary>
    public override void ClearLoadedItems()
    {
        requirements = new Dictionary<CreatureTemplate.CreatureType, List<UnitUpgradeRequirement>>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Each human unit needs its own config key "upgCost_" followed by the enum name.
        foreach (CreatureTemplate.CreatureType unit in UnitsManager.Instance.HumanPeople.Select(t => t.UnitId))
        {
            List<UnitUpgradeRequirement> list = new List<UnitUpgradeRequirement>();
            requirements.Add(unit, list);

            // Null is the default, so a missing key becomes an exception instead of an empty cost
            // list.
            string upgradeCostString = (string)GetValue(dict, "upgCost_" + unit.ToString(), null, true);
            if (upgradeCostString == null)
            {
                throw new InvalidOperationException("Missing webconfig key upgCost_" + unit);
            }

            // For example "100,250,500" gives requirements for levels 1, 2 and 3 costing 100, 250
            // and 500; an empty entry such as "100,,200" makes int.Parse throw.
            int[] upgradeCosts = Array.ConvertAll(upgradeCostString.Split(','), int.Parse);
            for (int level = 0; level < upgradeCosts.Length; level++)
            {
                list.Add(new UnitUpgradeRequirement(level + 1, upgradeCosts[level]));
            }
        }

        return true;
    }

    /// <summary>
    /// Runs after every unit is loaded; each list must have exactly MaxPlayerLevel entries, so
    /// requirement levels run 1..MaxPlayerLevel.
    /// </summary>
    public override void PostLoadItems()
    {
        int maxLevel = RankStorage.Instance.MaxPlayerLevel;
        foreach (List<UnitUpgradeRequirement> requirementList in requirements.Values)
        {
            if (requirementList.Count != maxLevel)
            {
                throw new InvalidOperationException("unit upgrade costs length must be equal to " + maxLevel);
            }
        }
    }

    /// <summary>
    /// Writes only to the server saver; Keys and Values of one dictionary enumerate in the same
    /// order, so the i-th id matches the i-th pipe-separated record.
    /// </summary>
    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        string keysString = string.Join(" ", infos.Keys.Select(k => k.ToString()).ToArray());
        string valuesString = string.Join("|", infos.Values.Select(ui => ui.UpgradeRecord.SaveToString()).ToArray());

        saverServer.SaveItem("UnitUpgradeManager.recordsKeysV2", keysString);
        saverServer.SaveItem("UnitUpgradeManager.recordsValuesV2", valuesString);
    }

    public void CleanupBeforeOnLoad()
    {
        infos = new Dictionary<CreatureTemplate.CreatureType, UpgradeInfo>();
    }

    /// <summary>
    /// Reads the V2 keys first and uses the legacy keys and parser only when no V2 id is present.
    /// </summary>
    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // RemoveEmptyEntries turns an empty or missing value into zero ids, which selects the
        // legacy branch.
        string[] ids = loaderServer.LoadItem("UnitUpgradeManager.recordsKeysV2", string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (ids.Length > 0)
        {
            string[] values = loaderServer.LoadItem("UnitUpgradeManager.recordsValuesV2", string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            ParseSave(ids, values, UnitUpgradeRecord.Parse);
        }
        else
        {
            string[] oldIds = loaderServer.LoadItem("UnitUpgradeManager.recordsKeys", string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] oldValues = loaderServer.LoadItem("UnitUpgradeManager.recordsValues", string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            ParseSave(oldIds, oldValues, UnitUpgradeRecord.ParseOldUpgradeSystem);
        }

        // Units missing from the save get rank-0 records, so later infos[unitId] lookups for human
        // units do not throw.
        foreach (CreatureTemplate unit in UnitsManager.Instance.HumanPeople)
        {
            if (!infos.ContainsKey(unit.UnitId))
            {
                infos.Add(unit.UnitId, new UpgradeInfo(unit.UnitId));
            }
        }
    }

    /// <summary>
    /// Pairs unitIds[i] with recs[i] by index, so recs needs at least as many entries as unitIds;
    /// ids that fail to parse or are not human are skipped without shifting that pairing, and a
    /// duplicate id makes infos.Add throw.
    /// </summary>
    private void ParseSave(string[] unitIds, string[] recs, Func<string, bool, int, UnitUpgradeRecord> parseFunc)
    {
        for (int i = 0; i < unitIds.Length; i++)
        {
            CreatureTemplate.CreatureType unitId;
            if (!CreatureTemplate.ParseUnit(unitIds[i], out unitId, true))
            {
                continue;
            }

            if (!UnitsManager.IsHumanPerson(unitId))
            {
                continue;
            }

            CreatureTemplate unit = UnitsManager.Instance.GetCreature(unitId);
            UpgradeInfo uInfo = new UpgradeInfo(unitId);
            uInfo.UpgradeRecord = parseFunc(recs[i], unit.IsMeleeUnit, SyncManager.Instance.LoadedSaveGameVersion);
            infos.Add(unitId, uInfo);
        }
    }
    /// <summary>
    /// Cached bonuses are refreshed first, then Golden units are rebuilt from rank 0 against the
    /// current bus level.
    /// </summary>
    private void OnSaveGameLoaded()
    {
        UpdateBonuses();
        ReUpgradeSpecialUpgradableUnit();
    }

    /// <summary>
    /// Brings every available human unit up to the current bus level when unit locking changes.
    /// </summary>
    private void OnUnitLockingChanged()
    {
        UpgradeSpecialUpgradableUnit();
    }

    /// <summary>
    /// Returns null for units without an entry, such as non-human units or any unit before OnLoad.
    /// </summary>
    public UnitUpgradeRecord GetRecord(CreatureTemplate.CreatureType unitId)
    {
        if (!infos.ContainsKey(unitId))
        {
            return null;
        }

        return infos[unitId].UpgradeRecord;
    }

    /// <summary>
    /// A unit without a record counts as maxed; otherwise it is maxed when no requirement has level
    /// CurrentRank + 1, e.g. with 3 levels and rank 3 nothing matches level 4.
    /// </summary>
    public bool IsMaxLevelReached(CreatureTemplate.CreatureType unitId)
    {
        var record = GetRecord(unitId);
        if (record == null)
        {
            return true;
        }

        return requirements[unitId].All(requirement => requirement.UpgradeLevel != record.CurrentRank + 1);
    }

    /// <summary>
    /// First throws when the level has no requirement.
    /// </summary>
    public UnitUpgradeRequirement GetRequirement(CreatureTemplate.CreatureType unitId, int level)
    {
        return requirements[unitId].First(i => i.UpgradeLevel == level);
    }

    /// <summary>
    /// Returns the requirement for the level being gained next; it throws when the unit has no
    /// record or is already maxed, so callers check IsMaxLevelReached first, as
    /// HasResourcesForPersonUpgrade does.
    /// </summary>
    public UnitUpgradeRequirement GetRequirement(CreatureTemplate.CreatureType unitId)
    {
        var record = GetRecord(unitId);
        return requirements[unitId].First(i => i.UpgradeLevel == record.CurrentRank + 1);
    }

    /// <summary>
    /// Looks two levels ahead and returns null when that level is past the last requirement.
    /// </summary>
    public UnitUpgradeRequirement GetNextRequirement(CreatureTemplate.CreatureType unitId)
    {
        var record = GetRecord(unitId);
        return requirements[unitId].FirstOrDefault(i => i.UpgradeLevel == record.CurrentRank + 2);
    }

    /// <summary>
    /// Gains at most one rank per call however far targetLevel lies above the current rank, and
    /// spends no coins or items.
    /// </summary>
    public void DebugUpgrade(CreatureTemplate.CreatureType unitId, int targetLevel, int itemsBonus)
    {
        UnitUpgradeRecord record = GetRecord(unitId);
        if (record.CurrentRank >= targetLevel)
        {
            return;
        }

        BonusTotal bonus = UnitReservedItems.GetDebugBonus(unitId, itemsBonus);
        record.GainNextRank(bonus);

        UpdateBonus(infos[unitId]);
        TutorialStorage.Instance.UpdateTutorial("tutorialUnitsUpgrade", 0);
        PVPManager.Instance.NeedSendDeck = true;
    }

    /// <summary>
    /// Resets every available Golden human unit to rank 0, then re-grants ranks up to the bus
    /// level, so those ranks are rebuilt with the current bonus.
    /// </summary>
    public void ReUpgradeSpecialUpgradableUnit()
    {
        foreach (CreatureTemplate creature in UnitsManager.Instance.AvailableUnits)
        {
            if (UnitsManager.IsHumanPerson(creature.UnitId) && creature.UpgradeCategory == CreatureTemplate.CreatureUpgradeCategory.Golden)
            {
                ResetUpgradeState(creature.UnitId);
            }
        }
        UpgradeSpecialUpgradableUnit();
    }

    /// <summary>
    /// Non-human units are ignored; the reset clears ranks and upgrade lists but not the debug
    /// offsets.
    /// </summary>
    public void ResetUpgradeState(CreatureTemplate.CreatureType unitId)
    {
        if (!UnitsManager.IsHumanPerson(unitId))
        {
            return;
        }

        UnitUpgradeRecord record = GetRecord(unitId);
        record.ResetUpgrade();
    }

    /// <summary>
    /// Raises UnitUpgraded with level 0 so listeners see the reset.
    /// </summary>
    public void ResetStats(CreatureTemplate.CreatureType unitId)
    {
        ResetUpgradeState(unitId);
        UpdateBonus(infos[unitId]);
        PVPManager.Instance.NeedSendDeck = true;
        UnitUpgraded(this, new UnitUpgradedEventArgs(unitId, 0));
    }

    /// <summary>
    /// Calls the category-based Upgrade for every available human unit; only Golden units gain
    /// ranks there.
    /// </summary>
    public void UpgradeSpecialUpgradableUnit()
    {
        foreach (CreatureTemplate creature in UnitsManager.Instance.AvailableUnits)
        {
            if (UnitsManager.IsHumanPerson(creature.UnitId))
            {
                Upgrade(creature.UnitId, creature.UpgradeCategory, BusManager.Instance.Level);
            }
        }
    }

    /// <summary>
    /// Player upgrade: the unit must not be maxed, or First throws. The bonus is taken from the
    /// reserved items before their reservations are removed, and the coin cost is that of the level
    /// being gained.
    /// </summary>
    public void Upgrade(CreatureTemplate.CreatureType unitId, UnitReservedItems reservedItems)
    {
        UnitUpgradeRecord record = GetRecord(unitId);
        UnitUpgradeRequirement req = requirements[unitId].First(i => i.UpgradeLevel == record.CurrentRank + 1);
        // Copied to a list because RemoveItems below clears the reservations this sequence reads
        // from.
        List<CollectableItem> itemsToRemove = reservedItems.GetItems(unitId).ToList<CollectableItem>();
        int spentCoins = req.UpgradeCost;

        BonusTotal totalBonus = reservedItems.GetReservedItemsBonusTotal(unitId);
        record.GainNextRank(totalBonus);
        reservedItems.RemoveItems(unitId);

        // Empty slots are skipped, and each reserved item removes one unit from storage.
        foreach (var item in itemsToRemove.Where(i => i != null))
        {
            ItemStorage.Instance.RemoveItem(item.Id, 1);
        }
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, spentCoins);

        UpdateBonus(infos[unitId]);

        Analytics.Instance.LogEventUnitUpgraded(unitId, record.CurrentRank, spentCoins);
        TutorialStorage.Instance.UpdateTutorial("tutorialUnitsUpgrade", 0);
        PVPManager.Instance.NeedSendDeck = true;
        AchievementService.Instance.Post(Achievement.FirstUpgrade, 1);

        var eventArgs = new UnitUpgradedEventArgs(unitId, record.CurrentRank);
        UnitUpgraded(this, eventArgs);
    }

    /// <summary>
    /// Automatic upgrade with no coin or item cost: it returns early when the rank already reaches
    /// targetLevel and for any category except Golden.
    /// </summary>
    public void Upgrade(CreatureTemplate.CreatureType unitId, CreatureTemplate.CreatureUpgradeCategory upgradeCategory, int targetLevel)
    {
        UnitUpgradeRecord record = GetRecord(unitId);
        if (record.CurrentRank >= targetLevel)
        {
            return;
        }

        switch (upgradeCategory)
        {
            case CreatureTemplate.CreatureUpgradeCategory.Common:
                return;
            case CreatureTemplate.CreatureUpgradeCategory.Golden:
                {
                    // The bonus is computed once and reused for every rank gained: from rank 1 to
                    // target 4 the loop runs three times and leaves rank 4.
                    BonusTotal bonus = ItemStorage.Instance.UnitReservedItems.GetBonus(unitId, BonusTotal.GoldenUpgradeBonus);
                    for (int level = record.CurrentRank; level < targetLevel; level++)
                    {
                        record.GainNextRank(bonus);
                    }
                    break;
                }
            default:
                return;
        }

        UpdateBonus(infos[unitId]);

        PVPManager.Instance.NeedSendDeck = true;

        var eventArgs = new UnitUpgradedEventArgs(unitId, record.CurrentRank);
        UnitUpgraded(this, eventArgs);
    }

    private void UpdateBonuses()
    {
        foreach (KeyValuePair<CreatureTemplate.CreatureType, UpgradeInfo> rec in infos)
        {
            UpdateBonus(rec.Value);
        }
    }

    /// <summary>
    /// Copies the record's totals into the cached BonusBattle; every change to a record goes
    /// through here so GetBonusBattle stays current.
    /// </summary>
    private void UpdateBonus(UpgradeInfo info)
    {
        info.UpdateBonusBattle();
    }

    /// <summary>
    /// Adds the creature's base value to the sum of its upgrades; a unit without a record gets only
    /// the base value.
    /// </summary>
    public int GetRankValue(CreatureTemplate creature, UpgradeType upgradeType)
    {
        int valueFromCreature = creature.GetUpgradeableValue(upgradeType);
        UnitUpgradeRecord record = GetRecord(creature.UnitId);
        
        int valueFromUpgrades = 0;
        if (record != null)
        {
            valueFromUpgrades = record.GetTotalUpgrade(upgradeType);
        }
        
        return valueFromCreature + valueFromUpgrades;
    }

    /// <summary>
    /// TryGetValue keeps unknown units from throwing and returns the shared empty bonus instead.
    /// </summary>
    public BonusBattle GetBonusBattle(CreatureTemplate.CreatureType creatureType)
    {
        UpgradeInfo info;
        if (infos.TryGetValue(creatureType, out info))
        {
            return info.BonusBattle;
        }

        return EmptyBonusBattle;
    }

    /// <summary>
    /// Throws KeyNotFoundException for units without an entry, and refreshes the cached bonus after
    /// changing the offset.
    /// </summary>
    public void DebugChangeStat(CreatureTemplate.CreatureType unitId, UpgradeType upgradeType, int change)
    {
        UpgradeInfo info = infos[unitId];
        info.UpgradeRecord.DebugChangeStat(upgradeType, change);

        UpdateBonus(info);
    }

    /// <summary>
    /// Each of the three slots is met by any inventory item with a nonzero value for that slot's
    /// type, or by an item already reserved in that slot; one unmet slot gives false. One inventory
    /// item with several nonzero values counts for each matching slot.
    /// </summary>
    public bool HasItemsForLevelUp(CreatureTemplate.CreatureType unitId, ItemStorage itemStorage)
    {
        List<InventoryItem> items = itemStorage.AvailableInventory.ToList();
        CreatureTemplate unit = UnitsManager.Instance.GetCreature(unitId);

        for (int i = 0; i < UpgradeSlotCount; i++)
        {
            UpgradeType upgradeType = GetUpgradeTypeForSlot(i, unit);

            bool foundItemInInventory = items.Any(item => item.Item.GetValue(upgradeType) != 0);
            
            if (!foundItemInInventory && itemStorage.UnitReservedItems.GetItem(unitId, i) == null)
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// The max-level check comes first because GetRequirement throws for a maxed unit; after it the
    /// bus level, coins and slot items are checked in turn.
    /// </summary>
    public bool HasResourcesForPersonUpgrade(CreatureTemplate.CreatureType unitId)
    {
        var isMaxLevel = IsMaxLevelReached(unitId);
        if (isMaxLevel)
            return false;

        var requirement = GetRequirement(unitId);
        if (BusManager.Instance.Level < requirement.UpgradeLevel)
            return false;

        if (MoneyManager.Instance.Coins < requirement.UpgradeCost)
            return false;

        if (!HasItemsForLevelUp(unitId, ItemStorage.Instance))
            return false;

        return true;
    }

    /// <summary>
    /// NewLevel is the rank after the change, or 0 after ResetStats.
    /// </summary>
    public class UnitUpgradedEventArgs : EventArgs
    {
        public UnitUpgradedEventArgs(CreatureTemplate.CreatureType unitId, int newLevel)
        {
            UnitId = unitId;
            NewLevel = newLevel;
        }

        public CreatureTemplate.CreatureType UnitId
        {
            get;
            private set;
        }

        public int NewLevel
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Cost in coins of reaching one upgrade level.
    /// </summary>
    public class UnitUpgradeRequirement
    {
        public UnitUpgradeRequirement(int upgLevel, int cost)
        {
            UpgradeLevel = upgLevel;
            UpgradeCost = cost;
        }

        public int UpgradeLevel
        {
            get; private set;
        }

        public int UpgradeCost
        {
            get; private set;
        }
    }

    /// <summary>
    /// Pairs a unit's record with its cached BonusBattle; the cache goes stale after the record
    /// changes and is refreshed only by UpdateBonusBattle.
    /// </summary>
    private class UpgradeInfo
    {
        public UpgradeInfo(CreatureTemplate.CreatureType unitId)
        {
            UnitId = unitId;
            UpgradeRecord = new UnitUpgradeRecord();
            BonusBattle = new BonusBattle();
        }

        public CreatureTemplate.CreatureType UnitId
        {
            get;
            private set;
        }

        public UnitUpgradeRecord UpgradeRecord
        {
            get;
            set;
        }

        public BonusBattle BonusBattle
        {
            get;
            set;
        }

        public void UpdateBonusBattle()
        {
            BonusBattle.SetFromUpgradeRecord(UpgradeRecord);
        }
    }

    /// <summary>
    /// upgrades[type] holds one entry for each gained rank in which that type received a positive
    /// bonus; the debug offsets are added to totals only while the debug setting is on.
    /// </summary>
    public class UnitUpgradeRecord
    {
        private List<int>[] upgrades = new List<int>[(int)UpgradeType.Count];
        private int[] debugUpgrades = new int[(int)UpgradeType.Count];

        public UnitUpgradeRecord()
        {
            for (int i = 0; i < upgrades.GetLength(0); i++)
            {
                upgrades[i] = new List<int>();
            }
        }

        public int CurrentRank
        {
            get;
            private set;
        }

        /// <summary>
        /// Format is the rank followed by three groups of rank values: health, the unit's attack
        /// type, then fortune. For example "2 1 3 2 1 1 3" gives rank 2, health [1,3], attack [2,1]
        /// and fortune [1,3]. Only a multiple of three after the rank is required, so shorter
        /// groups just yield shorter lists.
        /// </summary>
        public static UnitUpgradeRecord Parse(string s, bool isMelee, int saverVersion)
        {
            UnitUpgradeRecord record = new UnitUpgradeRecord();

            string[] values = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            record.CurrentRank = Convert.ToInt32(values[0]);

            if ((values.Length - 1) % 3 != 0)
            {
                throw new InvalidOperationException(string.Format("UnitUpgradeRecord.Parse length mismatch, got {0} for version {1}, s: {2}", values.Length, saverVersion, s));
            }

            // Stored values are forced into 1..3, so 5 reads as 3 and 0 as 1.
            Func<string, int> convertAndClamp = value => Mathf.Clamp(Convert.ToInt32(value), 1, 3);
            record.upgrades[0] = values.Skip(1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();
            record.upgrades[(int)(isMelee ? UpgradeType.Melee : UpgradeType.Ranged)] = values.Skip(record.CurrentRank + 1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();
            record.upgrades[(int)UpgradeType.Fortune] = values.Skip(record.CurrentRank * 2 + 1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();

            return record;
        }

        /// <summary>
        /// The legacy format is exactly six tokens: the rank, then five values; index 0 is health,
        /// 1 the melee attack, 2 the non-melee attack, 4 fortune, and index 3 is not read.
        /// </summary>
        public static UnitUpgradeRecord ParseOldUpgradeSystem(string s, bool isMelee, int saverVersion)
        {
            UnitUpgradeRecord record = new UnitUpgradeRecord();

            string[] values = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            record.CurrentRank = Convert.ToInt32(values[0]);
            if (values.Length != 6)
            {
                throw new InvalidOperationException(string.Format("UnitUpgradeRecord.ParseOldUpgradeSystem length mismatch, expected 6 but got {0} for version {1}, s: {2}", values.Length, saverVersion, s));
            }

            int[] upgradeValues = new int[5];
            for (int i = 0; i < 5; i++)
            {
                upgradeValues[i] = Convert.ToInt32(values[i + 1]);
            }

            int specialAttackBonus = upgradeValues[1];
            int specialDefenseBonus = upgradeValues[2];
            int healthBonus = upgradeValues[0];
            int intelligenceBonus = upgradeValues[4];

            // The returned rows are read as 0 attack, 1 health and 2 fortune, with one column per
            // rank.
            int[,] convertedUpgradeRecord = UnitUpgradeInfoConverter.Convert(isMelee ? specialAttackBonus : specialDefenseBonus, healthBonus, intelligenceBonus, record.CurrentRank);

            record.upgrades[(int)UpgradeType.Health] = Enumerable.Range(0, record.CurrentRank).Select(i => convertedUpgradeRecord[1, i]).ToList();
            record.upgrades[(int)(isMelee ? UpgradeType.Melee : UpgradeType.Ranged)] = Enumerable.Range(0, record.CurrentRank).Select(i => convertedUpgradeRecord[0, i]).ToList();
            // The other attack type and Speed start empty in converted records.
            record.upgrades[(int)(isMelee ? UpgradeType.Ranged : UpgradeType.Melee)] = new List<int>(0);
            record.upgrades[(int)UpgradeType.Speed] = new List<int>(0);
            record.upgrades[(int)UpgradeType.Fortune] = Enumerable.Range(0, record.CurrentRank).Select(i => convertedUpgradeRecord[2, i]).ToList();

            return record;
        }

        /// <summary>
        /// Sums every stored entry for the type and adds the debug offset only while the debug
        /// setting is on.
        /// </summary>
        public int GetTotalUpgrade(UpgradeType type)
        {
            int debugValue = 0;
            if (Settings.Instance.LocalSave.DebugUnitStatsEnabled)
            {
                debugValue = debugUpgrades[(int)type];
            }

            return upgrades[(int)type].Sum() + debugValue;
        }

        /// <summary>
        /// level is 1-based; level 0 or a level past the list end is rethrown with the level in the
        /// message.
        /// </summary>
        public int GetUpgrade(UpgradeType type, int level)
        {
            try
            {
                return upgrades[(int)type][level - 1];
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new Exception(string.Format("level is {0}", level), e);
            }
        }

        public void SetUpgrade(UpgradeType type, int level, int value)
        {
            upgrades[(int)type][level - 1] = value;
        }

        /// <summary>
        /// CurrentRank returns to 0 and every list is emptied; the debug offsets are kept.
        /// </summary>
        public void ResetUpgrade()
        {
            CurrentRank = 0;
            for (int i = 0; i < upgrades.GetLength(0); i++)
            {
                upgrades[i].Clear();
            }
        }

        /// <summary>
        /// A type gains an entry only when its bonus is positive, so its list can be shorter than
        /// CurrentRank.
        /// </summary>
        public void GainNextRank(BonusTotal bonusTotal)
        {
            CurrentRank++;
            for (int i = 0; i < upgrades.GetLength(0); i++)
            {
                int bonus = bonusTotal.GetValue((UpgradeType)i);
                if (bonus > 0)
                {
                    upgrades[i].Add(bonus);
                }
            }
        }

        /// <summary>
        /// Writes the rank and then each non-empty list in enum order; the Parse example record is
        /// written back as "2 1 3 2 1 1 3".
        /// </summary>
        public string SaveToString()
        {
            string result = CurrentRank.ToString();
            foreach (List<int> values in upgrades)
            {
                if (values.Count > 0)
                {
                    result += " " + string.Join(" ", values.Select(elem => elem.ToString()).ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Decreases are ignored only once the offset is at or below 0; a larger decrease can still
        /// take it below zero, e.g. 1 plus -3 gives -2.
        /// </summary>
        public void DebugChangeStat(UpgradeType upgradeType, int change)
        {
            if (debugUpgrades[(int)upgradeType] <= 0 && change < 0)
            {
                return;
            }

            debugUpgrades[(int)upgradeType] += change;
        }
    }

    /// <summary>
    /// Per-type bonus totals indexed by UpgradeType, fed to GainNextRank.
    /// </summary>
    public class BonusTotal
    {
        public static readonly int GoldenUpgradeBonus = 3;

        private int[] bonuses = new int[(int)UpgradeType.Count];

        public BonusTotal()
        {
        }

        public int GetValue(UpgradeType type)
        {
            return bonuses[(int)type];
        }

        public void SetValue(UpgradeType type, int value)
        {
            bonuses[(int)type] = value;
        }

        public void Clear()
        {
            for (int i = 0; i < bonuses.Length; i++)
            {
                bonuses[i] = 0;
            }
        }

        /// <summary>
        /// Adds each item field to its matching type, so several items add up in one total.
        /// </summary>
        public void AddItemBonus(CollectableItem item)
        {
            bonuses[(int)UpgradeType.Health] += item.HealthPoints;
            bonuses[(int)UpgradeType.Melee] += item.Damage;
            bonuses[(int)UpgradeType.Ranged] += item.BulletDamage;
            bonuses[(int)UpgradeType.Speed] += item.MoveSpeed;
            bonuses[(int)UpgradeType.Fortune] += item.Fortune;
        }
    }

    public class BonusBattle
    {
        public BonusBattle()
        {
        }

        public int Health
        {
            get;
            set;
        }
        public int MeleeDamage
        {
            get;
            set;
        }
        public int RangedDamage
        {
            get;
            set;
        }
        public int MoveSpeedVisual
        {
            get;
            set;
        }
        public int Agility
        {
            get;
            set;
        }
        public float MeleeDamageCritChance
        {
            get;
            set;
        }

        /// <summary>
        /// Fortune feeds two stats: a Fortune total of 4 gives Agility 12 and MeleeDamageCritChance
        /// 0.04.
        /// </summary>
        public void SetFromUpgradeRecord(UnitUpgradeRecord record)
        {
            Health = record.GetTotalUpgrade(UpgradeType.Health);
            MeleeDamage = record.GetTotalUpgrade(UpgradeType.Melee);
            RangedDamage = record.GetTotalUpgrade(UpgradeType.Ranged);
            MoveSpeedVisual = record.GetTotalUpgrade(UpgradeType.Speed);
            Agility = record.GetTotalUpgrade(UpgradeType.Fortune) * 3;
            MeleeDamageCritChance = record.GetTotalUpgrade(UpgradeType.Fortune) * 0.01f;
        }
    }
}
