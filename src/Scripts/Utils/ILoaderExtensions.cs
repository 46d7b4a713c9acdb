/*
 * Adds return-value forms of ILoader.LoadItem for each supported type, so a caller can load with a
 * default in one expression instead of declaring an out variable. Each overload forwards the name
 * and default to the out-parameter method, returns whatever that method wrote, and discards its
 * bool result, so found and not-found cases look the same here.
 */
using Newtonsoft.Json.Linq;
using SaveGame;
using System;

public static class ILoaderExtensions {
	/// <summary>
	/// The type of defaultValue picks the overload: 0 gives int, 0L long and false bool, as
	/// Migration.OnLoad relies on.
	/// </summary>
	public static int LoadItem(this ILoader loader, string itemName, int defaultValue) {
		int value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static DateTime LoadItem(this ILoader loader, string itemName, DateTime defaultValue) {
		DateTime value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static TimeSpan LoadItem(this ILoader loader, string itemName, TimeSpan defaultValue) {
		TimeSpan value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static float LoadItem(this ILoader loader, string itemName, float defaultValue) {
		float value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static bool LoadItem(this ILoader loader, string itemName, bool defaultValue) {
		bool value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static long LoadItem(this ILoader loader, string itemName, long defaultValue) {
		long value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static ulong LoadItem(this ILoader loader, string itemName, ulong defaultValue) {
		ulong value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static string LoadItem(this ILoader loader, string itemName, string defaultValue) {
		string value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	/// <summary>
	/// For JObject and JArray the result depends on the loader; SaveGameDefaultLoader, for one,
	/// returns a new empty container rather than defaultValue.
	/// </summary>
	public static JObject LoadItem(this ILoader loader, string itemName, JObject defaultValue) {
		JObject value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static JArray LoadItem(this ILoader loader, string itemName, JArray defaultValue) {
		JArray value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}
}
