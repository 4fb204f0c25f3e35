/*
 * Zombie spawner tied to a bandit truck. Bandit units from the wave deck go to a door spawner on
 * the truck. Other units take the normal spawn path, with their depth clamped to the truck's safe
 * Z. Initialization starts the waves but leaves the spawner frozen on the first card with the door
 * locked. ActivateSpawner releases both, and every wave restart locks them again.
 */
using UnityEngine;

public class BanditSpawner : ZombieSpawner
{
    private const float DistanceBetweenBumperAndSpawner = 120f;

    [SerializeField] private BanditTruckSpawner truckSpawner;

    private BanditTruckController Truck { get; set; }

    public override float XPosUnderShooterFire
    {
        // The fire line sits a fixed 120 units before the truck spawner, e.g. a truck spawner at
        // x=500 gives 380.
        get { return truckSpawner.XPosUnderShooterFire - DistanceBetweenBumperAndSpawner; }
    }

    public void InitBanditSpawner(UnitTeam team, BanditTruckController truck)
    {
        truckSpawner.InitDoorSpawner(team, truck);
        // The truck spawner is set up first, because RequestSpawn and Activate both rely on it.
        InitZombieSpawner(team, transform, true);
        Truck = truck;
        FreezeOnFirstCard = true;
        MissionInfo missionInfo = GameController.Settings.Mission;
        BeginSpawn(missionInfo.ZombieStartWave, missionInfo.SpawnUnderTheRoad,
            missionInfo.ZombieMainWave, missionInfo.ZombieFinalWave, missionInfo.MissionTimeSeconds);
        DeactivateSpawner();

        // Unsubscribed in OnDestroy.
        WaveRestarting += OnWaveRestarting;
    }

    protected override void RequestSpawn(CreatureTemplate.CreatureType visualType, float startXPos, float posZ,
        int spawnLookDirectionX,
        Color overrideColor,
        CreatureTemplate.CreatureType resurrectFrom = CreatureTemplate.CreatureType.None,
        int resurrectCounter = 0, bool fromStartWave = false, bool fromFinalWave = false)
    {
        if (UnitsManager.IsBandit(visualType))
        {
            truckSpawner.AutoSpawn(visualType);
            return;
        }
        // Non-bandit units may not appear deeper than the truck's safe Z. A larger posZ is cut
        // down to that value.
        var roofPosZ = Truck.GetSafePositionZ();
        if (posZ > roofPosZ)
            posZ = roofPosZ;
        base.RequestSpawn(visualType, startXPos, posZ, spawnLookDirectionX, overrideColor, resurrectFrom, resurrectCounter,
            fromStartWave, fromFinalWave);
    }

    public void ActivateSpawner()
    {
        FreezeOnFirstCard = false;
        if (!truckSpawner.DoorActive)
            truckSpawner.Activate();
    }

    private void OnWaveRestarting()
    {
        DeactivateSpawner();
    }

    public void DeactivateSpawner()
    {
        FreezeOnFirstCard = true;
        truckSpawner.LockDoorNow();
    }

    private void OnDestroy()
    {
        WaveRestarting -= OnWaveRestarting;
    }
}
