/*
 * Holds one item's definition: its rarity, drop chance, five stat bonuses and prices, filled from
 * a parsed JSON dictionary by FromJson. Items sort rarest first and then by larger stats, and hash
 * by Id. GetValue maps an upgrade type to one stat, which IsEffectiveForUnit checks across three
 * of a creature's slots, while GetPrimaryStat picks the first nonzero stat in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollectableItem : IComparable<CollectableItem>
{
	/// <summary>
	/// Starts the item as CommonItem with all stats and prices zero until FromJson overwrites them.
	/// </summary>
	public CollectableItem( string nId )
	{
		Id   = nId;
		Type = ItemType.CommonItem;
	}

	public string   Id                { get; private set; }
	public ItemType Type              { get; private set; }
	public int      ChanceDropExplore { get; private set; }

	public int HealthPoints  { get; private set; }
	public int Damage        { get; private set; }
	public int BulletDamage  { get; private set; }
	public int MoveSpeed     { get; private set; }
	public int Fortune       { get; private set; }
	
	public int BuyPrice      { get; private set; }
	public int SellPrice     { get; private set; }

	/// <summary>
	/// All nine keys are required. A missing key logs a warning and yields null. An unknown type
	/// name or a non-numeric value throws out of this method, since only KeyNotFoundException is
	/// caught.
	/// </summary>
	public static CollectableItem FromJson( string id, Dictionary<string, object> json )
	{
		CollectableItem res = new CollectableItem( id );
		try
		{
			res.Type              = (ItemType) Enum.Parse( typeof(ItemType), json["type"].ToString() );
			res.ChanceDropExplore = Convert.ToInt32( json["chanceDropExplore"] );
			res.HealthPoints      = Convert.ToInt32( json["healthPoints"] );
			res.Damage            = Convert.ToInt32( json["damage"] );
			res.BulletDamage      = Convert.ToInt32( json["bulletDamage"] );
			res.MoveSpeed         = Convert.ToInt32( json["moveSpeed"] );
			res.Fortune           = Convert.ToInt32( json["fortune"] );
			res.BuyPrice          = Convert.ToInt32( json["buyPrice"] );
			res.SellPrice         = Convert.ToInt32( json["sellPrice"] );
		}
		catch( KeyNotFoundException e )
		{
			Debug.LogWarning( e.Message + e.StackTrace );
			return null;
		}

		return res;
	}

	public override string ToString()
	{
		return Id + " " + Type;
	}

	public override int GetHashCode()
	{
		return Id.GetHashCode();
	}

	/// <summary>
	/// Orders by rarity rank, then by each stat in descending order through the negated CompareTo.
	/// A legendary item therefore precedes a rare one, and of two common items the one with 5
	/// health comes before the one with 3.
	/// </summary>
	public int CompareTo( CollectableItem other )
	{
		int res = GetItemTypeOrder( Type ).CompareTo( GetItemTypeOrder( other.Type ) );
		if( res != 0 ) return res;
		res = -HealthPoints.CompareTo( other.HealthPoints );
		if( res                       != 0 ) return res;
		res = -Damage.CompareTo( other.Damage );
		if( res                       != 0 ) return res;
		res = -BulletDamage.CompareTo( other.BulletDamage );
		if( res                       != 0 ) return res;
		res = -MoveSpeed.CompareTo( other.MoveSpeed );
		if( res                       != 0 ) return res;
		res = -Fortune.CompareTo( other.Fortune );
		if( res                       != 0 ) return res;
		res = Type.CompareTo( other.Type );
		if( res                       != 0 ) return res;
		return res;

	}

	private int GetItemTypeOrder( ItemType type )
	{
		switch( type )
		{
			case ItemType.LegendaryItem:
				return 0;
			case ItemType.RareItem:
				return 1;
			case ItemType.CommonItem:
				return 2;
			default:
				throw new Exception( "GetItemTypeOrder unexpected item type: " + type );
		}
	}

	/// <summary>
	/// Returns true as soon as the upgrade type of any of the creature's three slots gives a
	/// nonzero stat on this item. GetValue throws for an upgrade type it does not map.
	/// </summary>
	public bool IsEffectiveForUnit( CreatureTemplate creature )
	{
		for( int i = 0; i < 3; i++ )
		{
			if( GetValue( UnitUpgradeManager.GetUpgradeTypeForSlot( i, creature ) ) != 0 )
				return true;
		}
		
		return false;
	}

	public int GetValue( UnitUpgradeManager.UpgradeType upgradeType )
	{
		switch( upgradeType )
		{
			case UnitUpgradeManager.UpgradeType.Health:
				return HealthPoints;
			case UnitUpgradeManager.UpgradeType.Melee:
				return Damage;
			case UnitUpgradeManager.UpgradeType.Ranged:
				return BulletDamage;
			case UnitUpgradeManager.UpgradeType.Speed:
				return MoveSpeed;
			case UnitUpgradeManager.UpgradeType.Fortune:
				return Fortune;
			default:
				throw new ArgumentException( "upgradeType" );
		}
	}

	/// <summary>
	/// Checks stats in the order health, melee, ranged, speed, fortune, so an item with damage 2
	/// and move speed 1 counts as Melee. An item with every stat zero throws.
	/// </summary>
	public UnitUpgradeManager.UpgradeType GetPrimaryStat()
	{
		if( HealthPoints != 0 ) return UnitUpgradeManager.UpgradeType.Health;
		if( Damage != 0 ) return UnitUpgradeManager.UpgradeType.Melee;
		if( BulletDamage != 0 ) return UnitUpgradeManager.UpgradeType.Ranged;
		if( MoveSpeed != 0 ) return UnitUpgradeManager.UpgradeType.Speed;
		if( Fortune != 0 ) return UnitUpgradeManager.UpgradeType.Fortune;
		throw new Exception();
	}
}
