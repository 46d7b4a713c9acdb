/*
 * Scripted medkit tutorial step. On activation it starts zombie spawning, then waits until the
 * left team's bus finishes slowing and pauses the battle while the driver appears and points at
 * the medkit. When the driver leaves, the battle resumes, the step is marked passed and its object
 * is turned off. It is eligible only when a medkit is among the units chosen for battle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialMedkit : BaseTutorialStep
{
    #region Fields

    private BattleBus bus;

    #endregion

    #region Overrides

    public override string TutorialName { get { return "TutorialMedkit"; } }

    public override bool CanStart
    {
        // Besides the base condition, requires item_medkit among the units selected for battle;
        // TutorialManager reads this in Awake.
        get { return base.CanStart && UnitsManager.Instance.UnitsSelectedForBattle.Contains(CreatureTemplate.CreatureType.item_medkit); }
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();
        // The cast requires the left team spawner to be a HumanSpawner, or it throws
        // InvalidCastException; bus must be set here because OnEnable subscribes to it.
        bus = ((HumanSpawner)GameController.Instance.LeftTeam.Spawner).CarController;

        GameController.Instance.ZombieSpawner.BeginSpawn();

        Balloon.BalloonDescId = "balloon.tutorial_medkit.1";
    }

    private void Start()
    {
        DisableUI();
        Stripes.Show(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearing;

        bus.CarSlowsFinished += OnBusSlowsFinished;
    }

    protected override void OnDisable()
    {
        bus.CarSlowsFinished -= OnBusSlowsFinished;

        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearing;
        Driver.CharacterDisappeared -= OnDriverDisappeared;

        base.OnDisable();
    }

    private void OnBusSlowsFinished()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();

        // Stays paused until OnDriverDisappeared.
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.Medkit);
    }

    private void OnDriverStartedDisappearing()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;

        MakePassed();
        // Deactivation runs OnDisable, removing the bus and driver handlers.
        gameObject.SetActive(false);
    }

    #region UI disabling

    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;

        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }

    #endregion
}
