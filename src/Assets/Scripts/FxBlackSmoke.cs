/*
 * Particle smoke that fades out on Kill and then destroys itself, raising SmokeDestroy just
 * before. After the particles fade over killTime, HideComplete waits one particle start lifetime
 * so particles already emitted can finish. The flags make Kill run once and keep coroutines from
 * starting after destruction.
 */
using System;
using System.Collections;
using UnityEngine;

public class FxBlackSmoke : MonoBehaviour
{
    [SerializeField] ParticleSystem particles;
    [SerializeField] float killTime;

    /// <summary>
    /// Starts as an empty delegate, so it can be invoked with no subscribers.
    /// </summary>
    public event Action SmokeDestroy = () => { };

    bool destroyCalled;
    bool killed;

    public void Kill()
    {
        if (killed)
            return;

        killed = true;

        Colors.HideParticles(particles, killTime, HideComplete);
    }

    public void DelayedKill(float delay)
    {
        if (destroyCalled)
            return;

        StartCoroutine(KillDelay(delay));
    }

    void HideComplete()
    {
        if (destroyCalled)
            return;

        StartCoroutine(WaitForSmokeFade());
    }

    IEnumerator WaitForSmokeFade()
    {
        // Uses the constant value of the main module's start lifetime.
        yield return new WaitForSeconds(particles.main.startLifetime.constant);

        SmokeDestroy();

        Destroy(gameObject);
    }

    IEnumerator KillDelay(float time)
    {
        yield return new WaitForSeconds(time);
        Kill();
    }

    void OnDestroy()
    {
        destroyCalled = true;
    }
}
