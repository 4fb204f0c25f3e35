/*
 * Turns three non-legendary items into one item of the next rarity. It consumes the inputs from
 * ItemStorage and charges coins by input rarity. It then picks the new type and primary stat from
 * the inputs through DropManager's craft seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CraftingController
{
	public const int InputItemsCount = 3;
	
	private ItemStorage itemStorage;

	private int commonItemCost;
	private int rareItemCost;
	
	public CraftingController( ItemStorage itemStorage )
	{
		this.itemStorage = itemStorage;

		commonItemCost = WebConfigParams.Instance.CraftCostCommonItem;
		rareItemCost   = WebConfigParams.Instance.CraftCostRareItem;
	}

	/// <summary>
	/// The inputs and the coins are taken before the result is looked up. The returned QuestReward
	/// only names the new item; this method does not add it to storage.
	/// </summary>
	public QuestReward Craft( List<CollectableItem> items )
	{
		if( items.Count != InputItemsCount )
			throw new Exception( "items.Count: " + items.Count );

		if( items.Any( i => i.Type == ItemType.LegendaryItem ) )
			throw new Exception( "found legendary item" );

		foreach( CollectableItem item in items )
			itemStorage.RemoveItem( item.Id, 1 );

		QuestReward cost = GetCraftCost( items );
		MoneyManager.Instance.RemoveCurrency( cost.CurrencyType, cost.CurrencyAmount ); 

		List<ItemType> itemTypes = items.Select( i => i.Type ).ToList();
		List<UnitUpgradeManager.UpgradeType> stats = items.Select( i => i.GetPrimaryStat() ).ToList();
		
		// new item is more valuable
		ItemType newItemType_ = DropManager.Instance.GenerateBySeed( InputItemsCount, i => itemTypes[i], i => 1, DropManager.RandomSeed.Craft );
		// Shifts the chosen input type to the next ItemType value. First then throws if AllItems
		// has no item with that type and primary stat.
		ItemType newItemType  = newItemType_ + 1;
		UnitUpgradeManager.UpgradeType newItemStat = DropManager.Instance.GenerateBySeed( InputItemsCount, i => stats[i], i => 1,
			DropManager.RandomSeed.Craft );
		
		CollectableItem newItem = itemStorage.AllItems.First( i => i.Type == newItemType && i.GetPrimaryStat() == newItemStat );
		Analytics.Instance.LogEventCraft( newItem, cost.CurrencyAmount );
		
		return new QuestReward
		{
			Items = new Dictionary<CollectableItem, int>
			{
				{ newItem, 1 }
			}
		};
	}

	/// <summary>
	/// Uses costs read once in the constructor. For two common inputs and one rare input the price
	/// is 2 × commonItemCost + rareItemCost, and legendary items add nothing.
	/// </summary>
	public QuestReward GetCraftCost( IEnumerable<CollectableItem> items )
	{
		int commonItems = items.Count( i => i.Type == ItemType.CommonItem );
		int rareItems   = items.Count( i => i.Type == ItemType.RareItem );
		
		int cost = commonItems * commonItemCost + rareItems * rareItemCost;
		return new QuestReward
		{
			Currencies =
			{
				[InGameCurrencies.Coins] = cost
			}
		};
	}
}
