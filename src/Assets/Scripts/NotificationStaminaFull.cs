/*
 * Schedules a notification for the moment stamina is full. If stamina fills within one second or
 * less, nothing is scheduled.
 */
using System;
using UnityEngine;

public class NotificationStaminaFull : Notification
{
	public NotificationStaminaFull()
		: base(NotificationType.StaminaFull, false, true)
	{}

	public override void Setup()
	{
		TimeSpan timeUntilStaminaFill = StaminaManager.Instance.GetTimeUntilStaminaFill();
		if(timeUntilStaminaFill > TimeSpan.FromSeconds(1))
		{
			this.WillSchedule = true;
			this.FireAfter = timeUntilStaminaFill;
			this.AlertBody = LocalizationManager.Instance.Get("notification.staminaFull");
		} else {
			this.WillSchedule = false;
		}
	}
}
