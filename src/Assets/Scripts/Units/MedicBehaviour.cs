/*
 * A ranged human that, after a target change, may play a special clip in place of the base wait.
 * The clip's event spawns a heal explosion near the medic. The special is rolled from the
 * template's SpecialActionProbability. It is chosen only when some teammate within HealRadius is
 * alive and below full health. The explosion instance is kept in a field until its completion
 * callback deactivates and destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MedicBehaviour : HumanRangeBehaviour
{
    private const float HealRadius = 105;

    /// <summary>
    /// Square of HealRadius (105 * 105), compared against the squared XZ distance so no square root
    /// is taken.
    /// </summary>
    private const float HealRadiusSqr = 11025;

    /// <summary>
    /// Cached special clip id. 0 means not looked up yet, so a lookup that returns 0 is repeated on
    /// every read.
    /// </summary>
    private int clipSpecial;

    private HealExplosion explosionInstance;

    private int ClipSpecial
    {
        get
        {
            if (clipSpecial != 0)
            {
                return clipSpecial;
            }

            return clipSpecial = BattleUnit.GetClip("Special");
        }
    }

    /// <summary>
    /// Returns the special coroutine instead of the base post-retarget step when the special is
    /// rolled and usable.
    /// </summary>
    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        if (CheckIfSpecialIsAvailable())
        {
            return CoSpecial();
        }

        return base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable()
    {
        // A unit configured with a special chance must have the clip, otherwise this throws.
        if (Creature.Template.SpecialActionProbability > 0 && ClipSpecial == 0)
        {
            throw new Exception("Special clip is missing for unit " + CreatureType);
        }

        // Random.Range(0, 100) yields 0..99, so a probability of 30 passes for rolls 0..29 (30%).
        // A probability of 0 never passes and 100 always does.
        var hasChance = UnityEngine.Random.Range(0, 100) < Creature.Template.SpecialActionProbability;
        if (!hasChance)
        {
            return false;
        }

        var units = GameController.Instance.UnitRegister.GetUnits(Team);
        return units.Any(u => CanHealUnit(u));
    }

    private bool CanHealUnit(ICommonBehaviour behaviour)
    {
        var unit = behaviour as CommonUnitBehaviour;
        if (unit == null || unit.IsDead)
        {
            return false;
        }

        if (unit.Creature.HealthPoints.IsMax)
        {
            return false;
        }

        // Squared XZ distance: a teammate 60 across and 80 deep gives 3600 + 6400 = 10000, inside
        // 11025.
        return (XZ - unit.XZ).sqrMagnitude <= HealRadiusSqr;
    }

    private IEnumerator CoSpecial()
    {
        return CoPlayClipOnce(ClipSpecial, SpecialEvent);
    }

    private void SpecialEvent()
    {
        var offset = new Vector3(21, 0, 3);
        // The instance is stored so DestroyExplosion can remove it once Explode reports
        // completion.
        explosionInstance = Instantiate(GameController.Instance.Explosions.HealExplosion, XYZ + offset, Quaternion.identity);
        explosionInstance.gameObject.SetActive(true);
        explosionInstance.Explode(DestroyExplosion);
    }

    private void DestroyExplosion()
    {
        explosionInstance.gameObject.SetActive(false);
        Destroy(explosionInstance.gameObject);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.yellow;
        // Editor gizmo: a yellow cross of HealRadius along X and Z, plus a red 20-unit line each
        // way along Z.
        var up = new Vector3(HealRadius, 0, 0);
        var right = new Vector3(0, 0, HealRadius);
        Gizmos.DrawLine(XYZ - up, XYZ + up);
        Gizmos.DrawLine(XYZ - right, XYZ + right);

        Gizmos.color = Color.red;
        var target = new Vector3(0, 0, 20);
        Gizmos.DrawLine(XYZ - target, XYZ + target);
    }
}
