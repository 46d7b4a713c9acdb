/*
 * Shows one time box in the player menu, with its decorations and its reward. Init picks the
 * decorations from the box's Index: a hue shader on even indices, an alternating pin sprite with a
 * random horizontal jitter, an open-box sprite looked up by name and a random bottom sticker. Init
 * then calls Refresh, which fills the reward panel and switches the box section by the box's
 * state. Clicking claim first fades out white copies of both stickers, then hands over to the base
 * claim handling.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TimeBoxesMenuPanel : BaseTimeBoxesMenuPanel
{
    [SerializeField]
    private TextV2          textReward;
    [SerializeField]
    private PrefabInstance  rewardPanelInstance;

    [SerializeField]
    private Image           imagePin;
    [SerializeField]
    private SpriteHolder    spriteHolderPins;


    [SerializeField]
    private Image           imageBoxOpen;
    [SerializeField]
    private SpriteHolder    spriteHolderOpenBoxes;

    [SerializeField]
    private Image           imageStickerTop;
    [SerializeField]
    private Image           imageStickerBottom;
    [SerializeField]
    private SpriteHolder    spriteHolderStickerBottom;

    [SerializeField]
    private SectionSelector boxSections;


    [SerializeField]
    private Animator                        animatorBoxOpening;
    [SerializeField]
    private List<RuntimeAnimatorController> boxOpeningAnimators;

    [SerializeField]
    private Material        materialBlink;
    /// <summary>
    /// Resolves the RewardPanel from the prefab instance on first access and caches it in
    /// rewardPanel for later reads.
    /// </summary>
    private RewardPanel     RewardPanel => rewardPanel ?? (rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>());
    private RewardPanel     rewardPanel;

    /// <summary>
    /// Shader property ID for "_LerpColor", cached once in Awake and used by Blink.
    /// </summary>
    private int             idLerpColor;


    protected override void Awake()
    {
        base.Awake();

        idLerpColor = Shader.PropertyToID("_LerpColor");
        textReward.text = LocalizationManager.Instance.Get("quest.reward");
    }

    public override void Init(TimeBoxInfo boxInfo, int index)
    {
        base.Init(boxInfo, index);

        InitStickerHue();

        InitPinImage();
        InitBoxImage();

        imageStickerBottom.sprite = spriteHolderStickerBottom.GetRandomSprite();

        Refresh();
    }

    private void InitStickerHue()
    {
        // Even indices (0, 2, …) get the hue shift on both stickers, and odd indices get none.
        bool enabled = Index % 2 == 0;
        imageStickerTop.GetComponent<HueShader>().enabled = enabled;
        imageStickerBottom.GetComponent<HueShader>().enabled = enabled;
    }

    private void InitPinImage()
    {
        // Index % 2 alternates between the first two pin sprites, so spriteHolderPins needs at
        // least two entries.
        imagePin.sprite = spriteHolderPins[Index % 2];
        // The integer Random.Range excludes its upper bound, so the pin shifts between -5 and 5
        // units.
        imagePin.rectTransform.SetAnchoredPosX(UnityEngine.Random.Range(-5, 6));
    }

    private void InitBoxImage()
    {
        // The sprite name comes from the index, so Index 3 looks up "boxopen_3".
        string spriteName = string.Format("boxopen_{0}", Index);
        imageBoxOpen.sprite = spriteHolderOpenBoxes.GetSprite(spriteName);

        // The image is resized to the new sprite's native size, because box sprites can differ in
        // size.
        imageBoxOpen.SetNativeSize();
    }

    public override void Refresh()
    {
        base.Refresh();

        // The reward panel is reset and then filled from the current BoxInfo on every Refresh,
        // including the first one from Init.
        RewardPanel.Reset();

        RewardPanel.Set(BoxInfo.Reward, false, false);

        // ReadyToClaim shows section 0. Opening shows section 1 for indices 0 and 1, and section 2
        // otherwise. Any other state leaves the section as it was.
        if (BoxInfo.State == TimeBoxes.BoxState.ReadyToClaim)
        {
            boxSections.ActiveSectionIndex = 0;

        }
        else if (BoxInfo.State == TimeBoxes.BoxState.Opening)
        {
            boxSections.ActiveSectionIndex = Index < 2 ? 1 : 2;
            // Only indices 0 and 1 get an opening animator, taken from boxOpeningAnimators by
            // index, so that list needs at least two entries.
            if (Index < 2)
                animatorBoxOpening.runtimeAnimatorController = boxOpeningAnimators[Index];
        }
    }

    protected override void OnButtonClaimClicked()
    {
        Blink();

        base.OnButtonClaimClicked();
    }

    public override void AnimateFlyingReward(QuestReward reward)
    {
        base.AnimateFlyingReward(reward);
        // Reads the cached field, not the lazy property, so it relies on Refresh, run from Init,
        // having already resolved the panel.
        rewardPanel.AnimateFlyingReward(reward, null, true);
    }

    private void Blink()
    {
        // Each sticker is cloned under the same parent as the last sibling, so the copy draws over
        // the original.
        Image topCopy = Instantiate(imageStickerTop);
        topCopy.transform.SetParent(imageStickerTop.transform.parent, false);
        topCopy.transform.SetAsLastSibling();

        Image bottomCopy = Instantiate(imageStickerBottom);
        bottomCopy.transform.SetParent(imageStickerBottom.transform.parent, false);
        bottomCopy.transform.SetAsLastSibling();

        // Both copies share the serialized blink material, and its lerp colour is set to white for
        // the flash.
        topCopy.material = materialBlink;
        bottomCopy.material = materialBlink;

        materialBlink.SetColor(idLerpColor, Color.white);

        // Both copies fade to alpha 0 over 1.3 s in parallel, because the second tween is inserted
        // at time 0. They are destroyed when the sequence completes.
        DOTween.Sequence().Append(
            topCopy.DOColor(new Color32(255, 255, 255, 0), 1.3f)).Insert(
            0f, bottomCopy.DOColor(new Color32(255, 255, 255, 0), 1.3f)).OnComplete(() =>
        {
            Destroy(topCopy.gameObject);
            Destroy(bottomCopy.gameObject);
        });
    }
}
