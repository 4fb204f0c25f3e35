/*
 * A singleton that reads item kinds from the config and saves the player's counts. Item
 * definitions live in items, keyed by id and filled by LoadItems; inventory maps an id to its
 * owned count, and RemoveItem drops an id once its count reaches zero. Counts reserved by units
 * are held in UnitReservedItems and subtracted when the available inventory is computed. Between
 * SuspendEventItemAdded and ResumeEventItemAdded, ItemChanged is held back and then raised at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using SaveGame;

// The collectable items: their kinds from the config ("item_*") and the player's inventory, saved.
public class ItemStorage : CommonReader, ISaveable
{
	static ItemStorage instance = new ItemStorage();

	SortedList<string, CollectableItem> items;

	Dictionary<string, int> inventory = new Dictionary<string, int>();

	bool eventItemAddedIsSuspended;

	bool eventItemAddedWillRaiseOnResume;

	ItemStorage() : base("item_")
	{
		UnitReservedItems = new UnitReservedItems(this);
	}

	public static ItemStorage Instance { get { return instance; } }

	public event Action ItemChanged = () => { };

	public UnitReservedItems UnitReservedItems { get; private set; }

	public IEnumerable<CollectableItem> AllItems
	{
		get { return items.Values; }
	}

	public IEnumerable<InventoryItem> AvailableInventory
	{
		get { return GetAvailableInventory(Enumerable.Empty<InventoryItem>()); }
	}

	public static IEnumerable<InventoryItem> ConvertItemListToInventory(IEnumerable<CollectableItem> list)
	{
		// Collapses a flat list into one entry per id with its number of occurrences. For example,
		// [a, a, b] gives (a, 2) and (b, 1), each holding the first item of its group.
		return list.GroupBy(i => i.Id).Select(g => new InventoryItem(g.First(), g.Count())).ToList();
	}

	public IEnumerable<InventoryItem> GetAvailableInventory(IEnumerable<InventoryItem> excluded)
	{
		// Reserved and excluded entries are summed per id and taken from the owned count. For
		// example, 5 owned, 2 reserved and 1 excluded leaves 3; ids with nothing left are left
		// out. The result is sorted by the items' own comparison.
		var taken = UnitReservedItems.AllItems.Concat(excluded).ToList();
		var result = new List<InventoryItem>();
		foreach (var pair in inventory)
		{
			var count = pair.Value - taken.Where(i => i.Item.Id == pair.Key).Sum(i => i.Count);
			if (count > 0)
				result.Add(new InventoryItem(items[pair.Key], count));
		}
		result.Sort((a, b) => a.Item.CompareTo(b.Item));
		return result;
	}

	public override void ClearLoadedItems()
	{
		items = new SortedList<string, CollectableItem>();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		foreach (var pair in dict)
		{
			// Keys containing "@" are skipped. One item that fails to parse fails the whole load,
			// an empty result fails too, and a duplicate id throws from SortedList.Add.
			if (!pair.Key.StartsWith(ItemPrefix, StringComparison.Ordinal) || pair.Key.Contains("@"))
				continue;

			var item = CollectableItem.FromJson(pair.Key, GetValues(dict, pair.Key));
			if (item == null)
				return false;
			items.Add(item.Id, item);
		}
		return items.Count > 0;
	}

	public bool IsValidItemId(string id)
	{
		return items.ContainsKey(id);
	}

	public CollectableItem GetAbstractItem(string id, bool logWarning = true)
	{
		CollectableItem item;
		// Returns null for an unknown id; callers that expect misses can turn the warning off.
		if (!items.TryGetValue(id, out item) && logWarning)
			Debug.LogWarning("ItemStorage, unknown item: " + id);
		return item;
	}

	public CollectableItem GetAbstractItem(UnitUpgradeManager.UpgradeType upgradeType, int value, bool logWarning)
	{
		// Takes the first item, in id order, whose value for that upgrade type matches. A value of
		// 0 with no match is not warned about.
		var item = items.Values.FirstOrDefault(i => i.GetValue(upgradeType) == value);
		if (item == null && value != 0 && logWarning)
			Debug.LogWarningFormat("ItemStorage, no item with {0} {1}", upgradeType, value);
		return item;
	}

	public CollectableItem GetRandomItem(IEnumerable<CollectableItem> exclude, bool onlyRare)
	{
		// Rare items are always candidates; common ones are added only when onlyRare is false.
		var types = new HashSet<ItemType> { ItemType.RareItem };
		if (!onlyRare)
			types.Add(ItemType.CommonItem);
		return GetRandomItem(exclude, types, DropManager.RandomSeed.Common);
	}

	public CollectableItem GetRandomItem(IEnumerable<CollectableItem> exclude, HashSet<ItemType> availableTypes, DropManager.RandomSeed seed)
	{
		// A null type set admits every item. Exclusion is skipped when it would leave no
		// candidates. Each candidate's weight is its explore drop chance, raised to at least 1.
		var candidates = items.Values.Where(i => availableTypes == null || availableTypes.Contains(i.Type)).ToList();
		if (exclude != null)
		{
			var allowed = candidates.Except(exclude).ToList();
			if (allowed.Count > 0)
				candidates = allowed;
		}
		return DropManager.Instance.GenerateBySeed(candidates.Count, i => candidates[i], i => Math.Max(1, candidates[i].ChanceDropExplore), seed);
	}

	int GetItemCount(string id)
	{
		int count;
		inventory.TryGetValue(id, out count);
		return count;
	}

	public void AddItem(string id, int count)
	{
		if (!items.ContainsKey(id))
			throw new ArgumentException("ItemStorage.AddItem, unknown item: " + id);

		inventory[id] = GetItemCount(id) + count;
		RaiseItemChanged();
	}

	public void RemoveItem(string id, int count)
	{
		var left = GetItemCount(id) - count;
		// Throws without changing anything when fewer are owned than asked for.
		if (left < 0)
			throw new InvalidOperationException(string.Format("ItemStorage.RemoveItem, not enough {0}: {1}", id, GetItemCount(id)));

		if (left == 0)
			inventory.Remove(id);
		else
			inventory[id] = left;
		RaiseItemChanged();
	}

	void RaiseItemChanged()
	{
		// While suspended, changes only set a flag, so a batch of changes yields one event on
		// resume.
		if (eventItemAddedIsSuspended)
			eventItemAddedWillRaiseOnResume = true;
		else
			ItemChanged();
	}

	public void SuspendEventItemAdded()
	{
		eventItemAddedIsSuspended = true;
	}

	public void ResumeEventItemAdded()
	{
		// Resuming without a prior suspend does nothing.
		if (!eventItemAddedIsSuspended)
			return;
		eventItemAddedIsSuspended = false;
		if (eventItemAddedWillRaiseOnResume)
		{
			eventItemAddedWillRaiseOnResume = false;
			ItemChanged();
		}
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// Only the server saver gets the inventory; the local saver is just passed on to the
		// reservations.
		saverServer.SaveItem("ItemStorage.JInventory", JObject.FromObject(inventory));
		((ISaveable)UnitReservedItems).OnSave(saverLocal, saverServer);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		inventory.Clear();
		((ISaveable)UnitReservedItems).CleanupBeforeOnLoad();
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		var json = loaderServer.LoadItem("ItemStorage.JInventory", new JObject());
		foreach (var pair in json)
		{
			// Saved ids no longer defined in the config are dropped. Reservations load after the
			// inventory, and then OnSaveGameLoaded runs on them.
			if (items.ContainsKey(pair.Key))
				inventory[pair.Key] = (int)pair.Value;
		}
		((ISaveable)UnitReservedItems).OnLoad(loaderLocal, loaderServer);
		UnitReservedItems.OnSaveGameLoaded();
	}
}
