/*
 * Panel of units the player owns but has not put in the battle deck, followed by locked units that
 * can be hired. RecreateButtons throws away all old buttons and builds both groups again;
 * RefreshButtons only updates the existing ones. Button clicks are passed on through
 * UnitButtonClicked, and tutorial buy balloons are rechecked whenever the balloon controller
 * reports a change.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamMenuPanelCollection : MonoBehaviour {
	[SerializeField] private TextV2 textCollection;
	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private GridLayoutGroupReverse gridButtons;

	/// <summary>
	/// Starts with an empty handler, so raising the event needs no null check.
	/// </summary>
	public event System.Action<UnitButton> UnitButtonClicked = a => {};

	private List<UnitButton> buttons = new List<UnitButton>();

	/// <summary>
	/// Reused on every rebuild as the list that GetLockedUnitsAvailableToHire fills.
	/// </summary>
	private List<CreatureTemplate.CreatureType> unitsNotFoundByCoinsOrShopBundle = new List<CreatureTemplate.CreatureType>();
	
	private void Awake() {
		textCollection.text = LocalizationManager.Instance.Get("gui.menu.team.collection.caption");
		MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckBuyTutorialBalloons;
	}
	
	/// <summary>
	/// Destroy only takes effect at the end of the frame, so each old child is also marked at once
	/// through an added DestroyListener. Owned units come first with Cost buttons on a light
	/// background, then hireable locked units on a medium one. If both groups are empty, the panel
	/// deactivates itself and no balloons are checked.
	/// </summary>
	public void RecreateButtons() {
		buttons.Clear();
		for (var i = 0; i < gridButtons.transform.childCount; i++) {
			var child = gridButtons.transform.GetChild(i);
			child.gameObject.AddComponent<DestroyListener>().MarkAsDestroyed();
			Destroy(child.gameObject);
		}
		var unity = UnitsManager.Instance.GetAvailableUnselectedUnits();
		CreateButtons(unity, UnitButton.ButtonType.Cost, UnitButton.BackgroundType.Light);

		UnitsManager.Instance.GetLockedUnitsAvailableToHire(unitsNotFoundByCoinsOrShopBundle);
		CreateButtons(unitsNotFoundByCoinsOrShopBundle, UnitButton.ButtonType.AvailableToHire, UnitButton.BackgroundType.Medium);

		var isActive = buttons.Count != 0;
		gameObject.SetActive(isActive);
		if (isActive) {
			CheckBuyTutorialBalloons();
		}
	}

	/// <summary>
	/// Each button is added to the grid through the grid's right-to-left render order and recorded
	/// in buttons, which the refresh and balloon checks walk.
	/// </summary>
	private void CreateButtons(IEnumerable<CreatureTemplate.CreatureType> creatures, UnitButton.ButtonType buttonType, UnitButton.BackgroundType background) {
		foreach (var unitId in creatures) {
			var buttonInstance = Instantiate(prefabUnitButton);
			gridButtons.AddChildRenderOrderRightToLeft((RectTransform) buttonInstance.transform);
			buttonInstance.Init(unitId, buttonType, background, buttonInstance.transform, true);
			buttonInstance.Clicked += OnUnitButtonClicked;
			buttons.Add(buttonInstance);
		}
	}

	/// <summary>
	/// Asks the balloon controller about each current button's unit.
	/// </summary>
	private void CheckBuyTutorialBalloons() {
		foreach (var unitButton in buttons) {
			var needBalloon = MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForHumanPerson(unitButton.UnitId);
			unitButton.CheckTutorialBuyBalloon(needBalloon);
		}
	}

	public void RefreshButtons() {
		foreach (var unitButton in buttons) {
			unitButton.Refresh();
		}
		CheckBuyTutorialBalloons();
	}

	private void OnUnitButtonClicked(UnitButton button) {
		UnitButtonClicked(button);
	}

	/// <summary>
	/// Removes the Awake subscription only if MapController still exists.
	/// </summary>
	private void OnDestroy() {
		if (MapController.Instance != null) {
			MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckBuyTutorialBalloons;
		}
	}
}
