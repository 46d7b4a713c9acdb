/*
 * Adds a developer-authenticated Cognito login on top of the base credentials, backed by a Game
 * Center identity-verification signature. Setting a Game Center player ID adds or removes the
 * developer provider login. RefreshIdentity runs on a background thread and checks whether the
 * cached developer token is missing or expired. If so, it gets a signature on the main thread,
 * posts it as JSON to the backend URL from a coroutine, and blocks until the coroutine reports an
 * identity and token. Token expiry and player ID persist through the local saver only.
 */
using Amazon.CognitoIdentity.Model;
using Amazon.CognitoSync.SyncManager;
using Amazon.Runtime;
using Amazon.Util;
using Leaderboards;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;


namespace Amazon.CognitoIdentity
{
	public class DeveloperAuthenticatedCredentials : MyCognitoAWSCredentials
	{
		private string developerProviderName;

		private string backendUrl;

		private string gameCenterPlayerId;

		/// <summary>
		/// Stored already reduced by DeveloperTokenPreemptExpiryTime; DateTime.MinValue means the
		/// token counts as expired, so the next RefreshIdentity contacts the backend.
		/// </summary>
		private DateTime tokenExpiration;

		public DeveloperAuthenticatedCredentials(string identityPoolId, RegionEndpoint region, string developerProviderName, string backendUrl) : base(identityPoolId, region)
		{
			this.developerProviderName = developerProviderName;
			this.backendUrl = backendUrl;
			this.PreemptExpiryTime = TimeSpan.FromMinutes(1.0);
		}

		public string GameCenterPlayerId
		{
			get
			{
				return this.gameCenterPlayerId;
			}
			set
			{
				// The setter does nothing only when the ID matches case-insensitively and the
				// provider login already exists; any other assignment resets the expiry so the
				// next refresh fetches a fresh token.
				if (string.Equals(this.gameCenterPlayerId, value, StringComparison.OrdinalIgnoreCase) && this.ContainsProvider(this.developerProviderName))
				{
					return;
				}
				this.gameCenterPlayerId = value;
				this.tokenExpiration = DateTime.MinValue;
				if (string.IsNullOrEmpty(value))
				{
					Debug.Log("removed Game Center provider");
					this.RemoveLogin(this.developerProviderName);
				}
				else
				{
					Debug.Log("added Game Center provider");
					// The empty token is what RefreshIdentity reads as "no cached developer
					// token", so adding the login forces a backend call.
					this.AddLogin(this.developerProviderName, string.Empty);
				}
			}
		}

		public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
		{
			base.OnSave(saverLocal, saverServer);
			saverLocal.SaveItem("DevAuth.tokenExpiration", this.tokenExpiration);
			saverLocal.SaveItem("DevAuth.gameCenterPlayerId", this.gameCenterPlayerId);
		}

		public override void CleanupBeforeOnLoad()
		{
			base.CleanupBeforeOnLoad();
		}

		public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
		{
			base.OnLoad(loaderLocal, loaderServer);
			// Both values come from the local loader; defaults of MinValue and empty leave the
			// token marked expired and no player ID.
			this.tokenExpiration = loaderLocal.LoadItem("DevAuth.tokenExpiration", DateTime.MinValue);
			this.gameCenterPlayerId = loaderLocal.LoadItem("DevAuth.gameCenterPlayerId", string.Empty);
		}

		protected override MyRefreshingAWSCredentials.CredentialsRefreshState GenerateNewCredentials()
		{
			return base.GenerateNewCredentials();
		}

		public override void ClearIdentityCache()
		{
			base.ClearIdentityCache();
		}

		protected override MyCognitoAWSCredentials.IdentityState RefreshIdentity()
		{
			Debug.Log("DeveloperAuthenticatedCredentials.RefreshIdentity...");
			// It must not run on the main thread: it blocks on a wait handle that only a
			// main-thread coroutine sets, so calling it there would never return.
			if (UnityInitializer.IsMainThread())
			{
				throw new InvalidOperationException("RefreshIdentity must be called from a background thread");
			}
			bool hasDeveloperProvider = this.ContainsProvider(this.developerProviderName);
			if (!hasDeveloperProvider)
			{
				// Without the developer login the base Cognito refresh is used unchanged.
				return base.RefreshIdentity();
			}
			bool needsRefresh = false;
			if (!this.IsIdentitySet)
			{
				needsRefresh = true;
				Debug.Log("RefreshIdentity, identity not set, refreshing developer token");
			}
			else if (string.IsNullOrEmpty(this.Logins[this.developerProviderName]))
			{
				needsRefresh = true;
				Debug.Log("RefreshIdentity, no cached developer token, refreshing");
			}
			else
			{
				// Example: at 12:00 with expiration 12:05 the span is -5 minutes and the token is
				// kept; at 12:06 the span is +1 minute and a refresh starts.
				TimeSpan timeSpan = AWSSDKUtils.CorrectedUtcNow - this.tokenExpiration;
				if (timeSpan >= TimeSpan.Zero)
				{
					needsRefresh = true;
					Debug.LogFormat("RefreshIdentity, developer token expired {0} ago, refreshing", new object[]
					{
						timeSpan
					});
				}
				else
				{
					Debug.LogFormat("RefreshIdentity, developer token is valid, will expire after {0}", new object[]
					{
						timeSpan.Negate()
					});
				}
			}
			if (needsRefresh)
			{
				// This call itself blocks until the main thread has produced a signature, or null
				// when Game Center is unauthenticated, the player ID differs or signing fails.
				GameCenterPlayerVerificationData identityVerificationData = this.GetIdentityVerificationData();
				if (identityVerificationData == null)
				{
					throw new AmazonCognitoIdentityException("RefreshIdentity, getIdentityVerificationData failed");
				}
				MyCognitoAWSCredentials.IdentityState state = null;
				AutoResetEvent waitHandle = new AutoResetEvent(false);
				MainThreadQueue.Instance.BeginInvokeOnMainThread(delegate()
				{
					// Clearing the token and expiry before the request means a failed request
					// leaves the credentials marked as needing refresh.
					this.Logins[this.developerProviderName] = string.Empty;
					this.tokenExpiration = DateTime.MinValue;
					Game.Instance.StartCoroutine(this.CoContactProvider(identityVerificationData, delegate(MyCognitoAWSCredentials.IdentityState s, DateTime exp)
					{
						if (s != null)
						{
							// Example: a backend expiration of 13:00 is stored as 12:59, so the
							// token is renewed one minute early.
							this.tokenExpiration = exp - DeveloperAuthenticatedCredentials.DeveloperTokenPreemptExpiryTime;
						}
						state = s;
						waitHandle.Set();
					}));
				});
				// CoContactProvider invokes its callback on the error, parse-failure and success
				// paths, and each of them releases this wait.
				waitHandle.WaitOne();
				if (state == null)
				{
					throw new AmazonCognitoIdentityException("ContactProvider failed");
				}
				Debug.Log("DeveloperAuthenticatedCredentials.RefreshIdentity ok");
				return state;
			}
			// Still-valid cached token: the identity is rebuilt from the current ID and stored
			// login without any network call.
			return new MyCognitoAWSCredentials.IdentityState(this.IdentityId, this.developerProviderName, this.Logins[this.developerProviderName], true);
		}

		private GameCenterPlayerVerificationData GetIdentityVerificationData()
		{
			Debug.Log("AWSCognito.GetIdentityVerificationData");
			if (UnityInitializer.IsMainThread())
			{
				throw new System.InvalidOperationException("GetIdentityVerificationData must be called from a background thread");
			}
			// The lambda sets the handle after data is assigned, so the value read after WaitOne
			// is the callback's result.
			ManualResetEvent waitHandle = new ManualResetEvent(false);
			GameCenterPlayerVerificationData data = null;
			Amazon.Runtime.Internal.UnityRequestQueue.Instance.ExecuteOnMainThread(delegate()
			{
				this.GetIdentityVerificationDataMainThread(delegate(GameCenterPlayerVerificationData d)
				{
					data = d;
					waitHandle.Set();
				});
			});
			waitHandle.WaitOne();
			return data;
		}

		private void GetIdentityVerificationDataMainThread(Action<GameCenterPlayerVerificationData> callback)
		{
			Debug.Log("AWSCognito.GetIdentityVerificationDataMainThread");
			if (!Leaderboards.LeaderboardService.Instance.IsGameCenter)
			{
				throw new System.InvalidOperationException("not Game Center");
			}
			if (!Leaderboards.LeaderboardService.Instance.IsAuthenticated)
			{
				callback(null);
				return;
			}
			// A copy of the logins without the developer provider is sent to the backend as the
			// other linked logins.
			Dictionary<string, string> logins = this.CloneLogins;
			bool removed = logins.Remove(this.developerProviderName);
			if (!removed)
			{
				// The caller only reaches here when the provider is present, so a missing entry
				// means the logins changed in between.
				throw new Exception("developerProviderName not found in logins");
			}
			IGameCenter gameCenter = (IGameCenter)LeaderboardService.Instance.Leaderboard;
			string localPlayerId = gameCenter.LocalPlayerId;
			// The signature must belong to the player the credentials were set up for; a different
			// signed-in player yields null, which RefreshIdentity turns into an exception.
			if (!string.Equals(this.gameCenterPlayerId, localPlayerId, StringComparison.OrdinalIgnoreCase))
			{
				Debug.LogWarningFormat("AWSCognito.GetIdentityVerificationDataMainThread, GC player ID is expected to be {0}, but current is {1}", new object[]
				{
					this.gameCenterPlayerId,
					localPlayerId
				});
				callback(null);
				return;
			}
			// Declared before assignment so the lambda can refer to itself and unsubscribe, making
			// the handler one-shot.
			IGameCenter.IdentityVerificationSignatureGeneratedCallbackIos onSignatureGenerated = null;
			onSignatureGenerated = delegate(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
			{
				Debug.LogFormat("AWSCognito.GetIdentityVerificationDataMainThread, onSignatureGenerated success={0}", new object[]
				{
					success
				});
				gameCenter.IdentityVerificationSignatureGeneratedIos -= onSignatureGenerated;
				if (!success)
				{
					callback(null);
					return;
				}
				GameCenterPlayerVerificationData obj = new GameCenterPlayerVerificationData
				{
					PlayerId = this.gameCenterPlayerId,
					BundleId = "com.torralio.DeadAheadTactics",
					PublicKeyUrl = publicKeyUrl,
					Signature = signatureBase64,
					Salt = saltBase64,
					Timestamp = timestamp,
					Logins = logins
				};
				callback(obj);
			};
			// Subscribing before requesting the signature ensures the event is not raised before a
			// handler is attached.
			gameCenter.IdentityVerificationSignatureGeneratedIos += onSignatureGenerated;
			gameCenter.GenerateIdentityVerificationSignature();
		}

		private IEnumerator CoContactProvider(GameCenterPlayerVerificationData identityVerificationData, Action<MyCognitoAWSCredentials.IdentityState, DateTime> callback)
		{
			Debug.Log("CoContactProvider...");
			// The whole verification object, including the cloned logins, becomes a compact JSON
			// body; passing postData makes WWW issue a POST.
			string request = JsonConvert.SerializeObject(identityVerificationData, Formatting.None);
			byte[] postData = Encoding.UTF8.GetBytes(request);
			Dictionary<string, string> headers = new Dictionary<string, string>
			{
				{
					"Content-Type",
					"application/json"
				}
			};
			WWW www = new WWW(this.backendUrl, postData, headers);
			yield return www;
			// Any transport or HTTP error reports (null, default) so the waiting thread is
			// released with a failure.
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogWarningFormat("CoContactProvider www error: {0}; text: {1}", new object[]
				{
					www.error,
					www.text
				});
				www.Dispose();
				callback(null, default(DateTime));
				yield break;
			}
			// The bytes are read before Dispose, since the response must be available after the
			// WWW object is released.
			byte[] bytes = www.bytes;
			www.Dispose();
			JObject json;
			try
			{
				string responseText = Encoding.UTF8.GetString(bytes);
				json = JObject.Parse(responseText);
			}
			catch (System.Exception ex)
			{
				Debug.LogWarning("CoContactProvider exception: " + ex);
				callback(null, default(DateTime));
				yield break;
			}
			MyCognitoAWSCredentials.IdentityState state;
			DateTime expiration;
			if (!this.ParseJson(json, out state, out expiration))
			{
				callback(null, default(DateTime));
				yield break;
			}
			callback(state, expiration);
		}

		/// <summary>
		/// Succeeds only if IdentityId and Token are JSON strings and Expiration is a JSON integer;
		/// any other shape logs a warning and returns false with state null.
		/// </summary>
		private bool ParseJson(JObject json, out MyCognitoAWSCredentials.IdentityState state, out DateTime expiration)
		{
			state = null;
			expiration = new DateTime();
			JToken jtoken;
			string identityId;
			if (json.TryGetValue("IdentityId", out jtoken) && jtoken.Type == JTokenType.String)
			{
				identityId = jtoken.ToString();
			}
			else
			{
				Debug.LogWarning("CoContactProvider, failed to parse json, IdentityId");
				return false;
			}
			string token;
			if (json.TryGetValue("Token", out jtoken) && jtoken.Type == JTokenType.String)
			{
				token = jtoken.ToString();
			}
			else
			{
				Debug.LogWarning("CoContactProvider, failed to parse json, Token");
				return false;
			}
			if (json.TryGetValue("Expiration", out jtoken) && jtoken.Type == JTokenType.Integer)
			{
				// The integer is converted by TimeUtils.ConvertToDateTime; a value outside int
				// range would fail the cast.
				expiration = TimeUtils.ConvertToDateTime((int)jtoken);
			}
			else
			{
				Debug.LogWarning("CoContactProvider, failed to parse json, Expiration");
				return false;
			}
			bool hasIgnoredProviders = false;
			// IgnoredProviders only affects the log message; its value is not read.
			if (json.TryGetValue("IgnoredProviders", out jtoken))
			{
				hasIgnoredProviders = true;
			}
			TimeSpan timeSpan = expiration - AWSSDKUtils.CorrectedUtcNow;
			Debug.LogFormat("CoContactProvider ok, IdentityId={0}{1}, token will expire after {2}", new object[]
			{
				identityId,
				hasIgnoredProviders ? ", Facebook is ignored" : string.Empty,
				timeSpan
			});
			// The token is stored under the developer provider name, matching the key
			// RefreshIdentity reads from Logins.
			state = new MyCognitoAWSCredentials.IdentityState(identityId, this.developerProviderName, token, false);
			return true;
		}

		/// <summary>
		/// Safety margin subtracted from the backend's expiration.
		/// </summary>
		private static readonly TimeSpan DeveloperTokenPreemptExpiryTime = TimeSpan.FromMinutes(1.0);
	}
}
