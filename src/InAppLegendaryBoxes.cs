/*
 * Legendary box product whose successful purchase passes its product id to the shop's legendary
 * box grant.
 */
namespace Billing
{
	public class InAppLegendaryBoxes: InApp
	{
		public InAppLegendaryBoxes(ProductId id, string shopProductId): base(id, shopProductId)
		{
		}

		public override void PurchaseSuccessful()
		{
			global::Shop.Instance.BuyLegendaryBoxesForIAP(this.ProductId);
		}
	}
}
