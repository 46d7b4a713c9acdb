/*
 * A zombie that cannot be disintegrated by fire. It walks diagonally, drifting in depth in a
 * random initial direction and turning back at the road's Z limits.
 */
using System.Collections;
using UnityEngine;

public class DogBehaviour : ZombieBehaviour
{
    private float moveDirZ = 1;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        DenyFireDisintegration = true;
        ChooseRandomDir();
    }

    /// <summary>
    /// One walk cycle: moves every fixed step until the move clip ends, leaving early on death or
    /// once a melee target is in reach.
    /// </summary>
    protected override IEnumerator CoWalk()
    {
        BattleUnit.PlayClip(ClipMove);
        do
        {
            if (IsDead)
            {
                yield break;
            }

            var isTargetInMelee = Targeter.GetMeleeTarget(Target, ExtraMoveX, ExtraMoveX);
            if (isTargetInMelee != null)
            {
                yield break;
            }

            MoveForwardOffsetY(moveDirZ);

            yield return new WaitForFixedUpdate();
        } while (BattleUnit.IsClipEnded == false);
    }

    private void ChooseRandomDir()
    {
        if (Random.Range(0, 2) == 0)
        {
            moveDirZ = -1;
        }
        else
        {
            moveDirZ = 1;
        }
    }

    private void CheckDir()
    {
        if (XYZ.z > GameController.RoadMaxZ)
        {
            moveDirZ = -1;
        }
        else if (XYZ.z < GameController.RoadMinZ)
        {
            moveDirZ = 1;
        }
    }

    /// <summary>
    /// The X step is speed times fixed delta in the move direction, and the Z drift is a quarter of
    /// its size. At 50 PPS and 0.02 s that gives 1 unit across and 0.25 in depth. A flip made by
    /// CheckDir takes effect from the next step, since dirZ was read before it.
    /// </summary>
    public void MoveForwardOffsetY(float dirZ)
    {
        if (IsFreezed)
        {
            return;
        }

        CheckDir();
        var moveX = SpeedPPS * Time.fixedDeltaTime * Targeter.MoveDirectionX;
        var offsetY = Mathf.Abs(moveX) * dirZ * 0.25f;
        var xz = new Vector2(XZ.x + moveX, XZ.y + offsetY);
        XZ = xz;
    }

    protected override void PlayDeathSound()
    {
        SoundManager.Instance.DogZombieDeath();
    }
}
