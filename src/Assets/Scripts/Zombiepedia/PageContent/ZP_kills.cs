/*
 * Shows a localized "kills" caption and the kill count for the page's unit type; skipped in debug.
 */
using UnityEngine;

public class ZP_kills : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 labelStr;
	[SerializeField]
	private TextV2 labelValue;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		if (info.DebugFlag)
			return;

		int kills = ZombiepediaManager.Instance.GetKills(info.UnitType);
		labelStr.text = LocalizationManager.Instance.Get("zombipedia.gui.kills");
		labelValue.text = kills.ToString();

		// Both labels are filled first and then hidden for negative counts. Zero still shows "0".
		if (kills < 0)
		{
			labelStr.gameObject.SetActive(false);
			labelValue.gameObject.SetActive(false);
		}
	}
}
