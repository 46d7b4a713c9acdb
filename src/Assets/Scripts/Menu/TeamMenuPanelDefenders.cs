/*
 * Battle-deck panel: one button for each unit selected for battle, then empty places up to six
 * slots. Clicks are passed on through UnitButtonClicked. The glow and the upgrade balloons are set
 * per button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelDefenders : MonoBehaviour {
	private const int BalloonsHideOffset = 114;
	[SerializeField] private TextV2 textBattleDeck;
	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private HorizontalLayoutGroup groupButtons;
	[SerializeField] private Image prefabEmptyUnitPlace;

	/// <summary>
	/// Starts with an empty handler, so raising the event needs no null check.
	/// </summary>
	public event System.Action<UnitButton> UnitButtonClicked = a => {};

	private List<UnitButton> buttons = new List<UnitButton>();

	private void Awake() {
		textBattleDeck.text = LocalizationManager.Instance.Get("gui.menu.team.defenders.battleDeck");
	}

	/// <summary>
	/// Old children are destroyed and then rebuilt in the order of UnitsSelectedForBattle. For
	/// example, 4 selected units give 4 buttons and 2 empty places. With 6 or more selected units,
	/// no empty place is added.
	/// </summary>
	public void RecreateButtons() {
		buttons.Clear();
		for (var i = 0; i < groupButtons.transform.childCount; i++) {
			Destroy(groupButtons.transform.GetChild(i).gameObject);
		}

		LayoutElement firstButton = null;
		foreach (var unitId in UnitsManager.Instance.UnitsSelectedForBattle) {
			var buttonInstance = Instantiate(prefabUnitButton);
			buttonInstance.transform.SetParent(groupButtons.transform, false);
			if (firstButton == null) {
				firstButton = buttonInstance.GetComponent<LayoutElement>();
			}
			buttonInstance.Init(unitId, UnitButton.ButtonType.Cost, UnitButton.BackgroundType.Light, buttonInstance.transform, true);
			buttonInstance.Clicked += OnUnitButtonClicked;
			buttons.Add(buttonInstance);
		}
		
		for (var i = buttons.Count; i < 6; i++) {
			var emptyUnitPlaceInstance = Instantiate(prefabEmptyUnitPlace);
			emptyUnitPlaceInstance.transform.SetParent(groupButtons.transform, false);
		}
		CheckUpgradeBalloons();
	}
	
	public void RefreshButtons() {
		foreach (var unitButton in buttons) {
			unitButton.Refresh();
		}
		CheckUpgradeBalloons();
	}

	private void OnUnitButtonClicked(UnitButton button) {
		UnitButtonClicked(button);
	}

	/// <summary>
	/// Only real unit buttons glow. Empty places are not in the list.
	/// </summary>
	public void SetUnitButtonsGlowEnabled(bool isEnabled) {
		foreach (var button in buttons) {
			button.SetGlowEnabled(isEnabled);
		}
	}

	/// <summary>
	/// Each deck button is told whether its unit needs the upgrade tutorial balloon.
	/// </summary>
	private void CheckUpgradeBalloons() {
		foreach (var unitButton in buttons) {
			var needBalloon = MapController.Instance.UnitUpgradeBalloonController.NeedUpgradeBalloonForHumanPerson(unitButton.UnitId);
			unitButton.CheckTutorialUpgradeBalloon(needBalloon);
		}
	}
}
