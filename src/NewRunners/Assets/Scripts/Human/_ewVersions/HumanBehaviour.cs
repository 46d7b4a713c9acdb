/*
 * Drives a melee human unit as a coroutine loop that runs until the unit dies. InitHuman picks one
 * of two loops. The general loop handles resurrection, freezing, stepping off the bus way, an
 * injected custom action and then target choice. The other loop, for enemy-base attackers, walks
 * to the enemy base and outflanks other units. Each pass runs one sub-coroutine to completion by
 * forwarding its yields, then checks again for death and clears a dead target. The meleeTargets
 * list is shared scratch space that Targeter.FindMeleeTargets refills before each read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HumanBehaviour : CommonHumanBehaviour
{
    /// <summary>
    /// Reused across passes so each target search fills the same list instead of allocating a new
    /// one.
    /// </summary>
    private List<ICommonBehaviour> meleeTargets = new List<ICommonBehaviour>();

    /// <summary>
    /// When another piece of code sets this, the general loop runs it in place of target logic;
    /// setting it back to null stops it after its current step.
    /// </summary>
    protected IEnumerator CustomMainLoopAction { get; set; }

    public override void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, int spawnLookDirectionX, ResurrectType resType)
    {
        base.InitHuman(team, humanType, battleUnit, spawnLookDirectionX, resType);
        // The loop is chosen once, at init; a later change in the base-attacker status does not
        // switch loops.
        IEnumerator coroutine = Targeter.IsEnemyBaseAttacker() ? CoMainZombieBaseAttacker() : CoMain();
        StartCoroutine(coroutine);
    }

    protected override void ResurrectActions()
    {
        base.ResurrectActions();

        if (VisualType == CreatureTemplate.CreatureType.h_glenn2)
        {
            // On resurrection this creature type comes back with half its maximum health removed,
            // e.g. Max 100 subtracts 50.
            Creature.HealthPoints.Subtract(Creature.HealthPoints.Max / 2);
        }
    }

    private IEnumerator CoMain()
    {
        // Resurrected units play the resurrect clip first, with the health bar hidden until the
        // clip's coroutine finishes.
        if (ResType != ResurrectType.None)
        {
            HealthBar.HiddenByPreparing = true;

            ResurrectActions();
            IEnumerator coroutine = ProcessResurrect(ClipResurrect);
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }

            HealthBar.HiddenByPreparing = false;
        }

        // The sprite is flipped to face the move direction, since scale x of -1 or 1 mirrors it.
        if (IsDead == false)
        {
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1.0f, 1.0f);
        }

        while (IsDead == false)
        {
            // A dead target is dropped at the start of every pass so no branch below acts on it.
            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            if (FreezeDebuffActive)
            {
                IEnumerator coroutine = CoIdle(ClipIdle);
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else if (IsMovingAwayFromBusWay)
            {
                IEnumerator coroutine = CoMoveAwayFromBusWay();
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else if (CustomMainLoopAction != null)
            {
                IEnumerator customCoroutine = CustomMainLoopAction;
                // The property is checked before each step, so clearing it from outside ends the
                // action early; it is then cleared here so it runs only once.
                while (CustomMainLoopAction != null && customCoroutine.MoveNext())
                {
                    yield return customCoroutine.Current;
                }
                CustomMainLoopAction = null;
            }
            else
            {
                bool gotDistantTarget = false;
                ICommonBehaviour distantTarget = null;

                bool gotMeleeTargets = false;

                bool skipHighPriorityTargetSearch = false;

                // While already fighting, the unit stays in that fight instead of being pulled
                // away by a high-priority target.
                if (IsAttackingTarget)
                {
                    skipHighPriorityTargetSearch = true;
                }
                else
                {
                    gotMeleeTargets = true;
                    Targeter.FindMeleeTargets(meleeTargets);
                    // Если рядом база врага, то пытаться обойти противников
                    bool isNearEnemyBase = (meleeTargets.Find(t => t.Type == UnitType.Base && Targeter.IsTargetInMeleeZone(t, ExtraMoveX)) != null);
                    // If an enemy base is within melee reach, the high-priority search is skipped
                    // so the unit goes on to its melee handling.
                    if (isNearEnemyBase)
                    {
                        skipHighPriorityTargetSearch = true;
                    }
                }

                if (!skipHighPriorityTargetSearch)
                {
                    // Если есть дальняя цель, то убегать от текущей цели, если есть ранняя
                    gotDistantTarget = true;
                    // Event missions never choose the enemy base as a distant target.
                    distantTarget = GameController.Settings.Mission.IsEvent ? FindDistantTargetExceptEnemyBase() : FindDistantTarget();
                    if (distantTarget != null && Targeter.IsHighPriorityTarget(distantTarget))
                    {
                        IEnumerator coroutine = CoAttackOrMoveTo(distantTarget);
                        while (coroutine.MoveNext())
                        {
                            yield return coroutine.Current;
                        }
                        // After handling the high-priority target the pass restarts, so death,
                        // freeze and bus-way checks run again before anything else.
                        continue;
                    }
                }

                // The gotMeleeTargets flag avoids filling the list a second time when it was
                // already filled above.
                if (!gotMeleeTargets)
                {
                    Targeter.FindMeleeTargets(meleeTargets);
                }
                ICommonBehaviour meleeTarget = FindMeleeTarget(meleeTargets);
                if (meleeTarget != null)
                {
                    IEnumerator coroutine = CoAttackMelee(meleeTarget, ClipIdle);
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                }
                else
                {
                    // Reuses the distant target found earlier in this pass when the search already
                    // ran, so it is not searched twice.
                    if (!gotDistantTarget)
                    {
                        distantTarget = GameController.Settings.Mission.IsEvent ? FindDistantTargetExceptEnemyBase() : FindDistantTarget();
                    }

                    if (distantTarget != null)
                    {
                        IEnumerator coroutine = CoMoveTo(distantTarget);
                        while (coroutine.MoveNext())
                        {
                            yield return coroutine.Current;
                        }
                    }
                    else
                    {
                        IEnumerator coroutine = CoMoveWithoutTarget();
                        while (coroutine.MoveNext())
                        {
                            yield return coroutine.Current;
                        }
                        // A unit with nothing to chase that has walked off the battlefield is
                        // destroyed and its loop ends.
                        if (IsAwayFromBattlefield())
                        {
                            Destroy();
                            yield break;
                        }
                    }
                }
            }
        }
    }

    private IEnumerator CoMainZombieBaseAttacker()
    {
        while (IsDead == false)
        {
            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            // Unlike the general loop, leaving the bus way takes precedence over the freeze debuff
            // here.
            if (IsMovingAwayFromBusWay)
            {
                IEnumerator coroutine = CoMoveAwayFromBusWay();
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else if (FreezeDebuffActive)
            {
                IEnumerator coroutine = CoIdle(ClipIdle);
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else
            {
                CommonBaseBehaviour enemyBase = GameController.Instance.GetOtherTeam(Team).Base;
                // The unit walks toward the living enemy base until it is inside the base's
                // vertical melee zone; only then does it look for something to hit.
                if (enemyBase != null && !enemyBase.IsDead && !Targeter.IsTargetInVerticalMeleeZone(enemyBase))
                {
                    IEnumerator coroutine = CoMoveTo(enemyBase);
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                }
                else
                {
                    Targeter.FindMeleeTargets(meleeTargets);
                    ICommonBehaviour enemyBaseInMeleeRange = meleeTargets.Find(t => t.Type == UnitType.Base && Targeter.IsTargetInMeleeZone(t, ExtraMoveX));
                    if (enemyBaseInMeleeRange != null)
                    {
                        IEnumerator coroutine = CoAttackMelee(enemyBaseInMeleeRange, ClipIdle);
                        while (coroutine.MoveNext())
                        {
                            yield return coroutine.Current;
                        }
                    }
                    else
                    {
                        // With no base in melee reach, the unit steps around other units that are
                        // not bases instead of fighting them.
                        ICommonBehaviour distantTarget = FindDistantTargetExceptEnemyBase();
                        if (distantTarget != null)
                        {
                            IEnumerator coroutine = CoOutflank(distantTarget);
                            while (coroutine.MoveNext())
                            {
                                yield return coroutine.Current;
                            }
                        }
                        else
                        {
                            IEnumerator coroutine = CoMoveWithoutTarget();
                            while (coroutine.MoveNext())
                            {
                                yield return coroutine.Current;
                            }
                            if (IsAwayFromBattlefield())
                            {
                                Destroy();
                                yield break;
                            }
                        }
                    }
                }
            }
        }
    }

    private IEnumerator CoAttackOrMoveTo(ICommonBehaviour target)
    {
        IEnumerator coroutine = CoSetTarget(target, ClipIdle);
        // If CoSetTarget yields anything, those steps are passed through and this call ends; the
        // attack or move happens only when target setting finishes without yielding.
        if (coroutine.MoveNext())
        {
            do
            {
                yield return coroutine.Current;
            }
            while (coroutine.MoveNext());
            yield break;
        }

        // при атаке во время единоборства не сокращаем дистанцию, а стоим на своей позиции
        bool isInMeleeZone = Targeter.IsTargetInMeleeZone(target, IsAttackingTarget ? 0.0f : ExtraMoveX);
        if (isInMeleeZone)
        {
            coroutine = CoAttackMelee(target, ClipIdle);
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
        else
        {
            coroutine = CoMoveTo(target);
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
    }

    private ICommonBehaviour FindMeleeTarget(IEnumerable<ICommonBehaviour> meleeTargets)
    {
        // While already attacking no extra move distance is allowed; otherwise ExtraMoveX widens
        // the melee zone.
        return Targeter.GetMeleeTarget(meleeTargets, Target, IsAttackingTarget ? 0.0f : ExtraMoveX);
    }

    private ICommonBehaviour FindDistantTarget()
    {
        System.Func<ICommonBehaviour, bool> filterTarget = t => true;
        System.Func<ICommonBehaviour, bool> filterNextTarget = t => t.XYZ.z < 64.0f;
        // After the unit has moved off the bus way, only targets whose z is below 64.0 are
        // considered.
        if (DidMoveAwayFromBusWay)
        {
            return Targeter.FindBestDistTargetForHumanAttacker(filterNextTarget);
        }
        else
        {
            return Targeter.FindBestDistTargetForHumanAttacker(filterTarget);
        }
    }

    private ICommonBehaviour FindDistantTargetExceptEnemyBase()
    {
        // Same as FindDistantTarget, but bases are filtered out as well.
        System.Func<ICommonBehaviour, bool> filterTarget = t => !UnitsManager.IsBase(t.CreatureType);
        System.Func<ICommonBehaviour, bool> filterNextTarget = t => !UnitsManager.IsBase(t.CreatureType) && t.XYZ.z < 64.0f;
        if (DidMoveAwayFromBusWay)
        {
            return Targeter.FindBestDistTargetForHumanAttacker(filterNextTarget);
        }
        else
        {
            return Targeter.FindBestDistTargetForHumanAttacker(filterTarget);
        }
    }

    private IEnumerator CoMoveTo(ICommonBehaviour target)
    {
        IEnumerator coroutine = CoSetTarget(target, ClipIdle);
        // Same pass-through rule as CoAttackOrMoveTo: the unit moves only when target setting
        // completes at once.
        if (coroutine.MoveNext())
        {
            do
            {
                yield return coroutine.Current;
            }
            while (coroutine.MoveNext());
            yield break;
        }

        coroutine = CoMoveToTarget(target);
        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
    }

    private IEnumerator CoOutflank(ICommonBehaviour target)
    {
        // Performs a single outflank step and waits one fixed update; the base-attacker loop calls
        // it again on the next pass to continue.
        if (!BattleUnit.IsPlayingClip(ClipMove))
        {
            BattleUnit.PlayClip(ClipMove);
        }
        UnitMover.MoveOutflankStep(target);
        yield return new WaitForFixedUpdate();
    }

    protected override void Die()
    {
        base.Die();
    }
}
