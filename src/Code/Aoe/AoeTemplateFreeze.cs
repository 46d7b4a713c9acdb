/*
 * Describes the Freeze template: a 9-second area that tracks units and is sized from the nitrogen
 * item's creature data. It combines snow visuals with the Freeze_Nitrogen effect. AddEffects also
 * sets VisualLifeTime to 6 s and VisualFadeTime to 3 s, which sum to the 9-second lifetime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeTemplateFreeze : IHardcodedTemplateLoader
{
    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        templateOptions[Aoe.TemplateOption.VisualLifeTime] = TimeSpan.FromSeconds(FreezeLifeSeconds);
        templateOptions[Aoe.TemplateOption.VisualFadeTime] = TimeSpan.FromSeconds(FreezeFadeSeconds);

        effects.Add(Aoe.Effect.Visual_SnowRoad);
        effects.Add(Aoe.Effect.Freeze_Nitrogen);

        effects.Add(Aoe.Effect.Visual_Snow);
    }

    public Vector2 GetHalfSize()
    {
        // The size is read from the creature data when templates load. AoeRadius is the x
        // half-extent and AoeHalfRadiusZ is the z half-extent.
        CreatureTemplate template = UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.item_nitrogen);
        return new Vector2(template.AoeRadius, template.AoeHalfRadiusZ);
    }

    public TimeSpan GetLifeTime()
    {
        return TimeSpan.FromSeconds(9);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.Freeze;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }

    public const float FreezeLifeSeconds = 6f;
    public const float FreezeFadeSeconds = 3f;
}
