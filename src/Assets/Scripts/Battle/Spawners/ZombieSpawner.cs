/*
 * Extends Spawner with road placement. BeginSpawn parses the start and under-the-road decks into
 * creature lists and runs CoStartWave for them, while a main wave, if given, goes to the base
 * class through InitWaves and Restart. Every placement goes through RequestSpawn with an x
 * measured from SpawnX along TeamToDir and a z inside the road band. startWaveCoroutine is shared
 * state: it is set while the start wave runs, cleared when it ends or is cancelled, and read by
 * HasPendingUnits. InitZombieSpawner must run first, since it sets the team and spawn point every
 * position is measured from.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Brings a team's units by the waves of its deck: the start wave stands on the road at once, the units under the road dig out,
// then the main wave loops until the final wave. Units come out of the base, or walk in from the far end of the road.
public class ZombieSpawner : Spawner
{
    /// <summary>
    /// Road depth band in world z; ClampRoadZ and RandomRoadZ keep units inside it.
    /// </summary>
    private const float RoadMinZ = 0f;
    private const float RoadMaxZ = 92f;
    private const float RoadEndX = 384f;
    /// <summary>
    /// Length of the base area along x; multiples of it place units in front of the spawn point.
    /// </summary>
    private const float BaseAreaWidth = 100f;
    /// <summary>
    /// Fixed-time seconds between two units digging out of the road.
    /// </summary>
    private const float StartWaveInterval = 0.3f;

    private Transform spawnPoint;
    private bool spawnFromBase;
    private Coroutine startWaveCoroutine;

    public float StartTime { get; private set; }

    public bool IsSpawning
    {
        get { return State == SpawnerState.Active; }
    }

    public bool HasPendingUnits
    {
        // Stays true while start units are still queued, even after the base spawner has stopped.
        get { return startWaveCoroutine != null || !IsStopped; }
    }

    public override float XPosUnderShooterFire
    {
        // One base area ahead of the spawn point; with SpawnX 384 and a TeamToDir of -1 this gives
        // 284.
        get { return SpawnX + TeamToDir(Team) * BaseAreaWidth; }
    }

    private float SpawnX
    {
        get
        {
            // Falls back to the road's far end when no spawn point was given.
            return spawnPoint != null ? spawnPoint.position.x : RoadEndX;
        }
    }

    public static float ClampRoadZ(float z)
    {
        return Mathf.Clamp(z, RoadMinZ, RoadMaxZ);
    }

    public void InitZombieSpawner(UnitTeam team, Transform spawnPoint, bool spawnFromBase)
    {
        Init(team);
        this.spawnPoint = spawnPoint;
        this.spawnFromBase = spawnFromBase;
        StartCoroutine(CoMain());
    }

    public void BeginSpawn(string startWave, string spawnUnderTheRoad, string mainWave, string finalWave = null, int missionTimeSeconds = 0)
    {
        // Fixed time, matching the fixed-time waits of the coroutines.
        StartTime = Time.fixedTime;

        var startUnits = new List<DeckItem>();
        AddCreatures(startUnits, startWave);
        var roadUnits = new List<DeckItem>();
        AddCreatures(roadUnits, spawnUnderTheRoad);
        // Decks that give no creatures start no coroutine, so startWaveCoroutine stays null.
        if (startUnits.Count > 0 || roadUnits.Count > 0)
        {
            startWaveCoroutine = StartCoroutine(CoStartWave(startUnits, roadUnits));
        }

        // Without a main wave the base spawner is neither initialised nor restarted, so only start
        // units come.
        if (!string.IsNullOrEmpty(mainWave))
        {
            InitWaves(mainWave, missionTimeSeconds, finalWave);
            Restart();
        }
    }

    public void CancelStartWave()
    {
        if (startWaveCoroutine != null)
        {
            StopCoroutine(startWaveCoroutine);
            startWaveCoroutine = null;
        }
    }

    public override void Stop()
    {
        base.Stop();
        // Stopping also drops any start units not yet placed.
        CancelStartWave();
    }

    public override void AutoSpawn(CreatureTemplate.CreatureType type, bool fromFinalWave = false)
    {
        // From the base, x gets up to 10 units of jitter either way; walking in, units start
        // exactly at SpawnX.
        float x = spawnFromBase ? SpawnX + Random.Range(-10f, 10f) : SpawnX;
        RequestSpawn(type, x, RandomRoadZ(), TeamToDir(Team), Colors.DefaultUnitColor, CreatureTemplate.CreatureType.None, 0, false, fromFinalWave);
    }

    // Sends at once some units of the wave being spawned.
    public void SpawnHorde(int count)
    {
        if (CurrentWave == null)
        {
            return;
        }

        // Only creature items count; if the wave has none, the loop spawns nothing.
        var creatures = CurrentWave.FindAll(i => i.Type == DeckItem.ItemType.Creature);
        for (int i = 0; i < count && creatures.Count > 0; i++)
        {
            AutoSpawn(creatures[Random.Range(0, creatures.Count)].CreatureType);
        }
    }

    public void SpawnFromRoad(CreatureTemplate.CreatureType type)
    {
        // Lands one to three base widths ahead; with SpawnX 384 and a TeamToDir of -1, between 84
        // and 284.
        float x = SpawnX + TeamToDir(Team) * Random.Range(BaseAreaWidth, 3f * BaseAreaWidth);
        SpawnUnitOnRoad(type, x, RandomRoadZ());
    }

    public void SpawnUnitOnRoad(CreatureTemplate.CreatureType type, float x, float z)
    {
        // Unlike the other paths, the type is also passed as resurrectFrom; z is clamped because
        // callers may pass any depth.
        RequestSpawn(type, x, ClampRoadZ(z), TeamToDir(Team), Colors.DefaultUnitColor, type);
    }

    public GameObject SpawnAction(CreatureTemplate.CreatureType unitId, Vector3 pos, bool skipStartAnimation = false)
    {
        // The enum name is the key for the prefab lookup and also names the instance.
        var row = unitId.ToString();
        GameObject obj = Instantiate(GameController.Instance.HolderActionDrops.GetPrefab(row), pos, Quaternion.identity);
        obj.name = row;

        MedkitBehaviour medKit = obj.GetComponent<MedkitBehaviour>();
        // Only drops with a MedkitBehaviour get the team and animation settings; others are
        // returned as spawned.
        if (medKit != null)
        {
            medKit.TeamForHealing = Team;
            medKit.SkipStartAnimation = skipStartAnimation;
        }

        return obj;
    }

    /// <summary>
    /// Single funnel for every unit placement in this class, virtual so subclasses can intercept
    /// it.
    /// </summary>
    protected virtual void RequestSpawn(CreatureTemplate.CreatureType visualType, float startXPos, float posZ, int spawnLookDirectionX,
        Color overrideColor, CreatureTemplate.CreatureType resurrectFrom = CreatureTemplate.CreatureType.None,
        int resurrectCounter = 0, bool fromStartWave = false, bool fromFinalWave = false)
    {
        SpawnUnit(visualType, startXPos, posZ, spawnLookDirectionX, overrideColor, resurrectFrom, resurrectCounter, fromStartWave, fromFinalWave);
    }

    private static void AddCreatures(List<DeckItem> list, string deck)
    {
        var items = ParseDeckFromString(deck);
        if (items != null)
        {
            list.AddRange(items.FindAll(i => i.Type == DeckItem.ItemType.Creature));
        }
    }

    private static float RandomRoadZ()
    {
        return Random.Range(RoadMinZ, RoadMaxZ);
    }

    private IEnumerator CoStartWave(List<DeckItem> startUnits, List<DeckItem> roadUnits)
    {
        foreach (var item in startUnits)
        {
            // One fixed step passes before each start unit, so they appear one per step.
            yield return WaitFor.FixedUpdate;
            // Half to two and a half base widths ahead, so start units already stand on the road.
            float x = SpawnX + TeamToDir(Team) * Random.Range(BaseAreaWidth * 0.5f, 2.5f * BaseAreaWidth);
            RequestSpawn(item.CreatureType, x, RandomRoadZ(), TeamToDir(Team), Colors.DefaultUnitColor,
                CreatureTemplate.CreatureType.None, 0, true);
        }

        foreach (var item in roadUnits)
        {
            // With three road units they dig out about 0.3, 0.6 and 0.9 seconds after the start
            // units.
            float endTime = Time.fixedTime + StartWaveInterval;
            while (Time.fixedTime < endTime)
            {
                yield return WaitFor.FixedUpdate;
            }

            SpawnFromRoad(item.CreatureType);
        }

        // Cleared so HasPendingUnits can turn false once every queued unit is out.
        startWaveCoroutine = null;
    }
}
