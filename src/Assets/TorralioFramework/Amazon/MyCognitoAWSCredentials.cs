// Stand-in for the project's copy of the AWS SDK's CognitoAWSCredentials (Cognito Identity sign-in service): logins, the identity id kept in the save game, identity change events; the identity and credentials come from the service's client (AmazonCognitoIdentityClient, whose remote side the setting GAME_COGNITO_DIR names; unset, it fails as without a network).
using System;
using System.Collections.Generic;
using System.Threading;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using SaveGame;

namespace Amazon.CognitoIdentity
{
	public class MyCognitoAWSCredentials : MyRefreshingAWSCredentials, ISaveable
	{
		public class IdentityIdResult
		{
			public string Response { get; set; }
			public Exception Exception { get; set; }
		}

		// An identity as the service (or a developer provider) answered it, with the login token that goes with it.
		public class IdentityState
		{
			public IdentityState(string identityId, string loginProvider, string loginToken, bool fromCache)
			{
				IdentityId = identityId;
				LoginProvider = loginProvider;
				LoginToken = loginToken;
				FromCache = fromCache;
			}

			public string IdentityId { get; private set; }
			public string LoginProvider { get; private set; }
			public string LoginToken { get; private set; }
			public bool FromCache { get; private set; }
		}

		public class IdentityChangingArgs : EventArgs
		{
			public IdentityChangingArgs(string oldIdentityId, string newIdentityId)
			{
				OldIdentityId = oldIdentityId;
				NewIdentityId = newIdentityId;
			}

			public string OldIdentityId { get; private set; }
			public string NewIdentityId { get; private set; }
		}

		public class IdentityChangedArgs : EventArgs
		{
			public IdentityChangedArgs(string oldIdentityId, string newIdentityId)
			{
				OldIdentityId = oldIdentityId;
				NewIdentityId = newIdentityId;
			}

			public string OldIdentityId { get; private set; }
			public string NewIdentityId { get; private set; }
		}

		private const string IdentityIdKey = "MyCognitoAWSCredentials.identityId";

		private readonly string identityPoolId;
		private readonly RegionEndpoint region;
		// provider name -> login token
		private readonly Dictionary<string, string> logins = new Dictionary<string, string>();
		private readonly object identityLock = new object();
		private volatile string identityId;
		private readonly AmazonCognitoIdentityClient client = new AmazonCognitoIdentityClient();

		// Raised before and after the identity id changes (to null when cleared), on the thread that changed it.
		public event EventHandler<IdentityChangingArgs> IdentityChangingEvent = delegate { };
		public event EventHandler<IdentityChangedArgs> IdentityChangedEvent = delegate { };

		public MyCognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			this.identityPoolId = identityPoolId;
			this.region = region;
		}

		public string IdentityId
		{
			get { return identityId; }
		}

		public bool IsIdentitySet
		{
			get { return !string.IsNullOrEmpty(identityId); }
		}

		public Dictionary<string, string> Logins
		{
			get { return logins; }
		}

		public Dictionary<string, string> CloneLogins
		{
			get { return new Dictionary<string, string>(logins); }
		}

		// The identity id known from before (kept in the save game), without asking the service.
		public string GetCachedIdentityId()
		{
			return identityId;
		}

		public void AddLogin(string providerName, string token)
		{
			logins[providerName] = token;
			ClearCredentials();
		}

		public void RemoveLogin(string providerName)
		{
			logins.Remove(providerName);
			ClearCredentials();
		}

		public bool ContainsProvider(string providerName)
		{
			return logins.ContainsKey(providerName);
		}

		// Forgets the identity, its credentials and the logins.
		public void Clear()
		{
			ClearIdentityCache();
			logins.Clear();
			ClearCredentials();
		}

		public virtual void ClearIdentityCache()
		{
			UpdateIdentity(null);
		}

		// Gets the identity id on a background thread (the request may wait for the service and for the main thread)
		// and answers on the main thread: Response is the id, or Exception says why there is none.
		public void GetIdentityIdAsync(Action<IdentityIdResult> callback)
		{
			UnityRequestQueue.Instance.RunInBackground(() =>
			{
				var result = new IdentityIdResult();
				try
				{
					result.Response = GetIdentityId();
				}
				catch (Exception e)
				{
					result.Exception = e;
				}
				UnityRequestQueue.Instance.ExecuteOnMainThread(() => callback(result));
			});
		}

		private string GetIdentityId()
		{
			lock (identityLock)
			{
				if (!IsIdentitySet)
				{
					ApplyIdentityState(RefreshIdentity());
				}
				return identityId;
			}
		}

		// Asks the service for the identity of the current logins (GetId); a known identity is kept as it is.
		protected virtual IdentityState RefreshIdentity()
		{
			if (IsIdentitySet)
			{
				return new IdentityState(identityId, null, null, true);
			}
			return new IdentityState(client.GetId(identityPoolId, region, CloneLogins), null, null, false);
		}

		// Refreshes the identity, then asks the service for its credentials (GetCredentialsForIdentity).
		protected override CredentialsRefreshState GenerateNewCredentials()
		{
			lock (identityLock)
			{
				ApplyIdentityState(RefreshIdentity());
			}
			var credentials = client.GetCredentialsForIdentity(identityId);
			return new CredentialsRefreshState(credentials, credentials.Expiration);
		}

		private void ApplyIdentityState(IdentityState state)
		{
			if (!state.FromCache && !string.IsNullOrEmpty(state.LoginProvider))
			{
				logins[state.LoginProvider] = state.LoginToken;
			}
			UpdateIdentity(state.IdentityId);
		}

		private void UpdateIdentity(string newIdentityId)
		{
			string oldIdentityId = identityId;
			if (string.Equals(oldIdentityId ?? string.Empty, newIdentityId ?? string.Empty, StringComparison.Ordinal))
			{
				return;
			}
			IdentityChangingEvent(this, new IdentityChangingArgs(oldIdentityId, newIdentityId));
			identityId = newIdentityId;
			ClearCredentials();
			IdentityChangedEvent(this, new IdentityChangedArgs(oldIdentityId, newIdentityId));
		}

		public virtual void OnSave(ISaver saverLocal, ISaver saverServer)
		{
			saverLocal.SaveItem(IdentityIdKey, identityId ?? string.Empty);
		}

		public virtual void CleanupBeforeOnLoad()
		{
			identityId = null;
			ClearCredentials();
		}

		public virtual void OnLoad(ILoader loaderLocal, ILoader loaderServer)
		{
			string loaded = loaderLocal.LoadItem(IdentityIdKey, string.Empty);
			identityId = string.IsNullOrEmpty(loaded) ? null : loaded;
		}
	}
}
