/*
 * Runs one tutorial step as a component that marks itself as the only step in progress while
 * enabled, hides or restores a set of HUD elements chosen by the subclass, and records completion
 * in TutorialStorage under TutorialName. OnEnable and OnDisable set and clear the shared
 * TutorialManager flags and throw on a second enable or disable, so enabling and disabling must
 * alternate across all steps. Most HUD accessors read through GameController.Instance on every
 * call. WaterManager is cached on its first read that finds a GameController, and
 * DriverMoveFromBus is captured once in Awake.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class BaseTutorialStep : MonoBehaviour
{
    private WaterManager waterManager;

    /// <summary>
    /// Key used for both the passed check and the passed record in TutorialStorage.
    /// </summary>
    public abstract string TutorialName { get; }

    protected abstract IEnumerable<GameObject> GetElementsToDisable();

    protected DriverMenu DriverMenu
    {
        get { return GameController.Instance.CanvasHudBattle.DriverMenu; }
    }

    protected Character Driver
    {
        get { return DriverMenu.Driver; }
    }

    protected BalloonAppear Balloon
    {
        get { return DriverMenu.Balloon; }
    }

    protected Stripes Stripes
    {
        get { return GameController.Instance.CanvasHudBattle.Stripes; }
    }

    protected BattleFadeController FadeController
    {
        get { return GameController.Instance.FadeController; }
    }

    protected DriverMoveFromBus DriverMoveFromBus
    {
        get;
        private set;
    }

    protected bool IsUiDisabled
    {
        get;
        private set;
    }

    /// <summary>
    /// By default a step may start only while it is not yet recorded as passed; overrides add
    /// further conditions on top of this.
    /// </summary>
    public virtual bool CanStart
    {
        get { return !IsPassed(); }
    }

    protected WaterManager WaterManager
    {
        // Stays null while GameController.Instance is null, so callers running during teardown
        // must check the result.
        get
        {
            if ((waterManager == null) && (GameController.Instance != null))
            {
                waterManager = GameController.Instance.LeftTeam.WaterManager;
            }
            return waterManager;
        }
    }

    protected virtual void Awake()
    {
        // Throws InvalidCastException if the left team's spawner is not a HumanSpawner.
        DriverMoveFromBus = ((HumanSpawner)GameController.Instance.LeftTeam.Spawner).CarController.DriverMoveFromBus;
    }

    protected virtual void OnEnable()
    {
        // Only one step may be in progress at a time; enabling a second step on top of a running
        // one fails here.
        if (TutorialManager.IsTutorialStepInProgress)
        {
            throw new UnityException("TutorialManager.IsTutorialStepInProgress is already true");
        }
        TutorialManager.IsTutorialStepInProgress = true;
        TutorialManager.IsTutorialUIActive = true;

        Debug.Log("IsTutorialStepInProgress = true");
    }

    protected virtual void OnDisable()
    {
        if (!TutorialManager.IsTutorialStepInProgress)
        {
            throw new UnityException("TutorialManager.IsTutorialStepInProgress is already false");
        }
        // The UI flag is cleared before the in-progress flag, the reverse of the order used in
        // OnEnable.
        TutorialManager.IsTutorialUIActive = false;
        TutorialManager.IsTutorialStepInProgress = false;

        Debug.Log("IsTutorialStepInProgress = false");
    }

    /// <summary>
    /// Elements that have a CanvasGroup are made invisible and non-interactive but stay active, so
    /// their scripts keep running; elements without one are deactivated. Null entries are skipped.
    /// Buff buttons anywhere below each element, inactive ones included, lose their
    /// ActiveByTutorial reason.
    /// </summary>
    protected void DisableUI()
    {
        IsUiDisabled = true;

        foreach (var element in GetElementsToDisable())
        {
            if (element != null)
            {
                CanvasGroup canvasGroup = element.GetComponent<CanvasGroup>();
                BuffButton[] anyButtons = element.GetComponentsInChildren<BuffButton>(true);
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                }
                else
                {
                    element.gameObject.SetActive(false);
                }
                if (anyButtons != null)
                {
                    foreach (BuffButton button in anyButtons)
                    {
                        button.ToggleActiveReason(BuffButton.ActiveReason.ActiveByTutorial, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors DisableUI with the same element list, restoring full alpha, input and each buff
    /// button's ActiveByTutorial reason.
    /// </summary>
    protected void EnableUI()
    {
        IsUiDisabled = false;

        foreach (var element in GetElementsToDisable())
        {
            if (element != null)
            {
                CanvasGroup canvasGroup = element.GetComponent<CanvasGroup>();
                BuffButton[] anyButtons = element.GetComponentsInChildren<BuffButton>(true);
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                }
                else
                {
                    element.gameObject.SetActive(true);
                }
                if (anyButtons != null)
                {
                    foreach (BuffButton button in anyButtons)
                    {
                        button.ToggleActiveReason(BuffButton.ActiveReason.ActiveByTutorial, true);
                    }
                }
            }
        }
    }

    public virtual bool IsPassed()
    {
        return TutorialStorage.Instance.IsTutorialPassed(TutorialName);
    }

    /// <summary>
    /// Records the step under TutorialName with value 0, which is the entry IsPassed looks up.
    /// </summary>
    protected void MakePassed()
    {
        Debug.Log("BaseTutorialStep.MakePassed " + TutorialName);
        TutorialStorage.Instance.UpdateTutorial(TutorialName, 0);
    }
}
