/*
 * Keeps a list of item slots for each key, where null marks an empty slot, and raises ItemsAdded
 * or ItemsRemoved after changes. Subclasses decide how keys are parsed from saved text and how
 * many slots each key has. Slots are saved as a JSON object mapping key text to item Ids, cleared
 * before loading and rebuilt on load. After loading, OnSaveGameLoaded trims any list that exceeds
 * its key's current slot count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public abstract class ReservedItems<T> : SaveGame.ISaveable where T : IFormattable, IConvertible, IComparable
{
	/// <summary>
	/// The events start with empty handlers so they can be raised without a null check.
	/// </summary>
	public event Action<T> ItemsAdded   = a => { };
	public event Action<T> ItemsRemoved = a => { };

	private ItemStorage itemStorage;
	private string      saverPrefix;
	
	private Dictionary<T, List<CollectableItem>> reservedItems = new Dictionary<T, List<CollectableItem>>();
	
	public ReservedItems( ItemStorage itemStorage, string saverPrefix )
	{
		this.itemStorage = itemStorage;
		this.saverPrefix = saverPrefix;
	}

	protected ItemStorage ItemStorage => itemStorage;

	protected Dictionary<T, List<CollectableItem>> ResItems => reservedItems;
	
	/// <summary>
	/// Merges every key's slots into one entry per item Id and skips empty slots. For slots [x,
	/// null, x] and [y] the result is x with count 2 and y with count 1.
	/// </summary>
	public List<InventoryItem> AllItems
	{
		get
		{
			List<InventoryItem> res = new List<InventoryItem>();
				foreach( List<CollectableItem> items in reservedItems.Values )
				{
					foreach( CollectableItem reservedItem in items )
					{
						if (reservedItem == null) continue;
						int index = res.FindIndex( i => i.Item.Id.Equals( reservedItem.Id ) );
						if( index == -1 )
						{
							res.Add( new InventoryItem( reservedItem, 1 ) );
						}
						else
						{
							// InventoryItem is a struct, so the copy is incremented and then
							// stored back into the list.
							InventoryItem item = res[index];
							item.Count++;
							res[index] = item;
						}
					}
				}
			return res;
		}
	}
	
	void SaveGame.ISaveable.OnSave( SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer )
	{
		Dictionary<string, List<string>> saveTmpReservedItems = new Dictionary<string, List<string>>();
		foreach (KeyValuePair<T, List<CollectableItem>> res in reservedItems)
		{

			T key = res.Key;
			// Empty slots are saved as null so slot positions survive a save and load.
			var value = res.Value.Select( i => i != null ? i.Id.ToString() : null ).ToList();
			saveTmpReservedItems.Add(key.ToString(), value );
		}
		saverServer.SaveItem(saverPrefix + ".JItems", JObject.FromObject(saveTmpReservedItems));
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
		// Clearing first keeps Dictionary.Add in OnLoad from throwing on keys that already exist.
		Reset();
	}

	void SaveGame.ISaveable.OnLoad( SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer )
	{
		JObject jReservedItems = loaderServer.LoadItem(saverPrefix + ".JItems", new JObject() );

		foreach( KeyValuePair<string, JToken> res in jReservedItems )
		{
			T key;
			if( !ParseKey( res.Key, out key ) )
				continue;

			List<CollectableItem> values = new List<CollectableItem>();
			JArray jValues = (JArray) res.Value;
				foreach( JToken jValue in jValues )
				{
					string         s    = (string) jValue;
					// A JSON null stays an empty slot in the same position.
					CollectableItem item = s != null ? itemStorage.GetAbstractItem( s, false ) : null;

					values.Add( item );
				}

			reservedItems.Add( key, values );
		}
	}

	protected abstract bool ParseKey( string s, out T key );

	public void Reset()
	{
		reservedItems.Clear();
	}

	protected abstract int GetSlotCount(T key);

	/// <summary>
	/// Returns the stored list itself, so edits to it change the reservation. For an unknown key
	/// the new empty list is not stored.
	/// </summary>
	public List<CollectableItem> GetItems(T essenceId)
	{
		List<CollectableItem> value = null;
		if (reservedItems.TryGetValue(essenceId, out value))
		{
			return value;
		}
		
		return new List<CollectableItem>();
	}
	
	public int GetItemsCount(T essenceId)
	{
		List<CollectableItem> value;
		if( !reservedItems.TryGetValue( essenceId, out value ) )
			return 0;

		return value.Count( i => i != null );
	}
	
	/// <summary>
	/// Counts only filled slots, so a key with slots [x, null] and a slot count of 2 cannot level
	/// up.
	/// </summary>
	public bool CanLevelUp( T key )
	{
		return GetItemsCount( key ) == GetSlotCount( key );
	}

	public CollectableItem GetItem( T essenceId, int itemPosition )
	{
		List<CollectableItem> value;
		if( !reservedItems.TryGetValue( essenceId, out value ) )
			return null;
		
		if (itemPosition < value.Count)
		{
			return value[itemPosition];
		}
		
		return null;
	}

	/// <summary>
	/// Pads the list with empty slots up to the position, so adding at position 2 to an empty key
	/// yields [null, null, item]. Adding to an occupied slot throws.
	/// </summary>
	public void AddItem( T essenceId, CollectableItem item, int itemPosition )
	{
		List<CollectableItem> items;
		if (!reservedItems.TryGetValue(essenceId, out items))
		{
			items = new List<CollectableItem>();
			reservedItems.Add( essenceId, items );
		}

		while (itemPosition >= items.Count)
		{
			items.Add( null );
		}
		
		if (items[itemPosition] != null)
		{
			throw new InvalidOperationException();
		}
		
		items[itemPosition] = item;

		ItemsAdded( essenceId );
	}

	/// <summary>
	/// Empties the slot without shortening the list, which keeps later positions stable. An unknown
	/// key, an out-of-range position or an already empty slot throws.
	/// </summary>
	public void RemoveItem( T essenceId, int itemPosition )
	{
		List<CollectableItem> items;
		if( !reservedItems.TryGetValue( essenceId, out items ) )
			throw new InvalidOperationException();
		if( itemPosition >= items.Count )
			throw new InvalidOperationException();
		if( items[itemPosition] == null )
			throw new InvalidOperationException();
        
		items[itemPosition] = null;
		
		ItemsRemoved( essenceId );
	}

	public void RemoveItems( T essenceId )
	{
		if( reservedItems.Remove( essenceId ) )
		{
			ItemsRemoved( essenceId );
		}
	}

	public void OnSaveGameLoaded()
	{
		RemoveItemsIfSlotCountIsTooSmall();
	}

	/// <summary>
	/// Drops slots from the end until each list fits its key's slot count, whether or not those
	/// slots hold items.
	/// </summary>
	private void RemoveItemsIfSlotCountIsTooSmall()
	{
		foreach (KeyValuePair<T, List<CollectableItem>> pair in reservedItems)
		{
			int slotCount = GetSlotCount( pair.Key );
			
			List<CollectableItem> items = pair.Value;
			while( items.Count > slotCount )
			{
				items.RemoveAt( items.Count - 1 );
			}
		}
	}
}
