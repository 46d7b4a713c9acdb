/// <summary>
/// Carries the Game Center player id, the Facebook user id and the Facebook access token for a
/// sync; only FacebookUserId can change after construction.
/// </summary>
public class SyncRequestInfo
{
	public SyncRequestInfo (string gameCenterPlayerId, string facebookUserId, string facebookAccessToken)
	{
		GameCenterPlayerId = gameCenterPlayerId;
		FacebookUserId = facebookUserId;
		FacebookAccessToken = facebookAccessToken;
	}

	public string GameCenterPlayerId { get; private set; }

	public string FacebookUserId { get; set; }

	public string FacebookAccessToken { get; private set; }
}
