/*
 * Runs a destructible support item that periodically drops water loot. Init reads the spawn
 * interval and hit points from the upgrade manager, registers the unit and starts CoStates, which
 * alternates an idle wait and a spawn animation until the item dies. Attacked subtracts health
 * and, on the killing hit, unregisters the unit and starts CoDie. CoDie plays the death clip,
 * disables the collider, spawns a SmallFireExplosion area effect and destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;


public class GeneratorBehaviour : CommonBaseBehaviour
{
    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return CreatureTemplate.CreatureType.item_generator; }
    }

    private const string ClipIdle = "Idle";
    private const string ClipAction = "Action";
    private const string ClipDeath = "Death";

    [SerializeField] private Animator animator;
    [SerializeField] private BoxCollider boxCollider;

    /// <summary>
    /// Replaced in Init by the upgrade manager's SpawnSpeed value before the loop starts.
    /// </summary>
    private float spawnWaterIntervalInSeconds = 1073741824f;

    private bool IsClipEnded(string clipName)
    {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        bool isName = stateInfo.IsName(clipName);
        // Checks layer 0 only; the clip must be the current state and have played at least once
        // through.
        return stateInfo.normalizedTime >= 1.0f && isName;
    }

    protected override void Awake()
    {
        base.Awake();
        // Extents are half sizes, so doubling gives the full size, e.g. extents.x 12 gives Width
        // 24.
        Width = boxCollider.bounds.extents.x * 2;
        Depth = boxCollider.bounds.extents.z * 2;
    }

    public override void Init(UnitTeam team)
    {
        base.Init(team);

        spawnWaterIntervalInSeconds = BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.SpawnSpeed);
        animator.Play(ClipIdle);
        int health = (int)BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.HitPoints);
        HealthPoints = new HealthPoints(health);
        HealthBar.Init(HealthPoints, false);
        Type = UnitType.Support;
        GameController.Instance.UnitRegister.RegisterUnit(this);
        StartCoroutine(CoStates());
    }

    /// <summary>
    /// Drains each sub-coroutine's enumerator by hand so its yields pass through this one
    /// coroutine. IsDead is rechecked only after a full idle-and-spawn round, but each
    /// sub-coroutine also exits early on death.
    /// </summary>
    private IEnumerator CoStates()
    {
        IEnumerator it = null;
        while (!IsDead)
        {
            it = CoIdle();
            while (it.MoveNext())
            {
                yield return it.Current;
            }
            it = CoSpawn();
            while (it.MoveNext())
            {
                yield return it.Current;
            }
        }
    }

    private void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    private IEnumerator CoIdle()
    {
        if (IsDead)
        {
            // dead on idle
            yield break;
        }

        animator.Play(ClipIdle);

        // Uses fixed time and polls every physics step, so the wait ends within one step after the
        // interval, or on death.
        float endTime = Time.fixedTime + spawnWaterIntervalInSeconds;
        while (!IsDead && Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator CoSpawn()
    {
        // When the battle is not in progress no water is produced, and CoStates goes back to idle
        // for another full interval.
        if (IsDead || GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
        {
            yield break;
        }

        animator.Play(ClipAction);
        while (!IsDead && !IsClipEnded(ClipAction))
        {
            yield return new WaitForFixedUpdate();
        }


        FxLoot lootWater = Instantiate(GameController.Instance.BattleEffects.FxLoot);
        lootWater.Init(BattleLoot.InBattleItemType.Water, 25);
        Events.Instance.RaiseGeneratedWater(25);
        // A random offset on the ground plane with y unchanged, so each drop lands at a different
        // spot near the generator.
        var randomRectInWater = new Vector3(UnityEngine.Random.Range(-8f, 8f), 0, UnityEngine.Random.Range(-1f, -9f));
        lootWater.transform.position = XYZ + randomRectInWater;
    }

    private IEnumerator CoDie()
    {
        animator.Play(ClipDeath);
        while (!IsClipEnded(ClipDeath))
        {
            yield return new WaitForFixedUpdate();
        }

        var coll = GetComponent<BoxCollider>();
        if (coll != null)
        {
            coll.enabled = false;
        }

        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SmallFireExplosion, XYZ);

        Destroy();
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // Hits after death are ignored, so CoDie starts only once.
        if (IsDead)
        {
            return false;
        }

        var ignoreShield = options.TryGet(AttackOption.DamagePastShield, defaultValue:false);
        HealthPoints.Subtract(damage, ignoreShield);
        SpawnDamageTextOnHit(XYZ + new Vector3(0, -10 + ApplySpriteOffsetY.Get(XYZ.z), 0), damage);

        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        if (IsDead)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
            StartCoroutine(CoDie());
            // True is returned only for the hit that kills.
            return true;
        }

        return false;
    }
}
