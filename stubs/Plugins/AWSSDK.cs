// Stand-in for the AWS Mobile SDK for Unity (AWSSDK.Core, AWSSDK.CognitoIdentity, AWSSDK.CognitoSync): main-thread plumbing, config, logging, exceptions, Cognito Sync's local dataset store (a JSON file under Application.persistentDataPath), and the clients of the Cognito Identity and Sync services, whose remote side is a folder on this machine named by the setting GAME_COGNITO_DIR (shared by the installs that sync; unset: the services are not reachable, as without a network).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace Amazon
{
	// Remembers Unity's main thread and runs the callbacks queued for it, once a frame.
	public class UnityInitializer : MonoBehaviour
	{
		private static Thread mainThread;

		public static void AttachToGameObject(GameObject gameObject)
		{
			mainThread = Thread.CurrentThread;
			if (gameObject.GetComponent<UnityInitializer>() == null)
			{
				gameObject.AddComponent<UnityInitializer>();
			}
		}

		public static bool IsMainThread()
		{
			if (mainThread == null)
			{
				throw new InvalidOperationException("UnityInitializer.AttachToGameObject has not been called, the main thread is not known");
			}
			return Thread.CurrentThread == mainThread;
		}

		private void Update()
		{
			Amazon.Runtime.Internal.UnityRequestQueue.Instance.RunMainThreadActions();
		}
	}

	public class RegionEndpoint
	{
		public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

		private RegionEndpoint(string systemName)
		{
			SystemName = systemName;
		}

		public string SystemName { get; private set; }

		public override string ToString()
		{
			return SystemName;
		}
	}

	public static class AWSConfigs
	{
		private static readonly LoggingConfig loggingConfig = new LoggingConfig();

		public static LoggingConfig LoggingConfig
		{
			get { return loggingConfig; }
		}

		// Added to the machine's clock by AWSSDKUtils.CorrectedUtcNow.
		public static TimeSpan? ManualClockCorrection { get; set; }
	}

	public class LoggingConfig
	{
		public LoggingOptions LogTo { get; set; }
		public LogMetricsFormatOption LogMetricsFormat { get; set; }
		public bool LogMetrics { get; set; }
		public ResponseLoggingOption LogResponses { get; set; }
		public int LogResponsesSizeLimit { get; set; }
	}

	[Flags]
	public enum LoggingOptions
	{
		None = 0,
		UnityLogger = 4
	}

	public enum ResponseLoggingOption
	{
		Never,
		OnError,
		Always
	}

	public enum LogMetricsFormatOption
	{
		Standard,
		JSON
	}
}

namespace Amazon.Util
{
	public static class AWSSDKUtils
	{
		public static DateTime CorrectedUtcNow
		{
			get { return DateTime.UtcNow + (Amazon.AWSConfigs.ManualClockCorrection ?? TimeSpan.Zero); }
		}
	}
}

namespace Amazon.Runtime
{
	public class AmazonServiceException : Exception
	{
		public AmazonServiceException(string message) : base(message)
		{
		}

		public string ErrorCode { get; set; }
	}
}

namespace Amazon.Runtime.Internal
{
	// Work handed from background threads to Unity's main thread (run by UnityInitializer.Update).
	public class UnityRequestQueue
	{
		private static readonly UnityRequestQueue instance = new UnityRequestQueue();

		private readonly Queue<Action> mainThreadActions = new Queue<Action>();

		public static UnityRequestQueue Instance
		{
			get { return instance; }
		}

		private int backgroundWork;

		public void ExecuteOnMainThread(Action action)
		{
			lock (mainThreadActions)
			{
				mainThreadActions.Enqueue(action);
				Monitor.PulseAll(mainThreadActions);
			}
		}

		// Runs the SDK's requests on a background thread; while any runs, a frame waits up to its own length for
		// their answers (the service's time passes with the game's, as the web request stand-in does).
		public void RunInBackground(Action work)
		{
			Interlocked.Increment(ref backgroundWork);
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					work();
				}
				finally
				{
					Interlocked.Decrement(ref backgroundWork);
					lock (mainThreadActions)
					{
						Monitor.PulseAll(mainThreadActions);
					}
				}
			});
		}

		internal void RunMainThreadActions()
		{
			lock (mainThreadActions)
			{
				if (mainThreadActions.Count == 0 && Volatile.Read(ref backgroundWork) > 0)
				{
					Monitor.Wait(mainThreadActions, TimeSpan.FromSeconds(UnityEngine.Engine.FrameTime));
				}
			}
			while (true)
			{
				Action action;
				lock (mainThreadActions)
				{
					if (mainThreadActions.Count == 0)
					{
						return;
					}
					action = mainThreadActions.Dequeue();
				}
				action();
			}
		}
	}
}

namespace Amazon.Runtime.Internal.Util
{
	public class Logger
	{
		private readonly Type type;

		private Logger(Type type)
		{
			this.type = type;
		}

		public static Logger GetLogger(Type type)
		{
			return new Logger(type);
		}

		public void InfoFormat(string messageFormat, params object[] args)
		{
			if ((Amazon.AWSConfigs.LoggingConfig.LogTo & Amazon.LoggingOptions.UnityLogger) != 0)
			{
				UnityEngine.Debug.Log(type.Name + ": " + string.Format(messageFormat, args));
			}
		}
	}
}

namespace Amazon.CognitoIdentity
{
	public class AmazonCognitoIdentityException : Amazon.Runtime.AmazonServiceException
	{
		public AmazonCognitoIdentityException(string message) : base(message)
		{
		}
	}
}

namespace Amazon.CognitoIdentity.Model
{
	// Temporary AWS credentials of an identity.
	public class Credentials
	{
		public DateTime Expiration { get; set; }
	}
}

namespace Amazon.CognitoServiceFolder
{
	// The remote side of Cognito Identity and Sync: one JSON file in the folder GAME_COGNITO_DIR names, read and
	// written under a lock (runs of the game that share the folder share the identities and datasets).
	internal class RemoteData
	{
		// "provider|token" -> identity id
		public Dictionary<string, string> Logins = new Dictionary<string, string>();
		public List<string> Identities = new List<string>();
		// "identityId/datasetName" -> dataset
		public Dictionary<string, RemoteDataset> Datasets = new Dictionary<string, RemoteDataset>();

		public class RemoteDataset
		{
			public long SyncCount;
			public List<Amazon.CognitoSync.SyncManager.Internal.LocalStoreData.StoredRecord> Records = new List<Amazon.CognitoSync.SyncManager.Internal.LocalStoreData.StoredRecord>();
		}

		private static readonly object processLock = new object();

		// Runs the change on the folder's data and writes it back; throws as without a network when no folder is set.
		public static T Change<T>(string service, Func<RemoteData, T> change)
		{
			string dir = Environment.GetEnvironmentVariable("GAME_COGNITO_DIR");
			if (string.IsNullOrEmpty(dir))
			{
				throw new Amazon.Runtime.AmazonServiceException(service + ": the service is not reachable, no network (GAME_COGNITO_DIR not set)");
			}
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "cognito.json");
			lock (processLock)
			{
				using (var guard = OpenExclusive(Path.Combine(dir, "cognito.lock")))
				{
					RemoteData data = File.Exists(path) ? JsonConvert.DeserializeObject<RemoteData>(File.ReadAllText(path)) : new RemoteData();
					T result = change(data);
					File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(data, Formatting.Indented));
					File.Move(path + ".tmp", path, true);
					return result;
				}
			}
		}

		// Another process holding the lock file: wait for it.
		private static FileStream OpenExclusive(string path)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException) when (i < 200)
				{
					Thread.Sleep(50);
				}
			}
		}
	}
}

namespace Amazon.CognitoIdentity
{
	// Client of the Cognito Identity service (GetId, GetCredentialsForIdentity).
	public class AmazonCognitoIdentityClient
	{
		// The identity the logins belong to: the one any of them is linked to, else a new one; the others are linked to it.
		// No logins: a new unauthenticated identity.
		public string GetId(string identityPoolId, RegionEndpoint region, IDictionary<string, string> logins)
		{
			return Amazon.CognitoServiceFolder.RemoteData.Change("Cognito Identity GetId", data =>
			{
				var keys = logins.Select(l => l.Key + "|" + l.Value).ToList();
				string identityId = keys.Where(k => data.Logins.ContainsKey(k)).Select(k => data.Logins[k]).FirstOrDefault();
				if (identityId == null)
				{
					identityId = region.SystemName + ":" + Guid.NewGuid().ToString();
					data.Identities.Add(identityId);
				}
				foreach (var key in keys)
				{
					data.Logins[key] = identityId;
				}
				return identityId;
			});
		}

		public Amazon.CognitoIdentity.Model.Credentials GetCredentialsForIdentity(string identityId)
		{
			return Amazon.CognitoServiceFolder.RemoteData.Change("Cognito Identity GetCredentialsForIdentity", data =>
			{
				if (!data.Identities.Contains(identityId))
				{
					throw new Amazon.Runtime.AmazonServiceException("Identity '" + identityId + "' not found.") { ErrorCode = "ResourceNotFoundException:" };
				}
				return new Amazon.CognitoIdentity.Model.Credentials { Expiration = DateTime.UtcNow.AddHours(1) };
			});
		}
	}
}

namespace Amazon.CognitoSync
{
	using Amazon.CognitoServiceFolder;

	// Client of the Cognito Sync service (ListRecords, UpdateRecords): the datasets of each identity, each with a sync
	// count that every update raises by one; a record keeps the dataset's count of its last change.
	public class AmazonCognitoSyncClient
	{
		public class ListRecordsResult
		{
			public List<Amazon.CognitoSync.SyncManager.Record> Records;
			public long DatasetSyncCount;
		}

		// The records changed after lastSyncCount.
		public ListRecordsResult ListRecords(string identityId, string datasetName, long lastSyncCount)
		{
			return Amazon.CognitoServiceFolder.RemoteData.Change("Cognito Sync ListRecords", data =>
			{
				RemoteData.RemoteDataset dataset;
				data.Datasets.TryGetValue(identityId + "/" + datasetName, out dataset);
				dataset = dataset ?? new RemoteData.RemoteDataset();
				return new ListRecordsResult
				{
					Records = dataset.Records.Where(r => r.SyncCount > lastSyncCount)
						.Select(r => new Amazon.CognitoSync.SyncManager.Record(r.Key, r.Value, r.SyncCount, r.LastModifiedDate, false)).ToList(),
					DatasetSyncCount = dataset.SyncCount
				};
			});
		}

		// Writes the patches, each made on the record's current sync count (else a ResourceConflictException, nothing written);
		// answers the records as stored.
		public List<Amazon.CognitoSync.SyncManager.Record> UpdateRecords(string identityId, string datasetName, List<Amazon.CognitoSync.SyncManager.Record> patches)
		{
			return Amazon.CognitoServiceFolder.RemoteData.Change("Cognito Sync UpdateRecords", data =>
			{
				string key = identityId + "/" + datasetName;
				RemoteData.RemoteDataset dataset;
				if (!data.Datasets.TryGetValue(key, out dataset))
				{
					data.Datasets[key] = dataset = new RemoteData.RemoteDataset();
				}
				foreach (var patch in patches)
				{
					var stored = dataset.Records.Find(r => r.Key == patch.Key);
					if ((stored == null ? 0 : stored.SyncCount) != patch.SyncCount)
					{
						throw new Amazon.Runtime.AmazonServiceException("Current SyncCount for: " + patch.Key + " is: " + (stored == null ? 0 : stored.SyncCount) + " not: " + patch.SyncCount) { ErrorCode = "ResourceConflictException" };
					}
				}
				dataset.SyncCount++;
				var result = new List<Amazon.CognitoSync.SyncManager.Record>();
				foreach (var patch in patches)
				{
					dataset.Records.RemoveAll(r => r.Key == patch.Key);
					dataset.Records.Add(new Amazon.CognitoSync.SyncManager.Internal.LocalStoreData.StoredRecord
					{
						Key = patch.Key, Value = patch.Value, SyncCount = dataset.SyncCount, LastModifiedDate = patch.LastModifiedDate
					});
					result.Add(new Amazon.CognitoSync.SyncManager.Record(patch.Key, patch.Value, dataset.SyncCount, patch.LastModifiedDate, false));
				}
				return result;
			});
		}
	}
}

namespace Amazon.CognitoSync.SyncManager
{
	// Here rather than in Amazon.CognitoSync: src's AWSCognito names it while importing only the SyncManager namespaces.
	public class AmazonCognitoSyncConfig
	{
		public RegionEndpoint RegionEndpoint { get; set; }
	}

	// A dataset entry; a null Value marks a deleted record.
	public class Record
	{
		public Record(string key, string value, long syncCount, DateTime? lastModifiedDate, bool isModified)
		{
			Key = key;
			Value = value;
			SyncCount = syncCount;
			LastModifiedDate = lastModifiedDate;
			IsModified = isModified;
		}

		public string Key { get; private set; }
		public string Value { get; private set; }
		public long SyncCount { get; private set; }
		public DateTime? LastModifiedDate { get; private set; }
		public bool IsModified { get; private set; }
	}

	// A record changed both here and remotely; each resolution takes the remote sync count,
	// so that the resolved record can be written over the remote one.
	public class SyncConflict
	{
		public SyncConflict(Record remoteRecord, Record localRecord)
		{
			RemoteRecord = remoteRecord;
			LocalRecord = localRecord;
			Key = remoteRecord != null ? remoteRecord.Key : localRecord.Key;
		}

		public string Key { get; private set; }
		public Record RemoteRecord { get; private set; }
		public Record LocalRecord { get; private set; }

		private long RemoteSyncCount
		{
			get { return RemoteRecord != null ? RemoteRecord.SyncCount : LocalRecord.SyncCount; }
		}

		public Record ResolveWithRemoteRecord()
		{
			return new Record(Key, RemoteRecord.Value, RemoteRecord.SyncCount, RemoteRecord.LastModifiedDate, false);
		}

		public Record ResolveWithLocalRecord()
		{
			return new Record(Key, LocalRecord.Value, RemoteSyncCount, LocalRecord.LastModifiedDate, true);
		}

		public Record ResolveWithValue(string newValue)
		{
			return new Record(Key, newValue, RemoteSyncCount, DateTime.UtcNow, true);
		}
	}

	public class DatasetMetadata
	{
		public DatasetMetadata(string datasetName)
		{
			DatasetName = datasetName;
		}

		public string DatasetName { get; private set; }
	}

	public static class DatasetUtils
	{
		public const string UNKNOWN_IDENTITY_ID = "unknown";

		private static readonly Regex DatasetNamePattern = new Regex("^[a-zA-Z0-9_.:-]{1,128}$");

		public static void ValidateDatasetName(string datasetName)
		{
			if (datasetName == null || !DatasetNamePattern.IsMatch(datasetName))
			{
				throw new ArgumentException("Invalid dataset name: " + datasetName);
			}
		}
	}
}

namespace Amazon.CognitoSync.SyncManager.Internal
{
	// On-disk form of the local store, shared by SQLiteLocalStorage and SQLiteLocalStorageReader.
	internal class LocalStoreData
	{
		public List<StoredDataset> Datasets = new List<StoredDataset>();

		public class StoredDataset
		{
			public string IdentityId;
			public string DatasetName;
			public List<StoredRecord> Records = new List<StoredRecord>();
		}

		public class StoredRecord
		{
			public string Key;
			public string Value;
			public long SyncCount;
			public DateTime? LastModifiedDate;
			public bool IsModified;
		}

		public static string PathOf(string fileName)
		{
			return Path.Combine(Application.persistentDataPath, fileName);
		}

		public static LocalStoreData Read(string path)
		{
			return JsonConvert.DeserializeObject<LocalStoreData>(File.ReadAllText(path)) ?? new LocalStoreData();
		}

		public void Write(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, JsonConvert.SerializeObject(this, Formatting.Indented));
			File.Move(tmp, path, true);
		}

		public StoredDataset Find(string identityId, string datasetName)
		{
			return Datasets.Find(d => d.IdentityId == identityId && d.DatasetName == datasetName);
		}

		public static Record ToRecord(StoredRecord r)
		{
			return new Record(r.Key, r.Value, r.SyncCount, r.LastModifiedDate, r.IsModified);
		}
	}

	// Cognito Sync's local store of datasets and records, kept in a file under Application.persistentDataPath.
	public class SQLiteLocalStorage : IDisposable
	{
		private const string FileName = "aws_cognito_sync.db";

		private readonly string path;
		private readonly LocalStoreData data;

		public SQLiteLocalStorage()
		{
			path = LocalStoreData.PathOf(FileName);
			if (File.Exists(path))
			{
				data = LocalStoreData.Read(path);
			}
			else
			{
				data = new LocalStoreData();
				data.Write(path);
			}
		}

		public void CreateDataset(string identityId, string datasetName)
		{
			lock (data)
			{
				if (data.Find(identityId, datasetName) == null)
				{
					data.Datasets.Add(new LocalStoreData.StoredDataset { IdentityId = identityId, DatasetName = datasetName });
					data.Write(path);
				}
			}
		}

		public List<DatasetMetadata> GetDatasetMetadata(string identityId)
		{
			lock (data)
			{
				return data.Datasets.Where(d => d.IdentityId == identityId).Select(d => new DatasetMetadata(d.DatasetName)).ToList();
			}
		}

		// Moves the datasets of one identity to another; a name the new identity already has
		// is kept as "name.oldIdentityId" (a merged dataset).
		public void ChangeIdentityId(string oldIdentityId, string newIdentityId)
		{
			lock (data)
			{
				foreach (var dataset in data.Datasets.Where(d => d.IdentityId == oldIdentityId).ToList())
				{
					if (data.Find(newIdentityId, dataset.DatasetName) != null)
					{
						dataset.DatasetName = dataset.DatasetName + "." + oldIdentityId;
					}
					dataset.IdentityId = newIdentityId;
				}
				data.Write(path);
			}
		}

		// For the dataset class that reads and writes records (the project's MyDataset).
		public List<Record> GetRecords(string identityId, string datasetName)
		{
			lock (data)
			{
				var dataset = data.Find(identityId, datasetName);
				return dataset == null ? new List<Record>() : dataset.Records.Select(LocalStoreData.ToRecord).ToList();
			}
		}

		public void PutRecords(string identityId, string datasetName, List<Record> records)
		{
			lock (data)
			{
				var dataset = data.Find(identityId, datasetName);
				if (dataset == null)
				{
					dataset = new LocalStoreData.StoredDataset { IdentityId = identityId, DatasetName = datasetName };
					data.Datasets.Add(dataset);
				}
				foreach (var record in records)
				{
					dataset.Records.RemoveAll(r => r.Key == record.Key);
					dataset.Records.Add(new LocalStoreData.StoredRecord
					{
						Key = record.Key,
						Value = record.Value,
						SyncCount = record.SyncCount,
						LastModifiedDate = record.LastModifiedDate,
						IsModified = record.IsModified
					});
				}
				data.Write(path);
			}
		}

		public void WipeData()
		{
			lock (data)
			{
				data.Datasets.Clear();
				data.Write(path);
			}
		}

		public void Dispose()
		{
		}
	}

	// Reads a record from a local store file of an older version, by file name under Application.persistentDataPath.
	public class SQLiteLocalStorageReader : IDisposable
	{
		private readonly string path;

		public SQLiteLocalStorageReader(string fileName)
		{
			path = LocalStoreData.PathOf(fileName);
		}

		public bool DatabaseExists
		{
			get { return File.Exists(path); }
		}

		public Record GetRecord(string identityId, string datasetName, string key)
		{
			var dataset = LocalStoreData.Read(path).Find(identityId, datasetName);
			var record = dataset == null ? null : dataset.Records.Find(r => r.Key == key);
			return record == null ? null : LocalStoreData.ToRecord(record);
		}

		public void Dispose()
		{
		}
	}
}
