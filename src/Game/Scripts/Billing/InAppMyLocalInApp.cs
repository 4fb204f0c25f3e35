using UnityEngine;

namespace Billing
{
	/// <summary>
	/// The store's test product: its price shows the player's local currency; buying it gives nothing.
	/// </summary>
	public class InAppMyLocalInApp : InApp
	{
		private const string PlaceholderISO4217 = "USD";

		public InAppMyLocalInApp(ProductId id, string shopProductId) : base(id, shopProductId)
		{
		}

		public static string GetPlaceholderISO4217()
		{
			return PlaceholderISO4217;
		}

		public override void PurchaseSuccessful()
		{
			Debug.Log("InAppMyLocalInApp.PurchaseSuccessful: " + ShopProductId);
		}
	}
}
