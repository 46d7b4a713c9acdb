/// <summary>
/// Singleton that opens the Deadahead link through the iOS plugin. On iPhone it logs an analytics
/// event and then opens PlatformConstants.DeeplinkDA. On any other platform OpenDeadahead throws
/// and CanOpenDeadahead returns false, so callers can check it first.
/// </summary>
public class DeeplinksManager
{
	private static DeeplinksManager instance = new DeeplinksManager();

	DeeplinksManager()
	{
	}

	public static DeeplinksManager Instance
	{
		get
		{
			return instance;
		}
	}

	public void OpenDeadahead()
	{
		switch (UnityEngine.Application.platform)
		{
			case UnityEngine.RuntimePlatform.IPhonePlayer:
			{
				Analytics.Instance.LogEventOpenDA();
				Plugins.IOSUIApplication.Instance.OpenUrl(PlatformConstants.DeeplinkDA);
				break;
			}

			default: throw new System.Exception("DeeplinksManager.OpenDeadahead() unavailable on: " + UnityEngine.Application.platform);
		}
	}

	public bool CanOpenDeadahead
	{
		get
		{
			switch (UnityEngine.Application.platform)
			{
				case UnityEngine.RuntimePlatform.IPhonePlayer:{
				return Plugins.IOSUIApplication.Instance.CanOpenUrl(PlatformConstants.DeeplinkDA);
				}
			}
			return false;
		}
	}
}
