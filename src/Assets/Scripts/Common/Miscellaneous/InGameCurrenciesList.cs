/*
 * A sorted currency-to-amount list whose Clear, also run by the constructor, resets it to one zero
 * entry per currency in MoneyManager.AllCurrencies.
 */
using System.Collections.Generic;

public class InGameCurrenciesList: SortedList<InGameCurrencies, int>
{
	public InGameCurrenciesList()
	{
		Clear();
	}

	public new void Clear()
	{
		base.Clear();
		foreach (var currency in MoneyManager.AllCurrencies)
		{
			Add(currency, 0);
		}
	}
}
