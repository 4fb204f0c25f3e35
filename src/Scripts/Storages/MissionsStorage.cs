/*
 * A singleton holding two keyed collections. Missions are the config definitions, rebuilt by
 * ClearLoadedItems and LoadItems; missionsData holds the player's per-mission results, created on
 * first access and saved. The Add methods update a mission's data and the "last" mission ids, then
 * raise the matching events. Star totals count only data whose id is still a configured mission,
 * and all save data goes to the server saver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using SaveGame;

// The missions from the config ("mission_<id>") and the player's results in them: stars, wins, losses, attempts.
public class MissionsStorage : CommonReader, ISaveable
{
	public const int MaxStarsPerMission = 3;

	static MissionsStorage instance = new MissionsStorage();

	SortedList<int, MissionInfo> missions;

	SortedList<int, MissionData> missionsData = new SortedList<int, MissionData>();

	MissionsStorage() : base("mission_")
	{
	}

	public enum ParallaxLayer
	{
		Sky,
		FarForest,
		Forest,
		Road
	}

	public class MissionData
	{
		public MissionData(int id)
		{
			Id = id;
			OpenedCars = new List<string>();
		}

		public int Id { get; private set; }
		public int Stars { get; set; }
		public int Wins { get; set; }
		public int Losses { get; set; }
		public int Attempts { get; set; }
		public List<string> OpenedCars { get; private set; }
	}

	public class PossibleItem
	{
		public CollectableItem Item { get; set; }
		public int ConfigChance { get; set; }
	}

	public class PossibleCurrency
	{
		public InGameCurrencies Currency { get; set; }
		public int Amount { get; set; }
	}

	public class PossibleMissionReward
	{
		public List<PossibleItem> Items { get; set; }
		public List<PossibleCurrency> Currencies { get; set; }
	}

	public static MissionsStorage Instance { get { return instance; } }

	// (missionId, stars, oldStarsRecord, newStarsRecord)
	public event Action<int, int, int, int> MissionWon = (id, stars, oldRecord, newRecord) => { };

	public event Action<int> MissionAttemptAdded = id => { };

	// (oldTotalStars, newTotalStars)
	public event Action<int, int> TotalEarnedStarsChanged = (oldStars, newStars) => { };

	public SortedList<int, MissionInfo> Missions { get { return missions; } }

	/// <summary>
	/// The lowest id, since the list is sorted by key; this throws when no missions are loaded.
	/// </summary>
	public MissionInfo FirstMission { get { return missions.Values[0]; } }

	public IEnumerable<MissionData> AllMissionsData { get { return missionsData.Values; } }

	public int LastPlayedMissionId { get; private set; }

	public int LastWonMissionId { get; private set; }

	public int LastFirstWonMissionId { get; private set; }

	public int LastMaxStarsMissionId { get; private set; }

	public int MissionIdToGiveReward { get; private set; }

	public override void ClearLoadedItems()
	{
		missions = new SortedList<int, MissionInfo>();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		foreach (var key in dict.Keys)
		{
			int id;
			// Only the prefix followed by an integer counts as a mission: "mission_12" gives 12,
			// while a key such as "mission_12@x" is skipped.
			if (!key.StartsWith(ItemPrefix, StringComparison.Ordinal) || !int.TryParse(key.Substring(ItemPrefix.Length), out id))
				continue;

			missions.Add(id, MissionInfo.Parse(id, GetValues(dict, key)));
		}
		return missions.Count > 0;
	}

	public MissionInfo GetMission(int id)
	{
		MissionInfo mission;
		if (!missions.TryGetValue(id, out mission))
			throw new ArgumentException("Unknown mission " + id);
		return mission;
	}

	public MissionData GetMissionData(int id, bool create = true)
	{
		MissionData data;
		// With create false, an unknown id returns null instead of adding an entry.
		if (!missionsData.TryGetValue(id, out data) && create)
		{
			data = new MissionData(id);
			missionsData.Add(id, data);
		}
		return data;
	}

	public bool IsBossMission(MissionInfo mission)
	{
		return mission.IsBoss;
	}

	public string GetMissionParallax(int missionId, ParallaxLayer layer)
	{
		// The layer's enum value indexes the parsed parallax tokens, so the config needs at least
		// as many names as the layer's index plus one.
		return GetMission(missionId).Parallax[(int)layer];
	}

	public int GetTotalEarnedStars()
	{
		// Data for ids missing from the current config are ignored, so removed missions drop out
		// of the totals.
		return missionsData.Values.Where(d => missions.ContainsKey(d.Id)).Sum(d => d.Stars);
	}

	public int GetEarnedStars(int setId)
	{
		return missionsData.Values.Where(d => missions.ContainsKey(d.Id) && missions[d.Id].SetId == setId).Sum(d => d.Stars);
	}

	public int GetMaxStars(int setId)
	{
		// Three stars per mission in the set; for example, a set of 8 missions allows 24.
		return missions.Values.Count(m => m.SetId == setId) * MaxStarsPerMission;
	}

	public PossibleMissionReward CalcPossibleMissionReward(MissionInfo mission)
	{
		return new PossibleMissionReward
		{
			Items = mission.PossibleItems.Select(p => new PossibleItem { Item = ItemStorage.Instance.GetAbstractItem(p.Key), ConfigChance = p.Value }).ToList(),
			Currencies = mission.Reward.Currencies.Where(c => c.Value != 0).Select(c => new PossibleCurrency { Currency = c.Key, Amount = c.Value }).ToList()
		};
	}

	public MissionInfo FindMissionForItemSearch(Predicate<CollectableItem> isItemNeeded)
	{
		int totalStars = GetTotalEarnedStars();
		// Among missions unlocked by the current stars and in an available set, picks the one
		// whose best chance for a needed item is highest. Missions with no needed item get chance
		// 0 and are dropped, and null comes back if none remain. Ties keep id order, since
		// OrderByDescending is stable.
		return missions.Values
			.Where(m => m.UnlockStars <= totalStars && SetManager.Instance.AvailableSets.Contains(m.SetId))
			.Select(m => new { Mission = m, Chance = m.PossibleItems.Where(p => isItemNeeded(ItemStorage.Instance.GetAbstractItem(p.Key))).Select(p => p.Value).DefaultIfEmpty(0).Max() })
			.Where(m => m.Chance > 0)
			.OrderByDescending(m => m.Chance)
			.Select(m => m.Mission)
			.FirstOrDefault();
	}

	public void AddMissionAttempt(int missionId)
	{
		GetMissionData(missionId).Attempts++;
		LastPlayedMissionId = missionId;
		// Starting a mission clears any pending reward mission.
		MissionIdToGiveReward = 0;
		MissionAttemptAdded(missionId);
	}

	public void AddMissionWin(int missionId, int stars)
	{
		var data = GetMissionData(missionId);
		// The old record and old total are taken before anything changes, so the events can report
		// them.
		int oldRecord = data.Stars;
		int oldTotalStars = GetTotalEarnedStars();

		data.Wins++;
		// The record only rises. For example, a record of 2 and a 1-star win keeps 2, while
		// MissionWon still gets 1 as this win's stars.
		data.Stars = Mathf.Max(oldRecord, stars);
		LastWonMissionId = missionId;
		MissionIdToGiveReward = missionId;
		if (data.Wins == 1)
			LastFirstWonMissionId = missionId;
		// Set only on the win that first reaches three stars.
		if (data.Stars == MaxStarsPerMission && oldRecord < MaxStarsPerMission)
			LastMaxStarsMissionId = missionId;

		MissionWon(missionId, stars, oldRecord, data.Stars);
		// The total-stars event fires only when this win raised the record.
		if (data.Stars != oldRecord)
			TotalEarnedStarsChanged(oldTotalStars, GetTotalEarnedStars());
	}

	// The map has opened the won mission's cell and shown its stars: a later start doesn't do it again.
	public void MissionRewardGiven()
	{
		MissionIdToGiveReward = 0;
	}

	public void AddMissionLoss(int missionId, int barricadeHealthPercent = 0)
	{
		GetMissionData(missionId).Losses++;
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// Stores an object keyed by id string, with each data's properties as fields; OnLoad reads
		// them back by name.
		saverServer.SaveItem("MissionsStorage.JMissions", JObject.FromObject(missionsData.Values.ToDictionary(d => d.Id.ToString(), d => d)));
		saverServer.SaveItem("MissionsStorage.LastPlayedMissionId", LastPlayedMissionId);
		saverServer.SaveItem("MissionsStorage.LastWonMissionId", LastWonMissionId);
		saverServer.SaveItem("MissionsStorage.LastFirstWonMissionId", LastFirstWonMissionId);
		saverServer.SaveItem("MissionsStorage.LastMaxStarsMissionId", LastMaxStarsMissionId);
		saverServer.SaveItem("MissionsStorage.MissionIdToGiveReward", MissionIdToGiveReward);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		missionsData.Clear();
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		var json = loaderServer.LoadItem("MissionsStorage.JMissions", new JObject());
		foreach (var pair in json)
		{
			// Unlike items, saved data for an id missing from the config is kept; GetMissionData
			// creates the entry. Loaded car ids are appended to the new entry's empty list.
			var data = GetMissionData(int.Parse(pair.Key));
			data.Stars = (int)pair.Value["Stars"];
			data.Wins = (int)pair.Value["Wins"];
			data.Losses = (int)pair.Value["Losses"];
			data.Attempts = (int)pair.Value["Attempts"];
			data.OpenedCars.AddRange(pair.Value["OpenedCars"].Select(c => (string)c));
		}
		// Each id defaults to 0 when it is absent from the save.
		LastPlayedMissionId = loaderServer.LoadItem("MissionsStorage.LastPlayedMissionId", 0);
		LastWonMissionId = loaderServer.LoadItem("MissionsStorage.LastWonMissionId", 0);
		LastFirstWonMissionId = loaderServer.LoadItem("MissionsStorage.LastFirstWonMissionId", 0);
		LastMaxStarsMissionId = loaderServer.LoadItem("MissionsStorage.LastMaxStarsMissionId", 0);
		MissionIdToGiveReward = loaderServer.LoadItem("MissionsStorage.MissionIdToGiveReward", 0);
	}
}
