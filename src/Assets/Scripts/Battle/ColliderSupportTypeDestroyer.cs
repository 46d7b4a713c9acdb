using System;
using UnityEngine;

/// <summary>
/// This script is used as a part of the collider on the tractor and car to cleanup support unit under the collider after the drive by of the tractor
/// </summary>
public class ColliderSupportTypeDestroyer : MonoBehaviour
{
    private void OnTriggerEnter(Collider collider)
    {
        var target = collider.GetComponentInParent<CommonBehaviour>();
        if (target == null || target.Type != UnitType.Support)
        {
            return;
        }

        var dmg = CarBumper.GetDamageForTarget(target);
        AttackManager.DoAttack(null, target, dmg, DamageType.Melee, 1, c => c[AttackOption.DamagePastShield] = true);
    }
}
