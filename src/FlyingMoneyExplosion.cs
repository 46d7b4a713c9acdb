/*
 * Destroys its own GameObject once OnAnimationFinished is called.
 */
using UnityEngine;

public class FlyingMoneyExplosion : MonoBehaviour {
	public void OnAnimationFinished() {
		Destroy(gameObject);
	}
}
