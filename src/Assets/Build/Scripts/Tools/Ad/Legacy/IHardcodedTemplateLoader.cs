/*
 * Supplies a fixed Aoe template, its lifetime, half size and effects, and whether it tracks units.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IHardcodedTemplateLoader
{
    Aoe.Template GetTemplate();
    TimeSpan GetLifeTime();
    Vector2 GetHalfSize();
    void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions);
    bool IsTrakingUnits();
}
