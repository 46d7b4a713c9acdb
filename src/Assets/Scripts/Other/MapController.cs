/*
 * Runs the map scene and publishes itself as the static Instance, which other map components read.
 * Start shows a load screen. When loading finishes, the first map load of the process may go
 * straight into a battle: a stored debug mission outside production, or the first mission when it
 * has no attempts and no packs are refunded. Otherwise the map is activated or the running map
 * loader is notified. Pause, resume and sync UI-block events are subscribed in OnEnable and
 * removed in OnDisable. The class also has helpers for starting battles, blocking the UI, toggling
 * the main camera and ordering UI children by Z.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 618

public class MapController : SceneController
{
    [SerializeField]
    private LoadScreen loadScreen;
    [SerializeField]
    private Camera blackCamera;
    [SerializeField]
    private MapLoader mapLoader;
    [SerializeField]
    private UIBlocker uiBlocker;
    [SerializeField]
    private Camera guiCamera;
    [SerializeField]
    private Camera busCamera;
    [SerializeField]
    private ZombiepediaCamera zombiepediaCameraPrefab;
    [SerializeField]
    private MapGenerator mapGenerator;
    [SerializeField]
    private Map map;
    [SerializeField]
    private MapViewer mapViewer;
    [SerializeField]
    private ScrollMap mapScroller;
    [SerializeField]
    private BalloonMessageManager ballonMessageManager;
    [SerializeField]
    private RectTransform canvasMapGUI;
    [SerializeField]
    private Materials materials;
    [SerializeField]
    private CommonUIPrefabs commonUIPrefabs;
    [SerializeField]
    private Canvas canvasDebug;
    [SerializeField]
    private SpriteHolder spriteHolderMissionIcons;
    private LoadScreenPresenter loadScreenPresenter;

    private ZombiepediaCamera zombiepediaCameraInstance;
    /// <summary>
    /// Stays true until the first controller is destroyed. isInitialLoadScreen copies it per
    /// instance, so the battle shortcut in OnLoadScreenFinished is considered only on the first map
    /// load.
    /// </summary>
    private static bool isFirstStart = true;
    private bool isInitialLoadScreen = false;
    private RectTransform invisibleUIBlocker;

    /// <summary>
    /// -1 marks the value as not computed yet; ScaleFactor fills it on first read and then keeps
    /// it.
    /// </summary>
    private float scaleFactor = -1;
    private Color guiCameraOriginalColor;

    public static MapController Instance { get; private set; }

    public Camera BlackCamera
    {
        get
        {
            return blackCamera;
        }
    }
    public Camera GuiCamera
    {
        get
        {
            return guiCamera;
        }
    }
    public Camera BusCamera
    {
        get
        {
            return busCamera;
        }
    }
    public MapGenerator MapGenerator
    {
        get
        {
            return mapGenerator;
        }
    }
    public Map Map
    {
        get
        {
            return map;
        }
    }
    public MapViewer MapViewer
    {
        get
        {
            return mapViewer;
        }
    }
    public ScrollMap MapScroller
    {
        get
        {
            return mapScroller;
        }
    }

    public BalloonMessageManager BalloonMsgManager
    {
        get
        {
            return ballonMessageManager;
        }
    }

    public RectTransform MapGUI
    {
        get
        {
            return canvasMapGUI;
        }
    }

#pragma warning disable 618
    /// <summary>
    /// Created in ActivateMap and disposed in OnDestroy only if it was created.
    /// </summary>
    public UnitUpgradeBalloonController UnitUpgradeBalloonController { get; private set; }
#pragma warning restore 618

    public Canvas CanvasDebug
    {
        get
        {
            return canvasDebug;
        }
    }

    public SpriteHolder SpriteHolderMissionIcons
    {
        get
        {
            return spriteHolderMissionIcons;
        }
    }

    public bool PreparingForBattleLoad { get; private set; }

    public ZombiepediaCamera ZombiepediaCamera
    {
        get
        {
            if (zombiepediaCameraInstance == null)
            {
                // Created lazily on first access and parented beside the main camera. Unity's null
                // check also recreates it if the instance was destroyed.
                zombiepediaCameraInstance = Instantiate(zombiepediaCameraPrefab);
                zombiepediaCameraInstance.transform.SetParent(MainCamera.transform.parent);
            }
           

            return zombiepediaCameraInstance;
        }
    }

    public float ScaleFactor
    {
        get
        {
            if (scaleFactor == -1)
            {
                int minWidthToStartScaling = 700;
                if (Screen.width <= minWidthToStartScaling)
                {
                    scaleFactor = 0.5f;
                }
                else
                {
                    // Integer division: width 1080 gives 1080/1400 = 0, plus 1, so 1. Width 1440
                    // gives 2 and width 2800 gives 3. Widths up to 700 give 0.5.
                    scaleFactor = Screen.width / (minWidthToStartScaling * 2) + 1;
                }
            }

            return scaleFactor;
        }
    }

    protected override void Awake()
    {
        Debug.Log("MapController.Awake");
        base.Awake();
        // Set after base.Awake so that Map.Clear and MapGenerator.DrawMap can reach this
        // controller.
        Instance = this;

        commonUIPrefabs.Init();

        CanvasHUD.gameObject.SetActive(false);

        SoundManager.Instance.ResetBattleSounds();

        materials.Init();
    }

    private void Start()
    {
        loadScreenPresenter = new LoadScreenPresenter(loadScreen);
        loadScreen.Presenter = loadScreenPresenter;

        if (isFirstStart) // normally MapControllet will be destroyed and recreated when load new scene - so we use static for this flag
        {
            isInitialLoadScreen = true;
        }

        // The handler is attached before loading begins, so completion is caught however soon the
        // presenter reports it.
        loadScreenPresenter.Finished += OnLoadScreenFinished;

        loadScreenPresenter.BeginLoading(isFirstStart);
    }

    protected override void OnDestroy()
    {
        OffersManager.Instance.DenyDeactivationByTime = false;
        // Every later map scene in this process skips the initial-load shortcuts.
        isFirstStart = false;

        if (UnitUpgradeBalloonController != null)
        {
            UnitUpgradeBalloonController.Dispose();
        }

        // Code reading Instance after this point gets null.
        Instance = null;

        // Do not allow sync if we are not on the map scene 
        SyncManager.Instance.IsAllowedToWriteLocalOnSync = false;

        Billing.StoreService.Instance.SetBlocker(null);

        base.OnDestroy();
    }

    private void OnEnable()
    {
        Game.Instance.ApplicationPaused += OnApplicationPaused;
        Game.Instance.ApplicationResumed += OnApplicationResumed;
        SyncManager.Instance.UIBlockRequested += OnSyncManagerUIBlockRequested;
    }

    private void OnDisable()
    {
        Game.Instance.ApplicationPaused -= OnApplicationPaused;
        Game.Instance.ApplicationResumed -= OnApplicationResumed;
        SyncManager.Instance.UIBlockRequested -= OnSyncManagerUIBlockRequested;
    }

    private void OnApplicationPaused()
    {
        // Restart loading map in background if load screen is active now (it can be closed when app is in background)
        if (loadScreen.gameObject.activeSelf)
        {
            loadScreenPresenter.OnApplicationPaused();
        }
    }

    private void OnApplicationResumed()
    {
        // This does nothing if the load screen is already showing.
        ShowLoadScreen();
    }

    private void OnLoadScreenFinished()
    {
        // The handler removes itself, so each new loading pass needs a fresh subscription, as
        // ShowLoadScreen adds.
        loadScreenPresenter.Finished -= OnLoadScreenFinished;

        if (isInitialLoadScreen)
        {
            isInitialLoadScreen = false;
            // The return skips map activation entirely while the battle scene loads.
            if (!Game.IsProduction && Settings.Instance.LocalSave.LastDebugMissionToStartId > 0)
            {
                LoadBattle(MissionsStorage.Instance.GetMission(Settings.Instance.LocalSave.LastDebugMissionToStartId));
                return;
            }

            // This is true for a player with no refunded packs who has never attempted the first
            // mission. That player is sent straight into it with the black camera enabled.
            bool noMigrationChecked = Migration.Instance.PacksToRefund == 0 && MissionsStorage.Instance.GetMissionData(MissionsStorage.Instance.FirstMission.Id, true).Attempts == 0;
            if (noMigrationChecked)
            {
                blackCamera.gameObject.SetActive(true);
                LoadBattle(MissionsStorage.Instance.FirstMission);
                return;
            }
        }

        // An inactive loader means the map has not been activated in this scene yet. Otherwise the
        // running loader handles the finished load, for example after a resume.
        if (!mapLoader.gameObject.activeSelf)
        {
            ActivateMap();
        }
        else
        {
            mapLoader.OnLoadScreenFinished();
        }
    }

    public void LoadBattle(MissionInfo mission)
    {
        GameController.Settings.Mode = GameController.Mode.Campaign;
        GameController.Settings.Mission = mission;
        SceneSwitcher.Instance.LoadScene("Battle");
    }

    public void LoadPvP()
    {
        GameController.Settings.Mode = GameController.Mode.PvP;
        GameController.Settings.Mission = MissionsStorage.Instance.GetMission(102);
        SceneSwitcher.Instance.LoadScene("Battle");
    }

    private void ActivateMap()
    {
        MenuManager.gameObject.SetActive(true);
        
        OffersManager.Instance.DenyDeactivationByTime = true;

        // orthographicSize is half the visible height in world units: height 1920 with ScaleFactor
        // 1 gives 960.
        MainCamera.orthographicSize = Screen.height / (2.0f * ScaleFactor); // normal screen is filled with 2 cells (1136:1920) by default

        blackCamera.gameObject.SetActive(true);

#pragma warning disable 618
        UnitUpgradeBalloonController = new UnitUpgradeBalloonController();
#pragma warning restore 618

        // The loader is activated last, and its active state is what OnLoadScreenFinished checks
        // to avoid activating the map twice.
        mapLoader.gameObject.SetActive(true);
    }

    private void OnSyncManagerUIBlockRequested(bool needBlock) {
        uiBlocker.SetBlocked(needBlock);

        if (needBlock) {
            // Text is set only when blocking; unblocking leaves the previous text in place.
            uiBlocker.Text = "Synchronizing...";
        }
    }

    public void ShowLoadScreen() {
        if (!loadScreen.gameObject.activeSelf) {
            loadScreenPresenter.Finished += OnLoadScreenFinished;
            loadScreenPresenter.BeginLoading(true);
        }
    }

    // Sorting layer in order of Z axis
    public void UpdateSiblingByZ(Transform x)
    {
        // Only RectTransform children are reordered. Lower Z gets a higher sibling index, so it is
        // drawn later: children with z 5, 1 and 3 get indices 0, 2 and 1.
        var rectTransformList = new List<RectTransform>();
       
        foreach (Transform t in x)
        {
            var child = t as RectTransform;
            if (child != null)
            {
                rectTransformList.Add(child);
            }
        }

        // OrderBy is stable, so children with equal Z keep their current relative order.
        var needFix = rectTransformList.OrderBy(c => c.position.z).ToList();
        for (int i = 0; i < needFix.Count; i++)
        {
            needFix[i].SetSiblingIndex(needFix.Count - 1 - i);
        }
    }

    public void SetInvisibleUIBlockerActive(bool active)
    {
        if (active)
        {
            // Created once under CanvasHUD and stretched over the whole canvas with anchors 0..1
            // and a zero sizeDelta.
            if (invisibleUIBlocker == null)
            {
                RectTransform rt = Instantiate(CommonUIPrefabs.Instance.Empty, CanvasHUD.transform, false);
                rt.name = "InvisibleUIBlocker";
                invisibleUIBlocker = rt;
                invisibleUIBlocker.sizeDelta = invisibleUIBlocker.anchorMin = invisibleUIBlocker.pivot = Vector2.zero;
                invisibleUIBlocker.anchorMax = Vector2.one;
                rt.gameObject.AddComponent<TextV2>();
                rt.gameObject.SetActive(true);
            }
            // It is moved to the top on every activation so it stays above HUD children added
            // since the last activation.
            invisibleUIBlocker.SetAsLastSibling();
        }
        // Deactivating before the blocker was ever created does nothing.
        if (invisibleUIBlocker != null)
        {
            invisibleUIBlocker.gameObject.SetActive(active);
        }
    }

    public void ToggleMainCamera(bool active)
    {
        // Returning early on repeated calls keeps the saved GUI background colour from being
        // overwritten with black.
        if (MainCamera.enabled == active)
        {
            return;
        }
        MainCamera.enabled = active;
        if (active) {
            GuiCamera.backgroundColor = guiCameraOriginalColor;
            GuiCamera.clearFlags = CameraClearFlags.Nothing;
        } else {
            // The colour is restored when the main camera is re-enabled. Meanwhile the GUI camera
            // clears the screen to solid black.
            guiCameraOriginalColor = GuiCamera.backgroundColor;
            GuiCamera.backgroundColor = Color.black;
            GuiCamera.clearFlags = CameraClearFlags.SolidColor;
        }
    }

    public void PrepareForBattleLoad()
    {
        // Nothing in this class resets the flag; it lasts until the controller is destroyed with
        // the scene.
        PreparingForBattleLoad = true;
    }
}
