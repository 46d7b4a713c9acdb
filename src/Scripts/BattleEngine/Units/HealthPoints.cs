/*
 * Tracks a unit's hit points plus a separate shield pool and raises Changed after every mutation.
 * HP starts full, while the shield starts empty until RestoreFullShield is called. Subtract drains
 * the shield first, and Restore refills HP only up to Max. The ValueType methods let callers read
 * either pool by a single parameter.
 */
using System;
using System.Linq;
using UnityEngine;

public class HealthPoints
{
  public HealthPoints(Int32 max, Int32 shieldMax = 0)
  {
    Max = max;
    Current = max;
    
    ShieldMax = shieldMax;
    ShieldCurrent = 0;
  }

  public Int32 Max { get; set; }

  public Int32 Current { get; private set; }

  public Int32 ShieldCurrent { get; private set; }

  public Int32 ShieldMax { get; private set; }

  public Int32 Total
  {
    get
    {
      return ShieldCurrent + Current;
    }
  }

  public Boolean IsEmpty
  {
    get
    {
      // Only HP counts: a unit with shield left but Current at 0 is empty.
      return Current == 0;
    }
  }

  public Boolean IsMax
  {
    get
    {
      return Current >= Max;
    }
  }

  public Single CurrentInFraction
  {
    get
    {
      // A zero Max reads as 0 instead of dividing by zero; 30 of 120 gives 0.25.
      return Max == 0 ? 0 : Current / (Single)Max;
    }
  }

  public Single CurrentInPercent
  {
    get
    {
      return Max == 0 ? 0 : Current / (Single)Max * 100;
    }
  }

  public Single ShieldCurrentInFraction
  {
    get
    {
      return ShieldMax == 0 ? 0 : ShieldCurrent / (Single)ShieldMax;
    }
  }

  /// <summary>
  /// Starts with an empty handler so Invoke never meets a null delegate.
  /// </summary>
  public event Action Changed = () => { };

  /// <summary>
  /// Negative amounts throw, and HP never drops below 0. While a shield is up, it alone absorbs the
  /// hit unless pastShield is set, in which case the remainder reaches HP. With shield 5, HP 20 and
  /// val 8, the result is shield 0 and HP 20, or HP 17 with pastShield.
  /// </summary>
  public void Subtract(Int32 val, Boolean pastShield = false)
  {
    if(val < 0)
      throw new ArgumentException("Subtract val");

    if(ShieldCurrent > 0)
    {
      var subtracted = Math.Min(val, ShieldCurrent);
      ShieldCurrent -= subtracted;
      if(pastShield)
      {
        val -= subtracted;
        Current -= Mathf.Min(val, Current);
      }
    }
    else
    Current -= Mathf.Min(val, Current);

    Changed.Invoke();
  }

  public void Restore(Int32 val)
  {
    if(val < 0)
      throw new ArgumentException("Restore val");

    // Adds at most the missing amount: Max 100, Current 90 and val 25 gives 100. If Max was
    // lowered below Current, the difference is negative and this lowers Current to Max.
    Current += Mathf.Min(val, Max - Current);

    Changed.Invoke();
  }

  public void RestoreFullShield()
  {
    ShieldCurrent = ShieldMax;

    Changed.Invoke();
  }

  /// <summary>
  /// ValueType.None, or any other unlisted value, throws in this and the next two methods.
  /// </summary>
  public int GetMaxValue(ValueType valueType)
  {
    switch (valueType)
    {
      case ValueType.HP:
        return Max;
      case ValueType.Shield:
        return ShieldMax;
    }
    throw new Exception("GetCurrentValue(): Unexpected value type in health points: " + valueType);
  }

  public int GetCurrentValue(ValueType valueType)
  {
    switch (valueType)
    {
      case ValueType.HP:
        return Current;
      case ValueType.Shield:
        return ShieldCurrent;
    }
    throw new Exception("GetCurrentValue(): Unexpected value type in health points: " + valueType);
  }
  
  public float GetCurrentInFraction(ValueType valueType)
  {
    switch (valueType)
    {
      case ValueType.HP:
        return CurrentInFraction;
      case ValueType.Shield:
        return ShieldCurrentInFraction;
    }
    throw new Exception("GetCurrentInFraction(): Unexpected value type in health points: " + valueType);
  }

  public enum ValueType
  {
    None,
    HP,
    Shield
  }
};
