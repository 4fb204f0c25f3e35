/*
 * Maps value-pack product ids to shop bundle types, resolves the bundle type once when the in-app
 * product is built, and on purchase success passes that bundle and the product id to the shop.
 */
using System.Collections.Generic;

namespace Billing
{
	public class InAppValuePacks : InApp
	{
		public static readonly Dictionary<ProductId, Shop.ShopBundleType> ValuePacksProducrIds = new Dictionary<ProductId, Shop.ShopBundleType>
		{
			{ ProductId.ValuePack1, Shop.ShopBundleType.ValuePack1 },
			{ ProductId.ValuePack2, Shop.ShopBundleType.ValuePack2 },
			{ ProductId.ValuePack3, Shop.ShopBundleType.ValuePack3 },
			{ ProductId.ValuePack4, Shop.ShopBundleType.ValuePack4 },
		};

		private Shop.ShopBundleType valuePackType;

		public InAppValuePacks(ProductId id, string shopProductId) : base(id, shopProductId)
		{
			// The indexer throws KeyNotFoundException for any id outside the four mapped value
			// packs, so only those ids can build this class.
			valuePackType = ValuePacksProducrIds[id];
		}

		public override void PurchaseSuccessful()
		{
			Shop.Instance.BuyValuePackForIAP(valuePackType, ProductId);
		}
	}
}
