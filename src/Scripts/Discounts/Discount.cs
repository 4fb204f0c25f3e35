using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

/// <summary>
/// The discounts' common types: services that run one kind of discount each, the sequences of the config they pick
/// from, the elements on sale and the running discount as saved.
/// </summary>
public static class Discount
{
	public static void Log(string message)
	{
		Debug.Log("Discount: " + message);
	}

	public enum ServiceTypes
	{
		None,
		ValuePack,
		ShopBundle,
	}

	public enum ProcessReasons
	{
		None,
		MapLoader,
		ShopBundleBought,
	}

	public enum SelectNextReasons
	{
		Default,
		CooldownComplete,
		Purchase,
	}

	public enum ElementType
	{
		None,
		CoinsUnit,
		ShopBundle,
		ValuePack,
	}

	/// <summary>
	/// The discount sequences of the config, each read by IConfigLoader.
	/// </summary>
	public enum Sequence
	{
		ShopBundleTiers,
		ShopBundleConvertion,
		ValuePack,
	}

	public delegate void DelegateISericeChanged(IService service);

	/// <summary>
	/// Runs one kind of discount: picks the next one from its sequences, keeps the current one until it ends.
	/// </summary>
	public interface IService : ISaveable
	{
		event DelegateISericeChanged Changed;

		ServiceTypes ServiceType { get; }

		ISavingDiscount Current { get; }

		HashSet<int> ShowedDiscountsIds_CurrentIteration { get; }

		int CurrentTier { get; }

		DateTime? CooldownCompleteDate { get; }

		bool RequireAggressiveBanner { get; set; }

		void ConfigClear();

		bool ConfigLoad(Dictionary<string, object> dict, IConfigLoader configLoader);

		void Process(ProcessReasons reason, DateTime now);
	}

	public interface IManager
	{
		Dictionary<ServiceTypes, IService> Services { get; }

		HashSet<int> ShowedDiscountsIds_All { get; }

		DateTime Now { get; }
	}

	/// <summary>
	/// Discounts of the config in the order a service offers them.
	/// </summary>
	public interface ISequence
	{
		IEnumerable<ISequenceItem> GetAvailableForSelect(IService service);

		ISequenceItem SelectNext(IService service, IEnumerable<ISequenceItem> available, SelectNextReasons reason);
	}

	/// <summary>
	/// One discount of a sequence: its elements (what is on sale), tier, how long it lasts and the pause after it.
	/// </summary>
	public interface ISequenceItem
	{
		int ID { get; }

		int Tier { get; }

		int Weight { get; }

		List<IElement> Elements { get; }

		bool IsAvailable { get; }

		TimeSpan OnCompleteCooldown { get; }

		ISavingDiscount CreateSavingDiscount(DateTime now);
	}

	/// <summary>
	/// What a discount puts on sale, at what discount.
	/// </summary>
	public interface IElement
	{
		ElementType DiscountType { get; }

		int DiscountValue { get; }

		int Weight { get; }

		bool IsAvailable { get; }

		int Tier => 0;

		Shop.ShopBundleType Bundle => Shop.ShopBundleType.None;

		bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId);

		void Load(string content, int discount);

		string Serialize();

		void Resolve();
	}

	/// <summary>
	/// The running discount of a service, kept in the save game.
	/// </summary>
	public interface ISavingDiscount
	{
		IElement Element { get; }

		DateTime ExpectedEnd { get; }

		TimeSpan OnCompleteCooldown { get; }

		bool IsWatched { get; set; }

		void Load(JObject serialized);

		JObject CreateJObject();
	}
}
