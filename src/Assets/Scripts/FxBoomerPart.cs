/*
 * Part that damages units entering its box trigger while an animation window is open, then fades
 * out and destroys itself. Each animation event calls PartInZone, which flips the trigger. On
 * enabling it also spawns a dust explosion; on disabling it turns on applyParent. Once the clip
 * ends, the coroutine disables the trigger, waits lifeTime, fades the sprite over hidingTime and
 * destroys the object. SetDirection needs the collider that Awake fetches.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxBoomerPart : BaseBattleFx
{
    [SerializeField] AnimationEventHandler animationHandler;
    [SerializeField] ApplyParentByCategory applyParent;
    /// <summary>
    /// Both times are in milliseconds and are divided by 1000 for the tween.
    /// </summary>
    [SerializeField] int lifeTime = 5000;
    [SerializeField] int hidingTime = 2000;
    [SerializeField] int damage = 10;

    BoxCollider targetArea;
    float parentZ;

    public void SetParentZ(float z)
    {
        parentZ = z;
    }

    public void SetDirection(float scale)
    {
        transform.localScale = new Vector3(scale, 1f, 1f);
        Vector3 center = targetArea.center;
        // Multiplies the collider's local center x by the scale, so center x 12 with scale -1
        // becomes -12.
        center.x = scale * center.x;
        targetArea.center = center;
    }

    protected override void Awake()
    {
        base.Awake();
        targetArea = GetComponent<BoxCollider>();
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Coroutine());
    }

    IEnumerator Coroutine()
    {
        animationHandler.AnimationEvent = PartInZone;

        while (!IsClipEnded())
        {
            yield return new WaitForFixedUpdate();
        }

        // Turning the trigger off here stops damage during the fade, whatever state the last event
        // left it in.
        targetArea.enabled = false;

        var t = DOTween
            .ToAlpha(() => Sprite.color, x => Sprite.color = x, 0, hidingTime / 1000f)
            .SetUpdate(UpdateType.Fixed)
            .SetDelay(lifeTime / 1000f);

        yield return t.WaitForCompletion();

        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider col)
    {
        CommonUnitBehaviour damagedUnit = col.GetComponentInParent<CommonUnitBehaviour>();

        if (damagedUnit == null)
            return;

        // Base units take no damage from the part.
        if (damagedUnit.Type == UnitType.Base)
            return;

        // This is +1 when the unit is to the right of the part and -1 otherwise.
        int attackerX = damagedUnit.XYZ.x > transform.position.x ? 1 : -1;

        AttackManager.DoAttack(null, damagedUnit, damage, DamageType.Explosion, attackerX);
    }

    void PartInZone()
    {
        targetArea.enabled = !targetArea.enabled;

        if (targetArea.enabled)
        {
            FxDustExplosion dustExplosionObj = Instantiate(GameController.Instance.BattleEffects.FxDustExplosion);
            Vector3 pos = transform.position + targetArea.center;
            pos.y = 0;
            // The dust is placed 28 units ahead of the z given by SetParentZ, at ground height y
            // 0.
            pos.z = parentZ + 28;
            dustExplosionObj.transform.position = pos;
        }
        else
        {
            applyParent.enabled = true;
        }
    }
}
