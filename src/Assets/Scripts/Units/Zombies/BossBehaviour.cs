/*
 * A boss zombie that repeats a fixed cycle of phases. First it walks and, if no melee target was
 * found, idles in the Idle2 clip, both while immune. Then it attacks, idles and attacks again
 * while vulnerable. Each phase's length comes from a step counter re-rolled from its range after
 * the phase. While immune, incoming hits are forwarded as zero ImmortalBoss damage and the shield
 * effects are shown. Each attack shakes the camera and hits every registered non-boss unit at
 * once: bases take a fixed amount, others its melee damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossBehaviour : ZombieBehaviour
{
    /// <summary>
    /// Starts mortal; each phase sets the flag on entry.
    /// </summary>
    private bool isMortal = true;

    private int moveStepsLeft;

    private int idleGodStepsLeft;

    private int idleStepsLeft;

    private const float ShakeDuration = 2;

    private const float ColliderRadius = 25;

    private const int DamageToBase = 5;

    /// <summary>
    /// Counters are rolled with Random.Range(min, max + 1), whose integer overload excludes max.
    /// Walks are therefore always 2 steps and both idles 3..10 cycles.
    /// </summary>
    private const int MoveMin = 2;

    private const int MoveMax = 2;

    private const int IdleGodMin = 3;

    private const int IdleGodMax = 10;

    private const int IdleMin = 3;

    private const int IdleMax = 10;

    private int ClipIdleGod { get; set; }

    /// <summary>
    /// Setting the flag also toggles the shield visuals, which show while the boss is not mortal.
    /// </summary>
    private bool IsMortal
    {
        get
        {
            return isMortal;
        }

        set
        {
            isMortal = value;
            BattleUnit.SetShieldEffects(!isMortal);
        }
    }

    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        // The collider radius is set before the base spawner setup runs.
        info.BattleUnit.CapsuleCollider.radius = ColliderRadius;
        base.SpawnerInitialization(info);
    }

    protected override void CustomZombieInit()
    {
        // Animation freeze callbacks are routed to OnKick, which plays the kick sound.
        BattleUnit.AnimationHandler.AnimationFreeze = OnKick;
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
        ClipIdleGod = BattleUnit.GetClip("Idle2");

        moveStepsLeft = Random.Range(MoveMin, MoveMax + 1);
        idleGodStepsLeft = Random.Range(IdleGodMin, IdleGodMax + 1);
        idleStepsLeft = Random.Range(IdleMin, IdleMax + 1);
    }

    protected override IEnumerator CoMain()
    {
        // While the position is still the origin, waits one fixed step before the first decision.
        if (XYZ == Vector3.zero)
        {
            yield return new WaitForFixedUpdate();
        }

        while (IsDead == false)
        {
            var meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX, ExtraMoveX);
            SetTarget(meleeTarget);

            IEnumerator action = null;

            action = DoWalk();
            while (action.MoveNext())
            {
                yield return action.Current;
            }

            // The god idle runs only when no melee target was found at the top of this cycle.
            if (Target == null)
            {
                action = DoIdleGod();
                while (action.MoveNext())
                {
                    yield return action.Current;
                }
            }

            action = DoAttack();
            while (action.MoveNext())
            {
                yield return action.Current;
            }

            action = DoIdle();
            while (action.MoveNext())
            {
                yield return action.Current;
            }

            action = DoAttack();
            while (action.MoveNext())
            {
                yield return action.Current;
            }

            // Checked once per full cycle, after the second attack.
            if (IsAwayFromBattlefield())
            {
                Destroy();
                yield break;
            }
        }
    }

    private IEnumerator DoWalk()
    {
        if (IsDead)
        {
            yield break;
        }

        IsMortal = false;
        // A step is counted only while the boss is left of the zombie base's x position, so walk
        // cycles elsewhere don't reduce the counter. With 2 steps it walks until two cycles have
        // begun left of the base.
        while (IsDead == false && moveStepsLeft > 0)
        {
            if (XYZ.x < GameController.Instance.ZombieBase.transform.position.x)
            {
                moveStepsLeft--;
            }

            var action = CoWalk();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }

        // Re-rolled so the next cycle gets a fresh walk length.
        moveStepsLeft = Random.Range(MoveMin, MoveMax + 1);
    }

    private IEnumerator DoIdleGod()
    {
        if (IsDead)
        {
            yield break;
        }

        IsMortal = false;
        while (IsDead == false && idleGodStepsLeft > 0)
        {
            idleGodStepsLeft--;

            var action = CoIdle(ClipIdleGod);
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }

        idleGodStepsLeft = Random.Range(IdleGodMin, IdleGodMax + 1);
    }

    private IEnumerator DoIdle()
    {
        if (IsDead)
        {
            yield break;
        }

        // The plain idle and the attacks are the only phases that set the boss mortal.
        IsMortal = true;
        while (IsDead == false && idleStepsLeft > 0)
        {
            idleStepsLeft--;

            var action = CoIdle(ClipIdle);
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }

        idleStepsLeft = Random.Range(IdleMin, IdleMax + 1);
    }

    private IEnumerator DoAttack()
    {
        if (IsDead)
        {
            yield break;
        }

        IsMortal = true;
        var action = CoAttack();
        while (action.MoveNext())
        {
            yield return action.Current;
        }
    }

    private void OnKick()
    {
        SoundManager.Instance.PlayBossKick(BattleUnit.AudioSource);
    }

    protected override bool Attack(bool isCritical)
    {
        // Noise and camera shake happen on every attack, even when there is no unit to hit.
        Events.Instance.RaiseBattleNoise(0);
        GameController.Instance.CameraController.ShakeOnGroundHit(ShakeDuration);
        var targets = new List<ICommonBehaviour>();
        // Collected into a separate list before damage is dealt. Every unit except z_boss types is
        // included, on any team and at any distance.
        foreach (var unit in GameController.Instance.UnitRegister.Units)
        {
            if (unit.CreatureType != CreatureTemplate.CreatureType.z_boss)
            {
                targets.Add(unit);
            }
        }

        foreach (var target in targets)
        {
            var damageType = DamageType.Melee;
            var actionDirX = Targeter.MoveDirectionX;

            bool isHumanBase = target.CreatureType == CreatureTemplate.CreatureType.h_base;
            bool isZombieBase = target.CreatureType == CreatureTemplate.CreatureType.z_base;
            bool isOtherBoss = target.CreatureType == CreatureTemplate.CreatureType.z_boss;

            // Both the human and zombie bases take the fixed DamageToBase of 5.
            if (isHumanBase || isZombieBase)
            {
                AttackManager.DoAttack(this, target, DamageToBase, damageType, actionDirX);
            }
            else if (!isOtherBoss)
            {
                AttackManager.DoAttack(this, target, Creature.MeleeDamage.Value, damageType, actionDirX);
            }
        }
        
        // Always reports the attack as performed.
        return true;
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // When immune, the hit still reaches the base handler, but as zero ImmortalBoss damage
        // with the critical flag cleared.
        if (IsMortal == false)
        {
            dmgType = DamageType.ImmortalBoss;
            damage = 0;
            options[AttackOption.Critical] = false;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }
}
