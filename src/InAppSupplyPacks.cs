/*
 * Supply pack product whose successful purchase passes its product id to BuyShoxBox1PackForIAP on
 * the shop.
 */
namespace Billing
{
	public class InAppSupplyPacks: InApp
	{
		public InAppSupplyPacks(ProductId id, string shopProductId): base(id, shopProductId)
		{
		}

		public override void PurchaseSuccessful()
		{
			global::Shop.Instance.BuyShoxBox1PackForIAP(this.ProductId);
		}
	}
}
