// Stand-in for the Cognito Sync SDK's sync result event arguments as the project's MyDataset raises them (sync service).
using System;
using System.Collections.Generic;

namespace Amazon.CognitoSync.SyncManager
{
	public class MySyncSuccessEventArgs : EventArgs
	{
		public MySyncSuccessEventArgs(List<Record> updatedRecords)
		{
			UpdatedRecords = updatedRecords;
		}

		// The records the sync brought from the remote side.
		public List<Record> UpdatedRecords { get; private set; }
	}

	public class MySyncFailureEventArgs : EventArgs
	{
		public MySyncFailureEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
