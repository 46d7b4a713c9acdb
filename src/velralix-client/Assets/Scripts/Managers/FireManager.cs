/*
 * Handles fire damage. It applies one-off fire hits and repeating burns, spawns flame effects on
 * burning and dead units, and says whether a unit can burn at all. A coroutine started in the
 * constructor runs every fixed update and ticks each burn's timer. When a timer runs out it deals
 * randomized fire damage and spawns flames. Starts, deaths and extinguishes go into side lists
 * that are merged at the top of each tick, so the list being looped over never changes mid-loop.
 * One Died subscription is kept per burning unit, and its removal on death or extinguish ends
 * every burn on that unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class FireManager
{
    public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(1);
    
    public const int DefaultZoneBurningTime = 8;
    /// <summary>
    /// Horizontal distance, against the corpse's push direction, at which death flames appear.
    /// </summary>
    private const float DeadFireOffset = 30;

    public const float DeadUnitBurnTime = 4.6f;
    /// <summary>
    /// Number of flames spawned on a corpse, 0.2 s apart, so they span about 4 s.
    /// </summary>
    private const int DeadUnitFiresCount = 20;
    private const float UnitFiresDelay = 0.2f;
    
    private static Action<AttackOptions> ado;

    public FireManager()
    {
        DamageInfo = new List<TimedDamageInfo>();
        TargetsToDelete = new List<ICommonBehaviour>();
        SubscribedOn = new List<ICommonBehaviour>();
        DamageInfoToAdd = new List<TimedDamageInfo>();

        // The burn loop runs on GameController, so GameController.Instance must exist, and the
        // loop stops if that object is destroyed.
        GameController.Instance.StartCoroutine(Burning());
    }
    
    private List<TimedDamageInfo> DamageInfo { get; set; }

    private List<TimedDamageInfo> DamageInfoToAdd { get; set; }
    
    private List<ICommonBehaviour> SubscribedOn { get; set; }

    private List<ICommonBehaviour> TargetsToDelete { get; set; }

    public static bool CanMakeZoneFireDamage(ICommonBehaviour target)
    {
        // Bandit trucks take zone fire even when CanBurnTarget would refuse them.
        if (target is BanditTruckBehaviour)
        {
            return true;
        }
        
        
        return CanBurnTarget(target);
    }
    
    /// <summary>
    /// Checks in order: dead, a Megavolt dealer, a base or support unit (barrels excepted), frozen,
    /// then full fire resist from the creature template. Any match means no burn.
    /// </summary>
    public static bool CanBurnTarget(ICommonBehaviour target, ICommonBehaviour dealer = null)
    {
        if (target.IsDead)
        {
            return false;
        }

        if (dealer is MegavoltBehaviour)
        {
            return false;
        }
        
        if (!(target is BarrelBehaviour))
        {
            if (target.Type == UnitType.Base || target.Type == UnitType.Support)
            {
                return false;
            }
        }

        if (target.IsFreezed)
        {
            return false;
        }

        var template = UnitsManager.Instance.GetCreature(target.CreatureType);
        var fireResist = template.DamageResist.GetResist(DamageType.Fire);
        if (fireResist >= 1)
        {
            return false;
        }
        
        return true;
    }

    public static Vector3 GetDeadFireOffset(int positionOffsetDirection)
    {
        // Example: direction 1 gives (-30, 0, 0) and direction -1 gives (30, 0, 0).
        return new Vector3(-DeadFireOffset * positionOffsetDirection, 0, 0);
    }
    
    private bool IsTargetIgnitedByDealer(ICommonBehaviour target, ICommonBehaviour dealer)
    {
        // Also checks pending entries, so the same dealer cannot stack two burns on one target
        // within a single tick.
        var all = DamageInfo.Concat(DamageInfoToAdd).ToList();
        return all.Any(c => c.Target == target && c.Dealer == dealer);
    }
    
    public void MakeDamageOnce(ICommonBehaviour target, int damageValue, ICommonBehaviour dealer = null)
    {
        if (target == null)
        {
            Debug.LogWarning("Trying to add zone fire damage to unit == null");
            return;
        }

        if (target.IsDead)
        {
            return;
        }

        if (!CanMakeZoneFireDamage(target))
        {
            return;
        }
        
        // Deals one randomized hit right away without adding a repeating burn.
        MakeFireDamage(target, GetRandomFireDamage(damageValue));
    }
    
    public void MakeRepeatDamage(ICommonBehaviour target, TimeSpan interval, int damageValue, ICommonBehaviour dealer = null)
    {
        if (target == null)
        {
            Debug.LogWarning("Trying to add timed damage to unit == null");
            return;
        }

        if (target.IsDead)
        {
            return;
        }

        // A target queued for removal would lose any new entry at the next tick anyway.
        if (TargetsToDelete.Contains(target))
        {
            Debug.LogWarning("Unit waiting to delete, but trying to add timed damage");
            return;
        }

        if (!CanBurnTarget(target))
        {
            return;
        }

        if (dealer != null && IsTargetIgnitedByDealer(target, dealer))
        {
            return;
        }
        
        var timedDamageInfo = new TimedDamageInfo();
        timedDamageInfo.Target = target;

        // Several burns on one target share one Died subscription, so death or extinguish clears
        // them all together.
        if (!SubscribedOn.Contains(target))
        {
            SubscribedOn.Add(target);
            timedDamageInfo.Target.Died += OnTargetDied;
        }

        timedDamageInfo.Damage = damageValue;
        timedDamageInfo.IntervalOriginal = (float) interval.TotalSeconds;
        // Starting at zero makes the first hit land on the first tick after the entry is merged.
        timedDamageInfo.IntervalCurrent = 0;
        timedDamageInfo.Dealer = dealer;
        DamageInfoToAdd.Add(timedDamageInfo);
    }
    
    private void OnTargetDied(ICommonBehaviour target, bool disintegrated)
    {
        // Guards against handling the same target twice when it died after Extinguish or died
        // twice.
        if (TargetsToDelete.Contains(target))
        {
            return;
        }

        target.Died -= OnTargetDied;
        SubscribedOn.Remove(target);
        TargetsToDelete.Add(target);

        // Disintegrated units and barrels leave no corpse, so no flames are spawned for them.
        if (disintegrated)
        {
            return;
        }

        if (target is BarrelBehaviour)
        {
            return;
        }

        int pushOffset = 0;
        var cd = target as CommonUnitBehaviour;
        if (cd != null)
        {
            pushOffset = cd.PositionDirectionOffsetOnDeath;
        }
        
        GameController.Instance.StartCoroutine(SpawnFireOnDeadUnit(target.XYZ, pushOffset));
    }
    
    private IEnumerator SpawnFireOnDeadUnit(Vector3 position, int corpseOffset)
    {
        position += GetDeadFireOffset(corpseOffset);

        for (int i = 0; i < DeadUnitFiresCount; i++)
        {
            var burning = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBurning);
            burning.transform.SetParent(GameController.Instance.EffectsParent, true);
            burning.Ignite(position, false);
            yield return new WaitForSeconds(UnitFiresDelay);
        }
    }
    
    /// <summary>
    /// Spawns 5 flames (20/4) 0.2 s apart on a living unit after each burn hit, stopping early if
    /// it dies or is not a CommonBehaviour.
    /// </summary>
    private IEnumerator SpawnFireCoroutine(ICommonBehaviour unit)
    {
        for (int i = 0; i < DeadUnitFiresCount/4; i++)
        {
            if (unit == null)
            {
                Debug.LogWarning("FireManager. Detected unit = null");
                yield break;
            }
            
            if (unit.IsDead)
            {
                yield break;
            }

            if (unit as CommonBehaviour == null)
            {
                Debug.LogWarning("FireManager. Detected unit is not CommonBehaviour: " + unit.CreatureType);
                yield break;
            }
            
            var burning = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBurning);
            burning.transform.SetParent(GameController.Instance.EffectsParent, true);
            burning.Ignite(unit.XYZ, true);
            yield return new WaitForSeconds(UnitFiresDelay);
        }
    }
    
    private int GetRandomFireDamage(int sourceDamage)
    {
        // Spread is ±20% of the source damage: 50 gives a random value in 40..60, rounded to an
        // int.
        var range = sourceDamage * UnitFiresDelay;
        var bonus = Random.Range(-range, range);
        return Mathf.RoundToInt(sourceDamage + bonus);
    }

    private void MakeFireDamage(ICommonBehaviour target, int finalDamage)
    {
        // The fire sound plays here and the attack's own sound is switched off, so each hit plays
        // only once. The dealer is null and the direction is -1.
        SoundManager.Instance.PlayFireDamage(target);
        Action<AttackOptions> options = o =>
        {
            o[AttackOption.PlaySound] = false;
        };
        AttackManager.DoAttack(null, target, finalDamage, DamageType.Fire, -1, options);
    }

    private IEnumerator Burning()
    {
        while (true)
        {
            // Pending starts are merged first, so a target removed in this same tick also loses
            // burns added this tick.
            DamageInfo.AddRange(DamageInfoToAdd);
            DamageInfoToAdd.Clear();

            if (TargetsToDelete.Count > 0)
            {
                foreach (var i in TargetsToDelete)
                {
                    DamageInfo.RemoveAll(c => c.Target == i);
                }

                TargetsToDelete.Clear();
            }

            foreach (var timed in DamageInfo)
            {
                var dt = Time.fixedDeltaTime;
                // Each pass is one fixed step, so subtracting fixedDeltaTime counts simulated
                // time.
                timed.IntervalCurrent -= dt;
                if (timed.IntervalCurrent > 0)
                {
                    continue;
                }

                // IntervalCurrent is less then or equals to zero

                timed.IntervalCurrent = timed.IntervalOriginal + timed.IntervalCurrent;

                if (!timed.Target.IsDead)
                {
                    GameController.Instance.StartCoroutine(SpawnFireCoroutine(timed.Target));
                    MakeFireDamage(timed.Target, GetRandomFireDamage(timed.Damage));
                }
            }

            yield return new WaitForFixedUpdate();
        }
    }

    public bool IsTargetBurning(ICommonBehaviour target)
    {
        return SubscribedOn.Contains(target);
    }

    /// <summary>
    /// Stops every burn on the target from the next tick, without spawning corpse flames, and
    /// removes its smoke effect.
    /// </summary>
    public void Extinguish(ICommonBehaviour target)
    {
        if (!SubscribedOn.Contains(target))
        {
            return;
        }

        if (TargetsToDelete.Contains(target))
        {
            return;
        }

        target.Died -= OnTargetDied;
        SubscribedOn.Remove(target);
        TargetsToDelete.Add(target);

        var asCommon = target as CommonUnitBehaviour;
        if (asCommon != null && asCommon.BattleUnit != null)
        {
            asCommon.BattleUnit.KillSmoke();
        }
    }
    
    /// <summary>
    /// One repeating burn: the target, an optional dealer, the damage per hit, the full interval in
    /// seconds and the time left until the next hit.
    /// </summary>
    private class TimedDamageInfo 
    {    
        public ICommonBehaviour Target { get; set; }
        
        public ICommonBehaviour Dealer { get; set; }
        
        public int Damage { get; set; }
        
        public float IntervalOriginal { get; set; }
        
        public float IntervalCurrent { get; set; }
    }
}
