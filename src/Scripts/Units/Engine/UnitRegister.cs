/*
 * Tracks live units in three hash sets, one per team, and reports each actual add or removal
 * through per-team events. Every unit a set accepts gets the register subscribed to its attack,
 * death and freeze events, which the register re-raises, so listeners can watch all units through
 * one object. Adding a unit already present, or removing one that is absent, changes nothing and
 * raises no event. KillFightingUnits deals lethal damage to every non-base unit in all three sets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class UnitRegister
{
	/// <summary>
	/// Hash sets reject duplicates; their enumeration order is not defined.
	/// </summary>
	private HashSet<ICommonBehaviour> leftUnits = new HashSet<ICommonBehaviour>();
	private HashSet<ICommonBehaviour> rightUnits = new HashSet<ICommonBehaviour>();
	private HashSet<ICommonBehaviour> neutralUnits = new HashSet<ICommonBehaviour>();

	/// <summary>
	/// Each event starts with an empty handler, so it can be invoked without a null check.
	/// </summary>
	public event Action<ICommonBehaviour> LeftUnitAdded = a => { return; };
	public event Action<ICommonBehaviour> LeftUnitRemoved = a => { return; };
	public event Action<ICommonBehaviour> RightUnitAdded = a => { return; };
	public event Action<ICommonBehaviour> RightUnitRemoved = a => { return; };
	public event Action<ICommonBehaviour> NeutralUnitAdded = a => { return; };
	public event Action<ICommonBehaviour> NeutralUnitRemoved = a => { return; };
	
	public event Action<ICommonBehaviour> UnitDied = a => { return; };
	public event Action<ICommonBehaviour> UnitFreezeChanged = a => { return; };
	public event WasAttackedDelegate UnitWasAttacked = (a, b, c, d, e, g) => { return; };
	
	/// <summary>
	/// Hooking OnUnitAdded to the add events means unit events are subscribed only when a set
	/// really accepted a new unit.
	/// </summary>
	public UnitRegister()
	{
		this.LeftUnitAdded += this.OnUnitAdded;
		this.RightUnitAdded += this.OnUnitAdded;
		this.NeutralUnitAdded += this.OnUnitAdded;
	}

	/// <summary>
	/// Set when a registered non-base unit is a human person or item; nothing here resets it.
	/// </summary>
	public bool HumanUnitHired { get; set; }

	public IEnumerable<ICommonBehaviour> LeftUnits { get { return this.leftUnits; } }
	public IEnumerable<ICommonBehaviour> RightUnits { get { return this.rightUnits; } }
	public IEnumerable<ICommonBehaviour> NeutralUnits { get { return this.neutralUnits; } }
	/// <summary>
	/// Yields lazily, left then right then neutral. Changing a set while this is being enumerated
	/// makes the HashSet enumerator throw.
	/// </summary>
	public IEnumerable<ICommonBehaviour> Units
	{
		get
		{
			foreach (var unit in this.leftUnits)
			{
				yield return unit;
			}
			foreach (var unit in this.rightUnits)
			{
				yield return unit;
			}
			foreach (var unit in this.neutralUnits)
			{
				yield return unit;
			}
		}
	}

	/// <summary>
	/// Targets are collected first, so the attacks run after enumeration has ended and may change
	/// the set safely. The cast throws if a member is not a CommonBehaviour.
	/// </summary>
	private static void KillFightingUnits(HashSet<ICommonBehaviour> set)
	{
		var targetsToKill = new List<CommonBehaviour>();

		foreach (var u in set)
		{
			CommonBehaviour unit = (CommonBehaviour)u;
			if(unit.Type != UnitType.Base)
				targetsToKill.Add(unit);
		}

		foreach (var unit in targetsToKill)
		{
			UnitRegister.KillUnit(set, unit);
		}
	}
	
	private static void KillUnit(HashSet<ICommonBehaviour> set, ICommonBehaviour unit)
	{
		if (set.Contains(unit))
		{
			CommonBehaviour u = unit as CommonBehaviour;
			if (u != null)
			{
				// Range with int arguments excludes the upper bound, so this picks -1 or 1 with
				// equal odds as the hit direction.
				int d = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
				// It deals int.MaxValue melee damage with no dealer.
				AttackManager.DoAttack(null, u, int.MaxValue, DamageType.Melee, d);
			}
		}
		else
		{
			Debug.LogWarning("Unit not found " + unit);
		}
	}

	/// <summary>
	/// Any team other than Left or Right goes to the neutral set. The registration event is raised
	/// even when the unit was already present.
	/// </summary>
	public void RegisterUnit(CommonBehaviour unit)
	{
		if (unit.Team == UnitTeam.Left)
			this.RegisterLeftTeamUnit(unit);
		else if (unit.Team == UnitTeam.Right)
			this.RegisterRightTeamUnit(unit);
		else
			this.RegisterNeutralTeamUnit(unit);

		// hack for training camp tutorial 
		if (!UnitsManager.IsBase(unit.CreatureType))
		{
			if (UnitsManager.IsHumanPerson(unit.CreatureType) || UnitsManager.IsHumanItem(unit.CreatureType))
				HumanUnitHired = true;
		}
		
		Events.Instance.RaiseUnitRegisted(unit.CreatureType);
	}

	public void UnregisterUnit(CommonBehaviour unit)
	{
		if (unit.Team == UnitTeam.Left)
			this.UnregisterLeftTeamUnit(unit);
		else if (unit.Team == UnitTeam.Right)
			this.UnregisterRightTeamUnit(unit);
		else
			this.UnregisterNeutralTeamUnit(unit);
	}

	private void RegisterLeftTeamUnit(ICommonBehaviour unit)
	{
		var success = this.RegisterUnit(this.leftUnits, unit);
		if (success)
			this.LeftUnitAdded(unit);
	}

	private void RegisterRightTeamUnit(ICommonBehaviour unit)
	{
		var success = this.RegisterUnit(this.rightUnits, unit);
		if (success)
			this.RightUnitAdded(unit);
	}

	private void RegisterNeutralTeamUnit(ICommonBehaviour unit)
	{
		var success = this.RegisterUnit(this.neutralUnits, unit);
		if (success)
			this.NeutralUnitAdded(unit);
	}

	private bool RegisterUnit(HashSet<ICommonBehaviour> set, ICommonBehaviour unit)
	{
		// The throw happens before the add, so a unit without a type never enters a set.
		if (unit.Type == UnitType.None)
			throw new InvalidOperationException("UnitType not set");

		return set.Add(unit);
	}

	private void UnregisterLeftTeamUnit(ICommonBehaviour unit)
	{
		var success = this.leftUnits.Remove(unit);
		if (success)
			this.LeftUnitRemoved(unit);
	}

	private void UnregisterRightTeamUnit(ICommonBehaviour unit)
	{
		var success = this.rightUnits.Remove(unit);
		if (success)
			this.RightUnitRemoved(unit);
	}

	private void UnregisterNeutralTeamUnit(ICommonBehaviour unit)
	{
		var success = this.neutralUnits.Remove(unit);
		if (success)
			this.NeutralUnitRemoved(unit);
	}

	private void OnUnitAdded(ICommonBehaviour unit)
	{
		unit.WasAttacked += this.OnUnitWasAttacked;
		unit.Died += this.OnUnitDied;
		unit.FreezeEffectChanged += this.OnUnitFreezeChanged;
	}

	private void OnUnitFreezeChanged(ICommonBehaviour unit)
	{
		this.UnitFreezeChanged(unit);
	}

	private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		this.UnitWasAttacked(dealer, attacked, damage, dmgType, dmgDirX, options);
	}
	
	/// <summary>
	/// The disintegrated flag is not passed on.
	/// </summary>
	private void OnUnitDied(ICommonBehaviour unit, bool disintegrated)
	{
		this.UnitDied(unit);
	}

	public void KillFightingUnits()
	{
		UnitRegister.KillFightingUnits(this.leftUnits);
		UnitRegister.KillFightingUnits(this.rightUnits);
		UnitRegister.KillFightingUnits(this.neutralUnits);
	}

	public IEnumerable<ICommonBehaviour> GetUnits(UnitTeam team)
	{
		if (team == UnitTeam.Left)
			return this.LeftUnits;
		else if (team == UnitTeam.Right)
			return this.RightUnits;
		else
			return this.NeutralUnits;
	}

	/// <summary>
	/// Neutral has no opposing team and throws.
	/// </summary>
	public IEnumerable<ICommonBehaviour> GetUnitsForOtherTeam(UnitTeam team)
	{
		if (team == UnitTeam.Left)
			return this.GetUnits(UnitTeam.Right);
		else if (team == UnitTeam.Right)
			return this.GetUnits(UnitTeam.Left);
		else
			throw new UnityException();
	}

}
