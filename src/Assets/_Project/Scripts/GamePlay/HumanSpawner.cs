/*
 * Spawns the human team's units from the battle bus door. In normal missions it plays a deck
 * through CoMain; when a PvP wave is supplied, each activation queues every unit of that wave once
 * and then waits until the spawner is stopped. Units can also be bought directly, with their cost
 * deducted from the WaterManager, either as door spawns or as action prefabs placed in the world.
 * Instance holds the most recently awoken spawner.
 */
using System.Collections;
using UnityEngine;
using GameLogic;

public class HumanSpawner : CarsDoorSpawner<BattleBus>
{
    public static HumanSpawner Instance { get; private set; }

    [SerializeField]
    private AudioSource doorAudioSource;

    private PVPSpawnWave SpawnWave { get; set; }

    public override float XPosUnderShooterFire
    {
        get { return -185f; }
    }

    public WaterManager WaterManager { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void InitHumanSpawner(UnitTeam team, BattleBus bus, WaterManager waterManager, PVPSpawnWave spawnWave = null)
    {
        WaterManager = waterManager;
        // SpawnWave must be set before InitDoorSpawner, because that call starts the state
        // coroutine that checks it.
        SpawnWave = spawnWave;

        InitDoorSpawner(team, bus);
    }

    protected override void StartStateControlCoroutine()
    {
        if (SpawnWave != null)
        {
            StartCoroutine(CoPvP());
        }
        else
        {
            StartCoroutine(CoMain());
        }
    }

    private IEnumerator CoPvP()
    {
        while (true)
        {
            while (State == SpawnerState.Stopped)
            {
                yield return new WaitForFixedUpdate();
            }

            State = SpawnerState.Active;
            var loop = CoPvPLoop();
            while (loop.MoveNext())
            {
                yield return loop.Current;
            }

            // Keeps the one-time queueing from repeating until a Stop and a later Restart.
            while (State == SpawnerState.Active)
            {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    private IEnumerator CoPvPLoop()
    {
        if (State != SpawnerState.Active)
        {
            yield break;
        }

        foreach (var unit in SpawnWave.Units)
        {
            AutoSpawn(unit);
        }
    }

    protected override void SubscribeOnDoorAnimationEvent()
    {
        CarController.Door.OnAnimationEvent += DoorEvent;
    }

    private void DoorEvent(RepaintableAnimation door)
    {
        SoundManager.Instance.PlayBusDoors(doorAudioSource, false);
        DoorTriggered();
    }

    protected override bool IsDoorClipEnded()
    {
        return CarController.Door.Ended;
    }

    protected override void PlayDoorAnimator()
    {
        CarController.Door.Restart();
        SoundManager.Instance.PlayBusDoors(doorAudioSource, true);
    }

    protected override void ResetDoorAnimator()
    {
        CarController.Door.Reset();
    }

    protected override Vector2 GetDoorSpawnXZ()
    {
        int lookDirection = GetLookDirection();

        // Example: a left-team door at x=100 gives X between 87 and 117; a right-team door gives X
        // between 113 and 83, with Z between 52 and 64 in both cases.
        float startX = CarController.Door.transform.position.x - 13 * lookDirection;
        float posX = Random.Range(startX, startX + 30 * lookDirection);

        float posZ = Random.Range(52f, 64f);

        return new Vector2(posX, posZ);
    }

    private void SpendResources(CreatureTemplate.CreatureType unitId)
    {
        WaterManager.SpendResources(UnitsManager.Instance.GetUnitCost(unitId));
    }

    /// <summary>
    /// Payment happens immediately, even though the unit only appears once the door opens.
    /// </summary>
    public void SpawnFromDoorAndPay(CreatureTemplate.CreatureType unitId)
    {
        SpendResources(unitId);
        AutoSpawn(unitId);
    }

    public void SpawnAction(CreatureTemplate.CreatureType unitId, Vector3 pos)
    {
        SpendResources(unitId);
        // The creature type's name selects the action prefab and also names the new instance.
        var actionName = unitId.ToString();
        var prefab = GameController.Instance.HolderActionDrops.GetPrefab(actionName);
        var action = Instantiate(prefab, pos, Quaternion.identity);
        action.name = actionName;
    }
}
