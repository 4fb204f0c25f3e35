using System;

namespace Billing
{
	/// <summary>
	/// Checks a Google Play purchase with the validation server before the store reports it.
	/// </summary>
	public interface IAndroidStoreValidator
	{
		void AddNewTransaction(string transactionId, string product, string token, string payload,
			string originalJson, string signature, Action<bool, bool> callback);
	}
}
