/*
 * Spawns one loot pickup for each unit of the current mission reward and raises Finished once
 * every spawned pickup has been opened, or at once when the reward has no entries. PresentLoot
 * resets the shared itemsToOpen counter and starts CoSpawnItems on the game controller, which
 * waits 0.7 s and then spawns pickups 0.35 s apart. Each pickup's Opened event calls OnLootOpened,
 * which counts down to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRILEVIO;
using UnityEngine;
using PRILEVIO.WeeklyEvent.Battle;

public class VictoryLootPresenter
{
    private int itemsToOpen;

    public event Action Finished = () => { };

    public void PresentLoot(Vector3 centerSpawnPos)
    {
        itemsToOpen = 0;

        var missionReward = GameController.Instance.BattleLoot.ActualMissionItemsReward;
        // Keys become object so the coroutine can expand them; each value is how many of that item
        // to drop.
        var itemsAfterBattle = missionReward.ItemsDictionary.ToDictionary(x => x.Key as object, x => x.Value);

        if (itemsAfterBattle.Count == 0)
        {
            Finished();
            return;
        }

        GameController.Instance.StartCoroutine(CoSpawnItems(centerSpawnPos, itemsAfterBattle));
    }

    private IEnumerator CoSpawnItems(Vector3 centerSpawnPos, Dictionary<object, int> itemsAfterBattle)
    {
        centerSpawnPos.x -= 60;
        centerSpawnPos.z = 50;
        // Total units across all keys, e.g. {A: 2, B: 1} gives 3 pickups to wait for.
        itemsToOpen = itemsAfterBattle.Sum(it => it.Value);
        // Delay from the first spawn to the last: 3 items give (3 - 1) * 0.35 = 0.7 s, shrinking
        // by 0.35 per later spawn.
        float timeUntilLastItemSpawn = (itemsToOpen - 1) * 0.35f;
        float endTime = Time.fixedTime + 0.7f;
        while (Time.fixedTime <= endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        var i = 0;
        // Repeats each key by its count, so every unit becomes its own pickup initialised with
        // amount 1.
        foreach (var item in itemsAfterBattle.SelectMany(pair => Enumerable.Repeat(pair.Key, pair.Value)))
        {
            if (i > 0)
            {
                timeUntilLastItemSpawn -= 0.35f;
                endTime = Time.fixedTime + 0.35f;
                while (Time.fixedTime <= endTime)
                {
                    yield return WaitFor.FixedUpdate;
                }
            }

            FxLootItem loot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLootItem);
            var spawnPos = centerSpawnPos;
            spawnPos.x += UnityEngine.Random.Range(-20, 21);
            spawnPos.z += UnityEngine.Random.Range(-45, 46);
            loot.transform.position = spawnPos;
            // The third argument works out to (itemsToOpen - 1) * 0.35 + 3 for every pickup: with
            // 3 items it is 0.7+3+0, 0.35+3+0.35 and 0+3+0.7, all 3.7.
            loot.Init(item, 1, timeUntilLastItemSpawn + 3 + i * 0.35f, false);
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
