/*
 * Sets up and drives a human battle unit. InitHuman builds its creature stats with random tweaks
 * (elite roll, crit chance, weapon range, move speed), caches animation clip ids, wires the
 * targeter and mover, registers the unit and starts the move clip. The movement and attack
 * coroutines each advance one step or one attack per run and are driven from outside; nested
 * routines are stepped by hand with MoveNext and their Current is yielded through. Melee hits land
 * in OnMeleeAttackTriggered, which is attached to attack clips, and incoming damage goes through
 * Attacked, which calls Die when health runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CommonHumanBehaviour : CommonUnitBehaviour, NoiseManager.INoiseEntity
{
    /// <summary>
    /// Upper z limit of the band that units settle into when clearing the bus way;
    /// MoveAwayFromBusWay pairs it with RoadMinZ + 10 as the lower limit.
    /// </summary>
    private const float RoadTopAfterBusMoved = 62f;

    /// <summary>
    /// Target z picked by MoveAwayFromBusWay and read each step by CoMoveAwayFromBusWay until the
    /// unit reaches it.
    /// </summary>
    private float randomZAwayFromBusWay = 0;

    protected int ClipMove { get; private set; }
    protected int ClipResurrect { get; private set; }

    private int clipMeleeLoopStart;
    private int clipMeleeLoop;
    private int clipDeath;

    /// <summary>
    /// Static, so every human instance shares one counter and each gets a distinct numeric suffix
    /// in its name.
    /// </summary>
    private static int nameGenerator = 0;

    NoiseManager.NoiseEmitter NoiseManager.INoiseEntity.NoiseEmitter { get; set; }

    /// <summary>
    /// In event missions a unit whose x is past this value stops advancing; SetStopPosition gives
    /// each unit its own random value.
    /// </summary>
    int StopPositionX { get; set; }

    private FxBalloon balloon;
    /// <summary>
    /// Reads true once Time.fixedTime reaches the scheduled start, unless the move is already done.
    /// Setting true schedules the start after a random 0 to 0.3 second delay, which staggers units.
    /// Setting false pushes the start to Single.MaxValue, so the getter stays false.
    /// </summary>
    protected bool IsMovingAwayFromBusWay
    {
        get
        {
            if (!DidMoveAwayFromBusWay)
            {
                return Time.fixedTime >= moveAwayStartTime;
            }
            else
            {
                return false;
            }
        }
        private set
        {
            if (value)
            {
                float delay = UnityEngine.Random.Range(0, 0.3f);
                moveAwayStartTime = Time.fixedTime + delay;
            }
            else
            {
                moveAwayStartTime = Single.MaxValue;
            }
        }
    }

    /// <summary>
    /// Single.MaxValue means no move is scheduled, because fixedTime cannot reach it.
    /// </summary>
    private float moveAwayStartTime = Single.MaxValue;

    protected bool DidMoveAwayFromBusWay { get; private set; }
    public bool IsMoraleLow { get; private set; }

    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        base.SpawnerInitialization(info);
        InitHuman(info.Team, info.RealType, info.BattleUnit, info.SpawnLookDirectionX, info.ResurrectType);
    }

    /// <summary>
    /// Creature and BattleUnit are assigned before anything reads them. Targeter is initialized
    /// before UnitMover.Init receives it. The unit registers only after its stats and clips are
    /// ready.
    /// </summary>
    public virtual void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, int spawnLookDirectionX, ResurrectType resType = ResurrectType.None)
    {
        Init(team);
        var spawnedUnitName = humanType.ToString();
        // For example, the seventh human spawned gets its type name followed by "_7".
        name = spawnedUnitName + "_" + (++nameGenerator);
        SpawnLookDirectionX = spawnLookDirectionX;
        ResType = resType;
        BattleUnit = battleUnit;
        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(humanType),
                                        UnitUpgradeManager.Instance.GetBonusBattle(humanType));

        ClipResurrect = BattleUnit.GetClip(AnimatorStates.SPAWN);
        ClipIdle = BattleUnit.GetClip(AnimatorStates.IDLE);
        ClipMove = BattleUnit.GetClip(AnimatorStates.MOVE);
        clipMeleeLoopStart = BattleUnit.GetClip(AnimatorStates.MELEE_LOOP_START);
        clipMeleeLoop = BattleUnit.GetClip(AnimatorStates.MELEE_LOOP);
        clipDeath = BattleUnit.GetClip(AnimatorStates.DEATH);
        Type = UnitType.Human;

        SetEliteParams(CheckIfElite());

        CreateHealthBar();

        //Рандомизация криважности
        Creature.MeleeDamage.CritChance = Mathf.Clamp(Creature.MeleeDamage.CritChance + GetRandomCritChanceModifier(),
            0f, 1f);

        //Рандомизируем дальность атаки
        if (Creature.Weapon != null)
        {
            // The integer Random.Range excludes its maximum, so the range shifts by -15 to +15.
            Creature.Weapon.RangeRadius += UnityEngine.Random.Range(-15, 16);
        }

        InitAttackClips();

        // Left-team units move toward +x and the rest toward -x. The same sign flips the sprite
        // through its x scale and sets the targeter's direction.
        int moveDirX = Team == UnitTeam.Left ? 1 : -1;
        BattleUnit.SpriteScale = new Vector3(moveDirX, 1f, 1f);
        CreatureTemplate.ApplyAnimOffsetY(humanType, BattleUnit.Animator.transform);

        //fix - if settings radius==0 we get fallback values
        Targeter.Init(moveDirX, this, GetTargets(),
            WebConfigParams.Instance.EqualizeUnitsMeeleRadiusInEvent && GameController.Settings.Mission.IsEvent ?
                GameController.DefaultMeleeTargetingRadius : Creature.Template.AoeRadius,
            Creature.Template.AoeHalfRadiusZ);

        UnitMover.Init(this, Targeter);

        GameController.Instance.UnitRegister.RegisterUnit(this);
        BattleUnit.PlayClip(ClipMove);

        // With base 0 and range 50, the stop x falls between -50 and 49.
        SetStopPosition(0, 50);
    }

    protected void SetStopPosition(int baseStopPositionX, int stopPositionRange)
    {
        // Abs keeps the bounds ordered even if a negative range is passed. Base 100 with range 20
        // gives 80 to 119, because the integer maximum is exclusive.
        StopPositionX = UnityEngine.Random.Range(baseStopPositionX - Mathf.Abs(stopPositionRange),
                                                   baseStopPositionX + Mathf.Abs(stopPositionRange));
    }

    bool CheckIfElite()
    {
        if (UnitsManager.IsHumanPerson(CreatureType))
        {
            // The roll is 0 to 99, so an EliteHumanChance of 10 succeeds on rolls 0 to 9, which is
            // 10 percent.
            return UnityEngine.Random.Range(0, 100) < BattleParams.Instance.EliteHumanChance;
        }
        else
        {
            return false;
        }
    }

    void SetEliteParams(bool isElite)
    {
        // An elite unit is never re-rolled. A non-elite unit made elite later through MakeElite
        // gets a second set of modifiers added on top of the first.
        if (IsElite)
        {
            return;
        }
        IsElite = isElite;
        // The modifiers add to the current values, and the results are clamped to 1 to 100.
        Creature.Aggression = Mathf.Clamp(Creature.Aggression + GetRandomAggressionModifier(isElite), 1, 100);
        Creature.Agility = Mathf.Clamp(Creature.Agility + GetRandomAgilityModifier(isElite), 1, 100);

        if (UnitsManager.IsHumanPerson(Creature.Template.UnitId))
        {
            Creature.MoveSpeedPPS = GetRandomizedMoveSpeed(Creature.MoveSpeedPPS, isElite);
        }
        // The animator speed is synced even when the move speed was not randomized, so the walk
        // animation matches the actual speed.
        BattleUnit.AnimatorMovePPS = Creature.MoveSpeedPPS;

        if (isElite)
        {
            BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Elite);
            GameController.Instance.TutorialManager.OnEliteHumanUnitSpawned();
        }
    }

    public void MakeElite()
    {
        if (IsElite)
        {
            return;
        }
        SetEliteParams(true);
    }

    /// <summary>
    /// This is a lazy iterator, so each enumeration by the targeter queries the unit register
    /// again. Support units and types invisible to humans are skipped.
    /// </summary>
    IEnumerable<ICommonBehaviour> GetTargets()
    {
        IEnumerable<ICommonBehaviour> otherTeamTargets = GameController.Instance.UnitRegister
            .GetUnitsForOtherTeam(Team);
        IEnumerable<ICommonBehaviour> neutralTargets = GameController.Instance.UnitRegister.NeutralUnits;

        foreach (ICommonBehaviour target in otherTeamTargets.Concat(neutralTargets))
        {

            if (target.Type == UnitType.Support)
            {
                continue;
            }

            if (UnitsManager.IsUnitInvisibleForHumans(target.CreatureType))
            {
                continue;
            }

            yield return target;
        }
    }

    /// <summary>
    /// If CoSetTarget yields anything (the target changed and a wait is running), those yields are
    /// forwarded and the routine ends without attacking; the attack comes on a later run. Units
    /// with a loop-start clip play start and loop clips while the target stays in reach. Other
    /// units make one non-loop attack.
    /// </summary>
    protected IEnumerator CoAttackMelee(ICommonBehaviour meleeTarget, int clipWait)
    {
        IsAttackingTarget = true;
        IEnumerator setTargetRoutine = CoSetTarget(meleeTarget, clipWait);
        if (setTargetRoutine.MoveNext())
        {
            do
            {
                yield return setTargetRoutine.Current;
            } while (setTargetRoutine.MoveNext());
            yield break;
        }

        // The pre-attack routine runs only for non-loop attackers.
        if (clipMeleeLoopStart == 0)
        {
            IEnumerator beforeAttackRoutine = CoBeforeMeleeAttack(clipWait);
            while (beforeAttackRoutine.MoveNext())
            {
                yield return beforeAttackRoutine.Current;
            }
        }

        if (IsDead || Target.IsDead)
        {
            yield break;
        }

        SpawnBalloon(UnitsManager.IsHumanPerson(CreatureType) ?
            UnitReplics.ReplicType.HumanMelee : UnitReplics.ReplicType.BanditMelee);

        if (clipMeleeLoopStart != 0)
        {
            int clip = clipMeleeLoopStart;
            // OnMeleeAttackTriggered is attached to the clip. Every exit path clears it, so the
            // callback does not stay bound to that clip id.
            BattleUnit.PlayClip(clip, OnMeleeAttackTriggered);

            do
            {
                //target could have died itself due to any reasons
                if (IsDead || Target == null || Target.IsDead)
                {
                    BattleUnit.ClearEventDelegate(clip);
                    yield break;
                }
                yield return new WaitForFixedUpdate();
            } while (!BattleUnit.IsClipEnded);

            BattleUnit.ClearEventDelegate(clip);

            clip = clipMeleeLoop;
            BattleUnit.PlayClip(clip, OnMeleeAttackTriggered);

            // The loop clip keeps hitting until this unit dies, the target is lost or dead, or the
            // target leaves the melee zone widened by ExtraMoveX.
            while (!IsDead && Target != null && !Target.IsDead && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX))
            {
                yield return new WaitForFixedUpdate();
            }

            BattleUnit.ClearEventDelegate(clip);
        }
        else
        {
            // Crit is rolled before the clip is chosen. CoPerformNonLoopMeleeAttack can then pick
            // the critical clip, and OnMeleeAttackTriggered passes the same flag to Attack.
            IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
            IEnumerator attackRoutine = CoPerformNonLoopMeleeAttack();
            while (attackRoutine.MoveNext())
            {
                yield return attackRoutine.Current;
            }
        }
    }

    protected bool IsNeedCriticalAttack()
    {
        return ClipMeleeCritical != 0 && IsNextAttackCritical;
    }

    protected virtual IEnumerator CoPerformNonLoopMeleeAttack()
    {
        int clip;

        if (ClipMeleeCritical != 0 && IsNextAttackCritical)
        {
            clip = ClipMeleeCritical;
        }
        else
        {
            clip = GetRandomMeleeAttackClip();
        }

        BattleUnit.PlayClip(clip, OnMeleeAttackTriggered);

        //Animation must endede by itself, Update must be called on skipped frames;
        do
        {
            // A dead unit waits one more fixed frame and then stops waiting for the clip to end.
            if (IsDead)
            {
                yield return new WaitForFixedUpdate();
                break;
            }
            yield return new WaitForFixedUpdate();
        } while (!BattleUnit.IsClipEnded);

        BattleUnit.ClearEventDelegate(clip);
    }

    /// <summary>
    /// Units with a loop-start clip skip the wait entirely. Others may idle (part 1) and then stall
    /// while Agility is 0 (part 2). The routine stops between the parts if either side died.
    /// </summary>
    IEnumerator CoWaitAfterTargetChanged(ICommonBehaviour newTarget, int clipIdle)
    {
        if (clipMeleeLoopStart != 0)
        {
            yield break;
        }

        // Попытка проматывания анимации
        IEnumerator part1Routine = CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
        while (part1Routine.MoveNext())
        {
            yield return part1Routine.Current;
        }

        if (IsDead || newTarget.IsDead)
        {
            yield break;
        }

        // Задержка перед атакой
        IEnumerator part2Routine = CoWaitAfterTargetChangedPart2(newTarget, clipIdle);
        while (part2Routine.MoveNext())
        {
            yield return part2Routine.Current;
        }
    }

    protected virtual IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        int startAgility = Agility;
        int agilityChance = UnityEngine.Random.Range(0, 100);

        // With Agility 70, rolls of 70 to 99 cause an idle, which is a 30 percent chance. A higher
        // agility makes the unit react sooner.
        if (startAgility <= agilityChance)
        {
            // The idle ends early if the new target dies.
            IEnumerator idleRoutine = CoIdle(clipIdle, () => newTarget.IsDead);
            while (idleRoutine.MoveNext())
            {
                yield return idleRoutine.Current;
            }
        }
    }

    /// <summary>
    /// Plays the idle clip once per pass for as long as Agility is 0. It stops early when this unit
    /// or the target dies.
    /// </summary>
    IEnumerator CoWaitAfterTargetChangedPart2(ICommonBehaviour newTarget, int clipIdle)
    {
        // Задержка перед атакой
        while (Agility == 0)
        {
            IEnumerator playRoutine = CoPlayClipOnce(clipIdle);
            while (playRoutine.MoveNext())
            {
                yield return playRoutine.Current;
            }

            if (IsDead || newTarget.IsDead)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Returns true only when this call kills the unit. The order is resist, sound, crit doubling,
    /// health loss and damage text, effect, then base handling, and then the death check.
    /// </summary>
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options)
    {
        if (IsDead)
        {
            return false;
        }

        bool critical = options.TryGet<bool>(AttackOption.Critical);
        bool denyEffect = options.TryGet<bool>(AttackOption.DenySpawnDamageEffect);

        bool isRicochetCrit = false;
        // The ricochet flag comes out of the resist step and is used only for the damage effect.
        int dmgAfterResist = ApplyResistToDamage(dmgType, damage, ref isRicochetCrit);

        // PlaySound defaults to true when the option is absent. Poison damage has its own sound;
        // every other type plays the melee hit sound.
        if (options.TryGet<bool>(AttackOption.PlaySound, true))
        {
            switch (dmgType)
            {
                case DamageType.Poison:
                    {
                        SoundManager.Instance.PoisonDamage(BattleUnit.AudioSource);
                        break;
                    }
                default:
                    {
                        SoundManager.Instance.MeleeHit(critical, dealer);
                        break;
                    }
            }
        }

        if (critical)
        {
            // Doubling applies after resist. For example, 10 damage resisted down to 6 becomes 12
            // on a crit.
            dmgAfterResist *= 2;

            if (dmgAfterResist > 0)
            {
                SpawnBloodSplashAndCritText(dmgDirX);
            }
        }

        if (dmgAfterResist > 0)
        {
            // Zero or fully resisted damage skips both the health change and the damage text.
            Creature.HealthPoints.Subtract(dmgAfterResist, options.TryGet<bool>(AttackOption.DamagePastShield));
            SpawnDamageText(dmgAfterResist, critical, dealer);
        }

        if (!denyEffect)
        {
            SpawnDamageEffect(dmgDirX, dmgAfterResist, dmgType, isRicochetCrit);
        }

        // The base method receives the raw damage, not the resisted or doubled amount.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        // Die is invoked here after base handling, so the death clip, sound and balloon start from
        // this call.
        if (IsDead)
        {
            Die();
            return true;
        }

        return false;
    }

    protected override void Die()
    {
        base.Die();

        SoundManager.Instance.PlayHumanDeath(UnitsManager.GetGender(CreatureType));
        StartCoroutine(CoDie(clipDeath));

        SpawnBalloon(UnitsManager.IsHumanPerson(CreatureType) ? UnitReplics.ReplicType.HumanDead :
            UnitReplics.ReplicType.BanditDead);
    }

    /// <summary>
    /// Heals on dead units are ignored.
    /// </summary>
    public override void Heal(int healValue)
    {
        if (!IsDead)
        {
            Creature.HealthPoints.Restore(healValue);
            SpawnHealCross();
        }
    }

    /// <summary>
    /// Runs one movement step per call and then waits a fixed frame. In event missions, a unit
    /// whose x is past its stop x only shifts in z toward the target: it shows the move clip on
    /// success and the idle clip otherwise. In all other cases it takes an intercept step.
    /// </summary>
    protected IEnumerator CoMoveToTarget(ICommonBehaviour target)
    {
        if (!BattleUnit.IsPlayingClip(ClipMove))
        {
            BattleUnit.PlayClip(ClipMove);
        }

        if (GameController.Settings.Mission.IsEvent && XYZ.x > StopPositionX)
        {
            var success = UnitMover.MoveByZ(target);

            if (success)
            {
                if (!BattleUnit.IsPlayingClip(ClipMove))
                {
                    BattleUnit.PlayClip(ClipMove);
                }
            }
            else
            {
                if (!BattleUnit.IsPlayingClip(ClipIdle))
                {
                    BattleUnit.PlayClip(ClipIdle);
                }
            }
        }
        else
        {
            UnitMover.MoveInterceptStep(target);
        }

        yield return new WaitForFixedUpdate();
    }

    protected IEnumerator CoSetTarget(ICommonBehaviour meleeTarget, int clipWait)
    {
        if (SetTarget(meleeTarget))
        {
            IEnumerator waitRoutine = CoWaitAfterTargetChanged(meleeTarget, clipWait);
            while (waitRoutine.MoveNext())
            {
                yield return waitRoutine.Current;
            }
        }
    }

    protected IEnumerator CoMoveWithoutTarget()
    {
        // The move clip is not started when the unit is about to idle at its stop position, so it
        // does not flash on for one step.
        if (!BattleUnit.IsPlayingClip(ClipMove) && !(GameController.Settings.Mission.IsEvent && XYZ.x > StopPositionX))
        {
            BattleUnit.PlayClip(ClipMove);
        }

        if (GameController.Settings.Mission.IsEvent && XYZ.x > StopPositionX)
        {
            if (!BattleUnit.IsPlayingClip(ClipIdle))
            {
                BattleUnit.PlayClip(ClipIdle);
            }
        }
        else
        {
            UnitMover.MoveForward();
        }

        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Noise is emitted before the damage is applied.
    /// </summary>
    protected void OnMeleeAttackTriggered()
    {
        NoiseManager.NoiseEmitter emitter = ((NoiseManager.INoiseEntity)this).NoiseEmitter;
        if (emitter != null)
        {
            emitter.EmitNoise(Creature.Template.Noise);
        }


        bool targetKilled = Attack(IsNextAttackCritical);

        // A human who kills a zombie says a human kill line, and a kill of another human uses the
        // bandit line.
        if (targetKilled)
        {
            if (Target.Type == UnitType.Zombie)
            {
                SpawnBalloon(UnitReplics.ReplicType.HumanMeleeKill);
            }
            else if (Target.Type == UnitType.Human)
            {
                SpawnBalloon(UnitReplics.ReplicType.BanditMeleeKill);
            }
        }
    }

    /// <summary>
    /// Only one balloon can exist per unit. The field is never cleared here; Unity's overloaded
    /// null check makes it compare equal to null once the old balloon object is destroyed, which
    /// allows a new one.
    /// </summary>
    public void SpawnBalloon(UnitReplics.ReplicType replicType, bool ignoreCooldown = false)
    {
        //Два слоя реплик запрещается
        if (balloon != null)
        {
            return;
        }

        // A global cooldown check can block spawning unless ignoreCooldown is passed.
        if (!FxBalloon.CanSpawnBalloon(ignoreCooldown))
        {
            return;
        }

        string unitReplic = UnitReplics.Instance.GetReplic(replicType);

        if (String.IsNullOrEmpty(unitReplic))
        {
            return;
        }

        FxBalloon newBalloon = Instantiate<FxBalloon>(GameController.Instance.BattleEffects.FxBalloon);
        newBalloon.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
        // The balloon sits above the sprite at the bar offset, nudged slightly toward the camera
        // in z so it draws in front.
        newBalloon.transform.localPosition = new Vector3(0, SpawnBarOffset, -0.01f);

        newBalloon.Text = unitReplic;

        balloon = newBalloon;
    }

    /// <summary>
    /// Units outside the band from RoadMinZ + 10 to 62 get a random target z inside it and start
    /// moving after a short delay. Units already inside are marked done. With RoadMinZ 20, a unit
    /// at z 70 picks a z between 30 and 62.
    /// </summary>
    public virtual void MoveAwayFromBusWay()
    {
        float unitBottomLimitZ = GameController.RoadMinZ + 10;

        if (XYZ.z > RoadTopAfterBusMoved || XYZ.z < unitBottomLimitZ)
        {
            IsMovingAwayFromBusWay = true;
            randomZAwayFromBusWay = UnityEngine.Random.Range(unitBottomLimitZ, RoadTopAfterBusMoved);
        }
        else
        {
            DidMoveAwayFromBusWay = true;
        }
    }

    protected IEnumerator CoMoveAwayFromBusWay()
    {
        if (!BattleUnit.IsPlayingClip(ClipMove))
        {
            BattleUnit.PlayClip(ClipMove);
        }

        // The path is diagonal: the x shift equals the z distance in the move direction. Going
        // from z 70 to 50 gives deltaZ -20 and deltaX 20 times the direction.
        float destDeltaZ = randomZAwayFromBusWay - XYZ.z;
        float destDeltaX = Mathf.Abs(destDeltaZ) * Targeter.MoveDirectionX;
        Vector2 destPos = XZ + new Vector2(destDeltaX, destDeltaZ);

        UnitMover.MoveToXZ(destPos.x, destPos.y);

        // The move counts as finished only when z is within 0.0001 of the target, which clears the
        // schedule and marks it done.
        if (Mathf.Abs(XYZ.z - randomZAwayFromBusWay) <= 0.0001f)
        {
            IsMovingAwayFromBusWay = false;
            DidMoveAwayFromBusWay = true;
        }

        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// The fear indicator shows only while the battle is in progress. IsMoraleLow still tracks the
    /// debuff in every state.
    /// </summary>
    protected override void OnMoralDebuffApplied(bool debuffApplied)
    {
        IsMoraleLow = debuffApplied;

        if (debuffApplied && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
        {
            BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Fear);
        }
        else
        {
            BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Fear);
        }
    }
}
