/*
 * Moves a leaf sprite leftward with random velocity and acceleration, and destroys it past x =
 * -432.
 */
using UnityEngine;

public class FxLeaf : MonoBehaviour
{
	private const string LeafPrefix = "Leaf_";

	private const int AnimationsCount = 2;

	[SerializeField]
	private Animator animator;

	private Vector3 velocity;

	private Vector3 accel;

	public void PlayAnimation()
	{
		// The integer Range excludes 3, so this plays Leaf_1 or Leaf_2.
		animator.Play(LeafPrefix + Random.Range(1, 3));
	}

	private void Awake()
	{
		velocity = new Vector3(Random.Range(-300f, -100f), Random.Range(-80f, 20f), 0f);
		// Unity's Range accepts reversed bounds, so X acceleration lies between -30 and -10.
		accel = new Vector3(Random.Range(-10f, -30f), Random.Range(-5f, 5f), 0f);
	}

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		velocity += accel * fixedDeltaTime;
		transform.position = transform.position + velocity * fixedDeltaTime;
		if (transform.position.x < -432f)
		{
			Object.Destroy(gameObject);
		}
	}
}
