/*
 * On death this zombie is marked disintegrated, plays a big death sound and spawns a blood
 * explosion. Its death animation events spawn damage explosions of strength 1, 2 and 3 in turn,
 * each using the template's melee damage. PoisonDamage is always 4.
 */
using UnityEngine;

public class YellowFatBehaviour : ZombieBehaviour, IPoisonExplosionApplyer {

    private int expStrength = 1;

    public int PoisonDamage {
        get { return 4; }
    }

    protected override void Die() {
        MarkDisintegrated();
        base.Die();
        SoundManager.Instance.BigZombieDeath();
        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    protected override void OnDieAnimEvent() {
        // Only three explosions are allowed, so a fourth or later event logs an error and spawns
        // nothing.
        if (expStrength > 3) {
            Debug.LogError("ExpStrength > 3; Strength: " + expStrength);
            return;
        }
        SpawnExplosion(expStrength);
        ++expStrength;
    }

    private void SpawnExplosion(int expStrength) {
        DamageExplosion expl = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        expl.transform.position = XYZ;
        int damage = Creature.Template.MeleeDamage.Value;
        expl.InitUnitExplosion(expStrength, this, damage);
        Debug.Log("YellowFat bursts (" + expStrength + ") with damage " + damage + " and poison " + PoisonDamage);
    }
}
