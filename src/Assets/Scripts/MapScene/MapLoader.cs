using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapLoader : MonoBehaviour
{
    [SerializeField]
    private CameraScroller cameraScroller;
    [SerializeField]
    private PrefabInstance questPanelsInstance;
    [SerializeField]
    private Camera blackCamera;
    [SerializeField]
    private LoadingMapEffect loadingMapEffect;

    /// <summary>
    /// Set only by the loading effect's completion callback in Start. CoShowUnlockables waits on it
    /// before showing any menu.
    /// </summary>
    private bool mapScaleAnimationComplete = false;
    /// <summary>
    /// Guards CoShowRankGainedMenu against running twice at once. Both the unlockables sequence and
    /// the LevelGained handler can start it.
    /// </summary>
    private bool isShowingRankGainedMenu = false;
    /// <summary>
    /// Holds the single pending waiter started by OnLoadScreenFinished, so repeated calls don't
    /// stack waiters. It is cleared when the waiter ends.
    /// </summary>
    private Coroutine coWaitForUnlockablesAfterLoadScreen = null;
    private List<QuestsPanel> questPanels = null;
    /// <summary>
    /// Starts at int.MinValue as a "sequence never started" marker, so IsShowUnlockablesFinished is
    /// false until the first CoShowUnlockables runs. That run sets it to 1 and later drops it back
    /// to 0. CoAnimateLastOpenedNonMissionTile adds and removes its own count around its animation.
    /// </summary>
    private int showUnlockablesCoroutinesCount = int.MinValue;

    public static MapLoader Instance { get; private set; }

    /// <summary>
    /// Read once near the end of CoShowUnlockables and then reset to false, whether or not a menu
    /// was opened.
    /// </summary>
    public static bool IsTimeBoxesMenuRequested
    {
        get; set;
    }

    public static bool IsTeamMenuRequested
    {
        get; set;
    }

    public bool IsShowUnlockablesFinished
    {
        // Only true after every counted sequence has decremented back to zero; the initial
        // sentinel value does not count.
        get { return showUnlockablesCoroutinesCount == 0; }
    }

    private void Awake()
    {
        Instance = this;

        AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.Menu);

        // Each direct child of the instantiated panel root is expected to carry a QuestsPanel. The
        // list keeps child order, which is the order they animate in at the end of
        // CoShowUnlockables.
        RectTransform questsPanelsParent = questPanelsInstance.GetInstance<RectTransform>();
        questPanels = new List<QuestsPanel>();
        for (int i = 0; i < questsPanelsParent.childCount; i++)
        {
            questPanels.Add(questsPanelsParent.GetChild(i).GetComponent<QuestsPanel>());
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void OnEnable()
    {
        RankStorage.Instance.LevelGained += OnLevelGained;
        MenuManager.Instance.AllMenusClosed += OnAllMenusClosed;
    }

    private void OnDisable()
    {
        RankStorage.Instance.LevelGained -= OnLevelGained;
        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.AllMenusClosed -= OnAllMenusClosed;
        }
    }

    private void Start()
    {
        // Throws before any other setup, so the rest of Start, including the loading effect that
        // unblocks CoShowUnlockables, never runs without config.
        if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
        {
            throw new UnityException("config is not loaded");
        }

        Shop.Instance.NeedCheckActiveShopBundle();

        cameraScroller.gameObject.SetActive(true); // this object must be active for MenuManager to work
        // The coroutine starts here, but it stalls at the mapScaleAnimationComplete loop until the
        // effect started below calls back.
        ShowUnlockables();

        blackCamera.gameObject.SetActive(false);

        if (KTPlayManager.Instance.IsFeatureAvailable && KTPlayManager.Instance.WasSuccessLoginBeforeShow)
        {
            KTPlayManager.Log("Calling TryInstantiateKTplayObject on MapLoader.Start()", false);
            KTPlayManager.Instance.TryInstantiateKTplayObject(false);
        }

        LoadingMapEffect loadingMapEffectInstance = Instantiate(loadingMapEffect);

        MapController.Instance.CanvasHUD.gameObject.SetActive(true);
        // The HUD canvas is activated first, then the effect is parented with worldPositionStays
        // false so it keeps its local layout inside the canvas.
        loadingMapEffectInstance.transform.SetParent(MapController.Instance.CanvasHUD.transform, false);
        loadingMapEffectInstance.StartEffect(MapController.Instance.MainCamera, () => mapScaleAnimationComplete = true);
    }

    #region Unlockables

    /// <summary>
    /// Starting coroutine that shows unlockables on screen after load screen.
    /// </summary>
    public void ShowUnlockables()
    {
        StartCoroutine(CoShowUnlockables());
    }

    private IEnumerator CoShowUnlockables()
    {
        // The first run turns the sentinel into 1. Any later overlapping run adds 1, so two
        // concurrent runs give 2 and need both decrements to reach 0.
        if (showUnlockablesCoroutinesCount == int.MinValue)
        {
            showUnlockablesCoroutinesCount = 1;
        }
        else
        {
            showUnlockablesCoroutinesCount++;
        }

        // Runs on the MapViewer component and is awaited, so completed-mission animation finishes
        // before the load-effect wait and the menus.
        yield return MapController.Instance.MapViewer.StartCoroutine(MapController.Instance.MapViewer.CoAnimateCompletedMission());

        while (!mapScaleAnimationComplete)
        {
            yield return null;
        }

        // The short delay happens only when a rank reward is pending and the rank menu is about to
        // appear.
        if (RankStorage.Instance.NeedTakeReward)
        {
            yield return new WaitForSeconds(0.2f);
        }

        // Each menu coroutine waits until its menu hides, so rank, set-completed, migration and
        // leaderboard menus appear strictly one after another.
        yield return StartCoroutine(CoShowRankGainedMenu());

        yield return StartCoroutine(CoShowSetCompletedMenu());

        yield return StartCoroutine(CoShowMigrationMenu());

        yield return StartCoroutine(CoShowLeaderboardMenu());

        KTPlayManager.Instance.ReActivate();

        // After showing/animating all stuff we can do sync.
        SyncManager.Instance.IsAllowedToWriteLocalOnSync = true;
        SyncManager.Instance.Synchronize(false);

        // Decremented before the menus and quest animations below, so waiters such as
        // CoWaitForUnlockablesAfterLoadScreen and CoShowRankMenuOnLevelGained may proceed while
        // those still run.
        showUnlockablesCoroutinesCount--;

        // Opening notification menu has more priority than the requested menus
        if (!HandleLaunchNotification())
        {
            if (IsTimeBoxesMenuRequested)
            {
                MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init());
            }
            else if (IsTeamMenuRequested)
            {
                MenuManager.Instance.Present<TeamMenu>(m => m.Init());
            }
        }

        IsTimeBoxesMenuRequested = false;
        IsTeamMenuRequested = false;

        foreach (QuestsPanel questPanel in questPanels)
        {
            yield return questPanel.StartCoroutine(questPanel.CoAnimateCompletedAndNewQuests());
        }
    }

    public IEnumerator CoAnimateLastOpenedNonMissionTile()
    {
        // Raising the count keeps IsShowUnlockablesFinished false while the tile animation plays,
        // holding back the level-gained rank menu.
        showUnlockablesCoroutinesCount++;

        MapController.Instance.MapViewer.GiveExpFromOpenedTiles();
        yield return StartCoroutine(MapController.Instance.MapViewer.CoAnimateLastOpenedTile());

        showUnlockablesCoroutinesCount--;
    }

    private void OnLevelGained()
    {
        StartCoroutine(CoShowRankMenuOnLevelGained());
    }

    private IEnumerator CoShowRankMenuOnLevelGained()
    {
        yield return new WaitForSeconds(0.2f);
        // Checked every frame after the delay. The rank menu waits both for the reward animation
        // and for all unlockable sequences to finish.
        while (MapController.Instance.MapViewer.IsAnimatingReward || !IsShowUnlockablesFinished)
        {
            yield return null;
        }
        yield return StartCoroutine(CoShowRankGainedMenu());
    }

    private IEnumerator CoShowRankGainedMenu()
    {
        // A second caller returns at once without waiting for the menu already in progress.
        if (isShowingRankGainedMenu)
        {
            yield break;
        }
        isShowingRankGainedMenu = true;

        // Presents the menu again for as long as rewards remain. If Present returns null, it waits
        // one frame and retries.
        while (RankStorage.Instance.NeedTakeReward)
        {
            RankGainedMenu menu = MenuManager.Instance.Present<RankGainedMenu>();
            if (menu != null)
            {
                // The handler removes itself and nulls the captured variable. That null is the
                // signal the loop below waits for, so the coroutine resumes one frame after the
                // menu hides.
                Action<CommonMenu> onFinished = null;
                onFinished = m =>
                {
                    m.HideFinished -= onFinished;
                    onFinished = null;
                };
                menu.HideFinished += onFinished;
                while (onFinished != null)
                {
                    yield return null;
                }
            }
            else
            {
                yield return null;
            }
        }

        isShowingRankGainedMenu = false;
    }

    private IEnumerator CoShowSetCompletedMenu()
    {
        // Shown only when every mission in the active set has passed and the menu has not been
        // recorded as shown for that set.
        if (!MissionsStorage.Instance.IsAllMissionsPassed(SetManager.Instance.ActiveSet)) { yield break; }
        if (SetManager.Instance.WasSetCompletedMenuShowed(SetManager.Instance.ActiveSet)) { yield break; }

        SetCompletedMenu menu = MenuManager.Instance.Present<SetCompletedMenu>();
        if (menu == null) { yield break; }

        Action<CommonMenu> onFinished = null;
        onFinished = m =>
        {
            m.HideFinished -= onFinished;
            onFinished = null;
        };
        menu.HideFinished += onFinished;
        while (onFinished != null)
        {
            yield return null;
        }
    }

    private IEnumerator CoShowMigrationMenu() {
        // Nothing to refund means no migration menu.
        if (Migration.Instance.PacksToRefund == 0) {
            yield break;
        }

        NewUpdateMenu menu = MenuManager.Instance.Present<NewUpdateMenu>(m => {
            m.Init(Migration.Instance.IsPayingUser, Migration.Instance.PacksToRefund);
        });
        if (menu == null) { yield break; }

        Action<CommonMenu> onFinished = null;
        onFinished = m =>
        {
            m.HideFinished -= onFinished;
            onFinished = null;
        };
        menu.HideFinished += onFinished;
        while (onFinished != null)
        {
            yield return null;
        }
    }

    private IEnumerator CoShowLeaderboardMenu() {
        if (!WeeklyEventsManager.Instance.NeedShowLeaderboardMenu) {
            yield break;
        }

        LeaderBoardMenu menu = MenuManager.Instance.Present<LeaderBoardMenu>();

        Action<CommonMenu> onFinished = null;
        onFinished = m => {
            m.HideFinished -= onFinished;
            onFinished = null;
        };
        menu.HideFinished += onFinished;
        while (onFinished != null)
        {
            yield return null;
        }
    }

    #endregion

    public void OnLoadScreenFinished() {
        // Starts a sync every time the load screen finishes, independent of whether the waiter
        // below is started.
        SyncManager.Instance.Synchronize(false); // begin synchronization without block

        if (coWaitForUnlockablesAfterLoadScreen == null) {
            coWaitForUnlockablesAfterLoadScreen = StartCoroutine(CoWaitForUnlockablesAfterLoadScreen());
        }
    }

    private IEnumerator CoWaitForUnlockablesAfterLoadScreen()
    {
        while (!IsShowUnlockablesFinished)
        {
            yield return null;
        }
        // Both this waiter and CoShowUnlockables call HandleLaunchNotification. Whichever runs
        // first marks the notification handled, and the other then sees None.
        HandleLaunchNotification();
        coWaitForUnlockablesAfterLoadScreen = null;
    }

    private bool HandleLaunchNotification()
    {
        var launchNotificationType = NotificationManager.Instance.LaunchNotificationToHandle;
        if (launchNotificationType == NotificationType.None)
        {
            return false;
        }

        // Marked handled before the type is checked, so unsupported types are dropped rather than
        // retried.
        NotificationManager.Instance.SetLaunchNotificationHandled();
        switch (launchNotificationType)
        {
            case NotificationType.ClaimTimeBox:
                PresentTimeBoxesMenu();
                return true;
        }

        return false;
    }

    /// <summary>
    /// Presents Time boxes menu on "Claim time box" action
    /// </summary>
    private void PresentTimeBoxesMenu()
    {
        // Skips presenting when the time boxes menu is already showing. Otherwise it opens the
        // menu with HideAllMenus.
        bool isMenuVisible = MenuManager.Instance.GetMenu<TimeBoxesMenu>().IsShowing;
        if (!isMenuVisible)
        {
            MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init(),
                   MenuManager.PresentMenuOptions.HideAllMenus
               );
        }
    }

    private void OnAllMenusClosed()
    {

    }
}
