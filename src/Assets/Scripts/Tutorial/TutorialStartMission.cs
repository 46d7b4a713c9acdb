/*
 * Counter tutorial that advances only when missions are completed in the order listed in Missions,
 * one step per matching mission.
 */
using UnityEngine;

public class TutorialStartMission : TutorialWithCounter
{
    public static readonly int[] Missions = {1, 102, 103};

    public TutorialStartMission()
        : base(TutorialStorage.TutorialStartMissionKey, Missions.Length)
    {
    }

    public int WaitingMission
    {
        get
        {
            if (!Passed)
            {
                // Current indexes the next expected mission; for example, with Current 1 it waits
                // for 102.
                return Missions[Current];
            }
            Debug.LogWarning("TutorialStartMission passed, but checking waiting mission. Returning -1");
            return -1;
        }
    }

    public override void UpdateProgress(int mission)
    {
        if (Passed)
            return;

        if (WaitingMission == mission)
        {
            base.UpdateProgress(1);
        }
    }
}
