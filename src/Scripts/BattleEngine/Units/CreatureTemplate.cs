/*
 * Holds the configured stats of one creature or item type, plus the shared catalogue of creature
 * types. CreatureType packs humans, items, zombies, bandits and special humans into numbered
 * blocks whose markers drive AllUnitIds. The Behaviours map, plus fallbacks in
 * TryGetBehaviourType, picks the component class for a type. Nested types carry cost, purchase
 * condition and morale parameters, and GetUpgradeableValue reads the stat an upgrade type targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreatureTemplate
{
  /// <summary>
  /// Backing field so the MoveSpeedVisual setter can reject negative speeds.
  /// </summary>
  private int moveSpeedVisual;

  /// <summary>
  /// Explicit behaviour classes per type; unlisted types fall back to the rules in
  /// TryGetBehaviourType. Two bandit types share HumanRangeBehaviour.
  /// </summary>
  private static readonly Dictionary<CreatureType, Type> Behaviours = new Dictionary<CreatureType, Type>
  {
    {CreatureType.h_charlotte, typeof (Charlotte)},
    {CreatureType.h_flamethrower, typeof (FlamethrowerBehaviour)},
    {CreatureType.h_soldierCap, typeof (SoldierCapBehaviour)},
    {CreatureType.h_medic, typeof (MedicBehaviour)},
    {CreatureType.h_grenader, typeof(GrenaderBehaviour)},
    {CreatureType.h_saw, typeof(SawBehaviour)},
    
    {CreatureType.z_witch, typeof (WitchBehaviour)},
    {CreatureType.z_boomer, typeof (BoomerBehaviour)},
    {CreatureType.z_boss, typeof (BossBehaviour)},
    {CreatureType.z_megavolt, typeof (MegavoltBehaviour)},
    {CreatureType.z_smoker, typeof (SmokerBehaviour)},
    {CreatureType.z_kamikaze, typeof (KamikazeBehaviour)},
    {CreatureType.z_yellowFat, typeof (YellowFatBehaviour)},
    {CreatureType.z_shielder, typeof (ShielderBehaviour)},
    {CreatureType.z_demon, typeof(DemonBehaviour)},
    {CreatureType.z_cop, typeof(CopBehaviour)},
    {CreatureType.z_undead, typeof(UndeadBehaviour)},
    {CreatureType.z_necromancer, typeof(NecromancerBehaviour)},
    {CreatureType.z_puke, typeof(PukeBehaviour)},
    {CreatureType.z_freehugs, typeof (TutorialZombieBehaviour)},
    {CreatureType.z_dog, typeof (DogBehaviour)},
    {CreatureType.z_psy, typeof(PsyBehaviour)},
    {CreatureType.z_preAlien, typeof(PreAlienBehaviour)},
    
    {CreatureType.b_farmer, typeof (HumanRangeBehaviour)},
    {CreatureType.b_cap, typeof (HumanRangeBehaviour)},
  };
    
  
  /// <summary>
  /// Sub-objects start non-null so config loading can set values on them; Weapon, Cost,
  /// BuyCondition and PushInfo stay null until assigned.
  /// </summary>
  public CreatureTemplate()
  {
    DamageResist = new DamageResist();
    MeleeDamage = new Damage(DamageType.Melee, 0, 0);
    MoraleV2 = new MoraleV2Params();
    PoisonDamage = new Damage(DamageType.Poison, 0, 0);
  }

  /// <summary>
  /// Each block is a half-open range: its Begin marker holds the base number and its End marker is
  /// one past the last member. None and HumanPeopleBegin are both 0, so h_naked is 1; ZombiesBegin
  /// is 200, so z_naked is 201. New members belong just before the End marker.
  /// </summary>
  public enum CreatureType
  {
    None,
    HumanPeopleBegin = 0,
    h_naked,
    h_farmer,
    h_charlotte,
    h_builder,
    h_carlos,
    h_omon,
    h_sheriff,
    h_chopper,
    h_policeman,
    h_base,
    h_cop,
    h_welder,
    h_puke,
    h_cheechmarin,
    h_glenn,
    h_firefighter,
    h_flamethrower,
    h_jailer,
    h_jailerrifle,
    h_ballisticShielder,
    h_soldierCap,
    h_medic,
    h_judi,
    h_grenader,
    h_saw,
    HumanPeopleEnd,
    
    /// <summary>
    /// Items run from item_barrel at 101 to item_grenade at 108, with HumanItemsEnd at 109.
    /// </summary>
    HumanItemsBegin = 100,
    item_barrel,
    item_medkit,
    item_generator,
    item_red_barrel,
    item_bomb,
    item_molotov,
    item_nitrogen,
    item_grenade,    
    HumanItemsEnd,

    ZombiesBegin = 200,
    z_naked,
    z_nakedRun,
    z_puke,
    z_cop,
    z_boomer,
    z_hunter,
    z_builder,
    z_witch,
    z_skeleton,
    z_smoker,
    z_base,
    z_yellow,
    z_boss,
    z_soldierfat,
    z_bulletproof,
    z_cheechmarin,
    z_copsmall,
    z_megavolt,
    z_blackSkeleton,
    z_kamikaze,
    z_yellowFat,
    z_shielder,
    z_demon,
    z_firefighter,
    z_skeletonMillitary,
    z_undead,
    z_necromancer,
    z_paramedic,
    z_freehugs,
    z_dog,
    z_chinese,
    z_girl,
    z_chineseExpl,
    z_monk,
    z_rotten,
    z_psy,
    z_preAlien,
    ZombiesEnd,

    BanditsBegin = 300,
    b_naked,
    b_farmer,
    b_builder,
    b_cap,
    BanditsEnd,
    
    SpecialHumansBegin = 400,
    h_bill,
    b_bill,
    SpecialHumansEnd,
    
    UncollectibleHumansBegin = 500,
    h_glenn2,
    UnCollectibleHumansEnd,
    
  };
  
  public enum CreatureGender
  {
    None,
    Male,
    Female
    
  };

  /// <summary>
  /// Price of a unit in one resource, either Water or Rage.
  /// </summary>
  public class CostInfo
  {
    public CostInfo( Int32 waterCost, Int32 rageCost )
    {
      // Exactly one cost must be nonzero: (5, 0) passes, while (0, 0) and (5, 3) both throw.
      if( (waterCost == 0 ) == (rageCost == 0 ) )
        throw new InvalidOperationException();
		
      Water = waterCost;
      Rage = rageCost;
    }

    /// <summary>
    /// This constructor does no check: an amount of 0, or a resource other than the two handled,
    /// leaves both costs at 0.
    /// </summary>
    public CostInfo(WaterManager.Resource resource, int amount)
    {
      switch (resource)
      {
        case WaterManager.Resource.Water:
          Water = amount;
          break;
        case WaterManager.Resource.Rage:
          Rage = amount;
          break;
      }
    }
        
    public Int32 Water { get; private set; }
    public Int32 Rage { get; private set; }

    /// <summary>
    /// A zero Water cost means Rage is reported. Water 0 and Rage 5 gives Amount 5 with Resource
    /// Rage; both zero reads as Rage 0.
    /// </summary>
    public int Amount
    {
      get
      {
        return Water != 0 ? Water : Rage;
      }
    }

    public WaterManager.Resource Resource
    {
      get
      {
        return Water != 0 ? WaterManager.Resource.Water : WaterManager.Resource.Rage;
      }      
    }
  }
  
  public CreatureType UnitId { get; set; }

  /// <summary>
  /// Lazily walks each block from its first member up to, but not including, its End marker,
  /// skipping None and the Begin markers. Incrementing the enum steps through following numbers, so
  /// members must stay contiguous within a block.
  /// </summary>
  public static IEnumerable<CreatureType> AllUnitIds
  {
    get
    {
      for( var id = CreatureType.h_naked; id < CreatureType.HumanPeopleEnd; ++id )
        yield return id;
      for( var id = CreatureType.item_barrel; id < CreatureType.HumanItemsEnd; ++id )
        yield return id;
      for( var id = CreatureType.z_naked; id < CreatureType.ZombiesEnd; ++id )
        yield return id;
      for( var id = CreatureType.b_naked; id < CreatureType.BanditsEnd; ++id )
        yield return id;
      for( var id = CreatureType.h_bill; id < CreatureType.SpecialHumansEnd; ++id )
        yield return id;
      for (var id = CreatureType.h_glenn2; id < CreatureType.UnCollectibleHumansEnd; ++id)
        yield return id;
    }
  }

  public CostInfo Cost { get; set; }

  public TimeSpan Cooldown { get; set; }

  public Int32 PresentationOrderId { get; set; }

  public class UnitBuyCondition
  {
    private InGameCurrencies currency;
    private int amount;

    public UnitBuyCondition(InGameCurrencies currency, int amount)
    {
      this.currency = currency;
      this.amount = amount;
    }

    public int Amount
    {
      get { return amount; }
    }

    public InGameCurrencies Currency
    {
      get { return currency; }
    }
    
    /// <summary>
    /// Returns a condition for the first currency, in MoneyManager.AllCurrencies order, whose key
    /// "unlock" plus the currency's string form is present. If none is found it returns null, and
    /// when several keys exist only the first one found counts.
    /// </summary>
    public static UnitBuyCondition Parse(IDictionary<string, object> dict)
    {
      foreach (var currency in MoneyManager.AllCurrencies)
      {
        object objUnlockCurrency;
        if (dict.TryGetValue("unlock" + currency, out objUnlockCurrency))
          return new UnitBuyCondition(currency, Convert.ToInt32(objUnlockCurrency));
      }
      return null;
    }
  }
  
  public UnitBuyCondition BuyCondition { get; set; }

  public Int32 PlayerRank { get; set; }

  public Int32 MaxHP { get; set; }

  public DamageResist DamageResist { get; set; }

  public Damage MeleeDamage { get; set; }

  public Damage PoisonDamage { get; set; }

  public Weapon Weapon { get; set; }

  public Single SpawnShift { get; set; }

  public Int32 SpecialActionProbability { get; set; }

  public Int32 MoveSpeedVisual 
  { 
    get
    {
      return moveSpeedVisual;
    }
    set
    {
      // Negative speed throws, naming the value and unit id; zero is allowed.
      if (value < 0)
        throw new UnityException(string.Format("Speed is negative {0} {1}", value, UnitId));
      
      moveSpeedVisual = value;
    }
  }

  public Single AoeRadius { get; set; }

  public Single AoeHalfRadiusZ { get; set; }

  public Int32 Agility { get; set; }

  public Int32 Aggression { get; set; }
    
  public Int32 IdleCount { get; set; }

  public MoraleV2Params MoraleV2 { get; set; }

  public Int32 Noise { get; set; }

  /// <summary>
  /// Derived, not stored: crit chance times 10, plus Agility, halved and rounded half up by the
  /// +0.5 and int cast. Crit 0.3 with Agility 4 gives (3 + 4) / 2 + 0.5 = 4.0, so Fortune is 4.
  /// </summary>
  public Int32 Fortune { get
  {
      return (int)(((MeleeDamage.CritChance * 10) + Agility) / 2 + 0.5f);
  }
  }

  public PushInfo PushInfo { get; set; }

  /// <summary>
  /// Morale settings per creature; the constructor leaves all of them at zero.
  /// </summary>
  public class MoraleV2Params
  {
    public MoraleV2Params()
    {      
    }

    public Int32 InitialMoral { get; set; }

    public Int32 BDMoral { get; set; }

    public Int32 MoralDistanceForward { get; set; } 

    public Int32 MoralDistanceBack { get; set; } 

    public Single AggressionPenalty { get; set; }

    public Single AgilityPenalty { get; set; }
  }

  public Int32 Freeze { get; set; }
  
  /// <summary>
  /// Parses by member name through Enum.Parse, which also accepts numeric strings such as "201" for
  /// z_naked. On failure, including a null string (ArgumentNullException is an ArgumentException),
  /// it sets unit to None and returns false, logging only when warnIfFailed is set.
  /// </summary>
  public static bool ParseUnit(string s, out CreatureType unit, bool warnIfFailed = true)
  {
    try
    {
      unit = (CreatureType)Enum.Parse(typeof (CreatureType), s);
    }
    catch (ArgumentException e)
    {
      unit = CreatureType.None;
      if (warnIfFailed)
        Debug.LogWarning(e.Message + e.StackTrace);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Silent variant: a failed parse returns None, the same result as parsing "None" itself.
  /// </summary>
  public static CreatureType ParseUnit(string s)
  {
    CreatureType result;
    ParseUnit(s, out result, false);
    return result;
  }

  /// <summary>
  /// Lookup order: the explicit map first, then ZombieBehaviour for any zombie or bandit, then a
  /// human person's class chosen by weapon. Anything else returns false with a null type. b_farmer
  /// matches the map, so it gets HumanRangeBehaviour before the bandit rule is reached.
  /// </summary>
  public static bool TryGetBehaviourType(out Type behaviour, CreatureType enumType)
  {
    if (Behaviours.TryGetValue(enumType, out behaviour))
      return true;

    if (UnitsManager.IsZombie(enumType) || UnitsManager.IsBandit(enumType))
    {
      behaviour = typeof(ZombieBehaviour);
      return true;
    }
    
    if (UnitsManager.IsHumanPerson(enumType))
    {
      // Needs UnitsManager.Instance to hold this type's template, because the choice between
      // ranged and plain human depends on whether it has a configured weapon.
      var creature = UnitsManager.Instance.GetCreature(enumType);
      var hasWeapon = creature.Weapon != null;
      behaviour = hasWeapon ? typeof(HumanRangeBehaviour) : typeof(HumanBehaviour);
      return true;
    }

    behaviour = null;
    return false;
  }

  /// <summary>
  /// Keeps the sprite's x, sets y to the negated foot offset and z to the depth offset; a foot
  /// offset of 12 puts the sprite at local y -12.
  /// </summary>
  public static void ApplyAnimOffsetY(CreatureType creatureType, Transform spriteTransform)
  {
    var v = spriteTransform.localPosition;
    float y;
    float z;
    CreaturesOffsets.GetFootOffsetY(creatureType, out y, out z);
    v.y = -y;
    v.z = z;
    spriteTransform.localPosition = v;
  }

  /// <summary>
  /// Returns the base stat that an upgrade type scales. Ranged gives 0 for unarmed units, and any
  /// unlisted upgrade type throws.
  /// </summary>
  public int GetUpgradeableValue(UnitUpgradeManager.UpgradeType upgradeType)
  {
    switch (upgradeType)
    {
      case UnitUpgradeManager.UpgradeType.Health:
        return MaxHP;
      case UnitUpgradeManager.UpgradeType.Melee:
        return MeleeDamage.Value;
      case UnitUpgradeManager.UpgradeType.Ranged:
        return Weapon == null ? 0 : Weapon.Damage.Value;
      case UnitUpgradeManager.UpgradeType.Speed:
        return MoveSpeedVisual;
      case UnitUpgradeManager.UpgradeType.Fortune:
        return this.Fortune;
      default:
        throw new UnityException(upgradeType.ToString());
    }
  }
}
