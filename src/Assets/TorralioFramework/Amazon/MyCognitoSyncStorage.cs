// Stand-in for the project's client of the Cognito Sync service (remote dataset storage): each request first gets the identity's credentials, then asks the service's client (AmazonCognitoSyncClient, whose remote side the setting GAME_COGNITO_DIR names; unset, it fails as without a network).
using System.Collections.Generic;
using Amazon.CognitoIdentity;
using Amazon.Runtime;

namespace Amazon.CognitoSync.SyncManager.Internal
{
	public class MyCognitoSyncStorage
	{
		private readonly MyCognitoAWSCredentials credentials;
		private readonly AmazonCognitoSyncConfig config;
		private readonly AmazonCognitoSyncClient client = new AmazonCognitoSyncClient();

		public MyCognitoSyncStorage(MyCognitoAWSCredentials credentials, AmazonCognitoSyncConfig config)
		{
			this.credentials = credentials;
			this.config = config;
		}

		// The first request of a sync: the records of the dataset changed remotely since lastSyncCount.
		// Blocks (background thread only); throws an AmazonServiceException when the service can't be reached.
		public AmazonCognitoSyncClient.ListRecordsResult ListUpdates(string identityId, string datasetName, long lastSyncCount)
		{
			credentials.GetCredentials();
			return client.ListRecords(identityId, datasetName, lastSyncCount);
		}

		// Writes the locally changed records; a record changed remotely meanwhile throws (ResourceConflictException).
		public List<Record> PutRecords(string identityId, string datasetName, List<Record> records)
		{
			credentials.GetCredentials();
			return client.UpdateRecords(identityId, datasetName, records);
		}
	}
}
