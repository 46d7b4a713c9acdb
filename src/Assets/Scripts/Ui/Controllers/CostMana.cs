/*
 * Shows a resource cost as an amount with a color and an icon picked by resource type; the
 * CostInfo overload only unpacks its resource and amount into the second overload.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostMana : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder spriteHolderAwardIcons;

    [SerializeField]
    private TextV2 text;

    [SerializeField]
    private Image icon;

    public void Init(CreatureTemplate.CostInfo cost)
    {
        Init(cost.Resource, cost.Amount);
    }

    public void Init(WaterManager.Resource resourceType, int amount)
    {
        text.text = amount.ToString();
        this.text.color = Colors.ActiveBattleButtonColors[resourceType];
        // Water gets the "award_water" sprite, and every other resource type falls back to
        // "award_rage".
        icon.sprite = spriteHolderAwardIcons.GetSprite(resourceType == WaterManager.Resource.Water ? "award_water" : "award_rage");
    }
}
