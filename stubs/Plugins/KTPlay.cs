// Stand-in for the KTPlay SDK (KTPlay community overlay, KTAccountManager): the community service is not rebuilt; nobody is logged in to it.
// Offline (never enabled, nothing shown) unless the setting GAME_KTPLAY_REWARD names a reward the community holds for the player
// ("typeId value" pairs separated by ';', e.g. "coins 100"): then it is enabled, and Show opens its overlay over the game (the screen
// object "KTPlayOverlay"), whose claimButton dispatches that reward (once a run) and whose closeButton closes it; the delegates fire as the SDK's.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class KTPlay : MonoBehaviour
{
	private static readonly string reward = Environment.GetEnvironmentVariable("GAME_KTPLAY_REWARD");
	private static bool rewardClaimed;
	private static GameObject overlay;
	private static Action viewDidAppear = delegate { };
	private static Action viewDidDisappear = delegate { };
	private static Action<KTPlayReward> didDispatchRewards = delegate { };

	public static bool IsEnabled()
	{
		return !string.IsNullOrEmpty(reward);
	}

	public static bool IsShowing()
	{
		return overlay != null;
	}

	public static void Show()
	{
		if (!IsEnabled())
		{
			Debug.Log("KTPlay.Show: KTPlay is offline, nothing shown");
			return;
		}
		if (overlay != null)
			return;
		Debug.Log("KTPlay.Show: the community overlay opens");
		overlay = new GameObject("KTPlayOverlay", typeof(RectTransform), typeof(Canvas));
		overlay.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		DontDestroyOnLoad(overlay);
		if (!rewardClaimed)
		{
			Child(overlay.transform, "reward", typeof(Text)).GetComponent<Text>().text = reward;
			Child(overlay.transform, "claimButton", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(Claim);
		}
		Child(overlay.transform, "closeButton", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(Dismiss);
		viewDidAppear();
	}

	public static void Dismiss()
	{
		if (overlay == null)
			return;
		Debug.Log("KTPlay.Dismiss: the community overlay closes");
		Destroy(overlay);
		overlay = null;
		viewDidDisappear();
	}

	// The player claims the reward in the community: the SDK dispatches it, item by item.
	private static void Claim()
	{
		rewardClaimed = true;
		Destroy(overlay.transform.Find("reward").gameObject);
		Destroy(overlay.transform.Find("claimButton").gameObject);
		var dispatched = new KTPlayReward { gameUserId = string.Empty, ktUserId = string.Empty, messageId = "reward" };
		foreach (string item in reward.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = item.Trim().Split(' ');
			dispatched.items.Add(new KTPlayRewardsItem { typeId = parts[0], value = long.Parse(parts[1]) });
		}
		Debug.Log("KTPlay: reward claimed: " + reward);
		didDispatchRewards(dispatched);
	}

	private static GameObject Child(Transform parent, string name, Type component, Type other = null)
	{
		var child = new GameObject(name, other == null ? new[] { typeof(RectTransform), component } : new[] { typeof(RectTransform), component, other });
		child.transform.SetParent(parent, false);
		return child;
	}

	public static void SetNotificationEnabled(bool enabled)
	{
		Debug.Log("KTPlay.SetNotificationEnabled " + enabled);
	}

	public static void SetViewDidAppearDelegate(Action callback)
	{
		viewDidAppear = callback;
	}

	public static void SetViewDidDisappearDelegate(Action callback)
	{
		viewDidDisappear = callback;
	}

	// Its availability doesn't change while the game runs.
	public static void SetAvailabilityChangedDelegate(Action<bool> callback)
	{
	}

	public static void SetDidDispatchRewardsDelegate(Action<KTPlayReward> callback)
	{
		didDispatchRewards = callback;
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
