/*
 * Base behaviour for battle units on top of CommonBehaviour: it holds the creature data, current
 * target, randomized stats and the hit, blood and death effects, while Move, Attack, Idle and
 * Resurrect are left empty for subclasses. Subclasses drive animations through coroutines such as
 * CoPlayClipOnce, CoIdle and CoDie, which poll BattleUnit.IsClipEnded each fixed update and stop
 * early once the unit is dead. Agility and Aggression are computed on each read from creature
 * values plus modifier delegates that the morale interface adds and removes, and both read 0 while
 * the post-freeze debuff lasts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommonUnitBehaviour : CommonBehaviour, MoraleV2Manager.IMoraleEntity
{
    /// <summary>
    /// Creature types that may explode on death. Die rolls Random.Range(0, 100) &lt; Chance, so 100
    /// always explodes, 50 explodes about half the time, and the grenader's 0 never explodes
    /// through Die, though SmallExplosionDeath can still be called for it directly and then uses
    /// its OffsetX of 38.
    /// </summary>
    private static readonly Dictionary<CreatureTemplate.CreatureType, SmallExplosionInfo> UnitsWithSmallExplosionDeath =
        new Dictionary<CreatureTemplate.CreatureType, SmallExplosionInfo>
        {
            {CreatureTemplate.CreatureType.h_welder, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100)},
            {CreatureTemplate.CreatureType.h_flamethrower, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100)},
            {CreatureTemplate.CreatureType.z_firefighter, new SmallExplosionInfo(Aoe.Template.FirefighterExplosion, 100)},
            {CreatureTemplate.CreatureType.h_firefighter, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 50, true)},
            {CreatureTemplate.CreatureType.z_chineseExpl, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100)},
            {CreatureTemplate.CreatureType.h_grenader, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 0, false, 38)},
        };
    
    private CreatureInstance creature;
    private FxHealthBar healthBar;
    private FxCritEffect fxCritEffect;
    /// <summary>
    /// A value of 0 means the offset has not been looked up yet; see SpawnBarOffset.
    /// </summary>
    private float spawnBarOffset;
    /// <summary>
    /// Handle of the running DelayedFreezeDebuffCancel coroutine, or null when no debuff timer is
    /// pending.
    /// </summary>
    private UnityEngine.Coroutine delayedFreezeDebuffCancel;

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event System.Action FreezeDebuffActiveChanged = () => { };

    /// <summary>
    /// Death-explosion settings: Chance is a percentage compared against 0..99, OffsetX is
    /// multiplied by FatalDamageDirectionX to shift the explosion, and BurningDisintegration also
    /// starts the burning effect unless DenyFireDisintegration is set.
    /// </summary>
    private class SmallExplosionInfo
    {
        public SmallExplosionInfo(Aoe.Template template, float chance, bool burningDisintegration = false, float offsetX = 0f)
        {
            Template = template;
            Chance = chance;
            BurningDisintegration = burningDisintegration;
            OffsetX = offsetX;
        }

        public Aoe.Template Template { get; private set; }

        public float Chance { get; private set; }
        
        public bool BurningDisintegration { get; private set; }
        
        public float OffsetX { get; private set; }
    }
    /// <summary>
    /// Selects the blood prefab, offsets and mirroring in SpawnBlood; None falls through to the
    /// common blood.
    /// </summary>
    protected enum BloodType
    {
        None = 0,
        Poison,
        Death
    }

    public enum ResurrectType : Byte
    {
        None = 0,
        Normal,
        Special
    }

    private UnitMover unitMover = new UnitMover();
    /// <summary>
    /// Modifier sets hold delegates summed on every read of Agility and Aggression. Delegates built
    /// from the same method on the same instance compare equal, so the morale debuff is never added
    /// twice and Remove finds it.
    /// </summary>
    private HashSet<Func<int>> agilityModifiers = new HashSet<Func<int>>();
    private HashSet<Func<int>> aggressionModifiers = new HashSet<Func<int>>();
    /// <summary>
    /// Reusable buffer filled by Targeter.GetMeleeAoeTargets during Attack.
    /// </summary>
    private List<ICommonBehaviour> aoeTargets = new List<ICommonBehaviour>();

    public BattleUnit BattleUnit { get; protected set; }
    protected int ClipIdle { get; set; }
    protected bool IsNextAttackCritical { get; set; }
    protected int ClipMeleeCritical { get; set; }
    protected bool DenyFireDisintegration { get; set; }

    protected bool FreezeDebuffActive { get; private set; }

    /// <summary>
    /// Resting needs both an idle clip (0 means none) and a nonzero IdleCount.
    /// </summary>
    protected bool CanRest
    {
        get { return ClipIdle != 0 && Creature.Template.IdleCount != 0; }
    }

    public override float SpeedPPS
    {
        get { return creature.MoveSpeedPPS; }
        // Negative speeds throw instead of being stored on the creature.
        set
        {
            if (value < 0f)
                throw new UnityException(string.Format("Speed is negative {0} {1}", value, name));
            creature.MoveSpeedPPS = value;
        }
    }

    public CreatureInstance Creature
    {
        get { return creature; }
        // The position check runs after every assignment, with the new creature already in place.
        set
        {
            creature = value;
            PositionChecker.CheckBehaviourInClicableZoneLocating(this);
        }
    }

    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return creature.Template.UnitId; }
    }

    public CreatureTemplate.CreatureType VisualType { get; set; }

    public bool IsElite { get; protected set; }

    protected List<int> MeleeAttackClips { get; set; }

    protected UnitMover UnitMover
    {
        get { return unitMover; }
        set { unitMover = value; }
    }

    protected float ExtraMoveX { get; private set; }

    /// <summary>
    /// The target lives on the UnitMover, so assigning a new UnitMover also replaces the target.
    /// </summary>
    protected ICommonBehaviour Target
    {
        get { return unitMover.Target; }
        private set { unitMover.Target = value; }
    }

    protected bool IsAttackingTarget { get; set; }

    public FxHealthBar HealthBar
    {
        get { return healthBar; }
    }

    public int SpawnLookDirectionX { get; protected set; }
    
    protected ResurrectType ResType { get; set; }

    public UnitTargeter Targeter { get; private set; }

    public HashSet<Func<int>> AggressionModifiers
    {
        get { return aggressionModifiers; }
    }


    /// <summary>
    /// Stays 0 until Attacked records a direction, and that 0 is the guard that lets the first
    /// recording happen.
    /// </summary>
    public int FatalDamageDirectionX { get; private set; }

    public DamageType FatalDamageType { get; private set; }

    public int ResurrectCounter { get; private set; }

    /// <summary>
    /// Corpse offset direction: for visual types the CorpseManager marks as ignoring the fatal
    /// direction, the opposite of the move direction; otherwise the opposite of the recorded hit
    /// direction, so a hit with direction +1 gives -1.
    /// </summary>
    public int PositionDirectionOffsetOnDeath
    {
        get
        {
			return GameController.Instance.CorpseManager.UnitIgnoresFatalDamageDirection(VisualType)
				? -Targeter.MoveDirectionX
				: -FatalDamageDirectionX;
        }
    }

    protected float SpawnBarOffset
    {
        get
        {
            // Caches the lookup, but a type whose offset is really 0 is looked up again on every
            // read, and CreateHealthBar throws for it.
            return spawnBarOffset == 0
                ? spawnBarOffset = CreaturesOffsets.GetSpawnBarOffset(VisualType)
                : spawnBarOffset;
        }
        private set { spawnBarOffset = value; }
    }

    public float UnitButtonOffset
    {
        get { return SpawnBarOffset + 15f; }
    }

    protected bool IsEnemyBaseReached
    {
        // Moving left (-1) means the left team's base is the goal, reached when x is at or left of
        // its right edge; moving right compares against the right base's left edge.
        get
        {
            return Targeter.MoveDirectionX < 0
                ? XYZ.x <= GameController.Instance.LeftTeam.Base.Right
                : XYZ.x >= GameController.Instance.RightTeam.Base.Left;
        }
    }

    protected bool IsInsideOwnBase
    {
        // Mirror of IsEnemyBaseReached: a unit moving left starts inside the right team's base,
        // one moving right inside the left team's base.
        get
        {
            return Targeter.MoveDirectionX < 0
                ? XYZ.x >= GameController.Instance.RightTeam.Base.Left
                : XYZ.x <= GameController.Instance.LeftTeam.Base.Right;
        }
    }

    /// <summary>
    /// Unity's Object.Destroy is deferred to the end of the frame, so base.Destroy still runs while
    /// the GameObject exists.
    /// </summary>
    public override void Destroy()
    {
        Destroy(gameObject);
        base.Destroy();
    }

    public override int GetAttackFreeze()
    {
        return creature.Template.Freeze;
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options)
    {
        // IsDead is read before base.Attacked applies this hit, so the values are taken from a hit
        // that lands while the unit already reads dead and no direction has been stored; a
        // direction of 0 leaves the slot open for the next such hit.
        if (IsDead && FatalDamageDirectionX == 0)
        {
            FatalDamageDirectionX = dmgDirX;
            FatalDamageType = dmgType;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    /// <summary>
    /// GameController may already be gone during teardown, hence the check; Die also unregisters
    /// the unit.
    /// </summary>
    private void OnDisable()
    {
        if (GameController.Instance != null)
            GameController.Instance.UnitRegister.UnregisterUnit(this);
    }

    /// <summary>
    /// Elites get a fixed +5; otherwise the integer Random.Range excludes its upper bound, giving
    /// -5..4 when the random-agility option is on, or 0 when it is off.
    /// </summary>
    protected static int GetRandomAgilityModifier(bool isElite = false)
    {
        if (isElite)
        {
            return 5;
        }

        return BattleParams.Instance.RandomAgility ? UnityEngine.Random.Range(-5, 5) : 0;
    }

    /// <summary>
    /// Same rule as GetRandomAgilityModifier: +5 for elites, else -5..4 or 0 depending on the
    /// random-aggression option.
    /// </summary>
    protected static int GetRandomAggressionModifier(bool isElite = false)
    {
        if (isElite)
        {
            return 5;
        }

        return BattleParams.Instance.RandomAggression ? UnityEngine.Random.Range(-5, 5) : 0;
    }

    /// <summary>
    /// Elites move 20% faster; otherwise speed varies by up to ±10%, so 50 becomes 45..55 when the
    /// option is on.
    /// </summary>
    protected static float GetRandomizedMoveSpeed(float speed, bool isElite = false)
    {
        if (isElite)
        {
            return speed * 1.2f;
        }
        return BattleParams.Instance.RandomMoveSpeed ? speed * (1 + UnityEngine.Random.Range(-0.1f, 0.1f)) : speed;
    }

    protected static float GetRandomCritChanceModifier()
    {
        return BattleParams.Instance.RandomCritChance ? UnityEngine.Random.Range(-0.1f, 0.1f) : 0f;
    }

    protected virtual void Awake()
    {
        Targeter = new UnitTargeter();
        // Integer range 0..8 stored as a float, since the upper bound is excluded.
        ExtraMoveX = UnityEngine.Random.Range(0, 9);
    }

    /// <summary>
    /// The animator is stopped while frozen and set back to speed 1 otherwise; units without a
    /// BattleUnit or Animator keep only the base effect.
    /// </summary>
    protected override void ApplyFreezeEffect()
    {
        base.ApplyFreezeEffect();
        if (BattleUnit == null || BattleUnit.Animator == null)
        {
            return;
        }
        BattleUnit.Animator.speed = IsFreezed ? 0 : 1;
    }

    public override bool IsDead
    {
        // The last test uses Unity's overloaded equality, so a destroyed component also reads as
        // dead; HealthPoints is read first.
        get { return creature.HealthPoints.IsEmpty || Disintegrated || this == null; }
    }

    public virtual void Move()
    {
        
    }

    public virtual void Attack()
    {
        
    }

    public virtual void Idle()
    {
        
    }

    public virtual void Resurrect()
    {
        
    }

    /// <summary>
    /// Compares by reference, so re-setting the same target keeps IsAttackingTarget; a different
    /// target resets it and returns true.
    /// </summary>
    protected virtual bool SetTarget(ICommonBehaviour newTarget)
    {
        if (!ReferenceEquals(newTarget, Target))
        {
            Target = newTarget;
            IsAttackingTarget = false;
            return true;
        }

        return false;
    }

    protected void ClearTarget()
    {
        Target = null;
        IsAttackingTarget = false;
    }

    /// <summary>
    /// Every target takes the creature's plain melee damage value; the target argument is not used.
    /// </summary>
    private int GetDamageForTarget(ICommonBehaviour target)
    {
        return creature.MeleeDamage.Value;
    }

    /// <summary>
    /// Plays the resurrect clip facing SpawnLookDirectionX until it ends or the unit dies, then
    /// leaves a spawn decal and moves the unit against the look direction. For SpawnShift 10 and
    /// look direction +1, x drops by 10. The target is cleared last.
    /// </summary>
    protected IEnumerator ProcessResurrect(int resClip)
    {
        BattleUnit.PlayClip(resClip);
        BattleUnit.SpriteScale = new UnityEngine.Vector3(SpawnLookDirectionX, 1, 1);

        do
        {
            yield return new UnityEngine.WaitForFixedUpdate();
        } while (!IsDead && !BattleUnit.IsClipEnded);

        GameController.Instance.CorpseManager.SpawnDecal(VisualType, CorpseManager.Decal.Spawn, XYZ, SpawnLookDirectionX);

        float spawnShift = Creature.Template.SpawnShift * -SpawnLookDirectionX;
        XYZ += new UnityEngine.Vector3(spawnShift, 0, 0);

        ClearTarget();
    }

    /// <summary>
    /// Plays the idle clip IdleCount times and forwards the inner enumerator's yields so everything
    /// runs inside the caller's coroutine. It stops after any play that leaves the unit dead, and
    /// does nothing when IdleCount is 0.
    /// </summary>
    protected IEnumerator CoIdle(int clip)
    {
        for (var i = 0; i < Creature.Template.IdleCount; i++)
        {
            var e = CoPlayClipOnce(clip);
            while (e.MoveNext())
            {
                yield return e.Current;
            }
            
            if (IsDead)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Same as CoIdle, but extraStopCondition is also checked after each full play, never in the
    /// middle of a clip.
    /// </summary>
    protected IEnumerator CoIdle(int clip, Func<bool> extraStopCondition)
    {
        for (var i = 0; i < Creature.Template.IdleCount; i++)
        {
            var e = CoPlayClipOnce(clip);
            while (e.MoveNext())
            {
                yield return e.Current;
            }
            
            if (IsDead || extraStopCondition())
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// The do-while waits at least one fixed update even if the clip already reads as ended, and it
    /// checks IsDead before each wait. The clip's event delegate is cleared only when this call
    /// installed one.
    /// </summary>
    protected IEnumerator CoPlayClipOnce(int clip, BattleUnit.AnimationEventDelegate onEvent = null)
    {
        BattleUnit.PlayClip(clip, onEvent);
        do
        {
            if (IsDead)
            {
                break;
            }
            yield return new UnityEngine.WaitForFixedUpdate();
        } while (!BattleUnit.IsClipEnded);

        if (onEvent != null)
        {
            BattleUnit.ClearEventDelegate(clip);
        }
    }

    /// <summary>
    /// Aggression acts as the percent chance to skip resting: Random.Range(0, 100) returns 0..99,
    /// so at 70 the values 0..69 skip, which is 70%. At 100 the unit always skips, and at 0 it
    /// never does.
    /// </summary>
    protected virtual IEnumerator CoBeforeMeleeAttack(int clipWait)
    {
        if (!CanRest)
            yield break;

        if (Aggression > UnityEngine.Random.Range(0, 100))
            yield break;

        var e = CoDoActionBeforeAttack(clipWait);
        while (e.MoveNext())
        {
            yield return e.Current;
        }
    }

    /// <summary>
    /// After the idle loop, the wait clip keeps replaying for as long as Aggression reads 0 (for
    /// example during the freeze debuff), rechecking after each play and leaving early on death.
    /// </summary>
    protected virtual IEnumerator CoDoActionBeforeAttack(int clipWait)
    {
        var e = CoIdle(clipWait);
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        
        if (IsDead)
        {
            yield break;
        }

        while (Aggression == 0)
        {
            e = CoPlayClipOnce(clipWait);
            while (e.MoveNext())
            {
                yield return e.Current;
            }
            
            if (IsDead)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Returns false at once for a dead target. With an AoE radius and the targeter's approval,
    /// every gathered target is hit and the result is true if any DoAttack returned true. Otherwise
    /// it hits only a target inside the melee zone, and returns false when there is none.
    /// </summary>
    protected virtual bool Attack(bool isCritical)
    {
        if (Target != null && Target.IsDead)
        {
            return false;
        }

        bool damaged = false;
        DamageType damageType = creature.MeleeDamage.Type;
        bool melleeAoeAttack = creature.Template.AoeRadius > 0 && Targeter.CanMeleeAoeAttackTarget(Target);

        Action<AttackOptions> attackOptionsDelegate = options => options[AttackOption.Critical] = isCritical;

        // The buffer is filled before the branch is chosen, and it is cleared only on the AoE
        // path.
        Targeter.GetMeleeAoeTargets(aoeTargets);
        int moveDirection = Targeter.MoveDirectionX;

        if (melleeAoeAttack)
        {
            foreach (ICommonBehaviour aoeTarget in aoeTargets)
            {
                if (AttackManager.DoAttack(this, aoeTarget, GetDamageForTarget(aoeTarget),
                    damageType, moveDirection, attackOptionsDelegate))
                {
                    damaged = true;
                }
            }
            aoeTargets.Clear();
        }
        else if (Target != null && Targeter.IsTargetInMeleeZone(Target))
        {
            int damageValue = GetDamageForTarget(Target);
            damaged = AttackManager.DoAttack(this, Target, damageValue, damageType,
                moveDirection, attackOptionsDelegate);
        }
        else
        {
            return false;
        }

        return damaged;
    }

    /// <summary>
    /// Clip id 0 means the clip is missing. "Melee" comes first, then Melee1, Melee2 and so on, and
    /// a gap is tolerated only at index 1. For example, with Melee1 missing, Melee2 and Melee3 are
    /// still collected and the scan stops at Melee4; with both Melee1 and Melee2 missing, it stops
    /// at 2.
    /// </summary>
    protected void InitAttackClips()
    {
        MeleeAttackClips = new List<int>();
		int clip = BattleUnit.GetClip("Melee");
		if (clip != 0)
		{
			MeleeAttackClips.Add(clip);
		}
		
		for (int attackIndex = 1; true; attackIndex++)
		{
			clip = BattleUnit.GetClip($"Melee{attackIndex}");
			if (clip != 0)
			{
				MeleeAttackClips.Add(clip);
			}
			else if (attackIndex >= 2)
			{
				break;
			}
		}

        ClipMeleeCritical = BattleUnit.GetClip("MeleeCritical");
    }

    /// <summary>
    /// InitAttackClips must have found at least one clip: with an empty list, Random.Range(0, 0)
    /// returns 0 and the indexer throws.
    /// </summary>
    protected int GetRandomMeleeAttackClip()
    {
        int index = UnityEngine.Random.Range(0, MeleeAttackClips.Count);
        return MeleeAttackClips[index];
    }

    /// <summary>
    /// Jitters the text around the unit and raises it by the depth-dependent sprite offset;
    /// critical hits show it at 1.5× scale.
    /// </summary>
    protected virtual void SpawnDamageText(int dmg, bool isCritical, ICommonBehaviour dealer)
    {
        FxDamageText damageText = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
        damageText.transform.position = XYZ + new UnityEngine.Vector3(UnityEngine.Random.Range(-10, 10),
                                            UnityEngine.Random.Range(45, 60) + ApplySpriteOffsetY.Get(XYZ.z), -0.02f);
        damageText.Init(dmg);

        if (isCritical)
        {
            damageText.transform.localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1f);
        }
    }

    protected void SpawnBloodSplashAndCritText(int directionX)
    {
        FadingBattleFx fxBlood = Instantiate(GameController.Instance.BattleEffects.FxBloodSplash);
        fxBlood.transform.position = XYZ + new UnityEngine.Vector3(UnityEngine.Random.Range(-2, 8),
                            UnityEngine.Random.Range(41, 49) + ApplySpriteOffsetY.Get(XYZ.z), -0.01f);
        fxBlood.transform.localScale = new UnityEngine.Vector3(directionX, 1, 1);

        // The crit effect is created once, parented to this unit, and replayed through Spawn on
        // every later crit.
        if (fxCritEffect == null)
        {
            fxCritEffect = Instantiate(GameController.Instance.BattleEffects.FxCritEffext);
            fxCritEffect.transform.SetParent(transform, true);
            fxCritEffect.transform.localPosition = fxCritEffect.Offset;
        }
        fxCritEffect.Spawn();
    }

    protected void SpawnBloodShot(int directionX)
    {
        FadingBattleFx fxBlood = Instantiate(GameController.Instance.BattleEffects.FxBloodShot);
        // The shot sprite is mirrored against directionX.
        fxBlood.transform.localScale = new UnityEngine.Vector3(-directionX, 1, 1);
        fxBlood.transform.position = XYZ + new UnityEngine.Vector3(UnityEngine.Random.Range(-10, 10),
                                        UnityEngine.Random.Range(21, 29) + ApplySpriteOffsetY.Get(XYZ.z), -0.05f);
    }

    /// <summary>
    /// Poison and common blood are mirrored against the hit direction, while death blood follows
    /// it. The height is dy plus the fixed sprite offset for the unit's depth rather than the
    /// unit's y. The blood is reparented under BloodHolder, keeping its world position, and its
    /// ApplyParentByCategory component is enabled when its animation freezes.
    /// </summary>
    protected void SpawnBlood(int directionX, BloodType type)
    {
        BattleEffects effects = GameController.Instance.BattleEffects;
        FadingBattleFx bloodTemplate = null;
        float dx = 0f;
        float dy = 0f;
        float dz = -0.01f;
        float scaleX = -1f;
        switch (type)
        {
            case BloodType.Poison:
                bloodTemplate = effects.FxPoisonBlood;
                dx = UnityEngine.Random.Range(-2, 2);
                dy = UnityEngine.Random.Range(13, 15);
                scaleX = -directionX;
                break;
            case BloodType.Death:
                bloodTemplate = effects.FxDeathBlood;
                dx = UnityEngine.Random.Range(5, 10);
                dy = UnityEngine.Random.Range(-12, -8);
                scaleX = directionX;
                break;
            default:
                bloodTemplate = effects.FxCommonBlood;
                dx = UnityEngine.Random.Range(-22, 22);
                dy = UnityEngine.Random.Range(21, 29);
                scaleX = -directionX;
                break;
        }

        float x = dx + XYZ.x;
        float y = dy + ApplyFixedSpriteOffsetY.Get(XYZ.z);
        float z = dz + XYZ.z;

        var fxCommonBlood = Instantiate(bloodTemplate);
        fxCommonBlood.transform.SetParent(GameController.Instance.BloodHolder.transform, true);
        fxCommonBlood.transform.position = new UnityEngine.Vector3(x, y, z);
        fxCommonBlood.transform.localScale = new UnityEngine.Vector3(scaleX, 1, 1);

        fxCommonBlood.AnimationHandler.AnimationFreeze += () =>
                                                          {
                                                              var component=fxCommonBlood.gameObject.GetComponent<ApplyParentByCategory>();
                                                              if (component != null)
                                                                  component.enabled=true;
                                                          };
    }

    protected void SpawnHealCross()
    {
        FxDustExplosion fxHeal = Instantiate(GameController.Instance.BattleEffects.FxHealCross);
        fxHeal.transform.parent = BattleUnit.SpriteContainer.transform;
        fxHeal.transform.localPosition = new UnityEngine.Vector3(0, 20f, 0.01f);
    }

    /// <summary>
    /// The aura position is the x coordinate truncated to an int.
    /// </summary>
    int MoraleV2Manager.IMoraleEntity.MoralePosition
    {
        get { return (int)XZ.x; }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleInitial
    {
        get { return creature.Template.MoraleV2.InitialMoral; }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleAura
    {
        get { return creature.Template.MoraleV2.BDMoral; }
    }

    /// <summary>
    /// Facing right (+1), the left side is behind, so it uses the back distance; facing left, it
    /// uses the forward distance. MoraleAuraRight mirrors this, and a direction of 0 gives the
    /// forward distance on both sides.
    /// </summary>
    int MoraleV2Manager.IMoraleEntity.MoraleAuraLeft
    {
        get { return Targeter.MoveDirectionX > 0 ? creature.Template.MoraleV2.MoralDistanceBack : 
            creature.Template.MoraleV2.MoralDistanceForward; }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleAuraRight
    {
        get { return Targeter.MoveDirectionX < 0 ? creature.Template.MoraleV2.MoralDistanceBack : 
            creature.Template.MoraleV2.MoralDistanceForward; }
    }

    /// <summary>
    /// Repeated calls with true do not stack, because the set already holds an equal delegate; the
    /// subclass hook runs for both apply and remove.
    /// </summary>
    void MoraleV2Manager.IMoraleEntity.ApplyMoraleDebuff(bool applyDebuff)
    {
        if (applyDebuff)
        {
            agilityModifiers.Add((MoralDebuffAgilityModifier));
            aggressionModifiers.Add((MoralDebuffAggressionModifier));
        }
        else
        {
            agilityModifiers.Remove((MoralDebuffAgilityModifier));
            aggressionModifiers.Remove((MoralDebuffAggressionModifier));
        }
        OnMoralDebuffApplied(applyDebuff);
    }

    bool MoraleV2Manager.IMoraleEntity.IsTeammatesDebuffer
    {
        get { return UnitsManager.IsTeammatesDebuffer(CreatureType); }
    }

    /// <summary>
    /// Reads 0 during the freeze debuff; otherwise the modifiers are added to the base and the
    /// result is clamped to 0..100. For agility 60 and penalty 0.5, the morale modifier is -30 and
    /// the result is 30.
    /// </summary>
    public int Agility
    {
        get
        {
            if (FreezeDebuffActive)
            {
                return 0;
            }
            int debuff = 0;
            foreach (Func<int> modifier in agilityModifiers)
            {
                debuff += modifier();
            }
            int result = creature.Agility + debuff;
            result = Mathf.Clamp(result, 0, 100);
            return result;
        }
    }

    public int Aggression
    {
        get
        {
            if (FreezeDebuffActive)
            {
                return 0;
            }

            int debuff = 0;
            foreach (Func<int> modifier in aggressionModifiers)
            {
                debuff += modifier();
            }
            int result = creature.Aggression + debuff;
            result = Mathf.Clamp(result, 0, 100);
            return result;
        }
    }

    /// <summary>
    /// The cast truncates toward zero: agility 60 with penalty 0.33 gives -19.8, which becomes -19.
    /// </summary>
    private int MoralDebuffAgilityModifier()
    {
        return (int)(-creature.Agility * creature.Template.MoraleV2.AgilityPenalty); 
    }

    private int MoralDebuffAggressionModifier()
    {
        return (int)(-creature.Aggression * creature.Template.MoraleV2.AggressionPenalty);
    }
    /// <summary>
    /// Checks the unit's x against the edge it is heading toward: 484 when moving right, -482
    /// otherwise.
    /// </summary>
    protected bool IsAwayFromBattlefield()
    {
        float xCoord = XYZ.x;
        return Targeter.MoveDirectionX > 0 ? xCoord > 484f : xCoord < -482f;
    }

    /// <summary>
    /// Rolls the optional death explosion, switches off shield effects and the collider if a
    /// BattleUnit exists, then raises the kill event and unregisters the unit.
    /// </summary>
    protected virtual void Die()
    {
        if (UnitsWithSmallExplosionDeath.ContainsKey(CreatureType))
        {
            if (UnityEngine.Random.Range(0, 100) < UnitsWithSmallExplosionDeath[CreatureType].Chance)
            {
                SmallExplosionDeath(CreatureType);
            }
        }
        if (BattleUnit != null)
        {
            BattleUnit.SetShieldEffects(false);
            BattleUnit.DestroyCollider();
        }
        
        Events.Instance.RaiseUnitKilled(this);
        GameController.Instance.UnitRegister.UnregisterUnit(this);
    }

    protected virtual float GetResist(DamageType damageType) {
        return Creature.Template.DamageResist.GetResist(damageType);
    }

    /// <summary>
    /// Reports through needSparkSpawn that ranged damage against a resist of at least 0.5 should
    /// show a spark rather than blood; the damage itself comes from DamageResist.
    /// </summary>
    protected int ApplyResistToDamage(DamageType dmgType, int damageValue, ref bool needSparkSpawn)
    {
        float resist = GetResist(dmgType);
        needSparkSpawn = dmgType == DamageType.Range && resist >= 0.5f;
        return DamageResist.ApplyResistToDamage(dmgType, damageValue, resist);
    }

    /// <summary>
    /// Ranged hits show a spark when resisted, otherwise a blood shot plus blood; ImmortalBoss hits
    /// only spark; any other type bleeds. Poison blood needs damage above 0, while other types
    /// bleed even at 0 damage, and a unit already dead gets death blood instead.
    /// </summary>
    protected void SpawnDamageEffect(int damageDirX, int damageValue, DamageType dmgType, bool needSparkSpawn)
    {
        var bloodType = dmgType == DamageType.Poison ? BloodType.Poison : BloodType.None;

        bool needSpawnBlood = false;

        if (dmgType == DamageType.Range)
        {
            if (needSparkSpawn)
                SpawnSpark(damageDirX);
            else
            {
                SpawnBloodShot(damageDirX);
                needSpawnBlood = true;
            }
        }
        else if (dmgType == DamageType.ImmortalBoss)
        {
            SpawnSpark(damageDirX);
        }
        else
        {
            needSpawnBlood = true;
        }

        if (needSpawnBlood && (damageValue > 0 || bloodType == BloodType.None))
        {
            if (IsDead)
            {
                bloodType = BloodType.Death;
            }
            SpawnBlood(damageDirX, bloodType);
        }
    }

    private void SpawnSpark(int directionX)
    {
        FadingBattleFx fxBigSpark = Instantiate(GameController.Instance.BattleEffects.FxBigSpark);
        fxBigSpark.transform.localScale = new Vector3(directionX, 1, 1);
        fxBigSpark.transform.position = XYZ + new Vector3(UnityEngine.Random.Range(-2, 2),
            UnityEngine.Random.Range(30, 40) + ApplySpriteOffsetY.Get(XYZ.z), -0.03f);
    }

    /// <summary>
    /// Width and depth both equal the collider diameter, so a radius of 6 gives 12.
    /// </summary>
    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        base.SpawnerInitialization(info);
        VisualType = info.VisualType;
        ResurrectCounter = info.ResurrectCounter;

        float size = info.BattleUnit.CapsuleCollider.radius * 2;
        Width = size;
        Depth = size;
    }

    /// <summary>
    /// Built only once; ReferenceEquals skips Unity's null overload, so a destroyed bar still
    /// counts as existing. Throws when no spawn bar offset is known.
    /// </summary>
    protected void CreateHealthBar()
    {
        if (ReferenceEquals(healthBar, null))
        {
            if (SpawnBarOffset == 0)
            {
                throw new InvalidOperationException("SpawnBarOffset is 0 for unit " + CreatureType);
            }

            healthBar = Instantiate(GameController.Instance.BattleEffects.FxHealthBar);
            healthBar.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
            healthBar.transform.localPosition = new UnityEngine.Vector3(0, SpawnBarOffset, -0.01f);
            healthBar.Init(Creature.HealthPoints, false);
        }
    }

    protected IEnumerator CoDie(int clipDeath)
    {
        // Fire damage recorded by Attacked turns the death into a burning disintegration unless it
        // is denied or the unit is already disintegrated.
        if (!DenyFireDisintegration && !Disintegrated && FatalDamageType == DamageType.Fire)
        {
            MarkDisintegrated();
            BattleUnit.SetBurningDisintegation();
        }

        // A clip of 0 skips the animation and its hooks, but RaiseDied still runs.
        if (clipDeath != 0)
        {
            BattleUnit.SpriteScale = GetDieAnimationScaleX();
            BattleUnit.PlayClip(clipDeath, OnDieAnimEvent);

            do
            {
                yield return new WaitForFixedUpdate();
            } while (!BattleUnit.IsClipEnded);

            OnDieAnimationComplete();
            BattleUnit.ClearEventDelegate(clipDeath);
        }

        RaiseDied();
    }

    /// <summary>
    /// The creature must be a key of UnitsWithSmallExplosionDeath, or the indexer throws. The
    /// explosion is shifted by FatalDamageDirectionX × OffsetX, so the grenader's 38 with direction
    /// -1 lands 38 units left.
    /// </summary>
    protected void SmallExplosionDeath(CreatureTemplate.CreatureType creature)
    {
        if (BattleUnit != null)
        {
            BattleUnit.StopAllMoraleIndications();
        }
        Vector3 deathOffset = new Vector3(FatalDamageDirectionX * UnitsWithSmallExplosionDeath[creature].OffsetX, 0, 0);
        GameController.Instance.AoeTemplates.Spawn(UnitsWithSmallExplosionDeath[creature].Template, XYZ + deathOffset);
        SoundManager.Instance.SmallExplosion(BattleUnit.AudioSource);
        MarkDisintegrated();
        if (!DenyFireDisintegration && UnitsWithSmallExplosionDeath[creature].BurningDisintegration)
        {
            BattleUnit.SetBurningDisintegation();
        }
    }

    /// <summary>
    /// Faces the death sprite away from the recorded hit direction.
    /// </summary>
    protected virtual Vector3 GetDieAnimationScaleX()
    {
        return new Vector3(-FatalDamageDirectionX, 1, 1);
    }

    /// <summary>
    /// Ignores calls that do not change the state. Freezing again cancels a pending debuff timer
    /// but leaves FreezeDebuffActive as it is. Thawing turns the debuff on and starts a fresh
    /// timer, unless one is still running. A unit that thaws while dead keeps the debuff with no
    /// timer.
    /// </summary>
    public override void SetFreezeEffect(bool isFreezeActive)
    {
        if (IsFreezed == isFreezeActive)
        {
            return;
        }
        base.SetFreezeEffect(isFreezeActive);      
        if (isFreezeActive)
        {
            if (delayedFreezeDebuffCancel != null)
            {
                StopCoroutine(delayedFreezeDebuffCancel);
                delayedFreezeDebuffCancel = null;
            }
        }
        else
        {
            if (delayedFreezeDebuffCancel != null)
            {
                return;
            }
            FreezeDebuffActive = true;
            FreezeDebuffActiveChanged();
            if (!IsDead)
            {
                delayedFreezeDebuffCancel = StartCoroutine(DelayedFreezeDebuffCancel());
            }
        }
    }

    /// <summary>
    /// Waits UnitFreezeDebuffTime seconds of fixed time, then clears the debuff, raises the change
    /// event and frees the handle so a later thaw can start a new timer.
    /// </summary>
    private IEnumerator DelayedFreezeDebuffCancel()
    {
        float debuffTime = BattleParams.Instance.UnitFreezeDebuffTime;
        float cancellDebuffTime = Time.fixedTime + debuffTime;
        while (Time.fixedTime < cancellDebuffTime)
        {
            yield return new WaitForFixedUpdate();
        }
        FreezeDebuffActive = false;
        FreezeDebuffActiveChanged();
        delayedFreezeDebuffCancel = null;
    }

    /// <summary>
    /// Hook called after each morale debuff change, with the new state.
    /// </summary>
    protected virtual void OnMoralDebuffApplied(bool debuffApplied)
    {

    }

    /// <summary>
    /// Passed as the event delegate of the death clip in CoDie.
    /// </summary>
    protected virtual void OnDieAnimEvent()
    {
    }

    /// <summary>
    /// Runs after the death clip ends, before its event delegate is cleared.
    /// </summary>
    protected virtual void OnDieAnimationComplete()
    {
    }

    protected virtual void ResurrectActions()
    {
    }
}
