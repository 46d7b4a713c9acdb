/*
 * Describes a purely visual dust puff: zero size, no unit tracking, and a 1-second lifetime before
 * the object is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeTemplateSimpleDust : IHardcodedTemplateLoader
{
    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.Visual_DustExplosion);
    }

    public Vector2 GetHalfSize()
    {
        return Vector2.zero;
    }

    public TimeSpan GetLifeTime()
    {
        return TimeSpan.FromSeconds(1);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.SimpleDust;
    }

    public bool IsTrakingUnits()
    {
        return false;
    }
}
