/*
 * Describes the grenader grenade template: one-shot explosion damage plus the small-explosion
 * igniter and fire zone, four visuals, unit tracking, and an 8-second lifetime. It takes the same
 * shape as the red barrel template, but with a fixed size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeTemplateGrenaderGrenadeExplosion : IHardcodedTemplateLoader
{
    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.DamageOnce_GrenaderGrenade);
        effects.Add(Aoe.Effect.Igniter_SmallExplosion);
        effects.Add(Aoe.Effect.ZoneFireDamage_SmallExplosion);

        effects.Add(Aoe.Effect.Visual_SmallExplosionAnimation);
        effects.Add(Aoe.Effect.Visual_FireZoneSmall);
        effects.Add(Aoe.Effect.Visual_DustExplosion);
        effects.Add(Aoe.Effect.Visual_RoadCrack);
    }

    public Vector2 GetHalfSize()
    {
        // These are half-extents, so the area spans 50 units in x and 34 in z.
        return new Vector2(25, 17); 
    }

    public TimeSpan GetLifeTime()
    {
        return TimeSpan.FromSeconds(8);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.GrenaderGrenadeExplosion;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
