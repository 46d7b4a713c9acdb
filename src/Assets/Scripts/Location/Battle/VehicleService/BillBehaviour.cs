/*
 * Drives a car-mounted shooter through coroutines started from here. CoMain, started by
 * InitShooter, checks every fixed step for the nearest enemy ahead within range. When it finds
 * one, it plays the fire clip, deals damage from the clip's event, then waits two seconds.
 * CoMinigun is started on each minigun activation for the left team. Both pick targets through
 * FindTarget, which filters the other team's registered units by direction and distance. The
 * carrying car reads State to hold still during a shot, while the bus's own state gates CanEngage;
 * all timing uses fixed time.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Bill, the shooter sitting on his team's car: while engaged he shoots, now and then,
/// the nearest enemy in his range ahead of the car. He is no unit of the road: nobody targets him.
/// The rage special (XRayManager's minigun, from the rage bar's button when it is full) is his minigun: for the
/// special's action time it fires at the nearest enemy ahead (at the enemy base when none is on the road) with the
/// special's damage, while the rage it spends drains from the bar; then the special ends.
/// </summary>
public class BillBehaviour : CommonBehaviour
{
    /// <summary>
    /// Fallback range used when the creature template has no weapon.
    /// </summary>
    private const float DefaultShootRange = 200f;
    private const float ShootInterval = 2f;
    private const float MinigunShotInterval = 0.25f;

    private CreatureTemplate.CreatureType creatureType;
    private CreatureTemplate creature;
    private BattleUnit battleUnit;
    private BattleBus bus;
    private bool shouldEngage = true;
    private int clipIdle;
    private int clipFire;
    private int directionX;
    private ICommonBehaviour target;

    public override bool IsDead
    {
        get { return false; }
    }

    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return creatureType; }
    }

    // Moving while he shoots, Waiting while he sits still
    public CommonCar.State State { get; private set; }

    protected BattleUnit BattleUnit
    {
        get { return battleUnit; }
    }

    private float ShootRange
    {
        get { return creature != null && creature.Weapon != null ? creature.Weapon.RangeRadius : DefaultShootRange; }
    }

    public void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, BattleBus bus)
    {
        this.bus = bus;
        InitShooter(team, humanType, battleUnit);
    }

    protected void InitShooter(UnitTeam team, CreatureTemplate.CreatureType type, BattleUnit unit)
    {
        Init(team);
        creatureType = type;
        battleUnit = unit;
        creature = UnitsManager.Instance.GetCreature(type);
        Type = UnitType.Support;
        State = CommonCar.State.Waiting;
        // The left team faces +x. FindTarget and every attack multiply by this value, so "ahead"
        // flips for the right team.
        directionX = team == UnitTeam.Left ? 1 : -1;

        // A clip id of 0 means the unit has no such clip. Without a fire clip CoMain shoots at
        // once, and without an idle clip nothing is played.
        clipIdle = battleUnit.GetClip(AnimatorStates.IDLE);
        clipFire = battleUnit.GetClip("Fire");
        if (clipIdle != 0)
            battleUnit.PlayClip(clipIdle);

        StartCoroutine(CoMain());
        // This subscription pairs with the removal in OnDestroy, so a destroyed shooter stops
        // reacting to later specials.
        XRayManager.Instance.SpecialActivated += OnSpecialActivated;
    }

    private void OnDestroy()
    {
        XRayManager.Instance.SpecialActivated -= OnSpecialActivated;
    }

    private void OnSpecialActivated(XRayManager.SpecialsType type)
    {
        // Only left-team shooters run the minigun, and each one present starts its own loop.
        if (type == XRayManager.SpecialsType.Minigun && Team == UnitTeam.Left)
            StartCoroutine(CoMinigun(XRayManager.Instance.Specials[type]));
    }

    private IEnumerator CoMinigun(XRayManager.SpecialsInfo minigun)
    {
        var rage = GameController.Instance.GetTeam(Team).WaterManager.Rage;
        float endTime = Time.fixedTime + minigun.ActionTime;
        while (Time.fixedTime < endTime && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
        {
            SoundManager.Instance.PlayMinigun(battleUnit.AudioSource);
            // float.MaxValue removes the range limit, so any living enemy ahead counts.
            ICommonBehaviour enemy = FindTarget(float.MaxValue);
            if (enemy != null)
                AttackManager.DoAttack(this, enemy, minigun.Damage, DamageType.Range, directionX);
            else
                AttackManager.DoAttack(this, GameController.Instance.GetOtherTeam(Team).Base, minigun.DamageToBase, DamageType.Range, directionX);
            // Rage falls with the remaining time. With MaxValue 100 and ActionTime 4, one second
            // in leaves 3 s, so rage becomes CeilToInt(75)=75.
            rage.Resource = Mathf.CeilToInt(rage.MaxValue * (endTime - Time.fixedTime) / minigun.ActionTime);

            float shotTime = Time.fixedTime + MinigunShotInterval;
            // Waits 0.25 s of fixed time between shots, which gives about four shots per second.
            while (Time.fixedTime < shotTime)
                yield return new WaitForFixedUpdate();
        }
        // Reached when the time runs out or the battle leaves InProgress; either way rage is
        // emptied before the special ends.
        rage.Resource = 0;
        XRayManager.Instance.DeactivateSpecial();
    }

    public void SetShouldEngage(bool engage)
    {
        shouldEngage = engage;
    }

    private bool CanEngage
    {
        get
        {
            var controller = GameController.Instance;
            if (!shouldEngage || controller == null || controller.BattleState != GameController.BattleStateEnum.InProgress)
                return false;

            // A shooter without a bus, as the bandit's is, is gated only by shouldEngage and the
            // battle state. On a bus he fires only while the bus is Waiting.
            return bus == null || bus.CarState == CommonCar.State.Waiting;
        }
    }

    private IEnumerator CoMain()
    {
        while (true)
        {
            // While engaging is off, target is set to null, so an OnShot that fires then deals
            // nothing.
            target = CanEngage ? FindTarget(ShootRange) : null;
            if (target == null)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            State = CommonCar.State.Moving;
            if (clipFire != 0)
            {
                // OnShot is the clip's event callback, so damage lands at the shot frame rather
                // than at clip start. After the clip ends, the callback is cleared from the clip.
                battleUnit.PlayClip(clipFire, OnShot);
                do
                {
                    yield return new WaitForFixedUpdate();
                } while (!battleUnit.IsClipEnded);
                battleUnit.ClearEventDelegate(clipFire);
                if (clipIdle != 0)
                    battleUnit.PlayClip(clipIdle);
            }
            else
            {
                // Without a fire clip the shot is immediate, and State returns to Waiting in the
                // same step.
                OnShot();
            }
            State = CommonCar.State.Waiting;

            // The cooldown counts from the end of the shot, so one cycle lasts the clip length
            // plus 2 s.
            float endTime = Time.fixedTime + ShootInterval;
            while (Time.fixedTime < endTime)
                yield return new WaitForFixedUpdate();
        }
    }

    private ICommonBehaviour FindTarget(float range)
    {
        // Example for the right team (directionX -1) at x 500 with range 200: an enemy at 400
        // gives 100, which is in range, while one at 600 gives -100 and is skipped as behind.
        // Bases and support units, which include other shooters, are never picked.
        float x = XYZ.x;
        return GameController.Instance.UnitRegister.GetUnitsForOtherTeam(Team)
            .Where(u => !u.IsDead && u.Type != UnitType.Base && u.Type != UnitType.Support)
            .Where(u => (u.XYZ.x - x) * directionX >= 0 && (u.XYZ.x - x) * directionX <= range)
            .OrderBy(u => Mathf.Abs(u.XYZ.x - x))
            .FirstOrDefault();
    }

    private void OnShot()
    {
        // The target may have died during the clip's wind-up, so it is checked again at the moment
        // of the shot.
        if (target == null || target.IsDead)
            return;

        if (creature != null && creature.Weapon != null)
            SoundManager.Instance.WeaponShoot(battleUnit.AudioSource, creature.Weapon.Type);

        // Weapon damage is used first, then melee damage. Without a creature template the attack
        // still goes out, with 0 damage.
        int damage = 0;
        if (creature != null)
            damage = creature.Weapon != null ? creature.Weapon.Damage.Value : creature.MeleeDamage.Value;

        AttackManager.DoAttack(this, target, damage, DamageType.Range, directionX);
    }
}
