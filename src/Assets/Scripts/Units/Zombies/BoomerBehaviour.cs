/*
 * A zombie that walks until a melee target appears, then runs its idle clip beside it, and blows
 * up in stages on death. Death marks it disintegrated, plays the big death sound, throws a
 * body-part prefab to a random side and spawns blood. Each death-animation event spawns a damage
 * explosion whose strength grows by one per event. Every explosion deals the template's melee
 * damage.
 */
using System;
using System.Collections;
using UnityEngine;

public class BoomerBehaviour : ZombieBehaviour
{
    /// <summary>
    /// Strength of the next death explosion: 1 for the first event, then 2, 3 and so on.
    /// </summary>
    private int expStrength = 1;

    protected override void CustomZombieInit()
    {
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
    }

    protected override IEnumerator CoMain()
    {
        while (IsDead == false)
        {
            var meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX, ExtraMoveX);
            SetTarget(meleeTarget);
            // With a melee target in reach it runs the idle clip instead of walking.
            if (Target != null)
            {
                var action = CoIdle(ClipIdle);
                while (action.MoveNext())
                {
                    yield return action.Current;
                }
            }
            else if (NeedWalk())
            {
                var action = CoWalk();
                while (action.MoveNext())
                {
                    yield return action.Current;
                }

                // After each walk cycle, a boomer that has left the battlefield destroys itself
                // and ends the loop.
                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    yield break;
                }
            }
            else
            {
                var action = CoRest();
                while (action.MoveNext())
                {
                    yield return action.Current;
                }
            }
        }
    }

    protected override void Die()
    {
        // Marked disintegrated before the base death logic runs.
        MarkDisintegrated();

        base.Die();

        SoundManager.Instance.BigZombieDeath();

        SpawnPart();

        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    private void SpawnPart()
    {
        var dirX = 1f;
        // Random.Range(0, 2) returns 0 or 1, so each side has an even chance.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            dirX = -1f;
        }

        // Integer ranges exclude their max: the X offset is 65..69 in the chosen direction, and
        // the Y offset is -2..4 plus the sprite offset for this depth. For example, dirX -1 and a
        // roll of 67 place the part 67 units left.
        var pos = XYZ + new Vector3(UnityEngine.Random.Range(65, 70) * dirX, UnityEngine.Random.Range(-2, 5) + ApplySpriteOffsetY.Get(XYZ.z), 0);
        var unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType, true);
        // The part prefab is found by exact, case-sensitive name among the unit bundle's prefabs.
        var prefab = unitData.Prefabs.Find(p => "FxBoomerPart".Equals(p.name, StringComparison.Ordinal));
        var part = Instantiate<GameObject>(prefab).GetComponent<FxBoomerPart>();
        part.transform.position = pos;
        part.SetDirection(dirX);
        part.SetParentZ(XYZ.z);
    }

    protected override void OnDieAnimEvent()
    {
        // The current strength is passed, then raised for the next event.
        SpawnExplosion(expStrength);
        expStrength++;
    }

    protected override void OnDieAnimationComplete()
    {
        base.OnDieAnimationComplete();
        // Null checks guard the instant hide that follows the base completion handler.
        if (BattleUnit != null && BattleUnit.ColorController != null)
        {
            BattleUnit.ColorController.InstantHide();
        }
    }

    private void SpawnExplosion(int expStrength)
    {
        var damageExplosion = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        damageExplosion.transform.position = XYZ;
        int damage = Creature.Template.MeleeDamage.Value;

        damageExplosion.InitUnitExplosion(expStrength, this, damage);
    }
}
