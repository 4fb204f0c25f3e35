using System;
using System.Collections;
using Billing;
using Leaderboards;
using Plugins;
using UnityEngine;

// The app's own object that lives across scenes: runs coroutines for plain classes, raises the app's events and holds
// the app-wide resources. The build flags follow the build's scripting define symbols (APPSTORE, PRODUCTION, PRODTEST).
public class Game : MonoBehaviour
{
    public enum BuildType
    {
        Development,
        ProductionTesting,
        Production,
        AppStore
    }

#if APPSTORE
    public const BuildType Build = BuildType.AppStore;
#elif PRODUCTION
    public const BuildType Build = BuildType.Production;
#elif PRODTEST
    public const BuildType Build = BuildType.ProductionTesting;
#else
    public const BuildType Build = BuildType.Development;
#endif

    public const string ApplicationVersionShort = "2.8.0";

    private static Game instance = null;

    public static Game Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("Game");
                instance = go.AddComponent<Game>();
                DontDestroyOnLoad(go);
            }

            return instance;
        }
    }

    public static bool IsDevelopment { get { return Build == BuildType.Development; } }
    public static bool IsProductionTesting { get { return Build == BuildType.ProductionTesting; } }
    public static bool IsProduction { get { return Build != BuildType.Development; } }
    public static bool IsAppStore { get { return Build == BuildType.AppStore; } }
    public static bool IsModified { get { return !Application.genuine; } }

    public static int Ticks { get; private set; }

    public event Action ApplicationResumed = () => { };
    public event Action ApplicationPaused = () => { };
    public event Action ApplicationQuitting = () => { };
    public event Action Updated = () => { };
    public event Action ScreenResizing = () => { };
    public event Action<SceneController> SceneControllerChanged = c => { };

    private SceneController sceneController;
    private RewardResources rewardResources;
    private FlyingRewardAnimator flyingRewardAnimator;
    private LightsStorage lightsStorage;
    private bool willUnloadUnusedAssets;
    private int screenWidth;
    private int screenHeight;

    public SceneController SceneController
    {
        get { return sceneController; }
        set
        {
            sceneController = value;
            SceneControllerChanged(value);
        }
    }

    public RewardResources RewardResources
    {
        get { return rewardResources ?? (rewardResources = Resources.Load<RewardResources>("RewardResources")); }
    }

    public FlyingRewardAnimator FlyingRewardAnimator
    {
        get { return flyingRewardAnimator ?? (flyingRewardAnimator = Resources.Load<FlyingRewardAnimator>("FlyingRewardAnimator")); }
    }

    public LightsStorage LightsStorage
    {
        get { return lightsStorage ?? (lightsStorage = Resources.Load<LightsStorage>("LightsStorage")); }
    }

    public FontsController FontsController
    {
        get
        {
            var controller = FontsController.Instance;
            if (controller.CurrentLibrary == FontsController.FontsLibraryType.None)
                controller.CurrentLibrary = FontsController.GetLibraryByCode(LocalizationManager.Instance.CurrentLanguageCode);
            return controller;
        }
    }

    public IOSMyAppController IOSMyAppController { get; private set; }

    public static void Quit()
    {
        Application.Quit();
    }

    private void Awake()
    {
        IOSLogger.Log("Game.Awake");
        instance = this;
        IOSMyAppController = new IOSMyAppController();
        screenWidth = Screen.width;
        screenHeight = Screen.height;

        InitServices();
    }

    // The app's services, each once per launch and before the config and the save game load, whose events they follow.
    private void InitServices()
    {
        MainThreadQueue.Init();
        LogCollector.Instance.Init();
        ApplicationQuitting += LogCollector.Instance.Dispose;
        Analytics.Instance.Init();
        ApplicationQuitting += Analytics.Instance.Dispose;
        FpsManager.Instance.Init(this);
        Resources.Load<Materials>("Materials").Init();
        LeaderboardService.Instance.Init();
        FacebookManager.Instance.Init();
        MRGSManager.Instance.Init();

        StoreService.Instance.Init();
        ProductsManager.Instance.Init();
        Shop.Instance.Init();
        UnitsManager.Instance.Init();
        UnitUpgradeManager.Instance.Init();
        UnitsHeadPartsManager.Instance.Init();
        RankStorage.Instance.Init();
        MoneyManager.Instance.Init();
        StaminaManager.Instance.Init();
        BuffManager.Instance.Init();
        SetManager.Instance.Init();
        TilesStorage.Instance.Init();
        TimeBoxes.Instance.Init();
        RouletteManager.Instance.Init();
        DiscountsManager.Instance.Init();
        OffersManager.Instance.Init();
        BadgeBarShowingController.Instance.Init();
        UpgradesAvailableController.Instance.Init();
        ZombiepediaManager.Instance.Init();
        PVPServerPasswordHandler.Instance.Init();
        PVPScheduler.Instance.Init();
        WeeklyEventManager.Instance.Init();
        NotificationManager.Instance.Init();
        AdManager.Instance.Init();
        RateGame.Instance.Init();
    }

    private void Update()
    {
        Ticks++;

        if (screenWidth != Screen.width || screenHeight != Screen.height)
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            ScreenResizing();
        }

        Updated();
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
            ApplicationPaused();
        else
            ApplicationResumed();
    }

    private void OnApplicationQuit()
    {
        ApplicationQuitting();
    }

    public void UnloadUnusedAssetsInNextFrame()
    {
        if (willUnloadUnusedAssets)
            return;

        willUnloadUnusedAssets = true;
        StartCoroutine(CoUnloadUnusedAssets());
    }

    private IEnumerator CoUnloadUnusedAssets()
    {
        yield return null;
        willUnloadUnusedAssets = false;
        Resources.UnloadUnusedAssets();
    }
}
