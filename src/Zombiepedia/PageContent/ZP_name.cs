/*
 * Sets the unit name label, or leaves it empty.
 */
using UnityEngine;

public class ZP_name : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 nameLabel;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		string name = string.Empty;

		// The name stays empty in debug mode, on Unknown pages, and for z_skeleton.
		if (!info.DebugFlag && info.ContentType != ZombiepediaPageContent.ContentType.Unknown && info.UnitType != CreatureTemplate.CreatureType.z_skeleton)
		{
			name = LocalizationManager.Instance.Get("zombiepedia.unit.name." + info.UnitType.ToString());
		}

		nameLabel.text = name;
	}
}
