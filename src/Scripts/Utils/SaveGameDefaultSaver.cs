/*
 * Acts as an ISaver that discards everything: each SaveItem, SaveToStorage and subtree call has an
 * empty body and SaverVersion is 0, so code written against ISaver can run a full save pass
 * without producing any output.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SaveGame {
	public class SaveGameDefaultSaver : ISaver {
		public int SaverVersion {
			get {
				return 0;
			}
		}

		public void SaveItem(string itemName, int value) {
		}

		public void SaveItem(string itemName, DateTime value) {
		}

		public void SaveItem(string itemName, TimeSpan value) {
		}

		public void SaveItem(string itemName, float value) {
		}

		public void SaveItem(string itemName, bool value) {
		}

		public void SaveItem(string itemName, long value) {
		}

		public void SaveItem(string itemName, ulong value) {
		}

		public void SaveItem(string itemName, string value) {
		}

		public void SaveItem(string itemName, JObject value) {
		}

		public void SaveItem(string itemName, JArray value) {
		}

		public void SaveToStorage() {}

		public void EnterSubtree(string itemName, int arrayElement = -1) {
		}

		public void LeaveSubtree() {
		}
	}
}
