/*
 * SWAT bundle shop content. It fills its title, description and units labels on enable and fades
 * its lighting group out when preparing to hide.
 */
using DG.Tweening;
using UnityEngine;

public class APshopContent_swatShopBundle : AssistantPackShopContent
{
    [SerializeField] private TextV2 labelTitle;
    [SerializeField] private TextV2 labelDescription;
    [SerializeField] private TextV2 labelUnits;
    [SerializeField] private CanvasGroup lighting;

    protected override void OnEnable()
    {
        base.OnEnable();
        
        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.title");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.description");
        labelUnits.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.unitsWord");
    }

    public override void PrepareToHide()
    {
        base.PrepareToHide();
        
        // A 0.4 s fade to transparent that runs alongside the base hide preparation.
        lighting.DOFade(0f, 0.40f);
    }
}
