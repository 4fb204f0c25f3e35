/*
 * Sends Facebook app events, holding any that are logged before both the game config and the
 * Facebook SDK are ready, and replaying them in order once both are. It also activates the app
 * with the SDK on mobile after init and on every resume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FbEvents : FbComponent
{
    private bool isConfigLoaded;

    private bool isFbInitComplete;

    private bool isFullInitComplete;

    private List<Action> queuedActions = new List<Action>();

    public FbEvents() {
    }

    public override void Init() {
        // Each handler unsubscribes itself on its first call, so both readiness signals are
        // handled once.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        FacebookManager.FbLogin.InitCompleted += OnFbInitCompleted;
    }

    private void OnFbInitCompleted() {
        FacebookManager.FbLogin.InitCompleted -= OnFbInitCompleted;

        if (!isFbInitComplete) {
            isFbInitComplete = true;

            Game.Instance.ApplicationResumed += OnApplicationResumed;
            ActivateApp();
            OnFullInit();
        }
    }

    private void OnConfigLoaded() {
        ConfigAndDateLoader.Instance.Loaded -= OnConfigLoaded;

        if (!isConfigLoaded) {
            isConfigLoaded = true;
            OnFullInit();
        }
    }

    private void OnApplicationResumed() {
        ActivateApp();
    }

    /// <summary>
    /// Passes only on whichever readiness signal arrives second. The queue is then dropped because
    /// ExecuteWhenInited no longer uses it.
    /// </summary>
    private void OnFullInit() {
        if (!isFullInitComplete && isFbInitComplete && isConfigLoaded) {
            isFullInitComplete = true;

            foreach (var vAction in queuedActions) {
                vAction();
            }

            queuedActions = null;
        }
    }

    private void OnHideUnity(bool isUnityShown) {
    }

    private void ExecuteWhenInited(Action action) {
        if (isFullInitComplete) {
            action();
        } else {
            queuedActions.Add(action);
        }
    }

    private void ActivateApp() {
        // Only mobile builds report activation, and only after SDK init.
        if (!Application.isMobilePlatform || !isFbInitComplete) {
            return;
        }

        Debug.Log(this + ".ActivateApp");

        FB.ActivateApp();
    }

    public void LogEvent(string name, Dictionary<string, object> parameters) {
        ExecuteWhenInited(
            delegate {
                // The null second argument is the value to sum, so events are logged without a
                // numeric value.
                FB.LogAppEvent(name, null, parameters);
            }
        );
    }
}
