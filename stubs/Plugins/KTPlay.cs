// Stand-in for the KTPlay SDK (KTPlay community overlay, KTAccountManager): offline, never available, nobody logged in; calls log, and the delegates never fire (nothing happens offline).
using System;
using System.Collections;
using UnityEngine;

public class KTPlay : MonoBehaviour
{
	// The KTPlay service is not reachable here: never enabled, so the overlay never shows.
	public static bool IsEnabled()
	{
		return false;
	}

	public static bool IsShowing()
	{
		return false;
	}

	public static void Show()
	{
		Debug.Log("KTPlay.Show: KTPlay is offline, nothing shown");
	}

	public static void Dismiss()
	{
		Debug.Log("KTPlay.Dismiss");
	}

	public static void SetNotificationEnabled(bool enabled)
	{
		Debug.Log("KTPlay.SetNotificationEnabled " + enabled);
	}

	public static void SetViewDidAppearDelegate(Action callback)
	{
	}

	public static void SetViewDidDisappearDelegate(Action callback)
	{
	}

	public static void SetAvailabilityChangedDelegate(Action<bool> callback)
	{
	}

	public static void SetDidDispatchRewardsDelegate(Action<KTPlayReward> callback)
	{
	}

	public static void SetActivityStatusChangedDelegate(Action<bool> callback)
	{
	}
}

public static class KTAccountManager
{
	public static bool isLoggedIn()
	{
		return false;
	}

	public static void SetLoginStatusChangeDelegate(Action<bool, KTUser> callback)
	{
	}

	public static void LoginWithGameUser(string gameUserId, Action<KTUser, KTError> callback)
	{
		Debug.Log("KTAccountManager.LoginWithGameUser " + gameUserId + ": KTPlay is offline");
		callback(null, KTError.Offline());
	}

	public static void UpdateProfile(string nickname, string avatarPath, int gender, Action<bool, KTUser, KTError> callback)
	{
		Debug.Log("KTAccountManager.UpdateProfile " + nickname + ": KTPlay is offline");
		callback(false, null, KTError.Offline());
	}

	public static void Logout()
	{
		Debug.Log("KTAccountManager.Logout: not logged in");
	}
}

public class KTUser
{
	public string userId;
	public string nickname;
	public string snsUserId;
}

public class KTError
{
	public long code;
	public string description;

	internal static KTError Offline()
	{
		return new KTError { code = -1, description = "KTPlay is offline" };
	}
}

public class KTPlayReward
{
	public string gameUserId;
	public string ktUserId;
	public string messageId;
	public ArrayList items = new ArrayList();
}

public class KTPlayRewardsItem
{
	public string typeId;
	public long value;
}
