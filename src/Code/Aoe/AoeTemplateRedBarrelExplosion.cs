/*
 * Describes the red barrel template: an 8-second, unit-tracking area that deals one explosion hit,
 * sets units burning, and burns everything inside on each poll. It also plays four visuals and is
 * sized from the barrel item's creature data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeTemplateRedBarrelExplosion : IHardcodedTemplateLoader
{
    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.DamageOnce_RedBarrel);
        effects.Add(Aoe.Effect.Igniter_RedBarrel);
        effects.Add(Aoe.Effect.ZoneFireDamage_RedBarrel);

        effects.Add(Aoe.Effect.Visual_SmallExplosionAnimation);
        effects.Add(Aoe.Effect.Visual_FireZoneSmall);
        effects.Add(Aoe.Effect.Visual_DustExplosion);
        effects.Add(Aoe.Effect.Visual_RoadCrack);
    }

    public Vector2 GetHalfSize()
    {
        // The size is read from the barrel's creature data once, when templates load.
        CreatureTemplate template = UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.item_red_barrel);
        return new Vector2(template.AoeRadius, template.AoeHalfRadiusZ);
    }

    public TimeSpan GetLifeTime()
    {
        return TimeSpan.FromSeconds(8);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.RedBarrelExplosion;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
