/*
 * Picks one drop at random from count candidates, weighted by weightFunc.
 */
using System;
using UnityEngine;
using DG.Tweening;

public static class DropManager
{
	public static TDropType GenerateDrop<TDropType>(int count, Func<int, TDropType> dropFunc, Func<int, int> weightFunc)
	{
		if (count == 0)
		{
			return default(TDropType);
		}

		int totalWeight = 0;
		for (int i = 0; i < count; i++)
		{
			totalWeight += weightFunc(i);
		}

		// The roll lies in [0, totalWeight), so weights 1 and 3 map roll 0 to index 0 and rolls 1
		// to 3 to index 1. weightFunc runs twice per index and must return the same value both
		// times. A zero total rolls 0 and falls through to the last index.
		int roll = UnityEngine.Random.Range(0, totalWeight);

		int currentWeight = 0;
		for (int i = 0; i < count; i++)
		{
			currentWeight += weightFunc(i);
			if (roll < currentWeight)
			{
				return dropFunc(i);
			}
		}

		return dropFunc(count - 1);
	}
}
