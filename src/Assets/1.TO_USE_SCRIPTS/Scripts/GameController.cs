/*
 * Runs a single battle scene from setup to exit. Awake fixes the time settings, asset loaders and
 * unit register, then reads the static Settings to build teams. In campaign that means the
 * player's bus against a barricade or a bandit truck, plus the per-battle managers. In every other
 * mode it means two buses and a neutral zombie spawner. When either base is destroyed, BattleState
 * is set once and a coroutine polls the explosion and loot flags until it can show the result
 * menu. Pause and speed both drive Time.timeScale, leaving the battle goes through ExitFromBattle,
 * and OnDestroy disposes the managers and clears Instance.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;


public class GameController : SceneController
{
    /// <summary>
    /// Static options that Awake and Start read, so they must be filled in before the battle scene
    /// loads. Start and InitLeafManager read Mission in every mode, not only in campaign.
    /// </summary>
    public class GameControllerSettings
    {
        public Mode Mode { get; set; }
        public MissionInfo Mission { get; set; }
    }


    /// <summary>
    /// The state leaves InProgress at most once, when the first base is destroyed, and the scene
    /// never sets it back.
    /// </summary>
    public enum BattleStateEnum
    {
        InProgress,
        LeftTeamWon,
        RightTeamWon
    }

	
	public enum Mode
	{
		None,
		Campaign,
		PvP,
	}


    /// <summary>
    /// Groups what one side owns. Base is null for the neutral team, and WaterManager is null for
    /// the campaign right team.
    /// </summary>
    public class TeamContent
    {
        public TeamContent(UnitTeam team, Spawner spawner, CommonBaseBehaviour @base, WaterManager waterManager)
        {
            Team = team;
            Spawner = spawner;
            Base = @base;
			WaterManager = waterManager;
		}


        public UnitTeam Team { get; private set; }
        public Spawner Spawner { get; private set; }
        public CommonBaseBehaviour Base { get; private set; }
        public WaterManager WaterManager { get; private set; }
    }


    #region Constants

    public const float MaxBattleSpeed = 100f;
    public const float DefaultMeleeTargetingRadius = 20;

    /// <summary>
    /// Because the field is static, it outlives each battle scene and is shared by every
    /// GameController instance through Settings.
    /// </summary>
    private static GameControllerSettings settings = new GameControllerSettings();

    public static readonly float RoadMinZ = 0;
    public static readonly float RoadMaxZ = 92;
    /// <summary>
    /// With the bounds shown, this works out to (0 + 92) / 2 = 46.
    /// </summary>
    public static readonly float RoadMiddleZ = (RoadMinZ + RoadMaxZ) / 2;
    /// <summary>
    /// This value is the depth of the StackedEffects zone, and it also divides the per-10-seconds
    /// water gain settings. A setting of 5, for example, gives a WaterManager rate of 0.5.
    /// </summary>
    private const float StackEffectsZoneSize = 10;
    /// <summary>
    /// The capacity passed to OffsetsStack.Init when StackedEffects is first built.
    /// </summary>
    private const int StackEffectsCapacity = 1000;
    #endregion


    #region Fields

    [SerializeField]
    private Camera cameraScroller;
    [SerializeField]
    private Camera cameraHUD;
    [SerializeField]
    private ScrollBattle scroller;
    [SerializeField]
    private LeafManager leafManager;
    [SerializeField]
    private CameraController cameraController;
    [SerializeField]
    private BattleEffects battleEffects;
    [SerializeField]
    private Bullet bulletPrefab;
    [SerializeField]
    private Explosions explosions;
    [SerializeField]
    private BattleLoot battleLoot;
    [SerializeField]
    private BattleBus busPrefab;
    [SerializeField]
    private BarricadeBehaviour barricadeBehaviourPrefab;
    [SerializeField]
    private TutorialManager tutorialManager;
    [SerializeField]
    private ZombieSpawner zombieSpawnerPrefab;
    [SerializeField]
    private BackgroundManager backgroundManager;
    [SerializeField]
    private BattleFadeController fadeController;
    [SerializeField]
    private DebugManager debugManager;
    [SerializeField]
    private Transform bloodHolder;
    [SerializeField]
    private ScreenGlow screenGlow;
    [SerializeField]
    private Transform effectsParent;
    [SerializeField]
    private BuffPanel_v2 buffPanel;
    [SerializeField]
    private PrefabsHolder holderActionDrops;
    [SerializeField]
    private ZombiepediaCamera zombiepediaCameraPrefab;
    [SerializeField]
    private NewUnitBattleButton newUnitBattleButtonPrefab;
    [SerializeField]
    private SittingCrowsPlace crowsPlacePrefab;
    [SerializeField]
    private AoeStorage_Templates aoeTemplatesPrefab;
    [SerializeField]
    private SpecificMissionManager specificMissionManagerPrefab;
    [SerializeField]
    private CanvasHudBattle canvasHudBattle;
    [SerializeField]
    private BattleUnit battleUnitPrefab;
    [SerializeField]
    private DisplacementShader displacementShader;

    /// <summary>
    /// Set from Time.fixedTime in Start. BattleDuration measures from this point.
    /// </summary>
    private float battleStartTime;
    /// <summary>
    /// The left and right base flags are set by the bases' ExplosionsFinished events and polled by
    /// the end-of-battle coroutines.
    /// </summary>
    private bool leftBaseExplosionsFinished;
    private bool rightBaseExplosionsFinished;
    /// <summary>
    /// Set by VictoryLootPresenter.Finished. Only CoHumansWonScenario waits on this flag.
    /// </summary>
    private bool victoryLootPresenterFinished;
    private Transform decalsRoot;
    /// <summary>
    /// The chosen speed is kept apart from Time.timeScale so that unpausing can restore it.
    /// </summary>
    private float battleSpeed = 1;
    private ZombiepediaCamera zombiepediaCameraInstance;
    private NewUnitBattleButton newUnitBattleButtonInstance;
    private AoeStorage_Templates aoeTemplates;
    /// <summary>
    /// Created on the first read of StackedEffects.
    /// </summary>
    private OffsetsStack timeOrderEffectsParent;


    /// <summary>
    /// Every event starts with an empty handler, so it can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event Action<float> BattleSpeedChanged = _ => { };

    public event Action BattleEnded = () => { };

    public event Action BattlePausedChanged = () => { };

    public event Action FixedUpdateEvent = () => { };

    public event Action ExitProcessBegin = () => { };

    #endregion


    #region Properties

    /// <summary>
    /// Assigned in Awake and set back to null in OnDestroy.
    /// </summary>
    public static GameController Instance { get; private set; }

    public static GameControllerSettings Settings
    {
        get { return settings; }
    }

    public Camera CameraScroller
    {
        get { return cameraScroller; }
    }

    public Camera CameraHUD
    {
        get { return cameraHUD; }
    }


    public ScrollBattle Scroller
    {
        get { return scroller; }
    }

    public LeafManager LeafManager
    {
        get { return leafManager; }
    }

    public CameraController CameraController
    {
        get { return cameraController; }
    }

    public BattleEffects BattleEffects
    {
        get { return battleEffects; }
    }

    public Bullet Bullet
    {
        get { return bulletPrefab; }
    }

    public Explosions Explosions
    {
        get { return explosions; }
    }

    public BattleLoot BattleLoot
    {
        get { return battleLoot; }
    }

    public BattleStateEnum BattleState { get; private set; }

    public TeamContent LeftTeam { get; private set; }
    /// <summary>
    /// The cast holds because both InitCampaignTeams and InitPvPTeams store a BusBehaviour as the
    /// left base.
    /// </summary>
    public BusBehaviour HumanBase { get { return (BusBehaviour) LeftTeam.Base; } }

    public TeamContent RightTeam { get; private set; }

    /// <summary>
    /// The explicit cast needs RightTeam.Spawner to be a ZombieSpawner, which is what the barricade
    /// path stores. With any other spawner type the cast throws.
    /// </summary>
    public ZombieSpawner ZombieSpawner { get { return (ZombieSpawner) RightTeam.Spawner; } }
    public CommonBaseBehaviour ZombieBase { get { return RightTeam.Base; } }

    public TeamContent NeutralTeam { get; private set; }

    public float BattleDuration
    {
        // Uses scaled fixed time, so pausing stops the clock and a speed of 2 doubles its rate.
        get { return Time.fixedTime - battleStartTime; }
    }

    /// <summary>
    /// Goes up once per FixedUpdate. With fixedDeltaTime at 1/60, that is 60 ticks per second of
    /// scaled time.
    /// </summary>
    public int Tick { get; private set; }
    public bool WasFinalWave { get; private set; }

    public UnitRegister UnitRegister { get; private set; }

    public MoraleV2Manager MoraleV2Manager { get; private set; }

    public NoiseManager NoiseManager { get; private set; }

    public CooldownManager CooldownManager { get; private set; }

    public VictoryLootPresenter VictoryLootPresenter { get; private set; }

    public CorpseManager CorpseManager { get; private set; }

    public PushManager PushManager { get; private set; }

    public PoisonManager PoisonManager { get; private set; }

    /// <summary>
    /// All four loaders are created in Awake and disposed in OnDestroy.
    /// </summary>
    public AssetBundleLoader<CreatureTemplate.CreatureType, UnitDataScriptableObject> AssetBundleLoaderUnitData { get; private set; }

    public AssetBundleLoader<string, BanditTruckScriptableObject> AssetBundleLoaderBanditTruck { get; private set; }

    public AssetBundleLoader<string, SetBattleResourcesScriptable> AssetBundleLoaderSetBattleResources { get; set; }

    public AssetBundleLoader<string, BanditsBaseScriptable> AssetBundleLoaderBanditsBase { get; set; }

    public Transform DecalsRoot { get { return decalsRoot; } }

    public BattleFadeController FadeController { get { return fadeController; } }

    public DebugManager DebugManager { get { return debugManager; } }

    public BuffActionsManager BuffActionsManager { get; private set; }
    public Transform BloodHolder { get { return bloodHolder; } }
    public ScreenGlow ScreenGlow { get { return screenGlow; } }

    public Transform EffectsParent { get { return effectsParent; } }

    public PrefabsHolder HolderActionDrops { get { return holderActionDrops; } }
    public ZombiepediaCamera ZombiepediaCamera
    {
        get
        {
            // Unity's overloaded null check is also true for a destroyed instance, so a destroyed
            // camera is simply instantiated again.
            if (zombiepediaCameraInstance == null)
            {
                zombiepediaCameraInstance = Instantiate(zombiepediaCameraPrefab);
                // Passing true keeps the prefab's world position when it is moved under the HUD
                // camera's parent.
                zombiepediaCameraInstance.transform.SetParent(CameraHUD.transform.parent, true);
            }

            return zombiepediaCameraInstance;
        }
    }
    public NewUnitBattleButton NewUnitBattleButton
    {
        get
        {
            if (newUnitBattleButtonInstance == null)
            {
                newUnitBattleButtonInstance = Instantiate(newUnitBattleButtonPrefab);
                // Passing false keeps the prefab's local layout relative to the HUD canvas.
                newUnitBattleButtonInstance.transform.SetParent(CanvasHUD.transform, worldPositionStays: false);
			}

            return newUnitBattleButtonInstance;
        }
    }

    /// <summary>
    /// Lazily created managers are parented next to the tutorial manager.
    /// </summary>
    private Transform ManagersParent { get { return tutorialManager.transform.parent; } }

    /// <summary>
    /// Built on first use as a child of EffectsParent. It spans z from 200 to 210 (200 plus the
    /// zone size of 10) and holds 1000 entries.
    /// </summary>
    public OffsetsStack StackedEffects
    {
        get
        {
            if (timeOrderEffectsParent == null)
            {
                GameObject timeOrderEffectsParentGo = new GameObject("TimeOrderEffectsParent");
                timeOrderEffectsParentGo.transform.SetParent(EffectsParent, worldPositionStays: false);
                timeOrderEffectsParent = timeOrderEffectsParentGo.AddComponent<OffsetsStack>();

                Vector3 beginFrom = new Vector3(0, 0, 200);
                Vector3 finishAt = beginFrom + new Vector3(0, 0, StackEffectsZoneSize);
                timeOrderEffectsParent.Init(StackEffectsCapacity, beginFrom, finishAt);
            }

            return timeOrderEffectsParent;
        }
    }

    public FireManager FireManager { get; private set; }

    public SpecificMissionManager SpecificMissionManager { get; private set; }

    public FreezeManager FreezeManager { get; private set; }

    public AoeStorage_Templates AoeTemplates
    {
        get
        {
            // Instantiates the templates and calls Load only on the first access, or again after
            // the instance has been destroyed.
            if (aoeTemplates == null)
            {
                aoeTemplates = Instantiate(aoeTemplatesPrefab);
                aoeTemplates.transform.SetParent(ManagersParent, worldPositionStays: false);
                aoeTemplates.Load();
            }

            return aoeTemplates;
        }
    }

    public CanvasHudBattle CanvasHudBattle { get { return canvasHudBattle; } }
    public bool ExitProcessStarted { get; private set; }
    public TutorialManager TutorialManager { get { return tutorialManager; } }
    public BattleUnit BattleUnitPrefab { get { return battleUnitPrefab; } }
    public BackgroundManager BackgroundManager { get { return backgroundManager; } }

    public bool IsBattlePaused
    {
        // Paused is read straight from Time.timeScale, so any code that sets the scale to 0 also
        // counts as pausing.
        get { return Time.timeScale == 0; }
        set
        {
            if (value)
            {
                Debug.Log("battle paused");
                Time.timeScale = 0;
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                SoundManager.Instance.PauseBattleSounds();
            }
            else
            {
                // Unpausing restores the stored speed, capped at 100. A paused game switched to
                // speed 3 resumes at 3.
                Time.timeScale = Math.Min(MaxBattleSpeed, BattleSpeed);
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                SoundManager.Instance.ResumeBattleSounds();
            }

            // Raised on every assignment, even when the paused state does not change.
            BattlePausedChanged();
        }
    }

    public float BattleSpeed
    {
        get { return battleSpeed; }
        set
        {
            // A speed of 0 throws here, because the pause state is inferred from timeScale == 0.
            if (value == 0) throw new InvalidOperationException("Do not set BattleSpeed to 0. Use IsBattlePaused instead.");
            // Values above the cap are clamped, so 150 becomes 100. When the clamped value equals
            // the current speed, no event is raised.
            value = Math.Min(MaxBattleSpeed, value);
            if (value == battleSpeed) return;
            battleSpeed = value;
            // While paused, the new speed is only stored and takes effect when IsBattlePaused is
            // set to false.
            if (!IsBattlePaused)
                Time.timeScale = value;
            BattleSpeedChanged(value);
        }
    }

    #endregion
    public void InitDisplacementShader()
    {
        // Guarded by Inited, so repeated calls initialise the shader only once.
        if (!displacementShader.Inited)
        {
            displacementShader.Init();
            displacementShader.enabled = true;
        }

    }
    #region Base methods

    protected override void Awake()
    {
        base.Awake();
        MenuManager.gameObject.SetActive(true);
        FpsManager.Instance.PushHighFps(GetType().Name);
        Instance = this;
        // Runs physics at 60 Hz. The 1/20 maximum delta limits how much fixed-step catch-up a
        // single slow frame can trigger.
        Time.fixedDeltaTime = 1f/60;
        Time.maximumDeltaTime = 1f/20;
        Time.timeScale = 1;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        float zoom = ScreenUtils.GetZoomForBattleCamera();
        // Sets the orthographic size to half the screen height in world units. A 1080-pixel screen
        // at zoom 2 gives 270.
        MainCamera.orthographicSize = Screen.height / (2f * zoom);

        AssetBundleLoaderUnitData = new AssetBundleLoaderUnitsData("battleunits");
        AssetBundleLoaderBanditTruck = new AssetBundleLoader<string, BanditTruckScriptableObject>("battleunits");
        AssetBundleLoaderSetBattleResources = new AssetBundleLoader<string, SetBattleResourcesScriptable>("backgroundmanager");
        AssetBundleLoaderBanditsBase = new AssetBundleLoader<string, BanditsBaseScriptable>("backgroundmanager");
        UnitsManager.Instance.ClaimAndViewUnitsSelectedForBattle();

        decalsRoot = new GameObject("Decals").transform;

        // CorpseManager takes the register, so the register has to exist first.
        UnitRegister = new UnitRegister();
        CorpseManager = new CorpseManager(UnitRegister);

        backgroundManager.Init(Settings.Mission);

        fadeController.gameObject.SetActive(true);

        SoundManager.Instance.ResetBattleSounds();

        scroller.Init(false, backgroundManager, MainCamera);

        // Only Campaign creates the morale, noise, cooldown, poison, buff, fire and freeze
        // managers. For None and PvP they stay null, which is why FixedUpdate and OnDestroy check
        // them.
        switch (Settings.Mode)
        {
            case Mode.Campaign:
                Analytics.Instance.BeginEventLevelAchieved(Settings.Mission.Id);
                InitCampaignTeams();
                if (Settings.Mission.IsEvent)
				{
					MenuManager.StaminaBar.gameObject.SetActive(false);
					MenuManager.ZombiesCounter.gameObject.SetActive(true);
				}
				
				// Reads the ZombieSpawner property, so it must come after InitCampaignTeams has
				// set RightTeam.
				NoiseManager = new NoiseManager(UnitRegister, ZombieSpawner);
                var startingCooldown = BattleParams.Instance.StartingCooldownSkipSeconds;
                CooldownManager = new CooldownManager(UnitsManager.Instance.UnitsSelectedForBattle, startingCooldown);
                PushManager = new PushManager();
                PoisonManager = new PoisonManager(UnitRegister);
                MoraleV2Manager = new MoraleV2Manager(UnitRegister);
                VictoryLootPresenter = new VictoryLootPresenter();
                tutorialManager.gameObject.SetActive(true);
                BuffActionsManager = new BuffActionsManager(buffPanel);
                FireManager = new FireManager();
                FreezeManager = new FreezeManager();
                SpecificMissionManager = Instantiate(specificMissionManagerPrefab);
                SpecificMissionManager.transform.SetParent(ManagersParent, worldPositionStays: false);
                // Outside tutorial missions, zombie spawning starts immediately. Tutorial missions
                // leave the start to other code.
                if (!TutorialManager.IsTutorialMission)
                    ZombieSpawner.BeginSpawn();
                MissionsStorage.Instance.LastPlayedMissionId = Settings.Mission.Id;
                break;
            default:
                InitPvPTeams();
                break;
        }

        UnitReplics.Instance.Init();

        // State and tick are reset at the end of Awake, after the teams exist.
        BattleState = BattleStateEnum.InProgress;
        Tick = 0;
    }

    private void InitCampaignTeams()
    {
        UnitTeam leftTeam = UnitTeam.Left;
        BattleBus busGO = Instantiate(busPrefab);
        HumanSpawner leftSpawner = busGO.Spawner;
        BusBehaviour leftBase = busGO.BusBehaviour;
        // Campaign water gain comes from WaterGainSpeedPer10Seconds divided by 10.
        var waterManager = new WaterManager(BattleParams.Instance.WaterGainSpeedPer10Seconds / StackEffectsZoneSize);
        waterManager.SetActive(true);
        LeftTeam = new TeamContent(leftTeam, leftSpawner, leftBase, waterManager);
        // The last InitHumanSpawner argument is null here; PvP passes a deck instead.
        leftSpawner.InitHumanSpawner(leftTeam, busGO, waterManager, null);
        leftBase.Init(leftTeam);
        // Subscribing here lets the left base's destruction end the battle as a right-team win.
        leftBase.BaseDestroyed += OnLeftBaseDestroyed;
        leftBase.ExplosionsFinished += OnLeftBaseExplosionsFinished;
        busGO.Show(enableTimer: true);

        UnitTeam rightTeam = UnitTeam.Right;
        if (IsBanditsTruckMission())
            InitBanditsTruck(rightTeam);
        else
            InitBarricade(rightTeam);
    }

    private bool IsBanditsTruckMission()
    {
        // Bandit-truck missions are chosen by matching the mission id against the single id held
        // in BattleParams.
        return Settings.Mission.Id == BattleParams.Instance.BanditTruckMissionId;
    }

    private void InitBarricade(UnitTeam team)
    {
        BarricadeBehaviour barricadeGo = Instantiate(barricadeBehaviourPrefab);
        ZombieSpawner rightSpawner = barricadeGo.ZombieSpawner;
        // The barricade side gets no WaterManager, which is why OnDestroy checks
        // RightTeam.WaterManager for null.
        RightTeam = new TeamContent(team, rightSpawner, barricadeGo, null);
        rightSpawner.InitZombieSpawner(team, barricadeGo.transform, true);
        barricadeGo.InitBarricade(team);
        barricadeGo.BaseDestroyed += OnRightBaseDestroyed;
        barricadeGo.ExplosionsFinished += OnRightBaseExplosionsFinished;
    }

    private void InitBanditsTruck(UnitTeam team)
    {
		// Loads the truck data from the "battleunits" bundle opened in Awake.
		var truckData = AssetBundleLoaderBanditTruck.LoadBundle("bandittruck");

        var banditsTruck = Instantiate<BanditTruckController>(truckData.Controller);
        var banditSpawner = banditsTruck.Spawner;
        RightTeam = new TeamContent(team, banditSpawner, banditsTruck.Behaviour, null);
        banditSpawner.InitBanditSpawner(team, banditsTruck);
        // The mission HP is cast to int, so any fractional part is dropped.
        banditsTruck.Behaviour.InitTruck(team, (int) Settings.Mission.HP);
        banditsTruck.Behaviour.BaseDestroyed += OnRightBaseDestroyed;
        banditsTruck.Behaviour.ExplosionsFinished += OnRightBaseExplosionsFinished;
    }

    /// <summary>
    /// Sets up two mirrored buses, each with its own WaterManager driven by the PvP gain setting,
    /// plus a neutral zombie spawner.
    /// </summary>
    private void InitPvPTeams()
    {
        UnitTeam leftTeam = UnitTeam.Left;
        BattleBus busLeftGo = Instantiate(busPrefab);
        HumanSpawner leftSpawner = busLeftGo.Spawner;
        BusBehaviour leftBase = busLeftGo.BusBehaviour;
        var waterManagerLeft = new WaterManager(BattleParams.Instance.PVPWaterGainSpeedPer10Seconds / StackEffectsZoneSize);
        waterManagerLeft.SetActive(true);
        LeftTeam = new TeamContent(leftTeam, leftSpawner, leftBase, waterManagerLeft);
        var leftWave = PVPManager.Instance.PlayerDeck.ToList();
        // An empty player deck falls back to the wave parsed from the PVPLeftTeam string.
        PVPSpawnWave wave = leftWave.Count > 0
            ? new PVPSpawnWave(leftWave)
            : PVPSpawnWave.FromString(BattleParams.Instance.PVPLeftTeam);
        leftSpawner.InitHumanSpawner(leftTeam, busLeftGo, waterManagerLeft, wave);
        leftSpawner.Restart();
        leftBase.Init(leftTeam);
        leftBase.BaseDestroyed += OnLeftBaseDestroyed;
        leftBase.ExplosionsFinished += OnLeftBaseExplosionsFinished;
        busLeftGo.Show(enableTimer: true);

        UnitTeam rightTeam = UnitTeam.Right;
        BattleBus busRightGo = Instantiate(busPrefab);
        // Flipping mirrors the right bus. Its x position is then moved to 349 before it is shown.
        busRightGo.Flip();
        HumanSpawner rightSpawner = busRightGo.Spawner;
        BusBehaviour rightBase = busRightGo.BusBehaviour;
        var waterManagerRight = new WaterManager(BattleParams.Instance.PVPWaterGainSpeedPer10Seconds / StackEffectsZoneSize);
        waterManagerRight.SetActive(true);
        RightTeam = new TeamContent(rightTeam, rightSpawner, rightBase, waterManagerRight);
        var botInfo = PVPManager.Instance.GetBot(PVPManager.Instance.SelectedBotID);
        // When GetBot returns null for the selected id, the right side falls back to the
        // PVPRightTeam string.
        wave = botInfo != null
            ? new PVPSpawnWave(botInfo.Deck)
            : PVPSpawnWave.FromString(BattleParams.Instance.PVPRightTeam);
        rightSpawner.InitHumanSpawner(rightTeam, busRightGo, waterManagerRight, wave);
        rightSpawner.Restart();
        rightBase.Init(rightTeam);
        rightBase.BaseDestroyed += OnRightBaseDestroyed;
        rightBase.ExplosionsFinished += OnRightBaseExplosionsFinished;

        var busRightPosition = busRightGo.transform.position;
        busRightPosition.x = 349;
        busRightGo.transform.position = busRightPosition;
        // Shown without the timer argument, unlike the left bus.
        busRightGo.Show();

        UnitTeam neutralTeam = UnitTeam.Neutral;
        ZombieSpawner neutralSpawner = Instantiate(zombieSpawnerPrefab);
        neutralSpawner.gameObject.name = "NeutralSpawner";
        // The neutral team has no base and no water. OnBattleEnded does not stop its spawner.
        NeutralTeam = new TeamContent(neutralTeam, neutralSpawner, null, null);
        neutralSpawner.InitZombieSpawner(neutralTeam, null, false);
    }

    // ReSharper disable once UnusedMember.Local
    private void Start()
    {
        // The units panel is shown only in campaign.
        canvasHudBattle.UnitsPanel.gameObject.SetActive(Settings.Mode == Mode.Campaign);
        InitLeafManager();
        battleStartTime = Time.fixedTime;
        AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.Battle);
        Events.Instance.RaiseBattleStart(Settings.Mission.Id);

        // The water and rage bars always show the left team's manager.
        MenuManager.WaterBar.Init(LeftTeam.WaterManager.Water);
        MenuManager.RageBar.Init(LeftTeam.WaterManager.Rage);
        SittingCrowsPlace.TrySpawn(crowsPlacePrefab);
    }

    protected override void OnDestroy()
    {
        // Resets the time scale so a paused or sped-up battle does not carry over into the next
        // scene.
        Time.timeScale = 1;
        if (BuffActionsManager != null)
        {
            BuffActionsManager.Dispose();
            BuffActionsManager = null;
        }

        // LeftTeam is read without a null check, so this relies on Awake having built the teams.
        if (LeftTeam.WaterManager != null)
        {
            LeftTeam.WaterManager.Dispose();
        }

        // The campaign right team has no WaterManager, hence this check.
        if (RightTeam.WaterManager != null)
        {
            RightTeam.WaterManager.Dispose();
        }

        if (MoraleV2Manager != null)
        {
            MoraleV2Manager.Dispose();
            MoraleV2Manager = null;
        }

        if (NoiseManager != null)
        {
            NoiseManager.Dispose();
            NoiseManager = null;
        }

        // CorpseManager is created in every mode, so it is disposed without a check.
        CorpseManager.Dispose();
        CorpseManager = null;

        PushManager = null;

        if (PoisonManager != null)
        {
            PoisonManager.Dispose();
            PoisonManager = null;
        }

        AssetBundleLoaderUnitData.Dispose();
        AssetBundleLoaderBanditTruck.Dispose();
        AssetBundleLoaderSetBattleResources.Dispose();
        AssetBundleLoaderBanditsBase.Dispose();

        UnitRegister = null;
        Instance = null;

        base.OnDestroy();
        // Pops the same key that Awake pushed with PushHighFps.
        FpsManager.Instance.PopFps(GetType().Name);
        Debug.Log("GameController.OnDestroy done");
    }

    /// <summary>
    /// Advances Tick before updating morale, so MoraleV2Manager receives the new value. The manager
    /// updates are followed by the FixedUpdateEvent subscribers.
    /// </summary>
    private void FixedUpdate()
    {
        Tick++;
        if (MoraleV2Manager != null)
        {
            MoraleV2Manager.Update(Tick);
        }

        if (NoiseManager != null)
        {
            NoiseManager.FixedUpdate(Time.fixedDeltaTime);
        }

        if (BuffActionsManager != null)
        {
            BuffActionsManager.FixedUpdate(Time.fixedDeltaTime);
        }

        FixedUpdateEvent();
    }

    #endregion


    private void InitLeafManager()
    {
        // Leaves are shown only for mission set 1. Otherwise the LeafManager object keeps whatever
        // active state the scene gave it.
        if (Settings.Mission.SetId == 1)
            leafManager.gameObject.SetActive(true);
    }

    private void OnLeftBaseDestroyed()
    {
        // Only the first base destroyed decides the winner. A later destruction of the other base
        // is ignored.
        if (BattleState != BattleStateEnum.InProgress) return;

        BattleState = BattleStateEnum.RightTeamWon;
        RaiseBattleEnded();
    }

    private void OnRightBaseDestroyed()
    {
        if (BattleState != BattleStateEnum.InProgress) return;

        BattleState = BattleStateEnum.LeftTeamWon;
        RaiseBattleEnded();
    }

    /// <summary>
    /// OnBattleEnded runs before the event, so subscribers already see stopped spawners and the
    /// result coroutine started.
    /// </summary>
    private void RaiseBattleEnded()
    {
        OnBattleEnded();
        BattleEnded();
    }

    private void MoveHumansAwayFromBusWay(System.Collections.Generic.IEnumerable<ICommonBehaviour> units)
    {
        foreach (var unit in units)
        {
            var humanUnit = unit as CommonHumanBehaviour;
            if (humanUnit != null) humanUnit.MoveAwayFromBusWay();
        }
    }

    private IEnumerator CoHumansWonScenario()
    {
        MoveHumansAwayFromBusWay(UnitRegister.LeftUnits);

        // Subscribing before PresentLoot means the flag is still caught if Finished fires during
        // that call.
        VictoryLootPresenter.Finished += () => { victoryLootPresenterFinished = true; };
        VictoryLootPresenter.PresentLoot(RightTeam.Base.transform.position);

        // Waits until both the right base's explosions and the loot presentation have finished, in
        // either order.
        while (!(rightBaseExplosionsFinished && victoryLootPresenterFinished))
            yield return new WaitForFixedUpdate();

        HumanBase.BeginVictoryMove();

        float timeSt = Time.fixedTime;
        // Waits about 0.4 seconds of scaled fixed time after the victory move begins, then shows
        // the menu.
        while (Time.fixedTime - timeSt < 0.4f)
            yield return new WaitForFixedUpdate();

        MenuManager.Instance.Show<VictoryMenu>(m => m.Init(isCampaign: true));
    }

    private IEnumerator CoZombiesWonScenario()
    {
        // If the date is paused, a fresh NTP date is requested before the defeat result is shown.
        if (ConfigAndDateLoader.Instance.IsDatePaused)
            NTP.Instance.RequestDate();
        while (!leftBaseExplosionsFinished)
            yield return new WaitForFixedUpdate();

        // Event missions show the weekly event menu instead of the defeat menu.
        if (Settings.Mission.IsEvent)
            MenuManager.Instance.Show<WeeklyEventEndBattleMenu>();
        else
            MenuManager.Instance.Show<DefeatMenu>(m => m.Init(isCampaign: true));
    }

    private IEnumerator CoPVPWonScenario()
    {
        // The PvP victory waits only for the right base's explosions. No loot is presented.
        while (!rightBaseExplosionsFinished)
            yield return new WaitForFixedUpdate();

        MenuManager.Instance.Show<VictoryMenu>(m => m.Init(isCampaign: false));
    }

    private IEnumerator CoPVPLostScenario()
    {
        // The PvP defeat waits only for the left base's explosions.
        while (!leftBaseExplosionsFinished)
            yield return new WaitForFixedUpdate();

        MenuManager.Instance.Show<DefeatMenu>(m => m.Init(isCampaign: false));
    }

    private void OnLeftBaseExplosionsFinished()
    {
        leftBaseExplosionsFinished = true;
    }

    private void OnRightBaseExplosionsFinished()
    {
        rightBaseExplosionsFinished = true;
    }

    private void OnBattleEnded()
    {
        // Restores the system sleep timeout, undoing the NeverSleep set in Awake and on unpause.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        Debug.Log("battle ended, time: " + BattleDuration + ", ticks: " + Tick);
        LeftTeam.Spawner.Stop();
        RightTeam.Spawner.Stop();
        SoundManager.Instance.FadeBattleSounds();

		if (Settings.Mode == Mode.Campaign)
		{
			if (BattleState == BattleStateEnum.LeftTeamWon)
			{
				// Stars come from the bus's remaining HP. The win is then saved with that HP
				// percentage truncated to an int.
				int starCount = MissionsStorage.Instance.GetStarCountForBusHP(LeftTeam.Base.HealthPoints, Settings.Mission);
				MissionsStorage.Instance.AddMissionWin(Settings.Mission.Id, starCount, (int)LeftTeam.Base.HealthPoints.CurrentInPercent);
				StartCoroutine(CoHumansWonScenario());
			}
			else
			{
				StartCoroutine(CoZombiesWonScenario());
			}
		}
		else
		{
			// In PvP, the winning side's humans are moved off the bus route. If the right side
			// won, that means RightUnits.
			MoveHumansAwayFromBusWay(IsTeamWon(UnitTeam.Left) ? UnitRegister.LeftUnits : UnitRegister.RightUnits);
			if (BattleState == BattleStateEnum.LeftTeamWon)
				StartCoroutine(CoPVPWonScenario());
			else
				StartCoroutine(CoPVPLostScenario());
		}
    }

    public void RestartBattle()
    {
        // Resets the speed, then pauses before reloading the active scene. OnDestroy puts the time
        // scale back to 1.
        BattleSpeed = 1;
        IsBattlePaused = true;
        SceneSwitcher.Instance.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    public TeamContent GetTeam(UnitTeam team)
    {
        switch (team)
        {
            case UnitTeam.Left:
                return LeftTeam;
            case UnitTeam.Right:
                return RightTeam;
            case UnitTeam.Neutral:
                return NeutralTeam;
        }

        // Any team value other than the three handled ones throws.
        throw new UnityException();
    }

    public TeamContent GetOtherTeam(UnitTeam team)
    {
        switch (team)
        {
            case UnitTeam.Left:
                return RightTeam;
            case UnitTeam.Right:
                return LeftTeam;
        }

        // Only Left and Right have an opposite. Neutral throws.
        throw new UnityException();
    }

    public bool IsTeamWon(UnitTeam team)
    {
        switch (team)
        {
            case UnitTeam.Left:
                return BattleState == BattleStateEnum.LeftTeamWon;
            case UnitTeam.Right:
                return BattleState == BattleStateEnum.RightTeamWon;
            default:
                // The neutral team, or any other value, never counts as a winner.
                return false;
        }
    }

    public void ExitFromBattle(bool restart, bool showFade, Action beforeFade = null)
    {
        // Guards against a second exit, for example from double taps, while a fade is still
        // running.
        if (ExitProcessStarted) return;

        ExitProcessStarted = true;
        // The order is: the ExitProcessBegin event, then stopping the music, then beforeFade, then
        // either the fade with a completion callback or an immediate exit.
        ExitProcessBegin();
        AudioPlayer.Instance.StopMusic();

        if (beforeFade != null)
            beforeFade();

        if (showFade)
            FadeController.ShowFade(() => CompleteExitFromBattle(restart));
        else
            CompleteExitFromBattle(restart);
    }

    private void CompleteExitFromBattle(bool restart)
    {
        if (restart)
            RestartBattle();
        else if (BattleState == BattleStateEnum.LeftTeamWon && AdBreakManager.Instance.CanShowAd)
            SceneSwitcher.Instance.LoadScene("AdBreak", null, false);
        else
            SceneSwitcher.Instance.LoadScene("Map");
    }

    public void InitFinalWave()
    {
        // Marks the final wave and asks the LeafManager to spawn its final-wave leaves.
        WasFinalWave = true;
        LeafManager.SpawnForFinalWave();
    }
}
