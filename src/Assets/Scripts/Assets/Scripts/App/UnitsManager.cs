/*
 * Keeps the catalogue of unit templates read from a config dictionary and tracks, for each human
 * person or item, whether it is claimed, bought, or already shown, along with the up to six units
 * chosen for battle. Loading runs LoadItems, which parses each "unit_" entry and sorts by
 * presentation order, then PostLoadItems, which filters with Shop data. The ISaveable hooks then
 * rebuild humanUnitsData from HumanUnits, so templates must be loaded before OnLoad, and any
 * unlock query needs OnLoad to have run. Lock state is worked out on demand from shop bundles, the
 * buy condition, player rank and weekly events, and changes are announced through the events at
 * the end of the class.
 */
using SaveGame;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class UnitsManager : CommonReader, ISaveable
{
	public UnitsManager() : base(string.Empty)
	{
	}

	public static UnitsManager Instance
	{
		get
		{
			return UnitsManager.instance;
		}
	}

	/// <summary>
	/// Init fills this with one no-op delegate per currency, so OnLevelGained can look up and
	/// invoke an entry for every currency in MoneyManager.AllCurrencies. Callers combine their
	/// handlers into these entries.
	/// </summary>
	public SortedList<InGameCurrencies, Action> NewUnitCanBeBoughtForCurrency
	{
		get
		{
			return this.newUnitCanBeBoughtForCurrencyEvents;
		}
	}

	public IEnumerable<CreatureTemplate> Creatures
	{
		get
		{
			return this.creatures;
		}
	}

	/// <summary>
	/// Each filtered view below is a lazy GetUnits sequence. It is re-evaluated against the current
	/// creatures list every time it is enumerated, so results follow later loads and unlocks.
	/// </summary>
	public IEnumerable<CreatureTemplate> HumanPeople
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsHumanPerson(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> HumanItems
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsHumanItem(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> Zombies
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsZombie(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> Bandits
	{
		get
		{
			return this.GetUnits((CreatureTemplate c) => UnitsManager.IsBandit(c.UnitId));
		}
	}

	public IEnumerable<CreatureTemplate> HumanUnits
	{
		get
		{
			return this.HumanPeople.Concat(this.HumanItems);
		}
	}

	/// <summary>
	/// Available means the unlock state is anything but Locked, so a unit that is still only in the
	/// NeedClaim state counts as available.
	/// </summary>
	public IEnumerable<CreatureTemplate> AvailableHumanPeople
	{
		get
		{
			return from u in this.HumanPeople
			where this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> AvailableHumanItems
	{
		get
		{
			return from u in this.HumanItems
			where this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> AvailableUnits
	{
		get
		{
			return from u in this.HumanUnits
			where this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> UnavailableUnits
	{
		get
		{
			return from u in this.HumanUnits
			where !this.IsHumanUnitAvailable(u)
			select u;
		}
	}

	/// <summary>
	/// The getter also rewrites the stored selection. With four available units it returns and
	/// stores those four. With eight available it keeps the stored list if that list holds exactly
	/// six entries, and otherwise stores the first six available in presentation order.
	/// </summary>
	public IEnumerable<CreatureTemplate.CreatureType> UnitsSelectedForBattle
	{
		get
		{
			List<CreatureTemplate> availableUnits = this.AvailableUnits.ToList<CreatureTemplate>();
			if (availableUnits.Count <= 6)
			{
				this.unitsSelectedForBattle = (from t in availableUnits
				select t.UnitId).ToList<CreatureTemplate.CreatureType>();
				return this.unitsSelectedForBattle;
			}
			if (this.unitsSelectedForBattle.Count == 6)
			{
				return this.unitsSelectedForBattle;
			}
			this.unitsSelectedForBattle = (from u in availableUnits.Take(6)
			select u.UnitId).ToList<CreatureTemplate.CreatureType>();
			return this.unitsSelectedForBattle;
		}
		// The setter drops duplicates before capping at six, so a repeated type takes one slot.
		// The same cap also bounds any list restored from a save.
		set
		{
			this.unitsSelectedForBattle.Clear();
			this.unitsSelectedForBattle.AddRange(value.Distinct<CreatureTemplate.CreatureType>().Take(6));
		}
	}

	public IEnumerable<CreatureTemplate.CreatureType> UnitsAvailableForPVP
	{
		get
		{
			// Four specific people are left out of the player-versus-player pool. These are the
			// same three that IsTeammatesDebuffer lists, plus h_welder.
			return from x in this.AvailableHumanPeople
			where x.UnitId != CreatureTemplate.CreatureType.h_welder && x.UnitId != CreatureTemplate.CreatureType.h_berserker && x.UnitId != CreatureTemplate.CreatureType.h_queen && x.UnitId != CreatureTemplate.CreatureType.h_saw
			select x.UnitId;
		}
	}

	public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForInGameCurrency
	{
		get
		{
			return from u in this.UnavailableUnits
			where this.CanGetLockedUnitByInGameCurrency(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForBundle
	{
		get
		{
			return from u in this.UnavailableUnits
			where this.CanGetLockedUnitByBundle(u)
			select u;
		}
	}

	public IEnumerable<CreatureTemplate> UnitsCanBeUnlockedByWeeklyEvent
	{
		get
		{
			return from u in this.UnavailableUnits
			where this.CanGetLockedUnitByWeeklyEvent(u)
			select u;
		}
	}

	public bool CanBuyAnyUnitForInGameCurrency
	{
		get
		{
			return this.HumanUnits.Any((CreatureTemplate u) => this.CanBuyUnitForInGameCurrencyNow(u.UnitId));
		}
	}

	public bool CanUpgradeAnyHumanPerson
	{
		get
		{
			return this.AvailableHumanPeople.Any((CreatureTemplate u) => UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(u.UnitId));
		}
	}

	public bool CanUpgradeAnyHumanItem
	{
		get
		{
			return this.AvailableHumanItems.Any((CreatureTemplate u) => BattleItemUpgradeManager.Instance.HasResourcesForBattleItemUpgrade(u.UnitId));
		}
	}

	public bool CanUpgradeAnyHumanUnit
	{
		get
		{
			return this.CanUpgradeAnyHumanPerson || this.CanUpgradeAnyHumanItem;
		}
	}

	public bool CanBuyAnyHumanPersonRankTaken
	{
		get
		{
			return this.HumanPeople.Any((CreatureTemplate u) => this.CanBuyHumanPersonRankTaken(u.UnitId));
		}
	}

	public bool CanResetAnyHumanPersonStats
	{
		get
		{
			return this.HumanPeople.Any((CreatureTemplate u) => this.CanChangeUnitStats(u.UnitId));
		}
	}

	/// <summary>
	/// This works as a latch: once it is true it is never recomputed or reset here, apart from
	/// being reloaded from the save in OnLoad.
	/// </summary>
	public bool WasAnyBattleUnitRageable
	{
		get
		{
			if (!this.wasAnyBattleUnitRageable)
			{
				this.wasAnyBattleUnitRageable = this.IsAnyBattleUnitRageable();
			}
			return this.wasAnyBattleUnitRageable;
		}
	}

	/// <summary>
	/// The classifiers below split the creature enum by numeric range, with bounds exclusive. Human
	/// persons are 1..40, items 101..109, zombies 201..263, bandits 301..306, special humans
	/// 401..402 and uncollectible humans 501..503.
	/// </summary>
	public static bool IsHumanPerson(CreatureTemplate.CreatureType type)
	{
		return 0 < (int)type && (int)type < 41;
	}

	public static bool IsHumanPersonOrUnCollectibleHuman(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsHumanPerson(type) || UnitsManager.IsUnCollectibleHuman(type);
	}

	public static bool IsSpecialHuman(CreatureTemplate.CreatureType type)
	{
		return 400 < (int)type && (int)type < 403;
	}

	public static bool IsUnCollectibleHuman(CreatureTemplate.CreatureType type)
	{
		return 500 < (int)type && (int)type < 504;
	}

	public static bool IsHumanItem(CreatureTemplate.CreatureType type)
	{
		return 100 < (int)type && (int)type < 110;
	}

	public static bool IsHumanPersonOrItem(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsHumanPerson(type) || UnitsManager.IsHumanItem(type);
	}

	public static bool IsEvilUnit(CreatureTemplate.CreatureType unitId)
	{
		return UnitsManager.IsZombie(unitId) || UnitsManager.IsBandit(unitId);
	}

	public static bool IsZombie(CreatureTemplate.CreatureType type)
	{
		return 200 < (int)type && (int)type < 264;
	}

	public static bool IsBandit(CreatureTemplate.CreatureType type)
	{
		return 300 < (int)type && (int)type < 307;
	}

	public static bool IsBase(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.h_base || type == CreatureTemplate.CreatureType.z_base;
	}

	public static bool IsUnitMakeGuaranteedBusDamage(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_boss || type == CreatureTemplate.CreatureType.z_cephalopoda;
	}

	public static bool IsBigZombie(CreatureTemplate.CreatureType type)
	{
		return UnitsManager.IsBoss(type) || type == CreatureTemplate.CreatureType.z_boomer || type == CreatureTemplate.CreatureType.z_yellowFat || type == CreatureTemplate.CreatureType.z_demon;
	}

	public static bool IsBoss(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_boss || type == CreatureTemplate.CreatureType.z_megavolt || type == CreatureTemplate.CreatureType.z_cephalopoda;
	}

	public static bool IsUnitInvisibleForHumans(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_freehugs;
	}

	/// <summary>
	/// Any support unit other than a turret or generator is ignored no matter its team. A turret or
	/// generator is ignored only by bullets from its own team. For example, an enemy turret is hit,
	/// while an enemy support of another kind is not.
	/// </summary>
	public static bool IsSupportUnitIgnoredByBullets(ICommonBehaviour target, UnitTeam dealerTeam)
	{
		return target.Type == UnitType.Support && (target.Team == dealerTeam || UnitsManager.IsSupportUnitIgnoredByHumans(target));
	}

	public static bool IsSupportUnitIgnoredByHumans(ICommonBehaviour target)
	{
		return target.Type == UnitType.Support && target.CreatureType != CreatureTemplate.CreatureType.item_turret && target.CreatureType != CreatureTemplate.CreatureType.item_generator;
	}

	public static bool IsStandingUnit(ICommonBehaviour unit)
	{
		return unit.Type == UnitType.Support || unit.Type == UnitType.Base;
	}

	public static bool IsTeammatesDebuffer(CreatureTemplate.CreatureType creature)
	{
		return creature == CreatureTemplate.CreatureType.h_saw || creature == CreatureTemplate.CreatureType.h_berserker || creature == CreatureTemplate.CreatureType.h_queen;
	}

	public static bool IsSpawnByDropAreaUnit(CreatureTemplate.CreatureType unitType)
	{
		return Enumerable.Contains<CreatureTemplate.CreatureType>(UnitsManager.SpawnByDropAreaUnits, unitType);
	}

	/// <summary>
	/// Gender is only defined for human persons and uncollectible humans. Every such unit not in
	/// Women is reported as Male.
	/// </summary>
	public static CreatureTemplate.CreatureGender GetGender(CreatureTemplate.CreatureType creature)
	{
		if (!UnitsManager.IsHumanPersonOrUnCollectibleHuman(creature))
		{
			return CreatureTemplate.CreatureGender.None;
		}
		if (Enumerable.Contains<CreatureTemplate.CreatureType>(UnitsManager.Women, creature))
		{
			return CreatureTemplate.CreatureGender.Female;
		}
		return CreatureTemplate.CreatureGender.Male;
	}

	/// <summary>
	/// Folds the two visual variants h_glenn2 and h_agent002 back onto their base types. Every
	/// other value is returned unchanged.
	/// </summary>
	public static CreatureTemplate.CreatureType GetRealType(CreatureTemplate.CreatureType visualType)
	{
		if (visualType == CreatureTemplate.CreatureType.h_glenn2)
		{
			return CreatureTemplate.CreatureType.h_glenn;
		}
		if (visualType != CreatureTemplate.CreatureType.h_agent002)
		{
			return visualType;
		}
		return CreatureTemplate.CreatureType.h_agent;
	}

	/// <summary>
	/// Shop.Instance has to exist because the lock checks and PostLoadItems query it. The
	/// per-currency entries are added with SortedList.Add, so a second Init call would throw on the
	/// duplicate keys.
	/// </summary>
	public void Init()
	{
		if (Shop.Instance == null)
		{
			throw new Exception("Shop must be inited before UnitsManager Init()");
		}
		RankStorage.Instance.LevelGained += this.OnLevelGained;
		Shop.Instance.ShopBundleBought += this.OnShopBundleBought;
		MissionsStorage.Instance.MissionAttemptAdded += this.OnMissionAttemptAdded;
		SaveGameService.Instance.LoadedMultiple += this.OnSaveLoaded;
		foreach (InGameCurrencies key in MoneyManager.AllCurrencies)
		{
			this.newUnitCanBeBoughtForCurrencyEvents.Add(key, delegate()
			{
			});
		}
		WeeklyEventManager.Instance.UnitAvailableForUnlockingChanged += this.OnWeeklyEventUnitUnlockingAvailableChanged;
	}

	private void OnWeeklyEventUnitUnlockingAvailableChanged()
	{
		this.UnitLockingChanged();
	}

	public override void ClearLoadedItems()
	{
		this.creatures = new List<CreatureTemplate>();
	}

	/// <summary>
	/// Only ids listed in CreatureTemplate.AllUnitIds whose "unit_&lt;name&gt;" section is present
	/// produce a template. The list is then sorted by PresentationOrderId, and the other methods
	/// rely on that order for "first six" and for display order.
	/// </summary>
	public override bool LoadItems(Dictionary<string, object> dict)
	{
		foreach (CreatureTemplate.CreatureType creatureType in CreatureTemplate.AllUnitIds)
		{
			Dictionary<string, object> values = CommonReader.GetValues(dict, "unit_" + creatureType.ToString(), false);
			if (values != null)
			{
				CreatureTemplate creature = new CreatureTemplate();
				this.ParseJson2Creature(creature, creatureType, values);
				this.creatures.Add(creature);
			}
		}
		this.SortCreatures();
		return true;
	}

	/// <summary>
	/// Zombies, bandits and special humans always stay. Any other template stays only if a shop
	/// bundle contains it or its PlayerRank is at least 1. So a human with rank 0 that is in no
	/// bundle is dropped, along with its humanUnitsData entry, since OnLoad builds that map from
	/// the remaining templates.
	/// </summary>
	public override void PostLoadItems()
	{
		this.creatures = (from c in this.creatures
		where UnitsManager.IsZombie(c.UnitId) || UnitsManager.IsBandit(c.UnitId) || UnitsManager.IsSpecialHuman(c.UnitId) || Shop.Instance.HaveShopBundleWithUnit(c.UnitId) || c.PlayerRank >= 1
		select c).ToList<CreatureTemplate>();
	}

	public UnitsManager.UnlockInfo GetUnitUnlockInfo(CreatureTemplate.CreatureType unitId)
	{
		return this.GetUnitUnlockInfo(this.GetCreature(unitId));
	}

	/// <summary>
	/// Takes its unit list from UnitsSelectedForBattle, so the getter's rewrite of the selection
	/// happens here too. A unit counts when its Rage cost is above zero.
	/// </summary>
	private bool IsAnyBattleUnitRageable()
	{
		return this.UnitsSelectedForBattle.Any((CreatureTemplate.CreatureType unit) => this.GetUnitCost(unit).Rage > 0);
	}

	public bool CanUnitReplaceSomeone(CreatureTemplate.CreatureType unitId)
	{
		return this.UnitsSelectedForBattle.Count<CreatureTemplate.CreatureType>() == 6 && !this.UnitsSelectedForBattle.Contains(unitId);
	}

	public bool IsCreatureHaveWeapon(CreatureTemplate creature, Weapon.WeaponType type)
	{
		return creature.Weapon != null && creature.Weapon.Type == type;
	}

	/// <summary>
	/// A unit bought through a bundle or recorded as bought has no lock flags at all. Otherwise
	/// each unmet condition adds a bit. For example, a unit with a buy condition and PlayerRank 10,
	/// checked at level 7, gets NeedSpendInGameCurrency | NeedPlayerRank = 3. A unit with no
	/// conditions left gets Zero.
	/// </summary>
	private UnitsManager.UnitLockedFlags GetUnitLockedFlags(CreatureTemplate creature)
	{
		UnitsManager.UnitLockedFlags unitLockedFlags = UnitsManager.UnitLockedFlags.Zero;
		CreatureTemplate.CreatureType unitId = creature.UnitId;
		bool flag = Shop.Instance.UnitBoughtByShopBundle(unitId);
		// Indexing humanUnitsData throws for types that have no entry, so only human persons and
		// items loaded in OnLoad can be checked.
		bool isBought = this.humanUnitsData[unitId].IsBought;
		bool flag2 = flag || isBought;
		if (flag2)
		{
			return unitLockedFlags;
		}
		bool flag3 = Shop.Instance.HaveShopBundleWithUnit(unitId);
		if (flag3)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedShopBundle;
		}
		bool flag4 = creature.BuyCondition != null;
		if (flag4)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedSpendInGameCurrency;
		}
		bool flag5 = creature.PlayerRank > RankStorage.Instance.PlayerLevel;
		if (flag5)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedPlayerRank;
		}
		bool getIsUnitLocked = WeeklyEventManager.Instance.GetIsUnitLocked(unitId);
		if (getIsUnitLocked)
		{
			unitLockedFlags |= UnitsManager.UnitLockedFlags.NeedWinEvent;
		}
		return unitLockedFlags;
	}

	/// <summary>
	/// Claimed wins over everything and gives Unlocked. Otherwise any lock flag gives Locked with
	/// those flags, and no flags gives NeedClaim. The UnlockInfo constructors enforce the pairing
	/// of Locked with non-zero flags.
	/// </summary>
	public UnitsManager.UnlockInfo GetUnitUnlockInfo(CreatureTemplate creature)
	{
		if (creature == null)
		{
			throw new Exception("Can't get unlock state of null unit");
		}
		CreatureTemplate.CreatureType unitId = creature.UnitId;
		UnitsManager.CreatureData creatureData = this.humanUnitsData[creature.UnitId];
		if (creatureData.IsClaimed)
		{
			return new UnitsManager.UnlockInfo(UnitsManager.UnitUnlockState.Unlocked);
		}
		UnitsManager.UnitLockedFlags unitLockedFlags = this.GetUnitLockedFlags(creature);
		if (unitLockedFlags != UnitsManager.UnitLockedFlags.Zero)
		{
			return new UnitsManager.UnlockInfo(unitLockedFlags);
		}
		return new UnitsManager.UnlockInfo(UnitsManager.UnitUnlockState.NeedClaim);
	}

	/// <summary>
	/// For each currency, counts the units whose rank requirement equals the level just reached and
	/// which still need that currency. It then raises that currency's event once if the count is
	/// positive. Units with rank 0 or 1 are skipped. Reaching level 5 with two Coins-priced rank-5
	/// units fires the Coins event once.
	/// </summary>
	private void OnLevelGained()
	{
		InGameCurrenciesList inGameCurrenciesList = new InGameCurrenciesList();
		int playerLevel = RankStorage.Instance.PlayerLevel;
		foreach (CreatureTemplate unit in this.HumanUnits)
		{
			int playerRank = unit.PlayerRank;
			if (playerRank > 1)
			{
				UnitsManager.UnlockInfo unitUnlockInfo = this.GetUnitUnlockInfo(unit);
				if (playerRank == playerLevel && unitUnlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedSpendInGameCurrency))
				{
					// BuyCondition is non-null here because the NeedSpendInGameCurrency flag is
					// only set when a buy condition exists.
					inGameCurrenciesList[unit.BuyCondition.Currency]++;
				}
			}
		}
		foreach (InGameCurrencies key in MoneyManager.AllCurrencies)
		{
			if (inGameCurrenciesList[key] > 0)
			{
				this.newUnitCanBeBoughtForCurrencyEvents[key]();
			}
		}
	}

	private void OnShopBundleBought(Shop.ShopBundleType shopBundle)
	{
		this.UnitLockingChanged();
	}

	/// <summary>
	/// Claimed units are saved as enum integers. The battle selection and the two buy-method lists
	/// are saved as enum names. All lists are separated by spaces, and OnLoad reads each one back
	/// in its own format.
	/// </summary>
	public void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		string value = string.Join(" ", (from d in this.humanUnitsData.Values
		where d.IsClaimed
		select d.Type).Select((CreatureTemplate.CreatureType x) => ((int)x).ToString()).ToArray<string>());
		saverServer.SaveItem("UnitsManager.ClaimedUnits", value);
		string value2 = string.Join(" ", (from t in this.unitsSelectedForBattle
		select t.ToString()).ToArray<string>());
		saverServer.SaveItem("UnitsManager.UnitsSelectedForBattle", value2);
		saverServer.SaveItem("UnitsManager.WasAnyBattleUnitRageable", this.wasAnyBattleUnitRageable);
		string value3 = string.Join(" ", (from x in this.humanUnitsData.Values
		where x.BuyMethod == UnitsManager.UnitBuyMethod.Coins
		select x.Type).Select((CreatureTemplate.CreatureType d) => d.ToString()).ToArray<string>());
		saverServer.SaveItem("UnitManager.boughtForCoinsUnits", value3);
		string text = string.Join(" ", (from x in this.humanUnitsData.Values
		where x.BuyMethod == UnitsManager.UnitBuyMethod.Heads
		select x.Type).Select((CreatureTemplate.CreatureType d) => d.ToString()).ToArray<string>());
		// The heads list is written only when it is non-empty. OnLoad treats a missing key as an
		// empty list, so both cases load the same way.
		if (!string.IsNullOrEmpty(text))
		{
			saverServer.SaveItem("UnitManager.boughtForHeadsUnits", text);
		}
		// Writing this key, even as an empty string, is what tells OnLoad the save is of the newer
		// form. Without it OnLoad sets markUnitsAsVisitedByOldSave.
		string value4 = string.Join(" ", (from x in this.humanUnitsData.Values
		where !x.IsClaimed && x.IsShowed
		select x.Type).Select((CreatureTemplate.CreatureType d) => d.ToString()).ToArray<string>());
		saverServer.SaveItem("UnitsManager.showedNotClaimedUnits", value4);
	}

	/// <summary>
	/// Clears the state that OnLoad rebuilds. OnLoad adds entries with Add, so without this step a
	/// second load would throw on duplicate keys.
	/// </summary>
	void ISaveable.CleanupBeforeOnLoad()
	{
		this.humanUnitsData = new SortedList<CreatureTemplate.CreatureType, UnitsManager.CreatureData>();
		this.unitsSelectedForBattle = new List<CreatureTemplate.CreatureType>();
		this.markUnitsAsVisitedByOldSave = false;
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		string text = loaderServer.LoadItem("UnitsManager.ClaimedUnits", string.Empty);
		// Claimed ids are stored as integers. int.Parse throws FormatException on any entry that
		// is not a number.
		List<int> claimedUnits = (from s in text.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries)
		select int.Parse(s)).ToList<int>();
		string[] array = loaderServer.LoadItem("UnitManager.boughtForCoinsUnits", string.Empty).Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		List<CreatureTemplate.CreatureType> coinsUnits = new List<CreatureTemplate.CreatureType>();
		string[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			string unitString = array2[i];
			CreatureTemplate.CreatureType item;
			if (CreatureTemplate.ParseUnit(unitString, out item, true))
			{
				coinsUnits.Add(item);
			}
		}
		string[] array3 = loaderServer.LoadItem("UnitManager.boughtForHeadsUnits", string.Empty).Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		List<CreatureTemplate.CreatureType> headsUnits = new List<CreatureTemplate.CreatureType>();
		string[] array4 = array3;
		for (int j = 0; j < array4.Length; j++)
		{
			string unitString2 = array4[j];
			CreatureTemplate.CreatureType item2;
			if (CreatureTemplate.ParseUnit(unitString2, out item2, true))
			{
				headsUnits.Add(item2);
			}
		}
		string value;
		List<CreatureTemplate.CreatureType> showedNotClaimedUnits = new List<CreatureTemplate.CreatureType>();
		// A missing key marks an older save. The flag set in that case is handled later by
		// CheckMarkUnitsAsVisitedByOldSave, once the LoadedMultiple event runs OnSaveLoaded.
		if (loaderServer.LoadItem("UnitsManager.showedNotClaimedUnits", out value, string.Empty))
		{
			string[] array5 = value.Split(new char[]
			{
				' '
			}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string unitString3 in array5)
			{
				CreatureTemplate.CreatureType item3;
				if (CreatureTemplate.ParseUnit(unitString3, out item3, true))
				{
					showedNotClaimedUnits.Add(item3);
				}
			}
		}
		else
		{
			this.markUnitsAsVisitedByOldSave = true;
		}
		// Each loaded human template gets one record. A claimed unit also counts as shown. Coins
		// takes precedence over Heads when a unit appears in both lists.
		foreach (CreatureTemplate creatureTemplate in this.HumanUnits)
		{
			CreatureTemplate.CreatureType unitId = creatureTemplate.UnitId;
			bool flag = claimedUnits.Contains((int)unitId);
			bool flag2 = coinsUnits.Contains(unitId);
			bool flag3 = headsUnits.Contains(unitId);
			bool flag4 = flag || showedNotClaimedUnits.Contains(unitId);
			UnitsManager.UnitBuyMethod buyMethod = (!flag2) ? ((!flag3) ? UnitsManager.UnitBuyMethod.None : UnitsManager.UnitBuyMethod.Heads) : UnitsManager.UnitBuyMethod.Coins;
			UnitsManager.CreatureData value2;
			// h_naked is always created as claimed and not bought, whatever the save says.
			if (unitId == CreatureTemplate.CreatureType.h_naked)
			{
				value2 = new UnitsManager.CreatureData(unitId, true, UnitsManager.UnitBuyMethod.None, flag4);
			}
			else
			{
				value2 = new UnitsManager.CreatureData(unitId, flag, buyMethod, flag4);
			}
			this.humanUnitsData.Add(unitId, value2);
		}
		string text2 = loaderServer.LoadItem("UnitsManager.UnitsSelectedForBattle", string.Empty);
		string[] source = text2.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		// Unknown names parse to None and are dropped. Assigning through the property then removes
		// duplicates and keeps at most six.
		this.UnitsSelectedForBattle = (from s in source
		select CreatureTemplate.ParseUnit(s) into u
		where u != CreatureTemplate.CreatureType.None
		select u).Take(6);
		this.wasAnyBattleUnitRageable = loaderServer.LoadItem("UnitsManager.WasAnyBattleUnitRageable", false);
	}

	/// <summary>
	/// Keys read with the indexer are required, and a missing one throws KeyNotFoundException. Keys
	/// read with TryGetValue or GetValue are optional, and their fallbacks are 0 or the defaults
	/// set here. Values unboxed with (int)(long) must have been stored as long, or the unboxing
	/// throws InvalidCastException.
	/// </summary>
	private void ParseJson2Creature(CreatureTemplate creature, CreatureTemplate.CreatureType unitId, Dictionary<string, object> dict)
	{
		creature.UnitId = unitId;
		int amount = Convert.ToInt32(dict["cost"]);
		int rageCost = Convert.ToInt32(dict["rageCost"]);
		creature.Cost = new CreatureTemplate.CostInfo(amount, rageCost);
		// Commas are changed to dots before parsing with the invariant culture, so "1,5" and "1.5"
		// both read as 1.5 seconds.
		creature.Cooldown = TimeSpan.FromSeconds((double)Convert.ToSingle(dict["cooldown"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		object obj;
		dict.TryGetValue("PlayerRank", out obj);
		creature.PlayerRank = ((obj == null) ? 0 : Convert.ToInt32(obj));
		creature.BuyCondition = CreatureTemplate.UnitBuyCondition.Parse(dict);
		creature.PresentationOrderId = Convert.ToInt32(dict["presentationOrderId"]);
		creature.MaxHP = (float)Convert.ToInt32(Convert.ToInt32(dict["healthPoints"]));
		creature.MaxShield = (float)Convert.ToInt32(this.GetValue(dict, "shieldPoints", 0, false));
		creature.MeleeDamage.LoadConfigDamage(Convert.ToInt32(dict["damage"]));
		creature.PoisonDamage.TryLoadConfigDamage(dict, "poison");
		creature.MeleeDamage.LoadConfigCrit(Convert.ToSingle(dict["critChance"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.MoveSpeedVisual = Convert.ToInt32(dict["moveSpeed"].ToString());
		creature.UpgradeCategory = CreatureTemplate.CreatureUpgradeCategory.Regular;
		object obj2;
		if (dict.TryGetValue("UpgradeCategory", out obj2))
		{
			string text = obj2.ToString();
			if (!string.IsNullOrEmpty(text))
			{
				// The category name must match an enum member exactly, or Enum.Parse throws. An
				// empty string keeps Regular.
				creature.UpgradeCategory = (CreatureTemplate.CreatureUpgradeCategory)Enum.Parse(typeof(CreatureTemplate.CreatureUpgradeCategory), text);
			}
		}
		float stability = Convert.ToSingle(dict["pushResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
		creature.PushInfo = new PushInfo(this.GetValue(dict, "push", 0, false).ToString(), stability);
		creature.Freeze = new Dictionary<DamageType, int>();
		creature.Freeze.Add(DamageType.Melee, Convert.ToInt32(this.GetValue(dict, "meleeFreezing", 0, false)));
		creature.Freeze.Add(DamageType.Range, Convert.ToInt32(this.GetValue(dict, "rangeFreezing", 0, false)));
		creature.Agility = Convert.ToInt32(dict["agility"]);
		creature.Aggression = Convert.ToInt32(dict["aggression"]);
		creature.AoeRadius = Convert.ToSingle(dict["AoeX"], CultureInfo.InvariantCulture);
		creature.AoeHalfRadiusZ = Convert.ToSingle(dict["AoeHalfZ"], CultureInfo.InvariantCulture);
		creature.DamageResist.SetResist(DamageType.Melee, Convert.ToSingle(dict["meleeResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Range, Convert.ToSingle(dict["rangeResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetAntiResist(DamageType.Range, Convert.ToSingle(dict["antiRangeResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Explosion, Convert.ToSingle(dict["explosionResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Fire, Convert.ToSingle(dict["fireResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetAntiResist(DamageType.Fire, Convert.ToSingle(dict["antiFireResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.DamageResist.SetResist(DamageType.Poison, Convert.ToSingle(dict["poisonResist"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
		creature.IdleCount = (int)((long)dict["IdleCount"]);
		creature.MoraleV2.InitialMoral = (int)((long)dict["Moral"]);
		creature.MoraleV2.BDMoral = (int)((long)dict["BDMoral"]);
		creature.MoraleV2.MoralDistanceForward = (int)((long)dict["MoralDistanceForward"]);
		creature.MoraleV2.MoralDistanceBack = (int)((long)dict["MoralDistanceBack"]);
		creature.MoraleV2.AggressionPenalty = Convert.ToSingle(dict["AggressionPenalty"], CultureInfo.InvariantCulture);
		creature.MoraleV2.AgilityPenalty = Convert.ToSingle(dict["AgilityPenalty"], CultureInfo.InvariantCulture);
		object obj3;
		if (dict.TryGetValue("specialActionProbability", out obj3))
		{
			creature.SpecialActionProbability = Convert.ToInt32(obj3);
		}
		object obj4;
		// A weapon is created only when WeaponName is present. Once it is, all the bullet and ammo
		// keys below become required.
		if (dict.TryGetValue("WeaponName", out obj4))
		{
			creature.Weapon = new Weapon();
			creature.Weapon.Name = obj4.ToString();
			creature.Weapon.OffsetX = Convert.ToSingle(dict["BulletSpawnOffsetX"], CultureInfo.InvariantCulture);
			creature.Weapon.BulletMaxDist = Convert.ToSingle(dict["BulletMaxDist"], CultureInfo.InvariantCulture);
			object obj5;
			if (dict.TryGetValue("WeaponNoise", out obj5))
			{
				creature.Weapon.WeaponNoise = (int)((long)obj5);
			}
			creature.Weapon.RangeRadius = Convert.ToSingle(dict["rangeRadius"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
			creature.Weapon.NeedAmmoToShoot = Convert.ToInt32(dict["needAmmoToShoot"]);
			creature.Weapon.Charges = Convert.ToInt32(dict["charges"]);
			creature.Weapon.Damage.LoadConfigDamage(Convert.ToInt32(dict["bulletDamage"]));
			creature.Weapon.BulletSpeed = Convert.ToSingle(dict["bulletSpeed"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
			creature.Weapon.Cage.LoadConfigAmmoOnReload(Convert.ToInt32(dict["ammoOnReload"]));
			creature.Weapon.FriendlyFireChance = (int)((long)dict["friendlyFireChance"]);
			creature.Weapon.FriendlyFireMinDist = (int)((long)dict["friendlyFireMinDist"]);
			creature.Weapon.ShootAngle = Convert.ToSingle(dict["ShootAngle"], CultureInfo.InvariantCulture);
		}
		object obj6;
		// Targeting info is registered with DataReader only for units that have visRadius.
		// Priority targets are space-separated enum names matched case-sensitively, and their
		// order is kept.
		if (dict.TryGetValue("visRadius", out obj6))
		{
			int radius = (int)((long)obj6);
			object obj7;
			List<CreatureTemplate.CreatureType> targetTypePriority = new List<CreatureTemplate.CreatureType>();
			if (dict.TryGetValue("priorityTargets", out obj7))
			{
				string value = (string)obj7;
				string[] array = value.Split(new char[]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < array.Length; i++)
				{
					string stringValue = array[i];
					CreatureTemplate.CreatureType targetType = (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), stringValue, false);
					targetTypePriority.Add(targetType);
				}
			}
			UnitTargetingInfo unitTargetingInfo = new UnitTargetingInfo(radius, targetTypePriority);
			DataReader.GetInstance().AddUnitTargetingInfo(creature.UnitId, unitTargetingInfo);
		}
		object obj8;
		if (dict.TryGetValue("Noise", out obj8))
		{
			creature.Noise = (int)((long)obj8);
		}
		creature.SpawnShift = Convert.ToInt32(dict["spawnShift"]);
	}

	/// <summary>
	/// Returns null when no loaded template has that type, including types PostLoadItems removed.
	/// </summary>
	public CreatureTemplate GetCreature(CreatureTemplate.CreatureType type)
	{
		return this.creatures.Find((CreatureTemplate c) => c.UnitId == type);
	}

	/// <summary>
	/// Unlike GetCreature, this dereferences the result directly, so the type must be among the
	/// loaded templates.
	/// </summary>
	public CreatureTemplate.CreatureUpgradeCategory GetUpgradeCategory(CreatureTemplate.CreatureType type)
	{
		return this.creatures.Find((CreatureTemplate c) => c.UnitId == type).UpgradeCategory;
	}

	public IEnumerable<CreatureTemplate> GetUnits(Predicate<CreatureTemplate> pred)
	{
		foreach (CreatureTemplate creature in this.creatures)
		{
			if (pred(creature))
			{
				yield return creature;
			}
		}
	}

	/// <summary>
	/// Only human persons and items have unlock records. Any other type throws rather than being
	/// looked up.
	/// </summary>
	public bool IsHumanUnitAvailable(CreatureTemplate creature)
	{
		if (!UnitsManager.IsHumanPersonOrItem(creature.UnitId))
		{
			throw new InvalidOperationException("UnitsManager, unexpected unit: " + creature.UnitId);
		}
		return !this.GetUnitUnlockInfo(creature).IsLocked;
	}

	public void UnlockAllUnits()
	{
		foreach (CreatureTemplate creature in this.HumanUnits)
		{
			this.ClaimUnit(creature.UnitId, true);
		}
	}

	/// <summary>
	/// The UnitClaimed event fires only on the first claim of a unit, and only when raiseEvent is
	/// set. Later calls do nothing.
	/// </summary>
	public void ClaimUnit(CreatureTemplate.CreatureType type, bool raiseEvent = true)
	{
		if (!this.humanUnitsData[type].IsClaimed)
		{
			this.humanUnitsData[type].SetClaimed();
			if (raiseEvent)
			{
				this.UnitClaimed(type);
			}
		}
	}

	public bool IsUnitOwned(CreatureTemplate.CreatureType type)
	{
		return this.humanUnitsData.ContainsKey(type) && this.humanUnitsData[type].IsClaimed;
	}

	/// <summary>
	/// UnitShowedFirstTime is raised at most once per unit, because the shown flag is never
	/// cleared.
	/// </summary>
	public void SetUnitShowed(CreatureTemplate.CreatureType type)
	{
		if (!this.humanUnitsData[type].IsShowed)
		{
			this.humanUnitsData[type].SetShowed();
			this.UnitShowedFirstTime(type);
		}
	}

	public void ClaimAndViewUnitsSelectedForBattle()
	{
		foreach (CreatureTemplate.CreatureType type in this.UnitsSelectedForBattle)
		{
			this.ClaimUnit(type, true);
		}
	}

	private void SortCreatures()
	{
		this.creatures = (from c in this.creatures
		orderby c.PresentationOrderId
		select c).ToList<CreatureTemplate>();
	}

	private bool UnitAbleByRankCheckRewardTaken(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate creature = this.GetCreature(unitType);
		return RankStorage.Instance.IsLevelReachedAndRewardTaken(creature.PlayerRank);
	}

	/// <summary>
	/// Requires a human person whose rank level is reached with its reward taken, and who can be
	/// bought with currency now.
	/// </summary>
	public bool CanBuyHumanPersonRankTaken(CreatureTemplate.CreatureType unitType)
	{
		return UnitsManager.IsHumanPerson(unitType) && this.UnitAbleByRankCheckRewardTaken(unitType) && this.CanBuyUnitForInGameCurrencyNow(unitType);
	}

	public bool CanChangeUnitStats(CreatureTemplate.CreatureType unitType)
	{
		// The player's level must reach the configured reset threshold, and the unit must have
		// been upgraded at least once.
		return UnitsManager.IsHumanPerson(unitType) && RankStorage.Instance.PlayerLevel >= WebConfigParams.Instance.RankToUnlockUnitReset && UnitUpgradeManager.Instance.GetRecord(unitType).CurrentRank > 0;
	}

	public int GetCost(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate creature = this.GetCreature(unitType);
		if (creature.BuyCondition == null)
		{
			throw new Exception("Can't get cost for: " + unitType);
		}
		return creature.BuyCondition.Amount;
	}

	/// <summary>
	/// Short-circuit order matters. GetCost throws when there is no buy condition, but it is only
	/// reached after the currency check passed, and that check needs the NeedSpendInGameCurrency
	/// flag, which implies a buy condition.
	/// </summary>
	public bool CanBuyUnitForInGameCurrencyNow(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate creature = this.GetCreature(unitType);
		return this.CanGetLockedUnitByInGameCurrency(creature) && this.GetCost(unitType) <= MoneyManager.Instance.CurrencyAmount(creature.BuyCondition.Currency);
	}

	public CreatureTemplate.CostInfo GetUnitCost(CreatureTemplate.CreatureType unitId)
	{
		return this.GetCreature(unitId).Cost;
	}

	/// <summary>
	/// Swaps unitToRemove for unitToUse wherever it appears. Because the setter drops duplicates,
	/// replacing with a unit already selected leaves one fewer slot filled.
	/// </summary>
	public void ReplaceUnitSelectedForBattle(CreatureTemplate.CreatureType unitToUse, CreatureTemplate.CreatureType unitToRemove)
	{
		IEnumerable<CreatureTemplate.CreatureType> unitsSelectedForBattle = from u in this.UnitsSelectedForBattle
		select (u != unitToRemove) ? u : unitToUse;
		this.UnitsSelectedForBattle = unitsSelectedForBattle.ToList<CreatureTemplate.CreatureType>();
		Analytics.Instance.LogEventTeamChanged();
	}

	/// <summary>
	/// The checks run before any state changes: the method must not be None, the unit must be known
	/// and not yet bought, and its template must exist. Only then is spendAction run, the purchase
	/// recorded, the unit optionally claimed, analytics logged and UnitLockingChanged raised. False
	/// means nothing was spent or changed.
	/// </summary>
	public bool SetUnitBought(CreatureTemplate.CreatureType unitId, bool claimed, UnitsManager.UnitBuyMethod method, Action spendAction = null, int coinsCost = 0)
	{
		if (method == UnitsManager.UnitBuyMethod.None)
		{
			throw new ArgumentException("method: " + method);
		}
		UnitsManager.CreatureData creatureData;
		if (!this.humanUnitsData.TryGetValue(unitId, out creatureData))
		{
			Debug.LogWarning("SetUnitBought, ignoring unknown unit: " + unitId);
			return false;
		}
		if (creatureData.BuyMethod != UnitsManager.UnitBuyMethod.None)
		{
			Debug.LogWarningFormat("Unit {0} already bought by {1}", new object[]
			{
				unitId,
				creatureData.BuyMethod
			});
			return false;
		}
		CreatureTemplate creature = this.GetCreature(unitId);
		if (creature == null)
		{
			Debug.LogError("Creature not found: " + unitId);
			return false;
		}
		if (method == UnitsManager.UnitBuyMethod.Coins && creature.BuyCondition == null)
		{
			throw new InvalidOperationException(string.Format("Can't buy unit {0}, no cost.", unitId));
		}
		if (spendAction != null)
		{
			spendAction();
		}
		creatureData.SetBought(method);
		if (claimed)
		{
			this.ClaimUnit(unitId, true);
		}
		Analytics.Instance.LogEventUnitPurchased(unitId, false, coinsCost);
		this.UnitLockingChanged();
		return true;
	}

	/// <summary>
	/// Only Coins has a matching buy method. Every other currency maps to None, which SetUnitBought
	/// rejects with ArgumentException.
	/// </summary>
	public UnitsManager.UnitBuyMethod IGCToUBM(InGameCurrencies currency)
	{
		if (currency == InGameCurrencies.Coins)
		{
			return UnitsManager.UnitBuyMethod.Coins;
		}
		return UnitsManager.UnitBuyMethod.None;
	}

	/// <summary>
	/// Any type that is not a human person is sent to the battle item upgrade manager.
	/// </summary>
	public bool CanUpgradeHumanUnit(CreatureTemplate.CreatureType unitId)
	{
		if (UnitsManager.IsHumanPerson(unitId))
		{
			return UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(unitId);
		}
		return BattleItemUpgradeManager.Instance.HasResourcesForBattleItemUpgrade(unitId);
	}

	/// <summary>
	/// The sort key puts PlayerRank first. Rank 3 with order 7 gives 3079, and rank 4 with order 0
	/// gives 4096. Rank stays dominant only while PresentationOrderId is between 0 and 1023.
	/// </summary>
	public IEnumerable<CreatureTemplate> GetUnavailableUnitsLockedByAllFlags(UnitsManager.UnitLockedFlags flags)
	{
		return from c in this.UnavailableUnits
		where this.GetUnitUnlockInfo(c).IsAllCheckingFlagsLocked(flags)
		orderby this.SortByPlayerRankAndPresentationOrderId(c)
		select c;
	}

	/// <summary>
	/// Currency, then bundle, then weekly event candidates are merged without repeats and then
	/// reordered by presentation order. GetCreature must find every id for the sort comparer.
	/// </summary>
	public void GetLockedUnitsAvailableToHire(List<CreatureTemplate.CreatureType> listToFill)
	{
		listToFill.Clear();
		IEnumerable<CreatureTemplate> unitsCanBeBoughtForInGameCurrency = this.UnitsCanBeBoughtForInGameCurrency;
		IEnumerable<CreatureTemplate> unitsCanBeBoughtForBundle = this.UnitsCanBeBoughtForBundle;
		IEnumerable<CreatureTemplate> unitsCanBeUnlockedByWeeklyEvent = this.UnitsCanBeUnlockedByWeeklyEvent;
		listToFill.AddRange(from t in unitsCanBeBoughtForInGameCurrency
		select t.UnitId);
		// ToList is needed because Except reads listToFill lazily. Adding to the list while that
		// read is still in progress would throw.
		listToFill.AddRange((from t in unitsCanBeBoughtForBundle
		select t.UnitId).Except(listToFill).ToList<CreatureTemplate.CreatureType>());
		listToFill.AddRange((from t in unitsCanBeUnlockedByWeeklyEvent
		select t.UnitId).Except(listToFill).ToList<CreatureTemplate.CreatureType>());
		listToFill.Sort((CreatureTemplate.CreatureType x, CreatureTemplate.CreatureType y) => this.GetCreature(x).PresentationOrderId.CompareTo(this.GetCreature(y).PresentationOrderId));
	}

	/// <summary>
	/// Groups units that are blocked by rank and cannot be obtained any other way, keyed by the
	/// rank they need. Given ranks 3, 3, 5 the result is {3: [a, b], 5: [c]}. The grouping relies
	/// on the rank-first ordering from GetUnavailableUnitsLockedByAllFlags. A rank lower than the
	/// previous one throws, and so would a repeated key passed to listToFill.Add.
	/// </summary>
	public void GetUnavailableUnits_NeedPlayerRank(SortedList<int, List<CreatureTemplate.CreatureType>> listToFill)
	{
		listToFill.Clear();
		int playerLevel = RankStorage.Instance.PlayerLevel;
		int num = -1;
		List<CreatureTemplate.CreatureType> list = null;
		IEnumerable<CreatureTemplate> enumerable = from c in this.GetUnavailableUnitsLockedByAllFlags(UnitsManager.UnitLockedFlags.NeedPlayerRank)
		where !this.CanGetLockedUnit(c)
		select c;
		using (IEnumerator<CreatureTemplate> enumerator = enumerable.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				CreatureTemplate unit = enumerator.Current;
				if (num != unit.PlayerRank)
				{
					if (unit.PlayerRank < num)
					{
						throw new Exception(string.Format("unit.PlayerRank ({0}) < curRank ({1})", unit.PlayerRank, num));
					}
					num = unit.PlayerRank;
					list = new List<CreatureTemplate.CreatureType>();
					listToFill.Add(num, list);
				}
				list.Add(unit.UnitId);
			}
		}
	}

	public IEnumerable<CreatureTemplate.CreatureType> GetUnitsUnlockedAtPlayerRank(int playerRank)
	{
		return from t in (from t in this.UnavailableUnits
		where t.PlayerRank == playerRank
		select t).OrderBy((CreatureTemplate t) => t.PresentationOrderId)
		select t.UnitId;
	}

	/// <summary>
	/// Except compares template instances. This works because GetCreature returns the same objects
	/// that make up AvailableUnits.
	/// </summary>
	public IEnumerable<CreatureTemplate.CreatureType> GetAvailableUnselectedUnits()
	{
		IEnumerable<CreatureTemplate> source = this.AvailableUnits.Except(from t in this.UnitsSelectedForBattle
		select this.GetCreature(t));
		return from t in source.OrderBy(new Func<CreatureTemplate, int>(this.SortByPresentationOrderId))
		select t.UnitId;
	}

	private int SortByPlayerRankAndPresentationOrderId(CreatureTemplate unit)
	{
		return unit.PlayerRank * 1024 + unit.PresentationOrderId;
	}

	private int SortByPresentationOrderId(CreatureTemplate unit)
	{
		return unit.PresentationOrderId;
	}

	public bool CanGetLockedUnit(CreatureTemplate.CreatureType unitId)
	{
		return this.CanGetLockedUnit(this.GetCreature(unitId));
	}

	/// <summary>
	/// Only a locked unit whose rank requirement is already met and which needs currency qualifies.
	/// Flags 1 give true, and flags 3 give false.
	/// </summary>
	public bool CanGetLockedUnitByInGameCurrency(CreatureTemplate creature)
	{
		CreatureTemplate.CreatureType unitId = creature.UnitId;
		UnitsManager.UnlockInfo unitUnlockInfo = this.GetUnitUnlockInfo(creature);
		if (!unitUnlockInfo.IsLocked)
		{
			return false;
		}
		if (unitUnlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedPlayerRank))
		{
			return false;
		}
		return unitUnlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedSpendInGameCurrency);
	}

	/// <summary>
	/// The unit must need a bundle, and the currently active bundle must be one that unlocks it.
	/// With no active bundle the answer is false.
	/// </summary>
	public bool CanGetLockedUnitByBundle(CreatureTemplate creature)
	{
		CreatureTemplate.CreatureType unitId = creature.UnitId;
		UnitsManager.UnlockInfo unitUnlockInfo = this.GetUnitUnlockInfo(creature);
		if (!unitUnlockInfo.IsLocked)
		{
			return false;
		}
		bool flag = false;
		if (unitUnlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedShopBundle) && Shop.Instance.ActiveShopBundle != Shop.ShopBundleType.None)
		{
			CreatureTemplate.CreatureType[] unitsUnlockingByShopBundle = Shop.Instance.GetUnitsUnlockingByShopBundle(Shop.Instance.ActiveShopBundle);
			flag = unitsUnlockingByShopBundle.Contains(unitId);
		}
		return flag;
	}

	public bool CanGetLockedUnitByWeeklyEvent(CreatureTemplate creature)
	{
		CreatureTemplate.CreatureType unitId = creature.UnitId;
		UnitsManager.UnlockInfo unitUnlockInfo = this.GetUnitUnlockInfo(creature);
		return unitUnlockInfo.IsLocked && (WeeklyEventManager.Instance.GetIsUnitLocked(unitId) && WeeklyEventManager.Instance.IsUnitAvailableForUnlocking(unitId));
	}

	public bool CanGetLockedUnit(CreatureTemplate creature)
	{
		return this.CanGetLockedUnitByInGameCurrency(creature) || this.CanGetLockedUnitByBundle(creature) || this.CanGetLockedUnitByWeeklyEvent(creature);
	}

	private void OnMissionAttemptAdded(int missionId)
	{
		this.CheckUnlockingByMissionAttemptsUnits(true);
	}

	private void OnSaveLoaded()
	{
		this.CheckUnlockingByMissionAttemptsUnits(false);
		this.CheckMarkUnitsAsVisitedByOldSave();
	}

	/// <summary>
	/// The barrel item is claimed once the first mission has any attempt. During a save load it is
	/// claimed quietly, without raising UnitClaimed.
	/// </summary>
	private void CheckUnlockingByMissionAttemptsUnits(bool raiseEvent)
	{
		MissionsStorage.MissionData missionData = MissionsStorage.Instance.GetMissionData(MissionsStorage.Instance.FirstMission.Id, true);
		if (missionData.Attempts > 0)
		{
			this.ClaimUnit(CreatureTemplate.CreatureType.item_barrel, raiseEvent);
		}
	}

	/// <summary>
	/// Runs only for older saves that have no shown-units record, and not at player level 1. Each
	/// unit that can be obtained now is marked as shown, so such saves do not show every obtainable
	/// unit as new.
	/// </summary>
	private void CheckMarkUnitsAsVisitedByOldSave()
	{
		if (!this.markUnitsAsVisitedByOldSave)
		{
			return;
		}
		if (RankStorage.Instance.PlayerLevel == 1)
		{
			return;
		}
		foreach (CreatureTemplate creature in this.UnavailableUnits)
		{
			if (this.CanGetLockedUnit(creature))
			{
				this.SetUnitShowed(creature.UnitId);
			}
		}
	}

	/// <summary>
	/// A unit counts as new when it can be obtained now and its card has not been shown. h_naked
	/// and the barrel are never new. Types that are not human persons or items throw.
	/// </summary>
	public bool IsNewHumanUnit(CreatureTemplate.CreatureType unitID)
	{
		if (!UnitsManager.IsHumanPersonOrItem(unitID))
		{
			throw new Exception("IsNewHumanUnit: unit is NOT HumanPersonOrItem: " + unitID);
		}
		if (unitID == CreatureTemplate.CreatureType.h_naked || unitID == CreatureTemplate.CreatureType.item_barrel)
		{
			return false;
		}
		CreatureTemplate creature = this.GetCreature(unitID);
		if (!this.CanGetLockedUnit(creature))
		{
			return false;
		}
		UnitsManager.CreatureData creatureData = this.humanUnitsData[unitID];
		return !creatureData.IsShowed;
	}

	/// <summary>
	/// GetGender checks membership in this list. It only consults the list for human persons and
	/// uncollectible humans.
	/// </summary>
	private static readonly CreatureTemplate.CreatureType[] Women = new CreatureTemplate.CreatureType[]
	{
		CreatureTemplate.CreatureType.h_charlotte,
		CreatureTemplate.CreatureType.h_judi,
		CreatureTemplate.CreatureType.h_medic,
		CreatureTemplate.CreatureType.h_sonya,
		CreatureTemplate.CreatureType.h_sniper,
		CreatureTemplate.CreatureType.h_carol,
		CreatureTemplate.CreatureType.h_toadstool,
		CreatureTemplate.CreatureType.h_queen
	};

	public static readonly CreatureTemplate.CreatureType[] SpawnByDropAreaUnits = new CreatureTemplate.CreatureType[]
	{
		CreatureTemplate.CreatureType.h_specops
	};

	/// <summary>
	/// Created eagerly when the type initializes, but Init and loading still have to be called
	/// before the instance can be used.
	/// </summary>
	private static UnitsManager instance = new UnitsManager();

	/// <summary>
	/// Keyed by currency and filled by Init. Entries are invoked by OnLevelGained.
	/// </summary>
	private SortedList<InGameCurrencies, Action> newUnitCanBeBoughtForCurrencyEvents = new SortedList<InGameCurrencies, Action>();

	/// <summary>
	/// Persisted through saves and only ever set to true, by the WasAnyBattleUnitRageable getter or
	/// by OnLoad.
	/// </summary>
	private bool wasAnyBattleUnitRageable;

	/// <summary>
	/// Set by OnLoad when the save has no shown-units key. Read once after loading by
	/// CheckMarkUnitsAsVisitedByOldSave.
	/// </summary>
	private bool markUnitsAsVisitedByOldSave;

	/// <summary>
	/// Created by ClearLoadedItems, filled in presentation order by LoadItems, and narrowed by
	/// PostLoadItems.
	/// </summary>
	private List<CreatureTemplate> creatures;

	/// <summary>
	/// Created by CleanupBeforeOnLoad. It is also rewritten by the UnitsSelectedForBattle getter,
	/// not only by its setter.
	/// </summary>
	private List<CreatureTemplate.CreatureType> unitsSelectedForBattle;

	/// <summary>
	/// Has one entry per loaded human person or item. Types without an entry throw when indexed by
	/// the unlock and claim methods.
	/// </summary>
	private SortedList<CreatureTemplate.CreatureType, UnitsManager.CreatureData> humanUnitsData;

	/// <summary>
	/// Matches the literal limit of six used by the battle selection getter, its setter, OnLoad and
	/// CanUnitReplaceSomeone.
	/// </summary>
	public const int MaxUnitsForBattle = 6;

	/// <summary>
	/// Events start with a no-op handler so they can be raised without a null check.
	/// </summary>
	public event Action UnitLockingChanged = delegate()
	{
	};

	public event Action<CreatureTemplate.CreatureType> UnitClaimed = delegate(CreatureTemplate.CreatureType unit)
	{
	};

	public event Action<CreatureTemplate.CreatureType> UnitShowedFirstTime = delegate(CreatureTemplate.CreatureType unit)
	{
	};

	public event Action NeedCheckUnitsCost = delegate()
	{
	};

	/// <summary>
	/// Pairs an unlock state with lock flags. The two constructors enforce that Locked always comes
	/// with non-zero flags and that the other states always have Zero.
	/// </summary>
	public class UnlockInfo
	{
		public UnlockInfo(UnitsManager.UnitUnlockState state)
		{
			if (state == UnitsManager.UnitUnlockState.Locked)
			{
				throw new Exception("Unlock info constructor with UnitUnlockState argument do not expect locked state. Use UnitLockedFlags constructor.");
			}
			this.State = state;
			this.LockedFlags = UnitsManager.UnitLockedFlags.Zero;
		}

		public UnlockInfo(UnitsManager.UnitLockedFlags flags)
		{
			if (flags == UnitsManager.UnitLockedFlags.Zero)
			{
				throw new Exception("Haven't lock flags, so why UnlockInfo marked as locked?");
			}
			this.State = UnitsManager.UnitUnlockState.Locked;
			this.LockedFlags = flags;
		}

		public UnitsManager.UnitUnlockState State { get; private set; }

		public UnitsManager.UnitLockedFlags LockedFlags { get; private set; }

		public bool IsLocked
		{
			get
			{
				return this.State == UnitsManager.UnitUnlockState.Locked;
			}
		}

		/// <summary>
		/// Every requested bit must be set. With LockedFlags 3, checking 1 gives true, and checking
		/// 5 gives false because bit 4 is missing. Checking Zero is always true.
		/// </summary>
		public bool IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags flags)
		{
			return (this.LockedFlags & flags) == flags;
		}

		/// <summary>
		/// At least one requested bit must be set. Checking Zero is always false.
		/// </summary>
		public bool IsAnyCheckingFlagsLocked(UnitsManager.UnitLockedFlags flags)
		{
			return (this.LockedFlags & flags) != UnitsManager.UnitLockedFlags.Zero;
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"UnitsManager.UnlockInfo; State: ",
				this.State,
				"; Flags: ",
				this.LockedFlags
			});
		}
	}

	/// <summary>
	/// Holds the mutable save state for one human unit. Claimed, bought and shown can only move
	/// from unset to set here.
	/// </summary>
	private class CreatureData
	{
		public CreatureData(CreatureTemplate.CreatureType type, bool isClaimed, UnitsManager.UnitBuyMethod buyMethod, bool cardShowed)
		{
			this.Type = type;
			this.IsClaimed = isClaimed;
			this.BuyMethod = buyMethod;
			this.IsShowed = cardShowed;
		}

		public CreatureTemplate.CreatureType Type { get; private set; }

		public bool IsClaimed { get; private set; }

		public UnitsManager.UnitBuyMethod BuyMethod { get; private set; }

		public bool IsBought
		{
			get
			{
				return this.BuyMethod != UnitsManager.UnitBuyMethod.None;
			}
		}

		public bool IsShowed { get; private set; }

		public void SetClaimed()
		{
			this.IsClaimed = true;
		}

		/// <summary>
		/// Overwrites any earlier method. SetUnitBought refuses a second purchase before it gets
		/// this far.
		/// </summary>
		public void SetBought(UnitsManager.UnitBuyMethod buyMethod)
		{
			if (buyMethod == UnitsManager.UnitBuyMethod.None)
			{
				throw new InvalidOperationException("buyMethod is None");
			}
			this.BuyMethod = buyMethod;
		}

		public void SetShowed()
		{
			this.IsShowed = true;
		}
	}

	public enum UnitUnlockState
	{
		Locked,
		NeedClaim,
		Unlocked
	}

	/// <summary>
	/// The values are distinct powers of two, so GetUnitLockedFlags can combine several unmet
	/// conditions in one value.
	/// </summary>
	[Flags]
	public enum UnitLockedFlags
	{
		Zero = 0,
		NeedSpendInGameCurrency = 1,
		NeedPlayerRank = 2,
		NeedShopBundle = 4,
		NeedWinEvent = 8
	}

	/// <summary>
	/// None means not bought, and IsBought depends on that.
	/// </summary>
	public enum UnitBuyMethod
	{
		None,
		Coins,
		Heads,
		WeeklyEvent
	}
}
