/*
 * Team window that shows the battle deck, the collection and the units not yet found, and reacts
 * to their unit buttons. Show rebuilds the buttons and subscribes to item and unit events; Hide
 * and OnDisable remove those handlers again. A defender click normally opens the unit card menu.
 * While the unit-to-use panel is open, a click or a drop on a defender instead runs
 * CoAnimateUseUnit, which swaps that unit into the deck. needSyncOnHide records that a swap took
 * place, and Hide then synchronizes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamMenu : WindowMenu {
	[SerializeField] private TextV2 caption;
	[SerializeField] private TextV2 itemsCountText;
	[SerializeField] private Transform mainContent;
	[SerializeField] private ScrollRect scrollView;
	[SerializeField] private PointerEvents scrollViewPointerEvents;
	[SerializeField] private DragEvents scrollViewDragEvents;
	[SerializeField] private TeamMenuPanelDefenders teamMenuPanelDefenders;
	[SerializeField] private TeamMenuPanelCollection teamMenuPanelCollection;
	[SerializeField] private TeamMenuPanelNotFound teamMenuPanelNotFound;
	[SerializeField] private TeamMenuPanelUnitToUse teamMenuPanelUnitToUse;
	[SerializeField] private Toggle infoItemListToggle;

	/// <summary>
	/// Set only by a unit swap and cleared in Show. Hide reads it to decide whether to synchronize.
	/// </summary>
	private bool needSyncOnHide;
	/// <summary>
	/// True while a CardMenu opened from here is showing. SaveState reads it.
	/// </summary>
	private bool isShowingUnitMenu;

	protected override void Awake() {
		base.Awake();

		caption.text = LocalizationManager.Instance.Get("gui.menu.team.caption");

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		teamMenuPanelDefenders.UnitButtonClicked += OnDefenderUnitButtonClicked;
		teamMenuPanelCollection.UnitButtonClicked += OnCollectionUnitButtonClicked;
		teamMenuPanelNotFound.UnitButtonClicked += OnNotFoundUnitButtonClicked;
		teamMenuPanelUnitToUse.UnitIconDropped += OnUnitToUseIconDropped;
		scrollViewPointerEvents.PointerUp.AddListener(OnScrollViewPointerUp);
		scrollViewDragEvents.BeginDrag.AddListener(OnScrollViewBeginDrag);
		infoItemListToggle.onValueChanged.AddListener(ShowItemsListMenu);
	}

	private void ResetItemListInfo() {
		// Shows the total count summed over all available inventory entries, not the number of
		// entries.
		itemsCountText.text = ItemStorage.Instance.AvailableInventory.Sum(x => x.Count).ToString();
	}

	private void OnNewUnitCanBeHired(CreatureTemplate.CreatureType unitId) {
		RecreateButtons();
	}

	private void OnNewUnitCanBeBoughtForCoins() {
		teamMenuPanelCollection.RecreateButtons();
		teamMenuPanelNotFound.RecreateButtons();
	}

	/// <summary>
	/// Only the toggle turning on opens the menu. The close handler sets isOn back to false, which
	/// calls this again with false, and that call does nothing.
	/// </summary>
	private void ShowItemsListMenu(bool needToShow) {
		if (!needToShow) {
			return;
		}

		MenuManager.Instance.Present<PutItemMenu>(m => {
			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the average
			// of corners 0 and 3 is the middle of the toggle's bottom edge. That point is
			// converted into the menu's local space and raised by 3.
			var fourCorners = new Vector3[4];
			((RectTransform) infoItemListToggle.transform).GetWorldCorners(fourCorners);
			var menuOpenPoint = m.transform.InverseTransformPoint((fourCorners[0] + fourCorners[3]) / 2f)
					+ new Vector3(0, 3, 0);
			m.Init(ItemStorage.Instance.AvailableInventory, menuOpenPoint);
			m.MenuClosed += OnListItemMenuClosed;
		});
	}

	private void OnListItemMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options) {
		(menu as PutItemMenu).MenuClosed -= OnListItemMenuClosed;
		infoItemListToggle.isOn = false;
	}
	
	public void Init() {
	}

	private void OnDisable() {
		Unsubscribe();
	}

	/// <summary>
	/// Removing a handler that is not subscribed has no effect, so it does not matter that both
	/// Hide and OnDisable call this.
	/// </summary>
	private void Unsubscribe() {
		ItemStorage.Instance.ItemChanged -= ResetItemListInfo;
		UnitsManager.Instance.NewUnitCanBeHired -= OnNewUnitCanBeHired;
		foreach (var currency in MoneyManager.AllCurrencies) {
			UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[currency] -= OnNewUnitCanBeBoughtForCoins;
		}
		UnitsManager.Instance.UnitCoinsCostChanged -= RefreshButtons;
	}

	/// <summary>
	/// Buttons are rebuilt and counts set before the handlers are subscribed. Any leftover
	/// unit-to-use panel is closed.
	/// </summary>
	public override void Show() {
		base.Show();

		RecreateButtons();
		ResetItemListInfo();
		ItemStorage.Instance.ItemChanged += ResetItemListInfo;
		UnitsManager.Instance.NewUnitCanBeHired += OnNewUnitCanBeHired;
		foreach (var currency in MoneyManager.AllCurrencies) {
			UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[currency] += OnNewUnitCanBeBoughtForCoins;
		}
		UnitsManager.Instance.UnitCoinsCostChanged += RefreshButtons;
		MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar, true);
		MenuManager.Instance.ShowBar(MenuManager.Bar.BadgesBar, true);
		HideUnitToUsePanel();
		needSyncOnHide = false;
	}

	public override void Hide() {
		base.Hide();

		CancelActions();
		// CancelActions runs before the notifications update and the handlers are removed. The
		// sync happens only if a unit was swapped during this showing.
		MapController.Instance.MenuManager.BottomButtonsPanel.UpgradeNotification.UpdateTeamNotifications();
		Unsubscribe();
		if (needSyncOnHide) {
			SyncManager.Instance.Synchronize(false);
		}
	}
	
	/// <summary>
	/// With the unit-to-use panel open, the clicked defender is the one to be replaced. Otherwise
	/// the unit is claimed, the buttons are refreshed and its card menu opens.
	/// </summary>
	private void OnDefenderUnitButtonClicked(UnitButton button) {
		if (teamMenuPanelUnitToUse.gameObject.activeSelf) {
			StartCoroutine(CoAnimateUseUnit(button));
		} else {
			UnitsManager.Instance.ClaimUnit(button.UnitId, true);
			RefreshButtons();
			ShowUnitMenu(button.UnitId);
		}
	}

	private void OnCollectionUnitButtonClicked(UnitButton button) {
		// Only an unlocked unit is claimed. The card menu opens either way.
		if (!UnitsManager.Instance.GetUnitUnlockInfo(button.UnitId).IsLocked) {
			UnitsManager.Instance.ClaimUnit(button.UnitId, true);
			RefreshButtons();
		}
		ShowUnitMenu(button.UnitId);
	}

	/// <summary>
	/// Units that can be obtained open their card. Units locked by player rank show the required
	/// rank. Any other lock state throws.
	/// </summary>
	private void OnNotFoundUnitButtonClicked(UnitButton button) {
		if (UnitsManager.Instance.CanGetLockedUnit(button.UnitId)) {
			ShowUnitMenu(button.UnitId);
			return;
		}

		var unlockInfo = UnitsManager.Instance.GetUnitUnlockInfo(button.UnitId);
		if (unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedPlayerRank)) {
			var rank = UnitsManager.Instance.GetCreature(button.UnitId).PlayerRank;
			var message = string.Format(LocalizationManager.Instance.Get("gui.menu.team.notfound.needRank"), rank);
			WarningMessageManager.Instance.ShowMessage(message);
			return;
		}

		throw new System.NotImplementedException("Not implemented state for: " + button.UnitId + "; " + unlockInfo);
	}

	/// <summary>
	/// A drop on any UnitButton is handled as a defender click, which with this panel open starts
	/// the swap. A drop anywhere else sends the icon back to its start.
	/// </summary>
	private void OnUnitToUseIconDropped(RaycastResult raycastResult) {
		UnitButton button = null;
		if (raycastResult.gameObject != null) {
			button = raycastResult.gameObject.GetComponent<UnitButton>();
		}
		if (button != null) {
			OnDefenderUnitButtonClicked(button);
		} else {
			StartCoroutine(teamMenuPanelUnitToUse.CoAnimateIconToInitialPosition());
		}
	}

	public void RecreateButtons() {
		teamMenuPanelDefenders.RecreateButtons();
		teamMenuPanelCollection.RecreateButtons();
		teamMenuPanelNotFound.RecreateButtons();
	}
	
	public void RefreshButtons() {
		teamMenuPanelDefenders.RefreshButtons();
		teamMenuPanelCollection.RefreshButtons();
		teamMenuPanelNotFound.RefreshButtons();
	}

	/// <summary>
	/// The flag is set before the menu is shown, so SaveState can see it.
	/// </summary>
	public void ShowUnitMenu(CreatureTemplate.CreatureType unitId) {
		isShowingUnitMenu = true;
		MenuManager.Instance.Show<CardMenu>(m => {
			m.MenuClosed += OnCardMenuClosed;
			m.SetUnit(unitId, false);
		}, this);
	}

	/// <summary>
	/// Undoes the subscription made in ShowUnitMenu, then refreshes the buttons and the item count,
	/// since the card menu may have changed them.
	/// </summary>
	private void OnCardMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options) {
		isShowingUnitMenu = false;
		menu.MenuClosed -= OnCardMenuClosed;
		MenuManager.Instance.Hide<CardMenu>();
		RefreshButtons();
		ResetItemListInfo();
		if ((menu as CardMenu).NeedSyncOnHide) {
			SyncManager.Instance.Synchronize(false);
		}
	}

	private void OnScrollViewPointerUp(PointerEventData eventData) {
		CancelActions();
	}

	private void OnScrollViewBeginDrag(PointerEventData eventData) {
		CancelActions();
	}

	private void CancelActions() {
		HideUnitToUsePanel();
	}

	/// <summary>
	/// Hides the currency bars and the collection, hides the not-found panel, and makes the deck
	/// buttons glow, so only the deck and the unit to use remain as targets.
	/// </summary>
	public void ShowUnitToUsePanel(CreatureTemplate.CreatureType unitId) {
		MenuManager.Instance.HideBar(MenuManager.Bar.CoinsBar, true);
		MenuManager.Instance.HideBar(MenuManager.Bar.BadgesBar, true);
		teamMenuPanelDefenders.SetUnitButtonsGlowEnabled(true);
		teamMenuPanelCollection.gameObject.SetActive(false);
		teamMenuPanelNotFound.IsHidden = true;
		teamMenuPanelUnitToUse.gameObject.SetActive(true);
		teamMenuPanelUnitToUse.Init(unitId);
	}

	/// <summary>
	/// Returns at once when the panel is already closed, so calling it from Show, Hide or a scroll
	/// does not show the bars a second time.
	/// </summary>
	private void HideUnitToUsePanel() {
		if (!teamMenuPanelUnitToUse.gameObject.activeSelf) {
			return;
		}
		MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar, true);
		MenuManager.Instance.ShowBar(MenuManager.Bar.BadgesBar, true);
		teamMenuPanelDefenders.SetUnitButtonsGlowEnabled(false);
		teamMenuPanelCollection.gameObject.SetActive(true);
		teamMenuPanelNotFound.IsHidden = false;
		teamMenuPanelUnitToUse.gameObject.SetActive(false);
	}

	/// <summary>
	/// The window is locked while the icon animates. Both unit ids are read before the yield,
	/// because the panel is hidden afterwards. The target point lies half the button's rect size
	/// from its pivot. Only the defender and collection panels are rebuilt after the replacement.
	/// </summary>
	private IEnumerator CoAnimateUseUnit(UnitButton unitButtonToRemove) {
		Lock();
		needSyncOnHide = true;
		var unitToUse = teamMenuPanelUnitToUse.UnitId;
		var unitToRemove = unitButtonToRemove.UnitId;
		Vector3 halfButtonSize = ((RectTransform) unitButtonToRemove.transform).rect.size / 2;
		var worldPos = unitButtonToRemove.transform.TransformPoint(halfButtonSize);
		yield return StartCoroutine(teamMenuPanelUnitToUse.CoAnimateIconToPosition(worldPos));
		UnitsManager.Instance.ReplaceUnitSelectedForBattle(unitToUse, unitToRemove);
		HideUnitToUsePanel();
		teamMenuPanelDefenders.RecreateButtons();
		teamMenuPanelCollection.RecreateButtons();
		Unlock();
	}

	/// <summary>
	/// Both branches restore through Init and stop saving further state. When a card menu is open,
	/// its unit id is captured so the restored window reopens that card after being presented.
	/// </summary>
	public override void SaveState(out System.Action<CommonMenu> initializer, out System.Action<CommonMenu> actionAfterPresent, out bool stopSavingState) {
		if (isShowingUnitMenu) {
			var cardMenu = MenuManager.Instance.GetMenu<CardMenu>();
			var cardId = cardMenu.UnitId;
			initializer = (CommonMenu menu) => ((TeamMenu) menu).Init();
			actionAfterPresent = (CommonMenu menu) => ((TeamMenu) menu).ShowUnitMenu(cardId);
			stopSavingState = true;
		} else {
			initializer = (CommonMenu menu) => ((TeamMenu) menu).Init();
			actionAfterPresent = null;
			stopSavingState = true;
		}
	}
}
