/*
 * Runs a one-off tutorial step that points at the noise bar inside the driver's speech balloon.
 * Start marks the step passed, shows the stripes, hides the fade at once, starts the driver's
 * entrance, disables the listed HUD objects and pauses the battle. Driver and balloon events then
 * move it on: the balloon opens with the noise bar selected, and the bar pulses once the text is
 * shown. When the driver starts leaving, the UI comes back. When the driver is gone, the battle
 * resumes and the object deactivates, which removes the handlers added in OnEnable.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UnscriptedNoiseStep : BaseTutorialStep
{
    private CanvasGroup noiseBarInBalloon;

    public override string TutorialName
    {
        get { return "TutorialNoise"; }
    }

    /// <summary>
    /// Reading this always throws InvalidOperationException, so this step has to be started without
    /// asking CanStart.
    /// </summary>
    public override bool CanStart
    {
        get { throw new InvalidOperationException(); }
    }

    protected override void Awake()
    {
        base.Awake();

        // The noise bar is cached here so that OnDriverAppeared and OnBalloonTextAppeared can
        // change its alpha. The balloon key is set before Start shows the balloon.
        noiseBarInBalloon = GameController.Instance.CanvasHudBattle.DriverMenu.Balloon.NoiseBar;
        Balloon.BalloonDescId = "balloon.tutorial_noise.1";
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;

        Balloon.BalloonTextAppeared += OnBalloonTextAppeared;
        Balloon.BalloonTextDisappeared += OnBalloonTextDisappeared;
    }

    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
        Driver.CharacterDisappeared -= OnDriverDisappeared;

        Balloon.BalloonTextAppeared -= OnBalloonTextAppeared;
        Balloon.BalloonTextDisappeared -= OnBalloonTextDisappeared;

        base.OnDisable();
    }

    private void Start()
    {
        MakePassed();

        Stripes.Show(true);
        FadeController.InstantHideFade();

        Driver.BeginAppearing();

        DisableUI();

        // pause battle updates (zombie spawns, time)
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverAppeared()
    {
        // The bar starts invisible so it shows up only when OnBalloonTextAppeared starts the
        // pulse.
        noiseBarInBalloon.alpha = 0f;
        Balloon.ShowAgain(BalloonAppear.Selection.NoiseBar);
    }

    private void OnDriverStartDisappear()
    {
        Stripes.Hide(true);
        Balloon.Hide();

        EnableUI();
    }

    private void OnBalloonTextAppeared()
    {
        noiseBarInBalloon.alpha = 0f;
        // With SetLoops(-1, Yoyo) the fade runs 0 to 1 to 0 forever, half a second each way.
        // SetUpdate(true) runs it on unscaled time, so Time.timeScale does not affect it.
        noiseBarInBalloon.DOFade(1f, 0.5f)
                         .SetLoops(-1, LoopType.Yoyo)
                         .SetUpdate(true);
    }

    private void OnBalloonTextDisappeared()
    {
    }

    private void OnDriverDisappeared()
    {
        // This undoes the pause set in Start. Deactivating then runs OnDisable, which removes
        // every handler added in OnEnable.
        GameController.Instance.IsBattlePaused = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// This is an iterator, so GameController.Instance is read only when the sequence is
    /// enumerated, not when the method is called.
    /// </summary>
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BottomPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
