/*
 * Plays the map-entry transition. A mask image scales and fades from black, a black overlay fades
 * out, and the camera zooms from a reduced scale back to the map scale factor. The mask coroutine
 * and the camera tween each report to Kill. The second report invokes onComplete and destroys the
 * object. A high-FPS request is held from Awake to OnDestroy.
 */
using System;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

public class LoadingMapEffect : MonoBehaviour
{
	[SerializeField]
	float scale;
	[SerializeField]
	float delay;
	[SerializeField]
	float scaleDuration;

	[SerializeField]
	float maskFadeDelay;
	[SerializeField]
	float maskFadeDuration;

	[SerializeField]
	float cameraDelta;

	[SerializeField]
	float cameraScaleTime;

	[SerializeField]
	float cameraDelay;

	[SerializeField]
	float fadeTime;

	[SerializeField]
	RawImage blackFade;

	Image mask;

	int coroutinesFinished;
	Camera mainCamera;

	float currentCameraScale;

	float initialCameraScale;

	float CameraScale
	{
		get { return currentCameraScale; }
		set
		{
			// Non-positive scales are ignored, which also keeps the division below from using
			// zero.
			if (value <= 0.0f)
			{
				return;
			}

			currentCameraScale = value;
			// Orthographic size is half the screen height divided by the scale, so 1080 pixels at
			// scale 2 gives 1080 / 4 = 270.
			mainCamera.orthographicSize = Screen.height / (2.0f * value);
		}
	}



	void Awake()
	{
		mask = GetComponent<Image>();
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	void OnDestroy()
	{

		FpsManager.Instance.PopFps(GetType().Name);

	}

	public void StartEffect(Camera camera, Action onComplete)
	{
		gameObject.SetActive(true);
		mainCamera = camera;
		StartCoroutine(CoScaleImage(onComplete));


		initialCameraScale = MapController.Instance.ScaleFactor;
		// Starts zoomed out by cameraDelta as a fraction: a scale of 1 with a delta of 0.2 starts
		// at 0.8.
		CameraScale = initialCameraScale - initialCameraScale * cameraDelta;

		DOTween.To(() => CameraScale, x => CameraScale = x, initialCameraScale, cameraScaleTime)
			.OnComplete(() => Kill(onComplete))
			.SetEase(Ease.InOutQuad)
			.SetDelay(cameraDelay)
			.Play();

		blackFade.DOFade(0.0f, fadeTime)
			.SetEase(Ease.InQuart);
	}

	IEnumerator CoScaleImage(Action onComplete)
	{
		var rt = (RectTransform)mask.transform;

		if (MapController.Instance.ScaleFactor == 1.0f)
		{
			// At scale factor 1, enlarges the mask uniformly by the larger of the width and height
			// ratios, so it covers the camera's pixel area.
			if (mainCamera.pixelWidth > rt.sizeDelta.x ||
				mainCamera.pixelHeight > rt.sizeDelta.y)
			{
				var aX = mainCamera.pixelWidth / rt.sizeDelta.x;
				var aY = mainCamera.pixelHeight / rt.sizeDelta.y;
				var maxScale = aX > aY ? aX : aY;
				var s = Vector3.one * maxScale;
				mask.transform.localScale = s;
			}
		}

		yield return new WaitForSeconds(delay);

		SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.EnterTheMap());

		var t = mask.transform.DOScale(scale, scaleDuration)
			.SetEase(Ease.InOutQuart);

		mask.color = Color.black;
		mask.DOFade(0, maskFadeDuration)
			.SetDelay(maskFadeDelay)
			.SetEase(Ease.InQuart);

		yield return t.WaitForCompletion();

		Kill(onComplete);
	}

	void Kill(Action onComplete)
	{
		coroutinesFinished++;
		// Two completions are expected, one from this coroutine and one from the camera tween.
		if (coroutinesFinished == 2)
		{
			onComplete();
			Destroy(gameObject);
		}

	}

}
