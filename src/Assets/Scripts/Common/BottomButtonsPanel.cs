/*
 * Drives the bottom row of buttons. Awake binds each button's click to a handler that opens a menu
 * or starts a sign-in or show flow. OnEnable decides which buttons and holders are visible from
 * feature availability. It also arbitrates hint balloons through balloonsShowInfos: each Check
 * method flags one balloon type as available, and SetBalloonAvailable then lets a single available
 * balloon show. The Check methods are subscribed to shop, star, tutorial, unit-balloon and
 * authentication events in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Leaderboards;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;
using Platform = Utils.Platform;

public class BottomButtonsPanel : MonoBehaviour
{
	private const int MissionIdToCompleteForRaids = 25;

	[SerializeField]
	Button googlePlayButton;
	[SerializeField]
	Button ktplayButton;
	[SerializeField]
	Button busUpgradeButton;
	[SerializeField]
	Button shopButton;
	[SerializeField]
	Button teamButton;
	[SerializeField]
	Button zombiepediaButton;
	[SerializeField]
	Button leaderBoardButton;

	[SerializeField]
	CanvasGroup canvasGroup;

	[SerializeField]
	private Transform googlePlayButtonHolder;
	[SerializeField]
	private Transform ktplayButtonHolder;
	[SerializeField]
	private Transform teamButtonHolder;
	[SerializeField]
	private Transform shopButtonHolder;
	[SerializeField]
	private Transform busButtonHolder;
	[SerializeField]
	private Transform zombiePediaButtonHolder;
	[SerializeField]
	private Transform leaderboardButtonHolder;

	[SerializeField]
	UpgradeNotification upgradeNotification;

	/// <summary>
	/// One entry per balloon type. The dictionary is built on the first enable and kept afterwards,
	/// so each entry's spawned message reference survives a disable and re-enable.
	/// </summary>
	Dictionary<BalloonShowInfo.BalloonType, BalloonShowInfo> balloonsShowInfos;

	public Button GooglePlayButton
	{
		get { return googlePlayButton; }
	}

	public Button KTPlayButton
	{
		get { return ktplayButton; }
	}

	public Button BusUpgradeButton
	{
		get { return busUpgradeButton; }
	}

	public Button ShopButton
	{
		get { return shopButton; }
	}

	public Button TeamButton
	{
		get { return teamButton; }
	}

	public Button BuffsDestination
	{
		get { return TeamButton; }
	}

	public CanvasGroup CanvasGroup
	{
		get { return canvasGroup; }
	}

	public UpgradeNotification UpgradeNotification
	{
		get { return upgradeNotification; }
	}

	/// <summary>
	/// Pairs a balloon spawner with an availability flag. The flag only says the balloon may show;
	/// Update decides whether it actually shows.
	/// </summary>
	private class BalloonShowInfo
	{
		public enum BalloonType
		{
			none,
			shop,
			ktplay,
			unitUpgrade,
			unitBuy,
			leaderBoard
		}

		BalloonMessage message;

		Func<BalloonMessage> spawner;

		public BalloonShowInfo(Func<BalloonMessage> spawner)
		{
			this.spawner = spawner;
			ActivatonAvailable = false;
		}

		public bool ActivatonAvailable
		{
			get;
			set;
		}

		/// <summary>
		/// Activating an entry whose flag is off throws, but SetBalloonAvailable activates flagged
		/// entries only. message is passed by ref, so CheckBalloon can assign or reset the instance
		/// this entry keeps between calls.
		/// </summary>
		public void Update(bool activate)
		{
			if(!ActivatonAvailable && activate)
				throw new InvalidOperationException("Balloon unavailable but trying to activate");

			MapController.Instance.BalloonMsgManager.CheckBalloon(activate, ref message, spawner);
		}
	}

	void Awake()
	{
		// The listener is bound on Android only, which matches CheckGooglePlayButton keeping the
		// button hidden on other platforms.
		if(Platform.IsAndroid)
			googlePlayButton.onClick.AddListener(OnGooglePlayButtonClicked);

		ktplayButton.onClick.AddListener (OnKTPlayButtonClicked);

		busUpgradeButton.onClick.AddListener(OnBusUpgradeButtonClicked);
		shopButton.onClick.AddListener(OnShopButtonClicked);
		teamButton.onClick.AddListener(OnTeamButtonClicked);
		zombiepediaButton.onClick.AddListener(OnZombiepediaButtonClicked);
		leaderBoardButton.onClick.AddListener(OnLeaderBoardButtonClicked);
	}
	#region Events
	void OnEnable()
	{
		if(balloonsShowInfos == null)
		{
			balloonsShowInfos = new Dictionary<BalloonShowInfo.BalloonType, BalloonShowInfo>
			{
				{ BalloonShowInfo.BalloonType.unitBuy, new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.buyUnitTutorial.bottomButtonsPanel", teamButtonHolder, Corners.CornerType.bottom)) },
				{ BalloonShowInfo.BalloonType.unitUpgrade, new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.team", teamButtonHolder, Corners.CornerType.bottom)) },
				{ BalloonShowInfo.BalloonType.ktplay, new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.ktplaytutorial.btn.show", ktplayButtonHolder, Corners.CornerType.bottom)) },
				{ BalloonShowInfo.BalloonType.shop, new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.shop", shopButtonHolder, Corners.CornerType.bottom)) },
				{ BalloonShowInfo.BalloonType.leaderBoard, new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.leaderBoard", leaderboardButtonHolder, Corners.CornerType.bottom)) }
			};
		}

		// Each check runs once before subscribing, so the panel reflects the current state even if
		// no event fires later.
		CheckGooglePlayButton();
		CheckKTPlayButton();
		CheckFistPackBalloon();
		CheckUnitTutorialsBalloons();
		CheckZombiepediaButton();
		CheckLeaderBoardButton();

		MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckUnitTutorialsBalloons;
		Shop.Instance.AssistantPacksCountChanged += CheckFistPackBalloon;
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
		TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;

		// Authentication is tracked on Android only, the sole platform where googlePlayButton can
		// be shown.
		if(Platform.IsAndroid)
			LeaderboardService.Instance.AuthenticationChanged += CheckGooglePlayButton;
	}

	void OnDisable()
	{
		// MapController.Instance may already be null during teardown, so this unsubscription is
		// guarded. The other singletons are used unguarded.
		if(MapController.Instance != null)
			MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckUnitTutorialsBalloons;
		Shop.Instance.AssistantPacksCountChanged -= CheckFistPackBalloon;
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
		TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;

		if(Platform.IsAndroid)
			LeaderboardService.Instance.AuthenticationChanged -= CheckGooglePlayButton;
	}
	#endregion

	/// <summary>
	/// Looks up the localized text for the key and spawns a balloon anchored to the given holder.
	/// Every balloon here passes false and 0f.
	/// </summary>
	public BalloonMessage CommonBalloonSpawn(string localizationKey, Transform button, Corners.CornerType cornerType = Corners.CornerType.bottom)
	{
		BalloonMessage balloon;
		var text = LocalizationManager.Instance.Get(localizationKey);
		balloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, button, cornerType, false, 0f);
		return balloon;
	}

	/// <summary>
	/// Stores one type's flag, then walks every entry. Only the first available entry gets
	/// Update(true), and all the others get Update(false), so at most one balloon shows. Priority
	/// follows the dictionary's enumeration order. For example, if ktplay and shop are both
	/// available and ktplay is enumerated first, as it was inserted, ktplay shows and shop is
	/// hidden. An unknown type throws.
	/// </summary>
	private void SetBalloonAvailable(BalloonShowInfo.BalloonType type, bool activated)
	{
		if(!balloonsShowInfos.ContainsKey(type))
			throw new InvalidOperationException("Unexpected type for change balloon activation state: " + type);

		balloonsShowInfos[type].ActivatonAvailable = activated;

		bool allowShow = false;
		foreach(var balloonsShowInfoKVP in balloonsShowInfos)
		{
			var balloonInfo = balloonsShowInfoKVP.Value;
			var allowShowCurrent = balloonInfo.ActivatonAvailable && !allowShow;
			if(allowShowCurrent)
				allowShow = true;
			balloonInfo.Update(allowShowCurrent);
		}
	}

	/// <summary>
	/// On Android the button shows until the player is authenticated; on other platforms it is
	/// hidden.
	/// </summary>
	private void CheckGooglePlayButton()
	{
		if(Platform.IsAndroid)
			SetButtonState(googlePlayButton, googlePlayButtonHolder, !LeaderboardService.Instance.IsAuthenticated);
		else
			SetButtonState(googlePlayButton, googlePlayButtonHolder, false);
	}

	/// <summary>
	/// The button follows feature availability. The balloon is offered only when the feature is
	/// available and tutorialKTPlay has not been passed.
	/// </summary>
	private void CheckKTPlayButton()
	{
		var isKTPlayAvailable = KTPlayManager.Instance.IsFeatureAvailable;
		SetButtonState(ktplayButton, ktplayButtonHolder, isKTPlayAvailable);

		var isTutorialPassed = TutorialStorage.Instance.IsTutorialPassed("tutorialKTPlay");
		var isSwitchAvailable = isKTPlayAvailable && !isTutorialPassed;
		SetBalloonAvailable(BalloonShowInfo.BalloonType.ktplay, isSwitchAvailable);
	}

	/// <summary>
	/// The shop balloon is offered while the shop tutorial is incomplete and at least one unopened
	/// shop_box1 pack exists.
	/// </summary>
	private void CheckFistPackBalloon()
	{
		var unopenedFirstPacks = !Shop.Instance.IsTutorialCompleted && Shop.Instance.GetUnopenedAssistantPacksCount("shop_box1") > 0;
		SetBalloonAvailable(BalloonShowInfo.BalloonType.shop, unopenedFirstPacks);
	}

	/// <summary>
	/// Buy and upgrade balloons are flagged separately. When both are available,
	/// SetBalloonAvailable decides which one shows.
	/// </summary>
	private void CheckUnitTutorialsBalloons()
	{
		var needBuyPerson = MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForAnyHumanPerson();
		SetBalloonAvailable(BalloonShowInfo.BalloonType.unitBuy, needBuyPerson);

		var needUpgradePerson = MapController.Instance.UnitUpgradeBalloonController.NeedUpgradeBalloonForAnyHumanPerson();
		SetBalloonAvailable(BalloonShowInfo.BalloonType.unitUpgrade, needUpgradePerson);
	}

	/// <summary>
	/// Called only from OnEnable, so availability changes are picked up on the next enable.
	/// </summary>
	private void CheckZombiepediaButton()
	{
		var isZombiepediaAvailable = ZombiepediaManager.Instance.Available;
		SetButtonState(zombiepediaButton, zombiePediaButtonHolder, isZombiepediaAvailable);
	}

	private void CheckLeaderBoardButton()
	{
		var isLeaderBoardAvailable = WeeklyEventsManager.Instance.IsFeatureAvailiable;
		SetButtonState (leaderBoardButton, leaderboardButtonHolder, isLeaderBoardAvailable);
	}

	private void OnGooglePlayButtonClicked()
	{
		LeaderboardService.Instance.AuthenticateWithUI(CheckGooglePlayButton);
	}

	private void OnKTPlayButtonClicked()
	{
		TutorialStorage.Instance.UpdateTutorial("tutorialKTPlay", 1);
		StartCoroutine(CoShowKTPlay());
	}

	/// <summary>
	/// Makes the button non-interactable and waits one frame before saving and requesting the show.
	/// Taps therefore cannot start a second run while this one is pending. The button is re-enabled
	/// afterwards.
	/// </summary>
	private IEnumerator CoShowKTPlay()
	{
		ktplayButton.interactable = false;
		yield return null;

		SaveGameService.Instance.SaveUserData("BottomButtonsPanel.OnKTPlayButtonClicked", SaveGameService.SaveMode.LocalAndServer, false);// momental saving of the tutorial blocked open of KTPlay on another session of the app
		KTPlayManager.Instance.RequestShow();
		ktplayButton.interactable = true;
	}

	private void OnBusUpgradeButtonClicked()
	{
		MenuManager.Instance.Present<BusUpgradeMenu>();
	}

	private void OnShopButtonClicked()
	{
		MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ShopButton));
	}

	private void OnTeamButtonClicked()
	{
		MenuManager.Instance.Present<TeamMenu>(m => m.Init());
	}

	private void OnZombiepediaButtonClicked()
	{
		MenuManager.Instance.Present<ZombiepediaMenu>();
	}

	private void OnLeaderBoardButtonClicked()
	{
		MenuManager.Instance.Present<LeaderBoardMenu>();
	}

	/// <summary>
	/// Toggles both the button and its holder, so a hidden button leaves no visible holder behind.
	/// </summary>
	private void SetButtonState(Button button, Transform holderTransform, bool state)
	{
		button.gameObject.SetActive(state);
		holderTransform.gameObject.SetActive(state);
	}

	/// <summary>
	/// Reacts to tutorialKTPlay only, because that tutorial gates the ktplay balloon.
	/// </summary>
	private void OnTutorialPassed(string name)
	{
		if(string.Equals(name, "tutorialKTPlay"))
		{
			CheckKTPlayButton();
		}
	}

	/// <summary>
	/// Both star values are ignored; a change in the star total just triggers a recheck of the
	/// ktplay and leaderboard buttons.
	/// </summary>
	private void OnTotalEarnedStarsChanged(int a, int b)
	{
		CheckKTPlayButton();
		CheckLeaderBoardButton ();
	}
}
