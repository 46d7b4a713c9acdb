/*
 * Circus bundle shop content. On enable it fills its four labels with localized texts. When
 * preparing to hide, it fades the lighting group out over 0.4 s after the base class's own
 * preparation.
 */
using DG.Tweening;
using UnityEngine;

public class APshopContent_circusShopBundle : AssistantPackShopContent
{
    [SerializeField] private TextV2 labelTitle;
    [SerializeField] private TextV2 labelDescription;
    [SerializeField] private TextV2 labelUnits;
    [SerializeField] private TextV2 labelSkin;
    [SerializeField] private CanvasGroup lighting;

    protected override void OnEnable()
    {
        base.OnEnable();
        
        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.title");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.description");
        labelUnits.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.unitsWord");
        labelSkin.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.skinText");
    }

    public override void PrepareToHide()
    {
        base.PrepareToHide();
        
        // DOFade starts a tween and returns at once, so PrepareToHide does not wait for the fade
        // to finish.
        lighting.DOFade(0f, 0.40f);
    }
}
