/// <summary>
/// A class for event finished notification.
/// </summary>
public class NotificationEventFinished : Notification
{
    /// <summary>
    /// Counts toward the badge number and is cancelled when the game resumes.
    /// </summary>
    public NotificationEventFinished() : base(NotificationType.EventFinished, true, true)
    {
    }

    #region Public methods
    /// <summary>
    /// Setups this notification.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        // A disabled feature clears WillSchedule, so an earlier setup cannot leave it scheduled.
        if (!WeeklyEventsManager.Instance.IsFeatureAvailiable)
        {
            WillSchedule = false;
            return;
        }

        // Scheduled only once the player has made at least one attempt, firing after the weekly
        // event's finished-notification delay.
        if (WeeklyEventsManager.Instance.Me.Attempt > 0)
        {
            WillSchedule = true;
            AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventFinished");
            FireAfter = WeeklyEventsManager.Instance.WeeklyEvent.TimeToEventFinishedNotification;
        }
    }
    #endregion
}
