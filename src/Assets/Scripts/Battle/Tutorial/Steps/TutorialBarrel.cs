/*
 * Runs the barrel tutorial. It starts the mission's zombie waves, spawns one naked zombie and has
 * the bus driver walk out and explain, then re-enables the HUD and points an arrow at the barrel
 * hire button. Progress is driven entirely by events: the driver's appear and disappear handlers
 * are swapped as the step moves between the first explanation, a retry after a barrel is placed
 * before any barrel kill, and success. The flags isPointingToBarrel, isShowingArrows,
 * isKilledSomebody and isWaitingToHireNaked choose each branch. After success the arrow moves to
 * the h_naked button. The component deactivates itself when that unit is hired, when that button
 * cannot be found, or when the battle ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TutorialBarrel : BaseTutorialStep
{
    /// <summary>
    /// Gates the hire arrow; it is false while the driver is talking and during the one-second
    /// delay after a barrel kill.
    /// </summary>
    private bool isShowingArrows;
    private bool isKilledSomebody;
    private bool isWaitingToHireNaked;
    private UnitsPanel unitsPanel;
    private Arrow arrow;
    private TextV2 barrelTip;
    /// <summary>
    /// True until the first barrel kill; after that the arrow targets h_naked instead of the
    /// barrel.
    /// </summary>
    private bool isPointingToBarrel = true;
    /// <summary>
    /// Ensures the h_naked arrow is set up only once.
    /// </summary>
    private bool waitingToShowNakedArrow = true;

    public override string TutorialName
    {
        get { return "TutorialBarrel"; }
    }

    public override bool CanStart
    {
        // The step also requires the barrel to be among the units selected for this battle.
        get { return base.CanStart && UnitsManager.Instance.UnitsSelectedForBattle.Contains(CreatureTemplate.CreatureType.item_barrel); }
    }

    protected override void Awake()
    {
        base.Awake();
        unitsPanel = GameController.Instance.CanvasHudBattle.UnitsPanel;
        arrow = GameController.Instance.CanvasHudBattle.TutorialArrowHireUnit;
        barrelTip = GameController.Instance.CanvasHudBattle.DriverMenu.TextBarrelTip;

        var info = GameController.Settings.Mission;
        GameController.Instance.ZombieSpawner.BeginSpawn(info.ZombieStartWave, info.SpawnUnderTheRoad, info.ZombieMainWave, info.ZombieFinalWave, info.MissionTimeSeconds);
        // Tutorial4 makes CoDriverActions skip its own first balloon, and the short walk distance
        // (37) is used.
        DriverMoveFromBus.ChangeState(DriverState.Tutorial4);
        DriverMoveFromBus.gameObject.SetActive(true);
        DriverMoveFromBus.InitDistToMove(true);

        Balloon.BalloonDescId = "balloon.tutorial_4.1";
        barrelTip.text = LocalizationManager.Instance.Get("balloon.tutorial_4.5");
    }

    protected override void OnEnable()
    {
        // Base first, so a second running step throws before any handler is attached.
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverFirstAppeared;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearingFirst;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        DriverMoveFromBus.DriverActionsCompleted += OnDriverActionsCompleted;

        GameController.Instance.UnitRegister.LeftUnitAdded += OnHumanAdded;
        GameController.Instance.BattleEnded += OnBattleEnded;
        Events.Instance.ZombieKilledByBarrel += OnKilledByBarrel;

        WaterManager.ResourcesChanged += OnResourcesCountChanged;
        // Called once immediately to sync the arrow; isShowingArrows is still false here, so this
        // hides it.
        OnResourcesCountChanged();

        unitsPanel.UnitHired += OnUnitHired;

        CreateTutorialZombie();
    }

    private void CreateTutorialZombie()
    {
        // Places the zombie halfway between x = -197 and the enemy base, plus 120. For example, a
        // base at x = 803 gives (−197 + 803) / 2 + 120 = 423.
        var baseX = GameController.Instance.RightTeam.Base.XZ.x;

        const float unitOffset = 120f;
        var dX = (-197f + baseX) / 2f + unitOffset;
        const float dY = 46f;

        CreatureTemplate.CreatureType type = CreatureTemplate.CreatureType.z_naked;

        GameController.Instance.ZombieSpawner.SpawnUnit(type, dX, dY, -1,
            Colors.DefaultUnitColor, CreatureTemplate.CreatureType.None, 0, false, false, UnitRandomizer.Bonus.None);
    }

    protected override void OnDisable()
    {
        // Detaches every handler that any phase may have attached; removing one that is not
        // attached does nothing. Base runs last so the shared flags clear after all handlers are
        // gone.
        Driver.CharacterAppeared -= OnDriverFirstAppeared;
        Driver.CharacterAppeared -= OnDriverSuccessAppeared;
        Driver.CharacterAppeared -= OnDriverAppearedAfterBarrelFail;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingFirst;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelKill;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelFail;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        Driver.CharacterDisappeared -= OnDriverSuccessDisappear;
        DriverMoveFromBus.DriverActionsCompleted -= OnDriverActionsCompleted;

        Events.Instance.ZombieKilledByBarrel -= OnKilledByBarrel;

        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.LeftUnitAdded -= OnHumanAdded;
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
        if (WaterManager != null)
        {
            WaterManager.ResourcesChanged -= OnResourcesCountChanged;
        }

        unitsPanel.UnitHired -= OnUnitHired;
        if (arrow != null)
        {
            arrow.gameObject.SetActive(false);
        }
        base.OnDisable();
    }

    private void Start()
    {
        // Lets the first barrel be hired immediately, and hides the HUD until the driver's first
        // speech ends. The step is recorded as passed already at start.
        GameController.Instance.CooldownManager.ForceCooldownEnd(CreatureTemplate.CreatureType.item_barrel);

        Stripes.Show(false);

        DisableUI();

        MakePassed();
    }

    /// <summary>
    /// Returns false when the panel has no button for the type. Otherwise it reparents the arrow to
    /// the button (keeping local values) and lifts it by the sprite's full height plus 20. For
    /// example, extents.y = 30 gives 80 units up.
    /// </summary>
    private bool InitArrow(CreatureTemplate.CreatureType unitType)
    {
        CommonHireButton unitButton = unitsPanel.FindButton(unitType);
        if (unitButton == null)
        {
            return false;
        }
        RectTransform arrowTransform = (RectTransform)arrow.transform;
        arrowTransform.SetParent(unitButton.transform, false);
        arrowTransform.localPosition = Vector3.up * (unitButton.ButtonImage.sprite.bounds.extents.y * 2 + 20);
        return true;
    }

    /// <summary>
    /// Fires once the driver has walked out. The battle pauses while the driver appears and talks.
    /// </summary>
    private void OnDriverActionsCompleted()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverFirstAppeared()
    {
        // Unsubscribes itself so later appearances run only the phase-specific handlers; the
        // balloon shows the barrel's Rage cost.
        Driver.CharacterAppeared -= OnDriverFirstAppeared;
        Balloon.SetBarrelHireCost(UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.item_barrel).Rage);
        Balloon.ShowAgain(BalloonAppear.Selection.Barrel);
        Analytics.Instance.LogEventCompletedTutorial(4, 1);
    }

    private void OnDriverSuccessAppeared()
    {
        // After a barrel kill, water is reset to the starting amount before the rage bar is
        // explained.
        WaterManager.Water.Resource = BattleParams.Instance.StartingManaResource;
        Balloon.SetRageBarText(global::WaterManager.MaxRage);
        Balloon.ShowAgain(BalloonAppear.Selection.RageBar);
    }

    private void OnDriverAppearedAfterBarrelFail()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.AimZombie);
    }

    /// <summary>
    /// Ends the first explanation and returns the HUD with the barrel tip shown. OnHumanAdded and
    /// CoShowSuccessBalloon remove this handler, so it runs only for the first speech.
    /// </summary>
    private void OnDriverStartedDisappearingFirst()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();

        barrelTip.gameObject.SetActive(true);
    }

    private void EnsureWaterAmount(CreatureTemplate.CreatureType type)
    {
        var cost = UnitsManager.Instance.GetUnitCost(type);
        // Gives back resources equal to the unit's cost so the player can afford it again.
        WaterManager.CompensateResources(cost);
    }

    private void OnUnitHired(CreatureTemplate.CreatureType type)
    {
        // While the barrel is the target, hiring a barrel only hides the tip. After success,
        // hiring h_naked while waiting ends the step; deactivating the GameObject runs OnDisable.
        if (isPointingToBarrel)
        {
            if (type == CreatureTemplate.CreatureType.item_barrel)
            {
                barrelTip.gameObject.SetActive(false);
            }
        }
        else if (isWaitingToHireNaked && type == CreatureTemplate.CreatureType.h_naked)
        {
            isWaitingToHireNaked = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Retry path after a barrel was placed before any barrel kill: the HUD returns and every
    /// barrel on the left team is removed.
    /// </summary>
    private void OnDriverStartedDisappearingAfterBarrelFail()
    {
        Stripes.Hide(true);
        Balloon.Hide();
        EnableUI();

        // Barrels are collected into a separate list first, so LeftUnits is not being enumerated
        // while Destroy runs.
        List<ICommonBehaviour> units = new List<ICommonBehaviour>();
        foreach (ICommonBehaviour unit in GameController.Instance.UnitRegister.LeftUnits)
        {
            BarrelBehaviour barrel = unit as BarrelBehaviour;
            if (barrel != null)
            {
                units.Add(unit);
            }
        }
        foreach (ICommonBehaviour unit in units)
        {
            unit.Destroy();
        }

        barrelTip.gameObject.SetActive(true);
        // Refunds the barrel and clears its cooldown so the player can place another one at once.
        EnsureWaterAmount(CreatureTemplate.CreatureType.item_barrel);
        GameController.Instance.CooldownManager.ForceCooldownEnd(CreatureTemplate.CreatureType.item_barrel);

        // Both retry handlers unsubscribe themselves; the next barrel placement subscribes them
        // again.
        Driver.CharacterAppeared -= OnDriverAppearedAfterBarrelFail;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearingAfterBarrelFail;
    }

    /// <summary>
    /// Stays subscribed through every phase. It unpauses the battle and starts idle spitting
    /// (DoSpit runs only once), turns the arrow back on, and tops up water for a barrel while the
    /// barrel is still the target.
    /// </summary>
    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        TutorialManager.IsTutorialUIActive = false;

        DriverMoveFromBus.DoSpit();

        isShowingArrows = true;
        if (isPointingToBarrel)
        {
            EnsureWaterAmount(CreatureTemplate.CreatureType.item_barrel);
        }
    }

    private void OnHumanAdded(ICommonBehaviour unit)
    {
        // Runs for every barrel placed until the first barrel kill, when OnKilledByBarrel detaches
        // it. It pauses the battle and brings the driver back with balloon 4.3.
        if (unit.CreatureType == CreatureTemplate.CreatureType.item_barrel
            && !isKilledSomebody)
        {
            DisableUI();
            Balloon.BalloonDescId = "balloon.tutorial_4.3";
            Driver.CharacterAppeared += OnDriverAppearedAfterBarrelFail;
            // The first-speech handler is replaced for good, so later disappearances use the retry
            // handler instead.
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

    /// <summary>
    /// Handles only the first barrel kill, because it unsubscribes itself and the barrel-placement
    /// handler.
    /// </summary>
    private void OnKilledByBarrel()
    {
        isPointingToBarrel = false;

        Events.Instance.ZombieKilledByBarrel -= OnKilledByBarrel;
        GameController.Instance.UnitRegister.LeftUnitAdded -= OnHumanAdded;

        DisableUI();
        StartCoroutine(CoShowSuccessBalloon());
    }

    private IEnumerator CoShowSuccessBalloon()
    {
        // Waits one second of fixed time before the success speech; arrows stay off for that time.
        float timeStart = Time.fixedTime;
        barrelTip.gameObject.SetActive(false);
        arrow.gameObject.SetActive(false);
        isShowingArrows = false;
        isKilledSomebody = true;
        while (Time.fixedTime - timeStart < 1)
        {
            yield return WaitFor.FixedUpdate;
        }

        Balloon.BalloonDescId = "balloon.tutorial_4.2";
        Analytics.Instance.LogEventCompletedTutorial(4, 2);
        Driver.CharacterAppeared += OnDriverSuccessAppeared;
        // The success phase uses its own disappear handlers; OnDriverDisappeared still fires
        // alongside them.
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

    /// <summary>
    /// Sends the driver back to the bus and turns arrows on again. Because isPointingToBarrel is
    /// now false, the next resource change points at h_naked.
    /// </summary>
    private void OnDriverSuccessDisappear()
    {
        Driver.CharacterDisappeared -= OnDriverSuccessDisappear;

        DriverMoveFromBus.Fallback();
        isShowingArrows = true;
    }

    private void OnResourcesCountChanged()
    {
        // Runs on every resource change. When arrows are off it only hides the arrow.
        if (!isShowingArrows)
        {
            arrow.gameObject.SetActive(false);
            return;
        }
        if (isPointingToBarrel)
        {
            // In the barrel phase the arrow is repositioned on every call, shown only while the
            // barrel is affordable, and the cost is passed to BoundResources.
            var cost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.item_barrel);
            InitArrow(CreatureTemplate.CreatureType.item_barrel);
            arrow.gameObject.SetActive(WaterManager.CanSpendResources(cost));
            WaterManager.BoundResources(cost);
        }
        else if (waitingToShowNakedArrow)
        {
            // If the h_naked button exists but is not affordable yet, this waits for a later
            // change. If the button is missing, the step ends at once.
            if (InitArrow(CreatureTemplate.CreatureType.h_naked))
            {
                var cost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_naked);
                if (WaterManager.CanSpendResources(cost))
                {
                    waitingToShowNakedArrow = false;
                    arrow.gameObject.SetActive(true);
                    isWaitingToHireNaked = true;
                }
            }
            else
            {
                waitingToShowNakedArrow = false;
                gameObject.SetActive(false);
            }
        }
    }

    private void OnBattleEnded()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// HUD elements hidden while the driver is talking.
    /// </summary>
    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
