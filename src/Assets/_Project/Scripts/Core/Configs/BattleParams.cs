/*
 * Holds the battle tuning values read from the config dictionary under the "battleparam_" prefix,
 * as one shared instance. LoadItems reads every value in one pass, and each value falls back to
 * the default given in its call. Because LoadItems always returns true,
 * WebConfigLoader.ApplyRetrievedConfig treats this reader as fully loaded. It then calls
 * PostLoadItems on it and never passes it single keys through LoadItem.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;

public sealed class BattleParams : CommonReader
{
	/// <summary>
	/// Created when the type is initialised. With the constructor private, this is the only
	/// instance, and every caller shares its properties.
	/// </summary>
	private static BattleParams instance = new BattleParams ();

	/// <summary>
	/// The prefix passed to the base class is the ItemPrefix that ApplyRetrievedConfig compares,
	/// ignoring case, against the text up to and including the first underscore of each key.
	/// </summary>
	private BattleParams ()
		: base ( "battleparam_" )
	{
	}

	public static BattleParams Instance { get { return instance; } }

	public string HumanStartGroup { get; private set; }
	public string ZombieStartGroup { get; private set; }
	public string ZombieSpawnDensity { get; private set; }
	public bool FriendlyFireOn { get; private set; }
	public bool MoraleOn { get; private set; }
	public bool RandomAgility { get; private set; }
	public bool RandomAggression { get; private set; }
	public bool RandomMoveSpeed { get; private set; }
	public bool RandomCritChance { get; private set; }
	public bool SpawnAfterDeathOn { get; private set; }

	public int ZombieResurrectHPPercent { get; private set; }

	public string NoiseZombieDeck { get; private set; }

	public int NoiseReduceSpeed { get; private set; }

	public int NoiseCooldownSec { get; private set; }

	public int WaterGainSpeedPer10Seconds { get; private set; }

	public int PVPWaterGainSpeedPer10Seconds { get; private set; }

	public string PVPLeftTeam { get; private set; }
	public string PVPRightTeam { get; private set; }

	public int BonusZombieRage { get; private set; }

	public int BonusZombieRageChance { get; private set; }

	public int StartingManaResource { get; private set; }
	public float StartingCooldownSkipSeconds { get; private set; }

	public int ShieldSize { get; private set; }
	public int ShieldRadius { get; private set; }
	public int DemonBonusDmg { get; private set; }
	public int WaterBuffDropAmount { get; private set; }


	public float EliteHumanChance { get; private set; }

	public int BanditTruckMissionId { get; private set; }
	public int BanditTruckAttackCooldown { get; private set; }

	public string RandomSpawnZombies { get; private set; }

	public float GrenaderGrenadeCooldownSeconds { get; private set; }
	public float UnitFreezeDebuffTime { get; private set; }
	public int GrenaderGrenadeDamage { get; private set; }

	//Psychic
	public float PsyPushSpeed { get; private set; }
	public float PsyMaxPushDistance { get; private set; }
	public float PsyPushForce { get; private set; }

	/// <summary>
	/// Nothing is cleared here, so the previous config's values stay until LoadItems runs. Since
	/// LoadItems assigns every property on each call, every apply replaces all of them, with
	/// defaults filling any missing keys.
	/// </summary>
	public override void ClearLoadedItems ()
	{
	}

	/// <summary>
	/// Each call passes a key, a default and a flag to the base class. Whole-number values are
	/// unboxed as long, because Newtonsoft stores JSON integers as Int64, and then narrowed to int.
	/// Fractional values go through Convert.ToSingle, which accepts any boxed numeric type, so a
	/// JSON value of 2 or 2.5 both become a float.
	/// </summary>
	public override bool LoadItems ( Dictionary<string, object> dict )
	{
		HumanStartGroup = ( string )GetPrefixedValue ( dict, "humanStartGroup", string.Empty, true );
		// Unlike most keys here, this one and noiseZombieDeck pass false as the last argument.
		ZombieStartGroup = ( string )GetPrefixedValue ( dict, "zombieStartGroup", string.Empty, false );
		ZombieSpawnDensity = ( string )GetPrefixedValue ( dict, "zombieSpawnDensity", string.Empty, true );
		FriendlyFireOn = ( bool )GetPrefixedValue ( dict, "friendlyFireOn", true, true );
		MoraleOn = ( bool )GetPrefixedValue ( dict, "moraleOn", true, true );
		RandomAgility = ( bool )GetPrefixedValue ( dict, "randomAgility", true, true );
		RandomAggression = ( bool )GetPrefixedValue ( dict, "randomAggression", true, true );
		RandomMoveSpeed = ( bool )GetPrefixedValue ( dict, "randomMoveSpeed", true, true );
		RandomCritChance = ( bool )GetPrefixedValue ( dict, "randomCritChance", true, true );
		SpawnAfterDeathOn = ( bool )GetPrefixedValue ( dict, "spawnAfterDeathOn", true, true );

		// The default is 100 when the key is absent.
		ZombieResurrectHPPercent = ( int )( long )GetPrefixedValue ( dict, "zombieResurrectHPPercent", 100, true );

		NoiseZombieDeck = ( string )GetPrefixedValue ( dict, "noiseZombieDeck", string.Empty, false );

		NoiseReduceSpeed = ( int )( long )GetPrefixedValue ( dict, "noiseReduceSpeed", 100, true );

		NoiseCooldownSec = ( int )( long )GetPrefixedValue ( dict, "noiseCooldownSec", 0, true );
		
		WaterGainSpeedPer10Seconds = ( int )( long )GetPrefixedValue ( dict, "waterGainSpeedPer10Seconds", 0, true );
		
		PVPWaterGainSpeedPer10Seconds = ( int )( long )GetPrefixedValue ( dict, "pvpWaterGainSpeedPer10Seconds", 0, true );
		
		PVPLeftTeam = ( string )GetPrefixedValue ( dict, "pvpLeftTeam", string.Empty, true );

		PVPRightTeam = ( string )GetPrefixedValue ( dict, "pvpRightTeam", string.Empty, true );

		BonusZombieRage = ( int )( long )GetPrefixedValue ( dict, "bonusZombieRage", 40, true );

		BonusZombieRageChance = ( int )( long )GetPrefixedValue ( dict, "bonusZombieRageChance", 10, true );
		
		StartingManaResource = ( int )( long )GetPrefixedValue ( dict, "startingManaResource", 0, true );
		// Convert.ToSingle is used rather than a cast, so an integer in the JSON, such as 3, is
		// also accepted and becomes 3.0f.
		StartingCooldownSkipSeconds = Convert.ToSingle ( GetPrefixedValue ( dict, "startingCooldownSkipSeconds", 0.0f, true ) );

		// These two keys start with a capital letter, unlike the other keys in this method.
		ShieldSize = ( int )( long )GetPrefixedValue ( dict, "ShieldSize", 1, true );
		ShieldRadius = ( int )( long )GetPrefixedValue ( dict, "ShieldRadius", 1, true );

		DemonBonusDmg = ( int )( long )GetPrefixedValue ( dict, "demonBonusDmg", 1, true );

		WaterBuffDropAmount = ( int )( long )GetPrefixedValue ( dict, "waterBuffDropAmount", 1, true );

		EliteHumanChance = Convert.ToSingle ( GetPrefixedValue ( dict, "eliteHumanChance", 1.0f, true ) );

		// The default here is -1, whereas the other whole-number defaults are zero or positive.
		BanditTruckMissionId = ( int )( long )GetPrefixedValue ( dict, "banditTruckMissionId", -1, true );
		BanditTruckAttackCooldown = ( int )( long )GetPrefixedValue ( dict, "banditTruckAttackCooldown", 3, true );

		RandomSpawnZombies = ( string )GetPrefixedValue ( dict, "randomSpawnZombies", string.Empty, true );

		GrenaderGrenadeCooldownSeconds = Convert.ToSingle ( GetPrefixedValue ( dict, "grenaderGrenadeCooldownSeconds", 0, true ) );
		UnitFreezeDebuffTime = Convert.ToSingle ( GetPrefixedValue ( dict, "unitFreezeDebuffTime", 1, true ) );
		GrenaderGrenadeDamage = ( int )( long )GetPrefixedValue ( dict, "grenaderGrenadeDamage", 1, true );

		// These defaults are given as int literals, and Convert.ToSingle turns them into floats:
		// 100 becomes 100f and 200 becomes 200f.
		PsyPushSpeed = Convert.ToSingle ( GetPrefixedValue ( dict, "psyPushSpeed", 100, true ) );
		PsyMaxPushDistance = Convert.ToSingle ( GetPrefixedValue ( dict, "psyMaxPushDistance", 200, true ) );
		PsyPushForce= Convert.ToSingle ( GetPrefixedValue ( dict, "psyPushForce", 0.5f, true ) );

		// Returning true puts this reader in the succeeded list of ApplyRetrievedConfig, so its
		// PostLoadItems runs after all readers have loaded.
		return true;
	}
}
