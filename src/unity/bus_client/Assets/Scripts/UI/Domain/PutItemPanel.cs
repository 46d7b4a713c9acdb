/*
 * Displays one collectable entry as a clickable list panel with icon, name, count and an optional
 * chance or sell price. The nested CollectableItemsWrapper puts four kinds (item, car part,
 * currency, paint) behind one shape. Its mode comes from whichever constructor argument is set,
 * and NameKey drives sprite lookup, localization, price and removal. Init and InitAsSellItemPanel
 * both go through CommonInit, which hooks the wrapper's count change to this panel's count text.
 * Panels sort by grayed-out state, then by kind, then by value within the kind, and clicks are
 * passed on through the two events.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PutItemPanel : MonoBehaviour, IComparable<PutItemPanel>
{
    public class CollectableItemsWrapper
    {
        /// <summary>
        /// CompareTo relies on this declaration order: Currency &lt; Item &lt; CarPart &lt; Paint.
        /// </summary>
        public enum WrapperMode
        {
            None = 0,
            Currency = 1,
            Item = 2,
            CarPart = 3,
            Paint = 4,
        }

        public CollectableItem Item { get; private set; }
        public CarPartId Part { get; private set; }
        public InGameCurrencies Currency { get; private set; }
        public PaintManager.Paint Paint { get; private set; }
        
        private int count;
        private SpriteHolder holder;

        /// <summary>
        /// Every set raises OnCountChange, including a set to the same value, so the owning panel's
        /// count text follows changes to the count.
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                if (OnCountChange != null)
                {
                    OnCountChange();
                }
            }
        }

        /// <summary>
        /// Example: the Coins currency gives "bar_coins". The final throw is unreachable for a
        /// constructed wrapper because CommonInit refuses to leave the mode at None.
        /// </summary>
        public string NameKey
        {
            get
            {
                if (Mode == WrapperMode.CarPart)
                {
                    return Part.ToString();
                }
                else if (Mode == WrapperMode.Item)
                {
                    return Item.Id;
                }
                else if (Mode == WrapperMode.Currency)
                {
                    return string.Format("bar_{0}", Currency.ToString().ToLower());
                }
                else if (Mode == WrapperMode.Paint)
                {
                    return PaintManager.SpriteName(Paint);
                }
                throw new Exception("Undefined PutItemPanel Mode (NameKey): " + Mode);
            }
        }

        /// <summary>
        /// Looks the sprite up in the holder passed at construction, so the holder must match the
        /// wrapper's kind.
        /// </summary>
        public Sprite Sprite
        {
            get
            {
                return holder.GetSprite(NameKey);
            }
        }

        /// <summary>
        /// Defined only for items and car parts, and the other kinds throw. A car part with no info
        /// gets base price 0, and the seller then adjusts the base price by NameKey.
        /// </summary>
        public int Price
        {
            get
            {
                int basePrice = 0;
                if (Mode == WrapperMode.CarPart)
                {
                    var info = CarPartsManager.Instance.GetCarPartInfo(Part);
                    if (info != null)
                    {
                        basePrice = info.BuyPrice;
                    }
                }
                else if (Mode == WrapperMode.Item)
                {
                    basePrice = Item.BuyPrice;
                }
                else
                {
                    throw new Exception("Undefined price for PutItemPanelMode: " + Mode);
                }

                return SellerManager.Instance.GetBuyPrice(NameKey, basePrice);
            }
        }
        
        /// <summary>
        /// Each kind prefixes its own key. For example, an item with id X is looked up as "item.X",
        /// and currencies use the enum name, as in "gui.menu.Coins".
        /// </summary>
        public string LocalizationName
        {
            get
            {
                if (Mode == WrapperMode.Currency)
                {
                    return LocalizationManager.Instance.Get(string.Format("gui.menu.{0}", Currency));
                }
                else if (Mode == WrapperMode.CarPart)
                {
                    return LocalizationManager.Instance.Get("carpart." + NameKey);
                }
                else if (Mode == WrapperMode.Item)
                {
                    return LocalizationManager.Instance.Get("item." + NameKey);
                }
                else if (Mode == WrapperMode.Paint)
                {
                    return LocalizationManager.Instance.Get("gui.menu.bus.paints." + NameKey);
                }
                throw new Exception("Undefined PutItemPanel Mode (LocalizationName): " + Mode);
            }
        }

        public WrapperMode Mode { get; private set; }
        /// <summary>
        /// A single assignable Action rather than an event, so each panel that initializes with
        /// this wrapper replaces the previous handler.
        /// </summary>
        public Action OnCountChange { get; set; }

        public CollectableItemsWrapper(CollectableItem item, int count, SpriteHolder holder)
        {
            CommonInit(item, CarPartId.None, InGameCurrencies.None, PaintManager.Paint.none, count, holder);
        }

        public CollectableItemsWrapper(CarPartId part, int count, SpriteHolder holder)
        {
            CommonInit(null, part, InGameCurrencies.None, PaintManager.Paint.none, count, holder);
        }

        public CollectableItemsWrapper(InGameCurrencies currency, int count, SpriteHolder holder)
        {
            CommonInit(null, CarPartId.None, currency, PaintManager.Paint.none, count, holder);
        }

        public CollectableItemsWrapper(PaintManager.Paint paint, int count, SpriteHolder holder)
        {
            CommonInit(null, CarPartId.None, InGameCurrencies.None, paint, count, holder);
        }

        /// <summary>
        /// Count is set before any handler exists, so construction does not call back. The mode
        /// takes the first field that is set, in the order item, part, currency, paint, and throws
        /// if none is set.
        /// </summary>
        private void CommonInit(CollectableItem item, CarPartId part, InGameCurrencies currency, PaintManager.Paint paint, int count, SpriteHolder holder)
        {
            Item = item;
            Part = part;
            Currency = currency;
            Paint = paint;
            Count = count;
            this.holder = holder;

            if (Item != null)
            {
                Mode = WrapperMode.Item;
            }
            else if (Part != CarPartId.None)
            {
                Mode = WrapperMode.CarPart;
            }
            else if (currency != InGameCurrencies.None)
            {
                Mode = WrapperMode.Currency;
            }
            else if (Paint != PaintManager.Paint.none)
            {
                Mode = WrapperMode.Paint;
            }
            else
            {
                throw new Exception("Failed to set Mode for CollectableItemsWrapper");
            }
        }

        /// <summary>
        /// Removes one unit from the matching store, and throws for paints.
        /// </summary>
        public void RemoveFromStorage()
        {
            if (Mode == WrapperMode.Item)
            {
                ItemStorage.Instance.RemoveItem(NameKey, 1);
            }
            else if (Mode == WrapperMode.CarPart)
            {
                CarPartsManager.Instance.DeleteUnequippedOwnedPart(Part, 1);
            }
            else if (Mode == WrapperMode.Currency)
            {
                MoneyManager.Instance.RemoveCurrency(Currency, 1);
            }
            else
            {
                throw new Exception("Can't remove from storage for WrapperMode: " + Mode);
            }
        }
    }

    /// <summary>
    /// Both start as empty lambdas, so invoking them without subscribers never hits a null
    /// delegate.
    /// </summary>
    public event Action<PutItemPanel> PanelClicked = (a) => { };
    public event Action<PutItemPanel> SellButtonClicked = (a) => { };

    public const int PanelDefaultWidth = 142;
    public const int PanelDefaultHeight = 44;

    [SerializeField]
    private Image background;
    [SerializeField]
    private TextV2 itemsCount;
    [SerializeField]
    private TextV2 itemNameText;
    [SerializeField]
    private TextV2 textChance;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField]
    private Button button;
    [SerializeField]
    private SpriteHolder spriteHolderItems;
    [SerializeField]
    private SpriteHolder spriteHolderParts;
    [SerializeField]
    private SpriteHolder spriteHolderCurrencies;
    [SerializeField]
    private Button buttonSell;
    [SerializeField]
    private Image itemIconBackground;

    /// <summary>
    /// Taken with GetComponent in Awake and may be missing, in which case the IsDisabled setter
    /// does nothing.
    /// </summary>
    private MaterialGroupReplacer materialGroupReplacerGrayscale;

    protected TextV2 ItemNameText
    {
        get { return itemNameText; }
    }

    /// <summary>
    /// Icon of ItemObject.
    /// </summary>
    public Image ItemIcon
    {
        get { return itemIcon; }
    }

    /// <summary>
    /// Background for icon of ItemObject.
    /// </summary>
    public Image ItemIconBackground
    {
        get { return itemIconBackground; }
    }

    /// <summary>
    /// Button for selling.
    /// </summary>
    public Button SellButton
    {
        get { return buttonSell; }
    }

    public CollectableItemsWrapper ItemObject { get; private set; }

    protected SpriteHolder HolderItems
    {
        get { return spriteHolderItems; }
    }

    protected SpriteHolder HolderParts
    {
        get { return spriteHolderParts; }
    }

    protected SpriteHolder HolderCurrencies
    {
        get { return spriteHolderCurrencies; }
    }

    /// <summary>
    /// A panel counts as disabled while its grayscale material replacer is enabled, and that state
    /// is the first key in CompareTo.
    /// </summary>
    public bool IsDisabled
    {
        get
        {
            return materialGroupReplacerGrayscale.enabled;
        }

        set
        {
            if (materialGroupReplacerGrayscale != null)
            {
                materialGroupReplacerGrayscale.enabled = value;
            }
        }
    }

    void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
        buttonSell.onClick.AddListener(OnSellButtonClicked);

        materialGroupReplacerGrayscale = GetComponent<MaterialGroupReplacer>();
        // Every panel starts enabled (not grayed) until InitAsSellItemPanel decides otherwise.
        this.IsDisabled = false;
    }

    protected virtual void ChangeItemCountText()
    {
        // The count shows only above one. For example, 3 shows "x 3", while 1 or 0 shows nothing.
        itemsCount.text = ItemObject.Count > 1 ? "x " + ItemObject.Count : string.Empty;
    }    

    /// <summary>
    /// Common initialization.
    /// </summary>
    public void Init(CollectableItemsWrapper itemObject, bool selected, int chance = -1)
    {
        CommonInit(itemObject, selected);

        buttonSell.transform.parent.gameObject.SetActive(false);

        textChance.gameObject.SetActive(chance >= 0);
        if (chance >= 0)
        {
            textChance.text = chance + "%";
        }
    }

    /// <summary>
    /// Special initialization for items in SellerManager.
    /// </summary>
    public void InitAsSellItemPanel(CollectableItemsWrapper itemObject)
    {
        CommonInit(itemObject, false);

        buttonSell.GetComponentInChildren<TextV2>().text = "+" + FxMoneyFormatter.FormatMoney(itemObject.Price);

        textChance.gameObject.SetActive(false);

        bool isBuyLimitReached = SellerManager.Instance.IsBuyLimitReachedForPrice(ItemObject.Price);
        buttonSell.transform.parent.gameObject.SetActive(true);
        IsDisabled = isBuyLimitReached;
    }

    private void CommonInit(CollectableItemsWrapper itemObject, bool selected)
    {
        ItemObject = itemObject;
        // Replaces any handler left by another panel, so count updates go only to the panel
        // initialized last.
        ItemObject.OnCountChange = ChangeItemCountText;
        
        itemIcon.sprite = itemObject.Sprite;
        if (selected)
        {
            background.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.selectedPanelBG];
        }
        else
        {
            background.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.commonPanelBG];
        }
        
        // Currency entries recolor the panel's own Image and the icon background with the badge
        // colors.
        if (itemObject.Mode == CollectableItemsWrapper.WrapperMode.Currency)
        {
            var backgroundImage = GetComponent<Image>();
            backgroundImage.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.badgesPanelBG];
            itemIconBackground.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.badgesIconBG];
        }
        
        // Resizes the icon to its newly assigned sprite.
        itemIcon.SetNativeSize();
        itemNameText.text = itemObject.LocalizationName;

        // Only item entries fill the characteristic panels, and every other kind hides them all.
        if (itemObject.Mode == CollectableItemsWrapper.WrapperMode.Item)
        {
            SmallCharacteristicPanel.InitUnitParamPanels(itemObject.Item, smallCharPanels);
        }
        else
        {
            foreach (var smallCharPanel in smallCharPanels)
            {
                smallCharPanel.gameObject.SetActive(false);
            }
        }
        ChangeItemCountText();
    }

    /// <summary>
    /// A null other sorts first. Because false &lt; true, active panels come before grayed ones,
    /// then the kinds follow enum order, then each kind compares its own value.
    /// </summary>
    public int CompareTo(PutItemPanel other)
    {
        if (other == null)
        {
            return 1;
        }

        int comparedLastPart = materialGroupReplacerGrayscale.enabled.CompareTo(other.materialGroupReplacerGrayscale.enabled);
        if (comparedLastPart != 0)
        {
            return comparedLastPart;
        }

        comparedLastPart = ItemObject.Mode.CompareTo(other.ItemObject.Mode);
        if (comparedLastPart != 0)
        {
            return comparedLastPart;
        }

        switch (ItemObject.Mode)
        {
            case CollectableItemsWrapper.WrapperMode.Item:
                return ItemObject.Item.CompareTo(other.ItemObject.Item);
            case CollectableItemsWrapper.WrapperMode.CarPart:
                return ItemObject.Part.CompareTo(other.ItemObject.Part);
            case CollectableItemsWrapper.WrapperMode.Currency:
                return ItemObject.Currency.CompareTo(other.ItemObject.Currency);
            case CollectableItemsWrapper.WrapperMode.Paint:
                return ItemObject.Paint.CompareTo(other.ItemObject.Paint);
            default:
                throw new Exception("Unexpected Mode in CompareTo() for CollectableItemsWrapper: " + ItemObject.Mode);
        }
    }

    #region Events Handlers

    /// <summary>
    /// Virtual so derived panels can change what a click does, and the base version raises
    /// PanelClicked.
    /// </summary>
    protected virtual void OnButtonClicked()
    {
        PanelClicked(this);
    }

    void OnSellButtonClicked()
    {
        SellButtonClicked(this);
    }

    #endregion
}
