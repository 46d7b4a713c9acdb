using UnityEngine;

// The wheels of a car: their turning animation runs at the car's speed (negative turns them back).
public class CarPartWheels : CarPartBase
{
    [SerializeField]
    private Animator animator;

    public void SetAnimationSpeed(float speed)
    {
        animator.speed = speed;
    }
}
