/*
 * Shows a unit's portrait, taking the sprite named after the unit type from the human-person
 * sprite holder or otherwise from the battle-item holder.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUnitPanel : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder spriteHolderHumans;

    [SerializeField]
    private SpriteHolder spriteHolderBattleItems;

    [SerializeField]
    private Image imageUnit;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        var spiteHolder = UnitsManager.IsHumanPerson(unitId) ? spriteHolderHumans : spriteHolderBattleItems;
        imageUnit.sprite = spiteHolder.GetSprite(unitId.ToString());
    }
}
