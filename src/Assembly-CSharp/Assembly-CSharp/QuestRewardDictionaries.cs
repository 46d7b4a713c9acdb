using System.Collections.Generic;

// Sums and multiples of the counted parts of a reward (currencies, items, car parts, packs, buffs).
public partial class QuestReward
{
	// A new dictionary with the counts of both; keys in either appear once. A null one counts as empty.
	private static TDictionary MergeDictionaries<TDictionary, TKey>(TDictionary first, TDictionary second)
		where TDictionary : IDictionary<TKey, int>, new()
	{
		var result = new TDictionary();
		AddCounts<TDictionary, TKey>(result, first, 1);
		AddCounts<TDictionary, TKey>(result, second, 1);
		return result;
	}

	// A new dictionary with every count multiplied.
	private static TDictionary MultiplyDictionary<TDictionary, TKey>(TDictionary source, int multiplier)
		where TDictionary : IDictionary<TKey, int>, new()
	{
		var result = new TDictionary();
		AddCounts<TDictionary, TKey>(result, source, multiplier);
		return result;
	}

	private static void AddCounts<TDictionary, TKey>(TDictionary target, TDictionary source, int multiplier)
		where TDictionary : IDictionary<TKey, int>
	{
		if (source == null)
		{
			return;
		}

		foreach (KeyValuePair<TKey, int> pair in source)
		{
			int count;
			target.TryGetValue(pair.Key, out count);
			target[pair.Key] = count + pair.Value * multiplier;
		}
	}
}
