/*
 * Nested enums that name area-of-effect parts: effect kinds, the option keys effects read, preset
 * templates, template option keys and events. Effects and visuals look options up by these keys,
 * with fallback defaults.
 */
using UnityEngine;

public class Aoe
{
    public enum Effect
    {
        None,
        Igniter_RedBarrel,
        Visual_FireZoneMedium,
        Visual_FireZoneSmall,
        Igniter_Molotov,
        DamageOnce_RedBarrel,
        DamageOnce_SmallExplosion,
        Igniter_SmallExplosion,
        Visual_DustExplosion,
        Visual_RoadCrack,
        Visual_SmallExplosionAnimation,
        Spawner_Necromancer,
        DamageOnce_FirefighterExplosion,
        ZoneFireDamage_Molotov,
        ZoneFireDamage_RedBarrel,
        ZoneFireDamage_SmallExplosion,
        Visual_SnowRoad,
        Freeze_Nitrogen,
        Visual_Snow,
        DamageOnce_GrenaderGrenade,
    }

    /// <summary>
    /// Keys into an effect's option table. Damage, DamageType and IgnoringTypes are read by the
    /// one-shot damage effect, each with its own default.
    /// </summary>
    public enum EffectOption
    {
        None,
        Damage,
        Interval,
        DamageType,
        IgnoringTypes,
        Creature,
        Count,
    }

    public enum Template
    {
        None,
        RedBarrelExplosion,
        MolotovExplosion,
        SmallFireExplosion,
        NecromancerZone,
        FirefighterExplosion,
        SimpleDust,
        Freeze,
        GrenaderGrenadeExplosion,
    }

    /// <summary>
    /// Keys into a template's option table. VisualLifeTime, for instance, is read as a TimeSpan by
    /// the snow visual to time its particles.
    /// </summary>
    public enum TemplateOption
    {
        None,
        HalfSize,
        LifeTime,
        TargetsUpdateDelay,
        TrackingUnits,
        VisualLifeTime,
        VisualFadeTime,
    }

    public enum Event
    {
        None,
        Spawn,
    }
}
