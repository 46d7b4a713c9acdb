/*
 * This zombie runs slowly until it first spots a target within 300 along its way. It then cries
 * once: it switches to a fast run, shows the cry effect and plays a sound. CoMain replaces the
 * base loop. On each pass it either keeps or picks a melee target and attacks, dropping back to
 * slow speed afterwards, or it runs through CoRun. Subclasses can hook CoTargetFound and Cry and
 * can change CanWalk and IgnoreRunToBase, which init sets to false and true.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class WitchBehaviour : ZombieBehaviour {
    private bool DidCry { get; set; }

    private FxDustExplosion cry;

    protected bool IsRunningFast { get; set; }
    protected int ClipRunSlow { get; set; }
    protected int ClipRunFast { get; set; }
    protected float SpeedSlowPPS { get; set; }
    protected float SpeedFastPPS { get; set; }
    protected bool IgnoreRunToBase { get; set; }
    protected bool CanWalk { get; set; }

    protected override void CustomZombieInit() {
        ClipRunSlow = BattleUnit.GetClip("Move");
        ClipRunFast = BattleUnit.GetClip("Move2");
        // Both speeds are randomized from base values of 110 and 200, and the unit starts at the
        // slow speed with the slow run clip.
        SpeedSlowPPS = ZombieBehaviour.GetRandomizedMoveSpeed(110f, false);
        SpeedFastPPS = ZombieBehaviour.GetRandomizedMoveSpeed(200f, false);          
        cry = Instantiate(GameController.Instance.BattleEffects.WitchCry);
        cry.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
        Slow();
        BattleUnit.AnimatorMovePPS = SpeedSlowPPS;
        BattleUnit.PlayClip(ClipRunSlow, null);
        IgnoreRunToBase = true;
        CanWalk = false;
    }

    protected override IEnumerator CoMain() {
        IEnumerator e = CoBeforeMainLoop();
        while (e.MoveNext()) {
            yield return e.Current;
        }
        
        while (!IsDead) {
            // A dead target is dropped so the melee query below can choose a new one.
            if (Target != null && Target.IsDead) {
                ClearTarget();
            }

            bool hasMeleeTarget;
            // The current target is kept while it is being attacked and is still in the melee
            // zone; otherwise a new melee target is looked up.
            if(Target != null && IsAttackingTarget && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX)) {
                hasMeleeTarget = true;
            } else {
                ICommonBehaviour t = Targeter.GetMeleeTarget(Target, ExtraMoveX, ExtraMoveX);
                if (t != null) {
                    SetTarget(t);
                }
                hasMeleeTarget = t != null;
            }
                
            if (hasMeleeTarget) {
                // DidCry is set only in the no-melee branch, so CoTargetFound runs before every
                // attack until the witch has cried.
                if (!DidCry) {
                    IEnumerator targetFound = CoTargetFound();
                    while (targetFound.MoveNext()) {
                        yield return targetFound.Current;
                    }
                }
                e = CoAttack();
                while (e.MoveNext()) {
                    yield return e.Current;
                }
                // After an attack, speed returns to slow. DidCry stays true, so the witch runs
                // slowly from then on and never cries again.
                Slow();
            } else {
                // The cry happens at most once per witch, and only when a target is found 300
                // ahead while no melee target is in reach.
                if (!DidCry && HasTargetOnDist()) {
                    IEnumerator targetFound = CoTargetFound();
                    while (targetFound.MoveNext()) {
                        yield return targetFound.Current;
                    }
                    DidCry = true;
                    Cry();
                }

                int clipRun = IsRunningFast ? ClipRunFast : ClipRunSlow;
                e = CoRun(clipRun);
                // Death is checked before each step, so a dying witch stops running mid-routine.
                while (!IsDead && e.MoveNext()) {
                    yield return e.Current;
                }

                if (IsAwayFromBattlefield()) {
                    Destroy();
                    yield break;
                }
            }
        }
    }

    protected virtual IEnumerator CoTargetFound() {
        yield break;
    }

    protected void Slow() {
        IsRunningFast = false;
        SpeedPPS = SpeedSlowPPS;
    }
      
    protected virtual void Cry() {
        IsRunningFast = true;
        SpeedPPS = SpeedFastPPS;
        cry.gameObject.SetActive(true);
        Debug.Log("Witch cries: runs at " + Mathf.RoundToInt(SpeedFastPPS) + " instead of " + Mathf.RoundToInt(SpeedSlowPPS));
        SoundManager.Instance.WitchCry(BattleUnit.AudioSource);
    }

    private bool HasTargetOnDist() {
        if (Targeter.ChargerHasTargetsOnWay(300f, IgnoreRunToBase)) {
            return true;
        }
        return false;
    }

    private IEnumerator CoRun(int clip) {
        // With CanWalk false, which is the default, or while running fast, each call takes a
        // single forward step. It restarts the clip only when that clip is not already playing, so
        // CoMain re-checks targets every fixed step.
        if (!CanWalk || IsRunningFast) {
            if(!BattleUnit.IsPlayingClip(clip)) {
                BattleUnit.AnimatorMovePPS = IsRunningFast ? SpeedFastPPS : SpeedSlowPPS;
                BattleUnit.PlayClip(clip, null);
            }
            UnitMover.MoveForward();
            yield return new WaitForFixedUpdate();
        } else {
            // Walking mode uses the common walk routine, or plays the idle clip once when walking
            // isn't needed.
            BattleUnit.AnimatorMovePPS = SpeedSlowPPS;
            IEnumerator e;
            if (NeedWalk()) {
                e = CoWalk();
                while (e.MoveNext()) {
                    yield return e.Current;
                }
                if (IsAwayFromBattlefield()) {
                    Destroy();
                    yield break;
                }
            } else {
                e = CoPlayClipOnce(ClipIdle, null);
                while (e.MoveNext()) {
                    yield return e.Current;
                }
            }
        }
    }
}
