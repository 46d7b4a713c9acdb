/// <summary>
/// A yes/no prompt about notifications. Both answers log the choice to analytics, and only yes
/// requests permission. Yes and no each raise the closed event, while the close override only logs.
/// </summary>
public class NotificationMenu : YesNoMenu
{
    protected override void SetTexts()
    {
        Description.text = LocalizationManager.Instance.Get("notification.menu");
    }

    protected override void OnClickClose()
    {
        Analytics.Instance.LogEventNotification(false);
    }

    protected override void OnClickNo()
    {
        OnClickClose();
        RaiseMenuClosed();
    }

    protected override void OnClickYes()
    {
        Analytics.Instance.LogEventNotification(true);
        NotificationManager.Instance.RequestPermission();
        RaiseMenuClosed();
    }
}
