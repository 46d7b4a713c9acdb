//Forked from UnityEngine.UI.ListPool<T>

using System.Collections.Generic;
using UnityEngine.Events;
using System;
// ReSharper disable UnusedTypeParameter
// ReSharper disable TypeParameterCanBeVariant

namespace PRILEVIO.UnityEngine.UI
{
	internal static class ListPool<T>
	{
		// Object pool to avoid allocations.
		private static readonly ObjectPool<List<T>> Pool = new ObjectPool<List<T>>(null, l => l.Clear());

		public static List<T> Get()
		{
			return Pool.Get();
		}

		public static void Release(List<T> toRelease)
		{
			Pool.Release(toRelease);
		}
	}
}
