/*
 * Chooses targets for one unit that moves along X. Melee checks require the target's X span to
 * overlap a reach zone ahead of the owner and its Front/Back span to overlap the owner's Z band.
 * Ranged searches score each target's near-edge point by priority and then by distance, within the
 * vision radius. Init must run before any query: it stores the owner, the candidate sequence and
 * the targeting info, and picks the melee priority table from the owner's creature type. The
 * stored sequence is enumerated anew on every query.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Content;
using System;

public class UnitTargeter
{
	/// <summary>
	/// Default half-depth of the Z band; at zero the band is only the owner's own Z.
	/// </summary>
	public const float VerticalMeleeZone = 0f;
	/// <summary>
	/// Default horizontal melee reach, used when no personal reach was given.
	/// </summary>
	public const float HorizontalMeleeZone = 28f;

	private float personalHorizontalMeleeZone;
	private float personalVerticalMeleeZone;
	private IEnumerable<ICommonBehaviour> targets;
	private CommonUnitBehaviour owner;

	private UnitTargetingInfo targetingInfo;
	private Func<ICommonBehaviour, ICommonBehaviour, int> prioritySelector;

	public int MoveDirectionX { get; private set; }

	/// <summary>
	/// A personal reach of 0 means "use the default", so a personal zone of exactly zero cannot be
	/// set.
	/// </summary>
	public float MeleeZoneX
	{
		get
		{
			if (this.personalHorizontalMeleeZone == 0) return UnitTargeter.HorizontalMeleeZone;
			
			return this.personalHorizontalMeleeZone;
		}
	}

	public float MeleeZoneZ
	{
		get
		{
			if (this.personalVerticalMeleeZone == 0) return UnitTargeter.VerticalMeleeZone;
			
			return this.personalVerticalMeleeZone;
		}
	}

	public UnitTargeter()
	{}

	/// <summary>
	/// Must be called before any other member, since the priority selector and targeting info stay
	/// null until then.
	/// </summary>
	public void Init(int moveDirectionX, CommonUnitBehaviour owner, IEnumerable<ICommonBehaviour> targets, float personalHorizontalMeleeZone = 0f, float personalVerticalMeleeZone = 0f)
	{
		this.owner = owner;
		MoveDirectionX = moveDirectionX;
		this.targets = targets;
		this.personalHorizontalMeleeZone = personalHorizontalMeleeZone;
		this.personalVerticalMeleeZone = personalVerticalMeleeZone;
		this.targetingInfo = DataReader.GetInstance().GetUnitTargetingInfo(owner.CreatureType);

		// Humans and bandits use the human priority table; every other creature type uses the
		// zombie table.
		if (UnitsManager.IsHumanPerson(owner.CreatureType) || UnitsManager.IsBandit(owner.CreatureType))
			this.prioritySelector = this.GetMeleeTargetPriorityForHumanAttacker;
		else
			this.prioritySelector = this.GetMeleeTargetPriorityForZombieAttacker;
	}

	/// <summary>
	/// Passes VerticalMeleeZone (0) as the reduction, so the full horizontal reach is used.
	/// </summary>
	public void FindMeleeTargets(List<ICommonBehaviour> listToFill)
	{
		listToFill.Clear();

		foreach (var target in this.targets)
		{
			if (IsTargetInMeleeZone(target, UnitTargeter.VerticalMeleeZone))
			{
				// Bases are dropped only during event missions.
				if (!UnitsManager.IsBase(target.CreatureType) || !GameController.Settings.Mission.IsEvent)
					listToFill.Add(target);
			}
		}
	}

	/// <summary>
	/// Highest priority wins; with strict "&gt;" a tie keeps the earlier target, and null comes
	/// back when nothing is in range. A smaller reduction for activeTarget than for the others
	/// keeps the current target selected at a distance where a new one would not be picked.
	/// </summary>
	public ICommonBehaviour GetMeleeTarget(IEnumerable<ICommonBehaviour> targetsList, ICommonBehaviour activeTarget,
		float reduceZoneForCurrentTarget, float reduceZoneForOtherTargets = 0f)
	{
		int maxPriority = Int32.MinValue;
		ICommonBehaviour resultTarget = null;
		
		foreach (var target in targetsList)
		{
			// zombies in bus should attack only members of Support
			if (this.owner is ZombieBehaviour && target.Type == UnitType.Base
					&& (this.owner as ZombieBehaviour).InitedInBusZone)
				continue;

			float reduceZoneByX;
			if (activeTarget != null && activeTarget == target)
				reduceZoneByX = reduceZoneForCurrentTarget;
			else
				reduceZoneByX = reduceZoneForOtherTargets;

			if (!IsTargetInMeleeZone(target, reduceZoneByX))
				continue;

			int priority = this.prioritySelector(target, activeTarget);

			if (priority > maxPriority)
			{
				maxPriority = priority;
				resultTarget = target;
			}
		}

		return resultTarget;
	}

	public ICommonBehaviour GetMeleeTarget(ICommonBehaviour activeTarget,
		float reduceZoneForCurrentTarget = 0f, float reduceZoneForOtherTargets = 0f)
	{
		return this.GetMeleeTarget(this.targets, activeTarget, 
			reduceZoneForCurrentTarget, reduceZoneForOtherTargets);
	}

	/// <summary>
	/// Returns a uniformly random candidate, or null when the filters leave none.
	/// </summary>
	public ICommonBehaviour GetRandomTarget(bool isEnemyBaseCounted)
	{
		var targets = this.targets;
		if (!isEnemyBaseCounted)
			targets = targets.Where(t => !UnitsManager.IsBase(t.CreatureType));

		// исключаем героев базы для случаев Event Mode
		targets = targets.Where(t => t.XZ.x < GameController.Instance.ZombieBase.XZ.x);

		var count = targets.Count();
		if (count > 0)
			return targets.ElementAt(UnityEngine.Random.Range(0, targets.Count()));
		else
			return null;
	}

	/// <summary>
	/// Area attacks skip both bases and support units.
	/// </summary>
	public bool CanMeleeAoeAttackTarget(ICommonBehaviour target)
	{
		return target.Type != UnitType.Base && !(target.Type == UnitType.Support);
	}

	public void GetMeleeAoeTargets(List<ICommonBehaviour> listToFill)
	{
		listToFill.Clear();

		foreach (var target in this.targets)
		{
			if (!IsTargetInMeleeZone(target, UnitTargeter.VerticalMeleeZone))
				continue;

			if (!this.CanMeleeAoeAttackTarget(target))
				continue;
			
			listToFill.Add(target);
		}
	}

	/// <summary>
	/// Base 1, priority types 4, others 2; the active target gets +1 within its class, so it beats
	/// equal-class rivals but never a higher class.
	/// </summary>
	private int GetMeleeTargetPriorityForHumanAttacker(ICommonBehaviour target, ICommonBehaviour activeTarget)
	{
		var type = target.Type;
		if (type == UnitType.Base)
			return 1;

		var targetType = target.CreatureType;
		if (this.targetingInfo.PriorityTargets.Contains(targetType))
			return (target == activeTarget) ? 5 : 4;

		// for everythong else
		return (target == activeTarget) ? 3 : 2;
	}

	/// <summary>
	/// Support 6 &gt; base 5 &gt; priority types 3 (4 if active) &gt; others 1 (2 if active).
	/// </summary>
	private int GetMeleeTargetPriorityForZombieAttacker(ICommonBehaviour target, ICommonBehaviour activeTarget)
	{
		var type = target.Type;
		if (type == UnitType.Support)
			return 6;

		if (type == UnitType.Base)
			return 5;

		var targetType = target.CreatureType;
		if (this.targetingInfo.PriorityTargets.Contains(targetType))
			return (target == activeTarget) ? 4 : 3;

		// for everythong else
		return (target == activeTarget) ? 2 : 1;
	}

	private bool IsValidDistantTarget(ICommonBehaviour target, Vector2 targetXZFront, Func<ICommonBehaviour, bool> filter)
	{
		if (!this.IsTargetInFront(target)) return false;
		if (!this.IsPointInVisRadius(targetXZFront.x)) return false;
		if (!filter(target)) return false;
		
		return true;
	}

	private bool IsTargetInFront(ICommonBehaviour target)
	{
		// The product is positive only when the target is strictly ahead; a target at the same X
		// is rejected.
		return this.MoveDirectionX * (target.XZ.x - this.owner.XZ.x) > 0;
	}

	private Vector2 GetTargetFrontPoint(ICommonBehaviour target)
	{
		var p = target.XZ;
		// Moves the point half a width toward the owner, e.g. direction 1, x 100, width 20 gives
		// 90.
		p.x = p.x - target.Width / 2 * this.MoveDirectionX;
		
		return p;
	}

	private bool IsPointInVisRadius(float x)
	{
		// Bounds only how far ahead the point is; a point behind the owner yields a negative value
		// and passes.
		return (x - this.owner.XZ.x) * this.MoveDirectionX <= this.targetingInfo.VisRadius;
	}

	/// <summary>
	/// Priority dominates; when a higher class appears, dist resets so distance is compared only
	/// within the best class. Squared distance keeps the ordering without a square root.
	/// </summary>
	public ICommonBehaviour FindBestDistTargetForHumanAttacker(Func<ICommonBehaviour, bool> filter)
	{
		ICommonBehaviour best = null;
		int priority = Int32.MinValue;
		float dist = Single.MaxValue;

		foreach (var target in this.targets)
		{
			var frontPoint = this.GetTargetFrontPoint(target);
			if (!this.IsValidDistantTarget(target, frontPoint, filter)) continue;
			
			int newPriority = this.GetDistTargetPriorityForHumanAttacker(target);
			if (newPriority < priority) continue;
			if (newPriority > priority)
			{
				priority = newPriority;
				dist = Single.MaxValue;
			}
			
			var newDist = (frontPoint - this.owner.XZ).sqrMagnitude;
			if (newDist < dist)
			{
				dist = newDist;
				best = target;
			}
		}

		return best;
	}

	/// <summary>
	/// Contains little hack, that makes units attacking one target 
	/// even it higher priority target appears if distance to target is less then 
	/// 12 unit.
	/// </summary>
	public ICommonBehaviour FindBestDistTargetForRangedHumanAttacker(ICommonBehaviour currentTarget, Func<ICommonBehaviour, bool> filter)
	{
		// Without a current target there is nothing to stick to, so the plain search is used.
		if (currentTarget == null)
			return this.FindBestDistTargetForHumanAttacker(filter);

		ICommonBehaviour best = null;
		int priority = Int32.MinValue;
		float dist = Single.MaxValue;
		bool currentTargetFound = false;
		
		foreach (var target in this.targets)
		{
			var frontPoint = this.GetTargetFrontPoint(target);
			if (!this.IsValidDistantTarget(target, frontPoint, filter)) continue;
			
			int newPriority = this.GetDistTargetPriorityForHumanAttacker(target);
			if (newPriority < priority) continue;
			// Set only if the current target passes the filters and is not below the best class so
			// far; a later higher class is caught by the check below.
			if (target == currentTarget) currentTargetFound = true;
			if (newPriority > priority)
			{
				priority = newPriority;
				dist = Single.MaxValue;
			}
			
			var newDist = (frontPoint - this.owner.XZ).sqrMagnitude;
			if (newDist < dist)
			{
				dist = newDist;
				best = target;
			}
		}

		// Keeps the current target when it is in the winning class and at most 12 units farther
		// than the best. E.g. current at 30 and best at 20 gives delta 10, so current is kept.
		if (best != currentTarget && currentTargetFound && this.GetDistTargetPriorityForHumanAttacker(currentTarget) == priority)
		{
			float currTargetDist = (this.GetTargetFrontPoint(currentTarget) - this.owner.XZ).magnitude;
			// dist holds a squared distance, so it is rooted to compare with currTargetDist.
			float bestTargetDist = (float) Math.Sqrt(dist);
			
			float delta = currTargetDist - bestTargetDist;
			if (delta < 12f)
				best = currentTarget;
		}
		
		return best;
	}
	
	/// <summary>
	/// Works on the passed sequence and zombie, not the stored owner. A zombie inside a target's
	/// Left..Right span gets that target at once with a random direction of ±1. Otherwise the
	/// nearest edge wins, and the direction is the sign of edge minus zombie X. With no targets it
	/// returns null and the direction stays 1.
	/// </summary>
	public ICommonBehaviour FindNearestTargetForNeutralZombieAttacker(CommonUnitBehaviour zombie, IEnumerable<ICommonBehaviour> targets, out int directionToTarget)
	{
		ICommonBehaviour best = null;
		directionToTarget = 1;
		float dist = Single.MaxValue;
		
		foreach (ICommonBehaviour target in targets)
		{
			float x = zombie.XZ.x;
			if (target.Left <= x && x <= target.Right)
			{
				directionToTarget = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
				return target;
			}

			float diff = target.Left - x;
			if (Math.Abs(diff) < dist)
			{
				dist = Math.Abs(diff);
				directionToTarget = Math.Sign(diff);
				best = target;
			}
			
			diff = target.Right - x;
			if (Math.Abs(diff) < dist)
			{
				dist = Math.Abs(diff);
				directionToTarget = Math.Sign(diff);
				best = target;
			}
		}
		
		return best;
	}
	
	/// <summary>
	/// Ranged table: base 1, other 2, priority type 3; active targets get no bonus here.
	/// </summary>
	private int GetDistTargetPriorityForHumanAttacker(ICommonBehaviour target)
	{
		var targetType = target.CreatureType;
		if (UnitsManager.IsBase(targetType))
			return 1;
		if (this.IsHighPriorityTarget(target))
			return 3;
		return 2;
	}

	public bool IsHighPriorityTarget(ICommonBehaviour target)
	{
		if (this.targetingInfo.PriorityTargets.Contains(target.CreatureType))
			return true;
		return false;
	}

	/// <summary>
	/// True if a non-support target (and a non-base one when ignoreBase is set) lies ahead within
	/// chargeDist and overlaps the Z band.
	/// </summary>
	public bool ChargerHasTargetsOnWay(float chargeDist, bool ignoreBase)
	{
		foreach (ICommonBehaviour target in this.targets)
		{
			if (ignoreBase && target.Type == UnitType.Base)
				continue;

			if (target.Type == UnitType.Support)
				continue;

			var diff = target.XZ.x - this.owner.XZ.x;

			// Mathf.Sign returns 1 for zero, so a target at the owner's exact X counts as ahead
			// here.
			if (Mathf.Sign(this.MoveDirectionX * diff) <= 0)
				continue;

			if (!this.IsTargetInVerticalMeleeZone(target))
				continue;

			if (Mathf.Abs(diff) <= chargeDist)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns false for null. The reach ahead of the owner is shortened by reduceZoneByX.
	/// </summary>
	public bool IsTargetInMeleeZone(ICommonBehaviour target, float reduceZoneByX = 0f)
	{
		if (target == null) return false;
		
		// Clamps the reduction so the zone keeps at least 0.1 of width. E.g. reach 28 and
		// reduction 30 become 27.9, leaving a 0.1 zone.
		if (reduceZoneByX > this.MeleeZoneX - 0.1f)
			reduceZoneByX = this.MeleeZoneX - 0.1f;

		float targetLEdge, targetREdge;
		float ownerLEdge, ownerREdge;

		// Moving left, the zone is [owner X - reach, owner X] and the target is tested from its X
		// to its Right edge. Moving right, it mirrors this with the Left edge.
		if (this.MoveDirectionX == -1)
		{
			targetLEdge = target.XYZ.x;
			targetREdge = target.Right;

			ownerLEdge = this.owner.XYZ.x - (this.MeleeZoneX - reduceZoneByX);
			ownerREdge = this.owner.XYZ.x;

		}
		else
		{
			targetLEdge = target.Left;
			targetREdge = target.XYZ.x;

			ownerLEdge = this.owner.XYZ.x;
			ownerREdge = this.owner.XYZ.x + (this.MeleeZoneX - reduceZoneByX);
		}

		// Any non-negative intersection size counts as overlap.
		var isTargetInHorizontalMeleeZone = UnitMath.GetIntersectionSizeOf2Segments(targetLEdge, targetREdge, ownerLEdge, ownerREdge) >= 0;
		if (isTargetInHorizontalMeleeZone && this.IsTargetInVerticalMeleeZone(target))
			return true;

		return false;
	}
	
	/// <summary>
	/// Tells how far the target's near edge lies inside the full reach; positive means inside. E.g.
	/// owner X 0 moving right, reach 28, target Left 20 gives 8.
	/// </summary>
	public float GetExcessHorizontalMeleeDistance(ICommonBehaviour target)
	{
		if (this.MoveDirectionX == -1)
		{
			return target.Right - (this.owner.XYZ.x - this.MeleeZoneX);
		}
		else
		{
			return (this.owner.XYZ.x + this.MeleeZoneX) - target.Left;
		}
	}

	public bool IsTargetInVerticalMeleeZone(ICommonBehaviour target)
	{
		float targetFrontEdgeP = target.Front;
		float targetBackEdgeP = target.Back;
		
		// Band is owner Z ± MeleeZoneZ, tested against the target's Front..Back span.
		float ownerFrontEdgeP = this.owner.XYZ.z - this.MeleeZoneZ;
		float ownerBackEdgeP = this.owner.XYZ.z + this.MeleeZoneZ;
		
		var isTargetInVerticalMeleeZone = UnitMath.GetIntersectionSizeOf2Segments(targetFrontEdgeP, targetBackEdgeP, ownerFrontEdgeP, ownerBackEdgeP) >= 0;
		
		return isTargetInVerticalMeleeZone;
	}

	public bool IsEnemyBaseAttacker()
	{
		return this.targetingInfo.IsEnemyBaseAttacker;
	}
}
