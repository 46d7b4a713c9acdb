/*
 * The bandit spawner plays its deck only in bursts: each wave stays frozen on its first card until
 * ActivateSpawner is called, and it freezes again with the truck door locked whenever the wave
 * wraps. Bandit creatures are routed to the truck's door queue, while other creatures spawn
 * through the base road logic with Z clamped to the truck's safe Z.
 */
using UnityEngine;

public class BanditSpawner : ZombieSpawner
{
    [SerializeField]
    private BanditTruckSpawner truckSpawner;

    [SerializeField]
    private float positionUnderShootFire = 100;

    private BanditTruckController Truck { get; set; }

    public void InitBanditSpawner(UnitTeam team, BanditTruckController truck)
    {
        // The truck spawner must be initialised first, because DeactivateSpawner locks its door.
        truckSpawner.InitDoorSpawner(team, truck);
        InitZombieSpawner(team, transform, true);

        Truck = truck;

        FreezeOnFirstCard = true;
        BeginSpawn();
        // Settings initialization should be after BeginSpawn cause it call Stop method
        DeactivateSpawner();

        WaveRestarting += OnWaveRestarting;
    }

    public override float XPosUnderShooterFire
    {
        get { return positionUnderShootFire; }
    }

    protected override void RequestSpawn(CreatureTemplate.CreatureType visualType, float startXPos, float posZ, int spawnLookDirectionX, Color overrideColor, CommonUnitBehaviour.ResurrectType resurrectType = CommonUnitBehaviour.ResurrectType.None, int resurrectCounter = 0, bool locked = false)
    {
        // Bandits are queued at the truck door and leave through its animation rather than
        // spawning at the given position.
        if (UnitsManager.IsBandit(visualType))
        {
             truckSpawner.AutoSpawn(visualType);
        }
        else
        {
            // Keeps non-bandit units from spawning beyond the Z the truck reports as safe.
            float maxPositionZ = Truck.GetSafePositionZ();
            if (posZ > maxPositionZ)
            {
                posZ = maxPositionZ;
            }

            base.RequestSpawn(visualType, startXPos, posZ, spawnLookDirectionX, overrideColor, resurrectType, resurrectCounter, false);
        }
    }

    /// <summary>
    /// Unfreezes the current wave and opens the door only if it is closed, which avoids the
    /// duplicate-activation warning.
    /// </summary>
    public void ActivateSpawner()
    {
        FreezeOnFirstCard = false;
        if (!truckSpawner.DoorActive)
        {
            truckSpawner.Activate();
        }
    }

    /// <summary>
    /// Runs on every wave wrap, so each new wave waits for another ActivateSpawner call.
    /// </summary>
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
