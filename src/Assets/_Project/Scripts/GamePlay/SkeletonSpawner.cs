/*
 * Reads "creature delay" from config and then, without end, spawns that creature on the zombie
 * spawner's road each time the delay in seconds passes. Bad config throws during Init, so the
 * spawning loop never starts.
 */
using System.Collections;
using UnityEngine;

public class SkeletonSpawner : MonoBehaviour
{
    private float delayBetweenSpawn;

    private CreatureTemplate.CreatureType creature;

    private bool parseSuccess;

    public void Init(string info)
    {
        Parse(info);
        if (!parseSuccess)
        {
            return;
        }

        StartCoroutine(CoMain());
    }

    private void Parse(string info)
    {
        parseSuccess = false;

        // The text must split into exactly two parts, such as "X 2.5".
        var split = info.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (split.Length != 2)
        {
            throw new System.InvalidOperationException("Incorrect length of spawner info from config: " + info);
        }

        var creatureStr = split[0];
        var delayStr = split[1];

        if (!CreatureTemplate.ParseUnit(creatureStr, out creature, true))
        {
            throw new System.InvalidOperationException(string.Format("Can not parse {0} as creature", creatureStr));
        }

        if (!float.TryParse(delayStr, out delayBetweenSpawn))
        {
            throw new System.InvalidOperationException(string.Format("Failed to parse {0} as spawner delay time. Info: {1}", delayStr, info));
        }

        parseSuccess = true;
    }

    private IEnumerator CoMain()
    {
        while (true)
        {
            // Each wait starts after the previous spawn, so with a delay of 2.5 spawns happen at
            // 2.5, 5 and 7.5 seconds after Init.
            float endTime = Time.fixedTime + delayBetweenSpawn;
            while (Time.fixedTime < endTime)
            {
                yield return new WaitForFixedUpdate();
            }

            GameController.Instance.ZombieSpawner.SpawnFromRoad(creature);
        }
    }
}
