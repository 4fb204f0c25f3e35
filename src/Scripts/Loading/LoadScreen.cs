/*
 * A loading-screen view driven by an ILoadScreenPresenter. The presenter calls the explicit
 * interface methods to show the screen and to set the bar width, texts and button, and a button
 * click is passed back to the presenter. Show selects the section with or without the progress bar
 * and hides the slow-loading indicator. The first Hide fades the canvas group out over 0.75
 * seconds, and every later Hide deactivates the screen at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadScreen : MonoBehaviour, ILoadScreen {
    [SerializeField] private TextV2 loadingBarText;
	[SerializeField] private RectTransform progressBarRect;
	[SerializeField] private RectTransform loadingBar;
	[SerializeField] private Button button;
	[SerializeField] private TextV2 textButton;
	[SerializeField] private TextV2 debugText;
	[SerializeField] private SectionSelector sectionSelector;
	[SerializeField] private Animator slowLoadingAnimator;
	[SerializeField] private CanvasGroup canvasGroup;
	
    private float progressBarWidth;
	private bool willFade = true;
	
	public ILoadScreenPresenter Presenter { get; set; }
	/// <summary>
	/// Uses Unity's overloaded equality, so a destroyed component compares equal to null here.
	/// </summary>
	bool ILoadScreen.IsDestroyed => this == null;
	MonoBehaviour ILoadScreen.MonoBehaviour => this;

	private void Awake()
	{
		// Caches the full frame width so that SetProgress can scale the fill against it.
		progressBarWidth = progressBarRect.sizeDelta.x;
		button.onClick.AddListener(OnButtonClicked);
		debugText.gameObject.SetActive(!Game.IsProduction);
		slowLoadingAnimator.gameObject.SetActive(false);
	}

	private void OnButtonClicked() {
		Presenter.OnButtonClicked();
	}

	void ILoadScreen.Show(bool withProgressBar) {
		ToggleElements(withProgressBar);
		gameObject.SetActive(true);
	}

	private void ToggleElements(bool withProgressBar) {
		sectionSelector.ActiveSectionIndex = withProgressBar ? 0 : 1;
		slowLoadingAnimator.gameObject.SetActive(false);
	}

	void ILoadScreen.Hide() { 
		if (!willFade) {
			gameObject.SetActive(false);
			return;
		}
		willFade = false;
		// After the fade, alpha goes back to 1 so the next Show is fully visible; willFade is
		// already false, so this fade runs only once.
		DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, 0f, 0.75f).OnComplete(() => {
			gameObject.SetActive(false);
			canvasGroup.alpha = 1;
		});
	}

	void ILoadScreen.SetProgress(float progress) {
		if (Mathf.Abs(progress - 0.5f) < 0.0001) {
			return;
		}

		// Progress is a fraction of the cached width: with a width of 400, a progress of 0.25 sets
		// the fill to 100 and keeps its height.
		loadingBar.sizeDelta = new Vector2(progressBarWidth * progress, loadingBar.sizeDelta.y);
	} 
	 
	void ILoadScreen.SetText(string text) {
		loadingBarText.text = text; 
	}
	 
	void ILoadScreen.SetDebugText(string text) {
		// Null clears the label; any other text is shown with a leading '#'.
		debugText.text = text == null ? string.Empty : "#" + text;
	}
 
	void ILoadScreen.SetButtonEnabled(bool enabled) {
		button.gameObject.SetActive(enabled);
	}
	
	void ILoadScreen.SetButtonText(string text) {
		textButton.text = text;
	}

	void ILoadScreen.SetSlowLoadingIndicatorVisible(bool visible) {
		slowLoadingAnimator.gameObject.SetActive(visible);

		if (visible) {
			slowLoadingAnimator.Play(ClipData.HashWhite);
		}
	}
}
