/*
 * Serves as a general base for tutorial steps in which the driver character shows a speech balloon
 * with a chosen part of the HUD selected. Init stores the selection and the balloon text key, and
 * it must run before the driver appears, because OnDriverAppeared passes that selection to the
 * balloon. The flow runs Start, then the driver appears, starts leaving and is gone. Along the way
 * it pauses the battle, shows and hides the stripes and balloon, disables and re-enables HUD
 * objects, and finally resumes the battle and deactivates the step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UnscriptedStep : BaseTutorialStep
{
    private BalloonAppear.Selection selection;

    protected UnscriptedStep()
    {
    }

    /// <summary>
    /// Reading this always throws, so subclasses are started directly rather than after a CanStart
    /// check.
    /// </summary>
    public override bool CanStart
    {
        get { throw new InvalidOperationException(); }
    }

    public void Init(string ballonMessageKey, BalloonAppear.Selection selection)
    {
        this.selection = selection;

        Balloon.BalloonDescId = ballonMessageKey;

        // Only the rage button selection also sets the balloon's minigun cost, and it uses
        // WaterManager.MaxRage for it.
        if (selection == BalloonAppear.Selection.RageButton)
        {
            Balloon.SetMinigunRageCost(WaterManager.MaxRage);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;
        Driver.CharacterDisappeared += OnDriverDisappeared;
    }

    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
        Driver.CharacterDisappeared -= OnDriverDisappeared;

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

    /// <summary>
    /// This uses the selection stored by Init; if Init never ran, the field keeps its default enum
    /// value.
    /// </summary>
    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(selection);
    }

    private void OnDriverStartDisappear()
    {
        Stripes.Hide(true);
        Balloon.Hide();

        EnableUI();
    }

    private void OnDriverDisappeared()
    {
        // Resumes the battle paused in Start. SetActive(false) triggers OnDisable, which removes
        // the driver handlers.
        GameController.Instance.IsBattlePaused = false;
        gameObject.SetActive(false);
    }

    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BottomPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
