/*
 * Door spawners queue creature cards from AutoSpawn and release them through a car door. One
 * coroutine waits until the door is active and the queue has units, plays the door animation, and
 * waits for the clip to end. Each animation event the subclass subscribes to calls DoorTriggered,
 * which dequeues one unit and spawns it at the door. InitDoorSpawner must run before anything
 * else, because it creates the queue and starts both coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subclasses supply the door animation, its end check, the event subscription, the spawn position
/// and which state coroutine to start.
/// </summary>
public abstract class CarsDoorSpawner<CarControllerClass> : Spawner where CarControllerClass : CommonCar
{
    public CarControllerClass CarController { get; private set; }

    protected Queue<CreatureTemplate.CreatureType> SpawnQueue { get; private set; }
    public bool DoorActive { get; protected set; }

    public void InitDoorSpawner(UnitTeam team, CarControllerClass carController)
    {
        Init(team);
        CarController = carController;
        SpawnQueue = new Queue<CreatureTemplate.CreatureType>();
        DoorActive = false;

        // The queue coroutine runs independently of the wave coroutine and keeps running while the
        // spawner is stopped.
        StartCoroutine(SpawningFromDoorQueue());
        StartStateControlCoroutine();
        SubscribeOnDoorAnimationEvent();
    }

    private IEnumerator SpawningFromDoorQueue()
    {
        while (true)
        {
            // With the door locked, queued units wait rather than being dropped.
            while (!DoorActive || SpawnQueue.Count < 1)
            {
                yield return new WaitForFixedUpdate();
            }

            PlayDoorAnimator();

            do
            {
                yield return new WaitForFixedUpdate();
            }
            while (!IsDoorClipEnded());
        }
    }

    /// <summary>
    /// Clears the queue before moving to Starting, so units from the previous run are not released.
    /// </summary>
    public override void Restart()
    {
        Stop();
        base.Restart();
    }

    public override void Stop()
    {
        base.Stop();
        SpawnQueue.Clear();
    }

    protected abstract void ResetDoorAnimator();

    protected abstract void PlayDoorAnimator();

    protected abstract bool IsDoorClipEnded();

    protected abstract void SubscribeOnDoorAnimationEvent();

    protected abstract void StartStateControlCoroutine();

    protected void DoorTriggered()
    {
        // A trigger that arrives while the door is locked or the queue is empty does nothing.
        if (DoorActive && SpawnQueue.Count > 0)
        {
            var unit = SpawnQueue.Dequeue();
            SpawnFromDoor(unit);
        }
    }

    protected virtual void SpawnFromDoor(CreatureTemplate.CreatureType unit)
    {
        var xz = GetDoorSpawnXZ();
        SpawnUnit(unit, xz.x, xz.y, GetLookDirection(), Colors.DefaultUnitColor, CommonUnitBehaviour.ResurrectType.None);
    }

    protected abstract Vector2 GetDoorSpawnXZ();

    protected int GetLookDirection()
    {
        // Left-team units face +1 on X, and every other team faces -1.
        return Team == UnitTeam.Left ? 1 : -1;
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

    /// <summary>
    /// Only queues the unit; it appears later, when a door animation event fires.
    /// </summary>
    public override void AutoSpawn(CreatureTemplate.CreatureType unit)
    {
        SpawnQueue.Enqueue(unit);
    }
}
