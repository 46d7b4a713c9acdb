/*
 * Holds the effect list and template options for one AOE kind. CreateTemplate fills it once, and
 * SubscribeObject later attaches every effect to an AoeObject, so CreateTemplate must come first.
 */
using System;
using System.Collections.Generic;

public class AoeTemplate
{
    public AoeTemplate()
    {
    }

    private bool Created { get; set; }
    
    private List<IAoeEffectSubscriber> Effects { get; set; }
    public AoeOptions<Aoe.TemplateOption> Options { get; private set; }

    public void CreateTemplate(List<IAoeEffectSubscriber> effects, AoeOptions<Aoe.TemplateOption> options)
    {
        if (Created)
        {
            throw new Exception("AoeTemplate already created");
        }
        
        Created = true;
        
        bool trackingUnits;
        // When units are tracked, the passed options object itself is changed so that targets
        // refresh with a delay of 1.
        options.TryGetOption( Aoe.TemplateOption.TrackingUnits, out trackingUnits, true, true);
        if (trackingUnits)
        {
            options[Aoe.TemplateOption.TargetsUpdateDelay] = 1f;
        }
            
        Effects = effects;
        Options = options;
    }

    public void SubscribeObject(AoeObject obj)
    {
        foreach (var effect in Effects)
        {
            effect.AoeSubscribe(obj);
        }
    }
}
