/*
 * Wraps another ILoader and records the default each LoadItem call was given into the Defaults
 * JObject, keyed by item name, while still returning the wrapped loader's result. Running a load
 * pass through it thus collects a flat map of item names to their defaults. LoadFromStorage and
 * subtree calls throw, so only flat item names can be collected.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SaveGame {

	public class SaveGameDefaultsCollector : ILoader {
		ILoader baseLoader;


		public SaveGameDefaultsCollector(ILoader baseLoader) {
			this.baseLoader = baseLoader;
			Defaults = new JObject();
		}

		public int LoaderVersion {
			get {
				return 0;
			}
		}

		public int LoadedVersion {
			get {
				return 0;
			}
		}

		public JObject Defaults {
			get;
			private set;
		}

		public bool LoadItem(string itemName, out int value, int defaultValue) {
			// A repeated item name overwrites the earlier entry, so the last default given wins.
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out DateTime value, DateTime defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out TimeSpan value, TimeSpan defaultValue) {
			// TimeSpan is recorded as its tick count, a long, not as the TimeSpan; one second is
			// stored as 10000000.
			Defaults[itemName] = defaultValue.Ticks;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out float value, float defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out bool value, bool defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out long value, long defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out ulong value, ulong defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out string value, string defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out JObject value, JObject defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadItem(string itemName, out JArray value, JArray defaultValue) {
			Defaults[itemName] = defaultValue;
			return baseLoader.LoadItem(itemName, out value, defaultValue);
		}

		public bool LoadFromStorage() {
			// Throws rather than forwarding; reading from storage is left to the wrapped loader.
			throw new InvalidOperationException();
		}

		public void EnterSubtree(string itemName, int arrayElement = -1) {
			// Throws, so any OnLoad that enters a subtree fails while run through this collector.
			throw new InvalidOperationException();
		}

		public void LeaveSubtree() {
			throw new InvalidOperationException();
		}
	}
}
