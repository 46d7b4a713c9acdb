/*
 * Applies and times freeze effects on units. Critical hits and zone effects create or refresh one
 * FreezeInfo per target, and PushFreeze and PushUnfreeze forward to that same record. A coroutine
 * started in the constructor runs once per fixed step: it queues records whose ShouldSetAsRemoving
 * holds, together with units reported dead, calls SetAsRemoving on them, drops them, then advances
 * the rest by the fixed delta time. The constructor needs GameController.Instance and its
 * UnitRegister to exist already.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class FreezeManager
{
	private List<FreezeInfo> freezeInfos;
	/// <summary>
	/// Targets whose records are dropped on the next fixed step; filled by deaths and by the
	/// coroutine itself, and emptied after each pass.
	/// </summary>
	private List<ICommonBehaviour> disableFreezeOn;


	public FreezeManager()
	{
		freezeInfos = new List<FreezeInfo>();
		disableFreezeOn = new List<ICommonBehaviour>();

		GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
		GameController.Instance.UnitRegister.UnitDied += OnUnitDied;

		GameController.Instance.StartCoroutine(Freezing());
	}

	private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, 
		int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		// Only critical hits freeze.
		if(!options.TryGet<bool>(AttackOption.Critical, false, true))
		{
			return;
		}
		if(UnitsManager.IsStandingUnit(attacked))
		{
			return;
		}

		CommonUnitBehaviour attackedUnit = attacked as CommonUnitBehaviour;
		if(attackedUnit == null || attackedUnit.IsDead)
			return;

		CommonUnitBehaviour dealerUnit = dealer as CommonUnitBehaviour;
		if(dealerUnit == null)
			return;

		int freezeTimeInMiliseconds = dealer.GetAttackFreeze();
		if(freezeTimeInMiliseconds <= 0)
		{
			return;
		}

		// Milliseconds to seconds: an attack freeze of 1500 becomes 1.5.
		float freeze = freezeTimeInMiliseconds / 1000f;

		FreezeInfo info = InfoFor(attacked);
		if(info == null)
		{
			info = new FreezeInfo(attacked);
			freezeInfos.Add(info);
		}
		info.SetFreezeTime(freeze);
	}

	public void AddZoneFreeze(ICommonBehaviour attacked, float freezeSeconds)
	{
		if(freezeSeconds <= 0)
		{
			throw new Exception("AddZoneFreeze(). Invalid freeze duration: " + freezeSeconds);
		}
		if(attacked.IsDead)
		{
			return;
		}

		// A burning target is extinguished instead of frozen, so a zone hit cancels the fire
		// without adding freeze.
		if(GameController.Instance.FireManager.IsTargetBurning(attacked))
		{
			GameController.Instance.FireManager.Extinguish(attacked);
			return;
		}
		
		CommonUnitBehaviour attackedUnit = attacked as CommonUnitBehaviour;
		if(attackedUnit == null)
			return;

		FreezeInfo info = InfoFor(attacked);
		if(info == null)
		{
			info = new FreezeInfo(attacked);
			freezeInfos.Add(info);
		}

		info.SetFreezeTime(freezeSeconds);
	}

	public void PushFreeze(ICommonBehaviour target)
	{
		FreezeInfo info = InfoFor(target);
		if(info == null)
		{
			info = new FreezeInfo(target);
			freezeInfos.Add(info);
		}

		info.PushFreeze();
	}

	public void PushUnfreeze(ICommonBehaviour target)
	{
		FreezeInfo info = InfoFor(target);
		// Unfreezing a target that has no record does nothing, unlike PushFreeze, which creates
		// one.
		if(info == null)
		{
			return;
		}

		info.PushUnfreeze();
	}

	private FreezeInfo InfoFor(ICommonBehaviour unit)
	{
		return freezeInfos.FirstOrDefault(c => c.Target == unit);
	}

	private void OnUnitDied(ICommonBehaviour obj)
	{
		if(obj == null)
		{
			Debug.LogWarning("Somebody, who is null, died. This is strange.");
			return;
		}

		if(!disableFreezeOn.Contains(obj))
		{
			disableFreezeOn.Add(obj);
		}
	}

	private IEnumerator Freezing()
	{
		while(true)
		{
			float dt = Time.fixedDeltaTime;

			foreach(FreezeInfo info in freezeInfos)
			{
				if(info.ShouldSetAsRemoving() && !disableFreezeOn.Contains(info.Target))
				{
					disableFreezeOn.Add(info.Target);
				}
			}

			// Removal happens in this separate loop because removing from freezeInfos while the
			// loop above enumerates it would throw.
			foreach(var u in disableFreezeOn)
			{
				FreezeInfo info = InfoFor(u);
				if(info == null)
				{
					continue;
				}
				info.SetAsRemoving();
				freezeInfos.Remove(info);
			}
			disableFreezeOn.Clear();

			foreach(FreezeInfo info in freezeInfos)
			{
				info.TimeUpdate(dt);
			}

			yield return new WaitForFixedUpdate();
		}
	}
}
