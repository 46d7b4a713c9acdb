/*
 * Damage word effect that draws from crit word sprites and exposes a fixed Offset for callers.
 */
using UnityEngine;

public class FxCritEffect : FxDamageWordEffect
{
    [SerializeField] SpriteHolder critWords;

    [SerializeField] SpriteRenderer damagePrefab;
    [SerializeField] Vector3 offset;

    public Vector3 Offset
    {
        get
        {
            return offset;
        }
    }

    public void Awake()
    {
        Init(critWords, damagePrefab.gameObject);
    }
}
