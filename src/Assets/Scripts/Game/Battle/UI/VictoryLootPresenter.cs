/*
 * Spawns the post-battle reward as loot effects and raises Finished once every spawned item has
 * been opened. PresentLoot computes the mission reward and merges items and badges into one count
 * table. If the table is empty it finishes at once; otherwise it starts CoSpawnItems on
 * GameController, since this class is not a MonoBehaviour. Each effect's Opened event counts down
 * itemsToOpen in OnLootOpened.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class VictoryLootPresenter
{
    public event System.Action Finished = () => { };

    private int itemsToOpen;

    public void PresentLoot(Vector3 centerSpawnPos)
    {
        itemsToOpen = 0;
        GameController.Instance.BattleLoot.CalcActualMissionReward(GameController.Settings.Mission);
        var actualMissionReward = GameController.Instance.BattleLoot.ActualMissionItemsReward;
        // Keys are boxed to object so the badge entry can sit in the same table as the item keys.
        var itemsAfterBattle = actualMissionReward.ItemsDictionary.ToDictionary(x => (object) x.Key, x => x.Value);
        if (actualMissionReward.Reward.Currencies[InGameCurrencies.Badges] > 0)
        {
            itemsAfterBattle.Add(actualMissionReward.Reward.Currencies[InGameCurrencies.Badges], 1);
        }
        if (itemsAfterBattle.Count == 0)
        {
            Finished();
            return;
        }

        GameController.Instance.StartCoroutine(CoSpawnItems(centerSpawnPos, itemsAfterBattle));
    }

    private IEnumerator CoSpawnItems(Vector3 centerSpawnPos, System.Collections.Generic.Dictionary<object, int> itemsAfterBattle)
    {
        // correct position
        centerSpawnPos.x -= 60;
        centerSpawnPos.z = 50;

        const float itemsSpawnInterval = 0.35f;

        // Set before the initial delay so the counter is complete before any effect can report
        // being opened.
        itemsToOpen = itemsAfterBattle.Sum(it => it.Value);
        var timeUntilLastItemSpawn = (itemsToOpen - 1) * itemsSpawnInterval;

        const float initialDelay = 0.7f;
        const float openDelayOffset = 3f;
        var endTime = Time.fixedTime + initialDelay;
        while (Time.fixedTime <= endTime)
        {
            yield return new WaitForFixedUpdate();
        }

        var i = 0;
        // Each key is repeated by its count, so an entry with value 3 yields three separate
        // effects.
        foreach (var item in itemsAfterBattle.SelectMany(pair => Enumerable.Repeat(pair.Key, pair.Value)))
        {
            if (i > 0)
            {
                // assume initial item spawned on previous loop iteration
                timeUntilLastItemSpawn -= itemsSpawnInterval;

                endTime = Time.fixedTime + itemsSpawnInterval;
                while (Time.fixedTime <= endTime)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            var loot = Object.Instantiate(GameController.Instance.BattleEffects.FxLootItem);
            var spawnPos = centerSpawnPos;
            spawnPos.x += UnityEngine.Random.Range(-20, 21);
            spawnPos.z += UnityEngine.Random.Range(-45, 46);
            loot.transform.position = spawnPos; // position should be set before calling Init
            // The remaining time to the last spawn plus i*0.35 sums to the same value for every
            // item, (n-1)*0.35+3; with three items each one gets 3.7.
            loot.Init(item, 1, timeUntilLastItemSpawn + openDelayOffset + i * itemsSpawnInterval, false);
            loot.Opened += OnLootOpened;

            i++;
        }
    }

    private void OnLootOpened()
    {
        itemsToOpen--;
        if (itemsToOpen == 0)
        {
            Finished();
        }
    }
}
