/*
 * Window that lists the time boxes from TimeBoxes, one panel per box, with a watch-video button to
 * speed them up. Init claims any pending video reward, notifies TimeBoxes, builds panels only when
 * the count differs and binds each panel to its box info. Show starts a coroutine that refreshes
 * all panels every second. Subscriptions to box state, tutorial completion and video events are
 * added in OnEnable and removed in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimeBoxesMenu : WindowMenu
{
	[SerializeField] private TextV2 caption;
	[SerializeField] private TextV2 subcaption;
	[SerializeField] private RectTransform panelsHolder;
	[SerializeField] private TimeBoxesMenuPanel panelPrefab;

	[SerializeField] private RectTransform bottomPanel;
	[SerializeField] private PrefabInstance buttonWatchVideoInstance;
	[SerializeField] private RectTransform groupButtonWatchVideo;

	private List<BaseTimeBoxesMenuPanel> panels = new List<BaseTimeBoxesMenuPanel>();
	private WatchVideoButton buttonWatchVideo;

	private SkipTimeBoxCoinsVideoQuest VideoQuest { get { return SpecialQuestManager.Instance.SkipTimeBoxCoinsVideo; } }
	private WatchVideoButton WatchVideoButton { get { return buttonWatchVideo ?? (buttonWatchVideo = buttonWatchVideoInstance.GetInstance<WatchVideoButton>()); } }

	protected override void Awake()
	{
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		caption.text = CommonMenu.Localize("menu.TimeBoxes.Caption");
		subcaption.text = CommonMenu.Localize("menu.TimeBoxes.Subcaption");

		// Deletes the design-time panels. The loop walks from the last child down to the first.
		for (int i = panelsHolder.transform.childCount - 1; i >= 0; --i)
			Destroy(panelsHolder.transform.GetChild(i).gameObject);

		// aligning the panel to the middle
		int hudHeight = ScreenUtils.GetHUDHeight() - 320; // need to substract button height
		// With a HUD height of 1120, hudHeight is 800 and a quarter of it is 200, so the panel
		// sits at y = 180.
		bottomPanel.anchoredPosition = new Vector2(0, (Mathf.RoundToInt(hudHeight * 0.25f) - 20));


		// Watch video button
		WatchVideoButton.Clicked += OnWatchVideoClicked;
		WatchVideoButton.Init(global::WatchVideoButton.TextType.SpeedUp);
	}

	private void CreatePanels()
	{
		int boxCount = TimeBoxes.Instance.GetBoxCount();

		// Panels are kept when the count matches, and Init then only rebinds them to the current
		// box infos.
		if (panels.Count == boxCount)
			return;

		for (int i = panelsHolder.transform.childCount - 1; i >= 0; --i)
			Destroy(panelsHolder.transform.GetChild(i).gameObject);

		panels.Clear();
		foreach (TimeBoxInfo boxInfo in TimeBoxes.Instance.BoxInfos)
		{
			BaseTimeBoxesMenuPanel panel = Instantiate(panelPrefab);
			panel.transform.SetParent(panelsHolder, false);
			panel.ButtonClaimClicked += OnPanelButtonClaimClicked;
			panel.ButtonCheatClicked += OnPanelButtonCheatClicked;
			panels.Add(panel);
		}
	}

	public void Init()
	{
		// A video reward still waiting to be claimed is collected before the panels are set up.
		if (VideoQuest.IsWaitingForClaim)
			VideoQuest.ClaimReward(false);

		TimeBoxes.Instance.TimeBoxesMenuShowed();
		CreatePanels();
		int boxCount = TimeBoxes.Instance.GetBoxCount();

		for (int i = 0; i < boxCount; ++i)
		{
			TimeBoxInfo boxInfo = TimeBoxes.Instance.GetBoxInfo(i);
			BaseTimeBoxesMenuPanel panel = panels[i];
			panel.Init(boxInfo, i);
		}
	}

	private void OnEnable()
	{
		TimeBoxes.Instance.BoxStateChanged += OnBoxStateChanged;
		TimeBoxes.Instance.TutorialCompleted += OnTutorialCompleted;

		VideoQuest.VideoAvailabilityChanged += OnVideoAvailabilityChanged;
		VideoQuest.VideoFinished += OnVideoFinished;
		// Called at once so the button matches current availability, not just later changes.
		OnVideoAvailabilityChanged(VideoQuest.IsVideoAvailable);
	}

	private void OnDisable()
	{
		TimeBoxes.Instance.BoxStateChanged -= OnBoxStateChanged;
		TimeBoxes.Instance.TutorialCompleted -= OnTutorialCompleted;

		VideoQuest.VideoAvailabilityChanged -= OnVideoAvailabilityChanged;
		VideoQuest.VideoFinished -= OnVideoFinished;
	}

	public override void Show()
	{
		base.Show();
		StartCoroutine(CoUpdateTimers());
	}

	IEnumerator CoUpdateTimers()
	{
		// The first refresh comes after 0.5 s, then one every second until Unity stops the
		// coroutine with the object.
		yield return new WaitForSeconds(0.5f);
		while (true)
		{
			Refresh();
			yield return new WaitForSeconds(1f);
		}
	}

	private void Refresh()
	{
		foreach (BaseTimeBoxesMenuPanel panel in panels)
			panel.Refresh();
	}

	private void OnPanelButtonClaimClicked(BaseTimeBoxesMenuPanel panel)
	{
		QuestReward reward = panel.BoxInfo.ClaimRewardWithAnimating();
		panel.AnimateFlyingReward(reward);
	}

	private void OnPanelButtonCheatClicked(BaseTimeBoxesMenuPanel panel)
	{
		// The cheat button is ignored in production builds.
		if (Game.IsProduction)
			return;

		panel.BoxInfo.ForceEnd();
	}

	private void OnBoxStateChanged(TimeBoxInfo info)
	{
		// Only the panel bound to that info redraws. Events for boxes without a panel are ignored.
		BaseTimeBoxesMenuPanel panel = panels.Find(p => p.BoxInfo == info);
		if (panel != null)
			panel.Refresh();
	}

	private void OnTutorialCompleted()
	{
		// Runs Init again so panels are rebuilt if finishing the tutorial changed the box count.
		Init();
	}

	private void OnVideoAvailabilityChanged(bool isAvailable)
	{
		groupButtonWatchVideo.gameObject.SetActive(isAvailable);
	}

	private void OnWatchVideoClicked()
	{
		VideoQuest.PlayVideo();
	}

	private void OnVideoFinished()
	{
		// The reward is claimed as soon as the video ends, the same way Init does it.
		if (VideoQuest.IsWaitingForClaim)
			VideoQuest.ClaimReward(false);
	}
}
