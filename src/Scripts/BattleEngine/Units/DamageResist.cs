/*
 * Stores a resistance fraction per damage type and applies one to an incoming damage value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DamageResist
{
  private Dictionary<DamageType, Single> data = new Dictionary<DamageType, Single>();

  /// <summary>
  /// resist must lie in 0..1, and below 0.0001 it changes nothing. Otherwise the removed share is
  /// rounded and is at least 1. 10 damage at 0.25 loses 2 (2.5 rounds to even), leaving 8; 3 damage
  /// at 0.1 still loses 1, leaving 2.
  /// </summary>
  public static Int32 ApplyResistToDamage(DamageType type, Int32 damage, Single resist)
  {
    if( resist < 0.0f || resist > 1.0f )
      throw new InvalidOperationException("invalid resist value: " + resist);

    if( resist < 0.0001f )
      return damage;

    var amount = Mathf.RoundToInt(damage * resist);
    if( amount == 0 )
      amount = 1;

    damage = damage - amount;
    if( damage < 0 )
      damage = 0;

    return damage;
  }

  public void SetResist(DamageType type, Single amount)
  {
    data[type] = amount;
  }

  public Single GetResist(DamageType type)
  {
    Single value = 0.0f;
    // Types never set read as 0, meaning no resistance.
    data.TryGetValue(type, out value);
    return value;
  }
}
