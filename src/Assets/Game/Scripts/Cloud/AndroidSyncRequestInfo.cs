/// <summary>
/// Sync request that also carries a Google ID token, which AWSCognito compares and adds as a login.
/// </summary>
public class AndroidSyncRequestInfo : SyncRequestInfo
{
	public string GoogleIdToken { get; private set; }

	public AndroidSyncRequestInfo(string googlePlayerId, string googleIdToken, string facebookUserId, string facebookAccessToken) : base(googlePlayerId, facebookUserId, facebookAccessToken)
	{
		this.GoogleIdToken = googleIdToken;
	}
}
