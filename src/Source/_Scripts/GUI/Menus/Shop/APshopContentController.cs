/*
 * Drives one shop bundle offer inside a shop content view. Init stores the serialized InitInfo and
 * wires the buy button. Enabled subscribes to purchase and product-info events and fills the
 * labels, and Disabled removes those subscriptions, so the owner must call the two in pairs or the
 * handlers stay on the Shop and StoreService singletons. When this bundle's purchase event
 * arrives, the buy button is hidden and coins, packs and paint sprites fly from the InitInfo start
 * points.
 */
using System.Collections.Generic;
using Billing;
using UnityEngine;
using UnityEngine.UI;

public class APshopContentController
{
    private InitInfo initInfo;

    public void Init(InitInfo initInfo)
    {
        this.initInfo = initInfo;
        // Each Init call adds another click listener, so Init is meant to run once per controller.
        initInfo.ButtonBuy.onClick.AddListener(BuyClick);
    }

    public void Enabled()
    {
        Shop.Instance.ShopBundleBought += ShopBundleBought;
        StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;

        var bundleInfo = Shop.Instance.GetShopBundleInfo(initInfo.BundleType);
        TrySetText(initInfo.LabelCoins, bundleInfo.Coins.ToString());
        TrySetText(initInfo.LabelPacksCount, bundleInfo.Packs.ToString());
        // A VisualDiscount of 40 is shown as "40%".
        TrySetText(initInfo.LabelDiscount, string.Format("{0}%", bundleInfo.VisualDiscount));
        // Shows how many units the bundle unlocks, which is the length of the returned array.
        TrySetText(initInfo.LabelUnitsCount, Shop.Instance.GetUnitsUnlockingByShopBundle(initInfo.BundleType).Length.ToString());

        var inApp = StoreService.Instance.GetInAppById(initInfo.Product);
        // Shows the price known at enable time; OnProductInfoReceived refreshes it later.
        UpdatePrice(inApp);
    }

    private void UpdatePrice(InApp iap)
    {
        initInfo.LabelButtonBuy.text = iap.PriceString;
    }

    private void TrySetText(TextV2 label, string text)
    {
        // Any label in InitInfo may be left unassigned; a null label is simply skipped.
        if (label == null)
            return;

        label.text = text;
    }

    public void Disabled()
    {
        Shop.Instance.ShopBundleBought -= ShopBundleBought;
        StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;
    }

    private void BuyClick()
    {
        // Clicks on a bundle that is already bought are ignored.
        if (Shop.Instance.IsShopBundleBought(initInfo.BundleType))
            return;

        StoreService.Instance.RequestPayment(initInfo.Product);
    }

    private void OnProductInfoReceived(InApp iap)
    {
        // Product info for other products is ignored.
        if (iap.ProductId != initInfo.Product)
            return;

        UpdatePrice(iap);
    }

    private void ShopBundleBought(Shop.ShopBundleType bundle, List<CreatureTemplate.CreatureType> unlockedUnits)
    {
        // Each controller reacts only to purchases of its own bundle type.
        if (bundle != initInfo.BundleType)
            return;

        var bundleInfo = Shop.Instance.GetShopBundleInfo(initInfo.BundleType);
        initInfo.ButtonBuy.gameObject.SetActive(false);

        // Coins and packs are animated only when their count is above zero.
        if (bundleInfo.Coins > 0)
        {
            int coins = bundleInfo.Coins;
            MenuManager.Instance.FlyingMoney.AnimateCoins(initInfo.CoinsStart.position, coins);
        }

        if (bundleInfo.Packs > 0)
        {
            int packs = bundleInfo.Packs;
            MenuManager.Instance.FlyingMoney.AnimatePacks(initInfo.PacksStart, packs);
        }

        PaintManager.Paint[] paints = Shop.Instance.GetPaintsUnlockingByShopBundle(initInfo.BundleType);
        if (paints.Length > 0)
        {
            // Paints fly toward the bus upgrade button image, skipping the delay and explosion.
            // The completion callback calls PaintManager's ResumeEventPaintsChanged.
            var options = FlyingMoney.Options.SkipDelay | FlyingMoney.Options.SkipExplosion;
            var sprites = new List<Sprite>();
            foreach (var paint in paints)
            {
                sprites.Add(MenuManager.Instance.FlyingMoney.PaintsHolder.GetSprite(PaintManager.SpriteName(paint)));
            }

            MenuManager.Instance.FlyingMoney.AnimateItems(
                initInfo.PaintsStart.position,
                MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image,
                sprites,
                () => { PaintManager.Instance.ResumeEventPaintsChanged(); },
                options);
        }
    }

    /// <summary>
    /// Per-view settings filled in the inspector. Product and BundleType also have setters so a
    /// view can choose them at runtime.
    /// </summary>
    [System.Serializable]
    public class InitInfo
    {
        [SerializeField] private ProductId product;
        [SerializeField] private Shop.ShopBundleType bundleType;
        [SerializeField] private Button buttonBuy;
        [SerializeField] private TextV2 labelButtonBuy;
        [SerializeField] private Transform coinsStart;
        [SerializeField] private Image packsStart;
        [SerializeField] private TextV2 labelCoins;
        [SerializeField] private TextV2 labelPacksCount;
        [SerializeField] private TextV2 labelDiscount;
        [SerializeField] private TextV2 labelUnitsCount;
        [SerializeField] private Transform paintsStart;

        public ProductId Product
        {
            get { return product; }
            set { product = value; }
        }

        public Shop.ShopBundleType BundleType
        {
            get { return bundleType; }
            set { bundleType = value; }
        }

        public Button ButtonBuy
        {
            get { return buttonBuy; }
        }

        public TextV2 LabelButtonBuy
        {
            get { return labelButtonBuy; }
        }

        public Transform CoinsStart
        {
            get { return coinsStart; }
        }

        public Image PacksStart
        {
            get { return packsStart; }
        }

        public TextV2 LabelCoins
        {
            get { return labelCoins; }
        }

        public TextV2 LabelPacksCount
        {
            get { return labelPacksCount; }
        }

        public TextV2 LabelDiscount
        {
            get { return labelDiscount; }
        }

        public TextV2 LabelUnitsCount
        {
            get { return labelUnitsCount; }
        }

        public Transform PaintsStart
        {
            get { return paintsStart; }
        }
    }
}
