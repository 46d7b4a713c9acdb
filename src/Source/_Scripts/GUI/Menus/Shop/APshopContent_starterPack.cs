/*
 * Starter pack shop content that fills its title, skin, unit and sale labels with localized texts
 * each time it is enabled.
 */
using UnityEngine;

public class APshopContent_starterPack : AssistantPackShopContent
{
    [SerializeField] private TextV2 title;
    [SerializeField] private TextV2 skinLabel;
    [SerializeField] private TextV2 unitLabel;
    [SerializeField] private TextV2 saleLabel;

    protected override void OnEnable()
    {
        // Base OnEnable runs first, and the labels are filled afterwards.
        base.OnEnable();
        
        title.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.title");
        skinLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.skinText");
        unitLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.unitText");
        saleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.saleLabel");
    }
}
