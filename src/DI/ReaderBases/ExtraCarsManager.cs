/*
 * Spawns the current mission's optional extra car when the scene starts and keeps a flag that
 * requests its reward.
 */
using System;
using UnityEngine;

public class ExtraCarsManager : MonoBehaviour
{
	private static ExtraCarsManager instance;

	[SerializeField]
	private PrefabsHolder extraCarsPrefab;

	private bool needExtraCarReward;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		MissionInfo mission = GameController.Settings.Mission;
		var carInfo = mission.ExtraCarInfo;

		// A zero position marks a mission with no extra car.
		if (carInfo.Position == Vector3.zero)
			return;

		// The prefab key is the first run of non-digit characters in the car name, so "Van2"
		// selects "Van".
		var go = Instantiate(extraCarsPrefab.GetPrefab(System.Text.RegularExpressions.Regex.Match(carInfo.Name, "[^0-9]+").Value));
		go.name = carInfo.Name;
		go.transform.position = carInfo.Position;

		Van van = go.GetComponent<Van>();
		// The van starts opened if this mission's saved data already lists its name.
		van.Init(MissionsStorage.Instance.GetMissionData(mission.Id, true).OpenedCars.Contains(carInfo.Name), mission);
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static ExtraCarsManager Instance
	{
		get
		{
			return instance;
		}
	}

	public bool NeedExtraCarReward
	{
		get
		{
			return needExtraCarReward;
		}
	}

	public void SetNeedExtraReward()
	{
		needExtraCarReward = true;
	}
}
