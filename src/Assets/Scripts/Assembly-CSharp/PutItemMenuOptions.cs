/*
 * Settings for PutItemMenu: lazily evaluated item wrapper sequences, optional chances matched to
 * items by position, arrow position, corner (Bottom by default), header text (none by default) and
 * a selection predicate. Each Set helper fills Items from a different source. The mission-rewards
 * helper also fills Chances, and the paints helper sets IsSelected to match the current paint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PutItemMenuOptions
{
    public PutItemMenuOptions()
    {
        Corner = Corners.CornerType.Bottom;
        HeaderText = null;
    }

    public IEnumerable<PutItemPanel.CollectableItemsWrapper> Items
    {
        get; set;
    }

    public Vector3 ArrowPosition
    {
        get; set;
    }

    public IEnumerable<int> Chances
    {
        get; set;
    }

    public Predicate<CollectableItem> IsItemFromBattleNeeded
    {
        get; set;
    }

    public Corners.CornerType Corner
    {
        get; set;
    }

    public string HeaderText
    {
        get; set;
    }

    public Func<PutItemPanel.CollectableItemsWrapper, bool> IsSelected
    {
        get; set;
    }

    public Predicate<QuestReward> IsRewardSuitable
    {
        get; set;
    }

    public bool DenySellerButton
    {
        get; set;
    }

    public bool DenyTimeBoxButton
    {
        get; set;
    }

    public void SetPossibleMissionRewards(MissionsStorage.PossibleMissionReward possibleItems, SpriteHolder itemsHolder, SpriteHolder currencyHolder)
    {
        // Nulls are filtered into one list, so items and chances come from the same sequence and
        // stay aligned by index.
        var items = possibleItems.Items.Where(i => i != null).ToList();
        var itemWrappers = items.Select(p => new PutItemPanel.CollectableItemsWrapper(p.Item, 1, itemsHolder));
        var chances = items.Select(p => p.ConfigChance);

        Items = itemWrappers;
        Chances = chances;
    }

    public void SetPaints(SpriteHolder paintsHolder)
    {
        // Select is deferred: wrappers are built each time Items is enumerated, reading
        // UnlockedPaints at that moment.
        var unlockedPaints = PaintManager.Instance.UnlockedPaints.Select(x =>
            new PutItemPanel.CollectableItemsWrapper(x, 1, paintsHolder));

        Items = unlockedPaints;

        IsSelected = item => item.Paint == PaintManager.Instance.Current;
    }

    public void SetParts(IEnumerable<CarPartId> parts, SpriteHolder partsHolder)
    {
        // Counts duplicates: ids [A, A, B] become one wrapper for A with count 2 and one for B
        // with count 1.
        var partsDictionary = new Dictionary<CarPartId, int>();
        foreach (var partId in parts)
        {
            if (!partsDictionary.ContainsKey(partId))
            {
                partsDictionary.Add(partId, 1);
            }
            else
            {
                partsDictionary[partId]++;
            }
        }

        var units =
            partsDictionary.Select(
                x => new PutItemPanel.CollectableItemsWrapper(x.Key, x.Value, partsHolder));

        Items = units;
    }

    public void SetItems(Dictionary<CollectableItem, int> items, SpriteHolder itemsHolder)
    {
        // Each dictionary entry becomes an InventoryItem of item and count, then goes through the
        // overload below.
        var inventoryItems = items.Select(c => new InventoryItem(c.Key, c.Value));
        SetItems(inventoryItems, itemsHolder);
    }

    public void SetItems(IEnumerable<InventoryItem> items, SpriteHolder itemsHolder)
    {
        var itemsWrapped = items.Select(x =>
            new PutItemPanel.CollectableItemsWrapper(x.Item, x.Count, itemsHolder));

        Items = itemsWrapped;
    }
}
