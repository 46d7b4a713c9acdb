/*
 * A running zombie that moves slowly until Cry switches it to a fast run, and plays a charge clip
 * on finding a target. It attacks by striking once, then killing itself with Explosion damage. A
 * self-inflicted death marks it disintegrated, and its own damage numbers are not shown.
 */
using System.Collections;
using UnityEngine;

public class KamikazeBehaviour : WitchBehaviour
{
    private int clipTargetSelected;
    private bool suicideTrigger;

    protected override void CustomZombieInit()
    {
        clipTargetSelected = BattleUnit.GetClip("TargetSelected");
        ClipRunSlow = BattleUnit.GetClip("Move");
        ClipRunFast = BattleUnit.GetClip("Move2");
        SpeedSlowPPS = GetRandomizedMoveSpeed(BattleUnit.AnimatorMovePPS, false);
        // The fast speed is derived from the slow one, 24 times it, before GetRandomizedMoveSpeed
        // is applied.
        SpeedFastPPS = GetRandomizedMoveSpeed(SpeedSlowPPS * 24, false);
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
        Slow();
        BattleUnit.AnimatorMovePPS = SpeedSlowPPS;
        BattleUnit.PlayClip(ClipRunSlow);
        IgnoreRunToBase = false;
        CanWalk = true;
    }

    protected override void Cry()
    {
        IsRunningFast = true;
        SpeedPPS = SpeedFastPPS;
    }

    protected override IEnumerator CoAttack()
    {
        IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
        Attack(IsNextAttackCritical);
        var type = DamageType.Explosion;

        suicideTrigger = true;
        // Self-damage comes in two hits: first the remaining shield, only when there is some, then
        // the current health, both as Explosion damage.
        var damage = Creature.HealthPoints.ShieldCurrent;
        if (Creature.HealthPoints.ShieldCurrent > 0)
        {
            AttackManager.DoAttack(this, this, damage, type, SpawnLookDirectionX);
        }

        damage = Creature.HealthPoints.Current;
        AttackManager.DoAttack(this, this, damage, type, SpawnLookDirectionX);

        yield break;
    }

    protected override void Die()
    {
        // Only a self-triggered death disintegrates the body.
        if (suicideTrigger)
        {
            MarkDisintegrated();
        }

        base.Die();
    }

    protected override IEnumerator CoTargetFound()
    {
        if (IsDead)
        {
            yield break;
        }

        SoundManager.Instance.PlayKamikazeCharge(BattleUnit.AudioSource);
        // Waits for the target-selected clip to end, leaving early if the unit dies.
        BattleUnit.PlayClip(clipTargetSelected);
        do
        {
            yield return new WaitForFixedUpdate();
        } while (IsDead == false && BattleUnit.IsClipEnded == false);
    }

    protected override void SpawnDamageText(int dmg, bool isCritical, ICommonBehaviour dealer)
    {
        // Damage this unit deals to itself shows no text.
        if (dealer as KamikazeBehaviour == this)
        {
            return;
        }

        base.SpawnDamageText(dmg, isCritical, dealer);
    }
}
