/*
 * Base component for one tutorial step in a battle. It gives subclasses shortcuts, through
 * GameController, to the driver menu, stripes, fade controller and the left team's water manager.
 * While the component is enabled it raises TutorialManager's step-in-progress and tutorial-UI
 * flags. Because the enable and disable handlers throw when the flag is already set or already
 * cleared, only one step can be enabled at a time. Subclasses list the HUD objects that DisableUI
 * and EnableUI hide and restore. The passed state is kept in TutorialStorage under TutorialName.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseTutorialStep : MonoBehaviour {
    protected DriverMenu DriverMenu { get { return GameController.Instance.CanvasHudBattle.DriverMenu; } }
    protected Character Driver { get { return DriverMenu.Driver; } }
    protected BalloonAppear Balloon { get { return DriverMenu.Balloon; } }
    protected Stripes Stripes { get { return GameController.Instance.CanvasHudBattle.Stripes; } }
    protected BattleFadeController FadeController { get { return GameController.Instance.FadeController; } }
    protected DriverMoveFromBus DriverMoveFromBus { get; private set; }
    protected bool IsUiDisabled { get; private set; }

    public abstract string TutorialName { get; }

    public virtual bool CanStart
    {
        get
        {
            return !IsPassed();
        }
    }

    protected abstract IEnumerable<GameObject> GetElementsToDisable();

    private WaterManager waterManager;
    /// <summary>
    /// Resolved lazily and cached. It stays null while no GameController exists.
    /// </summary>
    protected WaterManager WaterManager
    {
        get
        {
            if (waterManager == null && GameController.Instance != null) {
                waterManager = GameController.Instance.LeftTeam.WaterManager;
            }
            return waterManager;
        }
    }

    protected virtual void Awake()
    {
        // The cast to HumanSpawner throws if the left spawner is another type. Subclasses
        // overriding Awake must call this first.
        DriverMoveFromBus = ((HumanSpawner)GameController.Instance.LeftTeam.Spawner).CarController.DriverMoveFromBus;
    }

    protected virtual void OnEnable()
    {
        if (TutorialManager.IsTutorialStepInProgress) {
            throw new UnityException("TutorialManager.IsTutorialStepInProgress is already true");
        }
        TutorialManager.IsTutorialStepInProgress = true;
        TutorialManager.IsTutorialUIActive = true;
        Debug.Log("IsTutorialStepInProgress = true");
    }

    protected virtual void OnDisable()
    {
        if (!TutorialManager.IsTutorialStepInProgress) {
            throw new UnityException("TutorialManager.IsTutorialStepInProgress is already false");
        }
        TutorialManager.IsTutorialUIActive = false;
        TutorialManager.IsTutorialStepInProgress = false;
        Debug.Log("IsTutorialStepInProgress = false");
    }

    protected void DisableUI() {
        IsUiDisabled = true;

        foreach (var go in GetElementsToDisable()) {
            // Objects with a CanvasGroup stay active but become invisible and ignore input.
            // Objects without one are deactivated instead. EnableUI reverses the same choice.
            if (go != null) {
                CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
                if (canvasGroup != null) {
                    canvasGroup.alpha = 0;
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                } else {
                    go.gameObject.SetActive(false);
                }
            }
        }
    }

    protected void EnableUI() {
        IsUiDisabled = false;

        foreach (var go in GetElementsToDisable()) {
            if (go != null) {
                CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
                if (canvasGroup != null) {
                    canvasGroup.alpha = 1;
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                } else {
                    go.gameObject.SetActive(true);
                }
            }
        }
    }

    public virtual bool IsPassed()
    {
        return TutorialStorage.Instance.IsTutorialPassed(TutorialName);
    }

    protected void MakePassed()
    {
        Debug.Log("BaseTutorialStep.MakePassed " + TutorialName);
        TutorialStorage.Instance.UpdateTutorial(TutorialName);
    }
}
