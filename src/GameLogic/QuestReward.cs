/*
 * Holds a quest reward as counted bundles of xp, stamina, currencies, items, car parts, packs,
 * buffs, paints, units and feature ids, plus placeholders for random items, random buffs and
 * random paints. Parse builds one from text, and the + and * operators build new instances from
 * existing ones. Resolve replaces the random placeholders with concrete entries. Give calls
 * Resolve when placeholders remain, then passes each kind to its manager, and it throws on a
 * second call that marks the reward as given. Handle feeds the non-zero entries to an
 * IQuestRewardHandler, for example for pricing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ItemUpgrade;
using UnityEngine;

public partial class QuestReward
{
	/// <summary>
	/// Starts every collection empty, so a new reward can be read, merged or given without null
	/// checks. Units and Features come from their property initializers.
	/// </summary>
	public QuestReward()
	{
		Currencies = new InGameCurrenciesList();
		Items = new Dictionary<CollectableItem, int>();
		CarParts = new Dictionary<CarPartId, int>();
		Packs = new SortedDictionary<Shop.Box, int>();
		Buffs = new SortedDictionary<BuffManager.Type, int>();
		Paints = new HashSet<PaintManager.Paint>();
		RandomItems = new List<RandomElement>();
	}

	/// <summary>
	/// Stores the given collections as they are, without copying them. Parse uses it and sets Units
	/// and Features afterwards.
	/// </summary>
	private QuestReward(int xp, int stamina, InGameCurrenciesList currencies, Dictionary<CollectableItem, int> items, Dictionary<CarPartId, int> carParts, SortedDictionary<Shop.Box, int> packs, SortedDictionary<BuffManager.Type, int> buffs, HashSet<PaintManager.Paint> paints, List<RandomElement> randomItems, int randomBuffs, int randomPaints)
	{
		XP = xp;
		Stamina = stamina;
		Currencies = currencies;
		Items = items;
		CarParts = carParts;
		Packs = packs;
		Buffs = buffs;
		Paints = paints;
		RandomItems = randomItems;
		RandomBuffs = randomBuffs;
		RandomPaints = randomPaints;
	}

	#region Public static methods

	public int XP { get; set; }

	public int Stamina { get; set; }
	public InGameCurrenciesList Currencies { get; set; }

	public Dictionary<CollectableItem, int> Items { get; set; }
	public Dictionary<CarPartId, int> CarParts { get; set; }
	
	//Reward may have mutiple Packs
	public SortedDictionary<Shop.Box, int> Packs { get; set; }
	public SortedDictionary<BuffManager.Type, int> Buffs { get; set; }
	public HashSet<PaintManager.Paint> Paints { get; set; }
	public List<RandomElement> RandomItems { get; set; }
	public int RandomBuffs { get; set; }
	public int RandomPaints { get; set; }
	public List<CreatureTemplate.CreatureType> Units { get; set; } = new List<CreatureTemplate.CreatureType>();
	// Ids of the features (FeaturesLocker) the reward opens; they open with the stars or rank that bring the reward.
	public List<string> Features { get; set; } = new List<string>();

	/// <summary>
	/// Returns the key of the first currency with a non-zero amount. Coins is the fallback when no
	/// amount is non-zero.
	/// </summary>
	public InGameCurrencies CurrencyType
	{
		get
		{
			var currency = Currencies.FirstOrDefault(p => p.Value != 0);
			if (currency.Value == 0)
				return InGameCurrencies.Coins;
			return currency.Key;
		}
	}
	/// <summary>
	/// Uses the same first non-zero entry as CurrencyType, so the two values always describe one
	/// currency.
	/// </summary>
	public int CurrencyAmount => Currencies.FirstOrDefault(p => p.Value != 0).Value;

	/// <summary>
	/// Entries whose count is zero are not counted, so a reward that holds only {Coins: 0} is
	/// empty. Random placeholders, units and features do make it non-empty.
	/// </summary>
	public bool IsEmpty => XP == 0 && Stamina == 0 && !Currencies.Any(p => p.Value != 0) && !Items.Any(p => p.Value != 0) && !CarParts.Any(p => p.Value != 0) && !Packs.Any(p => p.Value != 0) && !Buffs.Any(p => p.Value != 0) && Paints.Count == 0 && Units.Count == 0 && Features.Count == 0 && RandomItems.Count == 0 && RandomBuffs == 0 && RandomPaints == 0;

	/// <summary>
	/// Repeats each key by its count. For example, {A:2, B:1} yields A, A, B. A zero or negative
	/// count yields nothing.
	/// </summary>
	public IEnumerable<CollectableItem> ItemsList
	{
		get
		{
			foreach (var pair in Items)
			{
				for (var i = 0; i < pair.Value; ++ i)
					yield return pair.Key;
			}
		}
	}

	public IEnumerable<CarPartId> CarPartsList
	{
		get
		{
			foreach (var pair in CarParts)
			{
				for (var i = 0; i < pair.Value; ++ i)
					yield return pair.Key;
			}
		}
	}

	/// <summary>
	/// Looks up the info once per expanded part, so a part with count 2 gives two info entries.
	/// </summary>
	public IEnumerable<CarPartsManager.CarPartInfo> CarPartsInfoList => CarPartsList.Select(c => CarPartsManager.Instance.GetCarPartInfo(c));

	// Items, car parts and paints by the object that stands for each, with their counts.
	public Dictionary<object, int> ItemsDictionary =>
		Items.Where(p => p.Value > 0).Select(p => new KeyValuePair<object, int>(p.Key, p.Value))
			.Concat(CarParts.Where(p => p.Value > 0).Select(p => new KeyValuePair<object, int>(p.Key, p.Value)))
			.Concat(Paints.Select(p => new KeyValuePair<object, int>(p, 1)))
			.ToDictionary(p => p.Key, p => p.Value);

	public IEnumerable<BuffManager.Type> BuffList
	{
		get
		{
			foreach (var pair in Buffs)
			{
				for (var i = 0; i < pair.Value; ++ i)
					yield return pair.Key;
			}
		}
	}

	/// <summary>
	/// Adds random item counts to the concrete ones but leaves out packs, buffs and paints. For
	/// example, 2 items, 1 part and a random element of 3 give 6.
	/// </summary>
	public int TotalItemsAndCarPartsCount
	{
		get
		{
			var total = 0;

			foreach (var value in Items.Values)
				total += value;

			foreach (var value in CarParts.Values)
				total += value;

			foreach (var e in RandomItems)
				total += e.Count;

			return total;
		}
	}

	public int TotalRandomItems => RandomItems.Sum(c => c.Count);

	/// <summary>
	/// Counts concrete paints plus paints that are still unresolved.
	/// </summary>
	public int TotalPaints => Paints.Count + RandomPaints;

	public int TotalBuffs => Buffs.Sum(c => c.Value) + RandomBuffs;

	/// <summary>
	/// Builds a new reward, so neither operand changes. Paints, units and features are joined
	/// without repeats, so a unit present in both operands appears once. Random elements are cloned
	/// and then folded by AddTo: 2 common/rare items from r1 and 3 from r2 become one element with
	/// count 5.
	/// </summary>
	public static QuestReward operator + (QuestReward r1, QuestReward r2)
	{
		var result = new QuestReward();
		result.XP = r1.XP + r2.XP;
		result.Stamina = r1.Stamina + r2.Stamina;
		result.Currencies = MergeDictionaries(r1.Currencies, r2.Currencies);
		result.Items = MergeDictionaries(r1.Items, r2.Items);
		result.CarParts = MergeDictionaries(r1.CarParts, r2.CarParts);
		result.Packs = MergeDictionaries(r1.Packs, r2.Packs);
		result.Buffs = MergeDictionaries(r1.Buffs, r2.Buffs);
		result.Paints = new HashSet<PaintManager.Paint>(r1.Paints.Concat<PaintManager.Paint>(r2.Paints));
		result.RandomBuffs = r1.RandomBuffs + r2.RandomBuffs;
		result.RandomPaints = r1.RandomPaints + r2.RandomPaints;
		result.Units = r1.Units.Union(r2.Units).ToList();
		result.Features = r1.Features.Union(r2.Features).ToList();
		result.RandomItems = new List<RandomElement>();
		foreach (var kvp in r1.RandomItems)
			kvp.Clone().AddTo(result.RandomItems);
		foreach (var kvp in r2.RandomItems)
			kvp.Clone().AddTo(result.RandomItems);

		return result;
	}

	/// <summary>
	/// A multiplier of 0 returns an empty reward at once. Concrete paints, units and features are
	/// copied once rather than scaled. Counts and random counts are scaled: RandomBuffs 2 times 3
	/// gives 6.
	/// </summary>
	public static QuestReward operator * (QuestReward baseReward, int multiplier)
	{
		var result = new QuestReward();
		if(multiplier == 0)
			return result;

		result.XP = baseReward.XP * multiplier;
		result.Stamina = baseReward.Stamina * multiplier;
		result.Currencies = MultiplyDictionary(baseReward.Currencies, multiplier);
		result.Items = MultiplyDictionary(baseReward.Items, multiplier);
		result.CarParts = MultiplyDictionary(baseReward.CarParts, multiplier);
		result.Packs = MultiplyDictionary(baseReward.Packs, multiplier);
		result.Buffs = MultiplyDictionary(baseReward.Buffs, multiplier);
		result.Paints = new HashSet<PaintManager.Paint>(baseReward.Paints);
		if (result.Paints.Count != 0)
			Debug.LogWarning(nameof(QuestReward) + " operator '*' can't process non random paints");
		result.RandomBuffs = baseReward.RandomBuffs * multiplier;

		result.RandomPaints = baseReward.RandomPaints * multiplier;
		result.Units = new List<CreatureTemplate.CreatureType>(baseReward.Units);
		result.Features = new List<string>(baseReward.Features);
		result.RandomItems = new List<RandomElement>();
		foreach (var kvp in baseReward.RandomItems)
		{
			var cloned = kvp.Clone();
			cloned.Count *= multiplier;
			cloned.AddTo(result.RandomItems);
		}

		return result;
	}

	/// <summary>
	/// Entries are separated by ";" and tokens by spaces. The first token picks the kind, for
	/// example "xp 100;Coins 50;buff X 2". Null or empty text gives an empty reward. Non-numeric
	/// amounts throw from Convert.ToInt32.
	/// </summary>
	public static QuestReward Parse(string s, Action<string> logFail = null)
	{
		if (string.IsNullOrEmpty(s))
			return new QuestReward();

		// Without a callback, problems are logged as Unity warnings and parsing goes on.
		logFail = logFail ?? (msg => { Debug.LogWarning(msg); });

		int? xp = null, stamina = null;
		var currencies = new InGameCurrenciesList();
		var packs = new SortedDictionary<Shop.Box, int>();
		var items = new Dictionary<CollectableItem, int>();
		var parts = new Dictionary<CarPartId, int>();
		var buffs = new SortedDictionary<BuffManager.Type, int>();
		var paints = new HashSet<PaintManager.Paint>();
		var randomItems = new List<RandomElement>();
		var randomBuffCount = 0;
		var randomPaintsCount = 0;
		var units = new List<CreatureTemplate.CreatureType>();
		var features = new List<string>();

		var rewards = s.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
		foreach (var reward in rewards)
		{
			var tokens = reward.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length == 0)
				continue;

			// The random keywords are checked before the token-count rules, so they can take any
			// number of item-type tokens after the count.
			if (tokens[0].Equals("RandomItems", StringComparison.OrdinalIgnoreCase))
			{
				RandomElement.Parse(tokens, RandomElement.Category.Item).AddTo(randomItems);
				continue;
			}

			if (tokens[0].Equals("RandomCarParts", StringComparison.OrdinalIgnoreCase))
			{
				RandomElement.Parse(tokens, RandomElement.Category.CarPart).AddTo(randomItems);
				continue;
			}

			// The only three-token form is "buff <type> <count>". Buffs use Dictionary.Add, so the
			// same buff twice throws.
			if (tokens.Length == 3)
			{
				if (tokens[0].Equals("buff", StringComparison.OrdinalIgnoreCase))
				{
					BuffManager.Type buff;
					if (BuffManager.ParseBuff(tokens[1], out buff))
					{
						var count = Convert.ToInt32(tokens[2]);
						buffs.Add(buff, count);
					}
					else
						logFail("Failed to parse buff type " + tokens[1]);

					continue;
				}

				logFail("Unknown reward type " + tokens[0]);
				continue;
			}

			if (tokens.Length > 2)
			{
				logFail("Too many tokens for " + tokens[0]);
				continue;
			}

			CarPartId cpId;
			var isCurrency = false;
			// Currency names are matched without regard to case. A currency token with no amount
			// is logged, but it still counts as a currency, so it is not tried as an item.
			foreach (var currencyType in MoneyManager.AllCurrencies)
			{
				if (tokens[0].Equals(currencyType.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					isCurrency = true;
					if (tokens.Length == 2)
						currencies[currencyType] = Convert.ToInt32(tokens[1]);
					else
						logFail("Missing reward amount value for " + tokens[0]);
				}
			}

			if (isCurrency)
			{
				continue;
			}

			if (tokens[0].Equals("xp", StringComparison.OrdinalIgnoreCase))
			{
				if (tokens.Length == 2)
					xp = Convert.ToInt32(tokens[1]);
				else
					logFail("Missing reward amount value for " + tokens[0]);

				continue;
			}

			if (tokens[0].Equals("stamina", StringComparison.OrdinalIgnoreCase))
			{
				if (tokens.Length == 2)
					stamina = Convert.ToInt32(tokens[1]);
				else
					logFail("Missing reward amount value for " + tokens[0]);

				continue;
			}

			Shop.Box boxType;
			// The branches are tried in order: random buffs, item ids, shop boxes, car parts. A
			// token that fits more than one kind takes the first match. A missing count means 1,
			// except for packs.
			if (tokens[0].Equals("RandomBuffs", StringComparison.OrdinalIgnoreCase))
			{
				var count = tokens.Length == 2 ? Convert.ToInt32(tokens[1]) : 1;
				randomBuffCount += count;
			}
			else if (ItemStorage.Instance.IsValidItemId(tokens[0]))
			{
				var count = tokens.Length == 2 ? Convert.ToInt32(tokens[1]) : 1;
				// Dictionary.Add throws if the same item id is listed twice. Packs, by contrast,
				// add up.
				items.Add(ItemStorage.Instance.GetAbstractItem(tokens[0]), count);
			}
			else if (Shop.Instance.HasCargoInfo(tokens[0], out boxType))
			{
				if (tokens.Length == 2)
				{
					int count;
					packs.TryGetValue(boxType, out count);
					packs[boxType] = count + Convert.ToInt32(tokens[1]);
				}
				else
					logFail("Missing reward amount value for " + boxType);
			}
			else if ((cpId = CarPartsManager.ParsePartFromJson(tokens[0])) != CarPartId.None)
			{
				int count = tokens.Length == 2 ? Convert.ToInt32(tokens[1]) : 1;
				parts.Add(cpId, count);
			}
			else if (tokens[0].Equals("paint", StringComparison.OrdinalIgnoreCase))
			{
				PaintManager.Paint p;
				// "paint <name>" adds one paint and takes no count. A repeated paint is absorbed
				// by the set.
				if (PaintManager.ParsePaint(tokens[1], out p))
					paints.Add(p);
				else
					logFail("Failed to parse paint type " + tokens[1]);
			}
			else if (tokens[0].Equals("unit", StringComparison.OrdinalIgnoreCase))
			{
				CreatureTemplate.CreatureType u;
				if (tokens.Length == 2 && CreatureTemplate.ParseUnit(tokens[1], out u))
					units.Add(u);
				else
					logFail("Failed to parse unit " + reward);
			}
			else if (tokens[0].Equals("feature", StringComparison.OrdinalIgnoreCase) && tokens.Length == 2)
			{
				features.Add(tokens[1]);
			}
			else if (tokens[0].Equals("RandomPaints"))
			{
				var count = tokens.Length == 2 ? Convert.ToInt32(tokens[1]) : 1;
				randomPaintsCount += count;
			}
			else
			{
				logFail("Mission reward parsing failed, unknown item: " + tokens[0]);
			}
		}

		// An xp or stamina entry that never appears becomes 0.
		var result = new QuestReward(xp ?? 0, stamina ?? 0, currencies, items, parts, packs, buffs, paints, randomItems, randomBuffCount, randomPaintsCount);
		result.Units = units;
		result.Features = features;
		return result;
	}

	#endregion Public static methods

	#region Public methods

	/// <summary>
	/// Adding an empty reward yields fresh collections and a new instance whose given flag is
	/// false.
	/// </summary>
	public QuestReward Clone()
	{
		return this + new QuestReward();
	}

	/// <summary>
	/// Works on a clone, so clearing the packs does not touch this reward. It is true only when
	/// nothing but packs is present and their counts sum to exactly 1.
	/// </summary>
	public bool IsOneShopBox()
	{
		var withoutPacks = Clone();
		withoutPacks.Packs.Clear();
		return withoutPacks.IsEmpty && Packs.Values.Sum() == 1;
	}

	/// <summary>
	/// First throws when no pack has a non-zero count. Check IsOneShopBox before using this.
	/// </summary>
	public Shop.Box OneShopBoxBoxType => Packs.First(p => p.Value != 0).Key;

	public QuestReward ExtractUnits() => new QuestReward { Units = new List<CreatureTemplate.CreatureType>(Units) };

	public QuestReward ExtractPaints() => new QuestReward { Paints = new HashSet<PaintManager.Paint>(Paints) };

	/// <summary>
	/// Copies every currency entry, including zero ones, and nothing else.
	/// </summary>
	public QuestReward ExtractCurrencies()
	{
		var result = new QuestReward();
		foreach (var c in Currencies)
			result.Currencies[c.Key] = c.Value;
		return result;
	}

	//Some rewards feature random elements, player should receive resolved one, so before giving reward to player, we should generate final version
	public void Resolve(DropManager.RandomSeed seed, List<QuestReward> excludeRewards = null)
	{
		// Paints are resolved first because leftover paints become a random car-part element,
		// which the RandomItems step below resolves in the same call.
		if (RandomPaints != 0)
		{
			if (RandomPaints > 1 && excludeRewards == null)
				Debug.LogWarning("Trying to resolve RandomPaints but exclude is null. You can get equals paints.");
			var availableCount = PaintManager.Instance.GetRandomPaintsCountReadyToUnlock();
			// For example, with RandomPaints 3 and 1 paint ready to unlock, one paint is drawn and
			// 2 become a Common/Rare car-part element.
			var paintsCount = Math.Min(availableCount, RandomPaints);
			var restPaints = RandomPaints - paintsCount;
			// Each drawn paint is added to the exclude list, so later draws in this loop avoid it.
			// With no excludeRewards the list is null and repeats are possible.
			var exclude = excludeRewards?.SelectMany(r => r.Paints).ToList();
			for (var i = 0; i < paintsCount; ++i)
			{
				var p = PaintManager.Instance.GetRandomPaintForUnlock(seed, exclude);
				Paints.Add(p);
				exclude?.Add(p);
			}

			if (restPaints > 0)
			{
				var restPaintsSubst = new RandomElement();
				restPaintsSubst.AvailableTypes = new HashSet<ItemType> { ItemType.CommonItem, ItemType.RareItem, };
				restPaintsSubst.Count = restPaints;
				restPaintsSubst.ItemCategory = RandomElement.Category.CarPart;
				restPaintsSubst.AddTo(RandomItems);
			}
			RandomPaints = 0;
		}
		//reward contains random tag (which may go from generaldrop or from mission or from achievement 
		if (RandomItems.Count != 0)
		{
			// Only paints from the other rewards are excluded here. Draws within this reward are
			// not, so the same item can be drawn again and its count rises.
			var exclude = excludeRewards?.SelectMany(r => r.ItemsList);
			var excludeParts = excludeRewards?.SelectMany(r => r.CarPartsInfoList);

			foreach (var element in RandomItems)
			{
				if (element.ItemCategory == RandomElement.Category.Item)
				{
					for (var i = 0; i < element.Count; ++i)
					{
						var item = ItemStorage.Instance.GetRandomItem(exclude, element.AvailableTypes, seed);
						// The exception leaves the items already drawn in Items.
						if (item == null)
							throw new Exception("QuestReward. Failed to resolve reward, because failed to generate item");

						int count;
						Items.TryGetValue(item, out count);
						Items[item] = count + 1;
					}

					continue;
				}

				if (element.ItemCategory == RandomElement.Category.CarPart)
				{
					for (var i = 0; i < element.Count; ++i)
					{
						var carPart = CarPartsManager.Instance.GetRandomDetail(excludeParts, element.AvailableTypes, seed);
						int count;
						CarParts.TryGetValue(carPart, out count);
						CarParts[carPart] = count + 1;
					}

					continue;
				}

				// Reached for Category.None.
				throw new Exception("Unknown item category to resolve QR: " + element.ItemCategory);
			}

			// Cleared only after every element is resolved, so a later Give does not resolve them
			// again.
			RandomItems.Clear();
		}

		if (RandomBuffs != 0)
		{
			// Each buff is drawn on its own, and a repeated draw raises that buff's count.
			for (var i = 0; i < RandomBuffs; ++ i)
			{
				var buff = BuffManager.Instance.GetRandomBuffType(seed);
				int count;
				Buffs.TryGetValue(buff, out count);
				Buffs[buff] = count + 1;
			}
			RandomBuffs = 0;
		}
	}

	/// <summary>
	/// With markAsGiven false, the given flag is neither checked nor set. Resolve runs with no
	/// exclude list. The animate flag chooses between the stash calls and direct adds.
	/// </summary>
	public void Give(bool animate = true, bool markAsGiven = true, DropManager.RandomSeed seed = DropManager.RandomSeed.Common)
	{
		if (markAsGiven)
		{
			if (given)
				throw new InvalidOperationException("reward is already given");

			given = true;
		}

		if (RandomItems.Count != 0 || RandomBuffs != 0 || RandomPaints != 0)
		{
			Resolve(seed);
		}

		if (animate)
		{
			// Only visible currencies are handed out. Any other currency in Currencies is skipped.
			foreach (var currencyType in MoneyManager.Instance.VisibleCurrencies)
				MoneyManager.Instance.AddCurrencyToStash(currencyType, Currencies[currencyType]);
			RankStorage.Instance.AddXPToStash(XP);
			StaminaManager.Instance.AddToStash(Stamina);
		}
		else
		{
			foreach (var currencyType in MoneyManager.Instance.VisibleCurrencies)
				MoneyManager.Instance.AddCurrency(currencyType, Currencies[currencyType]);
			RankStorage.Instance.AddXP(XP);
			StaminaManager.Instance.Add(Stamina);
		}

		if (animate)
		{
			//We've changed one by one to mass change to invoke events only once per QuestReward. Suspend is done to make sure that we gave all items in any case (see AddItem function)
			ItemStorage.Instance.SuspendEventItemAdded();
		}

		foreach (var pair in Items)
			ItemStorage.Instance.AddItem(pair.Key.Id, pair.Value);

		if (animate)
		{
			//We've changed one by one to mass change to invoke events only once per QuestReward
			//Suspend is done to make sure that we gave all parts in any case  (see AddOwnedParts function)
			CarPartsManager.Instance.SuspendEventPartsChanged();
		}

		// Receives the expanded list, one entry per unit of count.
		CarPartsManager.Instance.AddOwnedParts(CarPartsList);

		foreach (var pair in Packs)
		{
			// Packs with a zero or negative count are skipped. When animating, events are
			// suspended again before each pack.
			if (pair.Value <= 0)
				continue;
			if (animate)
				Shop.Instance.SuspendEventPacksChanged();
			Shop.Instance.AddUnopenedPack(pair.Key, pair.Value);
		}

		if (animate)
		{
			//We've changed one by one to mass change to invoke events only once per QuestReward
			BuffManager.Instance.SuspendEventItemAdded();
		}

		//Buff rewards is only one of all buff types per QR, but left it as classic dict in case of changes
		foreach (var pair in Buffs)
			BuffManager.Instance.AddBuffToStorage(pair.Key, pair.Value);

		if (animate)
		{
			//We've changed one by one to mass change to invoke events only once per QuestReward
			PaintManager.Instance.SuspendEventPaintsChanged();
		}

		foreach (var p in Paints)
			PaintManager.Instance.UnlockPaint(p, false, true);

		// Units are claimed whatever animate is. Features are not handed out here.
		foreach (var u in Units)
			UnitsManager.Instance.ClaimUnit(u);
	}

	//In case if we need to process reward somehow (eg calculate price, etc.)
	public void Handle(IQuestRewardHandler handler)
	{
		// Zero entries and invisible currencies are skipped. Paints are always passed. Units and
		// features are never passed to the handler.
		if (XP != 0)
			handler.HandleRewardXP(XP);
		if (Stamina != 0)
			handler.HandleRewardStamina(Stamina);
		foreach (var c in Currencies)
		{
			if (c.Value == 0 || MoneyManager.Instance.IsCurrencyInvisible(c.Key))
				continue;
			handler.HandleRewardCurrency(c.Key, c.Value);
		}
		foreach (var p in Items)
		{
			if (p.Value == 0)
				continue;
			handler.HandleRewardItem(p.Key, p.Value);
		}
		foreach (var p in CarParts)
		{
			if (p.Value == 0)
				continue;
			handler.HandleRewardCarPart(p.Key, p.Value);
		}
		foreach (var p in Packs)
		{
			if (p.Value == 0)
				continue;
			handler.HandlePacks(p.Key, p.Value);
		}
		foreach (var p in Buffs)
		{
			if (p.Value == 0)
				continue;
			handler.HandleBuff(p.Key, p.Value);
		}
		foreach (var p in Paints)
		{
			handler.HandlePaint(p);
		}
		foreach (var ri in RandomItems)
		{
			if(ri.Count != 0)
				handler.HandleRandomItem(ri);
		}

		if (RandomBuffs != 0)
		{
			handler.HandleRandomBuffs(RandomBuffs);
		}

		if (RandomPaints != 0)
		{
			handler.HandleRandomPaints(RandomPaints);
		}
	}
	#endregion
	#region Private members

	/// <summary>
	/// Set by Give when markAsGiven is true, and used to reject a second marked Give.
	/// </summary>
	private bool given;

	#endregion Private members

	#region Subclasses

	/// <summary>
	/// Stands for Count random items or car parts, drawn from the item types in AvailableTypes.
	/// </summary>
	public class RandomElement
	{
		public enum Category
		{
			None,
			Item,
			CarPart
		}

		public RandomElement()
		{
		}

		public HashSet<ItemType> AvailableTypes { get; set; }
		public int               Count          { get; set; }
		public Category          ItemCategory   { get; set; }

		/// <summary>
		/// tokens[0] is the keyword and tokens[1] is the count, 1 if absent. Any further tokens are
		/// ItemType names, parsed case-sensitively by Enum.Parse, which throws on an unknown name.
		/// With no type tokens the set defaults to Common and Rare.
		/// </summary>
		public static RandomElement Parse(string[] tokens, Category category)
		{
			var count = tokens.Length >= 2 ? Convert.ToInt32(tokens[1]) : 1;
			var availableTypes = new HashSet<ItemType>();
			if (tokens.Length < 3)
			{
				availableTypes.Add(ItemType.CommonItem);
				availableTypes.Add(ItemType.RareItem);
			}
			else
			{
				for (var i = 2; i < tokens.Length; i++)
				{
					var type = (ItemType) Enum.Parse(typeof (ItemType), tokens[i]);
					availableTypes.Add(type);
				}
			}

			return new RandomElement
			{
				AvailableTypes = availableTypes,
				Count = count,
				ItemCategory = category,
			};
		}

		/// <summary>
		/// Adds this element's count to an existing one with the same category and an equal type
		/// set. Otherwise it appends this very instance, so the caller should not reuse it
		/// afterwards.
		/// </summary>
		public void AddTo(List<RandomElement> elements)
		{
			foreach (var e in elements)
			{
				if (e.ItemCategory != ItemCategory)
					continue;
				if (AvailableTypes.SetEquals(e.AvailableTypes))
				{
					e.Count += Count;
					return;
				}
			}

			elements.Add(this);
		}

		/// <summary>
		/// Copies the type set, so later merges into the clone leave the original unchanged.
		/// </summary>
		public RandomElement Clone()
		{
			return new RandomElement
			{
				AvailableTypes = new HashSet<ItemType>(AvailableTypes),
				Count = Count,
				ItemCategory = ItemCategory
			};
		}
	}

	#endregion Subclasses
}
