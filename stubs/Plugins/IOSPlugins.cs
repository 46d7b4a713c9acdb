// Stand-in for the game's native iOS plug-in bridges (namespace Plugins: IOSLogger, IOSUIScreen, IOSUIApplication, IOSNSBundle, IOSMyAppController, IOSBackgroundTasks): no iOS here; they log or answer with this machine's plain values.
using System;
using UnityEngine;

namespace Plugins
{
	// NSLog: to the log.
	public static class IOSLogger
	{
		public static void Log(string message)
		{
			Debug.Log(message);
		}
	}

	// The native screen size: this machine's screen as the engine reports it.
	public static class IOSUIScreen
	{
		public static int GetWidth()
		{
			return Screen.width;
		}

		public static int GetHeight()
		{
			return Screen.height;
		}
	}

	// UIApplication: no other apps to open, no iOS local notifications (none can be scheduled through it), the badge number is kept.
	public class IOSUIApplication
	{
		private static readonly IOSUIApplication instance = new IOSUIApplication();

		private int applicationIconBadgeNumber;

		private IOSUIApplication()
		{
		}

		public static IOSUIApplication Instance
		{
			get { return instance; }
		}

		public bool CanOpenUrl(string url)
		{
			return false;
		}

		public void OpenUrl(string url)
		{
			Debug.Log("IOSUIApplication.OpenUrl " + url + ": no app here opens it");
		}

		public void SetApplicationIconBadgeNumber(int number)
		{
			applicationIconBadgeNumber = number;
			Debug.Log("IOSUIApplication.SetApplicationIconBadgeNumber " + number);
		}

		public void CancelAllLocalNotifications()
		{
			Debug.Log("IOSUIApplication.CancelAllLocalNotifications");
		}

		public void PrintLocalNotifications()
		{
			Debug.Log("IOSUIApplication local notifications: none, badge number " + applicationIconBadgeNumber);
		}

		// A JSON array of the values under userInfoKey of the scheduled local notifications.
		public string GetActiveLocalNotificationsUserInfoValues(string userInfoKey)
		{
			return "[]";
		}
	}

	// NSBundle: there is no App Store receipt on this machine.
	public static class IOSNSBundle
	{
		public static string GetBase64EncodedAppStoreReceipt()
		{
			return null;
		}
	}

	// The app delegate's events; iOS never raises them here.
	public class IOSMyAppController : IDisposable
	{
		public event Action ApplicationWillTerminate = delegate { };
		public event Action UserNotificationSettingsChanged = delegate { };

		public IOSMyAppController(Action<Action> invokeOnMainThread)
		{
		}

		public void Dispose()
		{
		}
	}

	// Background task bookkeeping of UIApplication; nothing runs in the background here.
	public class IOSBackgroundTasks
	{
	}
}
