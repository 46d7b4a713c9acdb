/*
 * Describes the molotov template: a unit-tracking area that lasts BurningTime seconds, sets newly
 * entering units burning, damages every unit inside on each poll, and shows a medium fire zone.
 * Its size comes from the molotov item's creature data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeTemplateMolotovExplosion : IHardcodedTemplateLoader
{
    /// <summary>
    /// Also serves as the template's lifetime, so the area lasts 3 seconds.
    /// </summary>
    public const float BurningTime = 3f;

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.Igniter_Molotov);
        effects.Add(Aoe.Effect.ZoneFireDamage_Molotov);

        effects.Add(Aoe.Effect.Visual_FireZoneMedium);
    }

    public Vector2 GetHalfSize()
    {
        CreatureTemplate template = UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.item_molotov);
        return new Vector2(template.AoeRadius, template.AoeHalfRadiusZ);
    }

    public TimeSpan GetLifeTime()
    {
        return TimeSpan.FromSeconds(BurningTime);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.MolotovExplosion;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
