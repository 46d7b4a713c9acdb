// Stand-in for UnityEngine.Random (Unity engine): seedable random numbers with Unity's Range semantics.
using System;

namespace UnityEngine
{
	public static class Random
	{
		// UNITY_RANDOM_SEED (an integer) makes a run repeatable; otherwise the seed comes from the clock.
		private static System.Random rng = CreateDefault();

		private static System.Random CreateDefault()
		{
			string seed = Environment.GetEnvironmentVariable("UNITY_RANDOM_SEED");
			int value;
			if (!string.IsNullOrEmpty(seed) && int.TryParse(seed, out value))
				return new System.Random(value);
			return new System.Random();
		}

		/// <summary>
		/// A seed gives other numbers than in Unity, whose generator differs.
		/// </summary>
		public static void InitState(int seed) { rng = new System.Random(seed); }

		// A float in [0, 1], both ends included.
		private static float Value01() { return rng.Next(0, (1 << 24) + 1) / (float)(1 << 24); }

		// Min inclusive, max inclusive.
		public static float Range(float min, float max) { return min + (max - min) * Value01(); }

		// Min inclusive, max exclusive (min itself when they are equal).
		public static int Range(int min, int max)
		{
			if (min < max)
				return min + rng.Next(max - min);
			if (min > max)
				return min - rng.Next(min - max);
			return min;
		}
	}
}
