/*
 * Owns the effect registry and builds one AoeTemplate per hardcoded loader, then spawns AoeObjects
 * from those templates. Awake creates the effects storage as a child. Load must run before
 * GetTemplate or Spawn, and it loads the effects first because template building resolves each
 * effect key against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AoeStorage_Templates : MonoBehaviour
{
    [SerializeField]
    AoeStorage_Effects effectsPrfab;

    AoeStorage_Effects effects;

    Dictionary<Aoe.Template, AoeTemplate> templates;
    List<IHardcodedTemplateLoader> hardcodedLoaders;

    private void Awake()
    {
        // The prefab is instantiated rather than used directly, so Clear and Load work on a scene
        // copy parented under this object.
        effects = Instantiate(effectsPrfab);
        effects.transform.SetParent(gameObject.transform, false);
    }

    public void Clear()
    {
        effects.Clear();
        templates = new Dictionary<Aoe.Template, AoeTemplate>();
        hardcodedLoaders = new List<IHardcodedTemplateLoader>();
    }

    public void Load()
    {
        Clear();
        effects.Load();

        hardcodedLoaders.Add(new AoeTemplateMolotovExplosion());
        hardcodedLoaders.Add(new AoeTemplateRedBarrelExplosion());
        hardcodedLoaders.Add(new AoeTemplateSmallFireExplosion());
        hardcodedLoaders.Add(new AoeTemplateNecromancerZone());
        hardcodedLoaders.Add(new AoeTemplateFirefighterExplosion());
        hardcodedLoaders.Add(new AoeTemplateSimpleDust());

        hardcodedLoaders.Add(new AoeTemplateFreeze());
        hardcodedLoaders.Add(new AoeTemplateGrenaderGrenadeExplosion());

        LoadHardcodeTemplates();
    }

    /// <summary>
    /// For each loader, three template options are set, then AddEffects may add more (Freeze adds
    /// visual timings). Setting any of the first three again would throw. Effect keys keep the
    /// order the loader gives. Two loaders returning the same GetTemplate make Add throw.
    /// </summary>
    private void LoadHardcodeTemplates()
    {
        foreach (IHardcodedTemplateLoader loader in hardcodedLoaders)
        {
            AoeTemplate template = new AoeTemplate();
            AoeOptions<Aoe.TemplateOption> options = new AoeOptions<Aoe.TemplateOption>();

            options[Aoe.TemplateOption.LifeTime] = loader.GetLifeTime();
            options[Aoe.TemplateOption.HalfSize] = loader.GetHalfSize();
            options[Aoe.TemplateOption.TrackingUnits] = loader.IsTrakingUnits();

            List<Aoe.Effect> effectTypes = new List<Aoe.Effect>();
            loader.AddEffects(effectTypes, options);

            template.CreateTemplate(GetSubscribers(effectTypes), options);

            templates.Add(loader.GetTemplate(), template);
        }
    }

    List<IAoeEffectSubscriber> GetSubscribers(List<Aoe.Effect> effectsTypes)
    {
        // Any effect key missing from the registry throws here, which aborts the loading loop.
        return effectsTypes.Select(c => effects.GetSubscriber(c)).ToList();
    }

    public AoeTemplate GetTemplate(Aoe.Template template)
    {
        if (!templates.ContainsKey(template))
        {
            throw new Exception("Aoe template not found: " + template);
        }
        return templates[template];
    }

    /// <summary>
    /// The new object is parented under the controller's AoeTemplates while keeping world position.
    /// Its position is set before Init because Init runs the first poll immediately.
    /// </summary>
    public AoeObject Spawn(Aoe.Template template, Vector3 xyz)
    {
        GameObject gameObject = new GameObject("AOE_" + template.ToString());
        AoeObject aoe = gameObject.AddComponent<AoeObject>();
        aoe.transform.SetParent(GameController.Instance.AoeTemplates.transform, true);
        aoe.XYZ = xyz;
        aoe.Init(GetTemplate(template));
        return aoe;
    }
}
