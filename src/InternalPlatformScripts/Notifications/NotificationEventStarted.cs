/// <summary>
/// A class for event started notification.
/// </summary>
public class NotificationEventStarted : Notification
{
    /// <summary>
    /// Counts toward the badge number and is cancelled when the game resumes.
    /// </summary>
    public NotificationEventStarted()
        : base(NotificationType.EventStarted, true, true)
    {
    }

    #region Public methods
    /// <summary>
    /// Setups this notification.
    /// </summary>
    public override void Setup()
    {
        base.Setup();
        if (!WeeklyEventsManager.Instance.IsFeatureAvailiable)
        {
            WillSchedule = false;
            return;
        }

        // Scheduled whenever weekly events are available, firing after the event's
        // started-notification delay.
        WillSchedule = true;
        AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventStarted");
        FireAfter = WeeklyEventsManager.Instance.WeeklyEvent.TimeToEventStartedNotidication;
    }
    #endregion
}
