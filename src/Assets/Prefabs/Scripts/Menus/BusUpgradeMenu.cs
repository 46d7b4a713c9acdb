/*
 * Drives the bus upgrade window. It renders a live bus model through a dedicated camera into a
 * screen-sized render texture, lists slot buttons for mounting, removing and repainting parts,
 * shows the parameter panels and the level-upgrade button, and loops a blink animation over two
 * canvas groups. Awake sets up the camera, equips parts and builds the slot buttons once; Show
 * creates the bus presenter and the blink sequence, and Hide destroys both. While the window is
 * enabled, manager events for coins, rank, parts and upgrades refresh the interface or the
 * buttons. Any change to the bus sets a flag so that Hide triggers one synchronization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using RuntimePlatform = UnityEngine.RuntimePlatform;

public class BusUpgradeMenu : WindowMenu {
    /// <summary>
    /// Resting alpha of the darkness group; every blink fades back to this value.
    /// </summary>
    private const float NormalDarkness = 0.6f;
    /// <summary>
    /// Resting alpha of the light group, restored at the end of each blink.
    /// </summary>
    private const float NormalLight = 1f;
    /// <summary>
    /// Fade-in time of the first blink, and also the hold inserted between every blink's fade-in
    /// and fade-out.
    /// </summary>
    private const float DarkTime = 0.01f;

    /// <summary>
    /// Owns one instantiated parameter panel and the feature it shows, so the panel can be
    /// re-initialized on each interface refresh.
    /// </summary>
    private class UnitParamsPanelData {
        private BusManager.Feature panelType;
        private UnitParamPanel instance;

        public UnitParamsPanelData(UnitParamPanel prefab, RectTransform holder, BusManager.Feature panelType) {
            this.panelType = panelType;
            // Instantiated with instantiateInWorldSpace false, so the panel keeps its prefab's
            // local layout under the holder.
            instance = (UnitParamPanel) Instantiate(prefab, holder, false);
        }

        /// <summary>
        /// Re-runs the panel's Init with the stored feature; called for every panel on each
        /// UpdateParamsPanels pass.
        /// </summary>
        public void Update() {
            instance.Init(panelType);
        }

        /// <summary>
        /// True when the panel's next-value text color is white; UpdateParamsPanels hides the
        /// next-level label only when every panel reports this.
        /// </summary>
        public bool IsWhiteText() {
            return instance.NextValueColor == UnitParamPanel.TextColor.White;
        }
    }

    /// <summary>
    /// Features that get a parameter panel, in display order; UpdateParamsPanels creates one panel
    /// per entry.
    /// </summary>
    private static readonly BusManager.Feature[] UpgradePanels = new[] {
        BusManager.Feature.Durability, BusManager.Feature.Damage, BusManager.Feature.Slots
    };

    [SerializeField] private UnitParamPanel unitParamPanelPrefab;

    [SerializeField] private RectTransform unitParamPanelsHolder;

    [SerializeField] private TextV2 nextLevel;
    [SerializeField] private RectTransform nextLevelPlaceHolder;
    [SerializeField] private TextV2 upgradeText;

    [SerializeField] private CostNameplate buttonUpgradeCost;

    [SerializeField] private Button buttonUpgrade;
    [SerializeField] private MaterialGroupReplacer buttonUpgradeMaterial;
    [SerializeField] private GreenGlow buttonUpgradeGlow;

    [SerializeField] private BusPresenter busPresenterPrefab;

    [SerializeField] private BusStorage storage;
    [SerializeField] private RawImage busRender;

    [SerializeField] private RectTransform slotButtonsHolder;
    [SerializeField] private ScrollRect slotButtonsScroll;
    [SerializeField] private BusUpgradeScriptable scriptable;
    
    [SerializeField] private CanvasGroup darknessGroup;
    [SerializeField] private CanvasGroup lightGroup;

    [SerializeField] private TextV2 textButtonBack;
    [SerializeField] private TextV2 textCurrentLevel;
    
    /// <summary>
    /// Created by InitMenu and destroyed by Hide, so it is null while the window is hidden.
    /// </summary>
    private BusPresenter busPresenter;
    private Camera busCamera;
    /// <summary>
    /// Screen-sized texture created in InitCamera, used both as busCamera's target and as
    /// busRender's displayed image.
    /// </summary>
    private RenderTexture busTexture;
    /// <summary>
    /// Set by any part, paint or level change while shown; Show clears it, and Hide synchronizes
    /// only when it is set.
    /// </summary>
    private bool needSyncOnHide;
    /// <summary>
    /// Looping blink tween. It is killed in Show before a new one is built and again in Hide, and
    /// its OnKill callback nulls this field.
    /// </summary>
    private Sequence blinkSequence;

    /// <summary>
    /// Built lazily on the first UpdateParamsPanels call and kept for the menu's lifetime.
    /// </summary>
    private UnitParamsPanelData[] panels;

    private List<BusSlotButton> slotButtons;

    #region MonoBehaviour

    /// <summary>
    /// Runs once per menu instance. The camera and render texture are set up here and released in
    /// OnDestroy, and a slot button is created for each slot info before all of them are
    /// initialized together.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonUpgrade.onClick.AddListener(OnButtonUpgradeClicked);

        busCamera = MapController.Instance.BusCamera;
        InitCamera();
        
        // Passes the current bus and all slots of its model to the parts manager before any slot
        // button reads part state.
        CarPartsManager.Instance.EquipPartsWithoutSlot(BusManager.Instance.CurrentBus, scriptable.GetAllSlots());

        slotButtons = new List<BusSlotButton>();
        foreach (var info in BusManager.Instance.SlotInfos) {
            CreateSlotButton(info);
        }
        // Buttons are initialized only after every one has been created and added to the list.
        UpdateSlotButtons();
    }

    /// <summary>
    /// Turns the upgrade button's material replacer off before the base teardown, then restores the
    /// main camera and drops the render texture.
    /// </summary>
    protected override void OnDestroy() {
        if (buttonUpgradeMaterial.enabled) {
            buttonUpgradeMaterial.enabled = false;
        }
        ClearCamera();
        base.OnDestroy();
    }

    /// <summary>
    /// These subscriptions must stay paired with the removals in OnDisable; each handler only
    /// refreshes UI or buttons.
    /// </summary>
    private void OnEnable() {
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;
        RankStorage.Instance.LevelGained += OnRankChanged;
        CarPartsManager.Instance.PartsChanged += OnCarPartsChanged;
        BusManager.Instance.BusUpgraded += OnBusUpgraded;
    }

    private void OnDisable() {
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
        RankStorage.Instance.LevelGained -= OnRankChanged;
        CarPartsManager.Instance.PartsChanged -= OnCarPartsChanged;
        BusManager.Instance.BusUpgraded -= OnBusUpgraded;
    }

    /// <summary>
    /// Both flags are ignored; any parts change re-initializes every slot button.
    /// </summary>
    private void OnCarPartsChanged(bool partsAdded, bool partsRemoved) {
        UpdateSlotButtons();
    }

    private void OnBusUpgraded() {
        UpdateSlotButtons();
    }

    #endregion

    private void UpdateSlotButtons() {
        foreach (var button in slotButtons) {
            button.InitBusButton();
        }
    }

    /// <summary>
    /// Instantiates the prefab chosen by button type and parents it without keeping world position.
    /// It then hooks the button's four events to this menu and passes the scroll viewport to Setup
    /// before storing the button.
    /// </summary>
    private void CreateSlotButton(BusManager.SlotInfo info) {
        var button = Instantiate(scriptable.GetButtonPrefab(info.ButtonType));
        button.transform.SetParent(slotButtonsHolder, false);
        button.BusRepainted += OnBusRepainted;
        button.PartRemoved += OnPartRemoved;
        button.PartPlaced += OnPartPlaced;
        button.OpeningPutItemMenu += OnSlotButtonOpeningPutItemMenu;
        button.Setup(info, slotButtonsScroll.viewport);
        slotButtons.Add(button);
    }

    /// <summary>
    /// Stops scroll inertia so the list stays put while the put-item menu opens.
    /// </summary>
    private void OnSlotButtonOpeningPutItemMenu() {
        slotButtonsScroll.StopMovement();
    }

    #region Действия над автомобилем

    /// <summary>
    /// Adds the part to the displayed model, plays the mount sound and touch effect, then refreshes
    /// the interface and all slot buttons.
    /// </summary>
    private void OnPartPlaced(OwnedPart part) {
        needSyncOnHide = true;
        busPresenter.SpawnPart(part);
        SoundManager.Instance.PlayBusPartMount(true);
        busPresenter.Skin.LayerEffects.StartRollingTouch();
        UpdateInterface();
        UpdateSlotButtons();
    }

    /// <summary>
    /// The model part is always removed. When replacing is true, the sound, effect and refreshes
    /// are skipped here; OnPartPlaced performs them for a placed part.
    /// </summary>
    private void OnPartRemoved(OwnedPart part, bool replacing) {
        needSyncOnHide = true;
        busPresenter.RemovePart(part);

        if (!replacing) {
            SoundManager.Instance.PlayBusPartMount(false);
            busPresenter.Skin.LayerEffects.StartRollingTouch();
            UpdateInterface();
            UpdateSlotButtons();
        }
    }

    /// <summary>
    /// Respawns the whole bus model so the new paint is shown; slot buttons are not refreshed here.
    /// </summary>
    private void OnBusRepainted() {
        needSyncOnHide = true;
        SoundManager.Instance.PlayBusSpray();
        busPresenter.SpawnBus();
        busPresenter.Skin.LayerEffects.StartRollingTouch();
    }

    #endregion

    #region Обновление состояния

    private void OnCoinsChanged(int current, int delta) {
        UpdateInterface();
    }

    private void OnRankChanged() {
        UpdateInterface();
    }

    /// <summary>
    /// InitMenu must run here because ShowCompleted uses the presenter it creates. The blink
    /// sequence is rebuilt from resting alphas each time the window opens.
    /// </summary>
    public override void Show() {
        base.Show();
        UpgradesAvailableController.Instance.HideCarsNotification();
        InitMenu();
        busCamera.gameObject.SetActive(true);
        busRender.gameObject.SetActive(true);
        needSyncOnHide = false;

        MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar, true);

        if (blinkSequence != null) {
            blinkSequence.Kill();
            blinkSequence = null;
        }

        // Resets the alphas so a sequence killed mid-blink does not leave the groups faded.
        darknessGroup.alpha = NormalDarkness;
        lightGroup.alpha = NormalLight;

        // Timeline per loop: a 3 s rest, then a blink from 3.00 to 3.12 (0.01 in, 0.01 hold, 0.1
        // out). Shift becomes 3.12+1.5=4.62, a second blink runs 4.62 to 4.77, shift becomes
        // 4.77+0.1=4.87, and a third blink runs 4.87 to 5.02 before the sequence restarts.
        blinkSequence = DOTween.Sequence();
        float shift = 3f;
        AppendBlink(DarkTime, 0.1f, NormalLight, 0.1f, ref shift);
        shift += 1.5f;
        AppendBlink(0.07f, 0.07f, 0.7f, 0.7f, ref shift);
        shift += 0.1f;
        AppendBlink(0.07f, 0.07f, 0.7f, 0.3f, ref shift);

        // A value of -1 loops forever; the sequence lives until Show or Hide kills it.
        blinkSequence.SetLoops(-1);
        // Clears the field when the sequence is killed, so later null checks see it gone.
        blinkSequence.OnKill(() => { blinkSequence = null; });
    }

    /// <summary>
    /// Runs after the show transition and relies on the busPresenter created in Show.
    /// </summary>
    public override void ShowCompleted() {
        base.ShowCompleted();
        busPresenter.Skin.LayerEffects.Jump();
    }

    /// <summary>
    /// Inserts one blink at time: both groups fade to the given alphas over fadeInTime, hold for
    /// DarkTime, then fade back to the resting alphas over fadeOutTime. Time is advanced past the
    /// blink so the caller can chain the next one. Example: time 3, fadeIn 0.01 and fadeOut 0.1
    /// give inserts at 3 and 3.02 and leave time at 3.12.
    /// </summary>
    private void AppendBlink(float fadeInTime, float fadeOutTime, float darkness, float light, ref float time) {
        blinkSequence.Insert(time, darknessGroup.DOFade(darkness, fadeInTime));
        blinkSequence.Insert(time, lightGroup.DOFade(light, fadeInTime));
        time += fadeInTime;

        time += DarkTime;

        blinkSequence.Insert(time, darknessGroup.DOFade(NormalDarkness, fadeOutTime));
        blinkSequence.Insert(time, lightGroup.DOFade(NormalLight, fadeOutTime));
        time += fadeOutTime;
    }

    /// <summary>
    /// Destroys the presenter, so the next Show builds a fresh one. The camera and image are only
    /// deactivated, and the render texture is kept until OnDestroy.
    /// </summary>
    public override void Hide() {
        base.Hide();
        Destroy(busPresenter.gameObject);
        busPresenter = null;
        buttonUpgradeGlow.gameObject.SetActive(false);
        busCamera.gameObject.SetActive(false);
        busRender.gameObject.SetActive(false);

        if (needSyncOnHide) {
            // Runs once per showing, and only if the bus changed.
            SyncManager.Instance.Synchronize(false);
        }

        if (blinkSequence != null) {
            blinkSequence.Kill();
            blinkSequence = null;
        }
    }

    /// <summary>
    /// The main camera is turned off while this menu exists. Orthographic size is half the view
    /// height in world units, so height/(2*zoom) makes one unit cover zoom pixels; for example,
    /// 1080 px at zoom 2 gives size 270. The texture matches the screen, with a 24-bit depth buffer
    /// and point filtering.
    /// </summary>
    private void InitCamera() {
        MapController.Instance.ToggleMainCamera(false);
        busCamera.orthographicSize = Screen.height / (float) (2 * ScreenUtils.GetZoomForHUD());
        busTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32,
            RenderTextureReadWrite.Default);
        busTexture.filterMode = FilterMode.Point;
        busTexture.name = "BusAreaRT";
        busCamera.targetTexture = busTexture;
        busRender.texture = busTexture;
    }

    /// <summary>
    /// Reverses InitCamera; the null checks on the managers let this run during teardown.
    /// </summary>
    private void ClearCamera() {
        if (MapController.Instance != null) {
            MapController.Instance.ToggleMainCamera(true);
        }
        busCamera.gameObject.SetActive(false);
        busRender.texture = null;
        busTexture.DiscardContents();
        busTexture = null;
        busCamera.targetTexture = null;

        if (Game.Instance != null) {
            Game.Instance.UnloadUnusedAssetsInNextFrame();
        }
    }

    /// <summary>
    /// Refreshes the UI, creates and positions the presenter under the bus camera only if none
    /// exists, then spawns the bus model.
    /// </summary>
    private void InitMenu() {
        UpdateInterface();

        if (busPresenter == null) {
            busPresenter = Instantiate(busPresenterPrefab);
            busPresenter.transform.SetParent(MapController.Instance.BusCamera.transform, false);
            var offset = new Vector3(-59f, 10, 50);
            busPresenter.transform.localPosition += offset;
            busPresenter.ShadowZ = 100f;

            // A debug controller is attached only in non-production builds running in the Windows
            // editor.
            if (!Game.IsProduction && Application.platform == RuntimePlatform.WindowsEditor) {
                busPresenter.gameObject.AddComponent<BusDebugController>().Init(busPresenter);
            }
        }

        busPresenter.SpawnBus();
    }

    /// <summary>
    /// Rebuilds every text and the upgrade button state from BusManager. It is called on show, on
    /// coin and rank changes, when a part is placed or removed, and after an upgrade.
    /// </summary>
    private void UpdateInterface() {
        textButtonBack.text = LocalizationManager.Instance.Get("gui.btn.back");
        nextLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.nextLevel");

        var levelFormat = LocalizationManager.Instance.Get("gui.menu.levelNumber");
        textCurrentLevel.text = string.Format(levelFormat, BusManager.Instance.Level);
        
        // At max level the button is hidden and only the max-level text is shown.
        var isVisible = !BusManager.Instance.MaxLevelReached;
        buttonUpgrade.gameObject.SetActive(isVisible);
        // The material is switched off on every refresh and re-enabled below only when rank is
        // insufficient, so it never stays on once rank is reached.
        if (buttonUpgradeMaterial.enabled) {
            buttonUpgradeMaterial.enabled = false;
        }

        if (isVisible) {
            buttonUpgradeCost.SetCost(InGameCurrencies.Coins, BusManager.Instance.UpgradeCost);
            bool enoughMoney = BusManager.Instance.UpgradeAvailableByCoins;
            bool enoughRank = BusManager.Instance.UpgradeAvailableByRank;
            // The glow shows only when both coins and rank allow the upgrade; the button itself
            // stays visible either way.
            buttonUpgradeGlow.gameObject.SetActive(enoughMoney && enoughRank);

            // Rank alone decides the text and color, so missing coins still shows the green
            // upgrade text. Both texts are formatted with Level+1; for example, level 4 gives 5.
            if (enoughRank) {
                int nextLevel = BusManager.Instance.Level + 1;
                upgradeText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.bus.upgradeText"), nextLevel);
                upgradeText.color = Colors.GreenAvailableText;
            } else {
                int requiredLevel = BusManager.Instance.Level + 1;
                upgradeText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.bus.needRank"), requiredLevel);
                upgradeText.color = Colors.MoneyTextInsufficient;
            }

            if (!buttonUpgradeMaterial.enabled && !enoughRank) {
                buttonUpgradeMaterial.enabled = true;
            }
        } else {
            upgradeText.text = LocalizationManager.Instance.Get("gui.menu.upgrade.maxLevelReached");
            upgradeText.color = Colors.GreenAvailableText;
        }

        UpdateParamsPanels();
    }

    /// <summary>
    /// Creates the panels on the first call and re-initializes each one. It then swaps the
    /// next-level label for its placeholder when every panel reports white text.
    /// </summary>
    private void UpdateParamsPanels() {
        // Лениво создаём панельки для характеристик машины
        if (panels == null) {
            panels = new UnitParamsPanelData[UpgradePanels.Length];
            for (int i = 0; i < panels.Length; i++) {
                panels[i] = new UnitParamsPanelData(unitParamPanelPrefab, unitParamPanelsHolder, UpgradePanels[i]);
            }
        }

        foreach (var panel in panels) {
            panel.Update();
        }

        bool allParamsMaxed = panels.All(panel => panel.IsWhiteText());
        nextLevel.gameObject.SetActive(!allParamsMaxed);
        nextLevelPlaceHolder.gameObject.SetActive(allParamsMaxed);
    }

    #endregion

    /// <summary>
    /// Checks run in order: at max level it throws, since the button is hidden then. Missing rank
    /// shows a warning and missing coins opens the coins currency menu. Only after both pass does
    /// the upgrade happen, marking the bus for sync and refreshing the UI.
    /// </summary>
    private void OnButtonUpgradeClicked() {
        if (BusManager.Instance.MaxLevelReached) {
            throw new Exception("Upgrade button shouldn't be active if max level reached");
        }

        if (!BusManager.Instance.UpgradeAvailableByRank) {
            WarningMessageManager.Instance.ShowMessage(string.Format(
                LocalizationManager.Instance.Get("gui.menu.upgrade.needRank"),
                BusManager.Instance.Level + 1));
            return;
        }

        if (!BusManager.Instance.UpgradeAvailableByCoins) {
            MenuManager.Instance.Present<CurrenciesMenu>(
                m => m.Init(InGameCurrencies.Coins),
                MenuManager.PresentMenuOptions.None, this);
            return;
        }
        SoundManager.Instance.Upgrade();
        BusManager.Instance.Upgrade();

        needSyncOnHide = true;
        busPresenter.Skin.LayerEffects.Jump();
        UpdateInterface();
    }
    
    /// <summary>
    /// Returns no initializer and no post-present action, and sets stopSavingState to true.
    /// </summary>
    public override void SaveState(
        out Action<CommonMenu> initializer, 
        out Action<CommonMenu> actionAfterPresent, 
        out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
