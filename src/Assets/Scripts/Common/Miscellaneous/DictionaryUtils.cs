/*
 * Compares two dictionaries by content. They match when counts agree and each key of the first is
 * found in the second with a value the comparer deems equal; the default comparer is used when
 * none is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class DictionaryUtils
{
    public static bool DictionaryEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
    {
        return DictionaryEqual(first, second, null);
    }

    public static bool DictionaryEqual<TKey, TValue>(
        this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second,
        IEqualityComparer<TValue> valueComparer)
    {
        // The same instance, or both null, counts as equal.
        if (first == second)
        {
            return true;
        }

        if (null == first || null == second)
        {
            return false;
        }

        // With equal counts, finding every key of first in second means no key of second is left
        // unmatched.
        if (first.Count != second.Count)
        {
            return false;
        }

        valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;

        foreach (var kvp in first)
        {
            TValue secondValue;
            if (!second.TryGetValue(kvp.Key, out secondValue))
            {
                return false;
            }

            if (!valueComparer.Equals(kvp.Value, secondValue))
            {
                return false;
            }
        }

        return true;
    }
}
