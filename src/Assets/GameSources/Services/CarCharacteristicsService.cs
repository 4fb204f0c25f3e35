/*
 * Reads per-level bus characteristics from config entries "BusUpgrade_1", "BusUpgrade_2" and so on
 * until one is missing, and keeps them in a list sorted by level. PostLoadItems then requires the
 * count to equal RankStorage's max player level, which lets BusManager index any level from 1 to
 * MaxLevel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SaveGame;

// Загружаем все доступные характеристики машин.
public class BusCharacteristicsStorage : CommonReader
{
    /// <summary>
    /// Keys run without gaps from 1, because loading stops at the first missing level.
    /// </summary>
    SortedList<int, BusCharacteristics> levels;

    #region Singleton
    static BusCharacteristicsStorage instance = new BusCharacteristicsStorage();
    public static BusCharacteristicsStorage Instance { get { return instance; } }
    #endregion

    public BusCharacteristicsStorage() : base(string.Empty)
    {
        levels = new SortedList<int, BusCharacteristics>();
    }

    /// <summary>
    /// Throws for any level outside the loaded range, such as 0 or MaxLevel + 1.
    /// </summary>
    public BusCharacteristics GetCharacteristics(int level)
    {
        if (levels.ContainsKey(level))
        {
            return levels[level];
        }
        else
        {
            throw new Exception("Not found bus characteristics for level: " + level);
        }
    }

    #region CommonReader
    public override void ClearLoadedItems()
    {
        levels.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int level = 1;
        while (true)
        {
            // Only a missing first level is logged; a missing later level just marks the end of
            // the list.
            var values = GetValues(dict, "BusUpgrade_" + level, needLog: level == 1);
            if (values == null)
            {
                // Кончились уровни машин
                break;
            }

            // Each of these keys is required; the dictionary indexer throws when one is missing.
            int durability = Convert.ToInt32(values["durability"]);
            int damage = Convert.ToInt32(values["damage"]);
            int upgradeCost = Convert.ToInt32(values["upgradeCost"]);

            string[] unlockedSlots = null;
            string unlockedSlotsPacked = null;
            // SlotAdded is optional and holds space-separated slot ids, so "Shield1 Shield2" gives
            // two ids. When it is missing or empty, unlockedSlots stays null, and BusManager skips
            // nulls.
            if (values.ContainsKey("SlotAdded"))
            {
                unlockedSlotsPacked = values["SlotAdded"].ToString();
            }
            if (!string.IsNullOrEmpty(unlockedSlotsPacked))
            {
                unlockedSlots = unlockedSlotsPacked.Split(new string[] { " " },
                                                          StringSplitOptions.RemoveEmptyEntries);
            }

            var characteristics = new BusCharacteristics(
                durability: durability,
                damage: damage,
                upgradeCost: upgradeCost,
                unlockedSlots: unlockedSlots);

            levels.Add(level, characteristics);

            ++level;
        }
        return true;
    }

    public override void PostLoadItems()
    {
        // For example, a max player level of 20 requires exactly 20 levels, BusUpgrade_1 to
        // BusUpgrade_20.
        int maxLevel = RankStorage.Instance.MaxPlayerLevel;
        if (levels.Count != maxLevel)
        {
            throw new InvalidOperationException("BusUpgrade levels length must be equal to " + maxLevel);
        }
    }
    #endregion
}

public class BusCharacteristics
{
    public BusCharacteristics(int durability, int damage, int upgradeCost, string[] unlockedSlots)
    {
        Durability = durability;
        Damage = damage;
        UpgradeCost = upgradeCost;
        UnlockedSlots = unlockedSlots;
    }

    public int Durability { get; private set; }
    public int Damage { get; private set; }
    public int UpgradeCost { get; private set; }
    public string[] UnlockedSlots { get; private set; }
}
