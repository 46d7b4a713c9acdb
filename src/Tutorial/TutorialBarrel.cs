/*
 * Runs the barrel tutorial. It starts only when the barrel is selected for battle and the tutorial
 * is not yet passed, and it records itself as passed in Start. After the driver's short walk, the
 * battle pauses while the driver character shows the barrel balloon. The UI then returns and an
 * arrow points at the barrel hire button. Placing a barrel before any kill replays the driver with
 * a retry message and destroys the barrels. A barrel kill shows a success balloon, sends the
 * driver back and moves the arrow to the naked unit button. The step disables itself when that
 * unit is hired, no such button exists, or the battle ends.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class TutorialBarrel : BaseTutorialStep {
    /// <summary>
    /// Stays false until the driver first disappears. It decides whether OnResourcesCountChanged
    /// may show the arrow.
    /// </summary>
    private bool isShowingArrows;
    private bool isKilledSomebody;
    private bool isWaitingToHireNaked;
    private UnitsPanel unitsPanel;
    private Arrow arrow;
    private TextV2 barrelTip;
    /// <summary>
    /// True until the first barrel kill. It switches handlers between the barrel phase and the
    /// naked-unit phase.
    /// </summary>
    private bool isPointingToBarrel = true;
    /// <summary>
    /// Cleared once the naked arrow is shown or no button is found, so that branch can finish only
    /// once.
    /// </summary>
    private bool waitingToShowNakedArrow = true;

    public override string TutorialName
    {
        get
        {
            return "TutorialBarrel";
        }
    }

    public override bool CanStart
    {
        get
        {
            return base.CanStart && UnitsManager.Instance.UnitsSelectedForBattle.Contains(CreatureTemplate.CreatureType.item_barrel);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        unitsPanel = GameController.Instance.CanvasHudBattle.UnitsPanel;
        arrow = GameController.Instance.CanvasHudBattle.TutorialArrowHireUnit;
        barrelTip = GameController.Instance.CanvasHudBattle.DriverMenu.TextBarrelTip;

        // Starts zombie spawning and sets up the driver for Tutorial4: the short 37-unit walk and
        // no first balloon line.
        GameController.Instance.ZombieSpawner.BeginSpawn();

        DriverMoveFromBus.ChangeState(DriverState.Tutorial4);
        DriverMoveFromBus.gameObject.SetActive(true);
        DriverMoveFromBus.InitDistToMove(true);
        Balloon.BalloonDescId = "balloon.tutorial_4.1";

        barrelTip.text = LocalizationManager.Instance.Get("balloon.tutorial_4.5");
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverFirstAppeared;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingFirst;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        DriverMoveFromBus.DriverActionsCompleted += OnDriverActionsCompleted;
        GameController.Instance.UnitRegister.LeftUnitAdded += OnHumanAdded;
        GameController.Instance.BattleEnded += OnBattleEnded;
        Events.Instance.UnitKilledByBarrel += OnKilledByBarrel;
        WaterManager.ResourcesChanged += OnResourcesCountChanged;
        // Called once directly so the arrow matches the current water level before any change
        // event.
        OnResourcesCountChanged();
        unitsPanel.UnitHired += OnUnitHired;

        CreateTutorialZombie();
    }

    private void CreateTutorialZombie() {
        float baseX = GameController.Instance.RightTeam.Base.XZ.x;
        float offset = 120f;

        // Example: with the enemy base at x = 1000, posX = (1000 − 197) / 2 + 120 = 521.5.
        float posX = (baseX - 197f) / 2f + offset;
        float posZ = GameController.RoadMiddleZ;
        CreatureTemplate.CreatureType zombieCreatureType = CreatureTemplate.CreatureType.z_naked;
        GameController.Instance.ZombieSpawner.SpawnUnit(zombieCreatureType, posX, posZ, 1, Colors.DefaultUnitColor);
    }

    protected override void OnDisable()
    {
        // Removes every handler any phase may have added. Removing one that was never added has no
        // effect on a C# event.
        Driver.CharacterAppeared -= OnDriverFirstAppeared;
        Driver.CharacterAppeared -= OnDriverSuccessAppeared;
        Driver.CharacterAppeared -= OnDriverAppearedAfterBarrelFail;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelKill;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelFail;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        Driver.CharacterDisappeared -= OnDriverSuccessDisappear;
        DriverMoveFromBus.DriverActionsCompleted -= OnDriverActionsCompleted;
        
        Events.Instance.UnitKilledByBarrel -= OnKilledByBarrel;
        if (GameController.Instance != null) {
            GameController.Instance.UnitRegister.LeftUnitAdded -= OnHumanAdded;
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
        if (WaterManager != null) {
            WaterManager.ResourcesChanged -= OnResourcesCountChanged;
        }
        unitsPanel.UnitHired -= OnUnitHired;

        if (arrow != null) {
            arrow.gameObject.SetActive(false);
        }

        base.OnDisable();
    }

    private void Start() {
        // Makes the barrel hireable at once, shows the stripes without animation and hides the
        // HUD. The step is marked passed now, so it counts as passed even if left part way
        // through.
        GameController.Instance.CooldownManager.ForceCooldownEnd(CreatureTemplate.CreatureType.item_barrel);
        Stripes.Show(false);
        DisableUI();
        MakePassed();
    }

    private bool InitArrow(CreatureTemplate.CreatureType unitType) {
        CommonHireButton unitButton = unitsPanel.FindButton(unitType);
        if (unitButton == null) {
            return false;
        }

        RectTransform arrowTransform = (RectTransform)arrow.transform;
        arrowTransform.SetParent(unitButton.transform, false);
        // Puts the arrow above the button, at twice the sprite's half-height plus 20. For example,
        // extents.y = 0.5 gives 21.
        arrowTransform.localPosition = Vector3.up * (unitButton.ButtonImage.sprite.bounds.extents.y * 2f + 20f);

        return true;
    }

    /// <summary>
    /// Fires after the driver's walk. The character appears over a paused battle, and the
    /// first-appearance handler then shows the barrel balloon.
    /// </summary>
    private void OnDriverActionsCompleted()
    {
        FadeController.InstantHideFade();

        Driver.BeginAppearing();
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverFirstAppeared()
    {
        // One-shot: later appearances use the success or retry handlers instead.
        Driver.CharacterAppeared -= OnDriverFirstAppeared;

        Balloon.SetBarrelHireCost(UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.item_barrel).Rage);
        Balloon.ShowAgain(BalloonAppear.Selection.Barrel);
        Analytics.Instance.LogEventCompletedTutorial(4, 1);
    }

    private void OnDriverSuccessAppeared() 
    {
        // The success appearance resets water to the battle's starting amount before the rage bar
        // balloon is shown.
        WaterManager.Water.Resource = BattleParams.Instance.StartingManaResource;
        Balloon.SetRageBarText(WaterManager.MaxRage);
        Balloon.ShowAgain(BalloonAppear.Selection.RageBar);
    }

    private void OnDriverAppearedAfterBarrelFail()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.AimZombie);
    }

    private void OnDriverStartedDisappearingFirst()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
        barrelTip.gameObject.SetActive(true);
    }

    private void EnsureWaterAmount(CreatureTemplate.CreatureType type) {
        CreatureTemplate.CostInfo costInfo = UnitsManager.Instance.GetUnitCost(type);
        WaterManager.CompensateResources(costInfo);
    }

    private void OnUnitHired(CreatureTemplate.CreatureType type)
    {
        // In the barrel phase, hiring a barrel only hides the tip. In the naked phase, hiring the
        // naked unit ends the step.
        if (isPointingToBarrel) {
            if (type == CreatureTemplate.CreatureType.item_barrel) {
                barrelTip.gameObject.SetActive(false);
            }
        } else {
            if (isWaitingToHireNaked) {
                if (type == CreatureTemplate.CreatureType.h_naked) {
                    isWaitingToHireNaked = false;
                    gameObject.SetActive(false);
                }
            }
        }
    }
    private void OnDriverStartedDisappearingAfterBarrelFail()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();

        // Barrels are collected first so the register is not being iterated while units are
        // destroyed.
        List<ICommonBehaviour> list = new List<ICommonBehaviour>();
        foreach (var unit in GameController.Instance.UnitRegister.LeftUnits) {
            if (unit as BarrelBehaviour != null) {
                list.Add(unit);
            }
        }

        foreach (var unit in list) {
            unit.Destroy();
        }

        barrelTip.gameObject.SetActive(true);
        // Tops up water for a barrel and clears its cooldown so the player can retry straight
        // away. Both handlers then remove themselves.
        EnsureWaterAmount(CreatureTemplate.CreatureType.item_barrel);
        GameController.Instance.CooldownManager.ForceCooldownEnd(CreatureTemplate.CreatureType.item_barrel);
        Driver.CharacterAppeared -= OnDriverAppearedAfterBarrelFail;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelFail;
    }

    private void OnDriverDisappeared()
    {
        // Runs on every disappearance. It unpauses the battle, starts the driver's random spitting
        // (only the first call has effect), and allows the arrow. In the barrel phase it also tops
        // up water for a barrel.
        GameController.Instance.IsBattlePaused = false;
        TutorialManager.IsTutorialUIActive = false;
        DriverMoveFromBus.DoSpit();
        isShowingArrows = true;

        if (isPointingToBarrel) {
            EnsureWaterAmount(CreatureTemplate.CreatureType.item_barrel);
        }
        
    }

    private void OnHumanAdded(ICommonBehaviour unit)
    {
        // A barrel placed before any kill counts as a failed attempt. The driver reappears with
        // the retry balloon and a different disappear handler.
        if (unit.CreatureType == CreatureTemplate.CreatureType.item_barrel && !isKilledSomebody) {
            DisableUI();
            Balloon.BalloonDescId = "balloon.tutorial_4.3";
            Driver.CharacterAppeared += OnDriverAppearedAfterBarrelFail;
            Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
            Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingAfterBarrelFail;
            barrelTip.gameObject.SetActive(false);
            Stripes.Show(true);
            FadeController.InstantHideFade();
            Driver.BeginAppearing();
            GameController.Instance.IsBattlePaused = true;
            TutorialManager.IsTutorialUIActive = true;
        }
    }

    private void OnKilledByBarrel()
    {
        isPointingToBarrel = false;
        // Unsubscribed so later barrel kills or hires cannot trigger the success or retry flow
        // again.
        Events.Instance.UnitKilledByBarrel -= OnKilledByBarrel;
        GameController.Instance.UnitRegister.LeftUnitAdded -= OnHumanAdded;
        DisableUI();
        StartCoroutine(CoShowSuccessBalloon());
    }

    private System.Collections.IEnumerator CoShowSuccessBalloon() {
        float timeStart = Time.fixedTime;
        barrelTip.gameObject.SetActive(false);
        arrow.gameObject.SetActive(false);
        isShowingArrows = false;
        isKilledSomebody = true;
        // Waits one second of fixed time after the kill before the success balloon.
        while (Time.fixedTime - timeStart < 1f) {
            yield return new WaitForFixedUpdate();
        }

        Balloon.BalloonDescId = "balloon.tutorial_4.2";
        Analytics.Instance.LogEventCompletedTutorial(4, 2);
        Driver.CharacterAppeared += OnDriverSuccessAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingAfterBarrelKill;
        Driver.CharacterDisappeared += OnDriverSuccessDisappear;
        Stripes.Show(true);
        FadeController.InstantHideFade();
        Driver.BeginAppearing();
        GameController.Instance.IsBattlePaused = true;
        TutorialManager.IsTutorialUIActive = true;
    }

    private void OnDriverStartedDisappearingAfterBarrelKill()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();
    }

    private void OnDriverSuccessDisappear()
    {
        Driver.CharacterDisappeared -= OnDriverSuccessDisappear;
        // Sends the driver back to the bus and re-enables arrows, which now serve the naked-unit
        // phase.
        DriverMoveFromBus.Fallback();
        isShowingArrows = true;
    }

    private void OnResourcesCountChanged()
    {
        if (!isShowingArrows) {
            arrow.gameObject.SetActive(false);
        } else {
            if (isPointingToBarrel) {
                CreatureTemplate.CostInfo costInfo = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.item_barrel);
                InitArrow(CreatureTemplate.CreatureType.item_barrel);
                // The arrow shows only while a barrel is affordable. BoundResources is then called
                // with the barrel cost.
                arrow.gameObject.SetActive(WaterManager.CanSpendResources(costInfo));
                WaterManager.BoundResources(costInfo);
            } else if (waitingToShowNakedArrow) {
                // InitArrow returns false when the panel has no naked-unit button, and the step
                // then ends.
                if (InitArrow(CreatureTemplate.CreatureType.h_naked)) {
                    CreatureTemplate.CostInfo costInfo = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_naked);
                    if (WaterManager.CanSpendResources(costInfo)) {
                        waitingToShowNakedArrow = false;
                        arrow.gameObject.SetActive(true);
                        isWaitingToHireNaked = true;
                    }
                } else {
                    waitingToShowNakedArrow = false;
                    gameObject.SetActive(false);
                }
            }
        }
    }

    private void OnBattleEnded()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// These four HUD objects are hidden by DisableUI and restored by EnableUI.
    /// </summary>
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
