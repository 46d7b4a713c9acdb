/*
 * Runs the first scripted tutorial step in two parts. First, a driver character pauses the battle
 * and points at hiring a naked unit. After the first hire, once water again covers a naked unit's
 * cost, the driver returns to point at the water bar. Driver events are wired to the first-part
 * handlers in OnEnable, swapped to the second-part handlers in OnResourcesCountChanged, and both
 * sets are removed in OnDisable. One enemy zombie is spawned for the player to fight, and the hire
 * arrow shows only while the UI is enabled and the cost is affordable.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TutorialHireNaked : BaseTutorialStep
{
    #region Fields

    /// <summary>
    /// Cost of one naked unit, read in Start; used both for CompensateResources and to decide when
    /// another hire is affordable.
    /// </summary>
    private CreatureTemplate.CostInfo nakedCost;
    /// <summary>
    /// Hires seen by this step; the first hire reveals the water and rage bars, and a count of at
    /// least one gates the second part.
    /// </summary>
    private int purchasesCount;
    /// <summary>
    /// Set once the second part starts, so the driver handler swap in OnResourcesCountChanged
    /// happens only once.
    /// </summary>
    private bool didShowSecondPart;
    private Arrow unitTutorialArrow;

    #endregion

    #region Overrides

    public override string TutorialName { get { return "TutorialStep1"; } }

    #endregion

    #region Unity events

    protected override void Awake()
    {
        base.Awake();

        // The arrow comes from the battle HUD and is re-parented under the naked unit button in
        // Start.
        unitTutorialArrow = GameController.Instance.CanvasHudBattle.TutorialArrowHireUnit;

        DriverMoveFromBus.gameObject.SetActive(true);
        DriverMoveFromBus.InitDistToMove(false);

        Balloon.BalloonDescId = "balloon.tutorial_1.2";
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The tutorial zombie is created on each enable, before any driver events are hooked.
        CreateTutorialZombie();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;

        DriverMoveFromBus.DriverActionsCompleted += OnDriverActionsCompleted;

        WaterManager.ResourcesChanged += OnResourcesCountChanged;
        GameController.Instance.BattleEnded += OnBattleEnded;

        Events.Instance.UnitHired += this.OnUnitHired;
    }

    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;

        // The second-part handlers are removed too, since OnResourcesCountChanged may have swapped
        // them in; removing a handler that was never added does nothing in C#.
        Driver.CharacterAppeared -= OnDriverSecondAppeared;
        Driver.CharacterDisappeared -= OnDriverSecondDisappeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartSecondDisappear;

        DriverMoveFromBus.DriverActionsCompleted -= OnDriverActionsCompleted;

        // Null checks cover teardown when the water manager or the game controller may already be
        // gone.
        if (WaterManager != null)
        {
            WaterManager.ResourcesChanged -= OnResourcesCountChanged;
        }

        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }

        Events.Instance.UnitHired -= this.OnUnitHired;

        base.OnDisable();
    }

    private void Start()
    {
        nakedCost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_naked);

        Stripes.Show(false);

        // The water manager is switched off until the first hire, and it receives the naked cost
        // through CompensateResources while off.
        WaterManager.SetActive(false);
        WaterManager.CompensateResources(nakedCost);

        var nakedButton = GameController.Instance.CanvasHudBattle.UnitsPanel.FindButton(CreatureTemplate.CreatureType.h_naked);
        // If the units panel has no naked button, the arrow keeps its original parent and
        // position.
        if (nakedButton != null)
        {
            unitTutorialArrow.transform.SetParent(nakedButton.transform, false);
            // Places the arrow above the button at the sprite height (twice its half-height
            // extent) plus 20; for example, extents.y of 30 gives a local offset of 80 upward.
            unitTutorialArrow.transform.localPosition = Vector3.up*(nakedButton.ButtonImage.sprite.bounds.extents.y*2f + 20f);
        }

        // UI is disabled before UpdateArrow, so the arrow starts hidden.
        DisableUI();
        UpdateArrow();

        // The water and rage bars stay hidden until OnUnitHired sees the first hire.
        MenuManager.Instance.WaterBar.gameObject.SetActive(false);
        MenuManager.Instance.RageBar.SetActive(false);
    }
    
    private void CreateTutorialZombie()
    {
        var stepSize = 100;
        // The zombie sits 100 units short of the right team base along x, at the middle of the
        // road in z; for RoadMinZ -40 and RoadMaxZ 60 that is z = 10.
        var posX = GameController.Instance.RightTeam.Base.XYZ.x - stepSize;
        var centerZ = GameController.RoadMinZ + (GameController.RoadMaxZ - GameController.RoadMinZ)/2f;

        var unitType = CreatureTemplate.CreatureType.z_naked;

        var battleUnit = Instantiate(GameController.Instance.BattleUnitPrefab) as BattleUnit;
        // If Init fails, the unit gets no position, layer or behaviour.
        if (!battleUnit.Init(unitType, Colors.DefaultUnitColor))
            return;

        battleUnit.gameObject.layer = Layers.LayerRightTeamVictim;

        var tr = battleUnit.transform;
        tr.position = new Vector3(posX, 0, centerZ);

        // The added TutorialZombieBehaviour makes it a right-team melee zombie with no
        // resurrection.
        var unitBehaviour = battleUnit.gameObject.AddComponent<TutorialZombieBehaviour>();
        unitBehaviour.VisualType = unitType;
        unitBehaviour.InitMeleeZombie(UnitTeam.Right, unitType, battleUnit, -1, CommonUnitBehaviour.ResurrectType.None, false);
    }

    #endregion

    #region Driver events

    /// <summary>
    /// Driver ended changing starting points. Send driver to battle map
    /// </summary>
    private void OnDriverActionsCompleted()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();

        // The battle stays paused until OnDriverDisappeared, covering the whole time the driver
        // talks.
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.Empty);
    }

    private void OnDriverStartDisappear()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        // UI is enabled before UpdateArrow so the arrow can reappear if the naked cost is
        // affordable.
        EnableUI();
        UpdateArrow();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        TutorialManager.IsTutorialUIActive = false;
        DriverMoveFromBus.DoSpit();
    }

    #endregion
     
    private void OnUnitHired(CreatureTemplate.CreatureType unitId)
    {
        // Every hire counts regardless of unit type; only reaching a count of 1 reveals the bars
        // and activates water.
        purchasesCount ++;
        if (purchasesCount == 1)
        {
            MenuManager.Instance.WaterBar.gameObject.SetActive(true);
            MenuManager.Instance.RageBar.SetActive(true);
            WaterManager.SetActive(true);
        }
    }

    private void OnResourcesCountChanged()
    {
        // start second part after hiring 1 naked: explain to click 3d water bar
        if (!didShowSecondPart && purchasesCount >= 1 && WaterManager.CanSpendResources(nakedCost))
        {
            // Set first so that a resources change raised during the rest of this block would not
            // start the second part again.
            didShowSecondPart = true;

            DisableUI();
            Balloon.BalloonDescId = "balloon.tutorial_1.3";

            // The first-part driver handlers are replaced before the driver reappears, so the same
            // Driver events now run the water bar explanation.
            Driver.CharacterAppeared -= OnDriverAppeared;
            Driver.CharacterDisappeared -= OnDriverDisappeared;
            Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;

            Driver.CharacterAppeared += OnDriverSecondAppeared;
            Driver.CharacterDisappeared += OnDriverSecondDisappeared;
            Driver.CharacterStartedDisappearing += OnDriverStartSecondDisappear;

            Stripes.Show(true);

            FadeController.InstantHideFade();
            Driver.BeginAppearing();

            // Both flags stay set until OnDriverSecondDisappeared clears them.
            GameController.Instance.IsBattlePaused = true;
            TutorialManager.IsTutorialUIActive = true;
        }

        // Runs on every resource change, so the arrow follows affordability for the rest of the
        // battle.
        UpdateArrow();
    }

    private void UpdateArrow()
    {
        // Visible only while the UI is enabled and water covers one naked unit.
        unitTutorialArrow.gameObject.SetActive(!IsUiDisabled && WaterManager.CanSpendResources(nakedCost));
    }

    #region Second step

    private void OnDriverSecondAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.WaterBar);
        
        Analytics.Instance.LogEventCompletedTutorial(1, Analytics.TutorialStep.Tap3DBar);
    }

    private void OnDriverStartSecondDisappear()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
        UpdateArrow();
    }

    private void OnDriverSecondDisappeared()
    {
        TutorialManager.IsTutorialUIActive = false;

        GameController.Instance.IsBattlePaused = false;

        // Only the second part marks the step passed; this handler does not deactivate the object,
        // OnBattleEnded does.
        MakePassed();
        DriverMoveFromBus.DoSpit();
    }

    #endregion

    private void OnBattleEnded()
    {
        // Deactivating runs OnDisable, which removes every subscription this step made.
        gameObject.SetActive(false);
    }

    #region UI disabling

    /// <summary>
    /// Lazily yields the HUD objects this step lists for the base step's UI disabling; each
    /// enumeration reads GameController.Instance anew.
    /// </summary>
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;

        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }

    #endregion
}
