// Stand-in for the project's client of the Cognito Sync service (remote dataset storage): a request needs the identity's credentials, and the sign-in and sync services are not rebuilt, so every request fails as without a network.
using Amazon.CognitoIdentity;
using Amazon.Runtime;

namespace Amazon.CognitoSync.SyncManager.Internal
{
	public class MyCognitoSyncStorage
	{
		private readonly MyCognitoAWSCredentials credentials;
		private readonly AmazonCognitoSyncConfig config;

		public MyCognitoSyncStorage(MyCognitoAWSCredentials credentials, AmazonCognitoSyncConfig config)
		{
			this.credentials = credentials;
			this.config = config;
		}

		// The first request of a sync: the records of the dataset changed remotely since lastSyncCount.
		// Blocks (background thread only); throws an AmazonServiceException when the service can't be reached.
		public void ListUpdates(string identityId, string datasetName, long lastSyncCount)
		{
			credentials.GetCredentials();
			throw new AmazonServiceException(string.Format(
				"Cognito Sync ListRecords of {0}/{1} since {2} failed: the service ({3}) is not reachable, no network",
				identityId, datasetName, lastSyncCount, config.RegionEndpoint));
		}
	}
}
