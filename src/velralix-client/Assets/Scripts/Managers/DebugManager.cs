/*
 * Provides an in-battle debug overlay that turns button clicks into GameController actions: kill
 * or respawn units, pause, change speed, force a win or loss, and restart. It can also switch on a
 * debug deck mode with unlimited water, cleared cooldowns and unit hire buttons. For repeated
 * simulated battles, a click creates SimulationData and restarts the battle. Start on each
 * instance then resumes the run, and OnBattleEnded records the result and restarts again until the
 * run is finished. The simulation state and started flag are static, so they outlive this
 * component and each new instance reads them back in Start to show win/loss counts, average base
 * HP and the attack heat map.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DebugManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first simulate click and never cleared, so later instances still show the heat
    /// map in Start.
    /// </summary>
    private static bool IsBattlesSimulationStarted { get; set; }
    
    /// <summary>
    /// Null until a simulation is first started; kept after Finish so its totals stay visible.
    /// </summary>
    private static SimulationData staticSimulationData;
    
    [SerializeField]
    private Button buttonKillAll;

    [SerializeField]
    private Button buttonSpawnGroup;

    [SerializeField]
    private DebugZombieHireBtn zombieHireBtnPref;

    [SerializeField]
    private HorizontalLayoutGroup zombiePanel;

    [SerializeField]
    private Button buttonDecks;

    [SerializeField]
    private Button buttonHide;

    [SerializeField]
    private Button buttonSimulation;

    [SerializeField]
    private GameObject panelSimulationInner;

    [SerializeField]
    private Button buttonPause;

    [SerializeField]
    private TextV2 textButtonPause;
    
    [SerializeField]
    private Button buttonSlower;

    [SerializeField]
    private Button buttonFaster;

    [SerializeField]
    private Button buttonWin;

    [SerializeField]
    private Button buttonLose;
    
    [SerializeField]
    private Button buttonRestart;

    [SerializeField]
    private TextV2 textBattleSpeed;
    
    [SerializeField]
    private Button buttonSimulateBattles;
    
    [SerializeField]
    private TextV2 textButtonSimulateBattles;
    
    [SerializeField]
    private TextV2 textBattlesWinLoss;
    
    [SerializeField]
    private TextV2 textBattlesBasesHP;
    
    [SerializeField] 
    private AttackHeatMap attackHeatMap;    
    
    [SerializeField]
    private CanvasGroup canvasGroupDebug;

    [SerializeField] 
    private FPS fpsBar;
    
    [SerializeField]
    private DebugUnitActions debugUnitActionsPrefab;
    
    /// <summary>
    /// True while debug deck mode is on; flipped only by ToggleDebugMode.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// Cached in Start; used by KillAll and SetHumanSpawnerToAuto.
    /// </summary>
    private Spawner leftTeamSpawner;

    /// <summary>
    /// Base x positions, cached in Start, that map an attacked unit's x into 0..1 for the heat map.
    /// </summary>
    private float leftBaseX;
    
    private float rightBaseX;
    
    private DebugUnitActions debugUnitActions;

    private void Awake()
    {
        // Reads GameController.Instance, so the controller must exist before this Awake runs.
        UpdateButtonPause();
        buttonKillAll.onClick.AddListener(OnButtonKillAllClicked);
        buttonSpawnGroup.onClick.AddListener(OnButtonSpawnGroupClicked);
        buttonDecks.onClick.AddListener(OnButtonDecksClicked);
        buttonHide.onClick.AddListener(OnButtonHideClicked);
        buttonSimulation.onClick.AddListener(OnButtonSimulationClicked);
        buttonPause.onClick.AddListener(OnButtonPauseClicked);
        buttonSlower.onClick.AddListener(OnButtonSlowerClicked);
        buttonFaster.onClick.AddListener(OnButtonFasterClicked);
        buttonWin.onClick.AddListener(OnButtonWinClicked);
        buttonLose.onClick.AddListener(OnButtonLoseClicked);
        buttonRestart.onClick.AddListener(OnButtonRestartClicked);
        buttonSimulateBattles.onClick.AddListener(OnSimulateBattlesClicked);
    }

    private void OnBattleSpeedChanged(float speed)
    {
        // G4 keeps at most four significant digits, e.g. 0.125 shows as "0.125" and 1024 as
        // "1024".
        textBattleSpeed.text = speed.ToString("G4");
    }
    
    private void Start()
    {        
        leftTeamSpawner = GameController.Instance.LeftTeam.Spawner;

        InitButtons();

        // The simulation panel opens by itself only when a run from an earlier instance exists.
        panelSimulationInner.SetActive(staticSimulationData != null);

        if (staticSimulationData != null)
        {            
            textBattlesWinLoss.text = string.Format("W/L: {0}/{1}",
                staticSimulationData.LeftTeamWinCount,
                staticSimulationData.LeftTeamLoseCount);
            
            textBattlesBasesHP.text = string.Format("HP: {0:G3}/{1:G3}",
                staticSimulationData.AvgHumanBaseHP,
                staticSimulationData.AvgRightBaseHP);

            if (IsBattlesSimulationStarted)
            {
                attackHeatMap.gameObject.SetActive(true);
            }             

            attackHeatMap.SetRawValues(staticSimulationData.AttackHeatMap);
            
            // An unfinished run means this battle is the next one in the loop, so the button
            // offers Stop and the auto spawner and saved speed are applied again.
            if (!staticSimulationData.IsFinished)
            {
                textButtonSimulateBattles.text = "Stop";
                ContinueBattlesSimulation();
            }
        }

        // Read after the resume step; OnUnitWasAttacked uses these and returns early only when no
        // run is active.
        leftBaseX = GameController.Instance.LeftTeam.Base.XYZ.x;
        rightBaseX = GameController.Instance.RightTeam.Base.XYZ.x;
    }

    private void OnEnable()
    {
        GameController.Instance.BattleEnded += OnBattleEnded;
        GameController.Instance.BattleSpeedChanged += OnBattleSpeedChanged;
        // Pushes the current speed into the label at once instead of waiting for the next change
        // event.
        OnBattleSpeedChanged(GameController.Instance.BattleSpeed);        
        GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
    }

    private void OnDisable()
    {
        // The controller can already be gone during teardown, so every unsubscribe is skipped
        // then.
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
            GameController.Instance.BattleSpeedChanged -= OnBattleSpeedChanged;
            GameController.Instance.UnitRegister.UnitWasAttacked -= OnUnitWasAttacked;
            var waterManager = GameController.Instance.LeftTeam.WaterManager;
            if (waterManager != null)
            {
                // Turns unlimited water off so debug mode does not leak into the next session.
                waterManager.SetResourcesUnlimited(false);
            }
        }
    }

    public bool IsSimulationInProgress()
    {
        return staticSimulationData != null && !staticSimulationData.IsFinished;
    }
    
    private void ToggleDebugMode()
    {
        IsActive = !IsActive;
        // Entering debug mode halts the enemy wave spawner so only hand-spawned units fight.
        if (IsActive && GameController.Instance.RightTeam.Spawner.State != Spawner.SpawnerState.Stopped)
        {
            GameController.Instance.RightTeam.Spawner.Stop();
        }

        if (IsActive)
        {
            CreateHireButtons();
        }
        
        zombiePanel.gameObject.SetActive(IsActive);
        buttonKillAll.gameObject.SetActive(IsActive);
        buttonSpawnGroup.gameObject.SetActive(IsActive);

        // With no start group configured, the spawn-group button stays hidden even in debug mode.
        if (string.IsNullOrEmpty(BattleParams.Instance.HumanStartGroup))
        {
            buttonSpawnGroup.gameObject.SetActive(false);
        }
        
        // Raising the change event after toggling lets listeners refresh resource and cooldown
        // displays at once.
        GameController.Instance.LeftTeam.WaterManager.SetResourcesUnlimited(IsActive);
        GameController.Instance.CooldownManager.ClearCooldowns();
        GameController.Instance.LeftTeam.WaterManager.RaiseResourcesChanged();
        GameController.Instance.CooldownManager.ForceCooldownEndAll();

        // The unit actions panel is created once and kept when debug mode is turned off.
        if (IsActive && debugUnitActions == null)
        {
            debugUnitActions = Instantiate(debugUnitActionsPrefab, canvasGroupDebug.transform);
        }
    }

    private void KillAll()
    {
        // Both spawners stop first so no new units appear while fighting units are killed.
        GameController.Instance.RightTeam.Spawner.Stop();
        leftTeamSpawner.Stop();        
        GameController.Instance.UnitRegister.KillFightingUnits();
    }    
    
    private void SetHumanSpawnerToAuto()
    {
        var deckString = BattleParams.Instance.HumanStartGroup;
        // Reloads the left team from the configured start deck string, then restarts it so it
        // spawns on its own.
        leftTeamSpawner.InitWithDeckString(deckString);
        leftTeamSpawner.Restart();
    }
    
    private void InitButtons()
    {
        var isDebug = Settings.Instance.LocalSave.DebugSimulation;
        buttonSimulation.gameObject.SetActive(isDebug);
        buttonDecks.gameObject.SetActive(isDebug);
    }
    
    private void CreateHireButtons()
    {     
        // Hire buttons exist only in campaign mode; other modes leave the panel empty.
        if (GameController.Settings.Mode != GameController.Mode.Campaign)
        {
            return;
        }
        // The child-count guard makes repeated toggles reuse the buttons already built.
        if (zombiePanel.transform.childCount == 0)
        {
            foreach (var template in UnitsManager.Instance.Zombies.Concat(UnitsManager.Instance.Bandits))
            {
                var zombieHireBtn = Instantiate(zombieHireBtnPref);
                var t = (RectTransform)zombieHireBtn.transform;
                t.SetParent(zombiePanel.transform, false);
                zombieHireBtn.Init(template.UnitId, GameController.Instance.ZombieSpawner);
            }

            // Zero buttons after the loop means both unit lists were empty, which is treated as an
            // error.
            if (zombiePanel.transform.childCount == 0)
            {
                throw new System.Exception("failed to create hire buttons");
            }
        }
    }
    
    private void OnButtonKillAllClicked()
    {        
        KillAll();
    }

    private void OnButtonSpawnGroupClicked()
    {
        // Clears the field, then restarts both sides so the start group fights a fresh enemy wave.
        KillAll();        
        SetHumanSpawnerToAuto();
        GameController.Instance.RightTeam.Spawner.Restart();
    }

    private void OnButtonSimulationClicked()
    {    
        panelSimulationInner.SetActive(!panelSimulationInner.activeSelf);
    }
    
    private void OnButtonDecksClicked()
    {
        ToggleDebugMode();
    }
    
    private void OnButtonHideClicked()
    {
        // Flips alpha between 0 and 1 when it starts at either value.
        canvasGroupDebug.alpha = 1f - canvasGroupDebug.alpha;
        // The FPS bar is only hidden here; no click shows it again.
        fpsBar.gameObject.SetActive(false);
    }

    private void OnButtonPauseClicked()
    {
        GameController.Instance.IsBattlePaused = !GameController.Instance.IsBattlePaused;
        UpdateButtonPause();
    }

    private void UpdateButtonPause()
    {
        textButtonPause.text = GameController.Instance.IsBattlePaused ? "Resume" : "Pause";
    }
    
    private void OnButtonSlowerClicked()
    {
        var currentSpeed = GameController.Instance.BattleSpeed;
        // 100 is the default simulation speed; halving it would leave the powers-of-two steps, so
        // it drops to 64 and then goes 32, 16 and so on.
        if (currentSpeed == 100f)
        {
            GameController.Instance.BattleSpeed = 64;
        }
        else
        {
            GameController.Instance.BattleSpeed = currentSpeed * 0.5f;
        }
    }

    private void OnButtonFasterClicked()
    {
        // Doubling has no upper limit here, e.g. 64 becomes 128.
        GameController.Instance.BattleSpeed = GameController.Instance.BattleSpeed * 2;
    }

    private void OnButtonWinClicked()
    {
        var target = GameController.Instance.RightTeam.Base;
        // int.MaxValue melee damage with the base as its own dealer destroys the right base
        // outright, ending the battle as a win.
        AttackManager.DoAttack(target, target, int.MaxValue, DamageType.Melee, 1, null);
    }

    private void OnButtonLoseClicked()
    {
        var target = GameController.Instance.LeftTeam.Base;
        // Same as the win button but on the left base, with the attack direction reversed to -1.
        AttackManager.DoAttack(target, target, int.MaxValue, DamageType.Melee, -1, null);
    }

    private void OnButtonRestartClicked()
    {
        GameController.Instance.RestartBattle();
    }

    private void OnSimulateBattlesClicked()
    {
        attackHeatMap.gameObject.SetActive(true);
        
        // Set even when the warning below returns early.
        IsBattlesSimulationStarted = true;
        
        if (string.IsNullOrEmpty(BattleParams.Instance.HumanStartGroup))
        {
            Debug.LogWarning("humanStartGroup is empty");
            return;
        }

        // A second click on an active run acts as Stop: it marks the run finished and restarts a
        // normal battle.
        if (staticSimulationData != null && !staticSimulationData.IsFinished)
        {
            staticSimulationData.Finish();
            GameController.Instance.RestartBattle();
            return;
        }

        // A paused battle keeps its current speed for the run, otherwise the run goes at 100.
        float simulationSpeed = GameController.Instance.IsBattlePaused
            ? GameController.Instance.BattleSpeed
            : 100f;
        
        staticSimulationData = new SimulationData(simulationSpeed);
        // The restart begins the first simulated battle; Start then resumes the run on the new
        // instance.
        GameController.Instance.RestartBattle();
    }
    
    private void OnBattleEnded()
    {
        // Only an active run records results; normal battles end without an automatic restart.
        if (staticSimulationData != null && !staticSimulationData.IsFinished)
        {
            if (GameController.Instance.BattleState == GameController.BattleStateEnum.LeftTeamWon)
            {
                // Any end state other than LeftTeamWon counts as a loss and records the right
                // base's remaining HP fraction.
                staticSimulationData.AddLeftTeamWin(GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInFraction);
            }
            else
            {
                staticSimulationData.AddLeftTeamLose(GameController.Instance.RightTeam.Base.HealthPoints.CurrentInFraction);
            }

            GameController.Instance.RestartBattle();
        }
    }

    private void ContinueBattlesSimulation()
    {
        SetHumanSpawnerToAuto();

        // Restores the run's speed, since each restarted battle may start at another speed.
        GameController.Instance.BattleSpeed = staticSimulationData.SimulationSpeed;
    }
    
    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType,
        int dmgDirX, AttackOptions options)
    {
        if (staticSimulationData != null && !staticSimulationData.IsFinished)
        {
            // Only hits on humans and zombies are counted; other unit types never reach the heat
            // map.
            if (attacked.Type == UnitType.Human || attacked.Type == UnitType.Zombie)
            {
                float x = attacked.XYZ.x;
                // Example: left base x 0, right base x 1000, a hit at x 250 gives 0.25; hits
                // behind either base fall outside 0..1 and are dropped.
                float normalizedPosition = (x - leftBaseX) / (rightBaseX - leftBaseX);
                if (normalizedPosition >= 0 && normalizedPosition <= 1)
                {
                    staticSimulationData.AddAttackHeatMapValue(normalizedPosition);
                    attackHeatMap.SetRawValues(staticSimulationData.AttackHeatMap);
                }
            }
        }
    }
    
    /// <summary>
    /// Results of one simulation run: win and loss counts, running averages of base HP and a
    /// 100-bucket histogram of where units were hit.
    /// </summary>
    private class SimulationData
    {
        public SimulationData(float simulationSpeed)
        {
            SimulationSpeed = simulationSpeed;
            // Starts with 100 zero-filled buckets, so the list length never changes.
            AttackHeatMap = new List<int>(new int[100]);
        }
        
        public int LeftTeamWinCount { get; private set; }
        
        public int LeftTeamLoseCount { get; private set; }
        
        public float AvgHumanBaseHP { get; private set; }
        
        public float AvgRightBaseHP { get; private set; }
        
        /// <summary>
        /// Total battles recorded so far: wins plus losses.
        /// </summary>
        public int CurrentBattleCount => LeftTeamLoseCount + LeftTeamWinCount;

        public bool IsFinished { get; private set; }
        
        public float SimulationSpeed { get; private set; }

        public List<int> AttackHeatMap { get; private set; }

        public void Finish()
        {
            IsFinished = true;
        }

        public void AddLeftTeamWin(float humanBaseHP)
        {
            // Running mean: with average 0.5 over 1 win and a new value 0.8, the result is (0.5*1
            // + 0.8)/2 = 0.65. The count increases after the mean is computed.
            AvgHumanBaseHP = (AvgHumanBaseHP * LeftTeamWinCount + humanBaseHP) / (LeftTeamWinCount + 1);
            LeftTeamWinCount++;
        }
        
        public void AddLeftTeamLose(float rightBaseHP)
        {
            // Same running mean, but over the right base's HP on left-team losses.
            AvgRightBaseHP = (AvgRightBaseHP * LeftTeamLoseCount + rightBaseHP) / (LeftTeamLoseCount + 1);
            LeftTeamLoseCount++;
        }

        public void AddAttackHeatMapValue(float position0to1)
        {
            // Example: position 0.25 maps to bucket 25; position exactly 1.0 gives 100 and is
            // clamped to 99.
            int index = (int)(AttackHeatMap.Count * position0to1);
            index = Mathf.Clamp(index, 0, AttackHeatMap.Count - 1);
            AttackHeatMap[index]++;
        }
    }
}
