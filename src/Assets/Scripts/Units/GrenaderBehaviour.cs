using System.Collections;
using UnityEngine;

/// <summary>
/// Human with a gun and grenades: shoots like any ranged human, and once in a while
/// (BattleParams.GrenaderGrenadeCooldownSeconds) throws a grenade at a target ahead of him.
/// The grenade (GrenadeBehaviour, a prefab of his unit data) flies and blows up by itself.
/// </summary>
public class GrenaderBehaviour : HumanRangeBehaviour
{
    // the grenade's flight ends this far ahead (see GrenadeBehaviour)
    private const float GrenadeDistance = 148f;
    private const float GrenadeDistanceSpread = 40f;

    private int clipSpecial;
    private float nextGrenadeTime;
    private GrenadeBehaviour grenadePrefab;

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

    public override void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, int spawnLookDirectionX, ResurrectType resType = ResurrectType.None)
    {
        nextGrenadeTime = Time.fixedTime + BattleParams.Instance.GrenaderGrenadeCooldownSeconds;
        base.InitHuman(team, humanType, battleUnit, spawnLookDirectionX, resType);
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        if (CanThrowGrenade(newTarget))
        {
            return CoThrowGrenade();
        }

        return base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CanThrowGrenade(ICommonBehaviour target)
    {
        if (target == null || target.IsDead || Time.fixedTime < nextGrenadeTime || ClipSpecial == 0)
        {
            return false;
        }

        float distance = (target.XYZ.x - XYZ.x) * Targeter.MoveDirectionX;
        if (Mathf.Abs(distance - GrenadeDistance) > GrenadeDistanceSpread)
        {
            return false;
        }

        return GetGrenadePrefab() != null;
    }

    private IEnumerator CoThrowGrenade()
    {
        nextGrenadeTime = Time.fixedTime + BattleParams.Instance.GrenaderGrenadeCooldownSeconds;
        return CoPlayClipOnce(ClipSpecial, ThrowGrenade);
    }

    private void ThrowGrenade()
    {
        var grenade = Instantiate(GetGrenadePrefab());
        grenade.transform.SetParent(GameController.Instance.EffectsParent, true);
        // the grenade blows up (148, 0, -85) from where it starts (GrenadeBehaviour): it starts that far behind his depth,
        // so that it lands on his line, ahead of him
        grenade.transform.position = XYZ + new Vector3(0f, 0f, 85f);
        grenade.transform.localScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
    }

    private GrenadeBehaviour GetGrenadePrefab()
    {
        if (grenadePrefab != null)
        {
            return grenadePrefab;
        }

        var unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType, true);
        if (unitData == null || unitData.Prefabs == null)
        {
            return null;
        }

        foreach (var prefab in unitData.Prefabs)
        {
            var grenade = prefab != null ? prefab.GetComponent<GrenadeBehaviour>() : null;
            if (grenade != null)
            {
                return grenadePrefab = grenade;
            }
        }

        return null;
    }
}
