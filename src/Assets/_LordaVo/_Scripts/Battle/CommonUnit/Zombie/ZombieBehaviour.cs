/*
 * Drives a melee zombie: it builds the unit from a creature template, runs its behaviour as a
 * coroutine, and resolves incoming hits and death. InitMeleeZombie, reached through
 * SpawnerInitialization, calls InitCommonZombie, then the CustomZombieInit hook, then starts
 * CoMain. The common init has to come first because it fills Creature, the clips, the Targeter and
 * the UnitMover that the loop uses. CoMain runs the resurrection and wait-for-hire phases, then on
 * each pass chooses between attacking, walking and resting until the unit dies. Attacked applies
 * resistance, criticals and effects, then calls the base handler and Die, which can award rage to
 * the left team.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ZombieBehaviour : CommonUnitBehaviour
{
    /// <summary>
    /// Shared by every zombie, so each gets a distinct object name such as "&lt;type&gt;_0", then
    /// "&lt;type&gt;_1".
    /// </summary>
    private static int nameGenerator = 0;
    /// <summary>
    /// Rage awarded on death, filled by SetRageBonus during init.
    /// </summary>
    private int deathRage = 0;
    private int clipResurrect;
    private int clipResurrectSpecial;
    private int clipMove;
    private int clipDeath;

    protected int ClipMove
    {
        get { return clipMove; }
    }

    public bool InitedInBusZone { get; private set; }
    protected bool WaitingForHumansHire { get; private set; }

    protected int ClipResurrect
    {
        get { return clipResurrect; }
    }

    public void InitMeleeZombie(UnitTeam team, CreatureTemplate.CreatureType creatureType, BattleUnit battleUnit,
        int spawnLookDirectionX,
        ResurrectType resType = ResurrectType.None, bool waitingForHumansHire = false)
    {
        InitCommonZombie(team, creatureType, battleUnit, spawnLookDirectionX, resType, waitingForHumansHire);
        CustomZombieInit();
        StartCoroutine(CoMain());
    }

    protected virtual void CustomZombieInit()
    {
    }

    protected virtual void InitCommonZombie(UnitTeam team, CreatureTemplate.CreatureType creatureType,
        BattleUnit battleUnit,
        int spawnLookDirectionX,
        ResurrectType resType = ResurrectType.None, bool waitingForHumansHire = false)
    {
        Init(team);

        var typeStr = creatureType.ToString();
        // Post-increment, so the first zombie is numbered 0.
        name = typeStr + "_" + nameGenerator++;

        BattleUnit = battleUnit;
        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(creatureType), null);
        SpawnLookDirectionX = spawnLookDirectionX;
        this.ResType = resType;
        clipResurrect = BattleUnit.GetClip("Spawn");
        clipResurrectSpecial = BattleUnit.GetClip("Spawn2");
        clipMove = BattleUnit.GetClip("Move");
        ClipIdle = BattleUnit.GetClip("Idle");
        clipDeath = BattleUnit.GetClip("Death");

        // The elite roll comes before the stat randomizers because they take IsElite as an input.
        IsElite = CheckIfElite();
        Creature.MoveSpeedPPS = GetRandomizedMoveSpeed(Creature.MoveSpeedPPS, IsElite);
        // Clamped to 1..100, so 98 plus a modifier of 5 is stored as 100.
        Creature.Agility = Mathf.Clamp(Creature.Agility + GetRandomAgilityModifier(IsElite), 1, 100);
        Creature.Aggression = Mathf.Clamp(Creature.Aggression + GetRandomAggressionModifier(IsElite), 1, 100);
        if (IsElite)
        {
            // Elites deal 20% more melee damage, rounded: 15 becomes 18.
            Creature.MeleeDamage.Value = Mathf.RoundToInt(Creature.MeleeDamage.Value * 1.2f);
        }

        InitedInBusZone = battleUnit.transform.position.x < BusZoneBehaviour.BUS_AREA_SIZE_X;
        // A zombie waits for a human hire only when asked to and when its template has idle clips.
        WaitingForHumansHire = waitingForHumansHire && Creature.Template.IdleCount > 0;

        InitAttackClips();

        var moveDirectionX = GetMoveDirectionX();
        // Event missions use a fixed melee radius of 20 when the equalize flag is on; otherwise
        // the template's AoE radius is used.
        Targeter.Init(moveDirectionX, this, GetTargets(),
            WebConfigParams.Instance.EqualizeUnitsMeeleRadiusInEvent && GameController.Settings.Mission.IsEvent ? 20 : Creature.Template.AoeRadius, Creature.Template.AoeHalfRadiusZ);
        Type = UnitType.Zombie;

        GameController.Instance.UnitRegister.RegisterUnit(this);
        UnitMover.Init(this, Targeter);
        CreatureTemplate.ApplyAnimOffsetY(creatureType, BattleUnit.Animator.transform);
        BattleUnit.AnimatorMovePPS = Creature.MoveSpeedPPS;
        SetRageBonus();

        CreateHealthBar();
    }

    private int GetMoveDirectionX()
    {
        switch (Team)
        {
            case UnitTeam.Left:
                return 1;
            case UnitTeam.Right:
                return -1;
            case UnitTeam.Neutral:
                // The out value is the direction toward the nearest target. It is used only when a
                // target exists; otherwise the direction is a coin flip.
                int _;

                var nearestTarget = Targeter.FindNearestTargetForNeutralZombieAttacker(
                    this, GetTargets(), out _);

                if (nearestTarget != null)
                {
                    return _;
                }

                return Random.Range(0, 2) == 0 ? 1 : -1;
            default:
                // Any team value other than these three throws.
                throw new UnityException();
        }
    }

    private IEnumerable<ICommonBehaviour> GetTargets()
    {
        var register = GameController.Instance.UnitRegister;

        // Neutral zombies target units from both sides.
        return Team == UnitTeam.Neutral
            ? register.LeftUnits.Concat(register.RightUnits)
            : register.GetUnitsForOtherTeam(Team);
    }

    protected virtual bool CheckIfElite()
    {
        // A zombie can be elite only if some battle unit was rageable. A chance of 10 succeeds on
        // rolls 0..9, which is 10%.
        return UnitsManager.Instance.WasAnyBattleUnitRageable &&
               Random.Range(0, 100) < BattleParams.Instance.BonusZombieRageChance;
    }

    protected virtual void SetRageBonus()
    {
        deathRage = Creature.Template.Cost.Rage;

        if (IsElite)
        {
            // For example, a template rage cost of 5 plus a bonus of 3 awards 8 rage.
            deathRage += BattleParams.Instance.BonusZombieRage;
        }
    }

    protected IEnumerator CoBeforeMainLoop()
    {
        // Special resurrection plays the "Spawn2" clip and others play "Spawn", with the health
        // bar hidden meanwhile. The inner iterator is pumped by hand so its yields reach Unity.
        if (ResType != ResurrectType.None)
        {
            HealthBar.HiddenByPreparing = true;
            ResurrectActions();
            int resClip = ResType == ResurrectType.Special ? clipResurrectSpecial : clipResurrect;
            var iterator = ProcessResurrect(resClip);

            while (iterator.MoveNext())
            {
                yield return iterator.Current;
            }

            HealthBar.HiddenByPreparing = false;
        }

        // The unit can die during resurrection, and then the rest of setup is skipped.
        if (IsDead)
        {
            yield break;
        }

        BattleUnit.SetBonusRageEffects(IsElite);

        if (WaitingForHumansHire)
        {
            // A waiting zombie faces a random way: a move direction of 1 with a multiplier of -1
            // flips the sprite.
            int multiplier = Random.Range(0, 2) == 0 ? -1 : 1;
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX * multiplier, 1f, 1f);
            yield return CoWaitForHumanHire();
        }
        else
        {
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
        }
    }

    protected IEnumerator CoWaitForHumanHire()
    {
        // Rests cycle by cycle until a human unit is hired or resting is no longer allowed. On a
        // hire, the sprite turns to the move direction again.
        while (WaitingForHumansHire && CanRest)
        {
            yield return CoRest();

            if (IsDead)
            {
                yield break;
            }

            if (GameController.Instance.UnitRegister.HumanUnitHired)
            {
                WaitingForHumansHire = false;
                BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
                yield break;
            }
        }
    }

    protected virtual IEnumerator CoMain()
    {
        var iterator = CoBeforeMainLoop();

        while (iterator.MoveNext())
        {
            yield return iterator.Current;
        }

        while (!IsDead)
        {
            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            bool hasMeleeTarget;

            // The current target is kept while the unit is already attacking it and it stays in
            // the melee zone widened by ExtraMoveX; otherwise the targeter is asked for a new
            // target, which may be null.
            if (Target != null && IsAttackingTarget && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX))
            {
                hasMeleeTarget = true;
            }
            else
            {
                var target = Targeter.GetMeleeTarget(Target, ExtraMoveX, ExtraMoveX);

                SetTarget(target);
                hasMeleeTarget = target != null;
            }

            if (hasMeleeTarget)
            {
                iterator = CoBeforeMeleeAttack(ClipIdle);

                while (iterator.MoveNext())
                {
                    yield return iterator.Current;
                }

                if (IsDead)
                {
                    break;
                }

                // After the pre-attack wait the target is checked again, this time without
                // ExtraMoveX, before the swing starts.
                if (Target.IsDead || !Targeter.IsTargetInMeleeZone(Target))
                {
                    continue;
                }

                iterator = CoAttack();

                while (iterator.MoveNext())
                {
                    yield return iterator.Current;
                }
            }
            else if (!CanRest || NeedWalk())
            {
                // The unit walks when it cannot rest or when NeedWalk says so. After a walk cycle,
                // a unit that has left the battlefield is destroyed and the loop ends.
                iterator = CoWalk();

                while (iterator.MoveNext())
                {
                    yield return iterator.Current;
                }

                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    yield break;
                }
            }
            else
            {
                iterator = CoRest();

                while (iterator.MoveNext())
                {
                    yield return iterator.Current;
                }
            }
        }
    }

    protected virtual IEnumerator CoRest()
    {
        var iterator = CoIdle(ClipIdle);
        while (iterator.MoveNext())
        {
            yield return iterator.Current;
        }
    }

    protected virtual IEnumerator CoAttack()
    {
        IsAttackingTarget = true;
        // The critical roll comes first; the critical clip is used only when one exists, which is
        // a nonzero clip id.
        IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();

        var needCriticalClip = ClipMeleeCritical != 0 && IsNextAttackCritical;
        var clipAttack = needCriticalClip ? ClipMeleeCritical : GetRandomMeleeAttackClip();

        // OnAttackTriggered runs at the clip's event and uses the stored critical flag.
        BattleUnit.PlayClip(clipAttack, OnAttackTriggered);

        // Waits one fixed step at a time until the clip ends. A dead unit waits one more step and
        // leaves, and the event delegate is cleared afterwards in both cases.
        do
        {
            if (IsDead)
            {
                yield return new WaitForFixedUpdate();
                break;
            }

            yield return new WaitForFixedUpdate();
        }
        while (!BattleUnit.IsClipEnded);

        BattleUnit.ClearEventDelegate(clipAttack);
    }

    private void OnAttackTriggered()
    {
        Attack(IsNextAttackCritical);
    }

    protected virtual bool NeedWalk()
    {
        // Units always walk inside their own base or during event missions. Otherwise Agility is a
        // percentage: with 40, rolls 0..39 walk, which is 40%.
        if (IsInsideOwnBase || GameController.Settings.Mission.IsEvent)
        {
            return true;
        }

        var randomRoll = Random.Range(0, 100);
        var walkRoll = Agility > randomRoll;

        return walkRoll;
    }

    protected virtual IEnumerator CoWalk()
    {
        BattleUnit.PlayClip(clipMove);

        do
        {
            if (IsDead)
            {
                yield break;
            }

            // Walking stops as soon as a melee target appears; otherwise the unit moves one step
            // per fixed update until the clip ends.
            if (Targeter.GetMeleeTarget(Target, ExtraMoveX, ExtraMoveX) != null)
            {
                yield break;
            }

            UnitMover.MoveForward();

            yield return new WaitForFixedUpdate();
        }
        while (!BattleUnit.IsClipEnded);
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType,
        int dmgDirX, AttackOptions options)
    {
        if (IsDead)
        {
            return false;
        }

        var shielded = false;
        // The resistance calculation may set shielded, and the damage effect receives that flag.
        var dmgToApply = ApplyResistToDamage(dmgType, damage, ref shielded);
        var critical = options.TryGet(AttackOption.Critical, false);
        var denySpawnDmgEffect = options.TryGet(AttackOption.DenySpawnDamageEffect, false);

        if (critical)
        {
            // A critical doubles the damage, so 12 becomes 24. The blood splash and critical text
            // appear only when some damage remains.
            dmgToApply *= 2;

            if (dmgToApply > 0)
            {
                SpawnBloodSplashAndCritText(dmgDirX);
            }
        }

        // Hits from BillBehaviour with zero raw damage apply nothing but still show the bullet hit
        // effect.
        if (dealer is BillBehaviour)
        {
            if (damage == 0)
            {
                dmgToApply = 0;
            }

            SpawnBulletHit(dealer.XYZ, XYZ);
        }

        // The DamagePastShield option is passed through to the health subtraction.
        Creature.HealthPoints.Subtract(dmgToApply, options.TryGet(AttackOption.DamagePastShield, false));

        // Sound plays unless the option turns it off; ranged damage uses the range hit sound and
        // everything else the melee hit sound.
        if (options.TryGet(AttackOption.PlaySound, true))
        {
            if (dmgType == DamageType.Range)
            {
                SoundManager.Instance.RangeHit();
            }
            else
            {
                SoundManager.Instance.MeleeHit(critical, dealer);
            }
        }

        if (!denySpawnDmgEffect)
        {
            SpawnDamageEffect(dmgDirX, dmgToApply, dmgType, shielded);
        }

        if (dmgToApply > 0)
        {
            SpawnDamageText(dmgToApply, critical, dealer);
        }

        // IsDead is checked again after the base handler. Together with the check at entry, Die
        // runs only for the hit that finds the unit alive and leaves it dead, and only that hit
        // returns true.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        if (IsDead)
        {
            Die();
            return true;
        }

        return false;
    }

    private void SpawnBulletHit(Vector3 shooterPos, Vector3 targetPos)
    {
        // Random.Range with ints gives 41..48. GetCoord places each coordinate on the line through
        // shooter and target: with shooter x 0, target x 100 and alpha 0.5, (0 - 100) / (0.5 - 1)
        // = 200. The y value comes from ApplySpriteOffsetY for the computed z.
        var alpha = 0.5f * (targetPos.y + Random.Range(41, 49)) / shooterPos.y;
        var x = GetCoord(shooterPos.x, targetPos.x, alpha);
        var z = GetCoord(shooterPos.z, targetPos.z, alpha);
        var spriteOffsetY = ApplySpriteOffsetY.Get(z);
        var bulletPos = new Vector3(x, spriteOffsetY, z);
        Instantiate(
            GameController.Instance.BattleEffects.FxBulletHit,
            bulletPos, Quaternion.identity);
    }

    private float GetCoord(float shooterCoord, float targetCoord, float alpha)
    {
        return (shooterCoord * alpha - targetCoord) / (alpha - 1f);
    }

    protected override void Die()
    {
        base.Die();

        // Rage is awarded and shown only while the X-ray special is inactive; the death clip and
        // sound play either way.
        if (!XRayManager.Instance.IsSpecialActive)
        {
            GameController.Instance.LeftTeam.WaterManager.AddResource(WaterManager.Resource.Rage, deathRage);
            ShowDeathRageResources(IsElite);
        }

        BattleUnit.SetBonusRageEffects(false);
        StartCoroutine(CoDie(clipDeath));
        PlayDeathSound();
    }

    protected virtual void PlayDeathSound()
    {
        SoundManager.Instance.CommonZombieDeath();
    }

    private void ShowDeathRageResources(bool isElite)
    {
        // Only elites show floating rage text, set 10 units back and raised by 30 plus half the
        // unit's z.
        if (isElite)
        {
            var fx = Instantiate(GameController.Instance.BattleEffects.FxEarnedResourceText);
            fx.transform.position = XYZ + Vector3.back * 10f + Vector3.up * (XYZ.z * 0.5f + 30f);
            fx.ResourceCount = deathRage;
            fx.ResourceType = BattleLoot.InBattleItemType.Rage;
        }
    }

    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        base.SpawnerInitialization(info);
        // FromStartWave is passed as the wait-for-human-hire flag.
        InitMeleeZombie(info.Team, info.RealType, info.BattleUnit, info.SpawnLookDirectionX, info.ResurrectType,
            info.FromStartWave);
    }
}
