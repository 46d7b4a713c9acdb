/*
 * Runs the battle bus as a defensive base. Init reads shield and durability from BusManager, fills
 * the shield and builds a health bar from the shield and the bus's damageable window parts. Each
 * hit reduces health, and any shield lost is passed to the windows in queue order, breaking them
 * and deleting their owned parts. The killing hit locks the spawner door, raises BaseDestroyed and
 * runs CoDeathExplosion, which waits for the bus to stop slowing, reverses it, plays four
 * explosions and raises ExplosionsFinished. BeginVictoryMove stops spawning and drives the bus on
 * once the driver animation has gone inactive. Init relies on Bus, which is only set in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour for battle bus base (everything what is related to its defend)
/// </summary>
public class BusBehaviour : CommonBaseBehaviour
{
    /// <summary>
    /// Raised at the end of CoDeathExplosion. It starts as an empty delegate, so Invoke needs no
    /// null check.
    /// </summary>
    public event Action ExplosionsFinished = () => { };

    /// <summary>
    /// Raised as the last step of Init.
    /// </summary>
    public event Action BusInited = () => { };

    public const float BusWidth = 300;
    public const float BusRight = -197;
    public const float BusExtraHalfWidthForAttackers = 10;

    public const float BusMinZ = 72;

    private const int HealthBarWidth = 60;
    private const float BusCenterX = -347;

    [SerializeField] private GameObject explosionOnDeath;

    private AnimationEventHandler explosion1;
    private AnimationEventHandler explosion2;
    private AnimationEventHandler explosion3;
    private AnimationEventHandler explosion4;

    /// <summary>
    /// Shield value seen after the previous hit. CheckDamageForShieldParts compares it with the
    /// current shield to get how much shield each hit removed.
    /// </summary>
    private int lastShieldValue;
    /// <summary>
    /// Windows that absorb shield damage, front first. It is set to null once the last one breaks
    /// or when the presenter returns none.
    /// </summary>
    private Queue<CarPartBase> partsForDamage;

    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return CreatureTemplate.CreatureType.h_base; }
    }

    public BattleBus Bus { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        Bus = GetComponent<BattleBus>();
    }

    /// <summary>
    /// Skips unregistering when no GameController instance exists.
    /// </summary>
    private void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    public override void Init(UnitTeam team)
    {
        base.Init(team);

        // The explosion children are looked up here, under the serialized explosionOnDeath, rather
        // than in Awake.
        explosion1 = explosionOnDeath.transform.Find("explosion1").GetComponent<AnimationEventHandler>();
        explosion2 = explosionOnDeath.transform.Find("explosion2").GetComponent<AnimationEventHandler>();
        explosion3 = explosionOnDeath.transform.Find("explosion3").GetComponent<AnimationEventHandler>();
        explosion4 = explosionOnDeath.transform.Find("explosion4").GetComponent<AnimationEventHandler>();

        Width = 320;
        Depth = 1000;
        // The shield counts only placed parts, while durability counts the full source. The shield
        // is then filled to its maximum.
        lastShieldValue = BusManager.Instance.GetFeatureValue(BusManager.Feature.Shield, BusManager.FeatureSource.PlacedParts, BusManager.FeatureLevel.Current);
        int allHp = BusManager.Instance.GetFeatureValue(BusManager.Feature.Durability, BusManager.FeatureSource.Full, BusManager.FeatureLevel.Current);
        HealthPoints = new HealthPoints(allHp, lastShieldValue);
        HealthPoints.RestoreFullShield();
        // The bar stays hidden until the bus raises CarSlowsFinished and OnBusSlowsFinished clears
        // this flag.
        HealthBar.HiddenByPreparing = true;
        List<HealthPoints> shields = new List<HealthPoints>();
        shields.Add(HealthPoints);
        List<HealthPoints> parts = new List<HealthPoints>();
        partsForDamage = Bus.Presenter.GetWindowsForMakeDamage();
        if (partsForDamage != null)
        {
            HealthBar.ShowHealthWhenFull = true;
            foreach (CarPartBase part in partsForDamage)
            {
                parts.Add(part.HP);
            }
        }
        // The bar lists the window HPs in reverse queue order. With no windows this reverses an
        // empty list.
        parts.Reverse();
        HealthBar.Init(shields, parts, global::HealthPoints.ValueType.HP, global::HealthPoints.ValueType.HP, true);
        Bus.CarSlowsFinished += OnBusSlowsFinished;
        Type = UnitType.Base;
        GameController.Instance.UnitRegister.RegisterUnit(this);

        InitSounds();
        SoundManager.Instance.AddBattleAudioChecker(Bus.CarAudioSource, (paused) => !paused);
        BusInited.Invoke();
    }

    private void OnBusSlowsFinished()
    {
        HealthBar.HiddenByPreparing = false;
    }

    /// <summary>
    /// The hit sound plays before every check. Once the bus's team has won, hits do nothing, and
    /// only the hit that empties health returns true.
    /// </summary>
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        PlayBarricadeAttackedSound();
        if (GameController.Instance.IsTeamWon(Team))
        {
            return false;
        }

        Transform t = options.TryGet<Transform>(AttackOption.TransformPosition, null);
        if (IsDead || dealer == null)
        {
            return false;
        }

        int damageForChangeResult = damage;

        // Damage-text anchor: the hit transform plus 20 on x, otherwise the dealer's position
        // minus 20, or for a boss the bus position plus 140.
        Vector3 shit;
        if (t != null)
        {
            shit = t.position + new Vector3(20, 0, 0);
            SpawnSparkOnHit(t.position);
        }
        else
        {
            BossBehaviour boss = dealer as BossBehaviour;
            shit = boss == null ? dealer.XYZ + new Vector3(-20, 0, 0) : XYZ + new Vector3(140, 0, 0);
        }

        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        // Must come before CheckDamageForShieldParts, which reads the shield this subtraction
        // changed.
        HealthPoints.Subtract(damageForChangeResult, options.TryGet<bool>(AttackOption.DamagePastShield, false));
        CheckDamageForShieldParts();
        SpawnDamageTextOnHit(shit, damageForChangeResult);
        DoBlinkOnHit();
        Bus.ShakeCarcassOnHit();

        if (IsDead)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
            // The door is locked before BaseDestroyed is raised and the explosions begin.
            Bus.Spawner.LockDoorNow();
            RaiseBaseDestroyed();
            StartCoroutine(CoDeathExplosion());

            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns the shield lost since the last hit into damage on the windows. Example: last shield 50
    /// and current 20 give 30 damage. If the front window's HP.Total is 25 and Attacked(30) reports
    /// it broken, its part is cleared and deleted and it is dequeued, and the remaining 5 goes to
    /// the next window. If its total is 40 instead, damage becomes -10 and the loop ends.
    /// </summary>
    void CheckDamageForShieldParts()
    {
        if (partsForDamage == null)
        {
            return;
        }
        int currentShield = HealthPoints.ShieldCurrent;
        if (lastShieldValue == currentShield)
        {
            return;
        }
        int hpDecrease = lastShieldValue - currentShield;
        lastShieldValue = currentShield;
        if (hpDecrease < 0)
        {
            // A growing shield only updates lastShieldValue and logs. No window gets health back.
            Debug.LogWarning("Look bus shield healed, remove this warning, if bus can restore shield");
            return;
        }
        int damage = hpDecrease;
        while (damage > 0 && partsForDamage != null)
        {
            CarPartBase currentWindow = partsForDamage.Peek();
            int damageBefore = currentWindow.HP.Total;
            bool isBroken = currentWindow.Attacked(damage);
            if (isBroken == true)
            {
                currentWindow.OwnedPart.SetNoCar();
                CarPartsManager.Instance.DeleteUnequippedOwnedPart(currentWindow.OwnedPart.Id, 1);
                partsForDamage.Dequeue();
                if (partsForDamage.Count < 1)
                {
                    partsForDamage = null;
                }
            }
            // Damage is reduced by the window's total read before the hit, whether or not it
            // broke.
            damage -= damageBefore;
        }
    }

    /// <summary>
    /// Waits while the bus is in the Slows state. It then detaches explosionOnDeath, so the blasts
    /// keep their world position while the bus moves back. The four explosions follow at 0.4 s
    /// steps of fixed time, and ExplosionsFinished comes 0.4 s after the fourth.
    /// </summary>
    IEnumerator CoDeathExplosion()
    {
        if (Bus != null)
        {
            while (Bus.CarState == CommonCar.State.Slows)
            {
                yield return new WaitForFixedUpdate();
            }
        }

        PlayBarricadeExplosionSound();

        explosionOnDeath.transform.parent = null;
        explosionOnDeath.SetActive(true);
        float delay = 0.4f;

        if (Bus != null)
        {
            Bus.CarState = CommonCar.State.MoveBack;
        }

        explosion1.AnimationEvent = () => {
            explosion1.gameObject.SetActive(false);
        };
        explosion1.gameObject.SetActive(true);

        float endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }
        
        explosion2.AnimationEvent = () => {
            explosion2.gameObject.SetActive(false);
        };
        explosion2.gameObject.SetActive(true);

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }
        explosion3.AnimationEvent = () => {
            explosion3.gameObject.SetActive(false);
        };
        explosion3.gameObject.SetActive(true);

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }
        explosion4.AnimationEvent = () => {
            explosion4.gameObject.SetActive(false);
        };
        explosion4.gameObject.SetActive(true);

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }

        ExplosionsFinished.Invoke();
    }

    /// <summary>
    /// Stops spawning and locks the door at once, and the coroutine starts the drive only after the
    /// driver animation is done.
    /// </summary>
    public void BeginVictoryMove()
    {
        Bus.Spawner.Stop();
        Bus.Spawner.LockDoorNow();
        StartCoroutine(CoWaitForBillAndMove());
    }

    /// <summary>
    /// Polls each fixed update until the driver animator's object is inactive, then sets the bus to
    /// Moving.
    /// </summary>
    private IEnumerator CoWaitForBillAndMove()
    {
        while (Bus.DriverMoveFromBus.DriverAnimator.gameObject.activeSelf)
        {
            yield return new WaitForFixedUpdate();
        }
        Bus.CarState = CommonCar.State.Moving;
    }

}
