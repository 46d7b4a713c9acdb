/*
 * Places a short-lived burning sprite near a target with random jitter, and destroys it after
 * BurnTime seconds.
 */
using UnityEngine;

public class FxBurning : MonoBehaviour
{
    public const float BurnTime = 0.6f;

    [SerializeField] Animator animator;

    public void Ignite(Vector3 target, bool moving = true)
    {
        // Range(0, 2) returns 0 or 1, so about half the time the second burning clip plays.
        if (Random.Range(0, 2) == 1)
        {
            animator.Play("burning2");
        }

        if (moving)
            target += new Vector3(Random.Range(-4, 0), 10 + Random.Range(-10, 10), -0.01f);
        else
            target += new Vector3(Random.Range(-10, 10), Random.Range(-5, 5), -0.01f);

        transform.position = target;

        Destroy(gameObject, BurnTime);
    }
}
