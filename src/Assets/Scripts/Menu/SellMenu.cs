/*
 * Lists the player's sellable inventory items and car parts and sells them one unit at a time.
 * Init resets the scroll, shows the empty-list panel or waits one frame and fills rows from a
 * pool, then sorts them. A sale checks the trade limit, removes one unit from storage, adds coins,
 * records the purchase and either lowers the row's count or returns the row to the pool. Rows go
 * back to the pool when the menu is disabled. The menu closes once nothing more can be sold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SellMenu : CommonMenu
{
    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private VerticalLayoutGroup mainContent;

    [SerializeField]
    private PutItemPanelPool itemPanelsPool;

    [SerializeField]
    private VerticalLayoutGroup itemPanelsParent;

    [SerializeField]
    private ScrollRect scroller;

    [SerializeField]
    private PutItemPanelNoItems prefabPutItemPanelNoItems;

    [SerializeField]
    private SpriteHolder partsHolder;

    [SerializeField]
    private SpriteHolder itemsHolder;

    private PutItemPanelNoItems panelWithoutItems;

    /// <summary>
    /// Active pooled rows in display order; every row here has OnSellButtonClicked subscribed.
    /// </summary>
    private List<PutItemPanel> panels = new List<PutItemPanel>();

    public override RawImage FadeImage
    {
        get
        {
            return fadeImage;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        scroller.gameObject.AddComponent<ScrollRectWatchDog>();

        // Clears children already placed under the row parent in the prefab before any row is
        // added.
        for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
        {
            Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
        }
    }

    public override void Hide()
    {
        base.Hide();
        gameObject.SetActive(false);

        RaiseHideFinished();
    }

    public void Init(IEnumerable<InventoryItem> items, IDictionary<CarPartId, int> parts)
    {
        scroller.normalizedPosition = new Vector2(0f, 1f);

        // Counts rows up front so the scroll size is set before the rows exist.
        int panelsCount = System.Linq.Enumerable.Count(items) + parts.Count;
        panels.Clear();
        if (panelsCount == 0)
        {
            SetItemPanelWithoutItemsEnabled(true);
        }
        else
        {
            SetItemPanelWithoutItemsEnabled(false);
            StartCoroutine(CoDelayedInitItemsAndParts(items, parts));
        }

        UpdateScrollViewSize(panelsCount);
    }

    private void UpdateScrollViewSize(int panelsCount)
    {
        // Rows are 44 units tall plus layout spacing. With 5 rows and spacing 2: 5*44 + 4*2 = 228,
        // above 212, so scrolling is enabled with a fixed 204x212 viewport. With 0 rows the height
        // is minus the spacing, so no scrolling.
        float heightTotal = panelsCount * 44 +
                            (panelsCount - 1) * scroller.content.GetComponent<VerticalLayoutGroup>().spacing;
        HorizontalLayoutGroup viewportLayout = scroller.viewport.GetComponent<HorizontalLayoutGroup>();
        LayoutElement viewportElement = scroller.viewport.GetComponent<LayoutElement>();
        if (heightTotal > 212f)
        {
            scroller.enabled = true;
            viewportLayout.enabled = false;
            viewportElement.preferredWidth = 204f;
            viewportElement.preferredHeight = 212f;
        }
        else
        {
            scroller.enabled = false;
            viewportLayout.enabled = true;
            // -1 clears the preferred size, letting the layout size the viewport to its content.
            viewportElement.preferredWidth = -1;
            viewportElement.preferredHeight = -1;
        }
    }

    private IEnumerator CoDelayedInitItemsAndParts(IEnumerable<InventoryItem> items, IDictionary<CarPartId, int> parts)
    {
        // Rows are built one frame after Init instead of at once.
        yield return null;
        foreach (InventoryItem item in items)
        {
            var itemWrapper = new PutItemPanel.CollectableItemsWrapper(item.Item, item.Count, itemsHolder);
            CreateItemPanel(itemWrapper);
        }

        foreach (var parPair in parts)
        {
            var par = new PutItemPanel.CollectableItemsWrapper(parPair.Key, parPair.Value, partsHolder);
            CreateItemPanel(par);
        }

        // The sort order comes from PutItemPanel's own comparison; sibling indices then follow the
        // sorted list.
        panels.Sort();
        UpdatePanelsOrder();
    }

    private void OnDisable()
    {
        if (itemPanelsPool == null)
        {
            return;
        }

        // Runs backwards over the rows; with updateList false nothing is removed from the list
        // during the loop, which is cleared once at the end.
        for (int i = panels.Count - 1; i >= 0; i--)
        {
            RemovePanel(panels[i], false);
        }

        panels.Clear();
    }

    private void RemovePanel(PutItemPanel panel, bool updateList)
    {
        panel.SellButtonClicked -= OnSellButtonClicked;

        if (panel != null)
        {
            itemPanelsPool.ReturnObject(panel);
        }

        if (updateList)
        {
            // Throws if a removed row was not tracked.
            if (!panels.Remove(panel))
            {
                throw new System.InvalidOperationException();
            }
        }
    }

    public override void ShowFade()
    {
        fadeImage.gameObject.SetActive(true);
    }

    public override void HideFade()
    {
        fadeImage.gameObject.SetActive(false);
    }

    private void CreateItemPanel(PutItemPanel.CollectableItemsWrapper wrapper)
    {
        var putItemPanel = itemPanelsPool.Get();
        var panelTransform = (RectTransform)putItemPanel.transform;
        panelTransform.SetParent(itemPanelsParent.transform, false);
        putItemPanel.InitAsSellItemPanel(wrapper);
        putItemPanel.SellButtonClicked += OnSellButtonClicked;
        panels.Add(putItemPanel);
    }

    private void SetItemPanelWithoutItemsEnabled(bool isEnabled)
    {
        // The empty-list panel is created once and then only toggled.
        if (panelWithoutItems == null)
        {
            panelWithoutItems = Instantiate(prefabPutItemPanelNoItems);
            panelWithoutItems.transform.SetParent(itemPanelsParent.transform, false);
        }

        panelWithoutItems.gameObject.SetActive(isEnabled);

        if (isEnabled)
        {
            panelWithoutItems.transform.SetAsFirstSibling();
            panelWithoutItems.Init(this, false, null);
        }
    }

    private void UpdatePanelsOrder()
    {
        int index = 0;
        foreach (var panel in panels)
        {
            panel.transform.SetSiblingIndex(index++);
        }
    }

    private void OnSellButtonClicked(PutItemPanel panel)
    {
        int price = 0;

        price = panel.ItemObject.Price;

        // A sale over the trade limit is refused with a warning and nothing changes.
        if (SellerManager.Instance.IsBuyLimitReachedForPrice(price))
        {
            var msg = LocalizationManager.Instance.Get("menu.trader.tradeLimitReachedSell");
            WarningMessageManager.Instance.ShowMessage(msg);
            return;
        }

        panel.ItemObject.RemoveFromStorage();

        MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Coins, price);
        MenuManager.Instance.FlyingMoney.AnimateCoins(panel.SellButton.transform.GetChild(0).GetComponentInChildren<Image>(), price);
        SellerManager.Instance.AddSellerPurchase(panel.ItemObject.NameKey, price);

        // A stack larger than one keeps its row with one fewer; the last unit removes the row and
        // resizes the view.
        if (panel.ItemObject.Count > 1)
        {
            panel.ItemObject.Count--;
        }
        else
        {
            RemovePanel(panel, true);

            if (panels.Count == 0)
            {
                SetItemPanelWithoutItemsEnabled(true);
            }

            UpdateScrollViewSize(panels.Count);
        }

        // All rows are initialized again so each reflects the sale.
        foreach (var panelCh in panels)
        {
            panelCh.InitAsSellItemPanel(panelCh.ItemObject);
        }

        // Closes as soon as SellerManager reports nothing left to sell.
        if (!SellerManager.Instance.PlayerCanSellSomething)
        {
            RaiseMenuClosed();
        }
    }
}
