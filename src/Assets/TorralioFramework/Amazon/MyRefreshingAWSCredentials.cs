// Stand-in for the project's copy of the AWS SDK's RefreshingAWSCredentials (sign-in service credentials): keeps the credentials until shortly before they expire and has the subclass renew them.
using System;
using Amazon.CognitoIdentity.Model;
using Amazon.Util;

namespace Amazon.Runtime
{
	public abstract class MyRefreshingAWSCredentials
	{
		public class CredentialsRefreshState
		{
			public CredentialsRefreshState(Credentials credentials, DateTime expiration)
			{
				Credentials = credentials;
				Expiration = expiration;
			}

			public Credentials Credentials { get; private set; }
			public DateTime Expiration { get; private set; }
		}

		private readonly object refreshLock = new object();
		private volatile CredentialsRefreshState currentState;

		// The credentials are renewed this long before they expire.
		public TimeSpan PreemptExpiryTime { get; set; }

		// The credentials that sign a request to the AWS services. May ask the service, so not for the main thread.
		public Credentials GetCredentials()
		{
			lock (refreshLock)
			{
				CredentialsRefreshState state = currentState;
				if (state == null || AWSSDKUtils.CorrectedUtcNow >= state.Expiration - PreemptExpiryTime)
				{
					state = GenerateNewCredentials();
					currentState = state;
				}
				return state.Credentials;
			}
		}

		// Without the lock: the main thread may clear while a refresh waits for it.
		protected void ClearCredentials()
		{
			currentState = null;
		}

		protected abstract CredentialsRefreshState GenerateNewCredentials();
	}
}
