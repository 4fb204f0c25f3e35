/*
 * Generic spawner that releases units through a vehicle door. AutoSpawn only queues a creature
 * type. A looping coroutine waits until the door is active and the queue holds something, then
 * plays the door animation and waits for the clip to end. The unit itself leaves in DoorTriggered,
 * which subclasses call from the door's event, so each door event releases at most one unit.
 * InitDoorSpawner must run before Stop, AutoSpawn or Restart, since it creates the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class CarsDoorSpawner<TCarControllerClass> : Spawner where TCarControllerClass : CommonCar
{
    public TCarControllerClass CarController { get; private set; }

    protected Queue<CreatureTemplate.CreatureType> SpawnQueue { get; private set; }

    public bool DoorActive { get; protected set; }

    public void InitDoorSpawner(UnitTeam team, TCarControllerClass carController)
    {
        Init(team);
        CarController = carController;
        SpawnQueue = new Queue<CreatureTemplate.CreatureType>();
        DoorActive = false;
        // Both coroutines and the door subscription start here, so each call adds another set.
        StartCoroutine(SpawningFromDoorQueue());
        StartStateControlCoroutine();
        SubscribeOnDoorAnimationEvent();
    }

    private IEnumerator SpawningFromDoorQueue()
    {
        while (true)
        {
            // Polls every fixed step while the door is locked or nothing is queued.
            while (!DoorActive || SpawnQueue.Count < 1)
                yield return WaitFor.FixedUpdate;

            PlayDoorAnimator();
            // The door cycle repeats while units stay queued, so a unit waits until an event fires
            // during a later cycle.
            do
            {
                yield return WaitFor.FixedUpdate;
            } while (!IsDoorClipEnded());
        }
        // ReSharper disable once IteratorNeverReturns
    }

    public override void Restart()
    {
        // Stop clears the queue, so units queued before a restart are dropped.
        Stop();
        base.Restart();
    }

    public override void Stop()
    {
        base.Stop();
        SpawnQueue.Clear();
    }

    protected void DoorTriggered()
    {
        // Does nothing when the door is locked or the queue is empty, so a door event that comes
        // late spawns nothing.
        if (DoorActive && SpawnQueue.Count > 0)
        {
            var spawnUnit = SpawnQueue.Dequeue();
            SpawnFromDoor(spawnUnit);
        }
    }

    protected virtual void SpawnFromDoor(CreatureTemplate.CreatureType unit)
    {
        var spawnXZ = GetDoorSpawnXZ();
        SpawnUnit(unit, spawnXZ.x, spawnXZ.y, GetLookDirection(), Colors.DefaultUnitColor);
    }


    protected int GetLookDirection()
    {
        // Left team looks +1 and every other team -1.
        return Team == UnitTeam.Left ? 1 : -1; //пускай трупы смотрят в сторону вагона
    }

    public void Activate()
    {
        if (DoorActive)
        {
            Debug.LogWarning("DoorSpawner already activated");
            return;
        }
        DoorActive = true;
    }

    public virtual void LockDoorNow()
    {
        DoorActive = false;
    }

    public override void AutoSpawn(CreatureTemplate.CreatureType unit, bool fromFinalWave = false)
    {
        SpawnQueue.Enqueue(unit);
    }

    protected abstract void ResetDoorAnimator();
    protected abstract void PlayDoorAnimator();
    protected abstract bool IsDoorClipEnded();
    protected abstract void SubscribeOnDoorAnimationEvent();
    protected abstract void StartStateControlCoroutine();
    protected abstract Vector2 GetDoorSpawnXZ();
}
