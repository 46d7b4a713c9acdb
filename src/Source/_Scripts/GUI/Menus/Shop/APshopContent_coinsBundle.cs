/*
 * Coins bundle shop content whose bundle is chosen at runtime. Awake takes the shop's active
 * bundle, finds its product id, builds and initializes the controller, and picks the artwork
 * section from the bundle info. The last-chance label stays hidden until the timer raises
 * SetAsBundleEnded.
 */
using System.Linq;
using UnityEngine;

public class APshopContent_coinsBundle : AssistantPackShopContent
{
    [SerializeField] private TextV2 labelTitle;
    [SerializeField] private TextV2 labelDescription;
    [SerializeField] private SectionSelector sectionSelector;
    [SerializeField] private TextV2 labelOnlyNow;
    [SerializeField] private ShopBundleTimer timer;
    [SerializeField] private TextV2 labelLastChance;

    protected override void Awake()
    {
        ContentController = new APshopContentController();

        InitInfo.BundleType = Shop.Instance.ActiveShopBundle;
        // Reverse lookup: takes the first entry whose value is the bundle. If no entry matches,
        // FirstOrDefault yields a default pair and Key is the default ProductId.
        InitInfo.Product = Billing.InAppShopBundle.BundlesProductIds.FirstOrDefault(c => c.Value == InitInfo.BundleType).Key;

        ContentController.Init(InitInfo);

        var si = Shop.Instance.GetShopBundleInfo(InitInfo.BundleType);
        // The bundle info's Image value is used directly as the section index.
        sectionSelector.ActiveSectionIndex = si.Image;
        
        labelLastChance.gameObject.SetActive(false);
        timer.EmptyText = true;
        timer.SetAsBundleEnded += () => { labelLastChance.gameObject.SetActive(true);}; 
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.coinsBundle.title");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.coinsBundle.description");
        labelOnlyNow.text = LocalizationManager.Instance.Get("gui.menu.shop.content.onlyNow");
        labelLastChance.text = LocalizationManager.Instance.Get("gui.menu.shop.content.timer.lastChance");
    }
}
