/*
 * Drives one row of a links menu that offers a single way to get stamina or a currency: opening a
 * pack, a fuel bar, a video, a currency pack, the seller, a mission, a time box or a deeplink.
 * Init must run exactly once and fixes the row's type. It wires the button so that the public
 * ButtonClicked relay fires for every type, and most types also get a handler that presents
 * another menu. UpdatePanel then decides from the game's singleton managers whether the row is
 * visible, and calls Refresh to rewrite the localized texts. Until SetCurrency receives a
 * CurrenciesMenu, currentCurrency stays None, so currency-based checks and text keys use None.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LinksMenuPanel : MonoBehaviour
{
    /// <summary>
    /// none (-1) marks a panel that has not been initialized, and Init rejects it as an argument.
    /// </summary>
    public enum LinksMenuPanelType
    {
        none = -1,
        openPack = 0,
        fuelBar = 1,
        watchCurrencyVideo = 2,
        watchStaminaVideo = 3,
        currencyPack = 4,
        applyToTheSeller = 5,
        mission = 6,
        getCurrencyFromTimeBox = 7,
        openDeadahead = 8,
    }

    /// <summary>
    /// Starts as an empty lambda so that the click relay can invoke it with no subscribers and
    /// never hits a null delegate.
    /// </summary>
    public System.Action ButtonClicked = () => { };

    [SerializeField]
    private TextV2 desc;
    [SerializeField]
    private TextV2 buttonBuyCaption;
    [SerializeField]
    private Button buttonBuy;
    [SerializeField]
    private RectTransform fuelBarHolder;
    [SerializeField]
    private FuelBar fuelBarPrefab;

    /// <summary>
    /// Guards against a second Init, which would add every button listener again and run each
    /// handler twice per click.
    /// </summary>
    private bool panelInited;
    private LinksMenuPanelType panelType = LinksMenuPanelType.none;
    private LinksMenu parent;
    /// <summary>
    /// Stays None unless SetCurrency is given a CurrenciesMenu, and every currency-dependent
    /// visibility check and text key reads it.
    /// </summary>
    private InGameCurrencies currentCurrency = InGameCurrencies.None;

    public int RequiredStamina { get; set; }
    
    /// <summary>
    /// Throws if called twice or with none, and otherwise stores the type and parent before wiring
    /// the button for that type.
    /// </summary>
    public void Init(LinksMenuPanelType panelType, LinksMenu parent)
    {
        if (panelInited)
        {
            throw new InvalidOperationException("Trying to Init() LinksMenuPanel several times");
        }
        else if (panelType == LinksMenuPanelType.none)
        {
            throw new ArgumentException("Can't Init() LinksMenuPanel if panel type = none");
        }

        this.panelType = panelType;
        this.parent = parent;
        panelInited = true;
        // Added for every type before the type-specific listener, so the ButtonClicked relay runs
        // first on each click.
        buttonBuy.onClick.AddListener(OnButtonClicked);

        switch (panelType)
        {
            case LinksMenuPanelType.openPack:
                buttonBuy.onClick.AddListener(OnButtonBuyPackClicked);
                break;
            case LinksMenuPanelType.fuelBar:
                {
                    // The fuel bar replaces the button, so the button is hidden. The bar's local
                    // position is zeroed and SetParent is called with worldPositionStays false,
                    // which keeps that zero local position and puts the bar at the holder's
                    // origin.
                    var fuelBar = Instantiate(fuelBarPrefab);
                    buttonBuy.gameObject.SetActive(false);
                    fuelBar.transform.localPosition = Vector3.zero;
                    fuelBar.transform.SetParent(fuelBarHolder.transform, false);
                    break;
                }
            // These types get no extra listener, so a click only raises ButtonClicked and any
            // action is left to its subscribers.
            case LinksMenuPanelType.watchCurrencyVideo:
            case LinksMenuPanelType.watchStaminaVideo:
            case LinksMenuPanelType.openDeadahead:
                {
                    break;
                }
            case LinksMenuPanelType.currencyPack:
                buttonBuy.onClick.AddListener(OnButtonBuyCoinsClicked);
                break;
            case LinksMenuPanelType.applyToTheSeller:
                buttonBuy.onClick.AddListener(OnButtonSellerClicked);
                break;
            case LinksMenuPanelType.mission:
                buttonBuy.onClick.AddListener(OnButtonMissionClicked);
                break;
            case LinksMenuPanelType.getCurrencyFromTimeBox:
                buttonBuy.onClick.AddListener(OnButtonOpenTimeBoxClicked);
                break;
            // Reached only by a value outside the declared members, such as an int cast to the
            // enum.
            default:
                throw new InvalidOperationException("Failed to init LinksMenuPanel, unexpected panel type: " + panelType);
        }
    }

    /// <summary>
    /// Requires Init. Types that are always shown leave the active state untouched, and the other
    /// types turn their own GameObject on or off.
    /// </summary>
    public void UpdatePanel()
    {
        if (!panelInited)
        {
            throw new InvalidOperationException("Can't update LinksMenuPanel before Init()");
        }

        switch (panelType)
        {
            case LinksMenuPanelType.openPack:
            case LinksMenuPanelType.fuelBar:
            case LinksMenuPanelType.currencyPack:
            case LinksMenuPanelType.mission:
                break;
            case LinksMenuPanelType.watchCurrencyVideo:
                // Shown only on the Coins menu, and only while the coins video is available.
                gameObject.SetActive(currentCurrency == InGameCurrencies.Coins && SpecialQuestManager.Instance.CoinsVideo.CheckVideoAvailability());
                break;
            case LinksMenuPanelType.watchStaminaVideo:
                gameObject.SetActive(SpecialQuestManager.Instance.StaminaVideo.CheckVideoAvailability());
                break;
            case LinksMenuPanelType.applyToTheSeller:
                // Shown for Coins when the player can sell something, or for any currency the
                // seller can sell to the player. On a Badges menu, for example, only the second
                // check decides.
                gameObject.SetActive((currentCurrency == InGameCurrencies.Coins && SellerManager.Instance.PlayerCanSellSomething) || SellerManager.Instance.PlayerCanBuyCurrencyFromSeller(currentCurrency));
                break;
            case LinksMenuPanelType.getCurrencyFromTimeBox:
                gameObject.SetActive(TimeBoxes.Instance.CanClaimWithCurrency(currentCurrency));
                break;
            case LinksMenuPanelType.openDeadahead:
                gameObject.SetActive(DeeplinksManager.Instance.CanOpenDeadahead);
                break;
            default:
                throw new InvalidOperationException("Can't update LinksMenuPanel, unexpected panel type: " + panelType);
        }

        // Runs even when the panel was just hidden, so its texts are already current when it is
        // shown again.
        Refresh();
    }

    private void Refresh()
    {
        // Currency-based keys insert the enum name. With Coins, for example, the key becomes
        // "gui.menu.Coins.watchVideo". The fuel bar sets only the description because its button
        // is hidden.
        switch (panelType)
        {
            case LinksMenuPanelType.fuelBar:
                desc.text = LocalizationManager.Instance.Get
                    ("gui.menu.stamina.waitForFuel");
                break;
            case LinksMenuPanelType.openPack:
                desc.text = LocalizationManager.Instance.Get
                    ("gui.menu.stamina.canOpenPack");
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("gui.btn.open");
                break;
            case LinksMenuPanelType.watchCurrencyVideo:
                desc.text = LocalizationManager.Instance.Get(string.Format("gui.menu.{0}.watchVideo", currentCurrency));
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("btn.watch");
                break;
            case LinksMenuPanelType.watchStaminaVideo:
                // The localized text is used as a format string, and its {0} is filled with the
                // stamina amount parsed from the web config reward.
                desc.text = string.Format(LocalizationManager.Instance.Get
                    ("gui.menu.stamina.canGetFuel"), QuestReward.Parse(WebConfigParams.Instance.VideoStaminaReward).Stamina);
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("btn.watch");
                break;
            case LinksMenuPanelType.currencyPack:
                desc.text = LocalizationManager.Instance.Get(string.Format("gui.menu.{0}.canGetCurrency", currentCurrency));
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("gui.menu.Currencies.btn.get");
                break;
            case LinksMenuPanelType.applyToTheSeller:
                desc.text = LocalizationManager.Instance.Get(string.Format("gui.menu.{0}.applyToTheSeller", currentCurrency));
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("gui.menu.Currencies.btn.seller");
                break;
            case LinksMenuPanelType.mission:
                desc.text = LocalizationManager.Instance.Get(string.Format("gui.menu.{0}.canFarm", currentCurrency));
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("gui.menu.Currencies.btn.map");
                break;
            case LinksMenuPanelType.getCurrencyFromTimeBox:
                desc.text = LocalizationManager.Instance.Get(string.Format("gui.menu.{0}.getCurrencyFromTimeBox", currentCurrency));
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("gui.btn.open");
                break;
            case LinksMenuPanelType.openDeadahead:
                desc.text = LocalizationManager.Instance.Get
                    ("gui.menu.stamina.openDaDescr");
                buttonBuyCaption.text = LocalizationManager.Instance.Get
                    ("gui.menu.stamina.openDaTitle");
                break;
            default:
                throw new InvalidOperationException("Can't refresh LinksMenuPanel, unexpected panel type: " + panelType);
        }
    }

    /// <summary>
    /// Only a CurrenciesMenu carries a currency, so any other parent leaves the previous value in
    /// place.
    /// </summary>
    public void SetCurrency(LinksMenu parent)
    {
        if (parent is CurrenciesMenu)
        {
            currentCurrency = (parent as CurrenciesMenu).Currency;
        }
    }

    #region Events Handlers

    private void OnButtonClicked()
    {
        ButtonClicked();
    }

    private void OnButtonBuyPackClicked()
    {
        MenuManager.Instance.Present<AssistantPackShopMenu>((m) => m.Init(AssistantPackShopMenu.OpenState.Top),
            MenuManager.PresentMenuOptions.HideAllMenus);
    }

    /// <summary>
    /// Picks the shop section from the currency: Coins opens Bottom, Badges opens Items, and
    /// anything else opens Top.
    /// </summary>
    private void OnButtonBuyCoinsClicked()
    {
        AssistantPackShopMenu.OpenState position;
        if (currentCurrency == InGameCurrencies.Coins)
        {
            position = AssistantPackShopMenu.OpenState.Bottom;
        }
        else if (currentCurrency == InGameCurrencies.Badges)
        {
            position = AssistantPackShopMenu.OpenState.Items;
        }
        else
        {
            position = AssistantPackShopMenu.OpenState.Top;
        }
        
        MenuManager.Instance.Present<AssistantPackShopMenu>((m) => m.Init(position),
            MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }

    private void OnButtonSellerClicked()
    {
        // If the trader menu is already open, this menu is closed through its parent and the
        // trader switches to its sell view instead of being presented again.
        var menu = MenuManager.Instance.GetMenu<TraderMenu>();
        if (menu.IsShowing)
        {
            parent.RaiseMenuClosed();
            menu.OpenSellMenu();
        }
        else
        {
            // The trader is told whether the request came from the Coins menu.
            MenuManager.Instance.Present<TraderMenu>(
                (m) => m.Init(currentCurrency == InGameCurrencies.Coins),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
        }
    }

    private void OnButtonMissionClicked()
    {
        // Prefers a completed mission that loots this currency, and falls back to the first
        // mission when none is found.
        var mission = MissionsStorage.Instance.FindCompletedMissionForLootCurrency(currentCurrency);
        if (mission == null)
        {
            mission = MissionsStorage.Instance.FirstMission;
        }
        // The battle menu is presented from the set-change callback, and HideAllMenus is called
        // after ChangeSet returns.
        SetManager.Instance.ChangeSet(mission.SetId,
            () => MenuManager.Instance.Present<EnterTheBattleMenu>(m => m.Init(mission, false),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed));
        MenuManager.Instance.HideAllMenus();        
    }

    private void OnButtonOpenTimeBoxClicked()
    {
        MenuManager.Instance.Present<TimeBoxesMenu>((m) => m.Init(),
            MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }

    #endregion
}
