/*
 * Plays one of three numbered hit animations at random and destroys itself when the clip ends.
 */
using System.Collections;
using UnityEngine;

public class FxBulletHit : BaseBattleFx
{
    const int AnimationCount = 3;

    int currentAnimation;

    protected override void Start()
    {
        // The int overload excludes its upper bound, so the value is 1, 2 or 3 and is appended to
        // StateName.
        currentAnimation = Random.Range(1, AnimationCount + 1);
        Animator.Play(StateName + currentAnimation, 0, 0.0001f);
        StartCoroutine(Coroutine());
    }

    IEnumerator Coroutine()
    {
        // The end check runs only after at least one fixed update has passed.
        do
        {
            yield return new WaitForFixedUpdate();
        }
        while (!IsClipEnded());

        Destroy(gameObject);
    }
}
