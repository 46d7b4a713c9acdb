/*
 * Deals damage on trigger contact to any unit found in the collider's parents, skipping bases and
 * disintegrated or dead units; the hit has no dealer, direction -1, and is forced critical and
 * past shields.
 */
using IxraLio.GameResources.Version_2;
using UnityEngine;

public class BanditTruckBumper : MonoBehaviour
{
    private void OnTriggerEnter(Collider collider)
    {
        var b = collider.GetComponentInParent<CommonBehaviour>();
        if (b == null)
            return;
		if (b.Type == UnitType.Base)
			return;
		if(b.Disintegrated)
			return;
		if(b.IsDead)
			return;
		int damage = CarBumper.GetDamageForTarget(b);
		AttackManager.DoAttack(null, b, damage, DamageType.Melee, -1, options =>
				{
					options[AttackOption.Critical] = true;
					options[AttackOption.DamagePastShield] = true;
				});
    }
}
