/*
 * Extension methods compare two dictionaries by contents. They match when their counts are equal
 * and each key of the first maps in the second to an equal value, using an optional value comparer
 * that falls back to default equality.
 */
using System.Collections.Generic;

public static class DictionaryUtils
{
    public static bool DictionaryEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
    {
        return first.DictionaryEqual(second, null);
    }

    public static bool DictionaryEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second, IEqualityComparer<TValue> valueComparer)
    {
        // The same reference, or both null, counts as equal.
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        // Equal counts, plus every key of the first being found in the second, mean the two key
        // sets match.
        if (first.Count != second.Count)
        {
            return false;
        }
        valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
        foreach (KeyValuePair<TKey, TValue> item in first)
        {
            if (!second.TryGetValue(item.Key, out var value))
            {
                return false;
            }
            if (!valueComparer.Equals(item.Value, value))
            {
                return false;
            }
        }
        return true;
    }
}
