/*
 * Shows one upgrade-type icon with a signed, colored value. The static helper fills up to three
 * panels from an item's nonzero upgrade values and hides the rest.
 */
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class SmallCharacteristicPanel : MonoBehaviour 
{
	[SerializeField] SpriteHolder iconsSpHolder = null;

	[SerializeField] TextV2 value = null;
	[SerializeField] Image icon = null;

	public TextV2 Text
    {
        get { return value; }
    }

    /// <summary>
    /// Checks upgrade types 0 to 4 in order, skipping zeros, and stops after three. For example,
    /// values 0, 5, -2, 0, 3 give +5, -2, +3. The array must hold as many panels as get filled.
    /// </summary>
    public static void InitUnitParamPanels(CollectableItem item, SmallCharacteristicPanel[] smallCharPanels)
    {
        int itemCounter = 0;
        for (int i = 0; i < 5; i++)
        {
            var upgType = (UnitUpgradeManager.UpgradeType)((byte)i);
            var val = item.GetValue(upgType);
            if (val == 0)
            {
                continue;
            }

            smallCharPanels[itemCounter++].Init(val, upgType);
            if (itemCounter >= 3)
            {
                break;
            }
        }

        for (int i = 0; i < itemCounter; i++)
        {
            smallCharPanels[i].gameObject.SetActive(true);
        }

        for (int i = itemCounter; i < smallCharPanels.Length; i++)
        {
            smallCharPanels[i].gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// With a null item only the icon is shown and the value text is hidden.
	/// </summary>
	public void Init(UnitUpgradeManager.UpgradeType upgradeType, CollectableItem item)
	{
		string iconName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
		icon.sprite = iconsSpHolder.GetSprite(iconName);
        this.value.gameObject.SetActive(item != null);
        if (item != null)
        {
            SetValue(item.GetValue(upgradeType));
        }
	}

    private void Init(int val, UnitUpgradeManager.UpgradeType upgradeType, bool revertBonusColor = false)
    {
        string iconName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
        icon.sprite = iconsSpHolder.GetSprite(iconName);
        this.value.gameObject.SetActive(true);
        SetValue(val, revertBonusColor);
    }

    /// <summary>
    /// The format gives "+5" or "-2", and zero takes the first section, "+0". The color is green
    /// for non-negative values and red otherwise; revertBonusColor swaps this, so -2 turns green.
    /// </summary>
    void SetValue(int val, bool revertBonusColor = false)
	{
		value.text = string.Format("{0:+0;-0}", val);
		value.color = val >= 0 == !revertBonusColor ? new Color(0.63f, 1.0f, 0) : new Color(1f, 0.2f, 0.2f);
	}

	/// <summary>
	/// Sets both alphas to zero first so the fade always starts from invisible.
	/// </summary>
	public void AnimateAppearance(float duration)
	{
		icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 0);
		value.color = new Color(value.color.r, value.color.g, value.color.b, 0);

		icon.DOFade(1, duration);
		value.DOFade(1, duration);
	}
}
