/*
 * On creation, cancels the zombie spawner's start wave, spawns a b_cap unit, and two seconds later
 * has it speak a line if it is still alive.
 */
using System.Collections;
using UnityEngine;

public class SpeakingBanditCap : MonoBehaviour
{
    private CommonHumanBehaviour capBehaviour;

    private void Awake()
    {
        GameController.Instance.ZombieSpawner.CancelStartWave();
        // Midway between x = -197 and the right base; a base at x 403 gives 103.
        var posX = (-197 + GameController.Instance.RightTeam.Base.XZ.x) / 2;
        var posZ = GameController.RoadMiddleZ;

        var capType = CreatureTemplate.CreatureType.b_cap;
        capBehaviour = GameController.Instance.ZombieSpawner.SpawnUnit(capType, posX, posZ, -1, Colors.DefaultUnitColor) as CommonHumanBehaviour;

        StartCoroutine(DelayedSpeak());
    }

    private IEnumerator DelayedSpeak()
    {
        yield return new WaitForSeconds(2);

        // Also covers a spawned unit that is not a CommonHumanBehaviour, since the as cast then
        // yields null.
        if (capBehaviour == null || capBehaviour.IsDead)
            yield break;

        capBehaviour.SpawnBalloon(UnitReplics.ReplicType.BanditYouShellNotPass, true);
    }
}
