/*
 * Parse builds a MissionInfo, read-only from outside, from one config entry's value map. The keys
 * "set", "hp", "mainWave", "background", "foreground" and "parallax" are read directly, so a
 * missing one throws; the rest go through Get with a default. Several values are space-separated
 * strings, split with empty parts removed; floats inside them are parsed with the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

// A mission as the config describes it ("mission_<id>"): its set, waves, barricade, weather, scenery and rewards.
public class MissionInfo
{
	public enum WeatherTypes
	{
		None,
		Rain,
		Sandstorm
	}

	public class ExtraCar
	{
		public string Name { get; set; }
		public Vector3 Position { get; set; }
	}

	public class MissionObject
	{
		public string Name { get; set; }
		public int X { get; set; }
		public int Z { get; set; }
	}

	public MissionInfo(int id)
	{
		this.Id = id;
	}

	public int Id { get; private set; }

	public int SetId { get; private set; }

	public int UnlockStars { get; private set; }

	public bool IsAdditional { get; private set; }

	public bool IsBoss { get; private set; }

	public float HP { get; private set; }

	public string ZombieStartWave { get; private set; }

	public string SpawnUnderTheRoad { get; private set; }

	public string ZombieMainWave { get; private set; }

	public string ZombieFinalWave { get; private set; }

	public int MissionTimeSeconds { get; private set; }

	public bool MainWaveHasBandits { get; private set; }

	public string Weather { get; private set; }

	public WeatherTypes WeatherType { get; private set; }

	public List<int> SandWavesVariants { get; private set; }

	public float SandEffecMinCooldown { get; private set; }

	public float SandEffecMaxCooldown { get; private set; }

	public string BackgroundName { get; private set; }

	public string ForegroundName { get; private set; }

	/// <summary>
	/// Indexed by MissionsStorage.ParallaxLayer: sky, far forest, forest, road.
	/// </summary>
	public string[] Parallax { get; private set; }

	public ExtraCar ExtraCarInfo { get; private set; }

	public List<MissionObject> MissionObjects { get; private set; }

	public QuestReward Reward { get; private set; }

	// item id -> chance in percent
	public Dictionary<string, int> PossibleItems { get; private set; }

	public static MissionInfo Parse(int id, Dictionary<string, object> values)
	{
		var info = new MissionInfo(id);
		info.SetId = Convert.ToInt32(values["set"]);
		info.UnlockStars = Convert.ToInt32(Get(values, "unlockStars", 0));
		info.IsAdditional = Convert.ToBoolean(Get(values, "isAdditional", false));
		info.IsBoss = Convert.ToBoolean(Get(values, "isBoss", false));
		info.HP = Convert.ToSingle(values["hp"], CultureInfo.InvariantCulture);
		info.ZombieStartWave = (string)Get(values, "startWave", null);
		info.SpawnUnderTheRoad = (string)Get(values, "underRoadWave", null);
		info.ZombieMainWave = (string)values["mainWave"];
		info.ZombieFinalWave = (string)Get(values, "finalWave", null);
		info.MissionTimeSeconds = Convert.ToInt32(Get(values, "time", 0));
		info.MainWaveHasBandits = Convert.ToBoolean(Get(values, "bandits", false));

		info.Weather = (string)Get(values, "weather", string.Empty);
		var weatherTokens = Split(info.Weather, ' ');
		// Only the first token picks the weather, matched to the enum ignoring case, so "rain
		// heavy" gives Rain. An empty string gives None, and an unknown name throws from
		// Enum.Parse.
		info.WeatherType = weatherTokens.Length == 0 ? WeatherTypes.None : (WeatherTypes)Enum.Parse(typeof(WeatherTypes), weatherTokens[0], true);
		// Space-separated integers, empty by default.
		info.SandWavesVariants = Split((string)Get(values, "sandWaves", string.Empty), ' ').Select(int.Parse).ToList();
		// Two floats, min then max. For example, "1.5 4" gives 1.5 and 4; the default gives 0 and
		// 0.
		var sandCooldown = Split((string)Get(values, "sandCooldown", "0 0"), ' ');
		info.SandEffecMinCooldown = float.Parse(sandCooldown[0], CultureInfo.InvariantCulture);
		info.SandEffecMaxCooldown = float.Parse(sandCooldown[1], CultureInfo.InvariantCulture);

		info.BackgroundName = (string)values["background"];
		info.ForegroundName = (string)values["foreground"];
		info.Parallax = Split((string)values["parallax"], ' ');

		info.ExtraCarInfo = new ExtraCar { Name = string.Empty, Position = Vector3.zero };
		var car = Split((string)Get(values, "extraCar", string.Empty), ' ');
		// Only a value with exactly four tokens (name, then x, y and z) sets the car. Anything
		// else leaves an empty name at the origin.
		if (car.Length == 4)
		{
			info.ExtraCarInfo.Name = car[0];
			info.ExtraCarInfo.Position = new Vector3(float.Parse(car[1], CultureInfo.InvariantCulture), float.Parse(car[2], CultureInfo.InvariantCulture), float.Parse(car[3], CultureInfo.InvariantCulture));
		}

		// Objects are separated by ";", each written "name x z" with integer coordinates. For
		// example, "tree 3 -2;rock 10 5" gives two objects.
		info.MissionObjects = Split((string)Get(values, "objects", string.Empty), ';')
			.Select(o => Split(o, ' '))
			.Select(o => new MissionObject { Name = o[0], X = int.Parse(o[1]), Z = int.Parse(o[2]) })
			.ToList();

		info.Reward = QuestReward.Parse((string)Get(values, "reward", string.Empty));
		info.PossibleItems = new Dictionary<string, int>();
		var items = Split((string)Get(values, "items", string.Empty), ' ');
		// Read as id/chance pairs: "a 10 b 25" gives a → 10 and b → 25. A trailing odd token is
		// ignored, and a repeated id throws from Dictionary.Add.
		for (int i = 0; i + 1 < items.Length; i += 2)
			info.PossibleItems.Add(items[i], int.Parse(items[i + 1]));

		return info;
	}

	static object Get(Dictionary<string, object> values, string key, object defaultValue)
	{
		object value;
		// Returns the default only when the key is absent; a value that is present is returned as
		// it is.
		return values.TryGetValue(key, out value) ? value : defaultValue;
	}

	static string[] Split(string s, char separator)
	{
		return s.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
	}
}
