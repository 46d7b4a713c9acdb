/*
 * Scripted morale tutorial step, activated by TutorialManager when a left-team human's morale is
 * low. Activation itself starts the flow: Awake shows stripes, disables UI, brings in the driver
 * and pauses the battle. The driver's appearance shows a balloon pointing at the morale icon. The
 * driver's departure restores the UI, resumes the battle, marks the step passed and deactivates
 * the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialMorale : BaseTutorialStep
{
    #region Overrides

    public override string TutorialName { get { return "TutorialMorale"; } }

    public override bool CanStart
    {
        // Throws InvalidOperationException; TutorialManager activates this step from its morale
        // coroutine without reading CanStart.
        get { throw new System.InvalidOperationException(); }
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();

        Balloon.BalloonDescId = "balloon.tutorial_morale.1";

        Stripes.Show(false);
        DisableUI();

        FadeController.InstantHideFade();
        // Awake runs before OnEnable on first activation, so the driver starts appearing just
        // before the driver handlers are attached.
        Driver.BeginAppearing();

        GameController.Instance.IsBattlePaused = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;
    }

    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
        Driver.CharacterDisappeared -= OnDriverDisappeared;

        base.OnDisable();
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.MoraleIcon);
    }

    private void OnDriverStartDisappear()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;

        MakePassed();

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
