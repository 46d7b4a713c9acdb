/*
 * Keeps one set of fire, back fire and smoke alive for each threshold in the configured list, as
 * long as the car's health percent is under that threshold. InitFireAndSmoke must come first;
 * until then UpdateEffects returns at once. Each UpdateEffects call compares the current percent
 * to every threshold. It spawns or removes only the sets whose state changed, and tracks live sets
 * in a dictionary keyed by the info object. So calling it on every health change never duplicates
 * effects.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires and black smoke of a damaged car: each set of them burns while the car's health is below its percent.
/// </summary>
public class CarDamageEffects : MonoBehaviour
{
	public class FireAndSmokeInitInfo
	{
		public FireAndSmokeInitInfo(int hpPercent, Animator firePrefab, Vector3 firePosition, Vector3 smokePosition, Vector3 backFirePosition)
		{
			HpPercent = hpPercent;
			FirePrefab = firePrefab;
			FirePosition = firePosition;
			SmokePosition = smokePosition;
			BackFirePosition = backFirePosition;
		}

		// the effects burn while health (in percent) is below this
		public int HpPercent { get; private set; }
		public Animator FirePrefab { get; private set; }
		public Vector3 FirePosition { get; private set; }
		public Vector3 SmokePosition { get; private set; }
		public Vector3 BackFirePosition { get; private set; }
	}

	private class ActiveEffects
	{
		public Animator Fire { get; set; }
		public Animator BackFire { get; set; }
		public FxBlackSmoke Smoke { get; set; }
	}

	private FxBlackSmoke smokePrefab;
	private FireAndSmokeInitInfo[] infos;
	private Transform fireContainer;
	private Transform smokeContainer;
	private int directionX = 1;
	/// <summary>
	/// Live effect sets, keyed by the info instance that caused them. An entry's presence is what
	/// UpdateEffects treats as burning.
	/// </summary>
	private readonly Dictionary<FireAndSmokeInitInfo, ActiveEffects> active = new Dictionary<FireAndSmokeInitInfo, ActiveEffects>();

	public void InitFireAndSmoke(FxBlackSmoke smokePrefab, FireAndSmokeInitInfo[] infos, Transform fireContainer, Transform smokeContainer, int directionX)
	{
		this.smokePrefab = smokePrefab;
		this.infos = infos;
		this.fireContainer = fireContainer;
		this.smokeContainer = smokeContainer;
		// directionX becomes each effect's x scale in Place: 1 keeps the prefabs as authored, and
		// -1 mirrors them for a car facing the other way.
		this.directionX = directionX;
	}

	public void UpdateEffects(HealthPoints healthPoints)
	{
		if (infos == null)
			return;

		float percent = healthPoints.CurrentInPercent;
		foreach (var info in infos)
		{
			// Thresholds are independent. With infos at 50 and 25, health at 30% burns only the
			// first set, and health at 20% burns both.
			bool needEffects = percent < info.HpPercent;
			bool haveEffects = active.ContainsKey(info);

			if (needEffects && !haveEffects)
				active.Add(info, Spawn(info));
			else if (!needEffects && haveEffects)
				Remove(info);
		}
	}

	private ActiveEffects Spawn(FireAndSmokeInitInfo info)
	{
		var effects = new ActiveEffects();
		// Without a fire prefab the set has no fires, and without a smoke prefab it has no smoke.
		// The set is still recorded, so Remove checks each member for null.
		if (info.FirePrefab != null)
		{
			effects.Fire = Place(Instantiate(info.FirePrefab).transform, fireContainer, info.FirePosition).GetComponent<Animator>();
			// The back fire reuses the fire prefab, but it sits in the smoke container at its own
			// position.
			effects.BackFire = Place(Instantiate(info.FirePrefab).transform, smokeContainer, info.BackFirePosition).GetComponent<Animator>();
		}

		if (smokePrefab != null)
		{
			effects.Smoke = Place(Instantiate(smokePrefab).transform, smokeContainer, info.SmokePosition).GetComponent<FxBlackSmoke>();
		}

		return effects;
	}

	private Transform Place(Transform effect, Transform container, Vector3 localPosition)
	{
		// Parenting with worldPositionStays false makes the position and scale set below local to
		// the container.
		effect.SetParent(container, false);
		effect.localPosition = localPosition;
		effect.localScale = new Vector3(directionX, 1f, 1f);
		effect.gameObject.SetActive(true);
		return effect;
	}

	private void Remove(FireAndSmokeInitInfo info)
	{
		var effects = active[info];
		// The entry leaves the dictionary before teardown, so a later UpdateEffects at low health
		// spawns a fresh set.
		active.Remove(info);

		if (effects.Fire != null)
			Destroy(effects.Fire.gameObject);
		if (effects.BackFire != null)
			Destroy(effects.BackFire.gameObject);
		// Smoke is ended through its own Kill rather than destroyed here.
		if (effects.Smoke != null)
			effects.Smoke.Kill();
	}
}
