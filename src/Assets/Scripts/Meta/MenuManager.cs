/*
 * Keeps a stack of open menus and presents, hides and restores them by type, and toggles the HUD
 * bars around them. Menus come from getters: one per inspector prefab, and on map scenes two more
 * backed by scriptable bundles. Present can first hide the top menu or all menus, and can save the
 * states of open menus so they are shown again when the new menu closes. A menu's MenuClosed event
 * leads to Hide, which pops it from the stack and unloads it through its getter. A busy counter
 * covers hide animations and pending restores, and the menu state is idle only when that counter
 * is zero and no menu is open. Reaching idle clears the saved states and raises AllMenusClosed.
 */
using System;
using Billing;
using NewUI;
using UI;
using UI.Blockers;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MenuManager : MonoBehaviour
{
    // -------------- Enum -------------- //
    public enum Bar
    {
        CoinsBar,
        FuelBar,
        RankBar,
        StarBar,
        BuffBar,
        BadgesBar,
        /// <summary>
        /// Count is not a bar: it sizes barDesiredStateIsEnabled, and SetBarShown throws
        /// InvalidOperationException if given it.
        /// </summary>
        Count
    }

    public enum PresentMenuOptions
    {
        None,
        HideAllMenus,
        /// <summary>
        /// Saves the states of the open menus, hides all of them, and presents them again once the
        /// presented menu closes with the default reason.
        /// </summary>
        HideAllMenusAndRestoreOnPresentedMenuClosed,
        /// <summary>
        /// Closes only the current menu, then presents the new one when its hide finishes.
        /// </summary>
        HideTopMenu
    }

    // -------------- Public -------------- //
    public event Action AllMenusClosed = () => { };

    // -------------- Inspector -------------- //
    [SerializeField]
    private BottomButtonsPanel bottomButtonsPanel;

    [SerializeField]
    private SetChangeButton setChangeButton;

    [SerializeField]
    private CurrencyBar coinsBar;

    [SerializeField]
    private FuelBar staminaBar;

    [SerializeField]
    private BuffBar buffBar;

    [SerializeField]
    private PlayerRank rankBar;

    [SerializeField]
    private WaterBar waterBar;

    [SerializeField]
    private RageBar rageBar;

    [SerializeField]
    private StarBar starBar;

    [SerializeField]
    private EventZombiesCounter zombiesCounter;

    [SerializeField]
    private CurrencyBar badgesBar;

    [SerializeField]
    private PrefabInstance prefabInstanceFlyingMoney;

    [SerializeField]
    private Canvas canvasHUD;

    /// <summary>
    /// Awake wraps each prefab in a SimpleMenuStorage, in list order.
    /// </summary>
    [SerializeField]
    private List<CommonMenu> menuPrefabs;

    // -------------- Private -------------- //
    private List<ICommonMenuGetter> menuStorage;

    /// <summary>
    /// Used as a stack in the order menus were shown, so the last element is CurrentMenu.
    /// </summary>
    private List<CommonMenu> openMenus = new List<CommonMenu>();
    /// <summary>
    /// Incremented for each presentation or hide sequence still in progress, and decremented when
    /// it ends; DecreaseBusyCounter throws if it drops below zero.
    /// </summary>
    private int busyCounter;

    private FlyingMoney flyingMoney;

    /// <summary>
    /// Keyed by the type of the presented menu whose default close should restore the saved menus.
    /// A newer save for the same type replaces the older one.
    /// </summary>
    private Dictionary<Type, List<SavedMenuState>> savedMenuStates = new Dictionary<Type, List<SavedMenuState>>();

    /// <summary>
    /// Keyed by the child menu's type. The parent's fade stays hidden while that child is shown,
    /// and HideMenu shows it again and removes the entry.
    /// </summary>
    private Dictionary<Type, CommonMenu> parentMenusWithFade = new Dictionary<Type, CommonMenu>();

    // ---------- per menu bars ---------- //
    private bool[] barDesiredStateIsEnabled = new bool[(int) Bar.Count];

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a later manager's Awake overwrites it.
    /// </summary>
    public static MenuManager Instance { get; private set; }

    // -------------- Bars -------------- //

    public CurrencyBar CoinsBar
    {
        get { return coinsBar; }
    }

    public FuelBar StaminaBar
    {
        get { return staminaBar; }
    }

    public BuffBar BuffBar
    {
        get { return buffBar; }
    }

    public PlayerRank RankBar
    {
        get { return rankBar; }
    }

    public WaterBar WaterBar
    {
        get { return waterBar; }
    }

    public RageBar RageBar
    {
        get { return rageBar; }
    }

    public StarBar StarBar
    {
        get { return starBar; }
    }

    public EventZombiesCounter ZombiesCounter
    {
        get { return zombiesCounter; }
    }

    public CurrencyBar BadgesBar
    {
        get { return badgesBar; }
    }

    public FlyingMoney FlyingMoney
    {
        // Created from the prefab instance on first access, then cached.
        get { return flyingMoney ?? (flyingMoney = prefabInstanceFlyingMoney.GetInstance<FlyingMoney>()); }
    }

    // -------------------------------- //

    public CommonMenu CurrentMenu
    {
        get { return openMenus.Count == 0 ? null : openMenus[openMenus.Count - 1]; }
    }

    public BottomButtonsPanel BottomButtonsPanel
    {
        get { return bottomButtonsPanel; }
    }

    public SetChangeButton SetChangeButton
    {
        get { return setChangeButton; }
    }

    public Canvas CanvasHUD
    {
        get { return canvasHUD; }
    }

    public bool AllMenusAreClosedAndNotBusy
    {
        get { return busyCounter == 0 && openMenus.Count == 0; }
    }

    /// <summary>
    /// The scene kind is judged only by whether a rank bar is assigned. Map scenes get the bundle
    /// menus, the store blocker and a quit prompt on Escape.
    /// </summary>
    public bool IsMap { get { return rankBar != null; } }

    private void Awake()
    {
        Instance = this;

        menuStorage = new List<ICommonMenuGetter>();

        // set up menu getters
        foreach (CommonMenu menuPrefab in menuPrefabs)
        {
            menuStorage.Add(new SimpleMenuStorage(menuPrefab));
        }

        // Bundle getters are added after the prefab getters, and FindMenuGetter returns the first
        // match, so a prefab of the same menu type takes precedence.
        if (IsMap)
        {
            AddBundleMenu<ZombiepediaScriptable, ZombiepediaMenu>("zombiepedia", "bundles");
            AddBundleMenu<BusUpgradeScriptable, BusUpgradeMenu>("busupgrade", "bundles");
        }
    }

    private void Update()
    {
        // When idle, Escape opens QuitConfirmMenu or PauseMenu. With a menu open it closes the
        // current menu. If the manager is busy but no menu is open, nothing happens.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (AllMenusAreClosedAndNotBusy)
            {
                if (IsMap)
                {
                    Present<QuitConfirmMenu>();
                }
                else
                {
                    Present<PauseMenu>();
                }
            }
            else if (CurrentMenu != null)
            {
                CurrentMenu.RaiseMenuClosed();
            }
        }
    }

    private void OnDestroy()
    {
        foreach (ICommonMenuGetter storage in menuStorage)
        {
            storage.UnloadMenu(true);
        }

        Instance = null;
    }

    private void AddBundleMenu<Scriptable, Menu>(string name, string path)
        where Scriptable : CommonBundleScriptableMenu
        where Menu : CommonMenu
    {
        // The getter reports typeof(Menu) as its type, so GetMenu<Menu> finds it.
        var storage = new ScriptableBundleMenu<Scriptable>(name, path, typeof(Menu));
        menuStorage.Add(storage);
    }

    private void OnEnable()
    {
        if (IsMap)
        {
            StoreService.Instance.SetBlocker(GetMenu<InAppUIBlocker>());
        }

        // The badge bar's desired state is enabled again on every enable. The bar is then shown
        // only if the controller asks for it, now or later through the event.
        barDesiredStateIsEnabled[(int) MenuManager.Bar.BadgesBar] = true;
        if (BadgeBarShowingController.Instance.NeedShowBadgeBar)
        {
            BadgesBarSetActive();
        }

        BadgeBarShowingController.Instance.NeedShowBadgeBarEvent += BadgesBarSetActive;
    }

    private void OnDisable()
    {
        BadgeBarShowingController.Instance.NeedShowBadgeBarEvent -= BadgesBarSetActive;
    }

    public void BadgesBarSetActive()
    {
        // Can only turn the bar on; turning it off goes through SetBarShown.
        if (badgesBar != null && barDesiredStateIsEnabled[(int) MenuManager.Bar.BadgesBar])
        {
            badgesBar.gameObject.SetActive(true);
        }
    }

    // -------------- Presentation / Hiding -------------- //

    public T Present<T>(Action<T> initializer = null, PresentMenuOptions options = PresentMenuOptions.None,
        CommonMenu parentMenuToHideFade = null)
        where T : CommonMenu
    {
        Action<CommonMenu> menuInitializer = null;
        if (initializer != null)
        {
            menuInitializer = m => { initializer((T) m); };
        }

        // The cast gives null when the untyped Present returns null.
        return (T) Present(typeof(T), menuInitializer, options, parentMenuToHideFade);
    }

    private CommonMenu Present(Type type, Action<CommonMenu> initializer = null,
        PresentMenuOptions options = PresentMenuOptions.None, CommonMenu parentMenuToHideFade = null)
    {
        // save other menu states on menu if needed

        if (options == PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed)
        {
            var list = new List<SavedMenuState>();
            // Created before any menu is hidden, so DoPresent's close handler finds this key.
            savedMenuStates[type] = list;

            // Saves from the bottom of the stack up, so restoring keeps the stacking order. When
            // needStop is set, the menus above the current one are left out.
            for (var i = 0; i < openMenus.Count; ++i)
            {
                var menu = openMenus[i];
                if (!menu.CanSaveState())
                {
                    continue;
                }

                Debug.LogFormat("Saving state for menu {0}", menu.MenuName);

                Action<CommonMenu> init;
                Action<CommonMenu> continueInit;
                bool needStop;
                // init runs while the menu is being presented again, and continueInit runs right
                // after that presentation.
                menu.SaveState(out init, out continueInit, out needStop);
                list.Add(new SavedMenuState(menu.GetType(), init, continueInit));
                if (needStop)
                {
                    break;
                }
            }
        }

        // Deferred so the new menu is only shown after the hide, which may finish later, has
        // completed.
        var doPresentAction = new Func<CommonMenu>(() => DoPresent(type, initializer, parentMenuToHideFade));

        if (options == PresentMenuOptions.HideTopMenu)
        {
            // The instance is taken from its getter now, but it is shown only from the hide
            // callback, so it may not be showing yet when returned.
            var newMenu = GetMenu(type);
            HideTopMenu(() => doPresentAction(), true);
            return newMenu;
        }

        if (options == PresentMenuOptions.HideAllMenus ||
            options == PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed)
        {
            var newMenu = GetMenu(type);
            HideAllMenus(() => doPresentAction());
            return newMenu;
        }

        // With no option, the menu is shown at once.
        return doPresentAction();
    }

    private CommonMenu DoPresent(Type type, Action<CommonMenu> initializer = null, CommonMenu parentMenuToHideFade = null)
    {
        // Released at the end of onClosed, or just below if Show fails.
        IncreaseBusyCounter();

        Action<CommonMenu, CommonMenu.CloseOptions> onClosed = null;
        // Removes itself first, so a menu shown again later does not get a second handler.
        onClosed = (m, reason) =>
        {
            m.MenuClosed -= onClosed;

            bool needRestoreMenus = false;
            bool willShowParentMenuFadeAfterHidingMenus = false;
            // HideTopMenu and HideAllMenus close with BlockRestoringMenus. Closing other menus on
            // the way to a new one therefore never restores saved menus.
            if (reason == CommonMenu.CloseOptions.Default)
            {
                // default close (not forced)
                if (savedMenuStates.ContainsKey(type))
                {
                    // Held until RestoreMenus runs after the hide animation. Without it, the idle
                    // state in the gap would clear savedMenuStates before they are restored.
                    IncreaseBusyCounter();

                    needRestoreMenus = true;

                    // Skips the top entry, which is the closing menu. If m is the only open menu,
                    // Take(0) is empty, Any is false, and m's fade is shown again so the screen
                    // stays dimmed until the restored menus appear.
                    var anotherWindowHasFade =
                        openMenus.Take(openMenus.Count - 1).Any(m2 => m2.FadeImage != null);
                    willShowParentMenuFadeAfterHidingMenus = !anotherWindowHasFade;

                    m.HideFinished += RestoreMenus;
                }
            }

            // Pops the menu from the stack and unloads it through its getter.
            Hide(type);

            if (needRestoreMenus && willShowParentMenuFadeAfterHidingMenus)
            {
                m.ShowFade();
            }

            DecreaseBusyCounter();
        };

        // present first
        var presentedMenu = Show(type, m =>
        {
            // Runs inside Show's initializer: after the menu is pushed and activated, and before
            // menu.Show().
            m.MenuClosed += onClosed;

            if (initializer != null)
            {
                initializer(m);
            }
        }, parentMenuToHideFade);

        // Show returns null for a missing menu or one already showing. onClosed will then never
        // run, so the busy count is released here.
        if (presentedMenu == null)
        {
            DecreaseBusyCounter();
        }

        return presentedMenu;
    }

    public T Show<T>(Action<T> initializer = null, CommonMenu parentMenuToHideFade = null) where T : CommonMenu
    {
        Action<CommonMenu> menuInitializer = null;
        if (initializer != null)
        {
            menuInitializer = m => { initializer((T) m); };
        }

        return (T) Show(typeof(T), menuInitializer, parentMenuToHideFade);
    }

    private CommonMenu Show(Type type, Action<CommonMenu> initializer = null, CommonMenu parentMenuToHideFade = null)
    {
        // Returns null when the getter supplies no menu; that case is only logged.
        var menu = GetMenu(type);

        if (menu == null)
        {
            Debug.LogWarning("menu not found by type: " + type);
            return null;
        }

        if (menu.IsShowing)
        {
            Debug.LogWarning("Menu is already showing: " + menu.name);
            return null;
        }

        Action menuInitializer = null;
        if (initializer != null)
        {
            menuInitializer = () => { initializer(menu); };
        }

        Show(menu, menuInitializer, parentMenuToHideFade);

        return menu;
    }

    public T Hide<T>() where T : CommonMenu
    {
        return (T) Hide(typeof(T));
    }

    private CommonMenu Hide(Type type)
    {
        var menu = GetMenu(type);

        if (menu == null)
        {
            Debug.LogWarning("menu not found by type: " + type);
            return null;
        }

        if (!menu.IsShowing)
        {
            Debug.LogWarning("Menu is already hidden: " + menu.name);
            return null;
        }

        HideMenu(menu);

        // Hide passes false here, while OnDestroy passes true for every getter.
        FindMenuGetter(type).UnloadMenu(false);

        return menu;
    }

    public void HideAllMenus()
    {
        HideAllMenus(null);
    }

    private void RestoreMenus(CommonMenu closedMenu)
    {
        var type = closedMenu.GetType();
        // Unsubscribes before anything else, so one hide finish restores only once.
        closedMenu.HideFinished -= RestoreMenus;

        List<SavedMenuState> menusToShow;

        if (savedMenuStates.TryGetValue(type, out menusToShow))
        {
            // The entry is removed before re-presenting, so a restored menu cannot use it again.
            savedMenuStates.Remove(type);

            foreach (var menuState in menusToShow)
            {
                // Each restored menu is presented with no option, in the saved bottom-to-top
                // order.
                Present(menuState.MenuType, menuState.Initializer);

                if (menuState.ActionAfterPresent != null)
                {
                    // menu must be showing right after Present
                    var openedMenu = GetMenu(menuState.MenuType);
                    menuState.ActionAfterPresent(openedMenu);
                }
            }
        }

        // Releases the busy count taken in DoPresent when the restore was scheduled.
        DecreaseBusyCounter();
    }

    // -------------- Bars -------------- //
    public void ShowAllBars()
    {
        // Only moves the bars to the top of the sibling order; it changes no active state and does
        // not move the buff bar.
        coinsBar.transform.SetAsLastSibling();
        staminaBar.transform.SetAsLastSibling();
        rankBar.transform.SetAsLastSibling();
        starBar.transform.SetAsLastSibling();
        badgesBar.transform.SetAsLastSibling();
    }

    public void ShowBar(Bar bar, bool isBarStaysEnabled = true)
    {
        SetBarShown(bar, true, isBarStaysEnabled);
    }

    public void HideBar(Bar bar, bool isBarStaysEnabled = true)
    {
        SetBarShown(bar, false, isBarStaysEnabled);
    }

    private void SetBarShown(Bar bar, bool isShown, bool isBarStaysEnabled)
    {
        // Recorded before the switch, so BadgesBarSetActive sees the latest wish even for bars
        // whose object stays inactive.
        barDesiredStateIsEnabled[(int) bar] = isBarStaysEnabled;

        Transform barTransform;
        switch (bar)
        {
            case Bar.CoinsBar:
                barTransform = coinsBar.transform;
                break;
            case Bar.FuelBar:
                barTransform = staminaBar.transform;
                break;
            case Bar.RankBar:
                barTransform = rankBar.transform;
                break;
            case Bar.StarBar:
                barTransform = starBar.transform;
                break;
            case Bar.BuffBar:
                barTransform = buffBar.transform;
                break;
            case Bar.BadgesBar:
                barTransform = badgesBar.transform;
                break;
            default:
                throw new InvalidOperationException(bar.ToString());
        }

        if (isShown)
        {
            barTransform.SetAsLastSibling();
        }
        else
        {
            // A hidden bar is moved to sibling index 2, so it draws beneath the siblings after
            // that index.
            barTransform.SetSiblingIndex(2);
        }

        // The badge bar is active only if it is enabled and the controller also wants it shown.
        // Other bars follow isBarStaysEnabled alone, so HideBar with its default argument only
        // reorders the bar.
        if (bar == Bar.BadgesBar)
        {
            barTransform.gameObject.SetActive(isBarStaysEnabled &&
                                              BadgeBarShowingController.Instance.NeedShowBadgeBar);
        }
        else
        {
            barTransform.gameObject.SetActive(isBarStaysEnabled);
        }
    }

    // -------------- Hide / show menu -------------- //

    private void Show(CommonMenu menu, Action initializer = null, CommonMenu parentMenuToHideFade = null)
    {
        if (menu.IsShowing)
        {
            Debug.LogWarning("Menu is already showing: " + menu.name);
            return;
        }

        // The mapping is recorded by this menu's type, so HideMenu can find the parent and show
        // its fade again.
        if (parentMenuToHideFade != null)
        {
            parentMenusWithFade[menu.GetType()] = parentMenuToHideFade;
            parentMenuToHideFade.HideFade();
        }

        // Order matters: the menu is drawn on top, pushed, activated and unlocked before the
        // initializer runs, and menu.Show() runs last with the menu already initialized.
        menu.transform.SetAsLastSibling();

        openMenus.Add(menu);
        menu.gameObject.SetActive(true);
        menu.Unlock();

        if (initializer != null)
        {
            initializer();
        }

        menu.Show();
    }

    private void HideMenu(CommonMenu menu)
    {
        if (!menu.IsShowing)
        {
            Debug.LogWarning("Menu is already hidden: " + menu.name);
            return;
        }

        // A menu that is showing but was never pushed is left untouched.
        if (!openMenus.Contains(menu))
        {
            return;
        }

        // Hiding a menu below the top is allowed; it is only logged.
        if (CurrentMenu != menu)
        {
            Debug.LogWarningFormat("trying to hide menu {0}, but current is {1}", menu,
                CurrentMenu != null ? CurrentMenu.ToString() : "null");
        }

        menu.Lock();

        openMenus.Remove(menu);

        CommonMenu parentMenu;
        var menuType = menu.GetType();
        if (parentMenusWithFade.TryGetValue(menuType, out parentMenu))
        {
            parentMenusWithFade.Remove(menuType);

            // The parent's fade is shown again even when the new top menu is not that parent; the
            // mismatch is only logged.
            if (openMenus.Count >= 1 && openMenus[openMenus.Count - 1] != parentMenu)
            {
                Debug.LogWarningFormat("parent menu does not match: expected {0}, but was {1}",
                    openMenus[openMenus.Count - 1], parentMenu);
            }

            parentMenu.ShowFade();
        }

        menu.Hide();
    }

    private CommonMenu HideTopMenu(Action onComplete, bool willPresentAnotherMenu)
    {
        // Held until the hidden menu reports HideFinished, or released at once when no menu is
        // open.
        IncreaseBusyCounter();

        var menuToHide = CurrentMenu;
        if (menuToHide == null)
        {
            if (onComplete != null)
            {
                onComplete();
            }

            DecreaseBusyCounter();

            return null;
        }

        Action<CommonMenu> onHideFinished = null;
        onHideFinished = m =>
        {
            m.HideFinished -= onHideFinished;

            if (onComplete != null)
            {
                onComplete();
            }

            DecreaseBusyCounter();
        };

        // Example: stack [A without fade, B], closing B: Take(1) is [A], which has no fade, so B's
        // fade is shown again to keep the screen dimmed until the next menu appears.
        bool willShowParentMenuFadeAfterHidingMenus = false;
        if (willPresentAnotherMenu)
        {
            var anotherWindowHasFade =
                openMenus.Take(openMenus.Count - 1).Any(m => m.FadeImage != null);
            willShowParentMenuFadeAfterHidingMenus = !anotherWindowHasFade;
        }

        menuToHide.HideFinished += onHideFinished;
        // The block option stops DoPresent's close handler from restoring saved menus.
        menuToHide.RaiseMenuClosedWithOptions(CommonMenu.CloseOptions.BlockRestoringMenus);

        if (willShowParentMenuFadeAfterHidingMenus)
        {
            menuToHide.ShowFade();
        }

        return menuToHide;
    }

    private void HideAllMenus(Action onComplete)
    {
        IncreaseBusyCounter();

        var sampleMenu = CurrentMenu;
        if (sampleMenu == null)
        {
            if (onComplete != null)
            {
                onComplete();
            }

            DecreaseBusyCounter();

            return;
        }

        // Copied because each close removes menus from openMenus.
        var menus = openMenus.ToArray();
        // The fade of the topmost menu that has one is cloned at that menu's sibling index. The
        // screen then stays dimmed while the menus close, and the clone is destroyed after the
        // last hide finishes.
        var lastMenuWithFade = menus.LastOrDefault(m => m.FadeImage != null);

        GameObject fadeCopy = null;
        if (lastMenuWithFade != null)
        {
            fadeCopy = Instantiate(lastMenuWithFade.FadeImage.gameObject);
            fadeCopy.name = lastMenuWithFade.MenuName + " fade copy";
            fadeCopy.transform.SetParent(lastMenuWithFade.transform.parent, false);
            fadeCopy.transform.position = lastMenuWithFade.FadeImage.transform.position;
            fadeCopy.transform.SetSiblingIndex(lastMenuWithFade.transform.GetSiblingIndex());
        }

        // Example: with three menus, onComplete and the busy release run on the third
        // HideFinished.
        var menuCountLeftToFinish = menus.Length;
        Action<CommonMenu> onHideFinished = null;
        onHideFinished = m =>
        {
            m.HideFinished -= onHideFinished;

            if (--menuCountLeftToFinish == 0)
            {
                if (fadeCopy != null)
                {
                    Destroy(fadeCopy.gameObject);
                }

                if (onComplete != null)
                {
                    onComplete();
                }

                DecreaseBusyCounter();
            }
        };

        // Closes from the top of the stack down.
        for (var i = menus.Length - 1; i >= 0; --i)
        {
            var menuToHide = menus[i];
            menuToHide.HideFinished += onHideFinished;
            menuToHide.RaiseMenuClosedWithOptions(CommonMenu.CloseOptions.BlockRestoringMenus);
        }
    }

    public string GetCurrentMenuName()
    {
        var currentMenu = CurrentMenu;
        return currentMenu != null ? currentMenu.name : string.Empty;
    }

    public ICommonMenuGetter FindMenuGetter(Type t)
    {
        // List.Find returns the first matching getter, or null if none matches.
        return menuStorage.Find(m => m.GetMenuType() == t);
    }

    public CommonMenu GetMenu(Type t)
    {
        return FindMenuGetter(t).GetMenu();
    }

    public T GetMenu<T>() where T : CommonMenu
    {
        return (T)GetMenu(typeof(T));
    }

    // -------------- Busy counter -------------- //
    private void IncreaseBusyCounter()
    {
        ++busyCounter;
    }

    private void DecreaseBusyCounter()
    {
        --busyCounter;
        if (busyCounter < 0)
        {
            throw new InvalidOperationException();
        }

        // Checked after every decrement, so AllMenusClosed fires each time the state becomes idle,
        // right after the saved states are cleared.
        if (AllMenusAreClosedAndNotBusy)
        {
            savedMenuStates.Clear();
            AllMenusClosed();
        }
    }

    // -------------- Inner classes -------------- //

    private class SavedMenuState
    {
        /// <summary>
        /// Holds a menu type and the two callbacks from its SaveState, which RestoreMenus uses to
        /// present the menu again and then continue setting it up.
        /// </summary>
        public SavedMenuState(Type menuType, Action<CommonMenu> initializer, Action<CommonMenu> actionAfterPresent)
        {
            MenuType = menuType;
            Initializer = initializer;
            ActionAfterPresent = actionAfterPresent;
        }

        public Type MenuType { get; private set; }

        public Action<CommonMenu> Initializer { get; private set; }

        public Action<CommonMenu> ActionAfterPresent { get; private set; }
    }
}
