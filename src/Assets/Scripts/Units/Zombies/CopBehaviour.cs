/*
 * A zombie whose death animation is mirrored to face its move direction.
 */
using UnityEngine;

public class CopBehaviour : ZombieBehaviour
{
    protected override Vector3 GetDieAnimationScaleX()
    {
        return new Vector3(Targeter.MoveDirectionX, 1, 1);
    }
}
