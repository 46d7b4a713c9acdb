/*
 * On rest, or in place of its usual pre-attack action, this zombie may play its "Fire" clip, using
 * the template's special-action probability. The weapon sound plays as the clip starts, and the
 * clip's animation event fires a volley. Each volley spends one ammo and spawns one bullet per
 * weapon charge at jittered offsets around the unit, aimed along its move direction.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class SmokerBehaviour : ZombieBehaviour {
    private int clipSpecial;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        BattleUnit.SetShieldEffects(true);
        
        clipSpecial = BattleUnit.GetClip("Fire");
    }

    protected override IEnumerator CoRest() {
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            IEnumerator e = CoSpecial();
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

    protected override IEnumerator CoDoActionBeforeAttack(int clipWait) {
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            IEnumerator e = CoSpecial();
            while (e.MoveNext()) {
                yield return e.Current;
            }
        } else {
            IEnumerator e = base.CoDoActionBeforeAttack(clipWait);
            while (e.MoveNext()) {
                yield return e.Current;
            }
        }
    }

    private IEnumerator CoSpecial() {
        SoundManager.Instance.WeaponShoot(BattleUnit.AudioSource, Creature.Weapon.Type);
        IEnumerator e = CoPlayClipOnce(clipSpecial, Shoot);
        while (e.MoveNext()) {
            yield return e.Current;
        }
    }

    private void Shoot() {
        // A whole volley costs one ammo, so a weapon with 5 charges fires 5 bullets for 1 ammo.
        Creature.Weapon.Cage.SpendAmmo(1);
        Debug.Log("Smoker shoots " + Creature.Weapon.Charges + " shots");
        for (int i = 0; i < Creature.Weapon.Charges; i++) {
            SpawnBullet(i);
        }
    }
    
    private void SpawnBullet(int i) {
        Vector3 bulletOffset;
        bulletOffset = new Vector3();
        // The integer Random.Range is used, so x gets OffsetX plus -12 to 5, mirrored by move
        // direction, and y gets -7 to 7.
        bulletOffset.x = (Creature.Weapon.OffsetX + Random.Range(-12, 6)) * Targeter.MoveDirectionX;
        bulletOffset.y = Random.Range(-7, 8);
        Vector3 bulletPos = XYZ + bulletOffset;

        Bullet bullet = Instantiate(GameController.Instance.Bullet);
        bullet.transform.position = bulletPos;
        // The bullet object sits at the jittered position, while Init receives the unit's own
        // transform position.
        bullet.Init(this, Creature.Weapon, transform.position, Creature.Weapon.ShootAngle, gameObject.layer, Targeter.MoveDirectionX, Team);
    }
}
