/*
 * Plays the battle clip, then destroys the object once IsClipEnded reports the clip finished.
 */
using System.Collections;
using UnityEngine;

public class FxDustExplosion : BaseBattleFx
{
	protected override void Start()
	{
		base.Start();
		StartCoroutine(Coroutine());
	}

	private IEnumerator Coroutine()
	{
		while (!IsClipEnded())
		{
			yield return new WaitForFixedUpdate();
		}
		Object.Destroy(gameObject);
	}
}
