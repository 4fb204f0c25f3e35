/*
 * Sells a shop bundle through the store. The static table maps each bundle ProductId to its Shop
 * bundle type, and the constructor resolves that type once. A completed purchase hands the type
 * and both ids to Shop.BuyShopBundle. Bundles are never consumable.
 */
using System.Collections.Generic;

namespace Billing
{
	public class InAppShopBundle : InApp
	{
		/// <summary>
		/// The constructor reads this table. A ProductId missing here makes the constructor throw
		/// KeyNotFoundException, so every bundle product needs an entry.
		/// </summary>
		public static readonly Dictionary<ProductId, Shop.ShopBundleType> BundlesProductIds = new Dictionary<ProductId, Shop.ShopBundleType>
		{
			{ ProductId.StarterPack, Shop.ShopBundleType.Starter },
			{ ProductId.SwatShopBundle, Shop.ShopBundleType.Swat },
			{ ProductId.CircusShopBundle, Shop.ShopBundleType.Circus },
			{ ProductId.CoinsShopBundle1, Shop.ShopBundleType.CoinsBundle1 },
			{ ProductId.CoinsShopBundle2, Shop.ShopBundleType.CoinsBundle2 },
			{ ProductId.CoinsShopBundle3, Shop.ShopBundleType.CoinsBundle3 },
			{ ProductId.CoinsShopBundle4, Shop.ShopBundleType.CoinsBundle4 },
			{ ProductId.CoinsShopBundle5, Shop.ShopBundleType.CoinsBundle5 },
			{ ProductId.PremShopBundle1, Shop.ShopBundleType.PremBundle1 },
			{ ProductId.PremShopBundle2, Shop.ShopBundleType.PremBundle2 },
			{ ProductId.PremShopBundle3, Shop.ShopBundleType.PremBundle3 },
			{ ProductId.PremShopBundle4, Shop.ShopBundleType.PremBundle4 },
			{ ProductId.PremShopBundle5, Shop.ShopBundleType.PremBundle5 },
			{ ProductId.SpecopsShopBundle, Shop.ShopBundleType.Specops },
			{ ProductId.HeistShopBundle, Shop.ShopBundleType.Heist },
			{ ProductId.StarterPackSale, Shop.ShopBundleType.StarterSale },
			{ ProductId.Agent, Shop.ShopBundleType.Agent },
		};

		private Shop.ShopBundleType bundleType;

		public InAppShopBundle(ProductId id, string shopProductId) : base(id, shopProductId)
		{
			bundleType = BundlesProductIds[id];
		}

		/// <summary>
		/// Overrides the base default of true.
		/// </summary>
		public override bool IsConsumable
		{
			get { return false; }
		}

		/// <summary>
		/// Granting the bundle is left to Shop; this class only passes along both ids.
		/// </summary>
		public override void PurchaseSuccessful()
		{
			Shop.Instance.BuyShopBundle(bundleType, ProductId, ShopProductId);
		}
	}
}
