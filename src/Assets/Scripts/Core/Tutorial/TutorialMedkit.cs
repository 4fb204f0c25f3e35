/*
 * Runs the medkit tutorial in battles where a medkit was selected. Zombie spawning starts on Awake
 * and the HUD is disabled at Start. Once the left team's bus finishes slowing, the driver appears
 * with a balloon pointing at the medkit while the battle is paused. When the driver leaves, the
 * HUD returns; once it is gone, the step is marked passed and switched off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialMedkit : BaseTutorialStep
{
    private BattleBus bus;

    public override string TutorialName
    {
        get { return "TutorialMedkit"; }
    }

    public override bool CanStart
    {
        get
        {
            // Adds to the base rule: the medkit item must be among the units chosen for the
            // battle.
            return base.CanStart &&
                   UnitsManager.Instance.UnitsSelectedForBattle.Contains(CreatureTemplate.CreatureType.item_medkit);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // The left spawner is cast to HumanSpawner, so the step assumes a human left team.
        var leftSpawner = (HumanSpawner)GameController.Instance.LeftTeam.Spawner;
        bus = leftSpawner.CarController;

        var missionInfo = GameController.Settings.Mission;
        // The zombie spawner is started here with the mission's wave and time settings.
        GameController.Instance.ZombieSpawner.BeginSpawn(missionInfo.ZombieStartWave, missionInfo.SpawnUnderTheRoad, missionInfo.ZombieMainWave, missionInfo.ZombieFinalWave, missionInfo.MissionTimeSeconds);

        Balloon.BalloonDescId = "balloon.tutorial_medkit.1";
    }

    private void Start()
    {
        DisableUI();
        Stripes.Show(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Driver.CharacterAppeared += OnDriverAppeared;
        Driver.CharacterDisappeared += OnDriverDisappeared;
        Driver.CharacterStartedDisappearing += OnDriverStartedDisappearing;
        bus.CarSlowsFinished += OnBusSlowsFinished;
    }

    protected override void OnDisable()
    {
        bus.CarSlowsFinished -= OnBusSlowsFinished;
        Driver.CharacterAppeared -= OnDriverAppeared;
        Driver.CharacterStartedDisappearing -= OnDriverStartedDisappearing;
        Driver.CharacterDisappeared -= OnDriverDisappeared;

        base.OnDisable();
    }

    private void OnBusSlowsFinished()
    {
        FadeController.InstantHideFade();
        Driver.BeginAppearing();

        // The battle stays paused until OnDriverDisappeared unpauses it.
        GameController.Instance.IsBattlePaused = true;
    }

    private void OnDriverAppeared()
    {
        Balloon.ShowAgain(BalloonAppear.Selection.Medkit);
    }

    private void OnDriverStartedDisappearing()
    {
        Stripes.Hide();
        Balloon.Hide();

        EnableUI();
    }

    private void OnDriverDisappeared()
    {
        GameController.Instance.IsBattlePaused = false;

        MakePassed();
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
