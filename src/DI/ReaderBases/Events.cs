using System;
using UnityEngine;

public class Events
{
	private static Events instance = new Events();

	Events()
	{
	}

	/// <summary>
	/// Raise to notify that some player's unit has been killed
	/// CommonUnitBehaviour is a killed unit
	/// </summary>
	public event Action<CommonUnitBehaviour> UnitKilled = (a) => { };
	public event Action UnitKilledByBarrel = () => { };

	public event Action<int> GeneratedWater = (a) => { };
	/// <summary>
	/// CreatureType is an id (type) of hired unit
	/// </summary>
	public event Action<CreatureTemplate.CreatureType> UnitHired = (a) => { };
	/// <summary>
	/// CreatureType is an id (type) of pressed action button
	/// </summary>
	public event Action<CreatureTemplate.CreatureType> ActionHired = (a) => { };

	/// <summary>
	/// Int is an id of started mission
	/// </summary>
	public event Action<int> BattleStart = (a) => { };

	/// <summary>
	/// Int is the amount of raised noise
	/// </summary>
	public event Action<int> BattleNoise = (a) => { };

	public event Action TutorialUIActiveChanging = () => { };

	public event Action TutorialUIActiveChanged = () => { };

	public static Events Instance
	{
		get
		{
			return instance;
		}
	}

	public void RaiseUnitKilledByBarrel()
	{
		UnitKilledByBarrel();
	}

	public void RaiseUnitKilled(CommonUnitBehaviour unit)
	{
		UnitKilled(unit);
	}

	public void RaiseGeneratedWater(int count)
	{
		GeneratedWater(count);
	}

	public void RaiseUnitHired(CreatureTemplate.CreatureType unitType)
	{
		UnitHired(unitType);
	}

	public void RaiseActionHired(CreatureTemplate.CreatureType actionType)
	{
		ActionHired(actionType);
	}

	public void RaiseBattleStart(int missionid)
	{
		BattleStart(missionid);
	}

	public void RaiseBattleNoise(int noiseAmount)
	{
		BattleNoise(noiseAmount);
	}

	public void RaiseTutorialUIActiveChanging()
	{
		TutorialUIActiveChanging();
	}

	public void RaiseTutorialUIActiveChanged()
	{
		TutorialUIActiveChanged();
	}

	public event Action<CreatureTemplate.CreatureType> UnitRegisted = (a) => { };

	public event Action<CommonBehaviour> AppearedOnBattlefield = (a) => { };

	public event Action FinalWaveBegin = () => { };

	public void RaiseUnitRegisted(CreatureTemplate.CreatureType unitId)
	{
		UnitRegisted(unitId);
	}

	public void EnteredInClickableZone(CommonBehaviour behaviour)
	{
		AppearedOnBattlefield(behaviour);
	}

	public void RaiseFinalWaveBegin()
	{
		FinalWaveBegin();
	}
}
