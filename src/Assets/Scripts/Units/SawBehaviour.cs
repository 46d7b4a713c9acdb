/*
 * A melee human whose critical attacks become a sawing sequence while the target stays alive and
 * in melee range. The sequence is a start clip, then a looping clip that lands a melee hit on each
 * clip event, for up to five hits. Non-critical attacks, or a target lost before the start, fall
 * back to the base melee attack. Clip changes drive a SawSoundController: the start clip starts
 * the saw sound, and any clip other than the looping one releases it.
 */
using System.Collections;
using UnityEngine;

public class SawBehaviour : HumanBehaviour
{
    private int clipSpecialStart;
    private int clipSpecialIdle;

    /// <summary>
    /// Hits landed in the current saw loop. Reset before the loop clip plays and raised by its
    /// event.
    /// </summary>
    private int attackLoops;
    private SawSoundController sawSoundController;

    public override void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, int spawnLookDirectionX, ResurrectType resType)
    {
        clipSpecialStart = battleUnit.GetClip("SpecialStart");
        clipSpecialIdle = battleUnit.GetClip("SpecialIdle");

        base.InitHuman(team, humanType, battleUnit, spawnLookDirectionX, resType);

        sawSoundController = new SawSoundController();
        sawSoundController.Init(this);
    }

    protected override IEnumerator CoPerformNonLoopMeleeAttack()
    {
        // Both a valid melee target and a critical roll are needed for the saw sequence.
        var continueAttack = IsNeedAttackLoopContinue();
        if (continueAttack == false || IsNextAttackCritical == false)
        {
            var action = base.CoPerformNonLoopMeleeAttack();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
        else
        {
            BattleUnit.PlayClip(clipSpecialStart);

            // Waits for the start clip to end, stopping early if the target dies or leaves melee
            // range. The loop clip plays only if the target is still valid.
            do
            {
                if (IsDead)
                {
                    break;
                }

                yield return new WaitForFixedUpdate();

                continueAttack = IsNeedAttackLoopContinue();
            } while (BattleUnit.IsClipEnded == false && continueAttack);

            if (continueAttack)
            {
                attackLoops = 0;
                // Each clip event calls OnMeleeLoopAttackTriggered. The loop ends after 5 hits or
                // when the target is lost, and the delegate is then cleared so later plays of this
                // clip land no hits.
                BattleUnit.PlayClip(clipSpecialIdle, OnMeleeLoopAttackTriggered);
                do
                {
                    if (IsDead)
                    {
                        break;
                    }

                    yield return new WaitForFixedUpdate();

                    continueAttack = IsNeedAttackLoopContinue();
                } while (attackLoops < 5 && continueAttack);

                BattleUnit.ClearEventDelegate(clipSpecialIdle);
            }
        }
    }

    private void OnMeleeLoopAttackTriggered()
    {
        OnMeleeAttackTriggered();

        attackLoops++;
    }

    private bool IsNeedAttackLoopContinue()
    {
        // A zero margin means the target must be inside the plain melee zone.
        return Target != null && !Target.IsDead && Targeter.IsTargetInMeleeZone(Target, 0f);
    }

    public override void ClipChangingCallback(int clip)
    {
        base.ClipChangingCallback(clip);
        // Switching to the loop clip leaves the sound running. Every other clip, including the
        // base attack clips, releases it.
        if (clip == clipSpecialStart)
        {
            sawSoundController.SawStart();
        }
        else if (clip != clipSpecialIdle)
        {
            sawSoundController.SawRelease();
        }
    }
}
