/*
 * A Unity menu for a weekly event leaderboard. On enable it hides the map camera, subscribes to
 * the event manager, and refreshes as soon as the player is authenticated, or after a 3 second
 * delay and a login prompt. A refresh sends the Me and Top requests, and a coroutine waits for
 * both callbacks before it lays out the screen. That layout picks the free or paid start button,
 * the tries text, the progress bar, and which panels suit the event state. Starting a battle goes
 * through CommandStart; on success it fades to black and loads a battle. The waiting indicator
 * hides only when the manager reports that every pending command has finished.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class LeaderBoardMenu : WindowMenu
{
    [SerializeField]
    private TextV2 timerText;
    [SerializeField]
    private Image barFiller;
    [SerializeField]
    private TextV2 globalKillsCounter;
    [SerializeField]
    private Animator globalKillsBubblesAnimator;
    [SerializeField]
    private LeaderBoardMenuWaitingIndicator waitingIndicator;
    [SerializeField]
    private LeaderBoardMenuPanels panels;
    [SerializeField]
    private GameObject badgesBarPlace;
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private GameObject infoPanel;
    [SerializeField]
    private TextV2 infoText;
    [SerializeField]
    private TextV2 backButtonText;
    [SerializeField]
    private TextV2 freeTriesText;
    [SerializeField]
    private Button freeStartButton;
    [SerializeField]
    private TextV2 freeStartButtonText;
    [SerializeField]
    private Button badgesStartButton;
    [SerializeField]
    private CostNameplate badgesCost;
    [SerializeField]
    private TextV2 triesText;
    [SerializeField]
    private TextV2 bestText;
    [SerializeField]
    private TextV2 totalText;
    [SerializeField]
    private RawImage fadeFg;
    [SerializeField]
    private RectTransform startButtonPlace;
    [SerializeField]
    private ScrollRect scroller;
    [SerializeField]
    private RectTransform scrollContent;
    [SerializeField]
    private RectTransform zombiesBar;
    [SerializeField]
    private RewardPanel rewardPanel;
    [SerializeField]
    private TextV2 playerLevelText;
    [SerializeField]
    private Button fullScreenCloseButton;
    [SerializeField]
    private RectTransform infoPanelContent;
    [SerializeField]
    private Toggle toggleInfo;
    [SerializeField]
    private BalloonMessage toggleInfoBalloonMessage;
    [SerializeField]
    private Button toggleInfoBalloonMessageBackground;
    /// <summary>
    /// Layout sizes in HUD units. OnEventStateChanged uses the literal values of HeadHeight,
    /// ButtonsPanelHeight and ZombiesBarHeight to size the info panel, and the 400 and -60 literals
    /// match the filler width and the default scroll position.
    /// </summary>
    private const int GlobalKillsCounterFillerWidth = 400;
    private const int ScrollContentDefaultPosition = -60;
    private const int ZombiesBarHeight = 19;
    private const int HeadHeight = 116;
    private const int ButtonsPanelHeight = 56;
    /// <summary>
    /// Set by the Me and Top callbacks and polled by CoWaitingCommandsExecuting, which clears both
    /// once it has applied the results.
    /// </summary>
    private bool commandMeExecuted;
    private bool commandTopExecuted;
    /// <summary>
    /// Filled from localization in Awake and reused on every text update, so the lookups happen
    /// only once.
    /// </summary>
    private string freeTriesLocalText = string.Empty;
    private string timeLeftPrefix = string.Empty;
    private string timeToStartPrefix = string.Empty;
    private BalloonMessage balloonInfoMessage;
    private Leaderboards.IGameCenter gameCenter;
    
    /// <summary>
    /// Returns the "time left" label only while the event is Active. Preparation and Inactive both
    /// get "time to start", although the timer is hidden when Inactive.
    /// </summary>
    private string ActivePrefix
    {
        get
        {
            if (WeeklyEventsManager.Instance.WeeklyEvent.EventState == WeeklyEvent.EventStates.Active)
            {
                return this.timeLeftPrefix;
            }
            return this.timeToStartPrefix;
        }
    }
    
    /// <summary>
    /// Sizes the background to the screen divided by ScaleFactor, then scales it by ScaleFactor /
    /// zoom, so it ends up at the screen size over zoom. For example, a 1920x1080 screen with
    /// ScaleFactor 2 and zoom 2 gives a 960x540 size at scale 1.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.freeStartButtonText.text = LocalizationManager.Instance.Get("gui.btn.play");
        this.backButtonText.text = LocalizationManager.Instance.Get("gui.btn.back");
        this.bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        this.totalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");
        this.triesText.text = LocalizationManager.Instance.Get("weeklyevent.menu.tries");
        this.freeTriesLocalText = LocalizationManager.Instance.Get("weeklyevent.menu.freeTries");
        this.infoText.text = LocalizationManager.Instance.Get("weeklyevent.menu.eventInfo");
        this.playerLevelText.text = LocalizationManager.Instance.Get("weeklyevent.menu.playerLevel");
        this.timeLeftPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeLeft");
        this.timeToStartPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeToStart");
        this.badgesStartButton.onClick.AddListener(new UnityAction(this.OnBadgesStartButtonClicked));
        this.freeStartButton.onClick.AddListener(new UnityAction(this.OnFreeStartButtonClicked));
        this.fullScreenCloseButton.onClick.AddListener(new UnityAction(this.RaiseMenuClosed));
        float backgroundScale = 1f / ScreenUtils.GetZoomForHUD() * MapController.Instance.ScaleFactor;
        this.backgroundImage.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height) / MapController.Instance.ScaleFactor;
        this.backgroundImage.transform.localScale = new Vector3(backgroundScale, backgroundScale, 1f);
        this.rewardPanel.Set(WeeklyEventsManager.Instance.WeeklyEvent.Reward, false, false);
        // A direct cast, so a leaderboard that does not implement IGameCenter throws
        // InvalidCastException here.
        this.gameCenter = (Leaderboards.IGameCenter)Leaderboards.LeaderboardService.Instance.Leaderboard;
        // Tapping the backdrop clears the toggle. The toggle's own listener then hides the
        // backdrop, so the two listeners together close the balloon.
        this.toggleInfoBalloonMessageBackground.onClick.AddListener(delegate()
        {
            this.toggleInfo.isOn = false;
        });
        // The backdrop follows the toggle, and the balloon is re-placed on every change, on close
        // as well as on open.
        this.toggleInfo.onValueChanged.AddListener(delegate(bool isOn)
        {
            this.toggleInfoBalloonMessageBackground.gameObject.SetActive(isOn);
            this.TuneToggleInfoBalloon();
        });
        // Subscribed in Awake and removed in OnDestroy, so auth changes arrive even while the menu
        // is disabled. UpdateEventInfo ignores them when the menu is inactive.
        this.gameCenter.AuthenticationChanged += new Action(this.GameCenter_AuthenticationChanged);
    }
    
    protected override void OnDestroy()
    {
        this.gameCenter.AuthenticationChanged -= new Action(this.GameCenter_AuthenticationChanged);
    }
    
    private void GameCenter_AuthenticationChanged()
    {
        this.UpdateEventInfo();
    }
    
    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 3
    /// average to the toggle's bottom-edge midpoint. That point is offset by (20, 3) and converted
    /// into the backdrop's local space. The x is then forced to 106, so only the computed y is
    /// kept.
    /// </summary>
    private void TuneToggleInfoBalloon()
    {
        Vector3[] corners = new Vector3[4];
        ((RectTransform)this.toggleInfo.transform).GetWorldCorners(corners);
        this.toggleInfoBalloonMessage.Init(Corners.CornerType.top, this.infoText.text, true, false);
        this.toggleInfoBalloonMessage.OverrideChildAlignment(TextAnchor.UpperRight);
        this.toggleInfoBalloonMessage.AnchoredPosition = this.toggleInfoBalloonMessageBackground.transform.InverseTransformPoint((corners[0] + corners[3]) / 2f + new Vector3(20f, 3f, 0f));
        RectTransform balloonTransform = (RectTransform)this.toggleInfoBalloonMessage.transform;
        balloonTransform.anchoredPosition = new Vector2(106f, balloonTransform.anchoredPosition.y);
    }
    
    /// <summary>
    /// Opens the coin shop only when the cost exceeds the balance; an exact balance is enough to
    /// start. Coins are removed only in the success callback, after the manager accepts the start,
    /// so a failed request costs nothing.
    /// </summary>
    private void OnBadgesStartButtonClicked()
    {
        if (WeeklyEventsManager.Instance.WeeklyEvent.BadgesStartCost > MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins))
        {
            MenuManager.Instance.Present<CurrenciesMenu>(delegate(CurrenciesMenu m)
            {
                m.Init(InGameCurrencies.Coins);
            }, MenuManager.PresentMenuOptions.None, null);
            return;
        }
        this.EnableWaitingIndicator();
        Action callback = delegate()
        {
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, WeeklyEventsManager.Instance.WeeklyEvent.BadgesStartCost);
            this.StartBattle();
        };
        WeeklyEventsManager.Instance.CommandStart(callback, new Action(this.CommandStartBadRequest));
    }
    
    /// <summary>
    /// Free path: the same start request, with no cost check and no deduction.
    /// </summary>
    private void OnFreeStartButtonClicked()
    {
        this.EnableWaitingIndicator();
        Action callback = delegate()
        {
            this.StartBattle();
        };
        WeeklyEventsManager.Instance.CommandStart(callback, new Action(this.CommandStartBadRequest));
    }
    
    /// <summary>
    /// On a failed start the indicator hides only if no other manager command is still pending.
    /// </summary>
    private void CommandStartBadRequest()
    {
        this.TryDisableWaitingIndicator();
    }
    
    /// <summary>
    /// Reparents the fade image to the menu's parent and makes it the last sibling, so it draws
    /// above this menu and anything before it. The true flag keeps its world position. After a 0.5
    /// second OutQuad fade to opaque, the battle loads with mission entry 190.
    /// </summary>
    private void StartBattle()
    {
        this.fadeFg.transform.SetParent(base.transform.parent, true);
        this.fadeFg.transform.SetAsLastSibling();
        this.fadeFg.gameObject.SetActive(true);
        this.fadeFg.DOFade(1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(delegate
        {
            MissionInfo mission = MissionsStorage.Instance.Missions[190];
            MapController.Instance.LoadBattle(mission);
        });
    }
    
    private void EnableWaitingIndicator()
    {
        this.waitingIndicator.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Refresh, start and failure paths all end here. The indicator stays up while
    /// AllCommandsExecuted is false, so overlapping requests cannot hide it early.
    /// </summary>
    private void TryDisableWaitingIndicator()
    {
        if (WeeklyEventsManager.Instance.AllCommandsExecuted)
        {
            this.waitingIndicator.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Every subscription here is matched by an unsubscribe in OnDisable, so repeated open and
    /// close cycles do not stack handlers. The main camera stays off while the menu is visible.
    /// </summary>
    private void OnEnable()
    {
        if (MapController.Instance != null && MapController.Instance.MainCamera != null)
        {
            MapController.Instance.ToggleMainCamera(false);
        }
        WeeklyEventsManager.Instance.WeeklyEventMenuShown();
        this.badgesCost.SetCost(InGameCurrencies.Coins, WeeklyEventsManager.Instance.WeeklyEvent.BadgesStartCost);
        WeeklyEventsManager.Instance.RequestFinished += new Action(this.TryDisableWaitingIndicator);
        WeeklyEventsManager.Instance.WeeklyEvent.EventStateChanged += new Action<WeeklyEvent.EventStates>(this.OnEventStateChanged);
        WeeklyEventsManager.Instance.WeeklyEvent.TimerUpdated += new Action<TimeSpan>(this.OnTimerUpdated);
        WeeklyEventsManager.Instance.MeUpdated += new Action(this.OnMeUpdated);
        // Started on each enable, so every opening of the menu refreshes the data.
        base.StartCoroutine(this.CoShowGameCenterLogin());
    }
    
    private void OnDisable()
    {
        if (MapController.Instance != null && MapController.Instance.MainCamera != null)
        {
            MapController.Instance.ToggleMainCamera(true);
        }
        WeeklyEventsManager.Instance.RequestFinished -= new Action(this.TryDisableWaitingIndicator);
        WeeklyEventsManager.Instance.WeeklyEvent.EventStateChanged -= new Action<WeeklyEvent.EventStates>(this.OnEventStateChanged);
        WeeklyEventsManager.Instance.WeeklyEvent.TimerUpdated -= new Action<TimeSpan>(this.OnTimerUpdated);
        WeeklyEventsManager.Instance.MeUpdated -= new Action(this.OnMeUpdated);
    }
    
    /// <summary>
    /// When already authenticated, it refreshes at once. Otherwise it waits 3 seconds and passes
    /// UpdateEventInfo as the login callback. Disabling the object during the wait stops the
    /// coroutine, so no prompt appears.
    /// </summary>
    private IEnumerator CoShowGameCenterLogin()
    {
        if (this.gameCenter.IsAuthenticated)
        {
            this.UpdateEventInfo();
        }
        else
        {
            yield return new WaitForSeconds(3f);
            this.gameCenter.AuthenticateWithUI(new Action(this.UpdateEventInfo));
        }
        yield break;
    }
    
    private void OnMeUpdated()
    {
        this.SetFreeTriesText();
    }
    
    /// <summary>
    /// Shows remaining over total, where remaining is FreeAttempts - Attempt. For example,
    /// FreeAttempts 3 and Attempt 1 give "label: 2/3".
    /// </summary>
    private void SetFreeTriesText()
    {
        this.freeTriesText.text = string.Format("{0}: {1}/{2}", this.freeTriesLocalText, WeeklyEventsManager.Instance.WeeklyEvent.FreeAttempts - WeeklyEventsManager.Instance.Me.Attempt, WeeklyEventsManager.Instance.WeeklyEvent.FreeAttempts);
    }
    
    /// <summary>
    /// Shows the reward menu after a 1 second delay, and only when NeedShowRewardMenu is true. It
    /// is started on every state layout, so each refresh can trigger it again.
    /// </summary>
    private IEnumerator CoShowRewardMenu()
    {
        if (!WeeklyEventsManager.Instance.NeedShowRewardMenu)
        {
            yield break;
        }
        yield return new WaitForSeconds(1f);
        MenuManager.Instance.Present<WeeklyEventRewardMenu>(null, MenuManager.PresentMenuOptions.None, null);
        yield break;
    }
    
    /// <summary>
    /// When authenticated, sends Me and Top together and lets the coroutine wait for both. When not
    /// authenticated, it only lays out the screen from the cached state. In that case the Active
    /// layout hides the start buttons, because it checks authentication.
    /// </summary>
    private void UpdateEventInfo()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        this.EnableWaitingIndicator();
        if (this.gameCenter.IsAuthenticated)
        {
            WeeklyEventsManager.Instance.CommandMe(new Action(this.OnCommandMeExecuted), false);
            WeeklyEventsManager.Instance.CommandTop(new Action(this.OnCommandTopExecuted));
            base.StartCoroutine(this.CoWaitingCommandsExecuting());
        }
        else
        {
            this.OnEventStateChanged(WeeklyEventsManager.Instance.WeeklyEvent.EventState);
            this.TryDisableWaitingIndicator();
        }
    }
    
    /// <summary>
    /// Polls once per frame until both flags are set. Clearing them after CommandsExecuted makes
    /// the next refresh wait for fresh callbacks instead of passing straight through.
    /// </summary>
    private IEnumerator CoWaitingCommandsExecuting()
    {
        while (!this.commandTopExecuted || !this.commandMeExecuted)
        {
            yield return null;
        }
        this.CommandsExecuted();
        this.commandMeExecuted = false;
        this.commandTopExecuted = false;
        yield break;
    }
    
    /// <summary>
    /// Free play is offered while Attempt is below FreeAttempts. For example, with 3 free attempts
    /// and Attempt 3, the paid button and badge bar show instead.
    /// </summary>
    private void CommandsExecuted()
    {
        bool hasFreeAttempts = WeeklyEventsManager.Instance.Me.Attempt < WeeklyEventsManager.Instance.WeeklyEvent.FreeAttempts;
        this.badgesStartButton.gameObject.SetActive(!hasFreeAttempts);
        this.freeStartButton.gameObject.SetActive(hasFreeAttempts);
        this.badgesBarPlace.SetActive(!hasFreeAttempts);
        this.SetFreeTriesText();
        this.UpdateBar();
        this.OnEventStateChanged(WeeklyEventsManager.Instance.WeeklyEvent.EventState);
        this.TryDisableWaitingIndicator();
    }
    
    /// <summary>
    /// Called by the event's timer, so the text refreshes on each tick while the menu is enabled.
    /// </summary>
    private void OnTimerUpdated(TimeSpan currentTime)
    {
        this.timerText.text = string.Format("{0}: {1}", this.ActivePrefix, TimeUtils.GetDurationText(currentTime, 2));
    }
    
    /// <summary>
    /// These two callbacks only set flags. The layout work waits until both have fired, so it never
    /// runs on half-updated Me or Top data.
    /// </summary>
    private void OnCommandMeExecuted()
    {
        this.commandMeExecuted = true;
    }
    
    private void OnCommandTopExecuted()
    {
        this.commandTopExecuted = true;
    }
    
    /// <summary>
    /// Width is 400 times the completion fraction, clamped to 0..400. For example, 0.25 gives 100,
    /// and 1.3 or a negative value is clamped to 400 or 0.
    /// </summary>
    private void UpdateBar()
    {
        Vector2 sizeDelta = new Vector2(400f * WeeklyEventsManager.Instance.EventCompletelyPercentage, 0f);
        if (sizeDelta.x < 0f)
        {
            sizeDelta.x = 0f;
        }
        if (sizeDelta.x > 400f)
        {
            sizeDelta.x = 400f;
        }
        this.barFiller.rectTransform.sizeDelta = sizeDelta;
        this.globalKillsCounter.text = WeeklyEventsManager.Instance.GlobalKills.ToString();
        // Restarts the bubble animation from just past its start, and only when the bar is visibly
        // filled and the animator is active.
        if (sizeDelta.x > 1f && this.globalKillsBubblesAnimator.gameObject.activeInHierarchy)
        {
            this.globalKillsBubblesAnimator.Play("bubbles_event", 0, 0.001f);
        }
    }
    
    /// <summary>
    /// noScoresYet means the player has no attempts and the top list is empty. In that case the
    /// info text replaces the leaderboard panels, scrolling is off, and the content snaps back to
    /// -60. hudHeight uses integer division: for example, 1080 / 2 = 540.
    /// </summary>
    private void OnEventStateChanged(WeeklyEvent.EventStates state)
    {
        bool noScoresYet = WeeklyEventsManager.Instance.Me.Attempt <= 0 && WeeklyEventsManager.Instance.Top.Length <= 0;
        int hudHeight = Screen.height / ScreenUtils.GetZoomForHUD();
        switch (state)
        {
            // Before the event starts, the screen always shows the info panel, whatever the
            // scores. With hudHeight 540 the content is 540 - 116 - 56 = 368 tall.
            case WeeklyEvent.EventStates.Preparation:
                this.timerText.gameObject.SetActive(true);
                this.panels.gameObject.SetActive(false);
                this.infoPanel.gameObject.SetActive(true);
                this.scroller.enabled = false;
                this.scrollContent.anchoredPosition = new Vector2(0f, -60f);
                this.barFiller.gameObject.SetActive(false);
                this.globalKillsCounter.gameObject.SetActive(false);
                this.startButtonPlace.gameObject.SetActive(false);
                this.toggleInfo.isOn = false;
                this.toggleInfo.gameObject.SetActive(false);
                this.zombiesBar.gameObject.SetActive(false);
                this.infoPanelContent.SetSizeDeltaY(hudHeight - 116f - 56f);
                break;
            // The start button area needs authentication. The info content also subtracts the
            // 19-unit zombies bar, so 540 gives 349.
            case WeeklyEvent.EventStates.Active:
                this.panels.gameObject.SetActive(!noScoresYet);
                this.infoPanel.gameObject.SetActive(noScoresYet);
                this.scroller.enabled = !noScoresYet;
                this.toggleInfo.isOn = false;
                this.toggleInfo.gameObject.SetActive(!noScoresYet);
                if (noScoresYet)
                {
                    this.scrollContent.anchoredPosition = new Vector2(0f, -60f);
                }
                this.timerText.gameObject.SetActive(true);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.startButtonPlace.gameObject.SetActive(this.gameCenter.IsAuthenticated);
                this.zombiesBar.gameObject.SetActive(true);
                this.infoPanelContent.SetSizeDeltaY(hudHeight - 116f - 56f - 19f);
                break;
            // After the event ends, results and the bar stay visible, but the timer and the start
            // buttons are hidden.
            case WeeklyEvent.EventStates.Inactive:
                this.panels.gameObject.SetActive(!noScoresYet);
                this.infoPanel.gameObject.SetActive(noScoresYet);
                this.scroller.enabled = !noScoresYet;
                this.toggleInfo.isOn = false;
                this.toggleInfo.gameObject.SetActive(!noScoresYet);
                if (noScoresYet)
                {
                    this.scrollContent.anchoredPosition = new Vector2(0f, -60f);
                }
                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.startButtonPlace.gameObject.SetActive(false);
                this.zombiesBar.gameObject.SetActive(true);
                this.infoPanelContent.SetSizeDeltaY(hudHeight - 116f - 56f - 19f);
                break;
        }
        // StartCoroutine cannot run on an inactive object, and this method is also reached through
        // unauthenticated refreshes and state-change events.
        if (base.gameObject.activeInHierarchy)
        {
            base.StartCoroutine(this.CoShowRewardMenu());
        }
    }
}
