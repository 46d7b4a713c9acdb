/*
 * Handles a unit touched by the bumper trigger. Bases and disintegrated targets are skipped, and
 * support units take an attack sized to their whole health pool through AttackManager. Everything
 * else is destroyed outright with a blood splash, a death sound, and a head effect when
 * UnitsManager.IsHumanPerson is false.
 */
using System;
using UnityEngine;


public class CarBumper : MonoBehaviour
{
    public const int BumperDamage = 500;

    private void OnTriggerEnter(Collider collider)
    {
        var target = collider.GetComponentInParent<CommonBehaviour>();
        KillByBumper(target);
    }

    public static void KillByBumper(CommonBehaviour target)
    {
        if (target == null)
        {
            return;
        }

        if (target.Type == UnitType.Base)
        {
            // base cannot be killed by bumper
            return;
        }
        if (target.Disintegrated)
        {
            // unit disintegreated, doesn't need to be killed anymore
            return;
        }
        if (target.Type == UnitType.Support)
        {
            // support should be damaged
            var dmg = GetDamageForTarget(target);
            AttackManager.DoAttack(null, target, dmg, DamageType.Melee, 1, c => c[AttackOption.DamagePastShield] = true);
        }
        else
        {
            var fxSplash = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBloodSplash);
            // The splash sits 50 units above the target plus its depth-based sprite offset; the
            // head is 25 units to the right with a slightly larger z.
            fxSplash.transform.position = target.XYZ + new Vector3(0, 50 + ApplySpriteOffsetY.Get(target.XYZ.z), .02f);
            if (!UnitsManager.IsHumanPerson(target.CreatureType))
            {
                var fxHead = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxHead);
                fxHead.transform.position = target.XYZ + new Vector3(25, ApplySpriteOffsetY.Get(target.XYZ.z), .03f);
            }

            SoundManager.Instance.GrenadeZombieDeath();
            target.Destroy();
        }
    }

    /// <summary>
    /// Returns the target's HealthPoints.Total for unit and base behaviours, and BumperDamage (500)
    /// for any other type; the support cleanup trigger uses the same value.
    /// </summary>
    public static int GetDamageForTarget(CommonBehaviour target)
    {
        var unitBehaviour = target as CommonUnitBehaviour;
        HealthPoints healthPoints = null;
        if (unitBehaviour != null)
        {
            healthPoints = unitBehaviour.Creature.HealthPoints;
        }
        else
        {
            var baseBehaviour = target as CommonBaseBehaviour;
            if (baseBehaviour != null)
            {
                healthPoints = baseBehaviour.HealthPoints;
            }
        }

        var dmg = healthPoints != null ? healthPoints.Total : BumperDamage;

        return dmg;
    }
}
