/*
 * Vision radius and preferred target types for a unit, with a shared Empty instance that has
 * radius 0 and no priorities.
 */
using System.Collections.Generic;
using System.Linq;

public class UnitTargetingInfo
{

  public UnitTargetingInfo(int visRadius, List<CreatureTemplate.CreatureType> priorityTargets)
  {
    VisRadius = visRadius;
    PriorityTargets = priorityTargets;
  }

  public static UnitTargetingInfo Empty
  {
    get
    {
      return empty;
    }
  }

  public List<CreatureTemplate.CreatureType> PriorityTargets { get; set; }

  public int VisRadius { get; private set;}

  public bool IsEnemyBaseAttacker
  {
    get
    {
      // True when any priority target counts as a base according to UnitsManager.IsBase; Empty
      // gives false.
      return PriorityTargets.Any(UnitsManager.IsBase);
    }
  }

  private static UnitTargetingInfo empty = new UnitTargetingInfo(0, new List<CreatureTemplate.CreatureType>());
}
