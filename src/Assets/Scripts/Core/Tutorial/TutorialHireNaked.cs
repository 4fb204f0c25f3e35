/*
 * Runs the first hire tutorial in two passes, each shown by the driver character while the battle
 * is paused. After the driver's bus actions finish, the driver appears with a balloon. When it
 * leaves, the HUD returns and the arrow over the naked-unit button shows whenever one is
 * affordable. The first hire of any unit brings back the water and rage bars. Once the player can
 * again afford a naked unit, the driver handlers are swapped for a second set and the driver
 * returns with a new balloon. Only the second departure marks the step passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialHireNaked : BaseTutorialStep
{
    private CreatureTemplate.CostInfo nakedCost;
    /// <summary>
    /// Counts hires of any unit type; the handlers only test for the first hire.
    /// </summary>
    private int purchasesCount;
    /// <summary>
    /// Makes sure the second pass starts at most once.
    /// </summary>
    private bool didShowSecondPart;

    private Arrow unitTutorialArrow;

    public override string TutorialName
    {
        get { return "TutorialStep1"; }
    }

    protected override void Awake()
    {
        base.Awake();

        unitTutorialArrow = GameController.Instance.CanvasHudBattle.TutorialArrowHireUnit;
        DriverMoveFromBus.gameObject.SetActive(true);
        DriverMoveFromBus.InitDistToMove(false);

        Balloon.BalloonDescId = "balloon.tutorial_1.2";
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // A training zombie is spawned on every enable, not just the first.
        CreateTutorialZombie();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartDisappear;
        DriverMoveFromBus.DriverActionsCompleted += OnDriverActionsCompleted;
        WaterManager.ResourcesChanged += OnResourcesCountChanged;
        GameController.Instance.BattleEnded += OnBattleEnded;
        Events.Instance.UnitHired += OnUnitHired;
    }

    protected override void OnDisable()
    {
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterDisappeared -= OnDriverDisappeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
        // Both handler sets are removed, because once the second pass begins only the second set
        // is subscribed.
        Driver.CharacterAppeared -= OnDriverSecondAppeared;
        Driver.CharacterDisappeared -= OnDriverSecondDisappeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartSecondDisappear;
        DriverMoveFromBus.DriverActionsCompleted -= OnDriverActionsCompleted;
        if (WaterManager != null)
            WaterManager.ResourcesChanged -= OnResourcesCountChanged;
        if (GameController.Instance != null)
            GameController.Instance.BattleEnded -= OnBattleEnded;
        Events.Instance.UnitHired -= OnUnitHired;

        base.OnDisable();
    }

    private void Start()
    {
        // The cost is read once here and reused by every affordability check below.
        nakedCost = UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_naked);

        Stripes.Show(false);
        WaterManager.SetActive(false);
        WaterManager.CompensateResources(nakedCost);

        var buttonNaked = GameController.Instance.CanvasHudBattle.UnitsPanel.FindButton(CreatureTemplate.CreatureType.h_naked);
        if (buttonNaked != null)
        {
            unitTutorialArrow.transform.SetParent(buttonNaked.transform, false);
            // Places the arrow above the button at the sprite's full height (twice its
            // half-extent) plus 20 units; for example, extents.y 0.5 gives y 21.
            unitTutorialArrow.transform.localPosition = Vector3.up * (buttonNaked.ButtonImage.sprite.bounds.extents.y * 2.0f + 20.0f);
        }

        DisableUI();
        UpdateArrow();

        // The bars stay hidden until the first hire in OnUnitHired.
        MenuManager.Instance.WaterBar.gameObject.SetActive(false);
        MenuManager.Instance.RageBar.gameObject.SetActive(false);
    }

    private void CreateTutorialZombie()
    {
        // The zombie stands 100 world units left of the right team's base, on the ground, at depth
        // 46.
        float xWorld = GameController.Instance.RightTeam.Base.XYZ.x - 100.0f;
        float z = 46;
        CreatureTemplate.CreatureType creatureType = CreatureTemplate.CreatureType.z_naked;

        BattleUnit prefab = Instantiate(GameController.Instance.BattleUnitPrefab);
        if (prefab.Init(creatureType, Colors.DefaultUnitColor) == false)
            return;

        prefab.gameObject.layer = Layers.LayerRightTeamVictim;
        prefab.transform.position = new Vector3(xWorld, 0, z);
        var behaviour = prefab.gameObject.AddComponent<TutorialZombieBehaviour>();
        behaviour.VisualType = creatureType;
        behaviour.InitMeleeZombie(UnitTeam.Right, 
                                  creatureType,
                                  prefab,
                                  -1, 
                                  CreatureTemplate.CreatureType.None, 
                                  false,
                                  false);
    }

    private void OnDriverActionsCompleted()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.Empty);
    }

    private void OnDriverStartDisappear()
    {
        Stripes.Hide();
        Balloon.Hide();

        EnableUI();
        UpdateArrow();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;
        TutorialManager.IsTutorialUIActive = false;
        DriverMoveFromBus.DoSpit();
    }

    private void OnUnitHired(CreatureTemplate.CreatureType unitId)
    {
        ++purchasesCount;

        // Only the first hire shows the water and rage bars and re-enables the water manager;
        // later hires just raise the count.
        if (purchasesCount == 1)
        {
            MenuManager.Instance.WaterBar.gameObject.SetActive(true);
            MenuManager.Instance.RageBar.gameObject.SetActive(true);

            WaterManager.SetActive(true);
        }
    }

    private void OnResourcesCountChanged()
    {
        // The second pass needs three things: it has not been shown yet, at least one hire has
        // been made, and there are enough resources for another naked unit. Because this runs on
        // every resource change, it fires on the first change that meets all three.
        if (!didShowSecondPart && purchasesCount >= 1 && WaterManager.CanSpendResources(nakedCost))
        {
            didShowSecondPart = true;
            DisableUI();

            Balloon.BalloonDescId = "balloon.tutorial_1.3";

            // The first-pass handlers are swapped for second-pass ones, so the same driver events
            // now lead to MakePassed instead of a plain unpause.
            Driver.CharacterAppeared -= OnDriverAppeared;
            Driver.CharacterDisappeared -= OnDriverDisappeared;
            Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;

            Driver.CharacterAppeared += OnDriverSecondAppeared;
            Driver.CharacterDisappeared += OnDriverSecondDisappeared;
            Driver.CharacterStartedDisappearing += OnDriverStartSecondDisappear;

            Stripes.Show();
            FadeController.InstantHideFade();
            Driver.BeginAppearing();
            GameController.Instance.IsBattlePaused = true;
            TutorialManager.IsTutorialUIActive = true;
        }

        UpdateArrow();
    }

    private void UpdateArrow()
    {
        // The arrow shows only when the HUD is enabled and a naked unit is affordable, so it stays
        // hidden while the driver talks.
        unitTutorialArrow.gameObject.SetActive(!IsUiDisabled && WaterManager.CanSpendResources(nakedCost));
    }

    private void OnDriverSecondAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.WaterBar);
        Analytics.Instance.LogEventCompletedTutorial(1, 2);
    }

    private void OnDriverStartSecondDisappear()
    {
        Stripes.Hide();
        Balloon.Hide();

        EnableUI();
        UpdateArrow();
    }

    private void OnDriverSecondDisappeared()
    {
        TutorialManager.IsTutorialUIActive = false;
        GameController.Instance.IsBattlePaused = false;

        // The step is marked passed only here, after the second driver exit; a battle that ends
        // earlier leaves the step unpassed.
        MakePassed();
        DriverMoveFromBus.DoSpit();
    }

    private void OnBattleEnded()
    {
        // Ending the battle only deactivates the step, so OnDisable unhooks every handler without
        // marking it passed.
        gameObject.SetActive(false);
    }

    protected override IEnumerable<GameObject> GetElementsToDisable()
    {
        yield return GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
        yield return GameController.Instance.CanvasHudBattle.UnitsPanel.gameObject;
        yield return GameController.Instance.MenuManager.CoinsBar.gameObject;
        yield return GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
    }
}
