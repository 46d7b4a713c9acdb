/*
 * Picks the last page's text: one message when every unit is unlocked, another otherwise.
 */
using UnityEngine;

public class ZP_lastPageText : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 label;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		if (info.DebugFlag)
			return;

		// Using <= also picks the all-unlocked text if the unlocked count exceeds the total.
		if (ZombiepediaManager.Instance.UnitsTotalCount <= ZombiepediaManager.Instance.UnitsUnlockedCount)
		{
			label.text = LocalizationManager.Instance.Get("zombiepedia.gui.lastPageAllUnlockedTxt");
		}
		else
		{
			label.text = LocalizationManager.Instance.Get("zombiepedia.gui.lastPageTxt");
		}
	}
}
