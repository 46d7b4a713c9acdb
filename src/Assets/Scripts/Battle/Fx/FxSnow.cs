/*
 * Plays snowflake and fog particles for a spell's visual lifetime. The flakes stop one second
 * early and the fog three seconds early. With a 10-second lifetime, the flakes stop at 9 s and the
 * fog at 7 s.
 */
using System;
using System.Collections;
using UnityEngine;

public class FxSnow : MonoBehaviour, IAoeEffectSubscriber {
    [SerializeField]
    private ParticleSystem snowFlakes;

    [SerializeField]
    private ParticleSystem snowFog;

    [SerializeField]
    private ApplySpriteOffsetY offset;

    public void AoeSubscribe(AoeObject aoe) {
        offset.ApplyOffsetY();

        TimeSpan visualLifeTime;
        // A template without VisualLifeTime falls back to zero seconds.
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.VisualLifeTime, out visualLifeTime, TimeSpan.Zero, true);

        var waitSeconds = (float) visualLifeTime.TotalSeconds - 1;
        var waitSeconds2 = (float) visualLifeTime.TotalSeconds - 3;
        StartCoroutine(this.SpawnParticles(waitSeconds, this.snowFlakes));
        StartCoroutine(this.SpawnParticles(waitSeconds2, this.snowFog));
    }

    /// <summary>
    /// Each system has its own coroutine, so both stop times run independently.
    /// </summary>
    private IEnumerator SpawnParticles(float waitSeconds, ParticleSystem system) {
        system.Play();

        yield return new WaitForSeconds(waitSeconds);

        system.Stop();
    }
}
