/*
 * Synchronizes one named dataset of key/value records between a local SQLite store and a remote
 * Cognito Sync store, for the identity resolved from the login tokens in a sync request.
 * Synchronize rebuilds logins when the provider ids differ from the last successful sync, fetches
 * an identity id asynchronously, then starts a dataset sync. The dataset's success, failure,
 * conflict, merge and remote-record events are routed back to the callbacks the caller supplied. A
 * non-null context marks a sync in progress. Identity change events run their work on the Unity
 * main thread, can move placeholder-identity records to the new identity, and reopen the dataset.
 */
using System;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync.SyncManager;
using Newtonsoft.Json.Linq;
using SaveGame;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Crypt;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CognitoSync.SyncManager.Internal;
using Logger = Amazon.Runtime.Internal.Util.Logger;
using Stopwatch = System.Diagnostics.Stopwatch;

public class AWSCognito : IDisposable, ISaveable
{
	/// <summary>
	/// Outcome handed to the finish callback; the two success values tell the caller whether the
	/// records it last read may now be stale.
	/// </summary>
	public enum SyncResult
	{
		Failed,
		SuccessWithReloadNeeded,
		SuccessNoReloadNeeded
	}

	public delegate void SwitchingIdentityCallback();
	public delegate void IdentityIdReceivedCallback();
	/// <summary>
	/// The returned bool is passed straight back to the dataset by OnRemoteRecordsReceived.
	/// </summary>
	public delegate bool RemoteRecordsReceivedCallback(List<Record> remoteRecords);
	public delegate void OnDelayedSyncConflictResolved(bool continueSync, bool localDataChanged);
	/// <summary>
	/// The prompt receives a continuation, and the delayed sync resumes only once the caller
	/// invokes it.
	/// </summary>
	public delegate void OnDelayedSyncConflictCallback(MyDataset dataset, List<SyncConflict> conflicts, OnDelayedSyncConflictResolved onConflictResolved);
	public delegate void ConflictCallback(MyDataset dataset, List<SyncConflict> conflicts);
	public delegate void SyncFinishedCallback(SyncResult isSuccess, JObject newAccSyncData);

	private const string DatasetName = "prilevio";
	private const string GooglePlayProviderName = "accounts.google.com";

	private SwitchingIdentityCallback switchingIdentityCallback;
	private IdentityIdReceivedCallback identityIdReceivedCallback;
	private RemoteRecordsReceivedCallback remoteRecordsReceivedCallback;
	private OnDelayedSyncConflictCallback promptUserToResolveConflictCallback;
	private ConflictCallback conflictCallback;
	private SyncFinishedCallback syncFinishedCallback;

	private MyCognitoAWSCredentials credentials;
	private MyDataset dataset;

	/// <summary>
	/// Provider ids from the last successful sync, persisted through OnSave/OnLoad; Synchronize
	/// compares them with the request to decide whether logins must be rebuilt.
	/// </summary>
	private string syncedGameCenterPlayerId;
	private string syncedGoogleIdToken;
	private string syncedFacebookUserId;

	private Logger logger;
	private bool disposed;
	private MyCognitoSyncStorage remote;

	/// <summary>
	/// Per-sync state, non-null only between Synchronize and RaiseSyncFinishedCallback;
	/// IsSyncInProgress reads it.
	/// </summary>
	private Context context;

	/// <summary>
	/// Created eagerly, but Init must still run once before any other member is used.
	/// </summary>
	private static AWSCognito instance = new AWSCognito();

	private class Context
	{
		public SyncRequestInfo SyncRequestInfo { get; private set; }
		public bool HasConflicts { get; set; }
		public bool ConflictsChangedLocalData { get; set; }
		/// <summary>
		/// Limits the ResourceNotFound retry in OnSyncFailure to one per identity fetch;
		/// OnIdentityIdReceived resets it.
		/// </summary>
		public bool DidRetry { get; set; }
		/// <summary>
		/// Set by OnIdentityChanging, and forces SuccessWithReloadNeeded in OnSyncSuccess.
		/// </summary>
		public bool IsSwitchingIdentity { get; set; }

		public Context(SyncRequestInfo syncRequestInfo)
		{
			this.SyncRequestInfo = syncRequestInfo;
		}
	}

	/// <summary>
	/// The empty default handler lets OpenDataset raise the event without checking for subscribers.
	/// </summary>
	public event Action<string> DatasetOpened = (a) => { };

	public AWSCognito()
	{

	}

	public static AWSCognito Instance
	{
		get { return instance; }
	}

	private SQLiteLocalStorage Local
	{
		get;
		set;
	}

	/// <summary>
	/// Both accessors need an opened dataset. The setter does not replace the records but diffs
	/// against them in SetDatasetValues.
	/// </summary>
	public IDictionary<string, string> Values
	{
		get
		{
			IDictionary<string, string> values = dataset.ActiveRecords;

			return values;
		}

		set { SetDatasetValues(value); }
	}

	public string IdentityId
	{
		get;
		private set;
	}

	public string DeveloperProviderName
	{
		get;
		private set;
	}

	public bool IsSyncInProgress
	{
		get => context != null;
	}

	public static string GetIdentityId(MyCognitoAWSCredentials credentials)
	{
		// Falls back to the same "unknown" placeholder that OpenOrCreateDataset uses for an empty
		// identity.
		return string.IsNullOrEmpty(credentials.GetCachedIdentityId()) ? "unknown" : credentials.GetCachedIdentityId();
	}

    public void Init(string poolId, RegionEndpoint region, string developerProviderName, string developerProviderBackendUrl)
    {
		Debug.Log("AWSCognito.Init");

		// Init is one-shot: a second call finds credentials already set and throws.
		if (credentials != null)
		{
			throw new InvalidOperationException();
		}

		DeveloperProviderName = developerProviderName;

		// This logging config is global to the AWS SDK, so these settings apply to every client,
		// not just this class.
		var loggingConfig = AWSConfigs.LoggingConfig;
		loggingConfig.LogTo = LoggingOptions.UnityLogger;
		loggingConfig.LogMetricsFormat = LogMetricsFormatOption.JSON;

		if (DebugDefines.EnableAWSSDKLogging)
		{
			loggingConfig.LogMetrics = true;
			loggingConfig.LogResponses = ResponseLoggingOption.Always;
			loggingConfig.LogResponsesSizeLimit = 4096;
		}
		else
		{
			loggingConfig.LogMetrics = false;
			loggingConfig.LogResponses = ResponseLoggingOption.OnError;
			loggingConfig.LogResponsesSizeLimit = 1024;
		}

		AmazonCognitoSyncConfig csc = new AmazonCognitoSyncConfig
		{
			RegionEndpoint = region,
		};

		credentials = new MyCognitoAWSCredentials(poolId, region);

		// NTP corrections feed the SDK's clock offset through NTP_DateChanged.
		NTP.DateChanged += NTP_DateChanged;

		remote = new MyCognitoSyncStorage(credentials, csc);

		// The identity handlers need remote and the dataset machinery in place, so they are
		// attached last.
		credentials.IdentityChangingEvent += OnIdentityChanging;
		credentials.IdentityChangedEvent += OnIdentityChanged;

		logger = Logger.GetLogger(GetType());
	}

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only managed cleanup happens here, and disposed is set only on the disposing path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
            return;

        if (disposing)
        {
            NTP.DateChanged -= NTP_DateChanged;

            if (credentials != null)
            {
                credentials.IdentityChangingEvent -= OnIdentityChanging;
                credentials.IdentityChangedEvent -= OnIdentityChanged;
                credentials = null;
            }

            if (Local != null)
            {
                Local.Dispose();
                Local = null;
            }

            disposed = true;
        }
    }

    /// <summary>
    /// Keys must match those read in OnLoad.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverLocal.SaveItem("AWSCognito.IdentityId", IdentityId);
		saverLocal.SaveItem("AWSCognito.syncedGameCenterPlayerId", syncedGameCenterPlayerId);
		saverLocal.SaveItem("AWSCognito.syncedGoogleIdToken", syncedGoogleIdToken);
		saverLocal.SaveItem("AWSCognito.syncedFacebookUserId", syncedFacebookUserId);
		((ISaveable)credentials).OnSave(saverLocal, saverServer);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		((ISaveable)credentials).CleanupBeforeOnLoad();
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// Missing entries load as empty strings, so Synchronize treats them as providers never
		// synced.
		IdentityId = loaderLocal.LoadItem("AWSCognito.IdentityId", string.Empty);
		syncedGameCenterPlayerId = loaderLocal.LoadItem("AWSCognito.syncedGameCenterPlayerId", string.Empty);
		syncedGoogleIdToken = loaderLocal.LoadItem("AWSCognito.syncedGoogleIdToken", string.Empty);
		syncedFacebookUserId = loaderLocal.LoadItem("AWSCognito.syncedFacebookUserId", string.Empty);
		((ISaveable)credentials).OnLoad(loaderLocal, loaderServer);
	}

	/// <summary>
	/// Lazily creates the store; Local stays null until this runs, so ListDatasets and Wipe need a
	/// dataset opened first.
	/// </summary>
	private SQLiteLocalStorage GetLocal()
	{
		if (Local == null)
		{
			Local = new SQLiteLocalStorage();
		}

		return Local;
	}

	/// <summary>
	/// Only the first call does anything. When a loader is given, the saved identity and provider
	/// ids are restored first, so the dataset opens under the saved identity.
	/// </summary>
	public void InitialOpenDataset(ILoader loaderLocal)
	{
		if (dataset == null)
		{
			Debug.Log("InitialOpenDataset");

			if (loaderLocal != null)
			{
				(this as ISaveable).CleanupBeforeOnLoad();
				(this as ISaveable).OnLoad(loaderLocal, null);
			}
			OpenDataset();
		}
	}

	private void OpenDataset()
	{
		Debug.Log("AWSCognito.OpenDataset");

		dataset = OpenOrCreateDataset(IdentityId);
		dataset.CompareStringsOnConflict = false;
		dataset.OnSyncSuccess += OnSyncSuccess;
		dataset.OnSyncFailure += OnSyncFailure;
		dataset.OnDatasetMerged += OnDatasetMerged;
		dataset.OnDatasetDeleted += OnDatasetDeleted;
		dataset.OnRemoteRecordsReceived += OnRemoteRecordsReceived;
		// Subscribers receive IdentityId as it is, which may be empty even though the dataset was
		// opened under the placeholder.
		DatasetOpened(IdentityId);
	}

	public void Synchronize(
		SyncRequestInfo syncRequestInfo, 
		SwitchingIdentityCallback switchingIdentityCallback,
		IdentityIdReceivedCallback identityIdReceivedCallback,
		RemoteRecordsReceivedCallback remoteRecordsReceivedCallback,
		ConflictCallback conflictCallback,
		SyncFinishedCallback syncFinishedCallback)
	{
		Debug.LogFormat("AWSCognito.Synchronize providers: GC: {0}, FB: {1}", syncRequestInfo.GameCenterPlayerId, syncRequestInfo.FacebookUserId);

		// A Facebook or Game Center id is required; a Google token alone is rejected.
		if (string.IsNullOrEmpty(syncRequestInfo.FacebookUserId) && string.IsNullOrEmpty(syncRequestInfo.GameCenterPlayerId))
		{
			throw new InvalidOperationException("missing any user id");
		}

		// Only one sync may run at a time; a second call throws instead of queuing.
		if (IsSyncInProgress)
		{
			throw new InvalidOperationException("AWSCognito.Synchronize, IsSyncInProgress is true");
		}

		this.context = new Context(syncRequestInfo);

		this.switchingIdentityCallback = switchingIdentityCallback;
		this.identityIdReceivedCallback = identityIdReceivedCallback;
		this.remoteRecordsReceivedCallback = remoteRecordsReceivedCallback;
		this.conflictCallback = conflictCallback;
		this.syncFinishedCallback = syncFinishedCallback;

		// providers are the same as last time
		if (string.Equals(syncedGameCenterPlayerId, syncRequestInfo.GameCenterPlayerId)
			&& string.Equals(syncedGoogleIdToken, (syncRequestInfo as AndroidSyncRequestInfo)?.GoogleIdToken)
			&& string.Equals(syncedFacebookUserId, syncRequestInfo.FacebookUserId))
		{
			Debug.Log("AWSCognito.Synchronize, providers did not change");
		}
		else
		{
			// The Google token is ignored here, so a user synced only through Google counts as
			// new.
			bool isNewUser = string.IsNullOrEmpty(syncedGameCenterPlayerId) && string.IsNullOrEmpty(syncedFacebookUserId);
			if (isNewUser)
			{
				Debug.Log("AWSCognito.Synchronize, new loginProviders, first sync");
			}
			else if (!string.IsNullOrEmpty(syncedGameCenterPlayerId) && !string.IsNullOrEmpty(syncRequestInfo.GameCenterPlayerId)
				&& !string.Equals(syncedGameCenterPlayerId, syncRequestInfo.GameCenterPlayerId))
			{

				Debug.Log("AWSCognito.Synchronize, GC id changed, will switch identity");
				// Runs synchronously before logins change, and only when both the old and the new
				// Game Center ids are non-empty and differ. For example, synced "A" with requested
				// "B" switches; synced "A" with requested "" takes the next branch.
				switchingIdentityCallback();
			}
			else
			{
				Debug.Log("AWSCognito.Synchronize, loginProviders have been changed");
			}

			// Rebuilding logins can change the identity, which raises OnIdentityChanging and
			// OnIdentityChanged.
			UpdateLogins();
		}

		Stopwatch sw = Stopwatch.StartNew();

		credentials.GetIdentityIdAsync(result =>
		{
			sw.Stop();
			Debug.Log($"AWSCognito.Synchronize, GetIdentityIdAsync done in {sw.ElapsedMilliseconds} ms, id: <{result.Response}>");

			if (result.Exception != null)
			{
				Debug.LogError(result.Exception);
			}

			// An empty id fails the sync even when no exception was reported.
			if (!string.IsNullOrEmpty(result.Response))
			{
				OnIdentityIdReceived();
			}
			else
			{
				RaiseSyncFinishedCallback(SyncResult.Failed, null);
			}
		});
	}

	/// <summary>
	/// Needs a live context. It clears the cached logins, then adds the Facebook and Google tokens
	/// that are present; the Game Center id adds no login here.
	/// </summary>
	private void UpdateLogins()
	{
		Debug.Log($"AWSCognito.UpdateLogins");

		credentials.Clear();

		if (!string.IsNullOrEmpty(context.SyncRequestInfo.FacebookAccessToken))
		{
			credentials.AddLogin("graph.facebook.com", context.SyncRequestInfo.FacebookAccessToken);
		}

		var androidSyncRequestInfo = context.SyncRequestInfo as AndroidSyncRequestInfo;
		if (androidSyncRequestInfo != null && !string.IsNullOrEmpty(androidSyncRequestInfo.GoogleIdToken))
		{
			credentials.AddLogin(GooglePlayProviderName, androidSyncRequestInfo.GoogleIdToken);
		}
	}

	private void OnIdentityIdReceived()
	{
		// The caller is notified before the dataset sync starts, and DidRetry is reset so each
		// identity fetch allows one retry.
		identityIdReceivedCallback();
		context.DidRetry = false;
		DoSynchronizeDataset();
	}

	/// <summary>
	/// Applies only the differences. For example, dataset {a:1,b:2} and values {b:3,c:4} remove a,
	/// put b=3 and put c=4; a value that is equal is not put again.
	/// </summary>
	private void SetDatasetValues(IDictionary<string, string> values)
	{
		var datasetValues = dataset.ActiveRecords;

		var removedKeys = datasetValues.Keys.Except(values.Keys);
		var commonKeys = values.Keys.Intersect(datasetValues.Keys);
		var addedKeys = values.Keys.Except(datasetValues.Keys);

		foreach (var removedKey in removedKeys)
		{
			Debug.Log(string.Format("AWSCognito.SetDatasetValues, removing {0}:{1}", removedKey, datasetValues[removedKey]));
			dataset.Remove(removedKey);
		}

		foreach (var commonKey in commonKeys)
		{
			var datasetValue = datasetValues[commonKey];
			var value = values[commonKey];

			if (!datasetValue.Equals(value))
			{
				Debug.Log(string.Format("AWSCognito.SetDatasetValues, changing {0}:{1} -> {2}", commonKey, datasetValue, value));
				dataset.Put(commonKey, value);
			}
		}

		foreach (var addedKey in addedKeys)
		{
			Debug.Log(string.Format("AWSCognito.SetDatasetValues, putting {0}:{1}", addedKey, values[addedKey]));
			dataset.Put(addedKey, values[addedKey]);
		}
	}

	private void DoSynchronizeDataset()
	{
		Debug.Log("AWSCognito, DoSynchronizeDataset");

		// A prompt set through EnableConflictResolutionByUser takes precedence. Otherwise
		// OnSyncConflict is removed, then re-added, so retries never subscribe it twice.
		if (promptUserToResolveConflictCallback != null)
		{
			dataset.SetDelayedSyncConflictCallback(OnPromptUserToResolveConflictCallback);
		}
		else
		{
			dataset.OnSyncConflict -= OnSyncConflict;
			dataset.OnSyncConflict += OnSyncConflict;
		}

		dataset.SynchronizeAsync();
	}

	private void OnSyncSuccess(object sender, MySyncSuccessEventArgs e)
	{
		var dataset = (MyDataset)sender;
		var records = dataset.ActiveRecords;

		Debug.Log("AWSCognito.OnSyncSuccess " + string.Join(" ", records.Select(p => p.ToString()).ToArray()));

		// && binds tighter than ||. For example, conflicts resolved without changing local data,
		// with no identity switch and zero updated records, give SuccessNoReloadNeeded.
		bool needsReload = context.HasConflicts && context.ConflictsChangedLocalData
		                   || context.IsSwitchingIdentity
		                   || e.UpdatedRecords.Count > 0;

		SyncResult state = needsReload ? SyncResult.SuccessWithReloadNeeded : SyncResult.SuccessNoReloadNeeded;

		var accSyncData = CollectNewSyncAccData(dataset);
		
		RaiseSyncFinishedCallback(state, accSyncData);
	}

	/// <summary>
	/// Reads the "json" record and decrypts it, except outside production when it already starts
	/// with '{'. It keeps only the top-level keys ending in "_acc", so {"gold_acc":5,"lvl":3}
	/// yields {"gold_acc":5}. A missing or empty record yields an empty object.
	/// </summary>
	private JObject CollectNewSyncAccData(MyDataset dataset)
	{
		string json = dataset.Get("json");

		if (string.IsNullOrEmpty(json))
		{
			return new JObject();
		}
		
		string jsonDecrypted;

		if (!Game.IsProduction && json[0] == '{')
		{
			jsonDecrypted = json;
		}
		else
		{
			jsonDecrypted = CryptUtils.DecryptString(json, 0xb060eddd);
		}

		JObject obj = JObject.Parse(jsonDecrypted);
		JObject newObj = new JObject();

		foreach (var item in obj)
		{
			if (item.Key.EndsWith("_acc"))
			{
				newObj.Add(item.Key, item.Value);
			}
		}
		
		return newObj;
	}

	private void ExecuteOnMainThread(Action action)
	{
		// On the main thread the action runs inline. Otherwise it is queued and this method
		// returns before the action runs.
		if (UnityInitializer.IsMainThread())
		{
			action();
		}
		else
		{
			UnityRequestQueue.Instance.ExecuteOnMainThread(action);
		}
	}

	private void OnSyncFailure(object sender, MySyncFailureEventArgs e)
	{
		// Dataset state and the callbacks are touched below, so this handler requires the main
		// thread.
		if (!UnityInitializer.IsMainThread())
		{
			throw new InvalidOperationException("OnSyncFailure must be called from the main thread");
		}

		var dataset = sender as MyDataset;

		if (dataset.Metadata != null)
		{
			Debug.LogError("Sync failed for dataset : " + dataset.Metadata.DatasetName + " " + e.Exception);
		}
		else
		{
			Debug.LogError("Sync failed." + e.Exception);
		}

		// retry when ResourceNotFoundException, after clearing credentials cache
		if (!context.DidRetry && e.Exception is AmazonServiceException)
		{
			var amazonEx = (AmazonServiceException)e.Exception;

			if ("ResourceNotFoundException:".Equals(amazonEx.ErrorCode))
			{
				Debug.Log("OnSyncFailure, clearing credentials and retrying");
				UpdateLogins();
				context.DidRetry = true;
				DoSynchronizeDataset();
				return;
			}
		}
		
		RaiseSyncFinishedCallback(SyncResult.Failed, null);
	}

	private void RaiseSyncFinishedCallback(SyncResult result, JObject newAccSyncData)
	{
		// Provider ids are recorded only on success, so after a failure the next Synchronize
		// rebuilds logins again.
		if (result != SyncResult.Failed)
		{
			syncedGameCenterPlayerId = context.SyncRequestInfo.GameCenterPlayerId;
			syncedFacebookUserId = context.SyncRequestInfo.FacebookUserId;
			syncedGoogleIdToken = (context.SyncRequestInfo as AndroidSyncRequestInfo)?.GoogleIdToken;
		}

		// Clearing context before the callback lets the callback start a new Synchronize.
		context = null;
		syncFinishedCallback(result, newAccSyncData);
	}

	public void EnableConflictResolutionByUser(OnDelayedSyncConflictCallback promptUserToResolveConflictCallback)
	{
		// Takes effect at the next DoSynchronizeDataset, so call it before Synchronize.
		this.promptUserToResolveConflictCallback = promptUserToResolveConflictCallback;
	}

	private void OnPromptUserToResolveConflictCallback(MyDataset dataset, List<SyncConflict> conflicts, Action<bool> onConflictResolved)
	{
		context.HasConflicts = true;

		promptUserToResolveConflictCallback(dataset, conflicts, delegate (bool continueSync, bool localDataChanged)
		{
			// Local data counts as changed only when the sync goes on.
			context.ConflictsChangedLocalData = continueSync && localDataChanged;
			onConflictResolved(continueSync);
		});
	}

	private bool OnSyncConflict(MyDataset dataset, List<SyncConflict> conflicts)
	{
		Debug.LogWarning("Sync conflict " + (dataset.Metadata != null ? dataset.Metadata.DatasetName : string.Empty));
		context.HasConflicts = true;
		conflictCallback(dataset, conflicts);
		// Always returns true; the caller's callback cannot change the result.
		return true;
	}

	/// <summary>
	/// For each merged dataset with this class's name, it opens the dataset under the current
	/// identity and syncs it. After the first success it deletes the dataset and syncs again, and
	/// after that sync succeeds it resyncs localDataset. Returns false.
	/// </summary>
	private bool OnDatasetMerged(MyDataset localDataset, List<string> mergedDatasetNames)
	{
		Debug.LogWarning("OnDatasetMerged");

		foreach (var datasetName in mergedDatasetNames)
		{
			if (!DatasetName.Equals(datasetName))
			{
				Debug.LogWarning("OnDatasetMerged, skipping dataset " + datasetName);
				continue;
			}

			var mergedDataset = OpenOrCreateDataset(IdentityId);
			mergedDataset.CompareStringsOnConflict = false;

			EventHandler<MySyncSuccessEventArgs> lambda = null;
			lambda = (sender, e) =>
			{
				mergedDataset.Delete();
				// The handler removes itself first, so the delete step runs only once.
				mergedDataset.OnSyncSuccess -= lambda;
				mergedDataset.OnSyncSuccess += (s2, e2) =>
				{
					localDataset.SynchronizeAsync();
				};

				mergedDataset.SynchronizeAsync();
			};

			mergedDataset.OnSyncSuccess += lambda;
			mergedDataset.SynchronizeAsync();
		}

		return false;
	}

	private bool OnDatasetDeleted(MyDataset dataset)
	{
		Debug.Log(dataset.Metadata.DatasetName + " Dataset has been deleted");
		return true;
	}

	private bool OnRemoteRecordsReceived(List<Record> remoteRecords)
	{
		Debug.Log("AWSCognito.OnRemoteRecordsReceived remoteRecords.Count=" + remoteRecords.Count);
		bool result = remoteRecordsReceivedCallback(remoteRecords);
		return result;
	}

    public void Wipe()
    {
		Debug.Log("AWSCognito.Wipe");
        // Local is null until a dataset has been opened, so Wipe needs InitialOpenDataset to have
        // run.
        Local.WipeData();
        credentials.Clear();
        logger.InfoFormat("All datasets and records have been wiped");
    }

    private MyDataset OpenOrCreateDataset(string identityId)
    {
        // An empty identity is stored under the "unknown" placeholder.
        if (string.IsNullOrEmpty(identityId))
        {
			identityId = "unknown";
		}

        DatasetUtils.ValidateDatasetName(DatasetName);
        Debug.Log("AWSCognito.OpenOrCreateDataset IdentityId " + identityId);

        var local = GetLocal();
        // The dataset row is created in the local store before MyDataset wraps it.
        local.CreateDataset(identityId, DatasetName);
        return new MyDataset(DatasetName, identityId, local, remote);
    }

    public List<DatasetMetadata> ListDatasets(string identityId)
    {
        // Local is null until GetLocal has run.
        return Local.GetDatasetMetadata(identityId);
    }

    private bool IsIdentityIdExists(string identityId)
    {
        return ListDatasets(identityId).Count > 0;
    }

	private void NTP_DateChanged(DateTime newDate)
	{
		// The offset is NTP time minus device UTC. For example, device 10:00:00 and NTP 10:00:05
		// give +5 seconds.
		AWSConfigs.ManualClockCorrection = newDate - DateTime.UtcNow;
	}

	private void OnIdentityChanging(object sender, MyCognitoAWSCredentials.IdentityChangingArgs args)
	{
		string oldIdentity = args.OldIdentityId;
		string newIdentity = args.NewIdentityId;
		Debug.LogFormat("AWSCognito.OnIdentityChanging from {0} to {1} {2}", oldIdentity, newIdentity, Environment.StackTrace);
		if (string.IsNullOrEmpty(newIdentity))
			// called after clear, which is then followed by the same method again from OnIdentityIdReceived
			// ignore this call, there will be something with non-empty identity id later
			return;

		// Blocks the raising thread until the main-thread work finishes. When this is raised on
		// the main thread, the action runs inline and sets the event before WaitOne, so the wait
		// returns at once.
		AutoResetEvent autoReset = new AutoResetEvent(false);
		ExecuteOnMainThread(() =>
		{
			try
			{
				if (!IsSyncInProgress)
				{
					Debug.LogWarning("AWSCognito.OnIdentityChanging, not syncing");
					return;
				}

				// It is a switch when a known identity differs from the new one. With no identity
				// yet, it is a switch only when both the placeholder and the new identity already
				// have local datasets.
				bool isSwitching = !string.IsNullOrEmpty(IdentityId) && !IdentityId.Equals(newIdentity);

				if (!isSwitching)
				{
					isSwitching = string.IsNullOrEmpty(IdentityId)
					              && IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID)
					              && IsIdentityIdExists(newIdentity);
				}

				Debug.Log($"AWSCognito.OnIdentityChanging, IdentityId {IdentityId}, " +
				                 $"unknown exists {IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID)}, new exists {IsIdentityIdExists(newIdentity)}, isSwitching {isSwitching}");

				if (isSwitching)
				{
                    context.IsSwitchingIdentity = true;
					switchingIdentityCallback();
				}
			}
			finally
			{
                autoReset.Set();
			}
		});
		// The work above has run by now, whatever thread raised the event.
		autoReset.WaitOne();
	}

    private void OnIdentityChanged(object sender, MyCognitoAWSCredentials.IdentityChangedArgs args)
    {
		string oldIdentity = args.OldIdentityId;
		string newIdentity = args.NewIdentityId;

		Debug.LogFormat("AWSCognito.OnIdentityChanged from {0} to {1} {2}", oldIdentity, newIdentity, Environment.StackTrace);
		if (string.IsNullOrEmpty(newIdentity))
			// called after clear, which is then followed by the same method again from OnIdentityIdReceived
			// ignore this call, there will be something with non-empty identity id later
			return;

		AutoResetEvent autoReset = new AutoResetEvent(false);
		ExecuteOnMainThread(() =>
		{
			try
			{
                // The new identity is stored even when no sync is running; only the migration and
                // the reopen need one.
                IdentityId = newIdentity;


                if (!IsSyncInProgress)
				{
					Debug.LogWarning("AWSCognito.OnIdentityChanged, not syncing");
					return;
				}

                // Placeholder records move to the new identity only when there was no old identity
                // and the new identity has no local data. Otherwise the placeholder data is left
                // where it is.
                if (string.IsNullOrEmpty(oldIdentity) && IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID))
                {
                    if (!IsIdentityIdExists(newIdentity))
                    {
                     Debug.Log("AWSCognito.OnIdentityChanged, changing identity ID from 'unknown' to " + newIdentity);
						Local.ChangeIdentityId(DatasetUtils.UNKNOWN_IDENTITY_ID, newIdentity);
						// Checks that the move left nothing under the placeholder and something
						// under the new identity.
						if (IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID))
							throw new InvalidOperationException("AWSCognito.OnIdentityChanged, failed to change 'unknown' identity");
						if (!IsIdentityIdExists(newIdentity))
							throw new InvalidOperationException("AWSCognito.OnIdentityChanged, failed to change to identity " + newIdentity);
					}
                    else {
						Debug.Log("AWSCognito.OnIdentityChanged, discarding 'unknown' identity, changing to " + newIdentity);
                    }
                }

				// Reopens under the new identity, which raises DatasetOpened.
				OpenDataset();
			}
			finally
			{
				autoReset.Set();
			}
		});
		autoReset.WaitOne();
    }
}
