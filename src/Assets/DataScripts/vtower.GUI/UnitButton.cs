/*
 * Draws one unit's button in a unit list: its icon, background shade, price, notification,
 * level-up and lock markers, an optional pulsing glow, and tutorial balloons. Init stores the unit
 * id, display mode, background shade and balloon parent, caches the unit's cost, and calls
 * Refresh. Refresh picks one of three layouts by ButtonType. Each layout sets the icon, background
 * and every marker, so a later Refresh fully replaces the previous look. Clicks are passed on
 * through Clicked with the button itself as the argument.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitButton : MonoBehaviour
{
    private const int Width = 48;

    /// <summary>
    /// Selects the layout that Refresh applies. Simple and Cost share the unlocked layout and
    /// differ only in the price text and the level-up mark.
    /// </summary>
    public enum ButtonType
    {
        Simple,

        Cost,

        AvailableToHire,

        // Юнит выключен из-за ранга.
        LockedByRank
    }

    /// <summary>
    /// Cast to int as the background section index, so the order must match selectorBackground's
    /// sections: Light 0, Medium 1, Dark 2.
    /// </summary>
    public enum BackgroundType
    {
        Light,
        Medium,
        Dark
    }

    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action<UnitButton> Clicked = a => { };

    [SerializeField]
    private UnityEngine.UI.Button button;

    [SerializeField]
    private Image mainIcon;

    [SerializeField]
    private TextV2 textCost;

    [SerializeField]
    private RectTransform movablePart;

    [SerializeField]
    private SpriteHolder spriteHolderUnits;

    [SerializeField]
    private SpriteHolder spriteHolderBattleItems;

    [SerializeField]
    private Image imageNotification;

    [SerializeField]
    private Image imageLevelUp;

    [SerializeField]
    private SectionSelector selectorBackground;

    [SerializeField]
    private MaterialGroupReplacer materialGroupReplacerGrayscaleBackground;

    [SerializeField]
    private MaterialGroupReplacer materialGroupReplacerGrayscaleMainIcon;

    [SerializeField]
    private Image imageGlow;

    [SerializeField]
    private OfferIndicator indicator;

    [SerializeField]
    private Transform lockIcon;

    /// <summary>
    /// The running glow tween, kept so it can be stopped when the glow is switched off or the
    /// button is destroyed.
    /// </summary>
    private Tweener tweenerGlow;
    private BackgroundType backgroundType;
    private BalloonMessage tutorialBuyMessage;
    private BalloonMessage tutorialUpgradeMessage;
    private Transform balloonParent;
    /// <summary>
    /// Set only in Init, so a price change after Init does not show until Init runs again.
    /// </summary>
    private CreatureTemplate.CostInfo cost;

    public CreatureTemplate.CreatureType UnitId { get; private set; }
    public ButtonType CurrentButtonType { get; private set; }

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
        // Иначе чтобы все выглядело нормально - надо расставлять по местам весь контент,
        // это не очень удобно.
        imageGlow.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Stops the endlessly looping glow tween together with the button.
        if (tweenerGlow != null)
        {
            tweenerGlow.Kill();
        }
    }

    public void Init(CreatureTemplate.CreatureType id, ButtonType type, UnitButton.BackgroundType backgroundType, Transform balloonParent = null, bool needShowDiscountInfo = true)
    {
        UnitId = id;
        CurrentButtonType = type;
        this.backgroundType = backgroundType;
        this.balloonParent = balloonParent;
        cost = UnitsManager.Instance.GetUnitCost(id);
        // With needShowDiscountInfo false, the offer indicator is left uninitialized.
        if (needShowDiscountInfo)
            indicator.Init(id);
        Refresh();
    }

    private BalloonMessage TutorialBalloonSpawner(string localizationKey)
    {
        var text = LocalizationManager.Instance.Get(localizationKey);
        // Anchors the balloon to the balloonParent given to Init.
        BalloonMessage balloonMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, balloonParent, Corners.CornerType.bottom, true, 0f);
        return balloonMessage;
    }

    public void CheckTutorialBuyBalloon(bool needBalloon)
    {
        // The field is passed by reference so CheckBalloon can store or clear the balloon it
        // manages; the lambda hands the spawning over to it.
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref tutorialBuyMessage,
            () => TutorialBalloonSpawner("gui.balloon.buyUnitTutorial.btn.unit"));
    }

    public void CheckTutorialUpgradeBalloon(bool needBalloon)
    {
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref tutorialUpgradeMessage,
            () => TutorialBalloonSpawner("gui.balloon.upgradetutorial.btn.unit"));
    }

    private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
    {
        // People take their sprite from the unit set and everything else from the battle item set;
        // both sets are keyed by the enum name.
        if (UnitsManager.IsHumanPerson(unitId))
            return spriteHolderUnits.GetSprite(unitId.ToString());
        return spriteHolderBattleItems.GetSprite(unitId.ToString());
    }

    public void Refresh()
    {
        switch (CurrentButtonType)
        {
            case ButtonType.AvailableToHire:
                RefreshAsAvailableToHire();
                break;
            case ButtonType.LockedByRank:
                RefreshAsLockedByRank();
                break;
            case ButtonType.Simple:
            case ButtonType.Cost:
                RefreshAsUnlocked();
                break;
            // A new ButtonType must be added to this switch, otherwise Refresh throws with the
            // value's name.
            default:
                throw new Exception(CurrentButtonType.ToString());
        }
    }

    /// <summary>
    /// Not hired yet: normal background and grey icon, with a notification mark when the unit can
    /// be bought for in-game currency right now; no price, level-up or lock is shown.
    /// </summary>
    private void RefreshAsAvailableToHire()
    {
        SetupUnitIcon();
        materialGroupReplacerGrayscaleBackground.enabled = false;
        materialGroupReplacerGrayscaleMainIcon.enabled = true;
        selectorBackground.ActiveSectionIndex = (int)backgroundType;
        imageNotification.gameObject.SetActive(UnitsManager.Instance.CanBuyUnitForInGameCurrencyNow(UnitId));
        imageLevelUp.gameObject.SetActive(false);
        textCost.gameObject.SetActive(false);
        lockIcon.gameObject.SetActive(false);
    }
    /// <summary>
    /// Locked by rank: both the background and the icon are grey, and the lock is shown.
    /// </summary>
    private void RefreshAsLockedByRank()
    {
        SetupUnitIcon();
        materialGroupReplacerGrayscaleBackground.enabled = true;
        materialGroupReplacerGrayscaleMainIcon.enabled = true;
        selectorBackground.ActiveSectionIndex = (int)backgroundType;
        imageNotification.gameObject.SetActive(false);
        imageLevelUp.gameObject.SetActive(false);
        textCost.gameObject.SetActive(false);
        lockIcon.gameObject.SetActive(true);
    }
    /// <summary>
    /// Unlocked: full colors, with the level-up mark and the price decided by the mode.
    /// </summary>
    private void RefreshAsUnlocked()
    {
        SetupUnitIcon();
        materialGroupReplacerGrayscaleBackground.enabled = false;
        materialGroupReplacerGrayscaleMainIcon.enabled = false;
        selectorBackground.ActiveSectionIndex = (int)backgroundType;
        imageNotification.gameObject.SetActive(false);
        RefreshImageLevelUpAsUnlocked();
        RefreshTextCostAsUnlocked();
        lockIcon.gameObject.SetActive(false);
    }
    private void RefreshImageLevelUpAsUnlocked()
    {
        // Only Cost mode can show the level-up mark, and only when the unit can be upgraded.
        if (CurrentButtonType == ButtonType.Cost)
        {
            imageLevelUp.gameObject.SetActive(UnitsManager.Instance.CanUpgradeHumanUnit(UnitId));
        }
        else
        {
            imageLevelUp.gameObject.SetActive(false);
        }
    }
    private void RefreshTextCostAsUnlocked()
    {
        if (CurrentButtonType == ButtonType.Simple)
        {
            textCost.gameObject.SetActive(false);
        }
        else
        {
            textCost.gameObject.SetActive(true);
            textCost.text = cost.Amount.ToString();
            // The price color comes from a table keyed by the cost's resource.
            textCost.color = Colors.ActiveBattleButtonColors[cost.Resource];
        }
    }

    private void SetupUnitIcon()
    {
        mainIcon.gameObject.SetActive(true);
        mainIcon.sprite = GetSprite(UnitId);
        mainIcon.SetNativeSize();
    }

    private void OnButtonClicked()
    {
        Clicked(this);
    }

    public void SetGlowEnabled(bool isEnabled)
    {
        // Returns early when the glow is already in the requested state, so repeated calls neither
        // stack tweens nor reach Kill without a tween.
        if (imageGlow.gameObject.activeSelf == isEnabled)
            return;
        imageGlow.gameObject.SetActive(isEnabled);
        // Resets alpha to full, since a killed fade can leave it anywhere between 0.3 and 1.
        imageGlow.color = Color.white;
        if (isEnabled)
        {
            // Fades alpha from 1 to 0.3 over one second and back again, repeating forever (-1
            // loops, yoyo).
            tweenerGlow = imageGlow.DOFade(0.3f, 1).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            tweenerGlow.Kill();
            tweenerGlow = null;
        }
    }
}
