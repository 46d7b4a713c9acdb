/*
 * Runs a quest-giver dialog in crash-support mode or in one of two video-quest modes (coins or
 * stamina). InitCrash and InitVideo supply a caption and type to Init, which resets state, hooks
 * the video quest's events, forces its quest button active and calls Refresh. Refresh chooses the
 * giver sprite, the description and which button section (OK, watch video or support) is shown,
 * and the video events call it again. Claiming a reward locks the menu, animates the reward, then
 * closes or presents a new QuestUnitMenu if another video is available. Cleanup runs on Hide and
 * OnDisable to unhook the events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestUnitMenu : WindowMenu
{
	public BaseQuestButton.QuestType MenuType { get{ return questType; } }


	/// <summary>
	/// Set to true when the OK path finishes or a reward claim starts; Show clears it for each new
	/// showing.
	/// </summary>
	public bool IsOKClicked { get; private set; }

	/// <summary>
	/// Section indices given to sectionSelectorButtons to choose which button group is visible.
	/// </summary>
	private const int SectionOk = 0;
	private const int SectionWatchVideo = 1;
	private const int SectionSupport = 2;


	[SerializeField] private TextV2 textCaption;
	[SerializeField] private TextV2 textDescription;
	[SerializeField] private GameObject rewardPanelPlace;
	[SerializeField] private TextV2 textReward;
	[SerializeField] private PrefabInstance rewardPanelInstance;
	[SerializeField] private SectionSelector sectionSelectorButtons;
	[SerializeField] private Button buttonOk;
	[SerializeField] private Button buttonSupport;
	[SerializeField] private TextV2 textOk;
	[SerializeField] private TextV2 textSupport;
	[SerializeField] private PrefabInstance buttonWatchVideoInstance;
	[SerializeField] private Image giver;
	[SerializeField] private Sprite unitRadio;
	[SerializeField] private Sprite unitCinema;
	[SerializeField] private Sprite unitCinemaImproved;
	[SerializeField] private Sprite unitFuel;
	[SerializeField] private Sprite unitFuelAlternative;
	[SerializeField] private GreenGlow yellowGlow;
	[SerializeField] private SpriteState spriteStateYellow;
	[SerializeField] private SpriteState spriteStateGreen;


	private BaseQuestButton.QuestType questType;
	/// <summary>
	/// Crash-mode press count: 0 shows the support section, the first press opens the conversation
	/// and switches to OK, and any later press closes the menu.
	/// </summary>
	private int crashOKclicks;
	private RewardPanel rewardPanel;
	/// <summary>
	/// Set when a reward claim starts so quest events during the fly animation do not redraw the
	/// buttons; Init clears it.
	/// </summary>
	private bool isRefreshBlocked;
	private bool isAlternativeStaminaOffer;
	private WatchVideoButton buttonWatchVideo;
	/// <summary>
	/// True when this menu presents a fresh copy of itself after a claim; Cleanup then leaves the
	/// quest button's forced-active flag on for the new menu.
	/// </summary>
	private bool isRelaunchingMenu;
	private WatchVideoButton ButtonWatchVideo
	{
		get
		{ 
			// The watch-video button instance is fetched on first access and cached.
			return buttonWatchVideo ?? (buttonWatchVideo = buttonWatchVideoInstance.GetInstance<WatchVideoButton>());
		}
	}
	
	
	protected override void Awake()
	{
		base.Awake();
		
		FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);
		ButtonClose.onClick.AddListener(OnCloseButtonClicked);
		buttonOk.onClick.AddListener(OnButtonOkClicked);
		// Both buttons route to the same handler; in crash mode crashOKclicks tells the support
		// press from the thank-you press.
		buttonSupport.onClick.AddListener(OnButtonOkClicked);
		ButtonWatchVideo.Clicked += OnWatchVideoButtonClicked;
		textReward.text = LocalizationManager.Instance.Get("quest.reward");
	}
	
	void OnDisable()
	{
		Cleanup();
	}
	
	public override void Show()
	{
		base.Show();
		IsOKClicked = false;
		isRelaunchingMenu = false;
	}
	
	public override void Hide()
	{
		base.Hide();
		// Cleanup can run twice, from Hide and again from OnDisable; removing an event handler
		// that is not subscribed does nothing in C#, so the second run is harmless.
		Cleanup();
	}

	private void ResetRewardPanel()
	{
		rewardPanelPlace.SetActive(false);

		// The reward panel shows only for the two video quests, with the quest's default reward;
		// it is hidden for every other type.
		switch (questType)
		{
		case BaseQuestButton.QuestType.CoinsVideo:
		case BaseQuestButton.QuestType.StaminaVideo:

			if (rewardPanel == null)
			{
				rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
			}

			rewardPanelPlace.SetActive(true);
			QuestReward defaultReward = SpecialQuestManager.Instance.GetVideoQuest(questType).Reward;
			rewardPanel.Set(defaultReward, false, false);
			break;
		}
	}

	public void InitCrash()
	{
		string caption = LocalizationManager.Instance.Get("quest.caption.CrashSupport");
		string description = LocalizationManager.Instance.Get("quest.description.CrashSupport");
		Init(caption, description, BaseQuestButton.QuestType.CrashSupport);
	}

	public void InitVideo (BaseQuestButton.QuestType questType, bool isAlternativeStaminaOffer = false)
	{
		string caption = LocalizationManager.Instance.Get("quest.caption.Video");
		// The description is left null here because Refresh writes it for video quests.
		Init(caption, null, questType, isAlternativeStaminaOffer);
	}
	
	private void Init (string caption, string description, BaseQuestButton.QuestType questType, 
	                   bool isAlternativeStaminaOffer = false)
	{
		crashOKclicks = 0;
		this.questType = questType;
		textCaption.text = caption;

		// A null description leaves the existing text in place.
		if (description != null)
		{
			textDescription.text = description;
		}
		
		switch (questType)
		{
		case BaseQuestButton.QuestType.StaminaVideo:
		case BaseQuestButton.QuestType.CoinsVideo:
			VideoQuest q = SpecialQuestManager.Instance.GetVideoQuest(questType);
			q.VideoFinished += OnVideoFinished;
			q.VideoAvailabilityChanged += OnVideoAvailabilityChanged;
			// The quest's button stays forced active while this menu is open; Cleanup turns it off
			// unless the menu is relaunching.
			q.IsQuestButtonStateForcedActive = true;

			if (questType == BaseQuestButton.QuestType.StaminaVideo)
			{
				// The alternative stamina offer is used when the caller asks for it or when the
				// quest's IsAboveLowStamina is true.
				this.isAlternativeStaminaOffer = isAlternativeStaminaOffer ||
					((StaminaVideoQuest)q).IsAboveLowStamina;
				((StaminaVideoQuest)q).IsAvailableAboveLowStamina = true;
			}
			break;
		}

		isRefreshBlocked = false;
		Refresh();
	}
	
	private void Cleanup ()
	{
		switch (questType)
		{
		case BaseQuestButton.QuestType.StaminaVideo:
		case BaseQuestButton.QuestType.CoinsVideo:
			VideoQuest q = SpecialQuestManager.Instance.GetVideoQuest(questType);
			q.VideoFinished -= OnVideoFinished;
			q.VideoAvailabilityChanged -= OnVideoAvailabilityChanged;
			if (!isRelaunchingMenu)
			{
				q.IsQuestButtonStateForcedActive = false;
			}
			break;
		}
	}
	
	/// <summary>
	/// Only CrashSupport and the two video types are handled here; any other quest type throws.
	/// </summary>
	private void Refresh()
	{
		if (isRefreshBlocked)
		{
			return;
		}

		switch (questType)
		{
		case BaseQuestButton.QuestType.CrashSupport:
			giver.sprite = unitRadio;
			giver.GetComponent<PositionChanger>().PositionIndex = 0;
			yellowGlow.gameObject.SetActive(false);
			buttonOk.spriteState = spriteStateGreen;
			buttonOk.image.sprite = spriteStateGreen.highlightedSprite;
			Disabler.SetUIElementGrayscale(buttonOk.transform, false);

			textOk.text = LocalizationManager.Instance.Get("gui.menu.thankYou");
			textSupport.text = LocalizationManager.Instance.Get("gui.menu.support");

			// A fresh crash dialog (0 clicks) shows the support section; after the first press it
			// shows OK.
			sectionSelectorButtons.ActiveSectionIndex = (crashOKclicks == 0) ? SectionSupport : SectionOk;
			
			break;
		case BaseQuestButton.QuestType.CoinsVideo:
		case BaseQuestButton.QuestType.StaminaVideo:
			
			VideoQuest q = SpecialQuestManager.Instance.GetVideoQuest(questType);

			string description = null;
			if (questType == BaseQuestButton.QuestType.CoinsVideo)
			{
				// Example: with RewardsClaimedInARow at 0 the normal cinema sprite, position 0 and
				// the standard text are used; at 1 or more the improved sprite, position 1 and the
				// improved text are used.
				bool isImproved = ((CoinsVideoQuest)q).RewardsClaimedInARow >= 1;
				giver.sprite = isImproved ? unitCinemaImproved : unitCinema;
				giver.GetComponent<PositionChanger>().PositionIndex = isImproved ? 1 : 0;
				description = LocalizationManager.Instance.Get(isImproved ? 
					"quest.VideoCoins.improvedDescription" : "quest.description.Video");
			}
			else
			{
				bool isAlternative = isAlternativeStaminaOffer;
				giver.sprite = isAlternative ? unitFuelAlternative : unitFuel;
				giver.GetComponent<PositionChanger>().PositionIndex = isAlternative ? 3 : 2;
				description = LocalizationManager.Instance.Get(isAlternative ?
					"quest.VideoStamina.alternativeDescription" : "quest.description.Video");
			}
			
			textDescription.text = description;

			// A reward waiting to be claimed shows the OK section as a yellow claim button;
			// otherwise the watch section shows, greyed when no video is available.
			bool isVideoReady = q.IsWaitingForClaim;
			if (isVideoReady)
			{
				sectionSelectorButtons.ActiveSectionIndex = SectionOk;
				textOk.text = LocalizationManager.Instance.Get("quest.claim");
				yellowGlow.gameObject.SetActive(true);
				SpriteState state = spriteStateYellow;
				buttonOk.spriteState = state;
				buttonOk.image.sprite = state.highlightedSprite;
				Disabler.SetUIElementGrayscale(buttonOk.transform, false);
			}
			else
			{
				sectionSelectorButtons.ActiveSectionIndex = SectionWatchVideo;
				ButtonWatchVideo.Init(WatchVideoButton.TextType.Watch);
				bool isDisabled = !q.IsVideoAvailable;
				Disabler.SetUIElementGrayscale(ButtonWatchVideo.transform, isDisabled, Materials.Instance.UIGrayscaleGreenish);
			}
			break;

		default:
			throw new InvalidOperationException("QuestUnitMenu questType " + questType);
		}

		// Resizes the image to the sprite just assigned, since each giver sprite can differ in
		// size.
		giver.SetNativeSize();
		ResetRewardPanel();
	}

	private void OnVideoFinished()
	{
		Refresh();
	}
	
	private void OnVideoAvailabilityChanged(bool isAvailable)
	{
		Refresh();
	}

	private void OnButtonOkClicked()
	{
		switch (questType)
		{
		case BaseQuestButton.QuestType.Unit:
			IsOKClicked = true;
			RaiseMenuClosed();
			break;
		case BaseQuestButton.QuestType.CrashSupport:
			crashOKclicks++;
			if (crashOKclicks == 1)
			{
				// The first press opens the support conversation and swaps the support button for
				// the thank-you OK button.
				HelpShiftHandler.Instance.ShowConversationDialog(null);
				sectionSelectorButtons.ActiveSectionIndex = SectionOk;
			}
			else
			{
				IsOKClicked = true;
				RaiseMenuClosed();
			}
			break;
		case BaseQuestButton.QuestType.CoinsVideo:
		case BaseQuestButton.QuestType.StaminaVideo:
			OnClaimVideoRewardButtonClicked(questType);
			break;
		}
	}

	private void OnWatchVideoButtonClicked()
	{
		VideoQuest q = SpecialQuestManager.Instance.GetVideoQuest(questType);
		// Watch presses are ignored while a reward is still waiting to be claimed.
		if (q.IsWaitingForClaim)
		{
			return;
		}
		
		q.PlayVideo();
	}
	
	private void OnClaimVideoRewardButtonClicked(BaseQuestButton.QuestType questType)
	{
		VideoQuest quest = SpecialQuestManager.Instance.GetVideoQuest(questType);
		if (!quest.IsWaitingForClaim)
		{
			return;
		}

		// Blocking Refresh keeps quest events from replacing the greyed OK button while the reward
		// animation plays.
		isRefreshBlocked = true;

		IsOKClicked = true;

		Disabler.SetUIElementGrayscale(buttonOk.transform, true, Materials.Instance.UIGrayscaleGreenish);

		QuestReward claimedReward = quest.ClaimReward(true);
		// The menu stays locked until the fly animation's callback unlocks it.
		Lock();

		rewardPanel.AnimateFlyingReward(claimedReward, () =>
		{
			Unlock();
			switch (questType)
			{
			case BaseQuestButton.QuestType.CoinsVideo:
				// If another video is available, the menu relaunches a fresh copy of itself;
				// otherwise it closes. isRelaunchingMenu is set before Present, so the Cleanup run
				// by hiding this menu keeps the forced-active flag.
				if (!quest.CheckVideoAvailability(true))
				{
					RaiseMenuClosed();
				}
				else
				{
					this.isRelaunchingMenu = true;
					MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(questType), 
					                                             MenuManager.PresentMenuOptions.HideTopMenu, null);
				}
				break;
			case BaseQuestButton.QuestType.StaminaVideo:
				if (!quest.CheckVideoAvailability(true))
				{
					RaiseMenuClosed();
				}
				else
				{
					this.isRelaunchingMenu = true;
					// A stamina relaunch always passes true, so the new menu shows the alternative
					// offer.
					MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(questType, true), 
					                                             MenuManager.PresentMenuOptions.HideTopMenu, null);
				}
				break;
			default:
				throw new InvalidOperationException(questType.ToString());
			}	
		}, false);
	}
	
	private void OnFullscreenCloseButtonClicked()
	{
		RaiseMenuClosed();
		// On the coins quest with no rewards claimed in a row, a fullscreen close only closes the
		// menu; in every other case it also rejects the video quest through OnCloseButtonClicked.
		if (questType == BaseQuestButton.QuestType.CoinsVideo)
		{
			VideoQuest video = SpecialQuestManager.Instance.GetVideoQuest(questType);
			bool isImproved = ((CoinsVideoQuest)video).RewardsClaimedInARow >= 1;
			if (!isImproved)
			{
				return;
			}
		}

		OnCloseButtonClicked();
	}

	private void OnCloseButtonClicked()
	{
		switch (questType)
		{
		case BaseQuestButton.QuestType.CoinsVideo:
		case BaseQuestButton.QuestType.StaminaVideo:
			VideoQuest q = SpecialQuestManager.Instance.GetVideoQuest(questType);
			// Only the video quests are rejected; closing in crash mode does nothing beyond the
			// menu close.
			q.Reject();
			break;
		}
	}
}
