/*
 * Pushes damaged units sideways along X when the unit register reports an attack, and ends pushes
 * when units die. The constructor subscribes to those events, so GameController.Instance and its
 * UnitRegister must exist before construction. OnUnitWasAttacked filters by damage type and
 * target, takes the push strength from the creature named in the attack options or from the
 * dealer, and ApplyPushTo freezes the unit and tweens its position. At most one tween per unit is
 * kept; a new push completes the old one first, and completion unfreezes the unit and kills its
 * tween.
 */
using System.Collections.Generic;

using DG.Tweening;


public class PushManager
{
    /// <summary>
    /// Duration in seconds of every push started from an attack event.
    /// </summary>
    public const float PushTime = 0.1f; // пантовый параметр: скорость отлёта от дамага

    private static readonly List<CreatureTemplate.CreatureType> UnPushableUnits = new List<CreatureTemplate.CreatureType>
    {
        CreatureTemplate.CreatureType.z_boss,
    };

    /// <summary>
    /// Holds a unit's tween only between SetPushTweener and CompletePush.
    /// </summary>
    private Dictionary<ICommonBehaviour, Tweener> tweeners = new Dictionary<ICommonBehaviour, Tweener>();

    public PushManager()
    {
        tweeners.Clear();

        GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
        GameController.Instance.UnitRegister.UnitDied += OnUnitDied;
    }

    private bool IsPushableDamageType(DamageType damageType)
    {
        switch (damageType)
        {
            case DamageType.Common:
            case DamageType.Explosion:
            case DamageType.ImmortalBoss: return true;
        }

        return false;
    }
    
    public bool IsCanApplyPushTo(ICommonBehaviour attacked)
    {
        if (UnitsManager.IsStandingUnit(attacked))
        {
            return false;
        }

        if (UnPushableUnits.Contains(attacked.CreatureType))
        {
            return false;
        }

        return true;
    }

    // коллбэк получения дамага юнитом
    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (!IsPushableDamageType(dmgType))
        {
            return;
        }

        if (!IsCanApplyPushTo(attacked))
        {
            return;
        }

        bool isCritical = options.TryGet(AttackOption.Critical, false, true);
        var dealerCreatureType = options.TryGet(AttackOption.DealerUnitId, CreatureTemplate.CreatureType.None, true);

        // Stays 0 when no creature is found or its push is 0, and then no push is applied.
        int push = 0;
        var pushType = isCritical ? PushType.Critical : PushType.Common;
        var srcCreatureType = CreatureTemplate.CreatureType.None;

        // Определям с какой характеристикой пуша юнита расчитывать.
        // Если в опциях атаки указан юнит хуманов, то берём пуш от него.
        // Иначе пуш юнита, который атакующий.
        // Если атакующего нет (яд?), то не смотрим характеристику.
        if (UnitsManager.IsHumanItem(dealerCreatureType))
        {
            srcCreatureType = (CreatureTemplate.CreatureType)dealerCreatureType;
        }
        else if (dealer != null)
        {
            srcCreatureType = (CreatureTemplate.CreatureType)dealer.CreatureType;
        }

        var creature = UnitsManager.Instance.GetCreature(srcCreatureType);
        if (creature != null)
        {
            push = creature.PushInfo.GetPush(pushType);
        }

        if (push != 0)
        {
            ApplyPushTo(attacked, push, dmgDirX, PushTime);
        }
    }

    public void ApplyPushTo(ICommonBehaviour unit, float push, int dmgDirX, float pushTime)
    {
        // A dead unit gets no new tween; any existing push is released instead.
        if (unit.IsDead)
        {
            CompletePush(unit);
            return;
        }

        GameController.Instance.FreezeManager.PushFreeze(unit);

        // Shifts only X by push * dmgDirX over pushTime seconds, for example push 3 with dmgDirX
        // -1 moves X by -3.
        var tweener = DOTween.To(() => unit.XYZ, 
                                pos => unit.XYZ = pos, 
                                unit.XYZ + new UnityEngine.Vector3(push * dmgDirX, 0, 0), 
                                pushTime);
        
        tweener.OnComplete(() => CompletePush(unit));
        // Keeps the tweener alive after completion so DestroyPushTweener can kill it explicitly.
        tweener.SetAutoKill(false);
        // Runs the tween in the fixed update step.
        tweener.SetUpdate(UpdateType.Fixed);

        SetPushTweener(unit, tweener);
    }

    private void CompletePush(ICommonBehaviour unit)
    {
        GameController.Instance.FreezeManager.PushUnfreeze(unit);
        DestroyPushTweener(unit);
    }

    public virtual void SetPushTweener(ICommonBehaviour unit, Tweener tweener)
    {
        // Completing the previous push removes its entry, so Add below does not throw on a
        // duplicate key.
        if (tweeners.ContainsKey(unit))
        {
            CompletePush(unit);
        }
        tweeners.Add(unit, tweener);
    }

    public virtual void DestroyPushTweener(ICommonBehaviour unit)
    {
        Tweener tweener;
        // Does nothing for units without a tween, so OnUnitDied may call CompletePush for units
        // that were never pushed.
        if (tweeners.TryGetValue(unit, out tweener))
        {
            tweener.Kill();
            tweeners.Remove(unit);
        }
    }

    private void OnUnitDied(ICommonBehaviour unit)
    {
        CompletePush(unit);
    }
    
    public enum PushType
    {
        None,
        Common,
        Critical,
    }
}
