/*
 * Decides which tutorial steps run in a campaign battle and exposes static tutorial flags to the
 * rest of the game. On Awake it resets the flags and activates the first startable opening step.
 * On Start it launches one polling coroutine per situational step. Each coroutine waits for its
 * trigger in fixed updates, holds back while another step is in progress, waits a short grace
 * period and then activates its step. Ending the battle deactivates the manager, which stops all
 * its coroutines.
 */
using System.Collections;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// This is the fraction of the noise maximum that triggers the noise step; for example, 130 out
    /// of 200 is exactly 0.65.
    /// </summary>
    private const float AlphaShowNoiseAmount = 0.65f;

    private static bool isTutorialUIActive = false;

    [SerializeField] private TutorialHireNaked tutorialHireNaked;
    [SerializeField] private TutorialBarrel tutorialBarrel;
    [SerializeField] private TutorialMedkit tutorialMedkit;
    [SerializeField] private TutorialMorale tutorialMorale;
    [SerializeField] private UnscriptedNoiseStep noiseStep;
    [SerializeField] private TutorialFinalWave finalBarStep;
    [SerializeField] private TutorialMinigun minigunStep;
    [SerializeField] private TutorialEliteUnit tutorialEliteUnit;

    private NoiseManager noiseManager;
    private bool didSpawnEliteHumanUnit;

    public static bool IsTutorialUIActive
    {
        get { return isTutorialUIActive; }
        // The events fire only on a real change: the changing event is raised before the stored
        // value flips, and the changed event after.
        set
        {
            if (isTutorialUIActive == value)
                return;

            Events.Instance.RaiseTutorialUIActiveChanging();
            Debug.Log("TutorialManager.IsTutorialUIActive = " + value);
            isTutorialUIActive = value;
            Events.Instance.RaiseTutorialUIActiveChanged();
        }
    }

    public static bool IsStripesAreShown { get; set; }
    public static bool IsTutorialStepInProgress { get; set; }
    public static bool IsTutorialMission { get; set; }
    public static BaseTutorialStep ActivatedTutorialStepOnAwake { get; private set; }

    private void Awake()
    {
        // Static state outlives the scene, so each battle starts from cleared flags.
        TutorialManager.IsTutorialUIActive = false;
        IsTutorialMission = false;
        ActivatedTutorialStepOnAwake = null;

        // The tutorial's steps are the campaign's: an event's or PVP battle has none.
        if (GameController.Settings.Mode != GameController.Mode.Campaign)
        {
            gameObject.SetActive(false);
            return;
        }

        // The steps are checked in this order, and only the first whose CanStart is true is
        // activated, so a battle gets at most one opening step.
        foreach (var item in new BaseTutorialStep[] { tutorialHireNaked, tutorialBarrel, tutorialMedkit })
        {
            if (item.CanStart)
            {
                IsTutorialMission = true;
                ActivateStepObject(item);
                ActivatedTutorialStepOnAwake = item;
                break;
            }
        }
    }

    private void Start()
    {
        GameController.Instance.BattleEnded += OnBattleEnded;

        noiseManager = GameController.Instance.NoiseManager;

        // No watcher runs during a debug simulation.
        if (GameController.Instance.DebugManager.IsSimulationInProgress() == false)
        {
            StartCoroutine(CoCheckMoraleState());
            StartCoroutine(CoCheckNoiseBar());
            StartCoroutine(CoCheckFinalWave());
            StartCoroutine(CoCheckMinigun());
            StartCoroutine(CoCheckEliteUnit());
        }
    }

    private void OnBattleEnded()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        didSpawnEliteHumanUnit = false;
    }

    private void OnDisable()
    {
        if (GameController.Instance != null)
            GameController.Instance.BattleEnded -= OnBattleEnded;
    }

    private IEnumerator CoCheckMoraleState()
    {
        if (tutorialMorale.IsPassed())
            yield break;

        // Polls every fixed update for a left-team human with low morale while no step is in
        // progress. Every left unit of type Human is cast to CommonHumanBehaviour.
        while (true)
        {
            bool showTutorial = false;
            foreach (var unit in GameController.Instance.UnitRegister.LeftUnits)
            {
                if (unit.Type != UnitType.Human)
                    continue;

                CommonHumanBehaviour humanUnit = (CommonHumanBehaviour)unit;
                if (humanUnit.IsMoraleLow && !IsTutorialStepInProgress)
                {
                    showTutorial = true;
                    break;
                }
            }

            if (showTutorial)
                break;

            yield return WaitFor.FixedUpdate;
        }

        ActivateStepObject(tutorialMorale);
    }

    private IEnumerator CoCheckNoiseBar()
    {
        if (noiseStep.IsPassed())
            yield break;

        while (true)
        {
            float amount = noiseManager.Noise / noiseManager.MaxNoise;
            // Noise is only checked before the wait. After one second the step launches if no
            // other step has begun, even if noise has fallen in the meantime; otherwise polling
            // resumes.
            if (amount >= AlphaShowNoiseAmount && !IsTutorialStepInProgress)
            {
                float timeStart = Time.fixedTime;
                while (Time.fixedTime - timeStart < 1.0f)
                    yield return WaitFor.FixedUpdate;

                if (!IsTutorialStepInProgress)
                {
                    ActivateStepObject(noiseStep);
                    yield break;
                }
            }

            yield return WaitFor.FixedUpdate;
        }
    }

    private IEnumerator CoCheckFinalWave()
    {
        if (finalBarStep.IsPassed())
            yield break;

        float startTime = Time.fixedTime;
        int secondsFromStartToFinalWave = GameController.Instance.ZombieSpawner.SecondsFromStartToFinalWave;
        while (true)
        {
            if (!IsTutorialStepInProgress)
            {
                float elapsed = Time.fixedTime - startTime;
                // This is the percent of the time to the final wave. With 300 seconds the divisor
                // is 3, so 240 elapsed seconds gives 80 and triggers the step. A zero wave time
                // makes the divisor zero, so any elapsed time counts as past 80.
                float percent = elapsed / (secondsFromStartToFinalWave / 100.0f);
                if (percent >= 80.0f)
                {
                    float timeEnd = Time.fixedTime + 3.0f;
                    while (Time.fixedTime < timeEnd)
                        yield return WaitFor.FixedUpdate;

                    // If another step started during the three-second wait, the loop retries. The
                    // percent stays above 80, so each retry waits another three seconds.
                    if (!IsTutorialStepInProgress)
                        break;
                }
            }
            yield return WaitFor.FixedUpdate;
        }

        ActivateStepObject(finalBarStep);
        // Init comes after activation, so it runs after the step's Awake and OnEnable.
        finalBarStep.Init("balloon.tutorial_finalbar.1", BalloonAppear.Selection.FinalWave);
    }

    private IEnumerator CoCheckMinigun()
    {
        if (minigunStep.IsPassed())
            yield break;

        // The step is skipped entirely when UnitsManager reports no rageable battle unit.
        if (UnitsManager.Instance.WasAnyBattleUnitRageable == false)
            yield break;

        WaterManager.ResourceInfo rageInfo = GameController.Instance.LeftTeam.WaterManager.Rage;
        while (true)
        {
            if (!IsTutorialStepInProgress)
            {
                // Waits for a full rage bar, then two more seconds; rage is not rechecked after
                // that wait.
                while (rageInfo.Resource < rageInfo.MaxValue)
                    yield return WaitFor.FixedUpdate;

                float timeEnd = Time.fixedTime + 2f;
                while (Time.fixedTime < timeEnd)
                    yield return WaitFor.FixedUpdate;

                if (!IsTutorialStepInProgress)
                    break;
            }

            yield return WaitFor.FixedUpdate;
        }

        ActivateStepObject(minigunStep);
        minigunStep.Init("balloon.tutorial_minigun.1", BalloonAppear.Selection.RageButton);
    }

    /// <summary>
    /// Sets the flag that CoCheckEliteUnit waits on. The flag stays set until the next OnEnable, so
    /// later retries skip straight to the 1.5-second wait.
    /// </summary>
    public void OnEliteHumanUnitSpawned()
    {
        didSpawnEliteHumanUnit = true;
    }

    private IEnumerator CoCheckEliteUnit()
    {
        if (tutorialEliteUnit.IsPassed())
            yield break;

        while (true)
        {
            if (!IsTutorialStepInProgress)
            {
                while (didSpawnEliteHumanUnit == false)
                    yield return WaitFor.FixedUpdate;

                float timeEnd = Time.fixedTime + 1.5f;
                while (Time.fixedTime < timeEnd)
                    yield return WaitFor.FixedUpdate;

                if (!IsTutorialStepInProgress)
                    break;
            }

            yield return WaitFor.FixedUpdate;
        }

        ActivateStepObject(tutorialEliteUnit);
        tutorialEliteUnit.Init("balloon.tutorial_elite.1", BalloonAppear.Selection.EliteUnit);
    }

    private void ActivateStepObject(BaseTutorialStep step)
    {
        step.gameObject.SetActive(true);
    }
}
