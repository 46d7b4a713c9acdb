/*
 * Acts as an ILoader with no stored data: each LoadItem reports false and yields a default,
 * LoadFromStorage reports success, and subtree calls do nothing.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SaveGame {

	public class SaveGameDefaultLoader : ILoader {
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

		public bool LoadItem(string itemName, out int value, int defaultValue) {
			// Each scalar overload hands back defaultValue unchanged; false tells the caller
			// nothing was found.
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out DateTime value, DateTime defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out TimeSpan value, TimeSpan defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out float value, float defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out bool value, bool defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out long value, long defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out ulong value, ulong defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out string value, string defaultValue) {
			value = defaultValue;
			return false;
		}

		public bool LoadItem(string itemName, out JObject value, JObject defaultValue) {
			// Unlike the scalar overloads, the JSON ones ignore defaultValue and give a fresh
			// empty container, so a caller gets a non-null object even when its default is null.
			value = new JObject();
			return false;
		}

		public bool LoadItem(string itemName, out JArray value, JArray defaultValue) {
			value = new JArray();
			return false;
		}

		/// <summary>
		/// Reports success although nothing is read.
		/// </summary>
		public bool LoadFromStorage() {
			return true;
		}

		public void EnterSubtree(string itemName, int arrayElement = -1) {
		}

		public void LeaveSubtree() {
		}
	}
}
