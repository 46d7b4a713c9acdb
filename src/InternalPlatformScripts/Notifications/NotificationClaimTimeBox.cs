/*
 * Schedules a reminder for when a time box can next be claimed. It also reports a possibly
 * completed action whenever claiming becomes unavailable.
 */
using System;

/// <summary>
/// A class for claim timebox notification type.
/// </summary>
public class NotificationClaimTimeBox : Notification
{
    public NotificationClaimTimeBox() : base(NotificationType.ClaimTimeBox, true, false)
    {
        TimeBoxes.Instance.CanClaimStateChanged += OnCanClaimStateChanged;
    }

    #region Notification Class Members
    public override bool CanCompleteAction
    {
        get
        {
            return TimeBoxes.Instance.CanClaim;
        }
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Setups this notification.
    /// </summary>
    public override void Setup()
    {
        WillSchedule = false;

        if (!TimeBoxes.Instance.IsFeatureAvailable)
            return;

        TimeSpan delay = TimeBoxes.Instance.TimeUntilClaim;
        // A zero wait gives no notification, leaving WillSchedule false from the reset above.
        if (delay.Ticks == 0)
            return;

        WillSchedule = true;
        FireAfter = delay;
        AlertBody = LocalizationManager.Instance.Get("notification.claimTimeBox");
    }
    #endregion
    #region Private methods
    private void OnCanClaimStateChanged(bool canClaim)
    {
        // Losing the claim state makes CanCompleteAction false, which lets the base helper raise
        // PossibleActionCompleted.
        if (!canClaim)
            RaisePossibleActionCompleted();
    }
    #endregion
}
