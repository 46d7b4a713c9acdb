/*
 * Bridges local notifications to a Java plugin. Init obtains the plugin's singleton and registers
 * a proxy through which Java calls back into C#. Schedule and Cancel pass the notification type as
 * its integer value. The callbacks either raise OnNotificationReceived or record the event data of
 * the notification that launched the app.
 */
using System;
using UnityEngine;

public class AndroidNotificationManager
{
    private static AndroidNotificationManager instance;
    private AndroidJavaObject nativeObject;
    private AndroidNotificationManager.NotificationCallbackHandler handler;

    private AndroidNotificationManager()
    {
    }

    public static AndroidNotificationManager Instance
    {
        get
        {
            if (AndroidNotificationManager.instance == null)
                AndroidNotificationManager.instance = new AndroidNotificationManager();
            return AndroidNotificationManager.instance;
        }
    }

    /// <summary>
    /// Starts with an empty handler so the proxy can raise it when nothing has subscribed.
    /// </summary>
    public event Action<string> OnNotificationReceived = (Action<string>)(a =>
    {
    });

    public string LaunchNotificationUserInfo { get; private set; }

    public void Init()
    {
        LaunchNotificationUserInfo = string.Empty;
        handler = new NotificationCallbackHandler();
        using (AndroidJavaClass androidJavaClass =
            new AndroidJavaClass(
                "com.torralio.DeadAheadTactics.UnityNotifications"))
            nativeObject = androidJavaClass.CallStatic<AndroidJavaObject>("Instance");
        nativeObject.Call("Init", (object)handler);
    }

    public void Schedule(NotificationType type, string text, string eventData, double delay)
    {
        // The delay is multiplied by 1000 and rounded, so 2.5 becomes 2500.
        nativeObject.Call("Schedule", (object)(int)type, Application.productName, (object)text,
            (object)Mathf.RoundToInt((float)(delay * 1000.0)), (object)eventData);
    }

    public void Cancel(NotificationType type)
    {
        nativeObject.Call("Cancel", (object)(int)type);
    }

    private class NotificationCallbackHandler : AndroidJavaProxy
    {
        public NotificationCallbackHandler()
            : base("com.torralio.DeadAheadTactics.INotificationCallbackHandler")
        {
        }

        /// <summary>
        /// Invoked from Java by method name. It reaches the manager through the static field, which
        /// the Instance getter has already set before Init could run.
        /// </summary>
        public void RaiseLocalNotificationReceived(int id, string eventData)
        {
            AndroidNotificationManager.instance.OnNotificationReceived(eventData);
        }

        private void HandleLocalNotificationOnLaunch(int id, string eventData)
        {
            AndroidNotificationManager.instance.LaunchNotificationUserInfo = eventData;
        }
    }
}
