/*
 * Window that lists the sets as cards and lets the player switch the active set. Awake builds the
 * cards once, giving each one EnterToSet as its callback. EnterToSet blocks a locked set with a
 * warning; otherwise it changes the set if needed and closes the window.
 */
using UnityEngine;
using DG.Tweening;

public class SetSelectMenu_v2 : WindowMenu {
	[SerializeField] private SetSelectCard setSelectCardPrefab;
	[SerializeField] private Transform setsHolder;
	[SerializeField] private TextV2 textChoose;

	protected override void Awake() {
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
              
		// Cards are made once for set ids 1 to 6. Later showings reuse them, and each card
		// refreshes itself in its own OnEnable.
		for(int i = 1; i <= 6; i++) {
			var card = Instantiate(setSelectCardPrefab);
			card.transform.SetParent(setsHolder, false);
			card.Init(i, EnterToSet);
		}
	}

	public override void Show() {
		base.Show();

		textChoose.text = LocalizationManager.Instance.Get("menu.SetSelect.Choose");
		MenuManager.Instance.ShowBar(MenuManager.Bar.StarBar, true);
	}

	private void EnterToSet(int setId) {
		// For a locked set the four parts are joined with spaces, for example the Collect text,
		// then 30, then the Stars text, then the ToUnlock text.
		if (!SetManager.Instance.IsSetUnlocked(setId)) {
			var neededStars = SetManager.Instance.GetStarsNeeded(setId);
			var message = string.Format("{0} {1} {2} {3}",
				LocalizationManager.Instance.Get("menu.SetSelect.Collect"),
				neededStars,
				LocalizationManager.Instance.Get("menu.SetSelect.Stars"),
				LocalizationManager.Instance.Get("menu.SetSelect.ToUnlock"));
			WarningMessageManager.Instance.ShowMessage(message);
			return;
		}

		SetManager setManager;
		setManager = SetManager.Instance;
		// ChangeSet runs only when another set is chosen. Picking the active set just closes the
		// menu.
		if (setManager.ActiveSet != setId) {
			setManager.ChangeSet(setId, null);
		}

		RaiseMenuClosed();
	}
}
