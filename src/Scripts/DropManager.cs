/*
 * Keeps named random streams keyed by RandomSeed and uses them for weighted drop selection. Common
 * is created fresh each session and never saved. Every other stream except None is restored from
 * the server save as a base64 binary-serialized SavedRandom, or seeded from Common when absent, so
 * those streams continue across sessions. CleanupBeforeOnLoad must come before OnLoad, because
 * OnLoad adds keys with Dictionary.Add, which throws on duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SaveGame;
using UnityEngine;

public class DropManager : ISaveable
{
	private static DropManager instance = new DropManager();

	private Dictionary<RandomSeed, System.Random> randomGenerators;
	
	public DropManager()
	{
		randomGenerators = new Dictionary<RandomSeed, System.Random>
		{
			{RandomSeed.Common, new System.Random()}
		};
	}
	
	public static DropManager Instance
	{
		get { return instance; }
	}
	

	public enum RandomSeed : int
	{
		None = 0,
		Common = 1,
		PackRewards = 2,
		Roulette = 3,
		Craft = 4,
		LegBoxRewards = 5,
		StarsRoad = 6,
	}

	private sealed class RandomOnlyBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(SavedRandom).FullName)
			{
				return typeof(SavedRandom);
			}

			throw new SerializationException("Unexpected type in saved random state: " + typeName);
		}
	}

	public static TDropType GenerateDrop<TDropType>(int count, Func<int, TDropType> dropFunc, Func<int, int> weightFunc) {
		return Instance.GenerateBySeed(count, dropFunc, weightFunc, RandomSeed.Common);
	}

	/// <summary>
	/// With weights [2,5,3] the sum is 10 and the roll is 0..9: rolls 0-1 pick index 0, 2-6 pick
	/// index 1 and 7-9 pick index 2. A count of zero returns the default value without using the
	/// generator.
	/// </summary>
	public TDropType GenerateBySeed<TDropType>(int count, Func<int, TDropType> dropFunc, Func<int, int> weightFunc, RandomSeed seed) {
		if (count == 0) {
			return default(TDropType);
		}

		int weightSum = 0;
		for (int i = 0; i < count; i++) {
			weightSum += weightFunc(i);
		}

		// The seed must already have a generator; before OnLoad only Common exists. With all
		// weights zero the roll is 0, no running sum exceeds it, and the last item is returned.
		int generatedWeight = randomGenerators[seed].Next(0, weightSum);
		int weightCheckSum = 0;
		for (int i = 0; i < count; i++) {
			weightCheckSum += weightFunc(i);
			if (generatedWeight < weightCheckSum) {
				return dropFunc(i);
			}
		}
		return dropFunc(count - 1);
	}

	public int RandomInt(int min, int max, RandomSeed seed) {
		return randomGenerators[seed].Next(min, max);
	}

	public float RandomFloat(float min, float max, RandomSeed seed) {
		// The result lies in [min, max), scaled from NextDouble.
		return Convert.ToSingle(min + randomGenerators[seed].NextDouble()*(max - min));
	}

	public void CleanupBeforeOnLoad()
	{
		randomGenerators.Clear();
		randomGenerators.Add(RandomSeed.Common, new System.Random());
	}
	
	public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		BinaryFormatter bf = new BinaryFormatter();
		// The binder lets only SavedRandom be deserialized; any other type name in the saved data
		// throws SerializationException.
		bf.Binder = new RandomOnlyBinder();
		foreach (RandomSeed seed in Enum.GetValues(typeof(RandomSeed))) {
			if (seed == RandomSeed.None || seed == RandomSeed.Common) {
				continue;
			}

			string savedSeed;
			if (loaderServer.LoadItem("DropManager.Random." + seed, out savedSeed, null)) {
				byte[] savedSeedBytes = Convert.FromBase64String(savedSeed);
				using (var memoryStream = new MemoryStream(savedSeedBytes)) {
					randomGenerators.Add(seed, (System.Random) bf.Deserialize(memoryStream));
				}
			}
			else {
				// A missing stream is seeded from Common, so its sequence differs each time it is
				// first created.
				var newRandom = new SavedRandom(RandomInt(0, int.MaxValue, RandomSeed.Common));
				randomGenerators.Add(seed, newRandom);
			}
		}
	}

	public void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		BinaryFormatter bf = new BinaryFormatter();
		foreach (var item in randomGenerators) {
			if (item.Key == RandomSeed.None || item.Key == RandomSeed.Common) {
				continue;
			}

			byte[] serializedSeed;
			using (var memoryStream = new MemoryStream()) {
				bf.Serialize(memoryStream, item.Value);
				serializedSeed = memoryStream.ToArray();
			}
			saverServer.SaveItem("DropManager.Random." + item.Key, Convert.ToBase64String(serializedSeed));
		}
	}
}
