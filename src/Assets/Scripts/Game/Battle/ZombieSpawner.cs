/*
 * Places the zombie team's units on the road. Config strings supply extra random zombies, the
 * start wave and the spawn density. BeginSpawn parses the density pairs, initialises the waves and
 * spawns the start wave. It then sizes the next unit group and prepares a band of Z positions for
 * it, and starts the main coroutine. ActionOnDelay redoes the group sizing after each delay. The
 * public spawn methods fix a position and facing and send it through the virtual RequestSpawn,
 * which forwards to SpawnUnit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZombieSpawner : Spawner
{
    /// <summary>
    /// X bounds of the random range for start-wave units other than the boss.
    /// </summary>
    private const float StartGroupSpawnMinX = 82f;
    private const float StartGroupSpawneMaxX = 360f;
    /// <summary>
    /// Gap kept in front of the zombie base's X when a unit is placed near it.
    /// </summary>
    private const float OffsetFromZombieBarricade = 30f;

    private SkeletonSpawner skeletonSpawner;
    private int currentGroupCount;
    private bool isBoomerInGroup;
    private bool startWaveCancelled;
    /// <summary>
    /// Z positions prepared for the current group; GetRandomZ with useGroups removes one per call,
    /// so each is handed out at most once until PrepareGroupPositions refills the list.
    /// </summary>
    private List<float> currentGroupPositions = new List<float>();
    private List<Pair<int, int>> densityPairs; // Elem1 - probability; Elem2 - Gap from road
    private Transform baseTransform;
    /// <summary>
    /// Percentage of the road's Z width that a group's band covers; 100 is the whole road.
    /// </summary>
    private int currentSpawnDensity = 100;

    public bool IsSpawning { get; private set; }

    public float StartX { get; private set; }
	public float StartTime { get; private set; }

    public override float XPosUnderShooterFire
    {
        // Ten units from the base toward the field: for the Right team 10 is subtracted, so a base
        // at x=300 gives 290.
        get { return baseTransform.position.x + 10 * (Team == UnitTeam.Right ? -1 : 1); }
    }

    private void Awake()
    {
        skeletonSpawner = GetComponent<SkeletonSpawner>();
    }

    /// <summary>
    /// StartX is only set when baseTransform is not null; otherwise it keeps its previous value.
    /// </summary>
    public void InitZombieSpawner(UnitTeam team, Transform baseTransform, bool allowSpawnRandomZombies)
    {
        Init(team);

        this.baseTransform = baseTransform;
        if (baseTransform != null)
        {
            // For example, a base at x=100 gives StartX 349.
            StartX = baseTransform.position.x + 249f;
        }

        if (allowSpawnRandomZombies)
        {
            SpawnRandomZombies();
        }
    }

    /// <summary>
    /// The config holds entries separated by ';', each with four space-separated tokens: type,
    /// chance, X percent and Z percent.
    /// </summary>
    private void SpawnRandomZombies()
    {
        // Avoid Boomers in tutorial because they can eliminate huge number of barriers and other tutorial things
        if (TutorialManager.IsTutorialMission)
            return;

        // Freehugs are too powerful for missions with huge number of Runners & Runners-ar (spawn one Freehug)
        // Those missions does not have control of Active Zonbies but control number & time of spawn Freehugs
        if (MissionsStorage.Instance.IsMissionWithGuaranteedBusDamage(GameController.Settings.Mission))
            return;

        // Spawn random zombies
        string[] parts = BattleParams.Instance.RandomSpawnZombies.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts)
        {
            var tokens = part.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != 4)
            {
                throw new Exception("Invalid random zombies config value (need 4 tokens): " + part);
            }

            CreatureTemplate.CreatureType zombieType;
            if (!CreatureTemplate.ParseUnit(tokens[0], out zombieType, true))
            {
                throw new Exception("Failed to parse random zombie from config: " + tokens[0]);
            }

            // This returns rather than skipping, so a freehugs entry while set 1 is active also
            // stops every entry after it.
            if (zombieType == CreatureTemplate.CreatureType.z_freehugs && SetManager.Instance.ActiveSet == 1)
            {
                return;
            }

            var spawnChance = Convert.ToSingle(tokens[1]);
            var xPos = Convert.ToSingle(tokens[2]);
            var zPos = Convert.ToSingle(tokens[3]);

            // The integer Range yields 0 to 99, so a chance of 25 wins on 25 of 100 rolls, and a
            // chance of 100 or more always spawns.
            if (UnityEngine.Random.Range(0, 100) < spawnChance)
            {
                // The X percent maps linearly from -197 to the right team's base: with the base at
                // 303 and X percent 50, this gives -197 + 500 * 0.5 = 53. Z maps the same way
                // across the road.
                var xWorld = -197 + Mathf.Abs(GameController.Instance.RightTeam.Base.XZ.x - -197) * xPos / 100;
                var zWorld = GameController.RoadMinZ + Mathf.Abs(GameController.RoadMaxZ - GameController.RoadMinZ) * zPos / 100;
                GameController.Instance.ZombieSpawner.SpawnUnit(zombieType, xWorld, zWorld, -1, Colors.DefaultUnitColor);
            }
        }
    }

    public void BeginSpawn()
    {
        // This guard stops a second call from reinitialising the waves and starting a second
        // CoMain.
        if (IsSpawning)
            return;
        
        IsSpawning = true;
        
        var mission = GameController.Settings.Mission;

		StartTime = Time.fixedTime;

        // CheckGroupParams indexes densityPairs, so the pairs must be built first.
        PrepareDensityPairs();

        // A start group from the battle params replaces the mission's waves, and in that case no
        // start wave is spawned.
        if (! string.IsNullOrEmpty(BattleParams.Instance.ZombieStartGroup))
        {
            InitWaves(BattleParams.Instance.ZombieStartGroup, -1, null);
        }
        else
        {
            InitWaves(mission.ZombieMainWave, mission.MissionTimeSeconds, mission.ZombieFinalWave);

            // CancelStartWave only has an effect if it is called before this point.
            if (! startWaveCancelled)
            {
                // Miscellaneous zombies, spawn at the begining of the wave
                var startWave = ParseDeckFromString(mission.ZombieStartWave);
                SpawnStartWave(startWave);
            }
        }

        if (! string.IsNullOrEmpty(mission.SpawnUnderTheRoad))
        {
            skeletonSpawner.Init(mission.SpawnUnderTheRoad);
        }

        // CheckGroupParams reads CurrentWave, so it must run after InitWaves has filled it.
        CheckGroupParams();
        PrepareGroupPositions();

        State = SpawnerState.Starting;
        StartCoroutine(CoMain());
    }

    /// <summary>
    /// After each delay, this sizes the next run of units and draws new positions for it.
    /// </summary>
    public override void ActionOnDelay()
    {
        CheckGroupParams();
        PrepareGroupPositions();
    }

    public void CancelStartWave()
    {
        startWaveCancelled = true;
    }

    public override void AutoSpawn(CreatureTemplate.CreatureType type)
    {
        RequestSpawn(type, StartX, GetRandomZ(), 1, Colors.DefaultUnitColor);
    }

    /// <summary>
    /// This is a virtual hook; the base version passes every argument to SpawnUnit unchanged.
    /// </summary>
    protected virtual void RequestSpawn(CreatureTemplate.CreatureType visualType, float startXPos, float posZ,
        int spawnLookDirectionX, Color overrideColor,
        CommonUnitBehaviour.ResurrectType resurrectType = CommonUnitBehaviour.ResurrectType.None, int resurrectCounter = 0,
        bool fromStartWave = false)
    {
        SpawnUnit(visualType, startXPos, posZ, spawnLookDirectionX, overrideColor, resurrectType, resurrectCounter, fromStartWave);
    }

    private void SpawnStartWave(List<DeckItem> startWave)
    {
        if (startWave == null)
            return;

        const float startOffsetX = 4;

        foreach (var zombie in startWave)
        {
            var startXPos = UnityEngine.Random.Range(StartGroupSpawnMinX, StartGroupSpawneMaxX);
            var posZ = GetRandomZ();
            // The boss stands in front of the base at the road's centre, shifted 4 in Z; a road
            // from 0 to 40 gives z = 24.
            if (zombie.CreatureType == CreatureTemplate.CreatureType.z_boss)
            {
                startXPos = GameController.Instance.ZombieBase.transform.position.x - OffsetFromZombieBarricade;
                posZ = (GameController.RoadMaxZ + GameController.RoadMinZ) / 2 + startOffsetX;
            }

			RequestSpawn(zombie.CreatureType, startXPos, posZ, 1, Colors.DefaultUnitColor, fromStartWave: true);
        }
    }

    public void SpawnOneUnit(CreatureTemplate.CreatureType type)
    {
        RequestSpawn(type, StartX, GetRandomZ(), 1, Colors.DefaultUnitColor);
    }

    /// <summary>
    /// The position is clamped onto the road: Z within the road, and X between -191 and the base
    /// minus 30. With the base at 300, x = 400 becomes 270.
    /// </summary>
    public void SpawnUnitOnRoad(CreatureTemplate.CreatureType type, float x, float z)
    {
        float minZ = GameController.RoadMinZ;
        float maxZ = GameController.RoadMaxZ;

        z = Mathf.Clamp(z, minZ, maxZ);

        float minX = -191f;
        float zombieBaseX = GameController.Instance.ZombieBase.transform.position.x;
        float maxX = zombieBaseX - OffsetFromZombieBarricade;

        x = Mathf.Clamp(x, minX, maxX);

        RequestSpawn(type, x, z, Team == UnitTeam.Right ? -1 : 1, Colors.DefaultUnitColor, resurrectType: CommonUnitBehaviour.ResurrectType.Special);
    }

    /// <summary>
    /// This does nothing once the spawner is stopped. Otherwise X is drawn from the midpoint
    /// between -197 and the base up to the base minus 30; a base at 303 gives a range of 53 to 273.
    /// </summary>
    public void SpawnFromRoad(CreatureTemplate.CreatureType creature)
    {
        if (State == SpawnerState.Stopped)
        {
            return;
        }

        var posZ = GetRandomZ();
        float zombieBaseX = GameController.Instance.ZombieBase.transform.position.x;

        float minX = (zombieBaseX + -197) / 2f;
        float maxX = zombieBaseX - OffsetFromZombieBarricade;
        var startXPos = UnityEngine.Random.Range(minX, maxX);

        RequestSpawn(creature, startXPos, posZ, Team == UnitTeam.Right ? -1 : 1, Colors.DefaultUnitColor,
            resurrectType: CommonUnitBehaviour.ResurrectType.Special);
    }

    /// <summary>
    /// With useGroups and positions left, this takes a random stored position and jitters it by ±4.
    /// Otherwise it returns a uniform Z across the road.
    /// </summary>
    private float GetRandomZ(bool useGroups = false)
    {
        if (useGroups && currentGroupPositions.Count > 0)
        {
            var index = UnityEngine.Random.Range(0, currentGroupPositions.Count);
            var pos = currentGroupPositions[index];
            currentGroupPositions.RemoveAt(index);

            var groupExplosionHalfSpread = 4f;
            return pos + UnityEngine.Random.Range(-groupExplosionHalfSpread, groupExplosionHalfSpread);
        }

        var minZ = GameController.RoadMinZ;
        var maxZ = GameController.RoadMaxZ;
        return UnityEngine.Random.Range(minZ, maxZ);
    }

    private void CheckGroupParams()
    {
        // Choose spawn density first
        currentSpawnDensity = DropManager.GenerateDrop(
            densityPairs.Count,
            choice => densityPairs[choice].Elem2,
            choice => densityPairs[choice].Elem1
            );

        isBoomerInGroup = false;
        currentGroupCount = 0;

        // first, find a valid deck unit.
        var cursor = CurrentCardIndex;
        // This skips Delay items from CurrentCardIndex, wrapping at the end; the wave needs at
        // least one non-Delay item for the loop to stop.
        while(CurrentWave[cursor].Type == DeckItem.ItemType.Delay)
        {
            cursor++;
            if (cursor >= CurrentWave.Count)
                cursor = 0;
        }

        // now, count units.
        while (true)
        {
            var deckItem = CurrentWave[cursor];
            if (deckItem.Type == DeckItem.ItemType.Delay)
                break;

            if (deckItem.CreatureType == CreatureTemplate.CreatureType.z_boomer)
                isBoomerInGroup = true;

            currentGroupCount++;
            cursor++;
            if (cursor >= CurrentWave.Count)
                cursor = 0;
        }
    }

    private void PrepareGroupPositions()
    {
        // One percent of the road width: a road from -20 to 20 gives 0.4, so a density of 50 gives
        // a band 20 wide.
        var roadAreaLength = Mathf.Abs(GameController.RoadMaxZ - GameController.RoadMinZ) / 100f;
        var spawnAreaLength = roadAreaLength * currentSpawnDensity;

        var minY = 0f;
        // Boomer groups are centred on the road, giving -10 to 10 in the example above. Other
        // groups start at a random Z chosen so the band ends within the road.
        if (isBoomerInGroup)
        {
            minY = GameController.RoadMinZ + (GameController.RoadMaxZ - GameController.RoadMinZ) / 2 - spawnAreaLength / 2;
        }
        else
        {
            minY = UnityEngine.Random.Range(GameController.RoadMinZ, GameController.RoadMaxZ - spawnAreaLength);
        }

        var maxY = minY + spawnAreaLength;

        currentGroupPositions.Clear();
        // One position is added per unit counted by CheckGroupParams.
        for (var i = 0; i < currentGroupCount; i++)
        {
            currentGroupPositions.Add(UnityEngine.Random.Range(minY, maxY));
        }
    }

    private void PrepareDensityPairs()
    {
        // Battle params has the most priority
        if (! string.IsNullOrEmpty(BattleParams.Instance.ZombieSpawnDensity))
        {
            ParseDensityPairs(BattleParams.Instance.ZombieSpawnDensity);
            return;
        }

        // Missions params has the least priority
        if (GameController.Settings.Mission != null && ParseDensityPairs(GameController.Settings.Mission.ZombieSpawnDensity))
        {
            return;
        }

        // if all other params are empty - use default one
        densityPairs = new List<Pair<int, int>>
        {
            new Pair<int, int>(100, 100) // default density param pair (100% probability, 100% gap from road)
        };
    }

    /// <summary>
    /// The string holds "gap probability" pairs and needs an even count of at least 2 tokens: "100
    /// 70 50 30" gives the pairs (70,100) and (30,50), with probability in Elem1.
    /// </summary>
    private bool ParseDensityPairs(string unparsedStr)
    {
        var tokens = unparsedStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        var tokensLength = tokens.Length;

        if (tokensLength <= 1 || tokensLength % 2 != 0)
        {
            Debug.LogError("ZombieSpawnDensity has incorrect length");
            return false;
        }

        // The token count now becomes the number of pairs.
        tokensLength /= 2;

        densityPairs = new List<Pair<int, int>>(tokensLength);
        var tokenId = 0;
        for (var i = 0; i < tokensLength; ++i)
        {
            densityPairs.Add(new Pair<int, int>(
                Convert.ToInt32(tokens[tokenId + 1]), // probability is the second element in unparsed str
                Convert.ToInt32(tokens[tokenId]) // gap from road is the first element in unparsed str
                ));

            tokenId += 2;
        }

        return true;
    }
}
