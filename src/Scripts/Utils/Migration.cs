/*
 * Works out once per run how many packs to give back to a player carried over from an older save
 * layout, and carries that figure through the save system. ReadData must run first: it checks for
 * the newer Cognito sync file and, only when that is absent, reads the user id from the older
 * SQLite cache and looks it up in a packed resource list. OnSave and OnLoad throw until ReadData
 * has run; ClaimPacks grants the packs through Shop and zeroes the count.
 */
using Amazon.CognitoSync.SyncManager;
using Amazon.CognitoSync.SyncManager.Internal;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json.Linq;
using SaveGame;
using System;
using System.IO;
using UnityEngine;


public class Migration : ISaveable {
	const string CognitoFilenamePre110 = "aws_cognito_cache.db";
	const string CognitoFilenameSince110 = "aws_cognito_sync.db";
	public const uint PacksFileXorKey = 0x235C5CF4;

	static Migration instance = new Migration();

	/// <summary>
	/// Set before any lookup, so later ReadData calls return at once even when the lookup found
	/// nothing.
	/// </summary>
	bool didReadData;


	Migration() {
	}

	public static Migration Instance {
		get { return instance; }
	}

	public bool IsCognitoSave110Exists {
		get;
		private set;
	}

	public string UserIdPre110 {
		get;
		private set;
	}

	public int PacksToRefund {
		get;
		private set;
	}

	public bool IsPayingUser {
		get;
		private set;
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer) {
		if (!didReadData) {
			throw new System.InvalidOperationException();
		}

		// Written only while a refund is pending, so a claimed or zero count is never sent to the
		// server.
		if (PacksToRefund != 0) {
			saverServer.SaveItem("Migration.PacksToRefund", PacksToRefund);
			saverServer.SaveItem("Migration.IsPayingUser", IsPayingUser);
		}
	}

	void ISaveable.CleanupBeforeOnLoad() {
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer) {
		if (!didReadData) {
			throw new System.InvalidOperationException();
		}

		// Only when the newer sync file exists does the server copy replace what ReadData found;
		// otherwise the ReadData values stay.
		if (IsCognitoSave110Exists) {
			PacksToRefund = loaderServer.LoadItem("Migration.PacksToRefund", 0);
			if (PacksToRefund != 0) {
				IsPayingUser = loaderServer.LoadItem("Migration.IsPayingUser", false);
			} else {
				IsPayingUser = false; // to be safe
			}
		}
	}

	public void ReadData() {
		if (didReadData) {
			return;
		}

		didReadData = true;

		IsCognitoSave110Exists = CheckCognitoSave110Exists();

		// skip other if migration from 1.1.0 done
		if (IsCognitoSave110Exists) {
			return;
		}

		UserIdPre110 = GetUserIdPre110();
		if (string.IsNullOrEmpty(UserIdPre110)) {
			return;
		}

		int pc = GetPacksCountToRefund(UserIdPre110);
		// Example: a listed count of 3 gives IsPayingUser true and 3 packs; an id missing from the
		// list gives 0, so false and 1 pack.
		IsPayingUser = pc != 0; // found

		PacksToRefund = (pc != 0) ? pc : 1; // pc or default 1

		UnityEngine.Debug.LogFormat("UserId {0}, will refund {1} packs", UserIdPre110, PacksToRefund);
	}

	public void ClaimPacks() {
		// Throws when nothing is pending, so callers check PacksToRefund first.
		if (PacksToRefund == 0) {
			throw new System.InvalidOperationException();
		}

		Shop.Instance.AddUnopenedPack("shop_box1", PacksToRefund);
		PacksToRefund = 0;
	}

	bool CheckCognitoSave110Exists() {
		string path = Path.Combine(Application.persistentDataPath, CognitoFilenameSince110);
		return File.Exists(path);
	}

	string GetUserIdPre110() {
		// Returns null when the database, the record, valid JSON or a string user id entry is
		// missing.
		using (var lsr = new SQLiteLocalStorageReader(CognitoFilenamePre110)) {
			if (!lsr.DatabaseExists) {
				UnityEngine.Debug.Log("database not found");
				return null; // not exists
			}

			Record record = lsr.GetRecord("unknown", "prilevio", "json");
			if (record == null) {
				return null;
			}

			JObject json;
			try {
				json = JObject.Parse(record.Value);
			} catch (System.Exception e) {
				UnityEngine.Debug.LogWarning(e);
				return null;
			}

			JToken userIdToken;
			if (!(json.TryGetValue("SyncManager.userId", out userIdToken) && userIdToken.Type == JTokenType.String)) {
				UnityEngine.Debug.LogWarning("failed to get token");
				return null;
			}

			string id = userIdToken.ToString();
			return id;
		}
	}

	int GetPacksCountToRefund(string userIdToFind) {
		TextAsset text = Resources.Load<TextAsset>("Migration/packs");
		int count = 0;
		try {
			// The resource bytes are decrypted with PacksFileXorKey, gunzipped and read as lines
			// of the form userId,count; the gzip stream leaves crs open and crs is closed by its
			// own using.
			using (var ms = new MemoryStream(text.bytes))
			using (Stream crs = new Crypt.CryptStream(ms, Crypt.CryptMode.Decrypt, PacksFileXorKey))
			using (var gzip = new GZipInputStream(crs) { IsStreamOwner = false })
			using (TextReader reader = new StreamReader(gzip)) {
				// Stops at the first empty or malformed line or unparsable count, and keeps
				// scanning after a match, so the last matching line wins; a failed parse leaves
				// count at 0.
				while (true) {
					string line = reader.ReadLine();
					if (string.IsNullOrEmpty(line)) {
						break;
					}

					string[] split = line.Split(',');
					if (split.Length != 2) {
						break;
					}

					string userId = split[0];
					if (!userIdToFind.Equals(userId, System.StringComparison.Ordinal)) {
						continue;
					}

					if (!int.TryParse(split[1], out count)) {
						break;
					}
				}
			}
		} catch (System.Exception e) {
			// Read errors are only logged; count keeps whatever was parsed before the failure.
			UnityEngine.Debug.LogWarning(string.Format("FAILED to read file {0}\n{1}", "Migration/packs", e));
		}

		Resources.UnloadAsset(text);
		return count;
	}

	public void ClearUserIdPre110() {
		UserIdPre110 = null;
	}

	public enum ClaimMode {
		PayingUser,
		NonPayingUser,
	}
}
