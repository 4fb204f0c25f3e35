/*
 * Runs one battle scene from setup to exit. Awake builds the battle managers and calls InitBattle,
 * which sets up the teams by Settings.Mode: the bus with its WaterManager on the left, usually a
 * barricade with its ZombieSpawner on the right, and a neutral spawner copied from the right one.
 * The static Settings must be set before the scene loads. Start runs CoBattle, which checks each
 * fixed step for the final wave and a left win. That loop, the base-destroyed handlers and the PvP
 * judge all lead to EndBattle, which keeps only the first result and starts CoShowResult for the
 * menus, or for the campaign reward and the return to the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRILEVIO.WeeklyEvent.Battle;
using PRILEVIO.WeeklyEvent.ConfigReaders;
using UnityEngine;

// The battle scene's controller: sets the two teams up for the mode of the battle, runs the battle until a team wins,
// gives the result and goes back to the map.
public class GameController : SceneController
{
    /// <summary>
    /// Campaign, PvP and CornFarm each have their own branch in InitBattle. Rage, Xmas and WallMart
    /// fall to the default branch (InitEvent) and, at the end, to the weekly battle menu.
    /// </summary>
    public enum Mode
    {
        Campaign,
        PvP,
        Rage,
        Xmas,
        WallMart,
        CornFarm
    }

    /// <summary>
    /// Leaves InProgress at most once, in EndBattle; CoBattle's loop and IsTeamWon read it.
    /// </summary>
    public enum BattleStateEnum
    {
        InProgress,
        LeftTeamWon,
        RightTeamWon
    }

    // What the map asks of the next battle; set before the battle scene is loaded.
    public class BattleSettings
    {
        /// <summary>
        /// pvpSettings defaults to null, but InitPvP dereferences it, so a PvP battle needs it set;
        /// PVPInfo returns the same object.
        /// </summary>
        public BattleSettings(Mode mode, MissionInfo mission, PVPBattleSettings pvpSettings = null)
        {
            Mode = mode;
            Mission = mission;
            PVPSettings = pvpSettings;
        }

        public Mode Mode { get; private set; }
        public MissionInfo Mission { get; private set; }
        public PVPBattleSettings PVPSettings { get; private set; }
        public PVPBattleSettings PVPInfo { get { return PVPSettings; } }
    }

    public const string BattleSceneName = "Battle";
    public const string MapSceneName = "Map";

    /// <summary>
    /// The rate passed to the bus's WaterManager in InitBus.
    /// </summary>
    private const float WaterPerSecond = 1.5f;
    /// <summary>
    /// Seconds waited in scaled time after EndBattle before the result is shown, and again after
    /// the campaign loot before leaving.
    /// </summary>
    private const float ResultDelay = 2f;
    /// <summary>
    /// Upper bound, in fixed time, on waiting for the victory loot presenter to report that it has
    /// finished.
    /// </summary>
    private const float LootWaitLimit = 15f;
    /// <summary>
    /// Barricade health in PvP, passed together with the current league.
    /// </summary>
    private const int PvPBaseHealth = 1000;
    private const int EventBarricadeHealth = 1000;
    private const float PvPDeckInterval = 2f;

    /// <summary>
    /// Also the origin of the event bandit's spawn point and the place where the victory loot is
    /// presented.
    /// </summary>
    public static readonly Vector3 BarricadePosition = new Vector3(340f, 0f, 46f);
    private static readonly Vector3 BusPosition = new Vector3(-347f, 0f, 0f);

    [SerializeField] private BattleEffects battleEffects;
    [SerializeField] private Explosions explosions;
    [SerializeField] private AoeTemplates aoeTemplates;
    [SerializeField] private CanvasHudBattle canvasHudBattle;
    [SerializeField] private BuffPanel_v2 buffPanel;
    [SerializeField] private PVPBattleGui pvpBattleGui;
    [SerializeField] private FinalStrikeUI finalStrikeUI;
    [SerializeField] private NewUnitBattleButton newUnitBattleButton;
    [SerializeField] private Camera displacementCamera;
    [SerializeField] private CameraController cameraController;
    [SerializeField] private ScrollBattle scroller;
    [SerializeField] private BattleFadeController fadeController;
    [SerializeField] private WeatherManager weather;
    [SerializeField] private BackgroundManager backgroundManager;
    [SerializeField] private TutorialManager tutorialManager;
    [SerializeField] private Transform effectsParent;
    [SerializeField] private Transform bloodHolder;
    [SerializeField] private BattleBus battleBus;
    [SerializeField] private BusPresenter busPresenterPrefab;
    [SerializeField] private BarricadeBehaviour barricadePrefab;
    [SerializeField] private BattleUnit battleUnitPrefab;
    [SerializeField] private Bullet bullet;
    [SerializeField] private GameObject grenadePrefab;
    [SerializeField] private GrenadeBehaviour rageEventGrenadePrefab;
    [SerializeField] private GeneratorBehaviour generatorPrefab;
    [SerializeField] private TurretBehaviour turretPrefab;
    [SerializeField] private PrefabsHolder holderActionDrops;
    [SerializeField] private PrefabsHolder extraCarsPrefab;
    [SerializeField] private EventCounterBar eventCounterBar;

    private bool isBattlePaused;
    private bool isWeatherInited;
    private BuffActionsManager buffActionsManager;
    /// <summary>
    /// Set only by InitEvent and InitCornFarm; it stays null in Campaign and PvP, which hides the
    /// counter bar.
    /// </summary>
    private IEventCounter eventCounter;
    /// <summary>
    /// The score, or box count for Xmas, given to the weekly menu as the loot box goal.
    /// </summary>
    private int eventScoreForLootBox;

    public static GameController Instance { get; private set; }

    public static BattleSettings Settings { get; set; }

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check.
    /// </summary>
    public event Action BattleEnded = () => { };
    public event Action FixedUpdateEvent = () => { };

    public BattleEffects BattleEffects { get { return battleEffects; } }
    public Explosions Explosions { get { return explosions; } }
    public AoeTemplates AoeTemplates { get { return aoeTemplates; } }
    public CanvasHudBattle CanvasHudBattle { get { return canvasHudBattle; } }
    public PVPBattleGui PVPBattleGui { get { return pvpBattleGui; } }
    public FinalStrikeUI FinalStrikeUI { get { return finalStrikeUI; } }
    public NewUnitBattleButton NewUnitBattleButton { get { return newUnitBattleButton; } }
    public ScreenColorOverlay MainCameraOverlay { get { return MainCamera.GetComponent<ScreenColorOverlay>(); } }
    public CameraController CameraController { get { return cameraController; } }
    public ScrollBattle Scroller { get { return scroller; } }
    public BattleFadeController FadeController { get { return fadeController; } }
    /// <summary>
    /// Null until InitBattle initializes the weather, which happens only in Campaign.
    /// </summary>
    public WeatherManager Weather { get { return isWeatherInited ? weather : null; } }
    public BackgroundManager BackgroundManager { get { return backgroundManager; } }
    public TutorialManager TutorialManager { get { return tutorialManager; } }
    public Transform EffectsParent { get { return effectsParent; } }
    public Transform BloodHolder { get { return bloodHolder; } }
    public BattleBus BattleBus { get { return battleBus; } }
    public BattleUnit BattleUnitPrefab { get { return battleUnitPrefab; } }
    public Bullet Bullet { get { return bullet; } }
    public GameObject GrenadePrefab { get { return grenadePrefab; } }
    public GrenadeBehaviour RageEventGrenadePrefab { get { return rageEventGrenadePrefab; } }
    public GeneratorBehaviour GeneratorPrefab { get { return generatorPrefab; } }
    public TurretBehaviour TurretPrefab { get { return turretPrefab; } }
    public PrefabsHolder HolderActionDrops { get { return holderActionDrops; } }
    public PrefabsHolder ExtraCarsPrefab { get { return extraCarsPrefab; } }

    public AssetBundleLoaderUnitsData AssetBundleLoaderUnitData { get; private set; }
    public AssetBundleLoader<string, SetBattleResourcesScriptable> AssetBundleLoaderSetBattleResources { get; private set; }
    public AssetBundleLoader<string, CornFarmResourcesScriptable> AssetBundleLoaderCornFarmBase { get; private set; }
    public AssetBundleLoader<string, BanditsBaseScriptable> AssetBundleLoaderBanditsBase { get; private set; }

    public UnitRegister UnitRegister { get; private set; }
    public Team LeftTeam { get; private set; }
    public Team RightTeam { get; private set; }
    public Team NeutralTeam { get; private set; }
    /// <summary>
    /// These as-casts give null when the team's base or spawner is of another kind. ZombieSpawner
    /// reads RightTeam's spawner on each call, so it reflects the latest CreateBarricade.
    /// </summary>
    public BusBehaviour HumanBase { get { return LeftTeam.Base as BusBehaviour; } }
    public BarricadeBehaviour ZombieBase { get { return RightTeam.Base as BarricadeBehaviour; } }
    public ZombieSpawner ZombieSpawner { get { return RightTeam.Spawner as ZombieSpawner; } }

    public FireManager FireManager { get; private set; }
    public CorpseManager CorpseManager { get; private set; }
    public CooldownManager CooldownManager { get; private set; }
    public FreezeManager FreezeManager { get; private set; }
    public PushManager PushManager { get; private set; }
    public PoisonManager PoisonManager { get; private set; }
    public NoiseManager NoiseManager { get; private set; }
    public MoraleV2Manager MoraleV2Manager { get; private set; }
    public FireZonesTracker FireZonesTracker { get; private set; }
    public StackedEffects StackedEffects { get; private set; }
    public PVPJudge PVPJudge { get; private set; }
    public DebugManager DebugManager { get; private set; }
    public BattleLoot BattleLoot { get; private set; }
    public EventGotItemsCounter EventGotItemsCounter { get; private set; }

    public BattleStateEnum BattleState { get; private set; }
    public bool WasFinalWave { get; private set; }
    public bool ExitProcessStarted { get; private set; }

    public bool IsBattlePaused
    {
        get { return isBattlePaused; }
        set
        {
            // Returning on an unchanged value keeps sound pause and resume paired. A time scale of
            // 0 stops FixedUpdate and this class's WaitForSeconds waits until the battle is
            // unpaused.
            if (isBattlePaused == value)
            {
                return;
            }

            isBattlePaused = value;
            Time.timeScale = value ? 0f : 1f;
            if (value)
            {
                SoundManager.Instance.PauseBattleSounds();
            }
            else
            {
                SoundManager.Instance.ResumeBattleSounds();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        // Starts the battle unpaused, whatever time scale the previous scene left.
        Time.timeScale = 1f;

        AssetBundleLoaderUnitData = new AssetBundleLoaderUnitsData("units");
        AssetBundleLoaderSetBattleResources = new AssetBundleLoader<string, SetBattleResourcesScriptable>("battlesets");
        AssetBundleLoaderCornFarmBase = new AssetBundleLoader<string, CornFarmResourcesScriptable>("cornfarm");
        AssetBundleLoaderBanditsBase = new AssetBundleLoader<string, BanditsBaseScriptable>("banditsbase");

        // UnitRegister is created first because the poison, noise and morale managers take it. All
        // managers exist before InitBattle creates the teams, bases and spawners.
        UnitRegister = new UnitRegister();
        FireManager = new FireManager();
        CorpseManager = new CorpseManager();
        CooldownManager = new CooldownManager();
        FreezeManager = new FreezeManager();
        PushManager = new PushManager();
        PoisonManager = new PoisonManager(UnitRegister);
        NoiseManager = new NoiseManager(UnitRegister);
        MoraleV2Manager = new MoraleV2Manager(UnitRegister);
        FireZonesTracker = new FireZonesTracker();
        StackedEffects = new StackedEffects(bloodHolder);
        DebugManager = new DebugManager();
        BattleLoot = new BattleLoot();
        EventGotItemsCounter = new EventGotItemsCounter();

        // Must be InProgress before setup, because EndBattle ignores calls in any other state.
        BattleState = BattleStateEnum.InProgress;
        SoundManager.Instance.ResetBattleSounds();
        InitBattle();
    }

    private void Start()
    {
        scroller.Init(true, backgroundManager, MainCamera);

        // The tutorial steps of a tutorial mission start the waves themselves.
        MissionInfo mission = Settings.Mission;
        // Only campaign spawning begins here; PvP and the event modes begin theirs during
        // InitBattle.
        if (Settings.Mode == Mode.Campaign && !TutorialManager.IsTutorialMission)
        {
            ZombieSpawner.BeginSpawn(mission.ZombieStartWave, mission.SpawnUnderTheRoad, mission.ZombieMainWave,
                mission.ZombieFinalWave, mission.MissionTimeSeconds);
        }

        StartCoroutine(CoBattle());
    }

    private void FixedUpdate()
    {
        FixedUpdateEvent();
        // Only Campaign creates the buff actions manager; other modes skip this step.
        if (buffActionsManager != null)
        {
            buffActionsManager.FixedUpdate(Time.fixedDeltaTime);
        }
    }

    protected override void OnDestroy()
    {
        // Restores the time scale so a battle left while paused doesn't freeze the next scene;
        // Instance is cleared only if it still points to this controller.
        Time.timeScale = 1f;
        PoisonManager.Dispose();
        NoiseManager.Dispose();
        MoraleV2Manager.Dispose();
        if (buffActionsManager != null)
        {
            buffActionsManager.Dispose();
        }

        if (LeftTeam != null && LeftTeam.WaterManager != null)
        {
            LeftTeam.WaterManager.Dispose();
        }

        AssetBundleLoaderUnitData.Dispose();
        AssetBundleLoaderSetBattleResources.Dispose();
        AssetBundleLoaderCornFarmBase.Dispose();
        AssetBundleLoaderBanditsBase.Dispose();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Any value other than Left or Right, Neutral included, gives NeutralTeam.
    /// </summary>
    public Team GetTeam(UnitTeam team)
    {
        switch (team)
        {
            case UnitTeam.Left:
                return LeftTeam;
            case UnitTeam.Right:
                return RightTeam;
            default:
                return NeutralTeam;
        }
    }

    public Team GetOtherTeam(UnitTeam team)
    {
        // Neutral is not Left, so its other team is LeftTeam.
        return team == UnitTeam.Left ? RightTeam : LeftTeam;
    }

    public bool IsTeamWon(UnitTeam team)
    {
        return (team == UnitTeam.Left && BattleState == BattleStateEnum.LeftTeamWon)
            || (team == UnitTeam.Right && BattleState == BattleStateEnum.RightTeamWon);
    }

    public void InitFinalWave()
    {
        // Only sets the flag; CoBattle then waits for the spawner to stop and for the right team
        // to have no fighters left.
        WasFinalWave = true;
    }

    // Turns on the camera that renders the displacement effects (the psy zombie's blast); it stays on for the battle.
    public void InitDisplacementShader()
    {
        // Checking activeSelf first lets repeated calls leave the camera as it is.
        if (!displacementCamera.gameObject.activeSelf)
        {
            displacementCamera.gameObject.SetActive(true);
        }
    }

    // Leaves the battle: loads it again (restart) or goes back to the map; onExit runs just before the scene changes.
    public void ExitFromBattle(bool restart, bool fade, Action onExit = null)
    {
        // The flag makes every later call a no-op, even one with a different restart or onExit.
        // Unpausing first brings the time scale back to 1 before the fade runs.
        if (ExitProcessStarted)
        {
            return;
        }

        ExitProcessStarted = true;
        IsBattlePaused = false;

        Action exit = () =>
        {
            if (onExit != null)
            {
                onExit();
            }

            // A restart reloads the Battle scene, whose Awake and InitBattle run again from the
            // same static Settings.
            SceneSwitcher.Instance.LoadScene(restart ? BattleSceneName : MapSceneName);
        };

        if (fade)
        {
            fadeController.ShowFinalFade(exit);
        }
        else
        {
            exit();
        }
    }

    // Makes a barricade for the right end of the road: its zombie spawner serves the given team.
    public BarricadeBehaviour CreateBarricade(UnitTeam team, bool initCampaign, Action onBaseDestroyed, Action<BarricadeBehaviour> onExplosionsFinished)
    {
        // Each call replaces RightTeam's base and spawner with those of the new barricade, so
        // ZombieBase and ZombieSpawner report the newest one.
        BarricadeBehaviour barricade = Instantiate(barricadePrefab, BarricadePosition, Quaternion.identity);
        barricade.ZombieSpawner.InitZombieSpawner(team, barricade.transform, true);
        RightTeam.Base = barricade;
        RightTeam.Spawner = barricade.ZombieSpawner;

        barricade.BaseDestroyed += onBaseDestroyed;
        barricade.ExplosionsFinished += onExplosionsFinished;
        if (initCampaign)
        {
            barricade.InitCampaignBarricade(team);
        }

        return barricade;
    }

    private void InitBattle()
    {
        // All three teams are created before the mode branch, because the branches and
        // CreateBarricade write their bases and spawners.
        LeftTeam = new Team(UnitTeam.Left);
        RightTeam = new Team(UnitTeam.Right);
        NeutralTeam = new Team(UnitTeam.Neutral);

        MissionInfo mission = Settings.Mission;
        switch (Settings.Mode)
        {
            case Mode.Campaign:
                backgroundManager.InitCampaign(mission);
                weather.Init(mission);
                isWeatherInited = true;
                InitBus(true);
                CreateBarricade(UnitTeam.Right, true, OnRightBaseDestroyed, OnBaseExplosionsFinished);
                MissionsStorage.Instance.AddMissionAttempt(mission.Id);
                buffActionsManager = new BuffActionsManager(buffPanel);
                break;
            case Mode.PvP:
                InitPvP();
                break;
            case Mode.CornFarm:
                backgroundManager.InitCornFarm();
                InitBus(true);
                InitCornFarm();
                break;
            default:
                InitEvent();
                break;
        }

        // The counter bar shows only when a mode has set eventCounter; it is labelled with the
        // mode name in lower case, for example "rage".
        eventCounterBar.gameObject.SetActive(eventCounter != null);
        if (eventCounter != null)
        {
            eventCounterBar.Init(eventCounter, Settings.Mode.ToString().ToLowerInvariant());
        }

        // Runs after the mode branch because it copies the right team's spawner.
        InitNeutralTeam();
        canvasHudBattle.UnitsPanel.Init(UnitsManager.Instance.UnitsSelectedForBattle, CooldownManager);
    }

    // Rage, Xmas and WallMart: the waves of the event come at a barricade that can't fall; the event counts the score.
    private void InitEvent()
    {
        // The event barricade gets level 1 and 1000 health but is made immortal, so the right base
        // can't end these battles.
        switch (Settings.Mode)
        {
            case Mode.Rage:
                backgroundManager.InitRage();
                break;
            case Mode.Xmas:
                backgroundManager.InitXmas();
                break;
            default:
                backgroundManager.InitWallMart();
                break;
        }

        InitBus(true);
        BarricadeBehaviour barricade = CreateBarricade(UnitTeam.Right, false, OnRightBaseDestroyed, OnBaseExplosionsFinished);
        barricade.InitCornFarmBarricade(1, EventBarricadeHealth);
        barricade.IsImmortal = true;

        // The weekly score from before this battle seeds the Rage and WallMart counters.
        int scoreBefore = WeeklyEventManager.Instance.PersonalScore.Score;
        switch (Settings.Mode)
        {
            case Mode.Rage:
                var rage = WeeklyEventManager.Config.Rage;
                // Rage gives its RageEventController a separate copy of the right team's spawner.
                ZombieSpawner humanSpawner = Instantiate(ZombieSpawner, transform);
                eventCounter = new RageScoreController(this, new RageEventController(humanSpawner), scoreBefore, rage.PersonalScoreForLootBox);
                eventScoreForLootBox = rage.PersonalScoreForLootBox;
                ZombieSpawner.BeginSpawn(rage.StartWave, null, GetWavesString(rage.Waves));
                break;
            case Mode.Xmas:
                var xmas = WeeklyEventManager.Config.Xmas;
                eventCounter = new XmasScoreController(new XmasBoxesDropController(this, xmas.BoxDropChance, xmas.MaxBoxesPerBattle));
                eventScoreForLootBox = xmas.MaxBoxesPerBattle;
                ZombieSpawner.BeginSpawn(xmas.StartWave, null, GetWavesString(xmas.Waves), xmas.FinalWave);
                break;
            default:
                var wallMart = WeeklyEventManager.Config.WallMart;
                new WallMartCoinsDropController(this, wallMart.OnHumanRunAwayCoinsDropChance, wallMart.OnHumanRunAwayCoinsCount);
                eventCounter = new WallMartScoreController(this, Events.Instance, scoreBefore, wallMart.PersonalScoreForLootBox);
                eventScoreForLootBox = wallMart.PersonalScoreForLootBox;
                ZombieSpawner.BeginSpawn(wallMart.StartWave, null, GetWavesString(wallMart.Waves), wallMart.FinalWave);
                break;
        }
    }

    private static string GetWavesString(IEnumerable<WaveData> waves)
    {
        // Repeats each wave name by its iteration count and joins them with spaces: waves A×2 and
        // B×1 give "A A B".
        return string.Join(" ", waves.SelectMany(w => Enumerable.Repeat(w.Wave, w.IterationsCount)));
    }

    private void InitBus(bool withBill)
    {
        // withBill picks the bus look with Bill and its water or the look without; the water
        // manager starts only after the team and spawner are wired.
        var waterManager = new WaterManager(WaterPerSecond);
        battleBus.transform.position = BusPosition;
        battleBus.Init(busPresenterPrefab);

        BusBehaviour bus = battleBus.BusBehaviour;
        bus.Init(UnitTeam.Left);
        bus.BaseDestroyed += OnLeftBaseDestroyed;
        battleBus.Spawner.InitHumanSpawner(UnitTeam.Left, battleBus, waterManager);

        LeftTeam.Base = bus;
        LeftTeam.Spawner = battleBus.Spawner;
        LeftTeam.BattleBus = battleBus;
        LeftTeam.WaterManager = waterManager;

        if (withBill)
        {
            battleBus.ShowWithBill(waterManager);
        }
        else
        {
            battleBus.ShowWithoutBill();
        }

        waterManager.SetActive(true);
    }

    private void InitNeutralTeam()
    {
        // With no zombie spawner on the right there is no neutral spawner. Otherwise a copy of it
        // is made and set up for Neutral with no base transform.
        var spawner = RightTeam.Spawner as ZombieSpawner;
        if (spawner == null)
        {
            return;
        }

        ZombieSpawner neutralSpawner = Instantiate(spawner, transform);
        neutralSpawner.InitZombieSpawner(UnitTeam.Neutral, null, false);
        NeutralTeam.Spawner = neutralSpawner;
    }

    private void InitCornFarm()
    {
        var config = WeeklyEventManager.Config.CornFarm;
        // The controller receives CreateEventBanditBill and CreateBarricade as factories, so this
        // mode makes its barricades through it rather than here.
        new CornFarmBarricadeController(WeeklyEventManager.Instance.BarricadeLevelsPassed, CreateEventBanditBill,
            CreateBarricade, config, this, WeeklyEventManager.Instance);
        eventCounter = new CornFarmScoreController(this, Events.Instance, WeeklyEventManager.Instance.PersonalScore.Score,
            config.PersonalScoreForLootBox);
        eventScoreForLootBox = config.PersonalScoreForLootBox;
    }

    private EventBillBehaviour CreateEventBanditBill()
    {
        BattleUnit unit = Instantiate(battleUnitPrefab);
        unit.Init(CreatureTemplate.CreatureType.b_bill, Colors.DefaultUnitColor);
        // With BarricadePosition at (340, 0, 46), this puts the bandit at (300, 0, 66).
        unit.transform.position = BarricadePosition + new Vector3(-40f, 0f, 20f);
        var bill = unit.gameObject.AddComponent<EventBillBehaviour>();
        bill.InitHuman(UnitTeam.Right, CreatureTemplate.CreatureType.b_bill, unit);
        return bill;
    }

    private void InitPvP()
    {
        PVPBattleSettings pvp = Settings.PVPSettings;
        backgroundManager.InitCampaign(MissionsStorage.Instance.FirstMission);
        InitBus(false);
        // The bus still serves as the base and water source, but its door is locked so that the
        // left side spawns from the deck instead.
        battleBus.Spawner.LockDoorNow();

        BarricadeBehaviour barricade = CreateBarricade(UnitTeam.Right, false, OnRightBaseDestroyed, OnBaseExplosionsFinished);
        barricade.InitCornFarmBarricade(pvp.CurrentLeague, PvPBaseHealth);

        // A copy of the right spawner, placed at the bus, replaces the bus spawner as
        // LeftTeam.Spawner, so EndBattle stops it as well.
        ZombieSpawner leftSpawner = Instantiate(ZombieSpawner, transform);
        leftSpawner.transform.position = battleBus.transform.position;
        leftSpawner.InitZombieSpawner(UnitTeam.Left, battleBus.transform, true);
        LeftTeam.Spawner = leftSpawner;

        leftSpawner.BeginSpawn(GetPvPDeckString(pvp.CurrentPlayerDeck), null, null);
        ZombieSpawner.BeginSpawn(GetPvPDeckString(pvp.CurrentEnemy.Deck), null, null);

        // The judge reports a winner through OnPvPJudged; the bases can still end the battle
        // through their own handlers.
        PVPJudge = new PVPJudge(UnitRegister, OnPvPJudged);
        pvpBattleGui.ShowBattleStart(Leaderboards.LeaderboardService.Instance.PlayerAlias, pvp.CurrentEnemy.Nick,
            pvp.CurrentBattleNumber, pvp.WonBattles.Count, pvp.InstaPromoteWins, pvp.CurrentEnemy.AlreadyDefeated);
    }

    private static string GetPvPDeckString(IEnumerable<PVPUnit> deck)
    {
        // Joins the deck's creature type names in deck order, for example "z_cop z_dog".
        return string.Join(" ", deck.Select(u => u.CreatureType.ToString()));
    }

    private IEnumerator CoBattle()
    {
        // A null Mission is reported as id 0.
        Events.Instance.RaiseBattleStart(Settings.Mission != null ? Settings.Mission.Id : 0);

        while (BattleState == BattleStateEnum.InProgress)
        {
            ZombieSpawner spawner = ZombieSpawner;
            // The final wave is flagged once a spawning spawner's fixed time since start reaches
            // SecondsFromStartToFinalWave; for example, a start at 10 with 120 seconds flags it at
            // 130. The win check runs after this, so both can happen in the same step.
            if (spawner != null && spawner.IsSpawning && !WasFinalWave
                && Time.fixedTime - spawner.StartTime >= spawner.SecondsFromStartToFinalWave)
            {
                InitFinalWave();
            }

            // The left team wins only after the final wave, once the spawner has stopped and no
            // living non-base unit remains on the right. The loop exits as soon as any path sets a
            // result.
            if (WasFinalWave && spawner != null && spawner.IsStopped && !HasFightingUnits(UnitTeam.Right))
            {
                EndBattle(BattleStateEnum.LeftTeamWon);
            }

            yield return WaitFor.FixedUpdate;
        }
    }

    private bool HasFightingUnits(UnitTeam team)
    {
        // Bases and dead units don't count, and an empty register gives false.
        return UnitRegister.GetUnits(team).Any(u => u.Type != UnitType.Base && !u.IsDead);
    }

    private void OnLeftBaseDestroyed()
    {
        EndBattle(BattleStateEnum.RightTeamWon);
    }

    private void OnRightBaseDestroyed()
    {
        // In CornFarm, a destroyed barricade doesn't end the battle.
        if (Settings.Mode != Mode.CornFarm)
        {
            EndBattle(BattleStateEnum.LeftTeamWon);
        }
    }

    private void OnPvPJudged(UnitTeam winner)
    {
        // Any winner other than Left, Neutral included, counts as a right team win.
        EndBattle(winner == UnitTeam.Left ? BattleStateEnum.LeftTeamWon : BattleStateEnum.RightTeamWon);
    }

    private void OnBaseExplosionsFinished(BarricadeBehaviour barricade)
    {
        Destroy(barricade.ParticleContainer);
    }

    private void EndBattle(BattleStateEnum result)
    {
        // Only the first result counts; if both bases fall in the same step, the handler that runs
        // first decides.
        if (BattleState != BattleStateEnum.InProgress)
        {
            return;
        }

        BattleState = result;
        // Every spawner stops, the neutral one included, so no units arrive after the result.
        foreach (var team in new[] { LeftTeam, RightTeam, NeutralTeam })
        {
            if (team.Spawner != null)
            {
                team.Spawner.Stop();
            }
        }

        if (LeftTeam.WaterManager != null)
        {
            LeftTeam.WaterManager.SetActive(false);
        }

        if (result == BattleStateEnum.LeftTeamWon && Settings.Mode != Mode.PvP)
        {
            HumanBase.BeginVictoryMove();
        }

        // Listeners hear BattleEnded before the ResultDelay wait begins.
        BattleEnded();
        StartCoroutine(CoShowResult(result));
    }

    private IEnumerator CoShowResult(BattleStateEnum result)
    {
        yield return new WaitForSeconds(ResultDelay);

        bool won = result == BattleStateEnum.LeftTeamWon;
        switch (Settings.Mode)
        {
            case Mode.Campaign:
                if (won)
                {
                    yield return CoCampaignVictory();
                }
                else
                {
                    MenuManager.Present<DefeatMenu>(m => m.Init(true));
                }
                break;
            case Mode.PvP:
                PVPJudge.Dispose();
                pvpBattleGui.ShowBattleResult(result, () =>
                    MenuManager.Present<EndPVPBattleMenu>(m => m.UserFightInit(result, Settings.PVPSettings.CurrentLeague)));
                break;
            default:
                int score = eventCounter != null ? eventCounter.Value : 0;
                // The weekly score is read at this point, after the battle has ended.
                int scoreBefore = WeeklyEventManager.Instance.PersonalScore.Score;
                MenuManager.Present<WeeklyBattleMenu>(m => m.Init(scoreBefore, score, eventScoreForLootBox, scoreBefore,
                    Leaderboards.LeaderboardService.Instance.PlayerAlias, string.Empty));
                break;
        }
    }

    private IEnumerator CoCampaignVictory()
    {
        MissionInfo mission = Settings.Mission;
        // The win and stars are stored and the reward is given before any loot is shown.
        MissionsStorage.Instance.AddMissionWin(mission.Id, GetStars());
        BattleLoot.GiveMissionReward(mission);

        bool lootFinished = false;
        var lootPresenter = new VictoryLootPresenter();
        lootPresenter.Finished += () => lootFinished = true;
        lootPresenter.PresentLoot(BarricadePosition);
        float lootEndTime = Time.fixedTime + LootWaitLimit;
        // Waits for the presenter's Finished signal or 15 seconds of fixed time, whichever comes
        // first. With the two ResultDelay waits, the map starts loading at most about 19 seconds
        // after EndBattle.
        while (!lootFinished && Time.fixedTime < lootEndTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        yield return new WaitForSeconds(ResultDelay);
        ExitFromBattle(false, true);
    }

    private int GetStars()
    {
        // Bus health in percent: 70 or more gives the maximum stars, 35 up to 70 gives 2, and
        // anything below gives 1. For example, 50 gives 2.
        float health = HumanBase.HealthPoints.CurrentInPercent;
        if (health >= 70f)
        {
            return MissionsStorage.MaxStarsPerMission;
        }

        return health >= 35f ? 2 : 1;
    }
}
