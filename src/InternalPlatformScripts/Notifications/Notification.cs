using System;
using UnityEngine;

/// <summary>
/// Base notification, which maintain parts of notification system.
/// </summary>
public class Notification
{
    public event Action<Notification> PossibleActionCompleted = a =>
    {
    };

    public Notification(NotificationType type, bool incrementsBadgeNumber, bool cancelOnGameResume)
    {
        Type = type;
        IncrementsBadgeNumber = incrementsBadgeNumber;
        CancelOnGameResume = cancelOnGameResume;
    }

    /// <summary>
    /// Type of notification for this notification reason.
    /// </summary>
    public NotificationType Type { get; protected set; }

    /// <summary>
    /// True, if this notification will be scedule.
    /// </summary>
    public bool WillSchedule { get; protected set; }

    /// <summary>
    /// Time after which this notification will fire.
    /// </summary>
    public TimeSpan FireAfter { get; protected set; }

    /// <summary>
    /// Alert text for notfication.
    /// </summary>
    public string AlertBody { get; protected set; }

    /// <summary>
    /// True, if this notification increments bage number.
    /// </summary>
    public bool IncrementsBadgeNumber { get; private set; }

    /// <summary>
    /// True, if this notification need unscedule when game is resumed.
    /// </summary>
    public bool CancelOnGameResume { get; private set; }

    /// <summary>
    /// True, if this notification may cause action on game enter.
    /// </summary>
    public virtual bool CanCompleteAction
    {
        get
        {
            return false;
        }
    }
    #region Methods
    /// <summary>
    /// Parses notification name into notification type.
    /// </summary>
    /// <param name="s">Name of notification.</param>
    /// <returns>Notificaiton type.</returns>
    public static NotificationType ParseType(string s)
    {
        try
        {
            NotificationType res = (NotificationType)Enum.Parse(typeof(NotificationType), s);
            return res;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Parse notification type exception: " + e);
            return NotificationType.None;
        }
    }
    #endregion
    #region ps
    /// <summary>
    /// Setups notification parameters for this notification.
    /// </summary>
    public virtual void Setup()
    {
    }
    #endregion
    #region Helpers
    /// <summary>
    /// Raise event, if notification has completed possible action.
    /// </summary>
    protected void RaisePossibleActionCompleted()
    {
        if (!CanCompleteAction)
            PossibleActionCompleted(this);
    }
    #endregion
}
