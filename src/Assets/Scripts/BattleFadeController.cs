/*
 * Drives a full-screen RawImage used as the battle fade. On start the image is made opaque, faded
 * out over half a second and then hidden. ShowFade makes it visible and transparent, fades it in
 * over fadeDuration while the music fades to silence, and calls back once it is opaque. All tweens
 * use unscaled time through SetUpdate(true), so they still run when the time scale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System;

public class BattleFadeController : MonoBehaviour {
	private const Ease FadeEase = Ease.OutQuad;
	[SerializeField] private float fadeDuration;

	private RawImage fade;

	private Color originalColor;

	/// <summary>
	/// Never reset, so once a final fade has started, every later ShowFinalFade call is ignored for
	/// the life of this component.
	/// </summary>
	private bool isFinalFade = false;

	public Color FadeColor {
		get {
			return fade.color;
		}
		set {
			fade.color = value;
		}
	}

	public Color OriginalColor {
		get {
			return originalColor;
		}
	}

	void Awake() {
		fade = GetComponent<RawImage>();
		// Alpha is forced to 1 before the color is captured, so OriginalColor always carries full
		// alpha.
		fade.SetAlpha(1f);
		originalColor = fade.color.Clone();
	}

	void Start() {
		StartCoroutine(CoInitialFadeIn());
	}

	public void SetFadeDuration(float duration) {
		fadeDuration = duration;
	}

	IEnumerator CoInitialFadeIn() {
		yield return null;
		fade.DOFade(0f, 0.5f).SetUpdate(true).OnComplete(InstantHideFade);
	}

	public void ShowFinalFade(Action onComplete) {
		if (isFinalFade)
			return;

		isFinalFade = true;
		ShowFade(onComplete);
	}

	public void ShowFade(Action onComplete) {
		fade.gameObject.SetActive(true);
		fade.SetAlpha(0);

		AudioPlayer.Instance.FadeMusic(new AudioPlayer.FadeSettings(fadeDuration, AudioPlayer.Instance.MusicVolume, 0f));

		StartCoroutine(CoShowFade(()=> {onComplete();}));
	}

	IEnumerator CoShowFade(TweenCallback onComplete) {
		yield return null;
		fade.DOFade(1f, fadeDuration).SetUpdate(true).OnComplete(onComplete).SetEase(FadeEase);
	}

	public void InstantHideFade() {
		fade.gameObject.SetActive(false);
		fade.SetAlpha(0);
	}
}
