/*
 * On rest, this zombie may instead play its "Special" clip, using the template's special-action
 * probability. The clip's animation event collects enemy units that the push manager accepts and
 * pushes and damages those ahead of the Psy. It then spawns a displacement explosion prefab loaded
 * from the unit's asset bundle and plays a blast sound. Death hides the unit at once, marks it
 * disintegrated and spawns an alien death explosion.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class PsyBehaviour : ZombieBehaviour {
    private const string SpecialAnimation = "Special";

    private int clipSpecial;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        
        clipSpecial = BattleUnit.GetClip(SpecialAnimation);
    }

    protected override IEnumerator CoRest() {
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            // Returns the clip coroutine itself rather than yielding from it, so the caller drives
            // it directly.
            return CoPlayClipOnce(clipSpecial, AnimationEvent);
        }

        return base.CoRest();
    }

    protected override void Die() {
        MarkDisintegrated();
        BattleUnit.ColorController.InstantHide();
        GameController.Instance.Explosions.SpawnAlienDeathExplosion(XYZ);
        base.Die();
    }

    public void ApplyPushByZone(Vector2 center, List<ICommonBehaviour> targets, int maxDamage) {
        float pushVelocity = BattleParams.Instance.PsyPushSpeed;
        float pushForce = BattleParams.Instance.PsyPushForce;
        float pushMaxDist = BattleParams.Instance.PsyMaxPushDistance;
        // divider is the largest possible push distance, so dist / divider falls between 0 and 1
        // and scales maxDamage.
        float divider = pushMaxDist * pushForce;
        foreach (ICommonBehaviour target in targets) {
            // Only targets on the side the Psy faces are pushed. A target at exactly the center's
            // x counts as the +1 side.
            int pushDir = target.XZ.x < center.x ? -1 : 1;
            if (pushDir != Targeter.MoveDirectionX) {
                continue;
            }
            
            float tdist = Vector2.Distance(center, target.XZ);
            // Push shrinks with distance. For example, with max distance 100 and force 2, a target
            // 40 away gets dist 120 and damage round(120 / 200 * maxDamage). A target 99 away gets
            // 2, which is under 3 and skipped, as is any target beyond the max distance.
            float dist = pushMaxDist - tdist;
            dist *= pushForce;
            if (dist < 3) {
                continue;
            }

            int damage = Mathf.RoundToInt(dist / divider * maxDamage);

            // The damage has no dealer, is typed as melee, and carries direction -pushDir.
            AttackManager.DoAttack(null, target, damage, DamageType.Melee, -pushDir, null);
            if (!target.IsDead) {
                // Duration is push distance over push speed, so farther pushes last longer at the
                // same speed.
                float duration = dist / pushVelocity;
                GameController.Instance.PushManager.ApplyPushTo(target, dist, pushDir, duration);
                Debug.Log("Psy pushes " + target.CreatureType + " by " + Mathf.RoundToInt(dist) + " with damage " + damage);
            }
        }
    }

    private void SpawnExplosion(Vector2 center) {
        GameController.Instance.InitDisplacementShader();
        UnitDataScriptableObject prefs = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType, true);
        // The prefab is matched by name, ignoring case, within the loaded bundle's prefab list.
        GameObject expPref = prefs.Prefabs.Find(p => "FxPsyDisplacementExplosion".Equals(p.name, System.StringComparison.OrdinalIgnoreCase));
        FxPsyDisplacementExplosion exp = Object.Instantiate(expPref, GameController.Instance.EffectsParent, false)
            .GetComponent<FxPsyDisplacementExplosion>();
        exp.transform.position = XYZ;
        SoundManager.Instance.PlayTelecineticBlast(BattleUnit.AudioSource);
    }

    private void AnimationEvent() {
        IEnumerable<ICommonBehaviour> effectedUnits = GameController.Instance.UnitRegister.GetUnitsForOtherTeam(Team)
            .Where(c => GameController.Instance.PushManager.IsCanApplyPushTo(c));
        ApplyPushByZone(XZ, effectedUnits.ToList(), Creature.MeleeDamage.Value);
        SpawnExplosion(XYZ);
    }
}
