using System.Linq;
using UnityEngine;

// The map scene's controller: its cameras and layers, the map of missions (tiles, missions, scrolling), the balloons,
// and the way to the battle scene, for a mission or a weekly event.
public class MapController : SceneController
{
    public enum MapUIStates
    {
        Default,
        BlackCamera,
        HideBgUI
    }

    [SerializeField] private Camera guiCamera;
    [SerializeField] private Camera busCamera;
    [SerializeField] private Camera blackCamera;
    [SerializeField] private ZombiepediaCamera zombiepediaCamera;
    [SerializeField] private GameObject bgUI;
    [SerializeField] private Transform mapGUI;
    [SerializeField] private Map map;
    [SerializeField] private MapGenerator mapGenerator;
    [SerializeField] private ScrollMap mapScroller;
    [SerializeField] private MapViewer mapViewer;
    [SerializeField] private MapLoader mapLoader;
    [SerializeField] private BalloonMessageManager balloonMsgManager;
    [SerializeField] private SpriteHolder spriteHolderMissionIcons;
    [SerializeField] private MapResources mapResources;
    [SerializeField] private FxBlackSmoke fxBlackSmokePrefab;
    [SerializeField] private QuestsPanel[] questsPanels;

    private UnitUpgradeBalloonController unitUpgradeBalloonController;

    public static MapController Instance { get; private set; }

    public Camera GuiCamera { get { return guiCamera; } }
    public Camera BusCamera { get { return busCamera; } }
    public ZombiepediaCamera ZombiepediaCamera { get { return zombiepediaCamera; } }
    public Transform MapGUI { get { return mapGUI; } }
    public Map Map { get { return map; } }
    public MapGenerator MapGenerator { get { return mapGenerator; } }
    public ScrollMap MapScroller { get { return mapScroller; } }
    public MapViewer MapViewer { get { return mapViewer; } }
    public MapLoader MapLoader { get { return mapLoader; } }
    public BalloonMessageManager BalloonMsgManager { get { return balloonMsgManager; } }
    public UnitUpgradeBalloonController UnitUpgradeBalloonController { get { return unitUpgradeBalloonController; } }
    public SpriteHolder SpriteHolderMissionIcons { get { return spriteHolderMissionIcons; } }
    public MapResources MapResources { get { return mapResources; } }
    public FxBlackSmoke FxBlackSmokePrefab { get { return fxBlackSmokePrefab; } }
    public QuestsPanel[] QuestsPanels { get { return questsPanels; } }

    // The map's pixel zoom: the main camera shows the map at this many screen pixels per map pixel.
    public float ScaleFactor { get; private set; }

    public bool PreparingForBattleLoad { get; private set; }

    protected override void Awake()
    {
        Instance = this;
        ScaleFactor = ScreenUtils.GetZoomForHUD();
        MainCamera.orthographicSize = Screen.height / (2f * ScaleFactor);
        unitUpgradeBalloonController = new UnitUpgradeBalloonController();
        RankStorage.Instance.LevelGained += PresentRankGainedMenu;
        base.Awake();
        ToggleUI(MapUIStates.HideBgUI);
    }

    protected override void OnDestroy()
    {
        unitUpgradeBalloonController.Dispose();
        RankStorage.Instance.LevelGained -= PresentRankGainedMenu;
        if (Instance == this)
            Instance = null;
        base.OnDestroy();
    }

    // A rank's reward waits: the loaded map presents the rank menu, whose OK takes it, and again once it has hidden while
    // another rank's reward waits. The map's other menus wait for it (TileRewardMenu).
    public void PresentRankGainedMenu()
    {
        if (mapLoader.IsLoaded && RankStorage.Instance.NeedTakeReward)
            MenuManager.Instance.Present<RankGainedMenu>(m =>
            {
                m.HideFinished -= OnRankGainedMenuHidden;
                m.HideFinished += OnRankGainedMenuHidden;
            });
    }

    private void OnRankGainedMenuHidden(CommonMenu menu)
    {
        PresentRankGainedMenu();
    }

    public void ToggleMainCamera(bool enable)
    {
        MainCamera.enabled = enable;
    }

    // Default: the map and its UI; BlackCamera: black behind the menus instead of the map; HideBgUI: the map without its UI.
    public void ToggleUI(MapUIStates state)
    {
        ToggleMainCamera(state != MapUIStates.BlackCamera);
        blackCamera.enabled = state == MapUIStates.BlackCamera;
        bgUI.SetActive(state != MapUIStates.HideBgUI);
    }

    // Orders the children so that the nearer ones (lower z) are drawn over the farther ones.
    public void UpdateSiblingByZ(Transform parent)
    {
        var children = Enumerable.Range(0, parent.childCount).Select(parent.GetChild).OrderByDescending(c => c.position.z).ToList();
        foreach (var child in children)
            child.SetAsLastSibling();
    }

    public void LoadBattle(MissionInfo mission)
    {
        LoadBattle(new GameController.BattleSettings(GameController.Mode.Campaign, mission ?? EventMission));
    }

    public void LoadPVPBattle(PVPBattleSettings settings)
    {
        LoadBattle(new GameController.BattleSettings(GameController.Mode.PvP, null, settings));
    }

    public void LoadRageEvent()
    {
        LoadBattle(new GameController.BattleSettings(GameController.Mode.Rage, EventMission));
    }

    public void LoadXmasEvent()
    {
        LoadBattle(new GameController.BattleSettings(GameController.Mode.Xmas, EventMission));
    }

    public void LoadWallMartEvent()
    {
        LoadBattle(new GameController.BattleSettings(GameController.Mode.WallMart, EventMission));
    }

    public void LoadCornFarmEvent()
    {
        LoadBattle(new GameController.BattleSettings(GameController.Mode.CornFarm, null));
    }

    private static MissionInfo EventMission
    {
        get
        {
            var missionId = WeeklyEventManager.Instance.EventData.MissionID;
            return missionId != 0 ? MissionsStorage.Instance.GetMission(missionId) : null;
        }
    }

    // Keeps the open menus to present them again on return, and loads the battle scene.
    private void LoadBattle(GameController.BattleSettings settings)
    {
        if (PreparingForBattleLoad)
            return;

        PreparingForBattleLoad = true;
        MenuManager.SaveMenusState();
        GameController.Settings = settings;
        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.StartMission());
        SceneSwitcher.Instance.LoadScene(GameController.BattleSceneName);
    }
}
