/*
 * A weekly-event notification. When the feature is available, it schedules localized text after
 * the event's own delay. Its action counts as completable while the player's attempt count is zero
 * or less, so once an attempt is made, the manager cancels it.
 */
using UnityEngine;

public class NotificationNoOneEventTry : Notification
{
    public NotificationNoOneEventTry()
        : base(NotificationType.NoOneEventTry, true, true)
	{}

    public override bool CanCompleteAction
    {
        get
        {
            return WeeklyEventsManager.Instance.Me.Attempt <= 0;
        }
    }

	public override void Setup()
	{
		base.Setup();
        // With the feature unavailable, only WillSchedule is changed, so AlertBody and FireAfter
        // keep whatever they held before.
        if (!WeeklyEventsManager.Instance.IsFeatureAvailiable)
        {
            this.WillSchedule = false;
            return;
        }

        this.WillSchedule = true;
        this.AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventLeftTwelveHours");
        this.FireAfter = WeeklyEventsManager.Instance.WeeklyEvent.TimeToNoOneEventTryNotification;
	}
}
