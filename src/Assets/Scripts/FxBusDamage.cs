/*
 * Spawns a random bus-damage word sprite each time the linked base reports an attack. It
 * subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class FxBusDamage : FxDamageWordEffect
{
    [SerializeField] SpriteHolder busDamageSpriteHolder;

    [SerializeField] SpriteRenderer busDamagePrefab;
    [SerializeField] CommonBaseBehaviour baseBehaviour;

    void Awake()
    {
        // The sprite pool is set up in Awake, before Start subscribes to attacks.
        Init(busDamageSpriteHolder, busDamagePrefab.gameObject);
    }

    void Start()
    {
        if (baseBehaviour != null)
        {
            baseBehaviour.WasAttacked += OnBaseAttacked;
        }
    }

    void OnDestroy()
    {
        if (baseBehaviour != null)
        {
            baseBehaviour.WasAttacked -= OnBaseAttacked;
        }
    }

    void OnBaseAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        Spawn();
    }
}
