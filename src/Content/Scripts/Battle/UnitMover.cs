/*
 * Moves one unit on the battle XZ plane by one fixed-step increment per call. Init must run first,
 * since the owner, targeter and X direction come from it. Setting a target picks a random Z
 * offset, and the aim point uses it unless that would put the aim on the far side of the owner.
 * The strategy methods pick a destination, for alignment, intercept or outflank, and pass it to
 * MoveToXZ or MoveForward. Those two skip frozen owners and move by SpeedPPS times the fixed
 * delta. MoveToXZ also steers right-moving units around a fixed corner.
 */
using System;
using UnityEngine;

public class UnitMover
{
	public const float BusExtraCornerSpaceX = 6f;
	const float BusExtraCornerSpaceZ = 8f;
	public const float BusCornerX = -191f;
	public const float BusCornerZ = 64f;
	/// <summary>
	/// Here -191 − 26 gives -217.
	/// </summary>
	public const float BusWheelCenter = BusCornerX - 26;

	private ICommonBehaviour owner;

	private UnitTargeter targeter;
	private ICommonBehaviour target;
	public ICommonBehaviour Target
	{
		get
		{
			return target;
		}
		set
		{
			// Only a new non-null target re-rolls the offset; assigning the same target again
			// keeps it.
			if (value != target)
			{
				target = value;
				if (target != null)
				{
					RecalcRandomOffsetY(value);
				}
			}
		}
	}

	private float randomOffsetZ;
	private int moveDirectionX;

	public virtual void Init(ICommonBehaviour onwer, UnitTargeter targeter)
	{
		owner = onwer;
		this.targeter = targeter;
		moveDirectionX = targeter.MoveDirectionX;
	}

	private void RecalcRandomOffsetY(ICommonBehaviour target)
	{
		// The offset is picked from 0 to half the target's depth plus the melee zone minus 1. For
		// example, depth 10 and zone 4 give up to 8. It becomes negative when the target is at or
		// above the owner's Z, so it points back toward the owner.
		var size = target.Depth / 2 + targeter.MeleeZoneZ - 1;
		randomOffsetZ = UnityEngine.Random.Range(0f, size);
		if (Target.XYZ.z >= owner.XYZ.z)
		{
			randomOffsetZ = -randomOffsetZ;
		}
	}

	private Vector2 GetTargetXZ(ICommonBehaviour target)
	{
		var posOuter = owner.XZ;
		var z1 = target.XYZ.z;
		var z2 = target.XYZ.z + randomOffsetZ;
		float randZ;
		// When the offset would move the aim across the owner's Z, the target's own Z is used
		// instead. For example, owner z 10, target 12 and offset −4 give 8, which is on the other
		// side, so the aim stays 12.
		if (Math.Sign(z1 - posOuter.y) != Math.Sign(z2 - posOuter.y))
		{
			randZ = z1;
		}
		else
		{
			randZ = z2;
		}

		var targetXZ = new Vector2(target.XYZ.x, randZ);
		return targetXZ;
	}

	public bool MoveByZ(ICommonBehaviour target)
	{
		if (target == null)
		{
			return false;
		}

		var posOuter = owner.XZ;
		var targetXZ = GetTargetXZ(target);
		if (Mathf.Abs(posOuter.y - targetXZ.y) > 0.0001f)
		{
			MoveToXZ(posOuter.x, targetXZ.y);
			return true;
		}

		return false;
	}

	public void MoveInterceptStep(ICommonBehaviour target)
	{
		// Against a bandit truck, the unit keeps going forward while past the truck's left edge.
		// Otherwise it heads to that edge at the offset Z.
		if (target is BanditTruckBehaviour)
		{
			var targetXZ = GetTargetXZ(target);
			var targetLeft = target.Left;

			if (owner.XZ.x > targetLeft)
			{
				MoveForward();
			}
			else
			{
				MoveToXZ(targetLeft, targetXZ.y);
			}
		}
		else if (target.Type == UnitType.Base)
		{
			MoveForward();
		}
		else
		{
			// distances
			var posOuter = owner.XZ;
			var targetXZ = GetTargetXZ(target);
			var dY = Math.Abs(targetXZ.y - posOuter.y);
			var dX = Math.Abs(targetXZ.x - posOuter.x);

			// time to reach targetY
			var selfSpeed = owner.SpeedPPS;
			var targetSpeed = target.SpeedPPS;
			// If the owner needs longer to match Z than the target needs to close the X gap, the
			// unit only moves vertically.
			var timeY = dY / selfSpeed;
			var timeX = dX / targetSpeed;

			// decide whether to move vertically or diagonally
			var isVerticalOnly = timeY > timeX;

			if (isVerticalOnly)
			{
				MoveToXZ(posOuter.x, targetXZ.y);
				return;
			}

			// move diagonally

			var k = selfSpeed / targetSpeed;
			// x solves k·(dX − x) = √(x² + dY²), so the owner's diagonal path takes as long as the
			// target's remaining travel of dX − x. With k = 1 this becomes linear: for dX 10 and
			// dY 6, x = 3.2 and the path is 6.8.
			var underSqrt = k * k * (dY * dY + dX * dX) - dY * dY;

			float x;
			if (Mathf.Abs(k - 1) < 0.01f)
			{
				// equal speed
				x = (dX * dX - dY * dY) / (2 * dX);
			}
			else
			{
				x = (k * k * dX - Mathf.Sqrt(underSqrt)) / (k * k - 1f);
			}

			var destXZ = new Vector2(
				posOuter.x + x * (float)moveDirectionX,
				targetXZ.y
			);

			MoveToXZ(destXZ.x, destXZ.y);
		}
	}

	public void MoveOutflankStep(ICommonBehaviour target)
	{
		var targetUnit = target as CommonUnitBehaviour;
		if (targetUnit == null)
		{
			MoveForward();
			return;
		}

		// path between 2 variants (up and down from 'target')

		var zone = targetUnit.Targeter.MeleeZoneZ;

		// The band to avoid is the target's Z plus or minus its melee zone plus 1.
		var pathMaxZ = target.XYZ.z + (zone + 1); // "pathMax" - uppder path's Y limit
		var pathMinZ = target.XYZ.z - (zone + 1);

		// check if path generally crosses willing path

		var blockedRight = owner.Back;
		var blockedLeft = owner.Front;

		// An overlap of zero or more counts as crossing, so segments that only touch also trigger
		// the outflank.
		var overlap = UnitMath.GetIntersectionSizeOf2Segments(pathMinZ, pathMaxZ, blockedLeft, blockedRight);
		var doesCross = overlap >= 0;
		if (!doesCross)
		{
			// no crossing -> move forward
			MoveForward();
			return;
		}

		// path is crossing

		var roadNearestToPathMaxY = pathMaxZ + owner.Depth / 2; // === move Y of owner, "RoadNearest" - nearer road limit
		var roadNearestToPathMinY = pathMinZ - owner.Depth / 2;

		var isRoadNearestToPathMaxYFitsInRoad = roadNearestToPathMaxY <= GameController.RoadMaxZ;
		var isRoadNearestToPathMinYFitsInRoad = roadNearestToPathMinY >= GameController.RoadMinZ;
		if (!isRoadNearestToPathMaxYFitsInRoad && !isRoadNearestToPathMinYFitsInRoad)
		{
			MoveForward();
			return;
		}

		// choose nearest road point as outflank path

		float roadTargetY;
		if (isRoadNearestToPathMaxYFitsInRoad && isRoadNearestToPathMinYFitsInRoad)
		{
			var toMax = roadNearestToPathMaxY - owner.XYZ.z;
			var toMin = owner.XYZ.z - roadNearestToPathMinY;
			// When both lanes fit, the nearer one is chosen. For example, owner z 0 with lanes 7
			// and −5 gives 7 and 5, so −5 wins.
			roadTargetY = toMax < toMin ? roadNearestToPathMaxY : roadNearestToPathMinY;
		}
		else
		{
			roadTargetY = isRoadNearestToPathMaxYFitsInRoad ? roadNearestToPathMaxY : roadNearestToPathMinY;
		}

		// calc outflank target X

		var targetXForHit = target.XYZ.x - owner.Width / 2
				- targetUnit.Targeter.MeleeZoneX
				- 1f;
		var moveAlongZAbs = Math.Abs(roadTargetY - owner.XYZ.z);
		var moveDistX = targetXForHit - owner.XYZ.x;
		// The forward step is at least the Z travel, keeping the path no steeper than 45°, and at
		// least 2. It is added along positive X.
		if (moveDistX < moveAlongZAbs)
		{
			moveDistX = moveAlongZAbs;
		}
		if (moveDistX < 2)
		{
			moveDistX = 2;
		}
		targetXForHit = owner.XYZ.x + moveDistX;

		MoveToXZ(targetXForHit, roadTargetY);
	}

	public void MoveForward()
	{
		if (owner.IsFreezed)
		{
			return;
		}

		var curPos = owner.XZ;

		// The step is sized with fixedDeltaTime and signed by the move direction.
		var moveDist = owner.SpeedPPS * Time.fixedDeltaTime * moveDirectionX;
		var nextPos = new Vector2(curPos.x + moveDist, curPos.y);
		owner.XZ = nextPos;
	}

	public void MoveToXZ(float destPosX, float destPosZ)
	{
		if (owner.IsFreezed)
		{
			return;
		}

		var curPos = owner.XZ;

		var moveDist = owner.SpeedPPS * Time.fixedDeltaTime;
		var destPos = new Vector2(destPosX, destPosZ);

		// A right-moving unit left of the corner that aims above BusCornerZ first has its X
		// clamped to the corner. If its slope is steeper than the slope to the corner, it goes to
		// the corner itself. For example, from (-200, 60) to (-191, 80) the slope is 2.2, more
		// than 0.44, so it aims at (-191, 64).
		if (moveDirectionX > 0 && curPos.x < BusCornerX - 0.01f && destPos.y > BusCornerZ)
		{
			if (destPos.x < BusCornerX)
			{
				destPos.x = BusCornerX;
			}

			var DirectionDown = (destPos.y - curPos.y) / (destPos.x - curPos.x);
			var DirectionToBend = (BusCornerZ - curPos.y) / (BusCornerX - curPos.x);
			if (DirectionDown > DirectionToBend)
			{
				destPos = new Vector2(BusCornerX, BusCornerZ);
			}
		}

		// MoveTowards stops at the destination instead of overshooting it.
		var nextPos = Vector2.MoveTowards(curPos, destPos, moveDist);
		owner.XZ = nextPos;
	}
}
