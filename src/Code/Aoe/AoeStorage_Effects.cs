/*
 * Builds the registry that maps each Aoe.Effect to one configured effect object, which templates
 * fetch as subscribers. Load clears the registry, adds the hardcoded effects with their options,
 * then wraps each inspector-listed prefab in an AoeEffectPrefab. Some damage values come from
 * BattleItemUpgradeManager upgrade parameters read at load time. A key registered twice, whether
 * hardcoded and in the list or twice in the list, makes Dictionary.Add throw. GetSubscriber works
 * only after Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AoeStorage_Effects : MonoBehaviour
{
    /// <summary>
    /// Inspector-filled pairs of effect key and prefab, loaded after the hardcoded effects.
    /// </summary>
    [SerializeField]
    List<VisualEffect> visualEffects;

    [Serializable]
    class VisualEffect
    {
        [SerializeField]
        Aoe.Effect type;

        [SerializeField]
        GameObject prefab;

        public Aoe.Effect EffectType { get { return type; } }

        /// <summary>
        /// Each read returns a new, empty options set, so prefab effects are initialised with no
        /// options.
        /// </summary>
        public AoeOptions<Aoe.EffectOption> Options { get { return new AoeOptions<Aoe.EffectOption>(); } }

        public GameObject Prefab { get { return prefab; } }
    }

    /// <summary>
    /// Stays null until Clear or Load runs.
    /// </summary>
    Dictionary<Aoe.Effect, IAoeEffectInitializer> effects;

    public void Clear()
    {
        effects = new Dictionary<Aoe.Effect, IAoeEffectInitializer>();
    }

    public void Load()
    {
        // Clearing first makes a repeated Load rebuild from empty instead of failing on duplicate
        // keys.
        Clear();

        LoadHardcodeEffects();

        foreach (VisualEffect visualEffectInfo in visualEffects)
        {
            AoeEffectPrefab effect = new AoeEffectPrefab(visualEffectInfo.Prefab);
            effect.AoeEffectInit(visualEffectInfo.Options);
            effects.Add(visualEffectInfo.EffectType, effect);
        }
    }

	private void LoadHardcodeEffects()
	{
		AoeOptions<Aoe.EffectOption> options;
		BattleItemUpgradeManager manager = BattleItemUpgradeManager.Instance;
		CreatureTemplate.CreatureType _molotov = CreatureTemplate.CreatureType.item_molotov;
        CreatureTemplate.CreatureType _barrel = CreatureTemplate.CreatureType.item_red_barrel;
		TimeSpan _interval = FireManager.DefaultInterval;
        // The upgrade values are read once per Load. The (int) casts drop any fractional part.
        int _barrelDamage = (int)manager.GetParameterValue(_barrel, BattleItemUpgradeManager.UpgradeType.Explosive);

		int _damageMolotov = (int)manager.GetParameterValue(_molotov, BattleItemUpgradeManager.UpgradeType.FireDamage);
		int _damageBarrel = (int)manager.GetParameterValue(_barrel, BattleItemUpgradeManager.UpgradeType.FireDamage);




		#region Бутылка с зажигательной смесью

		// Each effect gets its own options instance, because the indexer rejects setting a key a
		// second time. The igniter needs Damage and Interval, while zone fire damage reads only
		// Damage.
		options = new AoeOptions<Aoe.EffectOption>();
		options[Aoe.EffectOption.Damage] = _damageMolotov;
		options[Aoe.EffectOption.Interval] = _interval;

		AoeEffect_igniter effect_molotovIgniter = new AoeEffect_igniter();
		effect_molotovIgniter.AoeEffectInit(options);
		effects.Add(Aoe.Effect.Igniter_Molotov, effect_molotovIgniter);

		options = new AoeOptions<Aoe.EffectOption>();
		options[Aoe.EffectOption.Damage] = _damageMolotov;

		AoeEffect_zoneFireDamage effect_molotovDamage = new AoeEffect_zoneFireDamage();
		effect_molotovDamage.AoeEffectInit(options);
		effects.Add(Aoe.Effect.ZoneFireDamage_Molotov, effect_molotovDamage);

		#endregion



		#region Красная бочка

		// This follows the same pattern as the molotov, but uses the barrel's FireDamage upgrade.
		// The barrel's explosion damage is the separate Explosive value used below.
		options = new AoeOptions<Aoe.EffectOption>();
		options[Aoe.EffectOption.Damage] = _damageBarrel;
		options[Aoe.EffectOption.Interval] = _interval;

		AoeEffect_igniter effect_redIgniter = new AoeEffect_igniter();
		effect_redIgniter.AoeEffectInit(options);
		effects.Add(Aoe.Effect.Igniter_RedBarrel, effect_redIgniter);

		options = new AoeOptions<Aoe.EffectOption>();
		options[Aoe.EffectOption.Damage] = _damageBarrel;

		AoeEffect_zoneFireDamage effect_redDamage = new AoeEffect_zoneFireDamage();
		effect_redDamage.AoeEffectInit(options);
		effects.Add(Aoe.Effect.ZoneFireDamage_RedBarrel, effect_redDamage);

		#endregion



        #region Необычный зомби

        // Fixed damage of 5, not driven by upgrades.
        options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.Damage] = 5;
        options[Aoe.EffectOption.Interval] = _interval;

        AoeEffect_igniter effect_stranthIgniter = new AoeEffect_igniter();
        effect_stranthIgniter.AoeEffectInit(options);
        effects.Add(Aoe.Effect.Igniter_SmallExplosion, effect_stranthIgniter);

        options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.Damage] = 5;

        AoeEffect_zoneFireDamage effect_stranthDamage = new AoeEffect_zoneFireDamage();
        effect_stranthDamage.AoeEffectInit(options);
        effects.Add(Aoe.Effect.ZoneFireDamage_SmallExplosion, effect_stranthDamage);

        #endregion 



		#region Урон в зоне

        // The one-shot explosions all use the Explosion damage type and list UnitType.Base in
        // IgnoringTypes. Each entry gets its own array.
        options = new AoeOptions<Aoe.EffectOption>();
		options[Aoe.EffectOption.DamageType] = DamageType.Explosion;
		options[Aoe.EffectOption.Damage] = _barrelDamage;
        options[Aoe.EffectOption.IgnoringTypes] = new UnitType[] { UnitType.Base };

        AoeEffect_damageOnce effect_redDamageOnce = new AoeEffect_damageOnce();
        effect_redDamageOnce.AoeEffectInit(options);
		effects.Add(Aoe.Effect.DamageOnce_RedBarrel, effect_redDamageOnce);

        options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.DamageType] = DamageType.Explosion;
        options[Aoe.EffectOption.Damage] = 75;
        options[Aoe.EffectOption.IgnoringTypes] = new UnitType[] { UnitType.Base };

        AoeEffect_damageOnce effect_damageOnce = new AoeEffect_damageOnce();
        effect_damageOnce.AoeEffectInit(options);
        effects.Add(Aoe.Effect.DamageOnce_SmallExplosion, effect_damageOnce);

        options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.DamageType] = DamageType.Explosion;
        options[Aoe.EffectOption.Damage] = 35;
        options[Aoe.EffectOption.IgnoringTypes] = new UnitType[] { UnitType.Base };

        AoeEffect_damageOnce effect_damageFireman = new AoeEffect_damageOnce();
        effect_damageFireman.AoeEffectInit(options);
        effects.Add(Aoe.Effect.DamageOnce_FirefighterExplosion, effect_damageFireman);

        #endregion


        // The spawner reads Creature and Count, so each Spawn event here creates one creature.
        options = new AoeOptions<Aoe.EffectOption>();
		options[Aoe.EffectOption.Creature] = CreatureTemplate.CreatureType.z_blackSkeleton;
		options[Aoe.EffectOption.Count] = 1;

		AoeEffect_spawner effect_spawner = new AoeEffect_spawner();
		effect_spawner.AoeEffectInit(options);
		effects.Add(Aoe.Effect.Spawner_Necromancer, effect_spawner);


        // The freeze effect is initialised with an empty options set.
        options = new AoeOptions<Aoe.EffectOption>();

        AoeEffect_freeze effect_freeze = new AoeEffect_freeze();
        effect_freeze.AoeEffectInit(options);
        effects.Add(Aoe.Effect.Freeze_Nitrogen, effect_freeze);


        options = new AoeOptions<Aoe.EffectOption>();
        options[Aoe.EffectOption.DamageType] = DamageType.Explosion;
        options[Aoe.EffectOption.Damage] = BattleParams.Instance.GrenaderGrenadeDamage;
        options[Aoe.EffectOption.IgnoringTypes] = new UnitType[] { UnitType.Base };

        AoeEffect_damageOnce effect_grenader_grenade = new AoeEffect_damageOnce();
        effect_grenader_grenade.AoeEffectInit(options);
        effects.Add(Aoe.Effect.DamageOnce_GrenaderGrenade, effect_grenader_grenade);
	}

	/// <summary>
	/// Throws on an unknown key. The returned object is the single registered instance, so every
	/// template that lists an effect shares it.
	/// </summary>
	public IAoeEffectSubscriber GetSubscriber(Aoe.Effect type)
    {
        if (!effects.ContainsKey(type))
        {
            throw new Exception("AoeEffect not found: " + type);
        }

        return effects[type];
    }
}
