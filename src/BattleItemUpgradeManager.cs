/*
 * Tracks an upgrade level for each human battle item and turns it into upgrade costs and per-level
 * parameter values read from web config. The config path is ClearLoadedItems, then LoadItems, then
 * PostLoadItems. ClearLoadedItems must come first because LoadItems adds to a dictionary that is
 * null until then. PostLoadItems checks list lengths against the bus max level. Levels are stored
 * through ISaveable under a single server key, and OnLoad adds level 0 for any human item missing
 * from the save. Upgrade charges coins, bumps the level, raises BattleItemUpgraded and logs
 * analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using Object = System.Object;

public class BattleItemUpgradeManager: CommonReader, ISaveable
{
	#region Static members
	
	/// <summary>
	/// Created eagerly when the type initializes; the private constructor leaves Instance as the
	/// only object.
	/// </summary>
	private static BattleItemUpgradeManager instance = new BattleItemUpgradeManager();
	
	#endregion
	
	#region Events

	/// <summary>
	/// Starts with an empty handler so raising the event never needs a null check, even with no
	/// subscribers.
	/// </summary>
	public event UnitUpgradeManager.UnitUpgradedEventHandler BattleItemUpgraded = (a, b) => {};
	
	#endregion

	#region Fields
	
	/// <summary>
	/// Per-item costs and parameter lists; null until ClearLoadedItems runs.
	/// </summary>
	private Dictionary <CreatureTemplate.CreatureType, WebConfigEntry> webconfig;
	/// <summary>
	/// Current level per item; null until CleanupBeforeOnLoad or OnLoad runs.
	/// </summary>
	private Dictionary <CreatureTemplate.CreatureType, int> levels;
	
	#endregion
	
	#region Types

	/// <summary>
	/// Members are matched by name against the keys of each "itemUpg_" config map, so renaming one
	/// changes which config entry it reads.
	/// </summary>
	public enum UpgradeType: byte
	{
		HitPoints,
		Healing,
		SpawnSpeed,
		Damage,
		Explosive,
		FireDamage,
		Duration,
		LifeTime,
		FireDuration,
		CreateInterval,
		HealthPoints,
		ReloadTime,
		Density,
		MedkitRadius,
		DensityAndHp,
	}
	
	/// <summary>
	/// Costs[level] is the price to leave that level, so it holds MaxLevel entries.
	/// Parameters[type][level] covers levels 0..MaxLevel, so each list holds MaxLevel+1 entries.
	/// With MaxLevel 3 that is 3 costs and 4 values.
	/// </summary>
	private class WebConfigEntry
	{
		public WebConfigEntry(List <int> costs, Dictionary <UpgradeType, List <float>> parameters)
		{
			this.Costs = costs;
			this.Parameters = parameters;
		}

		public List <int> Costs { get; private set; }
		public Dictionary <UpgradeType, List <float>> Parameters { get; private set; }
	}
	
	#endregion

	#region Constructor
	
	private BattleItemUpgradeManager(): base(String.Empty)
	{
	}
	
	#endregion

	#region Properties
	public static BattleItemUpgradeManager Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// For SpawnSpeed and ReloadTime a lower value is the improvement; for every other type a
	/// higher value is.
	/// </summary>
	public static bool UpgradeTypeBiggerIsBetter(UpgradeType upgradeType)
	{
		return upgradeType != UpgradeType.SpawnSpeed && upgradeType != UpgradeType.ReloadTime;
	}

	#endregion
	
	#region Methods - Web config

	public override void ClearLoadedItems()
	{
		this.webconfig = new Dictionary <CreatureTemplate.CreatureType, WebConfigEntry>();
	}

	public override bool LoadItems(Dictionary <String, Object> dict)
	{
		foreach (CreatureTemplate.CreatureType itemId in UnitsManager.Instance.HumanItems.Select(t => t.UnitId))
		{
			var upgradeCostKey = "upgCost_" + itemId;
			String upgradeCostString = (String) GetValue(dict, upgradeCostKey, null, true);
			if (upgradeCostString == null)
			{
				throw new InvalidOperationException("Missing webconfig key " + upgradeCostKey);
			}

			// A cost string such as "100,250,600" becomes [100, 250, 600].
			List <int> upgradeCost = upgradeCostString.Split(',').Select(int.Parse).ToList();
			Dictionary <UpgradeType, List <float>> parameters = new Dictionary <UpgradeType, List <float>>();

			var upgradeMultipliersKey = "itemUpg_" + itemId;
			Dictionary <String, Object> upgradeMultipliers = GetValues(dict, upgradeMultipliersKey, true);
			if (upgradeMultipliers == null)
			{
				throw new InvalidOperationException("Missing webconfig key " + upgradeMultipliersKey);
			}
			
			// Names that are not UpgradeType members are logged and skipped. Values are parsed
			// with the invariant culture, so "1.5" reads the same on any device locale.
			foreach (var entry in upgradeMultipliers)
			{
				UpgradeType upgradeMultiplierKey;
				try
				{
					upgradeMultiplierKey = (UpgradeType) Enum.Parse(typeof (UpgradeType), entry.Key);
				}
				catch (Exception)
				{
					Debug.LogWarning("Failed to parse BattleItemUpgradeManager.UpgradeType: " + entry.Key);
					continue;
				}
				parameters.Add(upgradeMultiplierKey, ((String) entry.Value).Split(',').Select(
						s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToList());
			}

			// Throws when the map was empty or none of its keys parsed.
			if (parameters.Count == 0)
			{
				throw new InvalidOperationException("parameters.Count == 0");
			}
			this.webconfig.Add(itemId, new WebConfigEntry(upgradeCost, parameters));
		}

		return true;
	}

	public override void PostLoadItems()
	{
		int maxLevel = BusManager.Instance.MaxLevel;

		// Throws on the first item whose lists do not fit the bus max level, so later lookups by
		// level stay in range.
		foreach (KeyValuePair <CreatureTemplate.CreatureType, WebConfigEntry> entry in this.webconfig)
		{
			WebConfigEntry webConfigEntry = entry.Value;

			if (webConfigEntry.Costs.Count != maxLevel)
			{
				throw new InvalidOperationException(
						String.Format("item upgrade costs length must be equal to {0}, unit {1}",
								maxLevel, entry.Key));
			}

			foreach (List <float> upgradeMultipliers in webConfigEntry.Parameters.Values)
			{
				if (upgradeMultipliers.Count != maxLevel + 1)
				{
					throw new InvalidOperationException(
							String.Format("item upgrade parameters length must be equal {0}, unit {1}",
									maxLevel + 1, entry.Key));
				}
			}
		}
	}

	#endregion
	
	#region Methods - ISaveable

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// Only the server saver is written; the local one is unused here.
		saverServer.SaveItem("BattleItemUpgradeManager.levels", JObject.FromObject(this.levels));
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		this.levels = new Dictionary <CreatureTemplate.CreatureType, int>();
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// A missing key yields an empty object, so a fresh save ends up with every human item at
		// level 0.
		JObject json = loaderServer.LoadItem("BattleItemUpgradeManager.levels", new JObject());
		this.levels = json.ToObject <Dictionary <CreatureTemplate.CreatureType, int>>();

		// Levels for items no longer in HumanItems are kept; only missing ones are added.
		foreach (CreatureTemplate.CreatureType itemId in UnitsManager.Instance.HumanItems.Select(t => t.UnitId))
		{
			if (!this.levels.ContainsKey(itemId))
			{
				this.levels.Add(itemId, 0);
			}
		}
	}
	
	#endregion
	
	#region Methods - My
	
	public int GetCurrentLevel(CreatureTemplate.CreatureType itemId)
	{
		// The dictionary indexer throws KeyNotFoundException for an item with no stored level.
		return this.levels[itemId];
	}

	public bool HasResourcesForBattleItemUpgrade(CreatureTemplate.CreatureType itemId)
	{
		// The max-level check comes first because GetUpgradeCost throws at max level.
		bool isMaxLevelReached = IsMaxLevelReached(itemId);
		if (isMaxLevelReached)
		{
			return false;
		}

		bool needNewBusLevel = NeedNewBusLevelToUpgrade(itemId);
		if (needNewBusLevel)
		{
			return false;
		}

		bool hasResourcesForUpgrade  = MoneyManager.Instance.Coins >= GetUpgradeCost(itemId);
		if (!hasResourcesForUpgrade)
		{
			return false;
		}

		return true;
	}

	public bool IsMaxLevelReached(CreatureTemplate.CreatureType itemId)
	{
		return GetCurrentLevel(itemId) >= BusManager.Instance.MaxLevel;
	}

	public int GetUpgradeCost(CreatureTemplate.CreatureType itemId)
	{
		if (IsMaxLevelReached(itemId))
		{
			throw new InvalidOperationException("max level reached");
		}

		int currentLevel = GetCurrentLevel(itemId);
		int cost = this.webconfig[itemId].Costs[currentLevel];
		return cost;
	}

	/// <summary>
	/// An item level may not pass the bus level. With bus level 2 and item level 2 this returns
	/// true until the bus is upgraded.
	/// </summary>
	public bool NeedNewBusLevelToUpgrade(CreatureTemplate.CreatureType itemId)
	{
		int currentLevel = GetCurrentLevel(itemId);
		return currentLevel < BusManager.Instance.MaxLevel && currentLevel >= BusManager.Instance.Level;
	}

	/// <summary>
	/// Makes no coin or bus-level check of its own. The cost is read before the increment, so the
	/// price charged is for the level being left, and analytics receives the new level.
	/// </summary>
	public void Upgrade(CreatureTemplate.CreatureType itemId)
	{
		int cost = GetUpgradeCost(itemId);
		MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, cost);
		this.IncrementLvl(itemId);
		Analytics.Instance.LogEventUnitUpgraded(itemId, GetCurrentLevel(itemId), cost);
	}

	/// <summary>
	/// Has no upper bound check; subscribers receive the new level.
	/// </summary>
	public void IncrementLvl(CreatureTemplate.CreatureType itemId)
	{
		this.levels[itemId]++;
		var eventArgs = new UnitUpgradeManager.UnitUpgradedEventArgs(itemId, this.levels[itemId]);
		this.BattleItemUpgraded(this, eventArgs);
	}

	/// <summary>
	/// Subscribers are notified with level 0.
	/// </summary>
	public void ResetStats(CreatureTemplate.CreatureType itemId)
	{
		this.levels[itemId] = 0;
		var eventArgs = new UnitUpgradeManager.UnitUpgradedEventArgs(itemId, this.levels[itemId]);
		this.BattleItemUpgraded(this, eventArgs);
	}

	public float GetParameterValue(CreatureTemplate.CreatureType itemId, UpgradeType type)
	{
		int currentLevel = GetCurrentLevel(itemId);
		return GetParameterValue(itemId, type, currentLevel);
	}

	public float GetNextParameterValue(CreatureTemplate.CreatureType itemId, UpgradeType type)
	{
		// At max level there is no next entry, so the current value is returned instead of
		// indexing past the list.
		if (IsMaxLevelReached(itemId))
		{
			return GetParameterValue(itemId, type);
		}

		return GetParameterValue(itemId, type, GetCurrentLevel(itemId) + 1);
	}

	/// <summary>
	/// itemLevel must lie in 0..MaxLevel. When the type is missing for this item, the item and type
	/// are logged and the dictionary lookup then throws.
	/// </summary>
	public float GetParameterValue(CreatureTemplate.CreatureType itemId, UpgradeType type, int itemLevel)
	{
		WebConfigEntry entry = this.webconfig[itemId];
		if (!entry.Parameters.ContainsKey(type))
		{
			Debug.LogWarning(itemId + " " + type);
		}
		return entry.Parameters[type][itemLevel];
	}
	
	#endregion
}
