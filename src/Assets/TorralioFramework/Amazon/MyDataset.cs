// Stand-in for the project's copy of the Cognito Sync SDK's Dataset (sync service): the records really live in the local store (SQLiteLocalStorage); the sync service is not rebuilt, so a sync fails as without a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CognitoSync.SyncManager.Internal;
using Amazon.Runtime.Internal;

namespace Amazon.CognitoSync.SyncManager
{
	public class MyDataset
	{
		public delegate bool SyncConflictDelegate(MyDataset dataset, List<SyncConflict> conflicts);
		public delegate void DelayedSyncConflictDelegate(MyDataset dataset, List<SyncConflict> conflicts, Action<bool> onConflictResolved);
		public delegate bool DatasetMergedDelegate(MyDataset dataset, List<string> datasetNames);
		public delegate bool DatasetDeletedDelegate(MyDataset dataset);
		public delegate bool RemoteRecordsReceivedDelegate(List<Record> remoteRecords);

		private readonly string datasetName;
		private readonly string identityId;
		private readonly SQLiteLocalStorage local;
		private readonly MyCognitoSyncStorage remote;

		// Raised on the main thread when a sync ends.
		public event EventHandler<MySyncSuccessEventArgs> OnSyncSuccess = delegate { };
		public event EventHandler<MySyncFailureEventArgs> OnSyncFailure = delegate { };

		// Asked during a sync about what the remote side sent; true lets the sync go on.
		public SyncConflictDelegate OnSyncConflict;
		public DatasetMergedDelegate OnDatasetMerged;
		public DatasetDeletedDelegate OnDatasetDeleted;
		public RemoteRecordsReceivedDelegate OnRemoteRecordsReceived;

		private DelayedSyncConflictDelegate delayedSyncConflictCallback;

		public MyDataset(string datasetName, string identityId, SQLiteLocalStorage local, MyCognitoSyncStorage remote)
		{
			DatasetUtils.ValidateDatasetName(datasetName);
			this.datasetName = datasetName;
			this.identityId = identityId;
			this.local = local;
			this.remote = remote;
		}

		// In a conflict, whether equal local and remote values count as no conflict.
		public bool CompareStringsOnConflict { get; set; }

		public DatasetMetadata Metadata
		{
			get { return local.GetDatasetMetadata(identityId).Find(m => m.DatasetName == datasetName); }
		}

		// The records that are not deleted: key -> value.
		public IDictionary<string, string> ActiveRecords
		{
			get
			{
				return GetRecords().Where(r => r.Value != null).ToDictionary(r => r.Key, r => r.Value);
			}
		}

		public string Get(string key)
		{
			Record record = GetRecords().Find(r => r.Key == key);
			return record == null ? null : record.Value;
		}

		public void Put(string key, string value)
		{
			Record old = GetRecords().Find(r => r.Key == key);
			long syncCount = old == null ? 0 : old.SyncCount;
			local.PutRecords(identityId, datasetName, new List<Record> { new Record(key, value, syncCount, DateTime.UtcNow, true) });
		}

		// Marks the record deleted, to be deleted remotely by the next sync.
		public void Remove(string key)
		{
			Put(key, null);
		}

		// Marks every record deleted.
		public void Delete()
		{
			DateTime now = DateTime.UtcNow;
			local.PutRecords(identityId, datasetName, GetRecords().Select(r => new Record(r.Key, null, r.SyncCount, now, true)).ToList());
		}

		// Stores the records that resolve the conflicts of a sync.
		public void Resolve(List<Record> resolvedRecords)
		{
			local.PutRecords(identityId, datasetName, resolvedRecords);
		}

		// Conflicts go to this callback, which answers later whether the sync goes on, instead of OnSyncConflict.
		public void SetDelayedSyncConflictCallback(DelayedSyncConflictDelegate callback)
		{
			delayedSyncConflictCallback = callback;
		}

		// Syncs on a background thread (the requests may wait for the service and for the main thread). The first
		// request asks the service for the remote changes; the service is not rebuilt, so it throws and the sync ends
		// with OnSyncFailure: no remote records arrive, so no conflict, merge or deletion callback is asked.
		public void SynchronizeAsync()
		{
			long lastSyncCount = GetRecords().Select(r => r.SyncCount).DefaultIfEmpty(0).Max();
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					remote.ListUpdates(identityId, datasetName, lastSyncCount);
				}
				catch (Exception e)
				{
					UnityRequestQueue.Instance.ExecuteOnMainThread(() => OnSyncFailure(this, new MySyncFailureEventArgs(e)));
				}
			});
		}

		private List<Record> GetRecords()
		{
			return local.GetRecords(identityId, datasetName);
		}
	}
}
