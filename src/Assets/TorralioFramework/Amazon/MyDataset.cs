// Stand-in for the project's copy of the Cognito Sync SDK's Dataset (sync service): the records live in the local store (SQLiteLocalStorage); a sync pulls the remote changes, hands conflicts to the callbacks, and pushes the local changes through MyCognitoSyncStorage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CognitoSync.SyncManager.Internal;
using Amazon.Runtime;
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

		// Syncs on a background thread (the requests may wait for the service and for the main thread): asks the
		// service for the changes since the last sync, hands them to OnRemoteRecordsReceived, hands the records
		// changed on both sides to the conflict callback (the delayed one may answer later), stores the other remote
		// records, then pushes the local changes. Success and failure are raised on the main thread.
		public void SynchronizeAsync()
		{
			UnityRequestQueue.Instance.RunInBackground(() => Run(() => Pull(0)));
		}

		private void Pull(int retries)
		{
			long lastSyncCount = GetRecords().Select(r => r.SyncCount).DefaultIfEmpty(0).Max();
			var updates = remote.ListUpdates(identityId, datasetName, lastSyncCount);
			List<Record> remoteRecords = updates.Records;

			if (OnRemoteRecordsReceived != null && !OnMainThread(() => OnRemoteRecordsReceived(remoteRecords)))
			{
				throw new OperationCanceledException("remote records not accepted");
			}

			var conflicts = new List<SyncConflict>();
			foreach (var remoteRecord in remoteRecords)
			{
				Record localRecord = GetRecords().Find(r => r.Key == remoteRecord.Key);
				if (localRecord != null && localRecord.IsModified && (!CompareStringsOnConflict || localRecord.Value != remoteRecord.Value))
				{
					conflicts.Add(new SyncConflict(remoteRecord, localRecord));
				}
			}
			List<Record> others = remoteRecords.Where(r => !conflicts.Any(c => c.Key == r.Key)).ToList();

			if (conflicts.Count == 0)
			{
				Push(others, retries);
			}
			else if (delayedSyncConflictCallback != null)
			{
				OnMainThread(() =>
				{
					delayedSyncConflictCallback(this, conflicts, continueSync => UnityRequestQueue.Instance.RunInBackground(() => Run(() =>
					{
						if (!continueSync)
						{
							throw new OperationCanceledException("conflict resolution cancelled the sync");
						}
						Push(others, retries);
					})));
					return true;
				});
			}
			else
			{
				if (OnSyncConflict == null || !OnMainThread(() => OnSyncConflict(this, conflicts)))
				{
					throw new OperationCanceledException("conflict resolution cancelled the sync");
				}
				Push(others, retries);
			}
		}

		// Stores the remote records that were not in conflict, then sends the local changes; a record changed
		// remotely meanwhile starts the sync again.
		private void Push(List<Record> remoteRecords, int retries)
		{
			local.PutRecords(identityId, datasetName, remoteRecords);
			List<Record> changes = GetRecords().Where(r => r.IsModified).ToList();
			if (changes.Count > 0)
			{
				try
				{
					List<Record> pushed = remote.PutRecords(identityId, datasetName, changes);
					// a record changed here again meanwhile stays changed, for the next sync
					var current = GetRecords();
					local.PutRecords(identityId, datasetName, pushed.Where(p => current.Find(r => r.Key == p.Key)?.Value == p.Value).ToList());
				}
				catch (AmazonServiceException e) when (e.ErrorCode == "ResourceConflictException" && retries < 3)
				{
					Pull(retries + 1);
					return;
				}
			}
			UnityRequestQueue.Instance.ExecuteOnMainThread(() => OnSyncSuccess(this, new MySyncSuccessEventArgs(remoteRecords)));
		}

		private void Run(Action step)
		{
			try
			{
				step();
			}
			catch (Exception e)
			{
				UnityRequestQueue.Instance.ExecuteOnMainThread(() => OnSyncFailure(this, new MySyncFailureEventArgs(e)));
			}
		}

		// Runs the callback on the main thread and waits for its answer.
		private static T OnMainThread<T>(Func<T> callback)
		{
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim(false))
			{
				UnityRequestQueue.Instance.ExecuteOnMainThread(() =>
				{
					try { result = callback(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null)
			{
				throw error;
			}
			return result;
		}

		private List<Record> GetRecords()
		{
			return local.GetRecords(identityId, datasetName);
		}
	}
}
