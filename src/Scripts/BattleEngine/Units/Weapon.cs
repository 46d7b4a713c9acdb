/*
 * Configured weapon data for ranged units. Setting Name parses it into a WeaponType, which resets
 * the damage type: Fire for Flamethrower and Range for every other type. The constructor sets an
 * empty name, zero damage, an empty ammo cage and default noise, friendly-fire chance and shoot
 * angle. Clone builds a copy with its own Damage and Cage.
 */
using System;
using System.Linq;
using UnityEngine;

public class Weapon
{
  private string name;
  private WeaponType type;
    
  public enum WeaponType
  {
    None,
    Pistol,
    Shotgun,
    Uzi,
    Smoker,
    Rifle,
    Spas,
    Flamethrower,
    Mp5
  }
  
  public Weapon()
  {
    // Name is set before Damage exists, so UpdateDamageType returns early and the new damage stays
    // Melee until Name is set again.
    Name = string.Empty;
    Damage = new Damage(DamageType.Melee, 0, 0);
    Cage = new AmmoCage(0);
    WeaponNoise = 100;
    FriendlyFireChance = 100;
    ShootAngle = 178.0f;
  }

  /// <summary>
  /// Only these three types report BulletsVisible.
  /// </summary>
  static WeaponType[] visibleBulletWeapons = 
  {
    WeaponType.Shotgun,
    WeaponType.Smoker,
    WeaponType.Spas,
  };

  public string Name
  {
    get
    {
      return name;
    }
    set
    {
      name = value;
      // Null or empty names map to None instead of throwing. Any other string must parse as a
      // WeaponType member, or Enum.Parse throws.
      if( string.IsNullOrEmpty(value) )
      {
        Type = WeaponType.None;
        return;
      }
      Type = GetTypeFromString(value);
    }
  }

  public static WeaponType GetTypeFromString( string s )
  {
    return (WeaponType)Enum.Parse( typeof(WeaponType), s );
  }

  public WeaponType Type
  {
    get
    {
      return type;
    }
    // The type changes only through Name, and every change rewrites Damage.Type.
    private set
    {
      type = value;
      UpdateDamageType();
    }
  }

  public Damage Damage { get; set; }

  public AmmoCage Cage { get; set; }

  public float ShootAngle { get; set; }

  public Int32 Charges { get; set; }

  public Int32 NeedAmmoToShoot { get; set; }

  public Single BulletSpeed { get; set; }

  public Single BulletMaxDist { get; set; }

  public Int32 WeaponNoise { get; set; }

  public Single RangeRadius { get; set; }

  public Single OffsetX { get; set; }

  public Int32 FriendlyFireChance { get; set; }

  public Int32 FriendlyFireMinDist { get; set; }

  public Boolean BulletsVisible
  {
    get
    {
      return (visibleBulletWeapons.Contains(Type));
    }
  }

  /// <summary>
  /// Overwrites the current Damage's type. A Damage object assigned later keeps its own type until
  /// Name is set again.
  /// </summary>
  public void UpdateDamageType()
  {
    if (Damage == null) 
      return;
    DamageType realType = DamageType.Range;
    switch (Type)
    {
      case WeaponType.Flamethrower:
        realType = DamageType.Fire;
        break;
    }
    this.Damage.Type = realType;
  }

  public Weapon Clone()
  {
    // Name is copied first, which re-derives Type on the placeholder damage. The cloned Damage
    // then replaces it, so the copy keeps the source damage's type.
    var clone = new Weapon
                {
                  Name = this.Name,
                  Damage = this.Damage.Clone(),
                  Cage = this.Cage.Clone(),
                  Charges = this.Charges,
                  NeedAmmoToShoot = this.NeedAmmoToShoot,
                  BulletSpeed = this.BulletSpeed,
                  BulletMaxDist = this.BulletMaxDist,
                  WeaponNoise = this.WeaponNoise,
                  RangeRadius = this.RangeRadius,
                  OffsetX = this.OffsetX,
                  FriendlyFireChance = this.FriendlyFireChance,
                  FriendlyFireMinDist = this.FriendlyFireMinDist,
                  ShootAngle = ShootAngle
                };
    return clone;
  }
}
