using System;
using System.Collections;

/// <summary>
/// Charlotte: a melee human who, by her unit's special chance, meets a new target
/// with her special strike (the "Special" clip, hitting on its event) instead of waiting before the attack.
/// </summary>
public class Charlotte : HumanBehaviour
{
    private int clipSpecial;

    private int ClipSpecial
    {
        get
        {
            if (clipSpecial != 0)
            {
                return clipSpecial;
            }

            return clipSpecial = BattleUnit.GetClip("Special");
        }
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        if (CheckIfSpecialIsAvailable(newTarget))
        {
            return CoPlayClipOnce(ClipSpecial, OnSpecialStrike);
        }

        return base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable(ICommonBehaviour newTarget)
    {
        if (Creature.Template.SpecialActionProbability <= 0)
        {
            return false;
        }

        if (ClipSpecial == 0)
        {
            throw new Exception("Special clip is missing for unit " + CreatureType);
        }

        if (newTarget == null || newTarget.IsDead || !Targeter.IsTargetInMeleeZone(newTarget, 0f))
        {
            return false;
        }

        return UnityEngine.Random.Range(0, 100) < Creature.Template.SpecialActionProbability;
    }

    private void OnSpecialStrike()
    {
        if (Target != null && !Target.IsDead)
        {
            OnMeleeAttackTriggered();
        }
    }
}
