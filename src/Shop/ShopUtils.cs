/*
 * Presents the shop's pack catalogue behind one interface: each ShopPacks subclass reports how
 * many packs it has, its ShopPack type, and a reward and discount per index. IAPPacks subclasses
 * map store ProductId values to those indices by offset from their first id, which relies on their
 * product ids being consecutive enum values. Currency packs instead wrap lists loaded by
 * ShopConfig and add a cost. Supply and coin IAP packs are held as static instances, and
 * TrySpendCurrency checks the balance held by MoneyManager and can deduct from it.
 */
namespace Billing
{
	using System.Collections.Generic;

	public static class ShopUtils
	{
		private static SupplyPacksForIAP supplyPacks = new SupplyPacksForIAP();
		private static CoinPacksForIAP coinPacks = new CoinPacksForIAP();

		public static SupplyPacksForIAP SupplyPacksInfo
		{
			get
			{
				return supplyPacks;
			}
		}

		public static CoinPacksForIAP CoinPacksInfo
		{
			get
			{
				return coinPacks;
			}
		}

		public enum ShopPack
		{
			None = 0,
			Coins = 1,
			Supply = 2,
			CoinsForCurrency = 3,
			BoxesForCurrency = 4,
			LegendaryBoxes = 5,
		}

		public abstract class ShopPacks
		{
			public abstract int ElementCount { get; }
			public abstract ShopPack PackType { get; }

			public abstract QuestReward GetRewardByIndex(int index);
			public abstract int GetDiscountByIndex(int index);
		}

		public abstract class IAPPacks : ShopPacks
		{
			public abstract ProductId FirstProductId { get; }

			public ProductId GetProductId(int index)
			{
				// Enum arithmetic: with FirstProductId SupplyPack1, index 2 yields SupplyPack1 +
				// 2, and GetIndex reverses it.
				return FirstProductId + index;
			}

			public int GetIndex(ProductId productId)
			{
				return productId - FirstProductId;
			}

			public QuestReward GetRewardByProductID(ProductId id)
			{
				// Only this product-id path calls Clone; GetRewardByIndex returns whatever its
				// subclass holds or builds.
				return GetRewardByIndex(GetIndex(id)).Clone();
			}

			public int GetDiscount(ProductId id)
			{
				return GetDiscountByIndex(GetIndex(id));
			}

			public bool IsValidProductId(ProductId productId)
			{
				// Half-open range: with ElementCount 4, FirstProductId + 3 is valid and
				// FirstProductId + 4 is not.
				return productId >= FirstProductId && productId < FirstProductId + ElementCount;
			}
		}

		public abstract class PacksForCurrency : ShopPacks
		{
			private List<ShopConfig.PackForCurrency> config;

			public PacksForCurrency(List<ShopConfig.PackForCurrency> config)
			{
				this.config = config;
			}

			public override int ElementCount
			{
				get
				{
					return config.Count;
				}
			}

			public override int GetDiscountByIndex(int index)
			{
				// Packs bought with in-game currency carry no discount.
				return 0;
			}

			public QuestReward GetCostByIndex(int index)
			{
				return config[index].Cost;
			}

			public override QuestReward GetRewardByIndex(int index)
			{
				return config[index].Reward;
			}
		}

		public class CoinPacksForCurrency : PacksForCurrency
		{
			public CoinPacksForCurrency(List<ShopConfig.PackForCurrency> config) : base(config)
			{
			}

			public override ShopPack PackType
			{
				get
				{
					return ShopPack.CoinsForCurrency;
				}
			}
		}

		public class BoxPacksForCurrency : PacksForCurrency
		{
			public BoxPacksForCurrency(List<ShopConfig.PackForCurrency> config) : base(config)
			{
			}

			public override ShopPack PackType
			{
				get
				{
					return ShopPack.BoxesForCurrency;
				}
			}
		}

		public class SupplyPacksForIAP : IAPPacks
		{
			public SupplyPacksForIAP()
			{
				// Fills the static Rewards list with Shop_Box1 counts 1, 4, 10 and 25, lined up by
				// index with BundleDiscountArray, so index 2 means 10 boxes at discount -33.
				foreach (var supplyCount in new[] { 1, 4, 10, 25 })
				{
					QuestReward reward = new QuestReward();
					reward.Packs[Shop.Box.Shop_Box1] = supplyCount;
					Rewards.Add(reward);
				}
			}

			private static readonly List<QuestReward> Rewards = new List<QuestReward>();

			private static readonly int[] BundleDiscountArray = new int[] { 0, -25, -33, -40 };

			public override int ElementCount
			{
				get
				{
					return 4;
				}
			}

			public override ProductId FirstProductId
			{
				get
				{
					return ProductId.SupplyPack1;
				}
			}

			public override ShopPack PackType
			{
				get
				{
					return ShopPack.Supply;
				}
			}

			public override int GetDiscountByIndex(int index)
			{
				return BundleDiscountArray[index];
			}

			public override QuestReward GetRewardByIndex(int index)
			{
				// Returns the stored list entry itself, so every caller asking for this index gets
				// the same object.
				return Rewards[index];
			}
		}

		public class LegendaryBoxesForIAP : IAPPacks
		{
			private List<ShopConfig.IapLegendaryBoxes> config;

			public LegendaryBoxesForIAP(List<ShopConfig.IapLegendaryBoxes> config)
			{
				// Throws unless the config has exactly four entries, matching ElementCount and the
				// four consecutive product ids.
				if (config.Count != ElementCount) { throw new System.Exception(); }
				this.config = config;
			}

			public override int ElementCount
			{
				get
				{
					return 4;
				}
			}

			public override ProductId FirstProductId
			{
				get
				{
					return ProductId.LegendaryBoxes1;
				}
			}

			public override ShopPack PackType
			{
				get
				{
					return ShopPack.LegendaryBoxes;
				}
			}

			public override int GetDiscountByIndex(int index)
			{
				return config[index].Discount;
			}

			public override QuestReward GetRewardByIndex(int index)
			{
				// Builds a new reward on each call, using the box count from the config.
				return new QuestReward
				{
					Packs =
					{
						[Shop.Box.LegBox] = config[index].BoxCount,
					},
				};
			}
		}

		public class CoinPacksForIAP : IAPPacks
		{
			private static readonly int[] BundleDiscountArray = new int[] { 0, -25, -33, -40 };
			public CoinPacksForIAP()
			{
			}

			public override int ElementCount
			{
				get
				{
					return 4;
				}
			}

			public override ProductId FirstProductId
			{
				get
				{
					return ProductId.CoinPack1;
				}
			}

			public override ShopPack PackType
			{
				get
				{
					return ShopPack.Coins;
				}
			}

			public override int GetDiscountByIndex(int index)
			{
				return BundleDiscountArray[index];
			}

			public override QuestReward GetRewardByIndex(int index)
			{
				// The coin amount comes from Shop.Instance at call time rather than from this
				// class.
				return new QuestReward
				{
					Currencies=
					{
						[InGameCurrencies.Coins] = Shop.Instance.GetCoinPackAmount(index),
					}
				};
			}
		}

		public static bool TrySpendCurrency(QuestReward currency, bool allowShowCurrencyMenu = true, bool allowSpend = true)
		{
			// A balance equal to the cost passes this check.
			if (MoneyManager.Instance.CurrencyAmount(currency.CurrencyType) < currency.CurrencyAmount)
			{
				if (allowShowCurrencyMenu)
				{
					// The currencies menu opens initialized with the requested cost.
					MenuManager.Instance.Present<CurrenciesMenu>(
						(m) => { m.Init(currency); },
						MenuManager.PresentMenuOptions.None);
				}
				return false;
			}
			// With allowSpend false, the call only checks affordability and returns true without
			// deducting anything.
			if (allowSpend)
			{
				MoneyManager.Instance.RemoveCurrency(currency.CurrencyType, currency.CurrencyAmount);
			}
			return true;
		}
	}
}
