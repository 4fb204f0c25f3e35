/*
 * Tracks items reserved per unit, keyed by creature type, on top of a generic reserved-item store
 * built from an ItemStorage and a name. It sums the bonuses of a unit's reserved items and adds
 * them to the unit's upgradeable values. It also builds flat bonuses over the unit's three upgrade
 * slots. The overrides parse keys as units and fix three slots per unit.
 */
using System.Linq;
using UnityEngine;

public class UnitReservedItems : ReservedItems<CreatureTemplate.CreatureType>
{
    public UnitReservedItems(ItemStorage itemStorage)
        : base(itemStorage, "UnitReservedItems")
    {
    }

    public static UnitUpgradeManager.BonusTotal GetDebugBonus(CreatureTemplate.CreatureType unitId, int itemsBonus)
    {
        UnitUpgradeManager.BonusTotal b = new UnitUpgradeManager.BonusTotal();
        var creature = UnitsManager.Instance.GetCreature(unitId);
        // Each of slots 0–2 adds itemsBonus to that slot's upgrade type, so if two slots share a
        // type it gets the bonus twice (itemsBonus 5 gives 10).
        for (int i = 0; i < 3; i++)
        {
            var type = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            var currentValue = b.GetValue(type);
            var newValue = currentValue + itemsBonus;
            b.SetValue(type, newValue);
        }
        return b;
    }

    public UnitUpgradeManager.BonusTotal GetBonus(CreatureTemplate.CreatureType unitId, int itemsBonus)
    {
        UnitUpgradeManager.BonusTotal b = new UnitUpgradeManager.BonusTotal();
        var creature = UnitsManager.Instance.GetCreature(unitId);
        for (int i = 0; i < 3; i++)
        {
            var type = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            var currentValue = b.GetValue(type);
            var newValue = currentValue + itemsBonus;
            b.SetValue(type, newValue);
        }
        return b;
    }

    protected override bool ParseKey(string s, out CreatureTemplate.CreatureType key)
    {
        return CreatureTemplate.ParseUnit(s, out key, true);
    }

    public UnitUpgradeManager.BonusTotal GetReservedItemsBonusTotal(CreatureTemplate.CreatureType unitId)
    {
        UnitUpgradeManager.BonusTotal b = new UnitUpgradeManager.BonusTotal();
        var items = GetItems(unitId);
        // Null entries are skipped, so only reserved items add bonuses.
        foreach (var reserverdItem in items.Where(i => i != null))
        {
            b.AddItemBonus(reserverdItem);
        }
        return b;
    }

    public int GetRankAndItemsValue(CreatureTemplate creature, UnitUpgradeManager.UpgradeType upgradeType)
    {
        UnitUpgradeManager.BonusTotal reservedItemsBonus = GetReservedItemsBonusTotal(creature.UnitId);
        int upgradeable = creature.GetUpgradeableValue(upgradeType);
        // The upgradeable value plus the reserved-item bonus for that type, e.g. 12 + 3 gives 15.
        return upgradeable + reservedItemsBonus.GetValue(upgradeType);
    }

    protected override int GetSlotCount(CreatureTemplate.CreatureType unitId)
    {
        return 3;
    }
}
