/*
 * This zombie walks while NeedWalk allows it and otherwise rests. Each rest, and each attack,
 * because CoAttack simply rests, may instead play the "Special" clip. Animation events from that
 * clip are counted from zero on every play. The first three events each raise a spawn event on a
 * NecromancerZone area object parented to the unit. The first event also starts the necromancer
 * morale indication and a dust effect, and the third stops the indication. CoMain replaces the
 * base loop with this walk-or-rest cycle, and Die stops the indication before base death.
 */
using System.Collections;
using UnityEngine;

public class NecromancerBehaviour : ZombieBehaviour {
    private const string SpecialAnimation = "Special";

    private AoeObject spawnZone;

    private int clipSpecial;

    /// <summary>
    /// Counts AnimationEvent calls within one play of the special clip; CoSpawnChildren resets it
    /// so each play spawns on events one to three only.
    /// </summary>
    private int eventsCounter;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        
        clipSpecial = BattleUnit.GetClip(SpecialAnimation);
        BattleUnit.SetShieldEffects(true);
    }

    protected override IEnumerator CoRest() {
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            IEnumerator e = CoSpawnChildren();
            while (e.MoveNext()) {
                yield return e.Current;
            }
        } else {
            IEnumerator e = base.CoRest();
            while (e.MoveNext()) {
                yield return e.Current;
            }
        }
    }

    protected override IEnumerator CoAttack() {
        // Attacking is replaced by resting, so the base attack routine never runs for this unit.
        IEnumerator e = CoRest();
        while (e.MoveNext()) {
            yield return e.Current;
        }
    }

    protected override void Die() {
        // Death between the first and third event would otherwise leave the morale indication
        // running.
        Glow(false);
        base.Die();
    }

    private void AnimationEvent() {
        eventsCounter++;
        // Events after the third do nothing, so one play raises at most three spawn events.
        switch (eventsCounter) {
            case 1:
                SpawnOneChild();
                Glow(true);
                Dust();
                break;
            case 2:
                SpawnOneChild();
                break;
            case 3:
                SpawnOneChild();
                Glow(false);
                break;
            default:
                break;
        }
    }

    private void Dust() {
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SimpleDust, XYZ);
    }

    private void Glow(bool enable) {
        if (enable) {
            // Starting needs a live unit, while stopping only needs a BattleUnit, so cleanup works
            // after death too.
            if (BattleUnit != null && !IsDead) {
                BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Necromancer);
            }
        } else if (BattleUnit != null) {
            BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Necromancer);
        }
    }

    protected override IEnumerator CoMain() {
        //Initial
        if (!IsDead) {
            // Flips the sprite horizontally to face the move direction.
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
            BattleUnit.SetBonusRageEffects(IsElite);
        }

        while (!IsDead) {
            IEnumerator e;
            if (NeedWalk()) {
                e = CoWalk();
                while (e.MoveNext()) {
                    yield return e.Current;
                }
                // A unit that walked off the battlefield is destroyed and the main loop ends.
                if (IsAwayFromBattlefield()) {
                    Destroy();
                    yield break;
                }
            } else {
                e = CoRest();
                while (e.MoveNext()) {
                    yield return e.Current;
                }
            }
        }
    }

    protected override IEnumerator CoWalk() {
        BattleUnit.PlayClip(ClipMove, null);
        do {
            if (IsDead) {
                yield break;
            }
            // Moves forward every fixed step until the move clip ends, so one CoWalk call covers
            // one play of the clip.
            UnitMover.MoveForward();
            yield return new WaitForFixedUpdate();
        } while (!BattleUnit.IsClipEnded);
    }

    protected override bool NeedWalk() {
        bool isBattle = GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress;
        // While a battle is in progress, reaching the enemy base stops walking, so the main loop
        // only rests from then on.
        if (isBattle && IsEnemyBaseReached) {
            return false;
        }

        return base.NeedWalk();
    }

    private void SpawnOneChild() {
        if (BattleUnit == null) {
            return;
        }
        // The zone is created on the first spawn and reused after that. Parenting with
        // worldPositionStays true keeps its spawn position, and from then on it moves with the
        // unit.
        if(spawnZone == null) {
            Vector3 spawnZonePos = XYZ;
            spawnZone = GameController.Instance.AoeTemplates.Spawn(Aoe.Template.NecromancerZone, spawnZonePos);
            spawnZone.transform.SetParent(BattleUnit.transform, true);
        }
        spawnZone.RaiseEvent(Aoe.Event.Spawn);
    }

    private IEnumerator CoSpawnChildren() {
        eventsCounter = 0;
        IEnumerator e = CoPlayClipOnce(clipSpecial, AnimationEvent);
        while (e.MoveNext()) {
            yield return e.Current;
        }
    }
}
