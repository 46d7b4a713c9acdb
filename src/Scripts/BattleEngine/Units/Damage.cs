/*
 * A damage amount with its type and critical-hit chance, filled from config values and copied with
 * Clone.
 */
using System;

public class Damage
{
  public Damage(DamageType type, Int32 value, Single critChance)
  {
    Type = type;
    Value = value;
    CritChance = critChance;
  }

  public DamageType Type { get; set; }

  public Int32 Value { get; set; }

  public Single CritChance { get; set; }

  public Damage Clone()
  {
    var clone = new Damage(Type, Value, CritChance);
    return clone;
  }

  public void LoadConfigDamage(Int32 value)
  {
    Value = value;
  }

  public void TryLoadConfigDamage(System.Collections.Generic.Dictionary<string, Object> dict, string key)
  {
    object objMeleeDamage;
    if (dict.TryGetValue(key, out objMeleeDamage))
      Value = (System.Int32)(System.Int64)objMeleeDamage;
  }

  public void LoadConfigCrit(Single critChance)
  {
    CritChance = critChance;
  }

  public Boolean CheckIfCritical()
  {
    // CritChance is a 0 to 1 probability, so 0.25 crits about a quarter of the time. Unity's float
    // Range includes 1, so a chance of 1 always crits.
    return CritChance >= UnityEngine.Random.Range(0f, 1f);
  }
}
