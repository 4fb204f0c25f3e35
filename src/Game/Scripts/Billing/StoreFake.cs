using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Billing
{
	internal class StoreFake : IStore
	{
		/// <summary>
		/// The waiting time before receiving prices.
		/// </summary>
		private static readonly TimeSpan WaitingTimePrices = TimeSpan.FromSeconds(1);
		/// <summary>
		/// The waiting time before completing buy operation.
		/// </summary>
		private static readonly TimeSpan WaitingTimePurchase = TimeSpan.FromSeconds(1);

		/// <summary>
		/// The products.
		/// </summary>
		private List<InApp> products;

		/// <summary>
		/// Raised right before a fake purchase is completed.
		/// </summary>
		public event Action BeforeFakeItemPurchased = delegate { };

		#region Lifecycle

		/// <summary>
		/// Initializes a new instance of the <see cref="StoreFake"/> class.
		/// </summary>
		/// <param name="inApps">Products.</param>
		public StoreFake(List<InApp> inApps)
		{
			products = inApps;

			if(!string.IsNullOrEmpty(Settings.Instance.LocalSave.FailedIAPID))
			{
				// The id is passed by value, so clearing the saved field right after does not
				// affect the retry, which runs once.
				Game.Instance.StartCoroutine(CoRetryFailedPurchase(Settings.Instance.LocalSave.FailedIAPID));
				Settings.Instance.LocalSave.FailedIAPID = null;
			}
		}

		#region IDisposable

		public override void Dispose()
		{
		}

		#endregion

		#endregion

		#region Prices

		/// <summary>
		/// Requests the prices.
		/// </summary>
		/// <param name="ids">Identifiers.</param>
		/// <param name="consumableTypes">Consumable types flags.</param>
		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
			// The arguments are ignored; prices are reported for every product passed to the
			// constructor.
			Game.Instance.StartCoroutine(CoRequestPrices());
		}

		/// <summary>
		/// Waits the defined amount of time before receiving prices.
		/// </summary>
		/// <returns>The coroutine.</returns>
		private IEnumerator CoRequestPrices()
		{
			yield return new WaitForSeconds((float)WaitingTimePrices.TotalSeconds);
			PricesReceived();
		}

		/// <summary>
		/// Raises ProductInfoReceived event for each product.
		/// </summary>
		private void PricesReceived()
		{
			// Next(10) yields 0 to 9, so each price is 0.99 to 9.99, e.g. 3 gives 3.99.
			foreach (var product in products)
			{
				// Assigning demo localized currency and price.
				RaiseProductInfoReceived(product.ShopProductId, InAppMyLocalInApp.GetPlaceholderISO4217(), 
				                             staticRandom.Next(10) + 0.99);
			}
		}

		/// <summary>
		/// Cancels the request prices.
		/// </summary>
		public override void CancelRequestPrices()
		{
		}

		#endregion

		#region Paymnet

		/// <summary>
		/// Checks if can make purchases.
		/// </summary>
		/// <returns><c>true</c>, if can make payments was caned, <c>false</c> otherwise.</returns>
		public override bool CanMakePayments()
		{
			return true;
		}
		
		/// <summary>
		/// Requests purchase.
		/// </summary>
		/// <param name="productId">Product identifier.</param>
		public override void RequestPayment(string productId)
		{
			Game.Instance.StartCoroutine(CoRequestPayment(productId));
		}
		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
		}

		/// <summary>
		/// Waits between Purchases the defined amount of time before completing buy operation.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="productId">Product identifier.</param>
		private IEnumerator CoRequestPayment(string productId)
		{
			yield return new WaitForSeconds((float)WaitingTimePurchase.TotalSeconds);

			// Subscribers to BeforeFakeItemPurchased always run before ItemPurchased is raised for
			// the same product.
			BeforeFakeItemPurchased();
			OnItemPurchased(productId);
		}
		#endregion

		#region Restore

		/// <summary>
		/// Checks if can restore purchases.
		/// </summary>
		/// <returns><c>true</c>, if can restore purchases; <c>false</c> otherwise.</returns>
		public override bool CanRestorePurchases()
		{
			return true;
		}

		/// <summary>
		/// Restores purchases.
		/// </summary>
		public override void RestorePurchases()
		{
			Game.Instance.StartCoroutine(CoRestorePurchases());
		}

		/// <summary>
		/// Waits the defined amount of time before completing restore purchases operation.
		/// </summary>
		/// <returns>The coroutine.</returns>
		private IEnumerator CoRestorePurchases()
		{
			yield return new WaitForSeconds((float)WaitingTimePurchase.TotalSeconds);
			PurchasesRestored();
		}

		/// <summary>
		/// Rises ItemPurchased event for random non consumable inApps and RestorePurchasesFinished event.
		/// </summary>
		private void PurchasesRestored()
		{
			// The upper bound is exclusive, giving 1 to Count-1 draws; with one product it yields
			// 1, with none it throws.
			var count = staticRandom.Next(1, products.Count);

			for (var i = 0; i < count; ++i)
			{
				// Indices are drawn with replacement, so a product can be restored twice, and
				// drawing only consumables restores nothing.
				var index = staticRandom.Next(products.Count);

				if (!products[index].IsConsumable)
				{
					var productId = products[index].ShopProductId;
					// Restored items get an empty transaction id, unlike the random one given to
					// fresh purchases.
					RaiseItemPurchased(productId, string.Empty);
				}
			}

			RaiseRestorePurchasesFinished();
		}

		#endregion

		/// <summary>
		/// Raises ItemPurchased event.
		/// </summary>
		/// <param name="shopProductId">Shop product identifier.</param>
		private void OnItemPurchased(string shopProductId)
		{
			// The integer Range excludes its upper bound, so ids run 0 to int.MaxValue-1 and may
			// repeat.
			RaiseItemPurchased(shopProductId, UnityEngine.Random.Range(0, int.MaxValue).ToString());
		}

		private IEnumerator CoRetryFailedPurchase(string productId)
		{
			Debug.Log("StoreFake.CoRetryFailedPurchase, productId:" + productId);

			// waiting for the next frame
			yield return null;

			Debug.Log("StoreFake.CoRetryFailedPurchase, raising events");
			BeforeFakeItemPurchased();
			OnItemPurchased(productId);
		}

		private static System.Random staticRandom = new System.Random();
	}
}
