/*
 * Checks whether the player can afford a single-currency price held in a QuestReward and, if
 * allowed, deducts it. It throws unless exactly one currency has a positive amount. A shortfall
 * shows a localized warning keyed by the currency name and returns false without spending. Passing
 * allowSpend false makes it an affordability check only.
 */
using System;
using System.Linq;

public static class ShopUtils
{
	public static bool TrySpendCurrency(QuestReward currency, bool allowSpend = true)
	{
		int totalAmounts = currency.Currencies.Values.Count(amount => amount > 0);
		if (totalAmounts != 1)
		{
			throw new Exception($"Must spend 1 currency type, but found: {totalAmounts}");
		}

		var missingAmount = currency.CurrencyAmount - MoneyManager.Instance.CurrencyAmount(currency.CurrencyType);

		if (missingAmount > 0)
		{
			var currencyType = currency.CurrencyType.ToString();
			var warningLocalizationKey = $"gui.warning.no.{currencyType}";
			WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get(warningLocalizationKey));
			return false;
		}
			
		if (allowSpend)
		{
			MoneyManager.Instance.RemoveCurrency(currency.CurrencyType, currency.CurrencyAmount);
		}
		return true;
	}
}
