/*
 * Hire card for a human unit. Init sets up the card and puts the same unit sprite on both the
 * normal and the brown icon. After base handling, a click goes on only when the card can be
 * bought: it records the unit in mission stats, if any, raises the hired event, restarts the
 * unit's cooldown, spawns and pays for the unit, and then calls RaiseHired.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnitHireButton : CommonHireButton
{
    [SerializeField]
    private SpriteHolder spriteHolderUnits;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        InitCard(unitId);

        Sprite sprite = spriteHolderUnits.GetSprite(unitId.ToString());

        UnitIcon.sprite = sprite;
        UnitIconBrown.sprite = sprite;
        UnitIcon.SetNativeSize();
        UnitIconBrown.SetNativeSize();
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (CanBuyCard() == false)
            return;
        if (Analytics.Instance.CurrentMissionStats != null)
            Analytics.Instance.CurrentMissionStats.AddUnit(UnitId);
        Events.Instance.RaiseUnitHired(UnitId);
        CooldownManager.UpdateLastCallTime(UnitId);
        HumanSpawner.Instance.SpawnFromDoorAndPay(UnitId);
        RaiseHired();
    }

    protected override void OnPointerDown()
    {
        base.OnPointerDown();
    }
}
