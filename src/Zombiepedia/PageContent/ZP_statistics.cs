/*
 * Fills the statistics page. It sets three localized captions and their values from
 * ZombiepediaManager: unlocked unit count, units killed, and time survived formatted by TimeUtils.
 */
using UnityEngine;

public class ZP_statistics : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 unlockedTxt;
	[SerializeField]
	private TextV2 unitsKilledTxt;
	[SerializeField]
	private TextV2 timeSurvivedTxt;

	[SerializeField]
	private TextV2 unlockedValue;
	[SerializeField]
	private TextV2 unitsKilledValue;
	[SerializeField]
	private TextV2 timeSurvivedValue;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		// Debug mode leaves every caption and value as it is in the prefab.
		if (info.DebugFlag)
			return;

		unlockedTxt.text = LocalizationManager.Instance.Get("zombiepedia.gui.unlockedTxt");
		unitsKilledTxt.text = LocalizationManager.Instance.Get("zombiepedia.gui.unitsKilledTxt");
		timeSurvivedTxt.text = LocalizationManager.Instance.Get("zombiepedia.gui.timeSurvivedTxt");

		unlockedValue.text = ZombiepediaManager.Instance.UnitsUnlockedCount.ToString();
		unitsKilledValue.text = ZombiepediaManager.Instance.UnitsKilled.ToString();

		UpdateSurviveTimer();
	}

	private void UpdateSurviveTimer()
	{
		// Formats TimeSurvived through TimeUtils.GetDurationText with 2 as the second argument.
		timeSurvivedValue.text = TimeUtils.GetDurationText(ZombiepediaManager.Instance.TimeSurvived, 2);
	}
}
