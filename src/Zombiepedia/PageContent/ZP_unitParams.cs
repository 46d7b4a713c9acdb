/*
 * Builds three unit parameter panels, Melee, Health and Speed, under a vertical layout. Their text
 * colour depends on page side and content type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZP_unitParams : ZombiepediaPageElement
{
	[SerializeField]
	private UnitParamPanel paramPanelPrefab;
	[SerializeField]
	private VerticalLayoutGroup paramsHolder;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);

		// Creature stays null in debug mode, and the panels receive null.
		CreatureTemplate creature = null;
		if (!info.DebugFlag)
		{
			creature = UnitsManager.Instance.GetCreature(info.UnitType);
		}

		// Red is used only when the page side is Right and the content is Unit. Every other case
		// gets DarkGrayYelow.
		bool leftContent = info.PageSide == ZombiepediaMenu.PageSideType.Right;
		var textColor = leftContent && info.ContentType == ZombiepediaPageContent.ContentType.Unit
			? UnitParamPanel.TextColor.Red
			: UnitParamPanel.TextColor.DarkGrayYelow;

		// Call order sets the panel order in the layout: Melee, then Health, then Speed.
		AddPanel(creature, UnitUpgradeManager.UpgradeType.Melee, textColor);
		AddPanel(creature, UnitUpgradeManager.UpgradeType.Health, textColor);
		AddPanel(creature, UnitUpgradeManager.UpgradeType.Speed, textColor);
	}

	private void AddPanel(CreatureTemplate creature, UnitUpgradeManager.UpgradeType type, UnitParamPanel.TextColor color)
	{
		var panel = Instantiate(paramPanelPrefab);
		// The last argument is true whenever no Game instance exists.
		panel.InitZombiepedia(creature, color, type, Game.Instance == null);
		// SetParent with false keeps the panel's local layout values instead of its world
		// position.
		panel.transform.SetParent(paramsHolder.transform, false);
	}
}
