/*
 * A capsule trigger that heals every non-bandit creature entering it by the medkit's upgraded
 * healing value, read once in Awake along with the collider size. Explode plays the medkit sound
 * and stores a callback. The callback fires once, on the animation handler's next event, because
 * the handler unsubscribes before calling it.
 */
using System;
using UnityEngine;

public class HealExplosion : MonoBehaviour
{
  public const float ColliderRadius = 20f;
  public const float ColliderLength = 130;
  [SerializeField] private AnimationEventHandler eventHandler;
  private Action onExploded;
  private int healValue = 1;

  void Awake()
  {
    healValue =(int)BattleItemUpgradeManager.Instance.GetParameterValue(
        CreatureTemplate.CreatureType.item_medkit,
        BattleItemUpgradeManager.UpgradeType.Healing);
        
    var capsuleCollider = GetComponent<CapsuleCollider>();
    capsuleCollider.radius = ColliderRadius;
    capsuleCollider.height = ColliderLength;
    capsuleCollider.center = new Vector3(0, ColliderRadius, 0);
  }

  public void Explode(Action onExploded)
  {
    this.onExploded = onExploded;
    SoundManager.Instance.UseMedkit();
    eventHandler.AnimationEvent += OnAnimationExplosionFinish;
  }

  private void OnAnimationExplosionFinish()
  {
    eventHandler.AnimationEvent -= OnAnimationExplosionFinish;
    // A null callback is allowed; the animation still unsubscribes.
    if (onExploded != null)
      onExploded(); 
  }

  void OnTriggerEnter(Collider collider)
  {    
    var creature = collider.GetComponentInParent<CommonBehaviour>();
    if (creature != null && !UnitsManager.IsBandit(creature.CreatureType))
      creature.Heal(healValue);    
  }
}
