/*
 * Tracks whether one unit should be frozen. Two sources are combined: a countdown set by
 * SetFreezeTime and lowered by TimeUpdate, and a counter raised by PushFreeze and lowered by
 * PushUnfreeze. The unit is frozen while either source is active and the info is not marked as
 * removing. Every change calls UpdateTarget, which touches the unit only when that combined state
 * flips. The owner polls ShouldSetAsRemoving and then calls SetAsRemoving to unfreeze the unit
 * before dropping the info.
 */
using System;
using UnityEngine;

public class FreezeInfo
{
    public FreezeInfo(ICommonBehaviour target)
    {
        Target = target;
        UnitFreezed = false;
        Removing = false;
        PushFreezes = 0;
        TimedFreeze = 0;
    }
    
    public ICommonBehaviour Target { get; private set; }   
    
    private bool UnitFreezed { get; set; }

    private bool Removing { get; set; }

    private int PushFreezes { get; set; }

    private float TimedFreeze { get; set; }

    public void SetFreezeTime(float time)
    {
        // Replaces the remaining time instead of adding to it.
        TimedFreeze = time;
        UpdateTarget();
    }

    public void TimeUpdate(float dt)
    {
        if (TimedFreeze > 0)
        {
            TimedFreeze -= dt;
        }

        // Clamps overshoot: 0.3 s left with dt 0.5 gives -0.2, which becomes 0.
        if (TimedFreeze < 0)
        {
            TimedFreeze = 0;
        }

        UpdateTarget();
    }

    public void PushFreeze()
    {
        PushFreezes++;
        UpdateTarget();
    }

    public void PushUnfreeze()
    {
        PushFreezes--;

        // Surplus unfreezes do not bank credit; the count stays at zero.
        if (PushFreezes < 0)
        {
            PushFreezes = 0;
        }

        UpdateTarget();
    }

    public bool ShouldSetAsRemoving()
    {
        return Target == null || Target.IsDead || !IsNeedFreeze();
    }

    public void SetAsRemoving()
    {
        Removing = true;
        UpdateTarget();
    }

    private bool IsNeedFreeze()
    {
        var timed = TimedFreeze > 0;
        var push = PushFreezes > 0;
        return !Removing && (timed || push);
    }

    private void UpdateTarget()
    {
        var currentFreezeState = IsNeedFreeze();

        // Changes apply only when the freeze state flips, so the checks below run only then.
        if (currentFreezeState == UnitFreezed)
        {
            return;
        }

        if (Target == null)
        {
            throw new Exception("Failed to apply freeze to target, because it == null");
        }

        if (!(Target is CommonUnitBehaviour))
        {
            throw new Exception("Target to apply freeze info is not CommonUnitBehaviour");
        }

        Target.SetFreezeEffect(currentFreezeState);
        UnitFreezed = currentFreezeState;
        UpdateVisualEffects();
    }

    private void UpdateVisualEffects()
    {
        var unitBehaviour = Target as CommonUnitBehaviour;
        if (unitBehaviour == null || unitBehaviour.BattleUnit == null || unitBehaviour.BattleUnit.AnimatorSprite == null)
        {
            return;
        }
        
        // The freeze tint follows only the timed freeze, so a unit frozen only by pushes gets no
        // tint.
        var visualFreeze = TimedFreeze > 0 && !unitBehaviour.IsDead;
        var unit = unitBehaviour.BattleUnit;
        unit.ColorController.SetFreezeEffect(visualFreeze);
    }
}
