/*
 * Fills the description label with localized text whose key ends in the unit type name; does
 * nothing when the debug flag is set.
 */
using UnityEngine;

public class ZP_description : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 label;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		if (info.DebugFlag)
			return;

		label.text = LocalizationManager.Instance.Get("zombiepedia.unit.descr." + info.UnitType.ToString());
	}
}
