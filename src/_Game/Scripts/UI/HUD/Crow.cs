using UnityEngine;

/// <summary>
/// Crow of the final wave: flies from the right edge of the screen to the left one and away.
/// </summary>
public class Crow : MonoBehaviour
{
    private const float MinVelocityX = 150f;
    private const float MaxVelocityX = 230f;
    private const float MaxDistanceX = 2000f;

    [SerializeField]
    private Animator animator;

    private Vector3 velocity;
    private Vector3 accel;

    private void Awake()
    {
        velocity = new Vector3(-Random.Range(MinVelocityX, MaxVelocityX), Random.Range(-10f, 25f), 0f);
        accel = new Vector3(-Random.Range(10f, 40f), Random.Range(0f, 20f), 0f);

        if (animator != null)
        {
            animator.speed = Random.Range(0.9f, 1.1f);
        }
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        velocity += accel * dt;
        transform.position += velocity * dt;

        if (Mathf.Abs(transform.position.x) > MaxDistanceX)
        {
            Destroy(gameObject);
        }
    }
}
