using System;
using System.Collections;
using System.Linq;
using Assets;
using Billing;
using DG.Tweening;
using ICSharpCode.SharpZipLib.Zip;
using Leaderboards;
using Plugins;
using SaveGame;
using UnityEngine;

public class Game : MonoBehaviour
{
    public const string BundleId = "com.torralio.DeadAheadTactics";

    [SerializeField]
    private SoundManager soundManagerPrefab;
    [SerializeField]
    private DoNotDestroy unityInitializer;
    [SerializeField]
    private HockeyAppIOS hockeyAppIOS;
    [SerializeField]
    private FlyingRewardAnimator flyingRewardAnimator;

    private Coroutine coUnloadAssets;
    private SceneController sceneController;

    public event Action ApplicationPaused = delegate {};
    public event Action ApplicationResumed = delegate {};
    public event Action ApplicationQuitting = delegate {};

    public event Action Updated = delegate {};

    public event Action<SceneController> SceneControllerChanged = delegate {};

    public static Game Instance { get; private set; }

    public static bool IsProduction
    {
        get
        {
#if PUPPET_MASTER_ENABLE
            return false;
#else
            return true;
#endif
        }
    }

    public static bool IsProductionTesting
    {
        get
        {
#if PUPPET_MASTER_ENABLE
            return true;
#else
            return false;
#endif
        }
    }

    public static bool IsAppStore
    {
        get
        {
            return IsProduction && !IsProductionTesting;
        }
    }

    public static bool IsDevelopment
    {
        get
        {
            return !IsProduction;
        }
    }

    private static string applicationVersion = null;
    public static string ApplicationVersionShort
    {
        get
        {
            if (applicationVersion == null)
            {
                var rawApplicationVersion = Application.version;

                var count = rawApplicationVersion.Count(c => c == '.');
                if (count == 2)
                {
                    applicationVersion = rawApplicationVersion;
                }
                else if (count >= 3 && Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    var countDots = 0;
                    for(var i = 0; i < 3; i ++)
                    {
                        countDots = rawApplicationVersion.IndexOf('.', countDots) + 1;
                    }
                    var startIndex = countDots - 1;
                    applicationVersion = rawApplicationVersion.Substring(0, startIndex);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Application.version contains {0} dots", count));                    
                }
            }
            return applicationVersion;                  
        }                
    }

    public static string ApplicationVersionLong
    {
        get
        {
            var fullVersion = ApplicationVersionShort + '.';

            if (IsProduction)
            {
                if (IsProductionTesting)
                {
                    fullVersion += BuildNumber.Number;
                    if (BuildNumber.Number.All(t => Char.IsDigit(t)))
                    {
                        fullVersion += 'p';
                    }
                }
                else
                {
                    fullVersion += BuildNumber.Number;
                }
            }
            else
            {
                fullVersion += BuildNumber.Number;
                if (BuildNumber.Number.All(t => Char.IsDigit(t)))
                {
                    fullVersion += 'd';
                }
            }
            return fullVersion;
        }
    }

    public bool IsPaused { get; private set; }

    public bool IsCrashed { get; set; }

    public IOSMyAppController IOSMyAppController { get; private set; }

	public IOSBackgroundTasks IOSBackgroundTasks { get; private set; }

    #if UNITY_IPHONE
    [System.Runtime.InteropServices.DllImport ("__Internal")]
    private static extern void IOSSystemExit(int code);
    #endif

    public FlyingRewardAnimator FlyingRewardAnimator
    {
        get
        {
            return flyingRewardAnimator;
        }
    }

    public FontsController FontsController { get; private set; }

    public SceneController SceneController
    {
        get
        {
            return sceneController;
        }
        set
        {
            if (sceneController == value)
                return;

            sceneController = value;
            SceneControllerChanged(value);
        }
    }

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        Instance = this;

        MainThreadQueue.Init();

        LogCollector.Instance.Init();
        Debug.Log("Game.Awake v." + ApplicationVersionLong);
        CrashHandler.Instance.Init();

        hockeyAppIOS.gameObject.SetActive(true);
        hockeyAppIOS.Init();

        Time.timeScale = 1;

        DOTween.Init(true, true, LogBehaviour.Verbose);
        DOTween.SetTweensCapacity(200, 125);

        ZipStrings.CodePage = 0;

        Amazon.UnityInitializer.AttachToGameObject(unityInitializer.gameObject);
        unityInitializer.gameObject.SetActive(true);

        Input.multiTouchEnabled = false;

        IOSMyAppController = new IOSMyAppController(MainThreadQueue.Instance.BeginInvokeOnMainThread);
        IOSMyAppController.ApplicationWillTerminate += OnApplicationWillTerminate;

        IOSBackgroundTasks = new IOSBackgroundTasks();

        AudioPlayer.Instance.Init();
        FontsController = new FontsController();

        SaveGameService.Instance.RegisterSaveable(SyncManager.Instance);
        SaveGameService.Instance.RegisterSaveable(LocalizationManager.Instance);
        SaveGameService.Instance.RegisterSaveable(TimeManager.Instance);
        SaveGameService.Instance.RegisterSaveable(MoneyManager.Instance);
        SaveGameService.Instance.RegisterSaveable(MissionsStorage.Instance);
        SaveGameService.Instance.RegisterSaveable(Settings.Instance);
        SaveGameService.Instance.RegisterSaveable(CarPartsManager.Instance);
        SaveGameService.Instance.RegisterSaveable(TilesStorage.Instance);
        SaveGameService.Instance.RegisterSaveable(Analytics.Instance);
        SaveGameService.Instance.RegisterSaveable(ItemStorage.Instance);
        SaveGameService.Instance.RegisterSaveable(Shop.Instance);
        SaveGameService.Instance.RegisterSaveable(StaminaManager.Instance);
        SaveGameService.Instance.RegisterSaveable(RankStorage.Instance);
        SaveGameService.Instance.RegisterSaveable(UnitsManager.Instance);
        SaveGameService.Instance.RegisterSaveable(UnitUpgradeManager.Instance);
        SaveGameService.Instance.RegisterSaveable(BattleItemUpgradeManager.Instance);
        SaveGameService.Instance.RegisterSaveable(UnitsHeadPartsManager.Instance);
        SaveGameService.Instance.RegisterSaveable(TutorialStorage.Instance);
        SaveGameService.Instance.RegisterSaveable(UpgradesAvailableController.Instance);
        SaveGameService.Instance.RegisterSaveable(NotificationManager.Instance);
        SaveGameService.Instance.RegisterSaveable(SellerManager.Instance);
        SaveGameService.Instance.RegisterSaveable(SpecialQuestManager.Instance);
        SaveGameService.Instance.RegisterSaveable(SetManager.Instance);
        SaveGameService.Instance.RegisterSaveable(RateGame.Instance);
        SaveGameService.Instance.RegisterSaveable(Migration.Instance);
        SaveGameService.Instance.RegisterSaveable(BusManager.Instance);
        SaveGameService.Instance.RegisterSaveable(PaintManager.Instance);
        SaveGameService.Instance.RegisterSaveable(BuffManager.Instance);
        SaveGameService.Instance.RegisterSaveable(ZombiepediaManager.Instance);
        SaveGameService.Instance.RegisterSaveable(TimeBoxes.Instance);
        SaveGameService.Instance.RegisterSaveable(OffersManager.Instance);
        SaveGameService.Instance.RegisterSaveable(WebConfigABTest.Instance);
        SaveGameService.Instance.RegisterSaveable(StoreService.Instance);
        SaveGameService.Instance.RegisterSaveable(KTPlayManager.Instance);
        SaveGameService.Instance.RegisterSaveable(BadgeBarShowingController.Instance);
        SaveGameService.Instance.RegisterSaveable(WeeklyEventsManager.Instance);
        SaveGameService.Instance.RegisterSaveable(PVPManager.Instance);

        LocalizationManager.Instance.Init();
        AdManager.Instance.Init();
        LeaderboardService.Instance.Init();
        SyncManager.Instance.Init();
        ConfigAndDateLoader.Instance.Init();

        MissionsStorage.Instance.Init();
        StaminaManager.Instance.Init();
        RankStorage.Instance.Init();
        TilesStorage.Instance.Init();
        UnitsManager.Instance.Init();
        UnitUpgradeManager.Instance.Init();
        UnitsHeadPartsManager.Instance.Init();
        UpgradesAvailableController.Instance.Init();
        StoreService.Instance.Init();
        Analytics.Instance.Init();
        NotificationManager.Instance.Init();
        SellerManager.Instance.Init();
        RateGame.Instance.Init();
        BuffManager.Instance.Init();
        ZombiepediaManager.Instance.Init();
        ItemStorage.Instance.Init();
        CarPartsManager.Instance.Init();
        TimeBoxes.Instance.Init();
        SpecialQuestManager.Instance.Init();
        OffersManager.Instance.Init();
        FpsManager.Instance.Init(this);
        PaintManager.Instance.Init();
        Shop.Instance.Init();
        MoneyManager.Instance.Init();
        SetManager.Instance.Init();
        BadgeBarShowingController.Instance.Init();
        WeeklyEventsManager.Instance.Init();

        Instantiate(soundManagerPrefab).Init();
    }

    private void OnApplicationWillTerminate()
    {
        Debug.Log("Game.OnApplicationWillTerminate");
        RaiseApplicationQuitting();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Debug.Log("Game.OnDestroy");
            RaiseApplicationQuitting();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            RaiseApplicationPaused();
        }
        else
        {
            RaiseApplicationResumed();
        }
    }

    private void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            RaiseApplicationPaused();
        }
        else
        {
            RaiseApplicationResumed();
        }
    }

    private void RaiseApplicationPaused()
    {
        if (IsPaused)
        {
            return;
        }

        IsPaused = true;
        ApplicationPaused();
        PlayerPrefs.Save(); // Saves the PlayerPrefs binary file to Disk(after this like a flush from cache:))
    }

    private void RaiseApplicationResumed()
    {
        if (!IsPaused)
        {
            return;
        }

        IsPaused = false;

        if (IsCrashed && !Application.isEditor)
        {
            Quit();
            return;
        }

        ApplicationResumed();
    }

    private void RaiseApplicationQuitting()
    {
        if (ApplicationQuitting != null)
        {
            Debug.Log("Game.ApplicationQuitting begin");
            ApplicationQuitting();
            IOSMyAppController.Dispose();
            ApplicationQuitting = null;
            Debug.Log("Game.ApplicationQuitting end");
            LogCollector.Instance.Dispose();
        }
    }

    public static void Quit()
    {
        Debug.Log("Game.Quit");
        Application.Quit();
    }

    private void Update()
    {
        Updated();
    }

    private IEnumerator CoUnloadUnusedAssetsInNextFrame() // yield null delegate to do it in the next Update loop.
    {
        // Sprite-UI-Image-.. sharedMaterial looses ref to the texture, and texture try to unload but already has ref from
        // the another Sprite-UI-Image-.. sharedMaterial, so we have to wait next frame for real unloading.
        // Or find way to reuse materials between texture unload. But why, texture ref-counting must do it for us.
        // IMPORTANT! This issue occures only in low-memory devices, if more 512 Mb, no destroying.
        yield return null;

        Resources.UnloadUnusedAssets();
        GC.Collect();
        coUnloadAssets = null;
    }

    public void UnloadUnusedAssetsInNextFrame()
    {
        if (Instance == null)
        {
            return;
        }

        if (coUnloadAssets != null)
        {
            StopCoroutine(coUnloadAssets);
        }
        
        coUnloadAssets = StartCoroutine(CoUnloadUnusedAssetsInNextFrame());
    }
}
