/*
 * Describes the necromancer zone: a fixed-size area with only the spawner effect, no unit
 * tracking, and no timed destruction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeTemplateNecromancerZone : IHardcodedTemplateLoader
{
    private const float AoeHalfX = 35f;
    private const float AoeHalfZ = 25f;

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.Spawner_Necromancer);
    }

    public Vector2 GetHalfSize()
    {
        return new Vector2(AoeHalfX, AoeHalfZ);
    }

    public TimeSpan GetLifeTime()
    {
        // Zero means AoeObject schedules no Destroy call. With tracking off, the zone does nothing
        // until RaiseEvent delivers a Spawn event.
        return TimeSpan.Zero;
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.NecromancerZone;
    }

    public bool IsTrakingUnits()
    {
        return false;
    }
}
