/*
 * Keeps the local save game in step with one Amazon Cognito dataset through a single static
 * instance. Init wires up login, save-load and quit events, and login changes call Synchronize.
 * Synchronize passes a chain of gates and a throttle, then hands AWSCognito callbacks that move
 * State through Stage1, Stage2 and Stage3 and end in Ok or Failed. The whole save travels as a
 * single "json" record, encrypted with CognitoXorKey in production. A remote save whose saver
 * version is above 14600 stops the sync and asks the player to update. needRetrySync,
 * isSwitchingIdentity and SaveGameService.IsServerModeSaveBlocked carry state across these
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Crypt;
using SaveGame;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amazon.CognitoSync.SyncManager;

/// <summary>
/// Note: Amazon SDK is limited at 25 records per dataset.
/// https://forums.aws.amazon.com/thread.jspa?threadID=97452
/// We should be careful about adding new keys and splitting the main record.
/// We can use another dataset, which is limited at 20
/// http://docs.aws.amazon.com/cognito/latest/developerguide/limits.html
/// </summary>
public class SyncManager : ISaveable
{
	/// <summary>
	/// The constructor is private, so the static instance is the only one. Local writes start
	/// disallowed, so Synchronize returns early until IsAllowedToWriteLocalOnSync is set.
	/// </summary>
	private SyncManager ()
	{
		IsAllowedToWriteLocalOnSync = false;
	}
	public static SyncManager Instance {
		get { return instance; }
	}
	/// <summary>
	/// Published through SyncStateChanged: Stage1 at sync start, Stage2 when the identity id
	/// arrives, Stage3 once remote records pass the version check, then Ok or Failed from
	/// OnSyncFinished.
	/// </summary>
	public enum SyncState
	{
		Idle,
		Stage1,
		Stage2,
		Stage3,
		Ok,
		Failed
	}
	/// <summary>
	/// Computed by GetLoginProvidersState, which never returns None; None is only the starting
	/// value of lastProviderState.
	/// </summary>
	public enum LoginProviderState
	{
		None,
		LoggedOut,
		LoggingIn,
		LoggedIn
	}
	/// <summary>
	/// Both events start with an empty handler, so they can be raised without a null check.
	/// </summary>
	public event Action<bool> UIBlockRequested = (a) => {};
	public event Action<SyncState> SyncStateChanged = (a) => {};
	const string SaverVersionKey = "saver.version";
	/// <summary>
	/// Minimum gap between non-forced syncs; a call inside this gap is deferred through
	/// CoEnqueueSync.
	/// </summary>
	readonly TimeSpan syncTimeInterval = TimeSpan.FromSeconds (10); // Cognito allows requests no faster than 5 seconds
	int loadedSaveGameVersion;
	string loadedAppVersion;
	public int LoadedSaveGameVersion { get { return loadedSaveGameVersion; } }
	public string LoadedAppVersion { get { return loadedAppVersion; } }
	public string UserId { get { return userId; } }
	public bool IsAllowedToWriteLocalOnSync { get; set; }
	public SyncState State { get; private set;}
	public bool DidFullSyncAtLeastOnce { get; set; }
	/// <summary>
	/// Maps a provider host to its access token. Only the Facebook entry is ever added or removed
	/// here. A non-empty map lets AllLoginProvidersReady pass without a Game Center id.
	/// </summary>
	Dictionary<string, string> loginProviders = new Dictionary<string, string>();
	string userId;
	bool isUIBlocked;
	AWSCognito cognito;
	/// <summary>
	/// Set by OnSwitchingIdentity and cleared at each sync start. It makes the switch handler act
	/// once per sync and makes OnRemoteRecordsReceived skip its own server save.
	/// </summary>
	bool isSwitchingIdentity;
	private Coroutine coEnqueueSync;
	/// <summary>
	/// Merge data keyed by Cognito identity id. SetLastSyncAccData fills it after successful syncs
	/// and OnConflict reads it. It is stored locally only when isAutoMergeEnabled is set.
	/// </summary>
	JObject lastSyncAccDataList = new JObject();
	/// <summary>
	/// Set while a retry is pending, either during a running sync or while a GPG token is being
	/// fetched. It makes Synchronize ignore every new call, and OnSyncFinished then starts one
	/// forced sync.
	/// </summary>
	bool needRetrySync;
	bool isAutoMergeEnabled;
	/// <summary>
	/// MinValue makes the wait negative, so the first non-forced sync is never throttled.
	/// </summary>
	DateTime lastSyncTime = DateTime.MinValue;
	LoginProviderState lastProviderState; // private state for values cache

	// Crypt key for Cognito data
	public const uint CognitoXorKey = 2959142365u;

	static readonly bool EncryptJsonInDebug = false;
	static SyncManager instance = new SyncManager ();

	/// <summary>
	/// Recomputed on every read; the log line fires only when the value differs from the previous
	/// read.
	/// </summary>
	public LoginProviderState LoginProvidersState {
		get {
			var newState = GetLoginProvidersState ();
			if (newState != lastProviderState) {
				Plugins.IOSLogger.Log ("LoginProvidersState changed to " + newState);
				lastProviderState = newState;
			}

			return newState;
		}
	}

	/// <summary>
	/// Null, empty or unparsable input yields an empty JObject, and parse errors are logged, so
	/// callers never receive null.
	/// </summary>
	static JObject GetJObjectFromJsonString (string json)
	{
		JObject root = null;

		if (!string.IsNullOrEmpty (json)) {
			try {
				root = JObject.Parse (json);
			} catch (Exception ex) {
				Debug.LogError (ex.ToString ());
			}
		}

		if (root == null) {
			root = new JObject ();
		}

		return root;
	}

	/// <summary>
	/// Outside production, a value starting with '{' is read as plain JSON, which matches what
	/// SaveToDataset writes when EncryptJsonInDebug is false. Any other value is decrypted with
	/// CognitoXorKey. Reading Value[0] needs a non-empty value.
	/// </summary>
	static JObject GetJsonRoot (Record record)
	{
		string recordValueJson;
		if (!Game.IsProduction && record.Value [0] == '{') {
			recordValueJson = record.Value;
		} else {
			recordValueJson = Crypt.CryptUtils.DecryptString (record.Value, CognitoXorKey);
		}

		var root = GetJObjectFromJsonString (recordValueJson);
		return root;
	}

	/// <summary>
	/// Safe access to JObject.TryGetValue
	/// </summary>
	/// <returns><c>true</c> if key is found and value is integer</returns>
	static bool TryGetJsonValue (JObject root, string key, out int value, int defaultValue)
	{
		// A key that is present but holds another JSON type, such as the string "5", yields
		// defaultValue and false.
		JToken token;
		if (root.TryGetValue (key, out token) && token.Type == JTokenType.Integer) {
			value = (int)token;
			return true;
		} else {
			value = defaultValue;
			return false;
		}
	}

	static void ShowGameUpdateRequiredMessage (int remoteVersion)
	{
		// OK is wired to Game.Quit before the alert is shown, so pressing OK closes the game.
		NativeAlert.Instance.OKClicked += Game.Quit;
		NativeAlert.Instance.Show (string.Format (LocalizationManager.Instance.Get ("sync.gameUpdateRequired"), remoteVersion), null, null, false);
	}

	/// <summary>
	/// The leaderboard must already exist. InitCognito throws on a second call, so Init can run
	/// only once.
	/// </summary>
	public void Init ()
	{
		if (Leaderboards.LeaderboardService.Instance.Leaderboard == null) {
			throw new Exception ("Leaderboard is null");
		}

		Game.Instance.ApplicationQuitting += OnApplicationQuitting;
		InitCognito ();
		SaveGameService.Instance.Loaded += OnSaveGameLoaded;
		ConfigAndDateLoader.Instance.Loaded += OnGameLoaded;
	}

	void OnSaveGameLoaded ()
	{
		// An empty stored version is skipped. OnLoad defaults a missing version to the current
		// one, so only a save written by a different short app version logs an update.
		if (!Game.ApplicationVersionShort.Equals (loadedAppVersion) && !string.IsNullOrEmpty (loadedAppVersion)) {
			Analytics.Instance.LogEventGameUpdated (loadedAppVersion);
		}
	}

	/// <summary>
	/// Subscribes to Game Center and Facebook changes and calls each handler once right away, so
	/// the current login state triggers a sync.
	/// </summary>
	void OnGameLoaded ()
	{
		if (Leaderboards.LeaderboardService.Instance.IsGameCenter) {
			Leaderboards.LeaderboardService.Instance.AuthenticationChanged += OnGameCenterAuthenticationChanged;
			OnGameCenterAuthenticationChanged ();
		}
		FbLogin.Instance.SessionStateChanged += OnFbSessionStateChanged;
		OnFbSessionStateChanged (FbLogin.Instance.State);
	}

	/// <summary>
	/// Writes the saver version, the app version and userId into the server save after cognito's
	/// own data. OnLoad and the remote version checks read these values back.
	/// </summary>
	void ISaveable.OnSave (ISaver saverLocal, ISaver saverServer)
	{
		((ISaveable)cognito).OnSave (saverLocal, saverServer);
		if (isAutoMergeEnabled) {
			saverLocal.SaveItem ("SyncManager.lastSyncAccDataList", lastSyncAccDataList);
		}
		saverServer.SaveItem (SaverVersionKey, saverServer.SaverVersion);
		saverServer.SaveItem ("Application.version", Game.ApplicationVersionShort);
		saverServer.SaveItem ("SyncManager.userId", userId);
	}

	void ISaveable.CleanupBeforeOnLoad ()
	{
		((ISaveable)cognito).CleanupBeforeOnLoad ();
	}

	void ISaveable.OnLoad (ILoader loaderLocal, ILoader loaderServer)
	{
		((ISaveable)cognito).OnLoad (loaderLocal, loaderServer);
		if (isAutoMergeEnabled) {
			lastSyncAccDataList = loaderLocal.LoadItem ("SyncManager.lastSyncAccDataList", new JObject ());
		}
		// defaults for incompatible saves
		loadedSaveGameVersion = loaderServer.LoadItem (SaverVersionKey, 14600);
		loadedAppVersion = loaderServer.LoadItem ("Application.version", Game.ApplicationVersionShort);
		userId = loaderServer.LoadItem ("SyncManager.userId", string.Empty);
		// A missing userId is taken from Migration's older user id when no newer Cognito save
		// exists, and that id is cleared so it is used only once. Otherwise a fresh GUID is
		// generated.
		if (string.IsNullOrEmpty (userId)) {
			if (!Migration.Instance.IsCognitoSave110Exists && !string.IsNullOrEmpty (Migration.Instance.UserIdPre110)) {
				// we can not rely on newly generated UUID here, should migrate from 1.1.0+ if possible
				userId = Migration.Instance.UserIdPre110;
				Migration.Instance.ClearUserIdPre110 ();
			} else {
				userId = Guid.NewGuid ().ToString ();
			}
		}
	}

	void OnApplicationQuitting ()
	{
		cognito.Dispose ();
	}

	void OnGameCenterAuthenticationChanged ()
	{
		Synchronize (true);
	}

	/// <summary>
	/// Keeps the Facebook token in loginProviders matched to the session, then forces a sync for
	/// every state except LoggingIn.
	/// </summary>
	void OnFbSessionStateChanged (FbLogin.LoginState state)
	{
		if (state == FbLogin.LoginState.LoggedIn) {
			loginProviders ["graph.facebook.com"] = FbLogin.Instance.AccessToken;
		} else if (state == FbLogin.LoginState.LoggedOut) {
			loginProviders.Remove ("graph.facebook.com");
		}

		if (state != FbLogin.LoginState.LoggingIn) { // do not sync when fb just started logging in
			Synchronize (true);
		}
	}

	/// <summary>
	/// Each gate drops the request outright, except two cases that resume later: the GPG token
	/// fetch and the retry queued behind a running sync. force only bypasses the throttle and turns
	/// an in-progress skip into a queued retry.
	/// </summary>
	public void Synchronize (bool force = false)
	{
		if (Game.Instance.IsCrashed) {
			// we want to skip sync if the game is in a crashed state
			return;
		}
		if (needRetrySync) {
			// we want to avoid self events during a retry
			return;
		}
		if (!IsAllowedToWriteLocalOnSync) {
			Debug.Log ("SyncManager.Synchronize, !IsAllowedToWriteLocalOnSync");
			return;
		}
		if (!SaveGameService.Instance.IsLoaded) {
			Debug.Log ("SyncManager.Synchronize, SaveGameService is not loaded yet");
			return;
		}
		if (!AllLoginProvidersReady ()) {
			return;
		}
		if (!Settings.Instance.LocalSave.IsSyncOn) {
			Debug.Log ("SyncManager.Synchronize, disabled by Settings.IsSyncOn");
			return;
		}

		// Google Play Games needs an id token. Without a cached one, needRetrySync blocks other
		// calls until the async fetch either fails the sync or restarts it with force.
		Leaderboards.GooglePlayGames gpg = Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.GooglePlayGames;
		string gpgToken = gpg != null ? gpg.CachedLocalPlayerIdToken : string.Empty;
		if (string.IsNullOrEmpty (gpgToken) && gpg != null) {
			needRetrySync = true;
			gpg.GetIdToken((token)=>{
				needRetrySync = false;
				if (string.IsNullOrEmpty (token)) {
					OnSyncFinished (AWSCognito.SyncResult.Failed, null);
				} else {
					Synchronize (true);
				}
			});
			return;
		} 
		if (cognito.IsSyncInProgress) {
			if (force) {
				Debug.Log ("SyncManager.Synchronize, will retry sync after current sync completes");
				needRetrySync = true;
			} else {
				Debug.Log ("SyncManager.Synchronize, skipped because sync is in progress");
			}
			return;
		}
		if (!force) {
			var currTime = DateTime.UtcNow;
			// lastSyncTime should be less than or equal to now (may be manually changed in PlayerPrefs)
			var waitInterval = syncTimeInterval - (currTime - lastSyncTime);
			// Throttles only when 0 < wait <= interval. For example, a sync 4 s ago gives a wait
			// of 6 s and a deferred call after 6.1 s. A lastSyncTime in the future makes the wait
			// exceed the interval, so the sync runs at once.
			if (TimeSpan.Zero < waitInterval && waitInterval <= syncTimeInterval) {
				Debug.LogFormat ("SyncManager.Synchronize throttled, {0} sec remaining", waitInterval.TotalSeconds);
				// Only one deferred sync is queued; later throttled calls rely on it.
				if (coEnqueueSync == null) {
					coEnqueueSync = Game.Instance.StartCoroutine (CoEnqueueSync ((float)waitInterval.TotalSeconds + 0.1f));
				}
				return;
			}
		}
		Debug.Log ("SyncManager.Synchronize");
		// A sync that starts now makes any queued deferred sync redundant.
		if (coEnqueueSync != null) {
			Game.Instance.StopCoroutine (coEnqueueSync);
			coEnqueueSync = null;
		}

		RaiseStateChanged (SyncState.Stage1);
		// Cleared so that OnSwitchingIdentity can act once during this sync.
		isSwitchingIdentity = false;
		var syncRequestInfo = new AndroidSyncRequestInfo (Leaderboards.LeaderboardService.Instance.GameCenterPlayerId, gpgToken, FbLogin.Instance.UserId, FbLogin.Instance.AccessToken);
		// cognito runs the sync and reports back through these callbacks. OnSyncFinished throws
		// unless it is called on the main thread.
		cognito.Synchronize (
			syncRequestInfo,
			OnSwitchingIdentity,
			OnIdentityIdReceived,
			OnRemoteRecordsReceived,
			OnConflict,
			OnSyncFinished
		);
	}

	IEnumerator CoEnqueueSync (float delay)
	{
		// coEnqueueSync is cleared before Synchronize runs, so the throttle check can queue a new
		// deferral if needed.
		yield return new WaitForSeconds (delay);
		coEnqueueSync = null;
		Synchronize (false);
	}

	/// <summary>
	/// Picks a whole side instead of merging. A remote save with a newer saver version aborts.
	/// forceDownload of 1 or a higher remote IAP count downloads. A higher local count, or local
	/// purchases with no remote count, uploads. Failing those, 6 or fewer earned stars downloads;
	/// otherwise the player chooses. The second argument to onConflictResolved is true only for a
	/// download.
	/// </summary>
	void OnConflictResolutionByUser (MyDataset dataset, List<Amazon.CognitoSync.SyncManager.SyncConflict> conflicts, AWSCognito.OnDelayedSyncConflictResolved onConflictResolved)
	{
		var conflict = conflicts.Find (c => "json".Equals (c.Key, StringComparison.Ordinal));
		JObject remoteRoot = null;
		if (conflict != null) {
			int remoteSaverVersion = 0;
			remoteRoot = GetJsonRoot (conflict.RemoteRecord);
			if (TryGetJsonValue (remoteRoot, SaverVersionKey, out remoteSaverVersion, 0) && remoteSaverVersion > 14600) {
				ShowGameUpdateRequiredMessage (remoteSaverVersion);
				onConflictResolved (false, false);
				return;
			}
		}
		if (!IsAllowedToWriteLocalOnSync) {
			Debug.Log ("SyncManager.OnConflictResolutionByUser, !IsAllowedToWriteLocalOnSync");
			onConflictResolved (false, false);
			return;
		}
		Debug.Log ("SyncManager.OnConflictResolutionByUser");
		if (remoteRoot == null) {
			remoteRoot = GetJsonRoot (conflict.RemoteRecord);
		}
		int forceDownload = 0;
		TryGetJsonValue (remoteRoot, "forceDownload", out forceDownload, 0);

		int remoteIAPCount = 0;
		bool hasRemoteIAPCount = TryGetJsonValue (remoteRoot, "StoreService.BoughtIAPCount", out remoteIAPCount, 0);
		int localIAPCount = Billing.StoreService.Instance.BoughtIAPCount;

		bool useLocal = false;
		bool useRemote = false;
		// For example, remote 3 and local 1 downloads, while remote 2 and local 2 falls through to
		// the star check.
		if (forceDownload == 1) {
			Debug.Log ("SyncManager.OnConflictResolutionByUser, downloading because forceDownload == 1");
			useRemote = true;
		} else if (!hasRemoteIAPCount) {
			if (localIAPCount > 0) {
				Debug.Log ("SyncManager.OnConflictResolutionByUser, uploading because hasRemoteIAPCount == false && localIAPCount > 0");
				useLocal = true;
			}
		} else if (remoteIAPCount > localIAPCount) {
			Debug.Log ("SyncManager.OnConflictResolutionByUser, downloading because hasRemoteIAPCount == true && remoteIAPCount > localIAPCount");
			useRemote = true;
		} else if (localIAPCount > remoteIAPCount) {
			Debug.Log ("SyncManager.OnConflictResolutionByUser, uploading because hasRemoteIAPCount == true && localIAPCount > remoteIAPCount");
			useLocal = true;
		}
		if (!useLocal && !useRemote) {
			int stars = MissionsStorage.Instance.GetTotalEarnedStars ();
			if (stars <= 6) {
				Debug.Log("SyncManager.OnConflictResolutionByUser, downloading because having low stars");
				useRemote = true;
			}
		}

		Action download = () => {
			dataset.Resolve (conflicts.Select (c => c.ResolveWithRemoteRecord ()).ToList ());
			onConflictResolved (true, true);
		};
		Action upload = () => {
			dataset.Resolve (conflicts.Select (c => c.ResolveWithLocalRecord ()).ToList ());
			onConflictResolved (true, false);
		};
		if (useRemote) {
			download ();
			return;
		}
		if (useLocal) {
			upload ();
			return;
		}
		// OK keeps the local save and uploads it; Cancel loads from the cloud. This matches the
		// order of the button texts passed to Show.
		Action<bool> onButtonClicked = (bool resolveWithLocal) => {
			Debug.Log ("SyncManager.OnConflictResolutionByUser, resolving with " + (resolveWithLocal ? "local" : "remote"));
			if (resolveWithLocal) {
				upload ();
			} else {
				download ();
			}
		};
		NativeAlert.Instance.OKClicked += () => {
			onButtonClicked (true);
		};
		NativeAlert.Instance.CancelClicked += () => {
			onButtonClicked (false);
		};
		NativeAlert.Instance.Show (
			LocalizationManager.Instance.Get ("sync.conflict.message"),
			LocalizationManager.Instance.Get ("sync.conflict.savetocloud"),
			LocalizationManager.Instance.Get ("sync.conflict.loadfromcloud"),
			true);
	}

	/// <summary>
	/// Also returns false for a guest with no Facebook token and no Game Center id, so guests never
	/// sync.
	/// </summary>
	bool AllLoginProvidersReady ()
	{
		// Do not sync when Facebook is logging in.
		if (FbLogin.Instance.State == FbLogin.LoginState.LoggingIn) {
			Debug.Log ("SyncManager.AllLoginProvidersReady, FbLogin is not ready");
			return false;
		}
		if (loginProviders.Count == 0 && string.IsNullOrEmpty (Leaderboards.LeaderboardService.Instance.GameCenterPlayerId)) {
			// we want to avoid unnecessary sync when guest
			Debug.Log ("SyncManager.AllLoginProvidersReady, no login providers");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only the pool id differs between builds; the region is the same and the account and role ids
	/// are empty in both. Conflict resolution by the user is registered only while auto merge is
	/// off.
	/// </summary>
	void InitCognito ()
	{
		string poolId;
		RegionEndpoint region;
		string accountId, roleId;
		if (!Game.IsProduction) {
			poolId = "us-east-1:YOUR_DEV_IDENTITY_POOL_ID";
			region = RegionEndpoint.USEast1;
			accountId = string.Empty;
			roleId = string.Empty;
		} else {
			poolId = "us-east-1:YOUR_PROD_IDENTITY_POOL_ID";
			region = RegionEndpoint.USEast1;
			accountId = string.Empty;
			roleId = string.Empty;
		}

		if (cognito != null) {
			throw new InvalidOperationException ();
		}

		cognito = AWSCognito.Instance;
		cognito.Init (poolId, region, accountId, roleId);
		if (!isAutoMergeEnabled) {
			cognito.EnableConflictResolutionByUser (OnConflictResolutionByUser);
		}
	}

	public string GetJsonForServerProfile ()
	{
		// Builds the full server JSON by running every saveable's OnSave with the default local
		// saver. The output is indented only when sync debugging is on.
		var saverServer = new SaveGameJsonSaver ();
		SaveGameService.Instance.Saveables.ForEach (s => s.OnSave (SaveGameSavers.Default, saverServer));
		string dataStr = saverServer.JsonObject.ToString (
			                 DebugDefines.IsSyncDebug ? Formatting.Indented : Formatting.None);
		return dataStr;
	}

	/// <summary>
	/// Saves the json value to Cognito.
	/// </summary>
	/// <param name="json">Data to save</param>
	public void SaveToDataset (JObject json)
	{
		// The whole save replaces cognito.Values as a single "json" record. Plain text is written
		// only in non-production builds with EncryptJsonInDebug off.
		var dataStr = json.ToString (Formatting.None);
		string dataEnc;
		if (Game.IsProduction) {
			dataEnc = Crypt.CryptUtils.EncryptString (dataStr, CognitoXorKey);
		} else {
			dataEnc = EncryptJsonInDebug ? Crypt.CryptUtils.EncryptString (dataStr, CognitoXorKey) : dataStr;
		}
		Debug.Log ("SyncManager, set value to Cognito: " + dataStr);

		Dictionary<string, string> values = new Dictionary<string, string> () {{"json", dataEnc}};

		cognito.Values = values;
	}

	/// <summary>
	/// Acts once per sync: it blocks the UI, writes the current data to the server save, then
	/// blocks further server saves until OnSyncFinished or the Map reload clears the block.
	/// </summary>
	void OnSwitchingIdentity ()
	{
		if (isSwitchingIdentity) {
			return;
		}
		Debug.Log ("SyncManager.OnSwitchingIdentity");
		isSwitchingIdentity = true;

		SetUIBlocked (true, raiseEvent: true);

		// save game data to immediately load it after syncing
		SaveGameService.Instance.SaveUserData ("SyncManager.OnSwitchingIdentity", SaveGameService.SaveMode.OnlyServer);
		SaveGameService.Instance.IsServerModeSaveBlocked = true;
	}

	void OnIdentityIdReceived ()
	{
		RaiseStateChanged (SyncState.Stage2);
	}

	/// <summary>
	/// Returns whether cognito may write the remote data locally. A newer remote saver version, or
	/// disallowed local writes when records arrived, stops the sync before Stage3. Unless an
	/// identity switch already saved, the current data is written to the server first. When records
	/// arrived, server saves and the UI stay blocked until the sync ends.
	/// </summary>
	bool OnRemoteRecordsReceived (List<Record> remoteRecords)
	{
		// If remote record we tagged with new game version, mute local update to avoid conflicts.
		if (remoteRecords.Count > 0) {
			var jsonRecord = remoteRecords.Find (r => "json".Equals (r.Key, StringComparison.Ordinal));
			if (jsonRecord != null) {
				JObject remoteRoot = GetJsonRoot (jsonRecord);
				int remoteSaverVersion = 0;
				if (TryGetJsonValue (remoteRoot, SaverVersionKey, out remoteSaverVersion, 0) && remoteSaverVersion > 14600) {
					ShowGameUpdateRequiredMessage (remoteSaverVersion);
					return false;
				}
			}
			if (!IsAllowedToWriteLocalOnSync) {
				return false;
			}
		}
		RaiseStateChanged (SyncState.Stage3);
		if (isSwitchingIdentity) {
			return IsAllowedToWriteLocalOnSync;
		}
		SaveGameService.Instance.SaveUserData ("SyncManager.OnRemoteRecordsReceived", SaveGameService.SaveMode.OnlyServer);
		if (remoteRecords.Count > 0) {
			SaveGameService.Instance.IsServerModeSaveBlocked = true;
			SetUIBlocked (true, raiseEvent: true);
		}
		return IsAllowedToWriteLocalOnSync;
	}

	/// <summary>
	/// Acts only on a real change, so repeated calls raise at most one event.
	/// </summary>
	void SetUIBlocked (bool blocked, bool raiseEvent = true)
	{
		if (isUIBlocked != blocked) {
			isUIBlocked = blocked;
			if (raiseEvent) {
				UIBlockRequested (blocked);
			}
		}
	}

	void OnSyncFinished (AWSCognito.SyncResult result, JObject newSyncAccData)
	{
		if (!Amazon.UnityInitializer.IsMainThread ()) {
			throw new Exception ("OnSyncFinished must be called from the main thread");
		}

		Plugins.IOSLogger.Log (string.Format ("SyncManager.OnSyncFinished result={0}", result));

		// Stamped even on failure, so a failed sync still throttles the next non-forced call.
		lastSyncTime = DateTime.UtcNow;

		// On SuccessWithReloadNeeded the unblock event is not raised, and the method returns right
		// after starting the Map reload. Server saves then stay blocked, and the pending retry
		// stays set, until the reload callback clears both.
		SetUIBlocked (false, raiseEvent: result != AWSCognito.SyncResult.SuccessWithReloadNeeded);
		RaiseStateChanged (result == AWSCognito.SyncResult.Failed ? SyncState.Failed : SyncState.Ok);

		if (result != AWSCognito.SyncResult.Failed) {
			SetLastSyncAccData (cognito.IdentityId, newSyncAccData);
			if (result == AWSCognito.SyncResult.SuccessWithReloadNeeded) {
				SaveGameService.Instance.SaveUserData ("SyncManager.OnSyncFinished " + result, SaveGameService.SaveMode.OnlyLocal);
				LoadMapScene ();
				return;
			}
			if (result == AWSCognito.SyncResult.SuccessNoReloadNeeded) {
				SaveGameService.Instance.SaveUserData ("SyncManager.OnSyncFinished " + result, SaveGameService.SaveMode.OnlyLocal);
			}
		}
		SaveGameService.Instance.IsServerModeSaveBlocked = false;
		// A queued retry takes precedence. DidFullSyncAtLeastOnce is set on the first finish with
		// no retry pending, whatever the result.
		if (needRetrySync) {
			Plugins.IOSLogger.Log ("SyncManager.OnSyncFinished retrying sync");
			needRetrySync = false;
			Synchronize (true);
		} else if (!DidFullSyncAtLeastOnce) {
			Plugins.IOSLogger.Log ("DidFullSyncAtLeastOnce = true");
			DidFullSyncAtLeastOnce = true;
		}
	}

	void LoadMapScene ()
	{
		// Once the Map scene loads, all saveables are reloaded from the freshly opened Cognito
		// dataset, with no local loader passed.
		SceneSwitcher.Instance.LoadScene ("Map", () => {
			NotificationManager.Instance.ClearNotifications ();
			needRetrySync = false;
			SaveGameService.Instance.IsServerModeSaveBlocked = false;
			var serverLoader = CreateServerProfileLoader (null);
			SaveGameService.Instance.LoadWithCustomServerLoader (SaveGameService.Instance.Saveables, serverLoader);
			Plugins.IOSLogger.Log ("SceneManager.LoadScene Map");
		});
	}

	/// <summary>
	/// Opens the dataset and decodes its "json" record. A missing or empty record gives an empty
	/// save, and plain JSON is accepted outside production. A decryption failure marks the game
	/// crashed, which stops later syncs, and shows a quit alert; it still returns a loader over an
	/// empty object.
	/// </summary>
	public ILoader CreateServerProfileLoader (ILoader localLoader)
	{
		cognito.InitialOpenDataset (localLoader);
		IDictionary<string, string> values = cognito.Values;
		string recordValueEnc;
		values.TryGetValue ("json", out recordValueEnc);
		string recordValue = null;
		if (string.IsNullOrEmpty (recordValueEnc)) {
			recordValue = string.Empty;
		} else if (!Game.IsProduction && recordValueEnc [0] == '{') {
			recordValue = recordValueEnc;
		} else {
			try {
				recordValue = Crypt.CryptUtils.DecryptString (recordValueEnc, CognitoXorKey);
			} catch (Exception ex) {
				Game.Instance.IsCrashed = true;
				NativeAlert.Instance.OKClicked += Game.Quit;
				NativeAlert.Instance.Show ("Save data is incompatible. Reinstall the game. " + ex.Message, null, null, false);
			}
		}

		Debug.Log ("SyncManager, read value from Cognito: " + recordValue);

		var root = GetJObjectFromJsonString (recordValue);
		var loader = SaveGameJsonLoader.FromJsonObject (root);
		return loader;
	}


	void OnConflict (MyDataset dataset, List<SyncConflict> conflicts)
	{
		// Merges each conflicting record through ConflictResolver, using this identity's last
		// accumulated data and the save defaults, then resolves them all in one call.
		var resolved = new List<Record> ();
		var lastSyncAccTmpData = GetLastSyncAccData (cognito.IdentityId);
		var defaults = SaveGameService.Instance.Defaults;
		var conflictResolver = new ConflictResolver (lastSyncAccTmpData, defaults);
		foreach (var conflict in conflicts) {
			Debug.Log (string.Format ("Conflict: local {0}, remote {1}", conflict.LocalRecord.Value, conflict.RemoteRecord.Value));
			var record = conflictResolver.ResolveConflict (conflict);
			resolved.Add (record);
		}
		dataset.Resolve (resolved);
	}

	JObject GetLastSyncAccData (string identityId)
	{
		JToken lastSyncAccData;
		// An identity with nothing stored gets a new empty object.
		if (lastSyncAccDataList.TryGetValue (identityId, out lastSyncAccData)) {
			return (JObject)lastSyncAccData;
		}
		return new JObject ();
	}

	void SetLastSyncAccData (string identityId, JObject data)
	{
		lastSyncAccDataList [identityId] = data;
	}

	public void RaiseStateChanged (SyncState state)
	{
		if (State == state) {
			return;
		}

		// Assigns the state and raises the event in one step, and only on a change, so listeners
		// never see the same state twice in a row.
		SyncStateChanged (State = state);
	}

	LoginProviderState GetLoginProvidersState ()
	{
		// Facebook status decides first. When Facebook is logged out or unknown, leaderboard
		// authentication alone chooses between LoggedIn and LoggedOut.
		if (FbLogin.Instance.State == FbLogin.LoginState.LoggingIn) {
			return LoginProviderState.LoggingIn;
		} else if (FbLogin.Instance.State == FbLogin.LoginState.LoggedIn) {
			return LoginProviderState.LoggedIn;
		} else {//logged out or Unknown
			if (Leaderboards.LeaderboardService.Instance.IsAuthenticated) {
				return LoginProviderState.LoggedIn;
			} else {
				return LoginProviderState.LoggedOut;
			}
		}
	}
}
