/*
 * Each overload names its dictionary type and passes the work to one generic helper. That helper
 * builds a new dictionary of the same type, so the new() constraint is required.
 */
using System.Collections.Generic;

// The counts of two rewards added up, and a reward's counts multiplied.
public partial class QuestReward
{
	private static InGameCurrenciesList MergeDictionaries(InGameCurrenciesList d1, InGameCurrenciesList d2)
	{
		return Merge<InGameCurrenciesList, InGameCurrencies>(d1, d2);
	}

	private static Dictionary<TKey, int> MergeDictionaries<TKey>(Dictionary<TKey, int> d1, Dictionary<TKey, int> d2)
	{
		return Merge<Dictionary<TKey, int>, TKey>(d1, d2);
	}

	private static SortedDictionary<TKey, int> MergeDictionaries<TKey>(SortedDictionary<TKey, int> d1, SortedDictionary<TKey, int> d2)
	{
		return Merge<SortedDictionary<TKey, int>, TKey>(d1, d2);
	}

	private static InGameCurrenciesList MultiplyDictionary(InGameCurrenciesList d, int multiplier)
	{
		return Multiply<InGameCurrenciesList, InGameCurrencies>(d, multiplier);
	}

	private static Dictionary<TKey, int> MultiplyDictionary<TKey>(Dictionary<TKey, int> d, int multiplier)
	{
		return Multiply<Dictionary<TKey, int>, TKey>(d, multiplier);
	}

	private static SortedDictionary<TKey, int> MultiplyDictionary<TKey>(SortedDictionary<TKey, int> d, int multiplier)
	{
		return Multiply<SortedDictionary<TKey, int>, TKey>(d, multiplier);
	}

	/// <summary>
	/// Neither input changes, and keys present in both add up: {A:2,B:1} and {B:3,C:4} give
	/// {A:2,B:4,C:4}.
	/// </summary>
	private static TDictionary Merge<TDictionary, TKey>(TDictionary d1, TDictionary d2) where TDictionary : IDictionary<TKey, int>, new()
	{
		var result = new TDictionary();
		foreach (var pair in d1)
			result[pair.Key] = pair.Value;

		foreach (var pair in d2)
		{
			int value;
			// A missing key leaves value at 0, so the incoming count is taken as is.
			result.TryGetValue(pair.Key, out value);
			result[pair.Key] = value + pair.Value;
		}

		return result;
	}

	private static TDictionary Multiply<TDictionary, TKey>(TDictionary d, int multiplier) where TDictionary : IDictionary<TKey, int>, new()
	{
		var result = new TDictionary();
		// A multiplier of 0 keeps every key with a count of 0. In an unchecked context, a large
		// product wraps around.
		foreach (var pair in d)
			result[pair.Key] = pair.Value * multiplier;

		return result;
	}
}
