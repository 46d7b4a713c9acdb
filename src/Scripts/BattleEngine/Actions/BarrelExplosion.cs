/*
 * A timed damage zone for a battle item. Init reads the item's upgraded explosive value as its
 * damage and starts a countdown that destroys the object after explosionTime. While it is alive,
 * each creature entering the trigger takes melee damage credited to the item id. A zombie killed
 * this way raises a barrel-kill event.
 */
using System;
using System.Collections;
using UnityEngine;

public class BarrelExplosion : MonoBehaviour
{
  [SerializeField] private float explosionTime;
  private CreatureTemplate.CreatureType itemId;
  private int damageValue = 1;

  public void Init(CreatureTemplate.CreatureType itemId)
  {
    this.itemId = itemId;

    this.damageValue =
      (int)
        BattleItemUpgradeManager.Instance.GetParameterValue(
          itemId,
          BattleItemUpgradeManager.UpgradeType.Explosive);
    
    StartCoroutine(CoDestroy());

    BattleDebugEffects.Instance.ShowForDropArea(transform.position, GameController.Instance.EffectsParent, true, 0, Color.green);
  }

  private IEnumerator CoDestroy()
  {
    // Lifetime is measured in fixed time. An explosionTime of 0 or less skips the loop and
    // requests destruction during Init's StartCoroutine call.
    var endTime = Time.fixedTime + explosionTime;
    while (Time.fixedTime < endTime)
      yield return new WaitForFixedUpdate();

    Destroy(gameObject);
  }

  private void OnTriggerEnter(Collider collider)
  {
    var creature = collider.GetComponentInParent<CommonBehaviour>();
    if (creature != null)
    {
      // The hit pushes away from the centre: +1 when the victim is to the right, -1 otherwise,
      // including an exact tie.
      var dir = creature.XYZ.x > transform.position.x ? 1 : -1;
      Action<AttackOptions> makeDmg = o => o[AttackOption.DealerUnitId] = itemId;
      var isKilled = AttackManager.DoAttack(null, creature, this.damageValue, DamageType.Melee, dir, makeDmg);
      if (isKilled && UnitsManager.IsZombie(creature.CreatureType))
        Events.Instance.RaiseUnitKilledByBarrel();
    }
  }
}
