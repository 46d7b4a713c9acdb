/*
 * Runs the two in-battle buffs for the left team. A click on the buff panel spends one stored buff
 * and activates it, and the owner's FixedUpdate calls poll for expiry. Each buff has a BuffState
 * that tracks its start time, duration and use count in fixed time, stored in buffStates at the
 * index equal to its enum value. ImprovedGenerator listens to Game.Instance.Updated and drops
 * water loot on the road at a fixed interval. EnhancedTeam raises the damage of left combat units,
 * walking existing units in a paced coroutine and catching new arrivals through the unit register.
 * Only one buff runs at a time, and Dispose must be called to drop the event subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuffActionsManager : IDisposable
{
	/// <summary>
	/// Raised after ActiveBuff has been reset to None, with the type that just ended; the empty
	/// default handler lets it be invoked without a null check.
	/// </summary>
	public event Action<BuffManager.Type> BuffExpired = a => { };

	private BuffPanel_v2 buffPanel;
	/// <summary>
	/// Units that already got the EnhancedTeam damage increase. It is checked before applying, so a
	/// unit reached both by BuffUnits and by LeftUnitAdded is raised only once; units leave it when
	/// removed from the register.
	/// </summary>
	private List<ICommonBehaviour> unitsBuffedWithEnhancedTeam = new List<ICommonBehaviour>();
	/// <summary>
	/// Indexed by (int)BuffManager.Type, so the entry order set in the constructor must match the
	/// enum values.
	/// </summary>
	private List<BuffState> buffStates = new List<BuffState>(2);
	
	/// <summary>
	/// Fixed-time moment of the next water drop; advanced by waterDropInterval rather than reset to
	/// now, so a late update does not shift later drops.
	/// </summary>
	private float nextGainTime;

	private bool isWaterDropEnabled;
	private int waterAmountPerDrop;
	private float waterDropInterval;

	public IEnumerable<KeyValuePair<BuffManager.Type, int>> UsedBattleBuffs
	{
		// Lazy projection of each buff type to its activation count, re-read each time it is
		// enumerated.
		get { return buffStates.Select(s => new KeyValuePair<BuffManager.Type, int>(s.BuffType, s.UseCount)); }
	}

	public BuffManager.Type ActiveBuff { get; private set; }


	public BuffActionsManager(BuffPanel_v2 buffPanel)
	{
		this.buffPanel = buffPanel;
		ActiveBuff = BuffManager.Type.None;

		// stats
		waterAmountPerDrop = BattleParams.Instance.WaterBuffDropAmount;
		// Interval between water drops in seconds of fixed time, read once here.
		waterDropInterval = BuffManager.Instance.GetBuffRankDependentValue(
			BuffManager.Type.ImprovedGenerator, BuffManager.RankDependentType.Value, -1);
		int buffLevel = BuffManager.Instance.Level;
		// Creates states for enum values 0 and 1 in index order, each with a duration for the
		// current buff level.
		for (int i = 0; i < 2; i++)
		{
			BuffManager.Type t = (BuffManager.Type)i;
			buffStates.Add(new BuffState(t, buffLevel));
		}

		// subscriptions
		GameController.Instance.UnitRegister.LeftUnitAdded += OnLeftUnitAdded;
		GameController.Instance.UnitRegister.LeftUnitRemoved += OnLeftUnitRemoved;

		GameController.Instance.BattleEnded += OnBattleEnded;
		buffPanel.BuffButtonClicked += OnBuffClicked;

		// Runs the same paced pass used on EnhancedTeam activation; OnLeftUnitAdded applies
		// nothing while that buff's state is inactive.
		GameController.Instance.StartCoroutine(BuffUnits());
	}

	public void Dispose()
	{
		// GameController may already be gone during teardown, so its unsubscribes are skipped
		// then; the panel and water-drop handlers are still released.
		if (GameController.Instance != null)
		{
			GameController.Instance.UnitRegister.LeftUnitAdded -= OnLeftUnitAdded;
			GameController.Instance.UnitRegister.LeftUnitRemoved -= OnLeftUnitRemoved;

			GameController.Instance.BattleEnded -= OnBattleEnded;
		}
		buffPanel.BuffButtonClicked -= OnBuffClicked;

		SetWaterDropEnabled(false);
	}

	/// <summary>
	/// Expiry is polled: BuffState only compares times, so a buff ends only when the owner calls
	/// this each fixed step.
	/// </summary>
	public void FixedUpdate(float fixedDeltaTime)
	{
		// check if active buff expired
		if (ActiveBuff != BuffManager.Type.None && !buffStates[(int)ActiveBuff].IsActive)
		{
			DeactivateBuff(ActiveBuff);
		}
	}

	public bool IsUnitBuffedWithEnhancedTeam(ICommonBehaviour unit)
	{
		return unitsBuffedWithEnhancedTeam.Contains(unit);
	}

	#region Private Methods
	private bool IsBuffStartAvailable()
	{
		if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress ||
		    ActiveBuff != BuffManager.Type.None)
		{
			return false;
		}

		return true;
	}

	private void OnBuffClicked(BuffManager.Type buffType)
	{
		if (!IsBuffStartAvailable()) return;

		// One stored buff is spent before activation; ActivateBuff itself neither checks
		// availability nor touches storage, so direct callers skip both.
		BuffManager.Instance.AddBuffToStorage(buffType, -1);

		ActivateBuff(buffType);
	}

	public void ActivateBuff(BuffManager.Type buffType)
	{
		buffPanel.AnimateClickedBuff(buffType);

		ActiveBuff = buffType;
		// BuffState.Activate throws if this type is still running.
		buffStates[(int)buffType].Activate();

		switch (buffType)
		{
			case BuffManager.Type.ImprovedGenerator:
				SetWaterDropEnabled(true);
				break;
			case BuffManager.Type.EnhancedTeam:
				GameController.Instance.StartCoroutine(BuffUnits());
				break;
		}
	}

	private void DeactivateBuff(BuffManager.Type buffType)
	{
		// Only the running buff may be deactivated; any other type throws.
		if (ActiveBuff != buffType) throw new InvalidOperationException(buffType + " " + ActiveBuff);
		ActiveBuff = BuffManager.Type.None;

		switch (buffType)
		{
			case BuffManager.Type.ImprovedGenerator:
				SetWaterDropEnabled(false);
				break;
			case BuffManager.Type.EnhancedTeam:
				// EnhancedTeam has nothing to tear down here; the damage added by
				// ApplyEnhancedTeam is left on the units.
				break;
			default:
				throw new InvalidOperationException(buffType.ToString());				// unknown buff type
		}

		// Raised last, with ActiveBuff already None, so a handler can start another buff.
		BuffExpired(buffType);
	}

	private void SetWaterDropEnabled(bool isEnabled)
	{
		// Repeated calls with the same value are ignored, so OnUpdated is never subscribed twice
		// and Dispose may call this when dropping is already off.
		if (isWaterDropEnabled == isEnabled) return;
		if (isEnabled)
		{
			Game.Instance.Updated += OnUpdated;
			// The first drop comes one second after activation, not at once.
			nextGainTime = Time.fixedTime + 1f; 
		}
		else
		{
			Game.Instance.Updated -= OnUpdated;
		}
		isWaterDropEnabled = isEnabled;
	}

	private void OnUpdated()
	{
		// At most one drop per update; missed intervals are caught up on following updates.
		// Example: interval 3 enabled at t=10 drops at 11, 14, 17.
		if (nextGainTime <= Time.fixedTime)
		{
			nextGainTime += waterDropInterval;
			DropOneWater();
		}
	}

	private void DropOneWater()
	{
		// drop 1 water
		FxLoot fxLoot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
		Vector3 pos = new Vector3(0f, 0f, 0f);

		// Drops land between the bases, 20 units inside each base edge; integer Random.Range
		// excludes its upper bound, hence maxX + 1 so maxX itself can be chosen.
		int minX = (int)GameController.Instance.LeftTeam.Base.Right + 20;
		int maxX = (int)GameController.Instance.RightTeam.Base.Left - 20;
		pos.x = UnityEngine.Random.Range(minX, maxX + 1);
		pos.z = UnityEngine.Random.Range(GameController.RoadMinZ, GameController.RoadMaxZ);

		fxLoot.Init(BattleLoot.InBattleItemType.Water, waterAmountPerDrop);
		fxLoot.transform.position = pos;
	}

	private IEnumerator BuffUnits()
	{
		// Snapshot, so register changes during the waits below don't break the loop; each unit is
		// re-checked against the live register before buffing.
		List<ICommonBehaviour> units = GameController.Instance.UnitRegister.LeftUnits.ToList();
		// try to buff each unit from the list
		foreach (var unit in units)
		{
			// check battle ended
			if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
			{
				break;
			}

			// check unit was removed from base
			if (!GameController.Instance.UnitRegister.LeftUnits.Contains(unit))
			{
				continue;
			}

			// check unit is dead
			if (unit.IsDead)
			{
				continue;
			}

			// buff
			OnLeftUnitAdded(unit);

			// Half a second of fixed time between buffed units; skipped units cost no wait.
			float endTime = Time.fixedTime + 0.5f;
			while (Time.fixedTime < endTime)
			{
				yield return new WaitForFixedUpdate();
			}
		}
	}

	private void OnLeftUnitAdded(ICommonBehaviour beh)
	{
		CommonUnitBehaviour cub = beh as CommonUnitBehaviour;
		if (cub == null) return;		// only combat units

		// Enhanced team case
		var state = buffStates[(int)BuffManager.Type.EnhancedTeam];
		// Both BuffUnits and the register event land here, so the list check keeps the damage from
		// stacking.
		if (state.IsActive && !IsUnitBuffedWithEnhancedTeam(cub))
		{
			ApplyEnhancedTeam(cub);
		}
	}

	private void OnLeftUnitRemoved(ICommonBehaviour beh)
	{
		// Keeps unitsBuffedWithEnhancedTeam limited to units still in the register.
		if (!(beh is CommonUnitBehaviour)) return;
		var commonUnitBeh = (CommonUnitBehaviour)beh;
		commonUnitBeh.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Rage);
		unitsBuffedWithEnhancedTeam.Remove(beh);
	}

	private void ApplyEnhancedTeam(CommonUnitBehaviour unit)
	{
		BuffManager.Type buffType = BuffManager.Type.EnhancedTeam;
		DoBuffEffect(unit, buffType);

		unitsBuffedWithEnhancedTeam.Add(unit);

		// The same coefficient raises melee and, if present, weapon damage; each delta is rounded
		// up on its own.
		float buffCoeff = BuffManager.Instance.GetBuffCoeff(buffType);
		CreatureInstance creature = unit.Creature;
		// melee damage
		int delta = GetBuffDelta(creature.MeleeDamage.Value, buffCoeff);
		creature.MeleeDamage.Value += delta;

		// weapon damage
		if (creature.Weapon != null)
		{
			delta = GetBuffDelta(creature.Weapon.Damage.Value, buffCoeff);
			creature.Weapon.Damage.Value += delta;
		}
	}

	private void DoBuffEffect(CommonUnitBehaviour unit, BuffManager.Type buffType)
	{
		// start animation
		unit.BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Rage);

		// create effect of buffing
		FxBuff fx = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBuff);
		fx.transform.SetParent(unit.BattleUnit.SpriteContainer.transform, false);
		fx.Init(buffType, true);
	}

	private void OnBattleEnded()
	{
		// remove buff auras
		RemoveBuffIndications();
	}

	/// <summary>
	/// Only the rage indicator is stopped; damage values and unitsBuffedWithEnhancedTeam are left
	/// as they are.
	/// </summary>
	private void RemoveBuffIndications()
	{
		foreach (var u in GameController.Instance.UnitRegister.LeftUnits)
		{
			CommonUnitBehaviour cub = u as CommonUnitBehaviour;
			if (cub != null)
			{
				cub.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Rage);
			}
		}
	}

	/// <summary>
	/// Get delta related to buff. Buff coefficient is always greater than 1.
	/// Buff coefficient can be used only to increase some parameter, in particular, damage and health.
	/// </summary>
	/// <param name="param">original param</param>
	/// <param name="buffCoeff">buff coefficient greater than 1</param>
	/// <returns>delta that should be added to a param to get a buffed param</returns>
	private int GetBuffDelta(int param, float buffCoeff)
	{
		// Example: param 10, coeff 1.25 gives ceil(2.5) = 3, so damage becomes 13; param 1, coeff
		// 1.1 still gives 1; coeff 1 gives 0.
		return Mathf.CeilToInt(param * (buffCoeff - 1f));
	}

	public TimeSpan GetRemainingTime(BuffManager.Type buffCalled)
	{
		// Zero for a buff that is not running.
		return buffStates[(int)buffCalled].TimeRemaining;
	}
	#endregion

	private class BuffState
	{
		private float inGameDuration;
		/// <summary>
		/// float.MinValue keeps IsActive false and TimeRemaining zero until the first Activate.
		/// </summary>
		private float startTime = float.MinValue;

		public BuffManager.Type BuffType { get; private set; }
		public bool IsActive { get { return Time.fixedTime < startTime + inGameDuration; } }
		public TimeSpan TimeRemaining { get { return TimeSpan.FromSeconds(Math.Max(0f, startTime + inGameDuration - Time.fixedTime)); } }
		public int UseCount { get; private set; }

		public BuffState(BuffManager.Type type, int buffLevel)
		{
			BuffType = type;
			inGameDuration = BuffManager.Instance.GetBuffRankDependentValue(
				 type, BuffManager.RankDependentType.InGameDuration, buffLevel);
		}

		public void Activate() 
		{
			if (IsActive) throw new InvalidOperationException("buff is already active");
			startTime = Time.fixedTime;
			// Throws when the duration is zero or negative, since the buff would then already
			// count as expired at its own start time.
			if (!IsActive) throw new InvalidOperationException("failed to activate buff");
			UseCount++;
		}
	}
}
