/*
 * Drives the game's local notifications. Init builds a fixed list of notification kinds and hooks
 * their action events. It also subscribes to config loading, to iOS settings changes and to the
 * Android notification plugin, and reads the type of the notification that launched the app. After
 * the config loads, each game pause re-runs every notification's Setup. That pass then keeps,
 * cancels or reschedules the pending ones and sets the icon badge, and a resume cancels those
 * marked to cancel on resume. The launch type stays readable until SetLaunchNotificationHandled is
 * called, and saving stores only whether the permission request was shown.
 */
using System.Collections.Generic;
using System.Linq;
using Plugins;
using SaveGame;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Logger = UnityEngine.Debug;

public class NotificationManager : ISaveable
{
	#region fields
    /// <summary>
    /// Created eagerly with the private constructor, so callers share this single instance, but
    /// Init must still be called before pause or resume handling, because the notification list is
    /// null until then.
    /// </summary>
    private static NotificationManager instance = new NotificationManager();
	/// <summary>
	/// The same key is written into each scheduled payload by Schedule and read back by
	/// ParseNotificationTypeFromJson and GetActiveNotifications. Changing it stops already pending
	/// notifications from being recognised.
	/// </summary>
	private const string UserInfoIdKey = "id";

	/// <summary>
	/// None means there is nothing to handle. It is set from the app's launch payload in Init and
	/// from notifications received while the app is inactive.
	/// </summary>
	private NotificationType launchNotificationToHandle = NotificationType.None;
	private List<Notification> notifications;
    /// <summary>
    /// Reset to false whenever a new launch type is recorded, so the same type can be reported
    /// again after an earlier one was handled.
    /// </summary>
    private bool isLaunchNotificationHandled;
	#endregion

	#region events
	/// <summary>
	/// Starts with an empty handler so Invoke can be called without a null check.
	/// </summary>
	public event System.Action PermissionChanged = () => {};
	#endregion

	#region properties
	public static NotificationManager Instance
	{
		get
		{
			return instance;
		}
	}

	public bool HavePermission
	{
		get
		{
            return true;
		}
	}

	/// <summary>
	/// True once the system permission request has been issued.
	/// </summary>
	public bool DidShowSystemPermissionRequest
	{
		get; private set;
	}

	/// <summary>
	/// True if System gave us true and settings in the game say that user enabled notifications.
	/// </summary>
	public bool CanSendNotifications
	{
		get
		{
			// Both the in-game setting and HavePermission must be true. When this is false,
			// scheduling clears everything instead.
			return Settings.Instance.LocalSave.IsNotificationsEnabled && this.HavePermission;
		}
	}
    #endregion

    public NotificationType LaunchNotificationToHandle
    {
        get
        {
            // Example: with launch type StaminaFull and the flag false this returns StaminaFull.
            // After SetLaunchNotificationHandled it returns None until another notification
            // arrives while the app is inactive.
            return this.launchNotificationToHandle != NotificationType.None && !this.isLaunchNotificationHandled ? this.launchNotificationToHandle : NotificationType.None;
        }
    }

    /// <summary>
    /// Reads the payload format that Schedule writes, a JSON object whose id field holds the type
    /// name. Null or empty input, invalid JSON (logged as a warning), a missing id or a non-string
    /// id all yield None.
    /// </summary>
    private static NotificationType ParseNotificationTypeFromJson(string userInfoJson)
    {
        if (string.IsNullOrEmpty(userInfoJson))
            return NotificationType.None;

        JObject userInfoDict;
        try
        {
            userInfoDict = JObject.Parse(userInfoJson);
        }
        catch(System.Exception e)
        {
            Logger.LogWarning(e);
            return NotificationType.None;
        }

        JToken idToken;
        if (userInfoDict.TryGetValue(UserInfoIdKey, out idToken) && idToken.Type == JTokenType.String)
            return Notification.ParseType((string)idToken);

        return NotificationType.None;
    }
	
	private NotificationManager()
	{}

	public void Init()
	{
        PrintLocalNotifications();
		// Lookups by Type below use Exists and Find, which take the first match, so each type is
		// expected once in this list.
		this.notifications = new List<Notification>()
		{
			new NotificationStaminaFull(),
			new NotificationClaimTimeBox(),
            new NotificationEventStarted(),
            new NotificationEventFinished(),
            new NotificationNoOneEventTry()
		};
		foreach(var notif in this.notifications)
		{
			// Lets a notification whose action can no longer be completed be cancelled at once
			// rather than at the next pause.
			notif.PossibleActionCompleted += this.OnPossibleActionCompleted;
		}

		// Pause and resume handlers are attached only after the config loads, so no scheduling
		// happens before then.
		ConfigAndDateLoader.Instance.Loaded += this.OnConfigLoaded;
		Game.Instance.IOSMyAppController.UserNotificationSettingsChanged += OnUserNotificationSettingsChanged;
		// The Android manager is initialised before its launch payload is read.
		AndroidNotificationManager.Instance.Init();
        string userInfoJson = AndroidNotificationManager.Instance.LaunchNotificationUserInfo;
        this.launchNotificationToHandle = ParseNotificationTypeFromJson(userInfoJson);
        // Subscribed after the launch type is parsed, so a later notification received while
        // inactive replaces it.
        AndroidNotificationManager.Instance.OnNotificationReceived += OnApplicationDidReceiveLocalNotification;
	}

	void OnConfigLoaded()
	{
		Game.Instance.ApplicationResumed += this.OnGameResumed;
		Game.Instance.ApplicationPaused += this.OnGamePaused;
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// The key must match the one read in OnLoad.
		saverLocal.SaveItem("NotificationManager.systemRegistrationWasShowed", this.DidShowSystemPermissionRequest);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// Defaults to false when nothing was saved yet.
		this.DidShowSystemPermissionRequest = loaderLocal.LoadItem("NotificationManager.systemRegistrationWasShowed", false);
	}

	/// <summary>
	/// Only cancels; the notification is set up again on the next pause.
	/// </summary>
	private void OnPossibleActionCompleted(Notification notification)
	{
		// if notification can not be completed - we need to cancel it until next game start
		if(!notification.CanCompleteAction)
		{
			CancelNotification(notification.Type);
		}
	}

	private void OnUserNotificationSettingsChanged()
	{
		this.PermissionChanged.Invoke();
	}

    public void PrintLocalNotifications()
    {
        Plugins.IOSUIApplication.Instance.PrintLocalNotifications();
    }

    /// <summary>
    /// Payloads that arrive while the app is active are only logged. While it is inactive, the
    /// parsed type becomes the launch type to handle and the handled flag is cleared.
    /// </summary>
    private void OnApplicationDidReceiveLocalNotification(string userInfoJson)
    {
        var inactive = true;
        using (var unityPlayer = new AndroidJavaClass("com.torralio.DeadAheadTactics.ExtendedUnityPlayerActivity"))
        {
            // Asks a static Java method on the activity class whether the app is active, then
            // inverts the answer.
            inactive = !unityPlayer.CallStatic<bool>("IsApplicationActive");
        }
    
        IOSLogger.Log(string.Format("OnApplicationDidReceiveLocalNotification json:{0} appStateInactive:{1}", userInfoJson, inactive));
        if (inactive)
        {
            var notifType = ParseNotificationTypeFromJson(userInfoJson);
            // Unknown or malformed payloads leave the previous launch type untouched.
            if (notifType != NotificationType.None)
            {
                this.launchNotificationToHandle = notifType;
                this.isLaunchNotificationHandled = false;
            }
        }
    }

	public void TryShowNotificationRequestMenu()
	{
		// if we've already handled registration of notificatons - don't handle it again
		if(this.DidShowSystemPermissionRequest || this.HavePermission)
		{
			return;
		}

		MenuManager.Instance.Present<NotificationMenu>();
	}

	void OnGamePaused()
	{
		this.ScheduleNotificationsAndUpdateBadgeNumber();
	}

	/// <summary>
	/// After cancelling the resume-flagged notifications, PermissionChanged lets listeners re-read
	/// permission state, which may have changed while the game was paused.
	/// </summary>
	void OnGameResumed()
	{
		foreach(var notif in this.notifications.Where(n => n.CancelOnGameResume))
		{
			CancelNotification(notif.Type);
		}
		this.PermissionChanged.Invoke();
	}

	/// <summary>
	/// Removes every pending local notification through the iOS plugin and sets the badge to zero.
	/// </summary>
	public void ClearNotifications()
	{
		IOSUIApplication.Instance.CancelAllLocalNotifications();
		IOSUIApplication.Instance.SetApplicationIconBadgeNumber(0);
	}

    /// <summary>
    /// Off mobile platforms nothing happens. Otherwise the in-game setting is enabled. The first
    /// call only records that the system request was shown, and later calls show a localized native
    /// alert whose OK and Cancel buttons both raise PermissionChanged.
    /// </summary>
    public void RequestPermission()
    {
		if(!Application.isMobilePlatform || this.HavePermission)
		{
			return;
		}

        Settings.Instance.LocalSave.IsNotificationsEnabled = true;

        if (!this.DidShowSystemPermissionRequest)
        {
            this.DidShowSystemPermissionRequest = true;
        }
        else
        {
            var message = LocalizationManager.Instance.Get("notification.alert");
            NativeAlert.Instance.OKClicked += () => this.PermissionChanged.Invoke();
            NativeAlert.Instance.CancelClicked += () => this.PermissionChanged.Invoke();
            NativeAlert.Instance.Show(message);
        }
    }

	/// <summary>
	/// Schedules notifications according to their conditions
	/// and sets ApplicationIconBadgeNumber
	/// </summary>
	public void ScheduleNotificationsAndUpdateBadgeNumber()
	{
		if(!this.CanSendNotifications)
		{
			this.ClearNotifications();
			return;
		}
        PrintLocalNotifications();
		// Setup must run on each notification before its WillSchedule, FireAfter and AlertBody are
		// read below.
		foreach(var notif in this.notifications)
		{
			notif.Setup();
		}
		var activeNotifications = GetActiveNotifications();
		var willScheduleNotifications = this.notifications.Where(n => n.WillSchedule).ToList();
		// Counts pending notifications that are kept and count toward the badge. The count is the
		// badge value and the starting point for numbering new ones.
		int stillActiveCounter = 0;
		foreach(var activeNotif in activeNotifications)
		{
			// if notif.Type exists in both activeNotifications and willScheduleNotifications
			// it means, that scheduling has changed and it is time to change scheduled time
			// so we cancel such notifications and schedule them later again
			// also cancel notifications that are no longer active
			if(willScheduleNotifications.Exists(n => n.Type == activeNotif))
			{
				IOSLogger.Log("Cancelling notification " + activeNotif + " for reschedule");
				CancelNotification(activeNotif);
			}
            else
            {
                var notif = this.notifications.Find(n => n.Type == activeNotif);
                if (!notif.IncrementsBadgeNumber)
                {
                    IOSLogger.Log("Cancelling notification " + activeNotif + " that does not change the badge number");
                    CancelNotification(activeNotif);
                }
                else if (!notif.CanCompleteAction)
                {
                    IOSLogger.Log("Cancelling outdated notification " + activeNotif);
                    CancelNotification(activeNotif);
                }
                else
                {
                    IOSLogger.Log("Notification " + activeNotif + " remains active");
				    ++stillActiveCounter;
                }
            }
		}
		// Example: if two pending notifications are kept, the badge becomes 2, and three new
		// badge-incrementing notifications are then numbered 3, 4 and 5.
		IOSUIApplication.Instance.SetApplicationIconBadgeNumber(stillActiveCounter);
        // Ordering by FireAfter gives earlier notifications lower badge numbers.
        foreach(var notification in willScheduleNotifications.OrderBy(n => n.FireAfter))
        {
            if(notification.IncrementsBadgeNumber)
                this.Schedule(notification, ++stillActiveCounter);
            else
                this.Schedule(notification);
		}
	}

	private void CancelNotification(NotificationType type)
	{
        AndroidNotificationManager.Instance.Cancel(type);
	}

	/// <summary>
	/// Gets the id values of pending notifications from the iOS plugin as a JSON array of strings.
	/// Each value becomes a type, entries that parse to None are dropped, and duplicates remain.
	/// </summary>
	private List<NotificationType> GetActiveNotifications()
	{
		// returns JSON array containing one dictionary for each notification.
		// One dictionary is a user-defined dictionary you previous associated with
		// a notification. You can query the values in each dictionary.
		// http://stackoverflow.com/questions/15716534/does-my-app-have-any-scheduled-local-notifications-registered-with-the-os
		var str = IOSUIApplication.Instance.GetActiveLocalNotificationsUserInfoValues(UserInfoIdKey);
		JArray notificationsJson = JArray.Parse(str);
		List<string> userInfoList = notificationsJson.ToObject<List<string>>();
		var activeNotifications = userInfoList.Select<string, NotificationType>(Notification.ParseType).Where(t => t != NotificationType.None).ToList();
		return activeNotifications;
	}

	private void Schedule(Notification notification, int badgeNumber = 0)
	{
		// Builds a compact payload such as {"id":"StaminaFull"}, the form
		// ParseNotificationTypeFromJson and GetActiveNotifications read back.
		var json = JObject.FromObject(new Dictionary<string, string>
		{
			{ UserInfoIdKey, notification.Type.ToString() }
		}).ToString(Newtonsoft.Json.Formatting.None);
		IOSLogger.Log(string.Format("Scheduling notification userInfo:{0} text:'{1}' FireAfter: {2}s badgeNumber: {3}", json, notification.AlertBody, notification.FireAfter.TotalSeconds, badgeNumber));
        // The delay is passed in seconds; a FireAfter of two hours becomes 7200.
        AndroidNotificationManager.Instance.Schedule(notification.Type, notification.AlertBody, json, notification.FireAfter.TotalSeconds);
	}

    public void SetLaunchNotificationHandled()
    {
        this.isLaunchNotificationHandled = true;
    }
}
