/*
 * Shows the trader window, which lists up to three seller slots and offers a button that opens the
 * sell menu. Show subscribes to SellerManager's item and trade events and rebuilds the slot
 * panels. It also starts a one-second loop that writes the refresh countdown into the captions,
 * and shows the badges and coins bars. Hide undoes the subscriptions, detaches the panel handlers,
 * destroys the panels and stops the loop. Init(true) before presenting opens the sell menu once
 * the show completes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TraderMenu : WindowMenu
{
    [SerializeField]
    private TextV2                  caption;
    [SerializeField]
    private TextV2                  topCaption;
    [SerializeField]
    private TextV2                  middleCaption;
    [SerializeField]
    private TextV2                  bottomCaption;
    [SerializeField]
    private HorizontalLayoutGroup   groupPanels;
    [SerializeField]
    private SellerMenuPanel         prefabSellerMenuPanel;
    [SerializeField]
    private Button                  buttonSell;
    [SerializeField]
    private MaterialGroupReplacer   buttonSellMaterial;

    /// <summary>
    /// One entry per seller slot. The array index is the slot number passed to GetSellSlotInfo and
    /// used as the panel id, and it is null for an empty slot.
    /// </summary>
    private SellerMenuPanel[]       panels = new SellerMenuPanel[3];

    private string                  topTranslation;
    private string                  middleTranslation;

    private bool                    needSellMenu;

    protected override void Awake()
    {
        base.Awake();
        // A click on the fullscreen close area raises the menu-closed event.
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

        caption.text = LocalizationManager.Instance.Get("menu.trader.caption");
        topTranslation = LocalizationManager.Instance.Get("menu.trader.topCaption");
        middleTranslation = LocalizationManager.Instance.Get("menu.trader.tradeLimitReachedBuy");

        buttonSell.onClick.AddListener(OnSellButtonPressed);
        buttonSell.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.trader.sell");
    }

    private void OnDisable()
    {
        // Unsubscribing also runs when the object is disabled, not only from Hide.
        Unsubscribe();
    }

    private void Unsubscribe()
    {
        SellerManager.Instance.ItemsChanged -= OnSellerItemsChanged;
        SellerManager.Instance.TradesChanged -= OnSellerTradesChanged;
    }

    public override void Show()
    {
        base.Show();
        SellerManager.Instance.ItemsChanged += OnSellerItemsChanged;
        SellerManager.Instance.TradesChanged += OnSellerTradesChanged;

        RecreatePanels();
        // Runs until StopAllCoroutines in Hide, or until Unity stops it when the object is
        // deactivated.
        StartCoroutine(CoUpdateTimer());
        SellerManager.Instance.SetIsNewState(false);

        MenuManager.Instance.ShowBar(MenuManager.Bar.BadgesBar);
        MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
    }

    /// <summary>
    /// Must be called before Show. The flag is read in ShowCompleted and cleared by OpenSellMenu.
    /// </summary>
    public void Init(bool showSellMenu = false)
    {
        needSellMenu = showSellMenu;
    }

    private IEnumerator CoUpdateTimer()
    {
        while (true)
        {
            // Both translations are format strings that receive the same countdown text, which is
            // rewritten once per second.
            string timeRemaining = TimeUtils.GetDurationText(SellerManager.Instance.TimeRemainingUntilItemsRefresh, 2);
            topCaption.text = string.Format(topTranslation, timeRemaining);
            middleCaption.text = string.Format(middleTranslation, timeRemaining);
            yield return new WaitForSeconds(1f);
        }
    }

    private void OnSellerItemsChanged()
    {
        RecreatePanels();
    }

    private void OnSellerTradesChanged()
    {
        UpdateSellButtonMaterialState();
        CheckCaptions();
    }

    private void RecreatePanels()
    {
        groupPanels.enabled = true;

        // Destroy takes effect later in the frame, so childCount and the indices stay stable while
        // this loop runs forward.
        for (int i = 0; i < groupPanels.transform.childCount; i++)
            Destroy(groupPanels.transform.GetChild(i).gameObject);

        for (int i = 0; i < panels.Length; i++)
        {
            Reward reward = SellerManager.Instance.GetSellSlotInfo(i);
            if (reward == null)
                panels[i] = null;
            else
            {
                SellerMenuPanel panel = Instantiate(prefabSellerMenuPanel);
                panel.transform.SetParent(groupPanels.transform, false);

                // Stamina slots show the drop's own count, and every other reward counts as 1.
                int count = (reward.RewardType == ChestPlace.ChestType.Stamina) ? reward.StaminaDrop.Count : 1;
                panel.Init(i, reward, count);
                panel.ItemBought += OnItemBought;
                panels[i] = panel;
            }
        }

        CheckCaptions();
        UpdateSellButtonMaterialState();
    }

    private bool IsAnyPanelActive()
    {
        for (int i = 0; i < panels.Length; i++)
        {
            // Panels hide themselves once their sell limit is reached, so this is true while at
            // least one slot can still be bought.
            if (panels[i] != null && panels[i].gameObject.activeInHierarchy)
                return true;
        }
        return false;
    }

    private bool IsPlayerSellLockedByLimit()
    {
        // False when there are no targets for the player to sell, even though none are available.
        return SellerManager.Instance.HaveTargetsForPlayerSell && SellerManager.Instance.AllTargetsToPlayerSellLockedByLimit;
    }

    private void CheckCaptions()
    {
        bool isAnyPanelActive = IsAnyPanelActive();
        topCaption.gameObject.SetActive(isAnyPanelActive);
        // The refresh countdown shows while something is buyable, and the limit-reached message
        // shows otherwise.
        middleCaption.gameObject.SetActive(!isAnyPanelActive);

        string key = IsPlayerSellLockedByLimit() ? "menu.trader.buttomCaptionLimit" : "menu.trader.bottomCaption";
        bottomCaption.text = LocalizationManager.Instance.Get(key);
    }

    private void OnItemBought(int slotID)
    {
        // slotID is the panel id set in RecreatePanels, so it indexes panels directly. The slot is
        // re-priced and the captions rechecked, since the bought panel may have just hidden
        // itself.
        panels[slotID].UpdateCost();
        CheckCaptions();
    }

    public override void Hide()
    {
        base.Hide();

        Unsubscribe();
        foreach (var view in panels)
        {
            if (view != null)
                view.ItemBought -= OnItemBought;
        }

        // Removes every child panel, walking from the last child down to the first.
        for (int i = groupPanels.transform.childCount - 1; i >= 0 ; i--)
            Destroy(groupPanels.transform.GetChild(i).gameObject);

        StopAllCoroutines();
    }

    private void OnSellButtonPressed()
    {
        if (IsPlayerSellLockedByLimit())
        {
            string message = LocalizationManager.Instance.Get("menu.trader.tradeLimitReachedSell");
            WarningMessageManager.Instance.ShowMessage(message);
        }
        else
            OpenSellMenu();
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        if (needSellMenu)
            OpenSellMenu();
    }

    public void OpenSellMenu()
    {
        // Cleared first, so a later ShowCompleted doesn't open the sell menu a second time.
        needSellMenu = false;
        MenuManager.Instance.Present<SellMenu>(menu =>
        {
            menu.Init(SellerManager.Instance.ItemsForSellToSeller, SellerManager.Instance.CarPartsForSellToSeller);
        }, MenuManager.PresentMenuOptions.None, this);
    }

    private void UpdateSellButtonMaterialState()
    {
        // Disabling first and then enabling only when locked leaves the replacer enabled exactly
        // while selling is locked by the limit.
        if (buttonSellMaterial.enabled)
            buttonSellMaterial.enabled = false;

        if (IsPlayerSellLockedByLimit())
            buttonSellMaterial.enabled = true;
    }

    protected override void OnDestroy()
    {
        if (buttonSellMaterial.enabled)
            buttonSellMaterial.enabled = false;

        base.OnDestroy();
    }

    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // Restoring this menu always uses Init(false), so the sell menu is never reopened
        // automatically. No action runs after the present.
        initializer = (m) => ((TraderMenu)m).Init(false);

        actionAfterPresent = null;
        stopSavingState = true;
    }
}
