// Stand-in for the AWS Mobile SDK for Unity (AWSSDK.Core, AWSSDK.CognitoIdentity, AWSSDK.CognitoSync): main-thread plumbing, config, logging, exceptions and Cognito Sync's local dataset store (a JSON file under Application.persistentDataPath); no network, the identity and sync services are not rebuilt.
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

		public void ExecuteOnMainThread(Action action)
		{
			lock (mainThreadActions)
			{
				mainThreadActions.Enqueue(action);
			}
		}

		internal void RunMainThreadActions()
		{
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
	// Temporary AWS credentials of an identity; nothing in src uses it beyond the namespace.
	public class Credentials
	{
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
