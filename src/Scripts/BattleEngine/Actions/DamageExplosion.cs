/*
 * A short-lived sphere trigger that damages creatures entering it, set up by one of two
 * initializers. InitUnitExplosion picks a radius and damage multiplier from strength and
 * self-destroys after 0.1 s. InitLightingExplosion uses fixed fire damage and radius for the given
 * time. Bases are skipped, and a dealer implementing IPoisonExplosionApplyer also poisons each
 * victim.
 */
using UnityEngine;

public class DamageExplosion : MonoBehaviour
{
  private const int LightingDmg = 300;
  private const int LightingExpRadius = 50;

  private CommonBehaviour dealer;
  private SphereCollider coll;
  private DamageType damageType;
  private int dmg;

  void Awake()
  {
    coll = GetComponent<SphereCollider>();
  }
  
  public void InitUnitExplosion(int strength, CommonUnitBehaviour unit, int damageValue)
  {
    damageType = DamageType.Explosion;
    dealer = unit;

    float mul = 0;
    // Strength trades reach for damage: with damageValue 10, strength 1 hits for 20 in radius 20,
    // strength 2 for 10 in radius 40, and strength 3 for 5 in radius 100.
    switch (strength)
    {
      case 1:
        mul = 2;
        coll.radius = 20;
        break;
      case 2:
        mul = 1;
        coll.radius = 40;
        break;
      case 3:
        mul = 0.5f;
        coll.radius = 100;
        break;
      default:
        throw new System.InvalidOperationException("DamageExplosion unexpected strength: " + strength + "; dealer: " + unit.CreatureType);
    }

    dmg = Mathf.RoundToInt(damageValue * mul);

    Destroy(gameObject, 0.1f);
  }

  public void InitLightingExplosion(CommonBehaviour dealer, float explosionTime)
  {
    this.dealer = dealer;
    damageType = DamageType.Fire;
    dmg = LightingDmg;
    coll.radius = LightingExpRadius;
    Destroy(gameObject, explosionTime);
  }

  void OnTriggerEnter(Collider collider)
  {
    var creature = collider.GetComponentInParent<CommonBehaviour>();
    if (creature == null)
      return;

    if( creature.Type == UnitType.Base )
      return;
    
    var dir = creature.XYZ.x > transform.position.x ? 1 : -1;
    AttackManager.DoAttack(dealer, creature, dmg, damageType, dir, null);

    var invoker = dealer as IPoisonExplosionApplyer;
    if( invoker != null )
      GameController.Instance.PoisonManager.MakeRepeatDamage(creature, invoker.PoisonDamage);
  }
}
