/*
 * Fills one parameter row with an icon, a caption, the current value and a signed change, and can
 * animate that change merging into the current value. The row can show a unit upgrade, a battle
 * item upgrade, a plain item stat or a bus feature. Each Init overload records its kind in
 * CurrentPanelType and the matching type property, sets caption and icon, writes the current
 * value, and passes the difference to SetNextValueText, which picks the sign format and the green
 * or red color. Awake builds a per-panel material that AnimateUpgrade puts on the icon during its
 * fade, and OnDestroy destroys it. Repainted Zombiepedia icons are cached in a static dictionary
 * shared by all panels until DisposeRepaintedSprites drops it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnitParamPanel : MonoBehaviour
{
	public enum PanelType
	{
		UnitOrBattleItemParam,
		UnitUpgradableParam,
		BattleItemUpgradableParam,
		BuffParam,
		BusParam
	}
	/// <summary>
	/// Each value needs a case in SetIconSprite(ParamType) and GetParamValue, or those methods
	/// throw. Damage has a case in neither, so Init(creature, ParamType.Damage) throws.
	/// </summary>
	public enum ParamType
	{
		PrepareTime,
		Damage,
		Radius,
        Duration
    }
	
    /// <summary>
    /// Written by SetTextColor, but GetTextColor reads back only Green and Red, so both dark gray
    /// variants come back as White.
    /// </summary>
    public enum TextColor
    {
        White,
        Green,
        Red,
        DarkGrayYelow,
        DarkGrayLightYellow
    }
    
    /// <summary>
    /// GetTextColor compares against these colors by exact equality, so a text tinted any other way
    /// reads back as White.
    /// </summary>
    private static readonly Color ColorWhite = new Color32(0xCC, 0xCF, 0xCE, 0xff);
    private static readonly Color ColorGreen = new Color32(121, 207, 0, 255);
	private static readonly Color ColorRed = new Color(1.0f, 0.08f, 0.25f, 1.0f);
    private static readonly Color ColorOutlineBright = new Color32(0x49, 0x52, 0x4f, 0x80);
    public static readonly Color ColorDarkGray = new Color32(0x4c, 0x53, 0x4c, 0xFF);
    public static readonly Color ColorOutlineYellow = new Color32(215, 197, 120, 255);
    public static readonly Color ColorOutlineYellowLight = new Color32(183, 176, 148, 255);

    [SerializeField] private TextV2 caption;
	[SerializeField] private TextV2 currentValue;
    [SerializeField] private TextV2 nextValue;
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder charIconsHolder;
    [SerializeField] private Shader shaderLerpColor;

    private int finalValue;

    public PanelType CurrentPanelType { get; private set; }
	public ParamType UnitOrBattleItemParamType { get; private set; }
	public UnitUpgradeManager.UpgradeType UnitUpgradeType { get; private set; }
	public BattleItemUpgradeManager.UpgradeType BattleItemUpgradeType { get; private set; }
	/// <summary>
	/// Set only by SetNextValueText, true when the change was non-zero. Init(creature, ParamType)
	/// and InitZombiepedia clear the text but leave this flag at its previous value.
	/// </summary>
	public bool HaveNextLevelText { get; private set; }

	public TextColor NextValueColor
	{
		get
		{
			return GetTextColor(nextValue.color);
		}
	}

	/// <summary>
	/// The setter changes both the fill and the outline through SetTextColor. The getter maps back
	/// through GetTextColor, so setting DarkGrayYelow then reading gives White.
	/// </summary>
	public TextColor CurrentValueColor
	{
		get
		{
			return GetTextColor(currentValue.color);
		}

		set
		{
			SetTextColor(currentValue, value);
		}
	}

    /// <summary>
    /// Works on anchoredPosition, so the offset is relative to the text's anchors, not a world or
    /// local position.
    /// </summary>
    public Vector2 CurrentValueOffset
    {
        get
        {
            return currentValue.rectTransform.anchoredPosition;
        }

        set
        {
            currentValue.rectTransform.anchoredPosition = value;
        }
    }

    /// <summary>
    /// Each panel has its own instance, created in Awake from shaderLerpColor. AnimateUpgrade
    /// animates its _LerpColor while it sits on the icon.
    /// </summary>
    private Material materialWhite;
    private int idLerpColor;

    /// <summary>
    /// Uses exact color equality. A text set to White, DarkGrayYelow or DarkGrayLightYellow, or to
    /// any untracked color, returns White.
    /// </summary>
    private static TextColor GetTextColor(Color color)
	{
		if (color == ColorGreen)
		{
			return TextColor.Green;
		}
		if (color == ColorRed)
		{
			return TextColor.Red;
		}
		return TextColor.White;
	}

    /// <summary>
    /// Drops the shared cache of repainted icons. The next SetZombiepediaIcon call starts a new
    /// dictionary and repaints each icon again.
    /// </summary>
    public static void DisposeRepaintedSprites()
    {
        zombiepediaRepaintedSprites = null;
    }

    /// <summary>
    /// The material has to exist before AnimateUpgrade runs, and the property id is looked up once
    /// here and reused for every SetColor call.
    /// </summary>
    private void Awake()
    {
        materialWhite = new Material(shaderLerpColor);
        idLerpColor = Shader.PropertyToID("_LerpColor");
    }

    private void OnDestroy()
    {
        Destroy(materialWhite);
    }

    /// <summary>
    /// Keyed by upgrade icon sprite name and static, so every panel reuses the same repainted
    /// sprite for a given icon.
    /// </summary>
    private static Dictionary<string, Sprite> zombiepediaRepaintedSprites;

    /// <summary>
    /// Shows a human unit's rank for one upgrade and the change the reserved items would bring.
    /// Example: rank 3 and reserved total 5 give current "3" and next "+2", green when bigger is
    /// better. Without reservedItems the change is 0 and no next text appears.
    /// </summary>
    public void Init(CreatureTemplate creature, UnitUpgradeManager.UpgradeType upgradeType, UnitReservedItems reservedItems = null)
    {
        CurrentPanelType = PanelType.UnitUpgradableParam;
        this.UnitUpgradeType = upgradeType;

        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + upgradeType.ToString());
        SetIconSprite(upgradeType);

        int oldRankValue = UnitUpgradeManager.Instance.GetRankValue(creature, upgradeType);

        // Only human units are accepted; any other id throws after the rank lookup above has run.
        if (!UnitsManager.IsHumanPerson(creature.UnitId)) 
            throw new System.InvalidOperationException("must be human: " + creature.UnitId);

        int newRankValue = reservedItems != null ? reservedItems.GetRankAndItemsValue(creature, upgradeType) : oldRankValue;

        int addedValue = newRankValue - oldRankValue;

        SetTextColor(currentValue, TextColor.White);
        // A rank of 0 is shown as "-" rather than "0".
        SetCurrentValueText(oldRankValue == 0 ? "-" : oldRankValue.ToString());
        SetNextValueText(addedValue, UnitUpgradeManager.UpgradeTypeBiggerIsBetter(upgradeType));
    }

    /// <summary>
    /// Shows only the current value, in the given color, aligned bottom-left and with a repainted
    /// icon. Caption and next value stay empty. When ignoreBaseValue is true, the fixed 12 is shown
    /// instead of the creature's rank.
    /// </summary>
    public void InitZombiepedia(CreatureTemplate creature, TextColor color, UnitUpgradeManager.UpgradeType upgradeType, bool ignoreBaseValue)
    {
        CurrentPanelType = PanelType.UnitUpgradableParam;
        this.UnitUpgradeType = upgradeType;

        caption.text = string.Empty;
        nextValue.text = string.Empty;
        SetZombiepediaIcon(upgradeType);

        int oldRankValue = 12;
        if (!ignoreBaseValue)
        {
            oldRankValue = UnitUpgradeManager.Instance.GetRankValue(creature, upgradeType);
        }

        SetTextColor(currentValue, color);
        SetCurrentValueText(oldRankValue.ToString());
        // This must come after SetCurrentValueText, which would otherwise reset the alignment to
        // MiddleCenter.
        currentValue.alignment = TextAnchor.LowerLeft;
    }

    /// <summary>
    /// Same flow as the unit upgrade row, but with float values keyed by the item's id. When
    /// showNextValue is false the change is 0 and no next text is shown, and a current value of 0
    /// is shown as "-".
    /// </summary>
    public void Init(CreatureTemplate creature, BattleItemUpgradeManager.UpgradeType upgradeType, bool showNextValue)
    {
        CurrentPanelType = PanelType.BattleItemUpgradableParam;
        this.BattleItemUpgradeType = upgradeType;

        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + upgradeType.ToString());
        SetIconSprite(creature.UnitId, upgradeType);

        float oldRankValue = BattleItemUpgradeManager.Instance.GetParameterValue(creature.UnitId, upgradeType);
        float newRankValue = showNextValue ? BattleItemUpgradeManager.Instance.GetNextParameterValue(creature.UnitId, upgradeType) : oldRankValue;

        float addedValue = newRankValue - oldRankValue;
        SetTextColor(currentValue, TextColor.White);
        SetCurrentValueText(oldRankValue == 0 ? "-" : oldRankValue.ToString());
        SetNextValueText(addedValue, BattleItemUpgradeManager.UpgradeTypeBiggerIsBetter(upgradeType));
    }

    /// <summary>
    /// Resets the alignment on every call, so a bottom-left alignment left by InitZombiepedia is
    /// undone by any later Init on the same panel.
    /// </summary>
    private void SetCurrentValueText(string text, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        currentValue.text = text;
        currentValue.alignment = alignment;
    }

    /// <summary>
    /// Shows a fixed item or unit stat with no change. The next value is cleared and set to white.
    /// </summary>
    public void Init(CreatureTemplate creature, ParamType paramType)
	{
		CurrentPanelType = PanelType.UnitOrBattleItemParam;
		UnitOrBattleItemParamType = paramType;

		caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + paramType.ToString());
		SetIconSprite(paramType);
		SetTextColor(currentValue, TextColor.White);
        SetCurrentValueText(GetParamValue(creature, paramType));
        SetTextColor(nextValue, TextColor.White);
		nextValue.text = string.Empty;
	}

    /// <summary>
    /// Chooses an icon and a value source per bus feature, then compares two levels of it. Any
    /// feature not listed throws. Shield compares Current with Current, so its change is always 0
    /// and it never shows a next value.
    /// </summary>
    public void Init(BusManager.Feature busUpgrade)
    {
        CurrentPanelType = PanelType.BusParam;
        caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade.bus." + busUpgrade.ToString());

        string spriteName;
        BusManager.FeatureSource source;
        BusManager.FeatureLevel valueLevel1 = BusManager.FeatureLevel.Current;
        BusManager.FeatureLevel valueLevel2 = BusManager.FeatureLevel.Next;

        switch (busUpgrade)
        {
            case BusManager.Feature.Damage:
                spriteName = "icon_ranged";
                source = BusManager.FeatureSource.BusLevel;
                break;
            case BusManager.Feature.Durability:
                spriteName = "icon_health";
                source = BusManager.FeatureSource.BusLevel;
                break;
            case BusManager.Feature.Slots:
                spriteName = "icon_slots";
                source = BusManager.FeatureSource.BusLevel;
                break;
            case BusManager.Feature.Shield:
                spriteName = "icon_shield";
                source = BusManager.FeatureSource.PlacedParts;
                valueLevel2 = BusManager.FeatureLevel.Current;
                break;
            default:
                throw new System.Exception("Unexpected bus upgrade: " + busUpgrade.ToString());
        }

        // At max bus level, Next is replaced with Current, so every feature shows a change of 0
        // and no next text.
        if (BusManager.Instance.MaxLevelReached && valueLevel2 == BusManager.FeatureLevel.Next)
        {
            valueLevel2 = BusManager.FeatureLevel.Current;
        }

        icon.sprite = charIconsHolder.GetSprite(spriteName);

        var oldValue = BusManager.Instance.GetFeatureValue(busUpgrade, source, valueLevel1);
        var newValue = BusManager.Instance.GetFeatureValue(busUpgrade, source, valueLevel2);
        var addedValue = newValue - oldValue;

        SetTextColor(currentValue, TextColor.White);
        SetCurrentValueText(oldValue == 0 ? "-" : oldValue.ToString());
        // Bigger is always treated as better for bus features, so a rise shows green and a drop
        // shows red.
        SetNextValueText(addedValue, true);
    }

    /// <summary>
    /// Sets the signed change text and its color, or clears both when the change is 0. The format
    /// always shows a sign and at most one decimal: 2 becomes "+2" and -0.5 becomes "-0.5".
    /// </summary>
    private void SetNextValueText(float addedValue, bool biggerIsBetter)
    {
        string nextValueText;
        if (addedValue != 0)
        {
            HaveNextLevelText = true;
            nextValueText = string.Format("{0:+0.#;-0.#}", addedValue);
            // When smaller is better, a drop counts as good. For example, -2 with biggerIsBetter
            // false is shown green.
            bool addedValueIsPositive = biggerIsBetter ? addedValue > 0 : addedValue < 0;
            SetTextColor(nextValue, addedValueIsPositive ? TextColor.Green : TextColor.Red);
        }
        else
        {
            HaveNextLevelText = false;
            nextValueText = string.Empty;
            SetTextColor(nextValue, TextColor.White);
        }

        nextValue.text = nextValueText;
    }

    /// <summary>
    /// Returns display text for a stat. PrepareTime is formatted from the creature's cooldown, and
    /// Radius and Duration exist only for the item ids listed. The medkit radius and the molotov
    /// duration are fixed literals, not read from the creature. Any other combination falls through
    /// to the throw, for example Radius for any other creature, or Damage.
    /// </summary>
    private string GetParamValue(CreatureTemplate creature, ParamType paramType)
    {
        switch (paramType)
        {
            case ParamType.PrepareTime:
                return TimeUtils.GetDurationTextTotalSeconds(creature.Cooldown);
            case ParamType.Radius:
                switch(creature.UnitId)
                {
                    case CreatureTemplate.CreatureType.item_molotov:
                        return creature.AoeRadius.ToString();
                    case CreatureTemplate.CreatureType.item_medkit:
                        return 65f.ToString();
                }
                break;
            case ParamType.Duration:
                switch (creature.UnitId)
                {
                    case CreatureTemplate.CreatureType.item_molotov:
                        return 3f.ToString();
                }
                break;
        }
        throw new System.InvalidOperationException(creature.UnitId + " " + paramType);
    }

    /// <summary>
    /// Repaints each icon at most once and reuses the cached sprite afterwards. The dictionary is
    /// created lazily, so this still works after DisposeRepaintedSprites has set it to null.
    /// </summary>
    private void SetZombiepediaIcon(UnitUpgradeManager.UpgradeType upgradeType)
    {
        var upgradeIconName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        if (zombiepediaRepaintedSprites == null)
        {
            zombiepediaRepaintedSprites = new Dictionary<string, Sprite>();
        }

        if (!zombiepediaRepaintedSprites.ContainsKey(upgradeIconName))
        {
            var sprite = charIconsHolder.GetSprite(upgradeIconName);
            zombiepediaRepaintedSprites[upgradeIconName] = RepaintableAnimation.Repaint(Colors.ZombiepediaUnitParamsRepaint, sprite, new Vector2(0, 1));
        }


        icon.sprite = zombiepediaRepaintedSprites[upgradeIconName];
    }

    private void SetIconSprite(UnitUpgradeManager.UpgradeType upgradeType)
    {
        var upgradeIconName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        icon.sprite = charIconsHolder.GetSprite(upgradeIconName);
    }

	/// <summary>
	/// Several upgrade types share one icon, for example HitPoints and Healing. Any type not listed
	/// throws a UnityException.
	/// </summary>
	private void SetIconSprite(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType upgradeType)
    {
		string spriteName;
        switch (upgradeType)
        {
            case BattleItemUpgradeManager.UpgradeType.HitPoints:
                spriteName = "icon_health";
                break;
			case BattleItemUpgradeManager.UpgradeType.Healing:
                spriteName = "icon_health";
                break;
            case BattleItemUpgradeManager.UpgradeType.SpawnSpeed:
                spriteName = "icon_preparetime";
                break;
            case BattleItemUpgradeManager.UpgradeType.Damage:
                spriteName = "icon_damage";
                break;
            case BattleItemUpgradeManager.UpgradeType.FireDamage:
                spriteName = "icon_firedamage";
                break;
            case BattleItemUpgradeManager.UpgradeType.Explosive:
                spriteName = "icon_explosive";
                break;
            case BattleItemUpgradeManager.UpgradeType.Duration:
                spriteName = "icon_preparetime";
                break;
            default:
                throw new UnityException(upgradeType.ToString());
		}
		icon.sprite = charIconsHolder.GetSprite(spriteName);
	}

	/// <summary>
	/// Duration reuses the prepare-time icon. Damage and any other unlisted type throw.
	/// </summary>
	private void SetIconSprite(ParamType paramType)
	{
		string spriteName;
		switch (paramType)
		{
		case ParamType.PrepareTime:
			spriteName = "icon_preparetime";
			break;
		case ParamType.Radius:
			spriteName = "icon_radius";
			break;
		case ParamType.Duration:
			spriteName = "icon_preparetime";
			break;
		default:
			throw new UnityException(paramType.ToString());
		}
		icon.sprite = charIconsHolder.GetSprite(spriteName);
	}

	/// <summary>
	/// Sets both the fill color and the OutlineV2 effect color. The text must carry an OutlineV2
	/// component for any case to work.
	/// </summary>
	private void SetTextColor(TextV2 text, TextColor color)
	{
		switch (color)
		{
		case TextColor.Green:
			text.color = ColorGreen;
            text.GetComponent<OutlineV2>().EffectColor = ColorOutlineBright;
			break;
		case TextColor.Red:
			text.color = ColorRed;
            text.GetComponent<OutlineV2>().EffectColor = ColorOutlineBright;
            break;
        case TextColor.DarkGrayYelow:
            text.color = ColorDarkGray;
            text.GetComponent<OutlineV2>().EffectColor = ColorOutlineYellow;
            break;
        case TextColor.DarkGrayLightYellow:
            text.color = ColorDarkGray;
            text.GetComponent<OutlineV2>().EffectColor = ColorOutlineYellowLight;
            break;
        default:
            text.color = ColorWhite;
            text.GetComponent<OutlineV2>().EffectColor = ColorOutlineBright;
            break;
		}
	}

    /// <summary>
    /// Flies the change text onto the current value, then flashes the icon white and fades it out.
    /// After that it restores the icon material and calls onComplete. If there is no change text,
    /// onComplete is called at once, before this method returns. The current value text is not
    /// changed here, so the caller must write the new value.
    /// </summary>
    public void AnimateUpgrade(System.Action onComplete, TextV2 nextValueOverride)
    {
        // The local variable hides the field, so everything below works on the override when one
        // is given.
        TextV2 nextValue = nextValueOverride != null ? nextValueOverride : this.nextValue;

		if (string.IsNullOrEmpty(nextValue.text))
        {
			onComplete();
            return;
        }

        // The local position is saved so the text can snap back to its slot once it has flown
        // over.
        var nextValueOrigPos = nextValue.rectTransform.localPosition;

        // The move is in world space toward the current value's position, taking 0.5 seconds with
        // a back-swing ease.
        DOTween.Sequence().Append(nextValue.rectTransform.DOMove(currentValue.rectTransform.position, 0.5f).SetEase(Ease.InBack))
			.AppendCallback(() => {
				nextValue.text = string.Empty;
				nextValue.rectTransform.localPosition = nextValueOrigPos;
            icon.material = materialWhite;
			})
			.Append(DOTween.To(() => Color.white, c =>
			{
				materialWhite.SetColor(idLerpColor, c);
			}, (Color)new Color32(255, 255, 255, 0), 0.3f))
            .OnComplete(() => {
                icon.material = null;
				onComplete();
			});
    }
}
