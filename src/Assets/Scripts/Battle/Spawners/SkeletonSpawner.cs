/*
 * Spawns one creature type on the road at intervals, through the game's zombie spawner. Init
 * parses a two-token string, a creature name and a delay in seconds, and throws if either part is
 * malformed. Only after a successful parse does the endless loop start. Before each spawn, the
 * loop waits out the delay in fixed time.
 */
using System;
using System.Collections;
using UnityEngine;

public class SkeletonSpawner : MonoBehaviour
{
    float delayBetweenSpawn;
    CreatureTemplate.CreatureType creature;
    bool parseSuccess = false;

    public void Init(string info)
    {
        Parse(info);

        if (parseSuccess)
            StartCoroutine(CoMain());
    }

    void Parse(string info)
    {
        parseSuccess = false;

        string[] parsedInfo = info.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

        // Exactly two space-separated tokens are allowed. Extra or missing tokens throw instead of
        // being ignored.
        if (parsedInfo.Length != 2)
            throw new InvalidOperationException("Incorrect length of spawner info from config: " + info);

        string creatureStr = parsedInfo[0];
        string spawnDelay = parsedInfo[1];

        if (!CreatureTemplate.ParseUnit(creatureStr, out creature, true))    
            throw new InvalidOperationException(string.Format("Can not parse {0} as creature", creatureStr));     

        if (!float.TryParse(spawnDelay, out delayBetweenSpawn))
            throw new InvalidOperationException(string.Format("Failed to parse {0} as spawner delay time. Info: {1}", spawnDelay, info));

        parseSuccess = true;
    }

    IEnumerator CoMain()
    {
        while (true)
        {
            // The timer restarts after each spawn, so a delay of 5 spawns at roughly 5, 10 and 15
            // seconds of fixed time.
            var endTime = Time.fixedTime + delayBetweenSpawn;
            while (Time.fixedTime < endTime)
                yield return WaitFor.FixedUpdate;

            GameController.Instance.ZombieSpawner.SpawnFromRoad(creature);
        }
    }
}
