/*
 * Decides which tutorial steps run during a battle and when. Awake activates the first of the
 * hire, barrel and medkit steps whose CanStart holds, marking the match as a tutorial mission.
 * Start then launches polling coroutines for the morale, noise, final wave, minigun and elite unit
 * steps, unless a simulation is running. Each coroutine exits at once if its step is passed,
 * otherwise polls every fixed update, waits a short delay once its condition holds, and activates
 * the step only if no other step is then in progress. The static flags are shared with the steps.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Noise level, as a fraction of MaxNoise, at which the noise step is considered.
    /// </summary>
    private const float AlphaShowNoiseAmount = 0.65f;

    #endregion

    #region Static fields and properties

    private static bool isTutorialUIActive = false;

    public static bool IsTutorialUIActive
    {
        get
        {
            return isTutorialUIActive;
        }
        set
        {
            // Events fire only on a real change: Changing before the new value is stored and
            // Changed after it, so listeners see the old and the new value respectively.
            if (isTutorialUIActive == value)
                return;

            Events.Instance.RaiseTutorialUIActiveChanging();
            Debug.Log("TutorialManager.IsTutorialUIActive = " + value);
            isTutorialUIActive = value;
            Events.Instance.RaiseTutorialUIActiveChanged();
        }
    }

    public static bool IsStripesAreShown { get; set; }

    public static bool IsTutorialStepInProgress { get; set; }

    /// <summary>
    /// True if this is the first game and tutorial is executed. False if not tutorial match.
    /// </summary>
    public static bool IsTutorialMission { get; set; }

    #endregion

    #region Fields

    [SerializeField]
    private TutorialHireNaked tutorialHireNaked;
    [SerializeField]
    private TutorialBarrel tutorialBarrel;
    [SerializeField]
    private TutorialMedkit tutorialMedkit;
    [SerializeField]
    private TutorialMorale tutorialMorale;
    [SerializeField]
    private UnscriptedNoiseStep noiseStep;
    [SerializeField]
    private TutorialFinalWave finalBarStep;
    [SerializeField]
    private TutorialMinigun minigunStep;

    [SerializeField]
    private TutorialEliteUnit tutorialEliteUnit;

    private NoiseManager noiseManager;

    private bool didSpawnEliteHumanUnit = false;

    #endregion

    #region Unity events

    private void Awake()
    {
        IsTutorialUIActive = false;
        IsTutorialMission = false;

        // Array order sets priority: only the first step that can start is activated, even if
        // later ones could also start.
        foreach (var step in new BaseTutorialStep[] {tutorialHireNaked, tutorialBarrel, tutorialMedkit})
        {
            if (step.CanStart)
            {
                IsTutorialMission = true;
                ActivateStepObject(step);
                break;
            }
        }
    }
    
    private void Start()
    {
        GameController.Instance.BattleEnded += OnBattleEnded;

        noiseManager = GameController.Instance.NoiseManager;
        if (!GameController.Instance.DebugManager.IsSimulationInProgress()) // no UI in simultaion
        {
            StartCoroutine(CoCheckMoraleState());
            StartCoroutine(CoCheckNoiseBar());
            StartCoroutine(CoCheckFinalWave());
            StartCoroutine(CoCheckMinigun());
            StartCoroutine(CoCheckEliteUnit());
        }
    }

    private void OnBattleEnded()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Reset on each enable so an elite spawn from before does not trigger the elite step.
        didSpawnEliteHumanUnit = false;
    }

    private void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    private IEnumerator CoCheckMoraleState()
    {
        if (tutorialMorale.IsPassed())
            yield break;

        while (true)
        {
            var showTutorial = false;
            // Only left-team humans are checked, cast to CommonHumanBehaviour to read IsMoraleLow.
            foreach (var unit in GameController.Instance.UnitRegister.LeftUnits)
            {
                if (unit.Type != UnitType.Human)
                    continue;

                var human = unit as CommonHumanBehaviour;
                if (human.IsMoraleLow && !IsTutorialStepInProgress)
                {
                    showTutorial = true;
                    break;
                }
            }

            if (showTutorial)
                break;

            yield return new WaitForFixedUpdate();
        }

        // Once the loop exits, the morale step is activated with no further delay.
        ActivateStepObject(tutorialMorale);
    }

    private IEnumerator CoCheckNoiseBar()
    {
        if (noiseStep.IsPassed())
            yield break;

        while (true)
        {
            // Compared against AlphaShowNoiseAmount as a fraction of MaxNoise.
            var amount = noiseManager.Noise / noiseManager.MaxNoise;
            if (amount >= AlphaShowNoiseAmount && !IsTutorialStepInProgress)
            {
                var timePass = 1f;
                var timeStart = Time.fixedTime;
                // Waits one second of fixed time after the threshold is crossed; the noise level
                // is not re-read afterwards, only whether another step has started, and if one
                // has, polling resumes.
                while (Time.fixedTime - timeStart < timePass)
                {
                    yield return new WaitForFixedUpdate();
                }
                if (!IsTutorialStepInProgress)
                {
                    ActivateStepObject(noiseStep);
                    yield break;
                }
            }
            
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator CoCheckFinalWave()
    {
        if (finalBarStep.IsPassed())
            yield break;
        
        // Elapsed time counts from this coroutine's start, including time spent while other steps
        // are in progress.
        var startTime = Time.fixedTime;
        var secondsFromStartToFinalWave = GameController.Instance.ZombieSpawner.SecondsFromStartToFinalWave;
        while (true)
        {
            if (IsTutorialStepInProgress)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            var elapsed = Time.fixedTime - startTime;
            // Percent of the way to the final wave; with SecondsFromStartToFinalWave of 200 the
            // divisor is 2, so 160 seconds gives 80 and triggers.
            var percent = elapsed/(secondsFromStartToFinalWave/100f);
            const float targetPercent = 80;
            if (percent >= targetPercent)
            {
                // After 3 more seconds the step is activated unless another step began; otherwise
                // the loop checks again, and since percent stays at 80 or more, it waits another 3
                // seconds.
                var waitTime = 3f;
                var timeEnd = Time.fixedTime + waitTime;
                while (Time.fixedTime < timeEnd)
                {
                    yield return new WaitForFixedUpdate();
                }
                if (!IsTutorialStepInProgress)
                    break;
            }
            
            yield return new WaitForFixedUpdate();
        }

        ActivateStepObject(finalBarStep);
        // Init runs after activation, so the step's Awake and OnEnable have already run when it
        // receives its balloon text and selection.
        finalBarStep.Init("balloon.tutorial_finalbar.1", BalloonAppear.Selection.FinalWave);
    }

    private IEnumerator CoCheckMinigun()
    {
        if (minigunStep.IsPassed())
            yield break;

        // Matches where no battle unit was rageable never get this step.
        if (!UnitsManager.Instance.WasAnyBattleUnitRageable)
            yield break;

        var rageInfo = GameController.Instance.LeftTeam.WaterManager.Rage;

        while (true)
        {
            if (IsTutorialStepInProgress)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            // Waits for the rage resource to reach its maximum; this inner wait ignores
            // IsTutorialStepInProgress, so the check after the 2-second delay decides.
            while(rageInfo.Resource < rageInfo.MaxValue)
            {
                yield return new WaitForFixedUpdate();
            }
            
            var waitTime = 2f;
            var timeEnd = Time.fixedTime + waitTime;
            while (Time.fixedTime < timeEnd)
            {
                yield return new WaitForFixedUpdate();
            }
            if (!IsTutorialStepInProgress)
                break;

            yield return new WaitForFixedUpdate();
        }

        ActivateStepObject(minigunStep);
        minigunStep.Init("balloon.tutorial_minigun.1", BalloonAppear.Selection.RageButton);
    }

    /// <summary>
    /// Called from outside to arm CoCheckEliteUnit; the flag stays set, so the step triggers as
    /// soon as no other step is running.
    /// </summary>
    public void OnEliteHumanUnitSpawned()
    {
        didSpawnEliteHumanUnit = true;
    }

    private IEnumerator CoCheckEliteUnit()
    {
        if (tutorialEliteUnit.IsPassed())
            yield break;

        while (true)
        {
            if (IsTutorialStepInProgress)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }
            
            while (!didSpawnEliteHumanUnit)
            {
                yield return new WaitForFixedUpdate();
            }
            
            var waitTime = 1.5f;
            var timeEnd = Time.fixedTime + waitTime;
            while (Time.fixedTime < timeEnd)
            {
                yield return new WaitForFixedUpdate();
            }
            if (!IsTutorialStepInProgress)
                break;

            yield return new WaitForFixedUpdate();
        }
        
        ActivateStepObject(tutorialEliteUnit);
        tutorialEliteUnit.Init("balloon.tutorial_elite.1", BalloonAppear.Selection.EliteUnit);
    }

    #endregion

    private void ActivateStepObject(BaseTutorialStep step)
    {
        // Enabling the step's GameObject is what starts it; each step then runs its own flow from
        // Awake, OnEnable and Start.
        step.gameObject.SetActive(true);
    }
}
