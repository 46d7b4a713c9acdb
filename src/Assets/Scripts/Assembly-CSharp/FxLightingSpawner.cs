/*
 * Runs a lightning strike sequence at a unit's position as a coroutine hosted on GameController.
 * The strike plays the sound and spawns the lightning and dust effects. After 0.1 s of fixed time
 * it spawns a damage explosion, and one fixed step later it shakes the camera.
 */
using System;
using System.Collections;
using UnityEngine;

public class FxLightingSpawner
{
	private const float ShakeLightningDuration = 2f;

	private const float ExplosionPause = 0.1f;

	private const float EffectsPause = 0.1f;

	private CommonUnitBehaviour sourceUnit;

	public void DoLightStikeByUnit(CommonUnitBehaviour sourceUnit)
	{
		this.sourceUnit = sourceUnit;
		// This class is not a MonoBehaviour, so GameController hosts the coroutine.
		GameController.Instance.StartCoroutine(CoSpawnEffects());
	}

	private IEnumerator CoSpawnEffects()
	{
		// These checks throw inside the coroutine, so they fail on its first step rather than in
		// DoLightStikeByUnit.
		if (sourceUnit == null)
		{
			throw new Exception("FxLightingSpawner.CoSpawnEffects: CommonUnitBehaviour is null");
		}
		// The position is captured once, and the later explosion uses it even if the unit moves.
		Vector3 xyz = sourceUnit.XYZ;
		if (sourceUnit.BattleUnit == null)
		{
			throw new Exception("FxLightingSpawner.CoSpawnEffects: sourceUnit.BattleUnit is null. " + sourceUnit.CreatureType);
		}
		SoundManager.Instance.PlayLightning(sourceUnit.BattleUnit.AudioSource);
		// The lightning is placed one unit nearer on Z than the dust and explosion.
		UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLightning, xyz - new Vector3(0f, 0f, 1f), Quaternion.identity);
		UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, xyz, Quaternion.identity);
		float endTime = Time.fixedTime + 0.1f;
		while (Time.fixedTime < endTime)
		{
			yield return new WaitForFixedUpdate();
		}
		DamageExplosion dmgExplosion = UnityEngine.Object.Instantiate(GameController.Instance.Explosions.DamageExplosion, xyz, Quaternion.identity);
		dmgExplosion.InitLightingExplosion(sourceUnit, 0.1f);
		yield return new WaitForFixedUpdate();
		// The camera shakes for 2 seconds.
		GameController.Instance.CameraController.ShakeOnGroundHit(2f);
	}
}
