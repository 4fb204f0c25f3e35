/*
 * Start hands this presenter to the view and runs CoLoad, which polls two flags set elsewhere.
 * CoLoadConfigAndDate sets isConfigStepDone when a config attempt ends. OnButtonClicked sets
 * retryRequested, and the failure branch waits on it before the outer loop tries again. Config
 * loading fills the first 90% of the bar and the save game load fills the rest.
 */
using System.Collections;
using SaveGame;
using UnityEngine;

// Drives the loading screen while the config, the date and the save game load; on a failed config it offers a retry.
public class LoadScreenPresenter : MonoBehaviour, ILoadScreenPresenter {
	[SerializeField] private LoadScreen loadScreen;

	private bool isConfigStepDone;
	private bool retryRequested;

	public ILoadScreen View => loadScreen;

	private void Start() {
		loadScreen.Presenter = this;
		StartCoroutine(CoLoad());
	}

	public void OnButtonClicked() {
		retryRequested = true;
	}

	private IEnumerator CoLoad() {
		if (ConfigAndDateLoader.Instance.IsConfigLoaded && SaveGameService.Instance.IsLoaded) {
			View.Hide();
			yield break;
		}

		View.Show(true);
		View.SetDebugText(null);
		View.SetProgress(0f);

		while (!ConfigAndDateLoader.Instance.IsConfigLoaded) {
			View.SetText(LocalizationManager.Instance.Get("gui.loading"));
			View.SetButtonEnabled(false);
			isConfigStepDone = false;
			StartCoroutine(CoLoadConfigAndDate());
			while (!isConfigStepDone) {
				// The web loader's progress, from 0 to 1, is scaled into the first 90% of the bar;
				// a loader progress of 0.5 shows as 0.45.
				View.SetProgress(0.9f * WebConfigLoader.Instance.GetProgress());
				yield return null;
			}

			if (!ConfigAndDateLoader.Instance.IsConfigLoaded) {
				View.SetSlowLoadingIndicatorVisible(false);
				View.SetText(LocalizationManager.Instance.Get("gui.loading.failed"));
				View.SetButtonText(LocalizationManager.Instance.Get("gui.btn.retry"));
				View.SetButtonEnabled(true);
				// Cleared before the wait so that a click left over from an earlier failure cannot
				// skip it.
				retryRequested = false;
				while (!retryRequested) {
					yield return null;
				}
			}
		}

		View.SetSlowLoadingIndicatorVisible(false);
		View.SetProgress(0.9f);
		yield return null;

		SaveGameService.Instance.Load();
		View.SetProgress(1f);
		View.Hide();
	}

	private IEnumerator CoLoadConfigAndDate() {
		yield return ConfigAndDateLoader.Instance.CoLoad(() => View.SetSlowLoadingIndicatorVisible(true));
		isConfigStepDone = true;
	}
}
