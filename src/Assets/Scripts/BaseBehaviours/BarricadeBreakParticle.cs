/*
 * Moves a debris piece by hand each physics step: gravity pulls its velocity down, it spins at a
 * fixed rate, and it stops at a ground height that depends on its depth. Landing starts a delayed
 * alpha fade that destroys the object, and OnDestroy kills the fade if the object goes first.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Piece of a broken barricade: thrown up to a side, spinning, falls to the road, lies a while and fades.
/// </summary>
public class BarricadeBreakParticle : MonoBehaviour
{
    private const float Gravity = 600f;
    private const float GroundY = -3f;
    private const float LieTime = 2f;
    private const float FadeTime = 1f;

    [SerializeField]
    private SpriteRenderer sprite;

    private Vector3 velocity;
    private float angularSpeed;
    private float groundY;
    private bool landed;
    private Tweener fadeTween;

    public void Init(Vector3 position, Transform container)
    {
        transform.SetParent(container, true);

        // Picks left or right. The spin below takes the opposite sign of the throw.
        int side = Random.Range(0, 2) == 0 ? 1 : -1;
        // The integer Range excludes its maximum, so z shifts by -15 to 15.
        float z = position.z + Random.Range(-15, 16);
        transform.position = new Vector3(position.x + Random.Range(-10, 11), position.y + Random.Range(20, 40), z);

        velocity = new Vector3(Random.Range(60f, 140f) * side, Random.Range(150f, 250f), 0f);
        angularSpeed = Random.Range(360f, 720f) * -side;
        groundY = GroundY + ApplySpriteOffsetY.Get(z);
    }

    private void FixedUpdate()
    {
        if (landed)
            return;

        float dt = Time.fixedDeltaTime;
        // Each step takes 600 × dt from the vertical speed; at dt 0.02 that is 12, so 200 becomes
        // 188.
        velocity.y -= Gravity * dt;
        Vector3 pos = transform.position + velocity * dt;
        transform.Rotate(new Vector3(0f, 0f, angularSpeed * dt));

        // Only a falling piece can land, so a piece that starts below groundY still rises first.
        if (velocity.y < 0 && pos.y <= groundY)
        {
            pos.y = groundY;
            landed = true;
            fadeTween = DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 0f, FadeTime)
                .SetDelay(LieTime)
                .OnComplete(() => Destroy(gameObject))
                .OnKill(() => fadeTween = null);
        }

        transform.position = pos;
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref fadeTween);
    }
}
