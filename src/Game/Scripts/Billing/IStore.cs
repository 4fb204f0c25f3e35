/*
 * Callers subscribe to the three events, then call the abstract requests. Subclasses report
 * prices, purchases and the end of a restore through the protected Raise methods.
 */
using System;

namespace Billing
{
	/// <summary>
	/// A platform store: prices, payments and restoring, reported through events.
	/// </summary>
	public abstract class IStore : IDisposable
	{
		/// <summary>
		/// Empty delegates as defaults let the Raise methods fire with no subscriber and no null
		/// check.
		/// </summary>
		public event Action<string, string, double> ProductInfoReceived = delegate { };
		public event Action<string, string> ItemPurchased = delegate { };
		public event Action RestorePurchasesFinished = delegate { };

		public abstract void Dispose();

		public abstract void RequestPrices(string[] ids, bool[] consumableTypes);

		public abstract void CancelRequestPrices();

		public abstract bool CanMakePayments();

		public abstract void RequestPayment(string productId);

		public abstract void FinalizeSuccessfulPayment(string productId, string transactionId);

		public abstract bool CanRestorePurchases();

		public abstract void RestorePurchases();

		/// <summary>
		/// C# lets only the declaring class invoke an event, so derived stores raise them through
		/// these wrappers.
		/// </summary>
		protected void RaiseProductInfoReceived(string shopProductId, string currencyCode, double price)
		{
			ProductInfoReceived(shopProductId, currencyCode, price);
		}

		protected void RaiseItemPurchased(string shopProductId, string transactionId)
		{
			ItemPurchased(shopProductId, transactionId);
		}

		protected void RaiseRestorePurchasesFinished()
		{
			RestorePurchasesFinished();
		}
	}
}
