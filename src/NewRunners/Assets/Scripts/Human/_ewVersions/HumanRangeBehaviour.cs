/*
 * Drives a ranged human unit as a state coroutine: melee-range targets are shot or hit, and
 * otherwise the unit reloads, walks, or moves into a shooting spot near the enemy base. Shooting
 * requires a completed aim, and SetTarget clears that aim flag whenever the target changes. A
 * target is shootable only if it lies within range along x and inside, or across, a wedge whose
 * two edges leave the muzzle at plus and minus half the weapon's shoot angle in the XZ plane. The
 * half-angle's sine, cosine and tangent are computed once in InitHuman and reused by the angle
 * tests, the bullet spawn and the gizmo drawing.
 */
using System.Collections;
using UnityEngine;

public class HumanRangeBehaviour : CommonHumanBehaviour
{
    /// <summary>
    /// Bounds in seconds for one random aim pause in CoAim.
    /// </summary>
    private const float MinAimTime = 0.3f;
    private const float MaxAimTime = 0.5f;

    private int clipAim;
    private int clipFire;
    private int clipReload;

    /// <summary>
    /// Set when CoAim completes, cleared by SetTarget; CoAimAndShoot only fires once this is true.
    /// </summary>
    private bool isAimedToTarget;

    // помечает противоположную базу множества как достигнутую, когда до нее осталась дистанция выстрела +1 (баг заступания за свою базу при стрельбе цели за базой)
    private bool isEnemyBaseReached;
    // по этой мере isEnemyBaseReached сбарсывается, когда проскакиваешь вражескую базу
    private float enemyBaseReachedPositionX = float.MinValue;

    /// <summary>
    /// Cached from half the weapon's shoot angle; e.g. a 90° angle gives 45°, so cos and sin are
    /// about 0.707 and tan is 1.
    /// </summary>
    private float halfShootAngleCos;
    private float halfShootAngleSin;
    private float halfShootAngleTan;

    protected virtual int ClipFire
    {
        get { return clipFire; }
    }

    protected virtual Vector2 BulletSpawnPos
    {
        get
        {
            // The muzzle is offset along the facing direction, e.g. x 10, OffsetX 0.5 and facing
            // -1 give x 9.5.
            return XZ + new Vector2(Creature.Weapon.OffsetX * Targeter.MoveDirectionX, 0.0f);
        }
    }

    public override void MoveAwayFromBusWay()
    {
        // Leaving the bus way means a new path, so the enemy-base shooting spot must be found
        // again.
        isEnemyBaseReached = false;

        base.MoveAwayFromBusWay();
    }

    public override void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, int spawnLookDirectionX, ResurrectType resType = ResurrectType.None)
    {
        base.InitHuman(team, humanType, battleUnit, spawnLookDirectionX, resType);

        clipAim = BattleUnit.GetClip("Aim");
        clipFire = BattleUnit.GetClip("Fire");
        clipReload = BattleUnit.GetClip("Reload");

        // ShootAngle is the full wedge in degrees; it is halved and converted to radians before
        // the trig values are cached.
        float halfShootAngle = Creature.Weapon.ShootAngle / 2.0f * Mathf.Deg2Rad;
        halfShootAngleCos = Mathf.Cos(halfShootAngle);
        halfShootAngleSin = Mathf.Sin(halfShootAngle);
        halfShootAngleTan = Mathf.Tan(halfShootAngle);

        SetStopPosition(-50, 50);

        StartCoroutine(CoStates());
    }

    protected virtual IEnumerator CoStates()
    {
        while (IsDead == false)
        {
            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            if (FreezeDebuffActive)
            {
                IEnumerator coroutine = CoIdle(ClipIdle);
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else if (IsMovingAwayFromBusWay)
            {
                IEnumerator coroutine = CoMoveAwayFromBusWay();
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else
            {
                // A target in melee range takes precedence; everything else, including reloading,
                // is handled in CoHasNoMeleeTarget.
                ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(Target);
                if (meleeTarget != null)
                {
                    IEnumerator coroutine = CoMeleeAttackTarget(meleeTarget);
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                }
                else
                {
                    IEnumerator coroutine = CoHasNoMeleeTarget();
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                }
            }
        }
    }

    protected virtual IEnumerator CoMeleeAttackTarget(ICommonBehaviour target)
    {
        IEnumerator coroutine = CoSetTarget(target, ClipIdle);
        if (coroutine.MoveNext())
        {
            do
            {
                yield return coroutine.Current;
            }
            while (coroutine.MoveNext());
            yield break;
        }

        // With no ammo ready, the unit does not reload here but goes straight to a melee attack.
        if (CanShootWithoutReload())
        {
            if (IsGoodShootAngle(target))
            {
                coroutine = CoAimAndShoot();
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
                yield break;
            }

            coroutine = CoMoveToTargetVertically(target);
            // A vertical step ends the pass; only if no vertical move was possible does the unit
            // fall through to melee.
            if (coroutine.MoveNext())
            {
                do
                {
                    yield return coroutine.Current;
                }
                while (coroutine.MoveNext());
                yield break;
            }
        }

        coroutine = CoAttackMelee(target, ClipIdle);
        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
    }

    // хак #1
    // проверка позиции, отвечает за потерю исключения выхода из бункера при стрельбе во вражескую базу (если юнит уже дошел до базы и идет по линии выстрела дальше)
    private void ValidateEnemyBaseReachedByPosition()
    {
        if (!isEnemyBaseReached) return;

        // The flag clears once the unit is behind the recorded spot relative to its facing, e.g.
        // facing +1, recorded x 10 and now at x 8 clears it, while x 12 keeps it.
        if (Targeter.MoveDirectionX > 0)
        {
            if (enemyBaseReachedPositionX > XYZ.x)
                isEnemyBaseReached = false;
        }
        else
        {
            if (enemyBaseReachedPositionX < XYZ.x)
                isEnemyBaseReached = false;
        }
    }

    protected virtual IEnumerator CoHasNoMeleeTarget()
    {
        // Reloading takes the whole pass, so targets are searched again only after the magazine is
        // refilled.
        if (!CanShootWithoutReload())
        {
            IEnumerator reloadCoroutine = CoReload();
            while (reloadCoroutine.MoveNext())
            {
                yield return reloadCoroutine.Current;
            }
            yield break;
        }

        if (UnitsManager.IsBandit(CreatureType))
        {
            // Останавливаемся возле своих юнитов (исключая класс юнитов "base"), если мы дошли до зоны огня своей базы обстреливающей медленых бандитов
            float xposUnderShooterFire = GameController.Instance.GetTeam(Team).Spawner.XPosUnderShooterFire;
            // For the right team this means x at or past the spawner's fire line, and for the left
            // team at or before it.
            if (Team == UnitTeam.Right ? XYZ.x >= xposUnderShooterFire : XYZ.x <= xposUnderShooterFire)
            {
                IEnumerator moveCoroutine = CoMoveWithoutTarget();
                while (moveCoroutine.MoveNext())
                {
                    yield return moveCoroutine.Current;
                }
                yield break;
            }
        }

        // хак #2
        // проверка на случай если юнит прошел мимо вражеской базы
        ValidateEnemyBaseReachedByPosition();

        // Переместимся в позицию ближе к вражеской базе для выстрела в нее
        if (!isEnemyBaseReached)
        {
            // В случае, когда 
            // команда выиграла. Бандиты все еще могут стрелять по вражеской базе. Но если они не прошли зону огня, они должны остановиться перед своей базой.
            float xpos = float.MaxValue;
            if (!GameController.Instance.IsTeamWon(Team))
            {
                // The aim spot sits just past the enemy spawner's fire line in the facing
                // direction, e.g. line x 100, ExtraMoveX 0.5 and facing +1 give 101.5. If the
                // muzzle is at 95 with RangeRadius 10, the distance is 6.5, so the base counts as
                // reached.
                xpos = GameController.Instance.GetOtherTeam(Team).Spawner.XPosUnderShooterFire + (1 + ExtraMoveX) * Targeter.MoveDirectionX;
                if (IsPositionInShootRangeRadius(xpos))
                {
                    isEnemyBaseReached = true;
                    enemyBaseReachedPositionX = XYZ.x; // почему бы не вызвать ValidateEnemyBaseReachedByPosition(); а здесь складываются условия для остановки
                    BattleUnit.PlayClip(ClipIdle);
                    yield break;
                }
            }
        }

        // Bases are filtered out here, so the enemy base itself is never picked by this search.
        ICommonBehaviour distTarget = Targeter.FindBestDistTargetForRangedHumanAttacker(
            Target, FindNearestDistTargetFilter);
        if (distTarget == null)
        {
            // Once at the base spot, the unit stands idle for one fixed update rather than walking
            // on.
            if (isEnemyBaseReached)
            {
                if (!BattleUnit.IsPlayingClip(ClipIdle))
                {
                    BattleUnit.PlayClip(ClipIdle);
                }
                yield return new WaitForFixedUpdate();
            }
            else
            {
                IEnumerator moveCoroutine = CoMoveWithoutTarget();
                while (moveCoroutine.MoveNext())
                {
                    yield return moveCoroutine.Current;
                }
                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    yield break;
                }
            }
            yield break;
        }

        IEnumerator coroutine = CoSetTarget(distTarget, ClipIdle);
        if (coroutine.MoveNext())
        {
            do
            {
                yield return coroutine.Current;
            }
            while (coroutine.MoveNext());
            yield break;
        }

        // In range but at a bad angle, the unit tries to line up along z, or else waits one fixed
        // update.
        if (IsTargetInShootRangeRadius(distTarget))
        {
            if (IsGoodShootAngle(distTarget))
            {
                coroutine = CoAimAndShoot();
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            else
            {
                coroutine = CoMoveToTargetVertically(distTarget);
                if (coroutine.MoveNext())
                {
                    do
                    {
                        yield return coroutine.Current;
                    }
                    while (coroutine.MoveNext());
                }
                else
                {
                    yield return new WaitForFixedUpdate();
                }
            }
        }
        else if (isEnemyBaseReached)
        {
            coroutine = CoMoveToTargetVertically(distTarget);
            if (coroutine.MoveNext())
            {
                do
                {
                    yield return coroutine.Current;
                }
                while (coroutine.MoveNext());
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            coroutine = CoMoveToTarget(distTarget);
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
    }

    protected override bool SetTarget(ICommonBehaviour newTarget)
    {
        bool isSet = base.SetTarget(newTarget);
        if (isSet)
        {
            // A new target needs a fresh aim before the first shot.
            isAimedToTarget = false;
        }
        return isSet;
    }

    // что должно быть достигнуто, до того как стрелок приближается к атакующему последнему; в маркерной миссии, если не сделать base, то человеки будут идти по линии выстрела и не добегут до следующей базы
    protected bool FindNearestDistTargetFilter(ICommonBehaviour t)
    {
        return t.Type != UnitType.Base;
    }

    protected IEnumerator CoMoveToTargetVertically(ICommonBehaviour target)
    {
        // Yields once only when MoveByZ reports a move, so callers can use the first MoveNext
        // result to tell whether a vertical step happened.
        bool moved = UnitMover.MoveByZ(target);
        if (moved)
        {
            if (!BattleUnit.IsPlayingClip(ClipMove))
            {
                BattleUnit.PlayClip(ClipMove);
            }

            yield return new WaitForFixedUpdate();
        }
        else if (!BattleUnit.IsPlayingClip(ClipIdle))
        {
            BattleUnit.PlayClip(ClipIdle);
        }
    }

    protected IEnumerator CoShoot()
    {
        if (UnitsManager.IsHumanPerson(CreatureType))
        {
            SpawnBalloon(UnitReplics.ReplicType.HumanShoot, false);
        }
        else if (UnitsManager.IsBandit(CreatureType))
        {
            SpawnBalloon(UnitReplics.ReplicType.BanditShoot, false);
        }

        int clip = ClipFire;
        // OnShootTriggered is called from the fire clip; the loop below waits until the clip ends
        // or the unit dies, and the clip's event delegate is cleared after that in both cases.
        BattleUnit.PlayClip(clip, OnShootTriggered);

        do
        {
            yield return new WaitForFixedUpdate();
        }
        while (IsDead == false && BattleUnit.IsClipEnded == false);

        BattleUnit.ClearEventDelegate(clip);
    }

    protected IEnumerator CoReload()
    {
        if (IsDead)
        {
            yield break;
        }

        // Any creature that is not a human person gets the bandit reload line.
        SpawnBalloon(UnitsManager.IsHumanPerson(CreatureType) ?
            UnitReplics.ReplicType.HumanReload : UnitReplics.ReplicType.BanditReload, false);

        BattleUnit.PlayClip(clipReload);
        do
        {
            yield return new WaitForFixedUpdate();
        }
        while (IsDead == false && BattleUnit.IsClipEnded == false);
        // The ammo is refilled only if the unit is still alive when the reload clip ends.
        if (IsDead)
        {
            yield break;
        }

        Creature.Weapon.Cage.Reload();
    }

    protected bool CanShootWithoutReload()
    {
        // Requires the full NeedAmmoToShoot amount, while Fire spends only 1 per call.
        if (Creature.Weapon.Cage.CanSpendAmmo(Creature.Weapon.NeedAmmoToShoot))
        {
            return true;
        }

        return false;
    }

    private IEnumerator CoAimAndShoot()
    {
        IEnumerator coroutine;
        // The first pass after a target change only aims and returns; the shot comes on a later
        // pass, after the state loop has checked melee and targets again.
        if (!isAimedToTarget)
        {
            coroutine = CoAim();
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
            yield break;
        }

        coroutine = CoAimBeforeShoot();
        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }

        // The target may have died while the unit was aiming; in that case no shot is fired.
        if (IsDead || Target.IsDead)
        {
            yield break;
        }

        coroutine = CoShoot();
        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
    }

    protected IEnumerator CoAimBeforeShoot()
    {
        int startAggresssion = Aggression;
        // Random.Range with ints excludes the upper bound, so the roll is 0 to 99. With Aggression
        // 70, rolls 0 to 69 skip the extra aiming, a 70% chance.
        int aggressionChance = UnityEngine.Random.Range(0, 100);
        if (startAggresssion > aggressionChance && Aggression != 0)
        {
            yield break;
        }

        // If the roll fails, the unit aims IdleCount more times before it shoots.
        for (int i = 0; i < Creature.Template.IdleCount; ++i)
        {
            IEnumerator coroutine = CoAim();
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }

            if (IsDead || Target.IsDead)
            {
                yield break;
            }
        }

        // Aggression is read again on each pass, so while it stays 0 the unit keeps aiming until
        // it or its target dies or Aggression changes.
        while (Aggression == 0)
        {
            IEnumerator coroutine = CoAim();
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }

            if (IsDead || Target.IsDead)
            {
                yield break;
            }
        }
    }

    private IEnumerator CoAim()
    {
        // The float overload of Random.Range is used here, so the pause is a random duration
        // between 0.3 and 0.5 seconds of fixed time.
        float idleDelay = Random.Range(MinAimTime, MaxAimTime);
        float endTime = Time.fixedTime + idleDelay;
        BattleUnit.PlayClip(clipAim);

        do
        {
            yield return new WaitForFixedUpdate();
        }
        while (IsDead == false && Time.fixedTime < endTime);
        if (IsDead)
        {
            yield break;
        }

        isAimedToTarget = true;
    }

    // хак #3
    // дополнительная проверка на отсутствие юнита перед охранником
    protected bool IsTargetInShootRangeRadius(ICommonBehaviour target)
    {
        // The near edge of the target is its center minus half its width toward the unit, e.g.
        // facing +1, muzzle x 0, target x 5 and width 2 give distance 4.
        float x = BulletSpawnPos.x;
        int forward = Targeter.MoveDirectionX;
        float targetBackBorderX = target.XYZ.x - target.Width / 2 * forward;
        float backDeltaX = (targetBackBorderX - x) * forward;
        // A near edge behind the muzzle still counts if the far edge is at or ahead of it, which
        // means the muzzle lies inside the target, e.g. target x 0.5 and width 2 give edges -0.5
        // and 1.5.
        if (backDeltaX < 0.0f)
        {
            float targetFrontBorderX = target.XYZ.x + target.Width / 2 * forward;
            float frontDeltaX = (targetFrontBorderX - x) * forward;
            return frontDeltaX >= 0.0f;
        }

        return backDeltaX <= Creature.Weapon.RangeRadius;
    }

    // то же самое, что и для цели, но для заданной позиции x; нужно для хака #2
    private bool IsPositionInShootRangeRadius(float positionX)
    {
        float x = BulletSpawnPos.x;
        // The position must be ahead of the muzzle and no farther than RangeRadius.
        float deltaX = (positionX - x) * Targeter.MoveDirectionX;
        return deltaX >= 0f && deltaX <= Creature.Weapon.RangeRadius;
    }

    public bool IsGoodShootAngle(ICommonBehaviour target)
    {
        Vector2 angleVertexXZ = BulletSpawnPos;
        // The two lines through the muzzle have slopes of plus and minus the half-angle tangent,
        // so together they bound the wedge in both facing directions.
        LineEquation leftRay = LineEquation.FromPointAndAngleTangent(angleVertexXZ, halfShootAngleTan);
        LineEquation rightRay = LineEquation.FromPointAndAngleTangent(angleVertexXZ, -halfShootAngleTan);

        // A target counts if its circle, with Width as the diameter, lies fully inside the wedge
        // or covers the wedge fully across.
        if (IsTargetFullyInShootAngle(angleVertexXZ, target, leftRay, rightRay))
        {
            return true;
        }

        if (IsShootAngleFullyCoveredByTarget(angleVertexXZ, target, leftRay, rightRay))
        {
            return true;
        }

        return false;
    }

    private Vector2 GetPerpendicularDirectionToLeftRay()
    {
        int forward = Targeter.MoveDirectionX; // 1 or -1
        // Rotating the ray direction by 90° gives its normal; for facing +1 and a 90° angle the
        // left result is about (-0.707, 0.707), pointing away from the wedge.
        Vector2 leftRayDirection = new Vector2(halfShootAngleCos * forward, halfShootAngleSin * forward);
        Vector2 result = leftRayDirection.Rotate90DegreesCounterclockwise();
        return result;
    }

    private Vector2 GetPerpendicularDirectionToRightRay()
    {
        int forward = Targeter.MoveDirectionX; // 1 or -1
        Vector2 rightRayDirection = new Vector2(halfShootAngleCos * forward, -halfShootAngleSin * forward);
        Vector2 result = rightRayDirection.Rotate90DegreesClockwise();
        return result;
    }

    private Vector2 GetTargetPointNearLeftRay(ICommonBehaviour target)
    {
        Vector2 direction = GetPerpendicularDirectionToLeftRay();
        // Moves from the target center by half its width along that normal, giving the circle's
        // edge point on the ray's outer side.
        Vector2 result = target.XZ + direction * (target.Width / 2.0f);
        return result;
    }

    private Vector2 GetTargetPointNearRightRay(ICommonBehaviour target)
    {
        Vector2 direction = GetPerpendicularDirectionToRightRay();
        Vector2 result = target.XZ + direction * (target.Width / 2.0f);
        return result;
    }

    private bool IsPointToTheLeftRelativeToRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        // Facing -x mirrors the sides, so left and right swap between above and below the line.
        if (lookDirX > 0)
        {
            return ray.IsPointAbove(point);
        }

        return ray.IsPointBelow(point);
    }

    private bool IsPointToTheRightRelativeToRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        if (lookDirX > 0)
        {
            return ray.IsPointBelow(point);
        }

        return ray.IsPointAbove(point);
    }

    private bool IsPointToTheLeftOrOnRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        if (lookDirX > 0)
        {
            return ray.IsPointAboveOrOnLine(point);
        }

        return ray.IsPointBelowOrOnLine(point);
    }

    private bool IsPointToTheRightOrOnRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        if (lookDirX > 0)
        {
            return ray.IsPointBelowOrOnLine(point);
        }

        return ray.IsPointAboveOrOnLine(point);
    }

    private bool IsTargetFullyInShootAngle(Vector2 angleVertexXZ, ICommonBehaviour target, LineEquation leftRay, LineEquation rightRay)
    {
        // The center must be strictly inside first; then both outer edge points must stay on the
        // inner side of their rays.
        if (!IsPointInShootAngle(angleVertexXZ, target.XZ, leftRay, rightRay))
        {
            return false;
        }

        int forward = Targeter.MoveDirectionX;

        Vector2 leftPoint = GetTargetPointNearLeftRay(target);
        if (IsPointToTheLeftRelativeToRay(leftRay, leftPoint, forward))
        {
            return false;
        }

        Vector2 rightPoint = GetTargetPointNearRightRay(target);
        if (IsPointToTheRightRelativeToRay(rightRay, rightPoint, forward))
        {
            return false;
        }

        return true;
    }

    private bool IsShootAngleFullyCoveredByTarget(Vector2 angleVertexXZ, ICommonBehaviour target, LineEquation leftRay, LineEquation rightRay)
    {
        // если расстояние от вершины угла до точки настолько мало, что круг target будет полностью поглощен кругом,
        // нарисованном в вершине угла - значит target полностью перекрывает весь угол между осями
        float sqrDistance = (target.XZ - angleVertexXZ).sqrMagnitude;
        // Uses squared values so no square root is needed; e.g. width 2 gives 1, so a center 0.8
        // away (0.64) covers the muzzle.
        float sqrRadius = 0.25f * target.Width * target.Width;
        bool isInMiddlePoint = sqrDistance < sqrRadius;
        if (isInMiddlePoint)
        {
            return true;
        }

        // A target level with or behind the muzzle cannot cover the wedge.
        if ((target.XZ.x - angleVertexXZ.x) * Targeter.MoveDirectionX <= 0.0f)
        {
            return false;
        }

        // проверяем расчитывая точки касания target и осей, а так же проверяя, не лежит ли центр target между осями
        int forward = Targeter.MoveDirectionX;
        bool isTargetToTheLeft = IsPointToTheRightOrOnRay(leftRay, target.XZ, forward);
        bool isTargetToTheRight = IsPointToTheLeftOrOnRay(rightRay, target.XZ, forward);

        Vector2 leftPoint = GetTargetPointNearLeftRay(target);
        Vector2 rightPoint = GetTargetPointNearRightRay(target);

        // With the center between the rays, both outer edge points must reach or cross their rays
        // for the circle to span the whole wedge.
        if (isTargetToTheLeft && isTargetToTheRight)
        {
            if (IsPointToTheRightRelativeToRay(leftRay, leftPoint, forward))
            {
                return false;
            }

            if (IsPointToTheLeftRelativeToRay(rightRay, rightPoint, forward))
            {
                return false;
            }

            return true;
        }
        else if (isTargetToTheRight)
        {
            return IsPointToTheRightOrOnRay(rightRay, rightPoint, forward);
        }

        return IsPointToTheLeftOrOnRay(leftRay, leftPoint, forward);
    }

    private bool IsPointInShootAngle(Vector2 angleVertexXZ, Vector2 pointXZ, LineEquation leftRay, LineEquation rightRay)
    {
        int forward = Targeter.MoveDirectionX; // 1 or -1
        // Points level with or behind the muzzle are never in the angle; the lines alone extend
        // backwards as well.
        if ((pointXZ.x - angleVertexXZ.x) * forward <= 0.0f)
        {
            return false;
        }

        bool isInAngle = IsPointToTheRightRelativeToRay(leftRay, pointXZ, forward)
            && IsPointToTheLeftRelativeToRay(rightRay, pointXZ, forward);

        return isInAngle;
    }

    protected void OnShootTriggered()
    {
        Fire(true);
    }

    protected virtual void Fire(bool spawnBullet, bool playSound = true)
    {
        if (playSound)
        {
            SoundManager.Instance.WeaponShoot(BattleUnit.AudioSource, Creature.Weapon.Type);
        }

        // One ammo is spent per call however many bullets are spawned, e.g. Charges 3 spawns three
        // bullets for 1 ammo.
        Creature.Weapon.Cage.SpendAmmo(1);

        if (spawnBullet)
        {
            for (int i = 0; i < Creature.Weapon.Charges; i++)
            {
                SpawnBullet();
            }
        }

        // The noise emitter is reached through the explicit interface, and a null emitter is
        // skipped.
        NoiseManager.NoiseEmitter noiseEmitter = ((NoiseManager.INoiseEntity)this).NoiseEmitter;
        if (noiseEmitter != null)
        {
            noiseEmitter.EmitNoise(Creature.Weapon.WeaponNoise);
        }
    }

    private void SpawnBullet()
    {
        Vector2 pos = BulletSpawnPos;
        Bullet bullet = Instantiate(GameController.Instance.Bullet);
        // The 2D XZ position is mapped back to world space with y set to 0.
        bullet.transform.position = new Vector3(pos.x, 0.0f, pos.y);
        bullet.Init(this, Creature.Weapon, transform.position, Creature.Weapon.ShootAngle, gameObject.layer, Targeter.MoveDirectionX, Team);
    }

    protected virtual void OnDrawGizmos()
    {
        Vector2 shootSource = BulletSpawnPos;
        Vector3 p1 = new Vector3(shootSource.x, 0.0f, shootSource.y);

        float shootAngle = Creature.Weapon.ShootAngle;
        float c = halfShootAngleCos;
        float s = halfShootAngleSin;
        Vector3 d1 = new Vector3(c, 0.0f, s);
        Vector3 d2 = new Vector3(c, 0.0f, -s);

        float rangeRadius = Creature.Weapon.RangeRadius;

        Vector3 rayEnd1 = p1 + d1 * rangeRadius * Targeter.MoveDirectionX;
        Vector3 rayEnd2 = p1 + d2 * rangeRadius * Targeter.MoveDirectionX;

        // Red means there is no live target in range, yellow means it is in range but at a bad
        // angle, and green means it can be shot.
        if (Target == null || Target.IsDead || !IsTargetInShootRangeRadius(Target))
        {
            Gizmos.color = Color.red;
        }
        else if (!IsGoodShootAngle(Target))
        {
            Gizmos.color = Color.yellow;
        }
        else
        {
            Gizmos.color = Color.green;
        }

        Gizmos.DrawLine(p1, rayEnd1);
        Gizmos.DrawLine(p1, rayEnd2);
    }
}
