/*
 * Sweeps a glow image across this element in an endless linear loop at a fixed speed. Enabling
 * starts a coroutine that waits for a positive width. It then resets the glow to x = 0 and loops
 * it out to the element width (at least 32) plus the glow width. Disabling hides the glow and
 * stops both the loop and the coroutine. RefreshWidth rebuilds a running loop so it uses the
 * current width.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GreenGlow : MonoBehaviour
{

	[SerializeField]
	RectMask2D maskGlow;

	[SerializeField]
	Image imageGlow;

	[SerializeField]
	Sprite glowYellow;
	[SerializeField]
	Sprite glowGreen;

	Sequence tweenerGlow;
	float velocity;
	Coroutine coBeginMoving;

	float baseDistance = 32.0f;
	float defaultTime = 0.8f;

	public Colors.CommonEnum Color
	{
		set
		{
			switch (value)
			{
				case Colors.CommonEnum.Green:
					imageGlow.sprite = glowGreen;
					break;
				case Colors.CommonEnum.Yellow:
					imageGlow.sprite = glowYellow;
					break;
				default:
					// Only Green and Yellow have sprites, and any other value throws.
					throw new Exception("Unexpected color: " + value);
			}
		}
	}

	void Awake()
	{
		HideImage();

		// The speed is fixed once, from the 32-unit minimum pass. For example, a 64-wide glow
		// gives (32 + 64) / 0.8 = 120 units per second, so wider elements take longer than 0.8 s
		// per pass.
		velocity = (baseDistance + imageGlow.rectTransform.rect.width) / defaultTime;
	}

	void OnEnable()
	{
		coBeginMoving = StartCoroutine(CoBeginMoving());
	}

	void OnDisable()
	{
		StopGlow();
	}

	IEnumerator CoBeginMoving()
	{
		var rectTransform = (RectTransform) transform;

		while (rectTransform.rect.width <= 0.0f)
		{
			yield return null;
		}

		ShowImage();

		var pos = imageGlow.transform.localPosition;
		pos.x = 0.0f;
		imageGlow.transform.localPosition = pos;

		// Only one loop may exist at a time, so StopGlow or RefreshWidth must clear tweenerGlow
		// before a new start.
		if (tweenerGlow != null)
		{
			throw new InvalidOperationException("tweenerGlow != null");
		}

		var distance = rectTransform.rect.width;
		if (distance < baseDistance)
		{
			distance = baseDistance;
		}

		var endValue = distance + imageGlow.rectTransform.rect.width;

		var sender = GetType().Name + "_" + nameof(CoBeginMoving) + "_" + GetInstanceID();
		FpsManager.Instance.PushHighFps(sender);

		tweenerGlow = DOTween.Sequence()
			.SetLoops(-1)
			.Append(imageGlow.transform.DOLocalMoveX(endValue, endValue / velocity).SetEase(Ease.Linear))
			.OnKill(() => FpsManager.Instance.PopFps(sender));

		// Cleared so that StopGlow does not try to stop a coroutine that has already finished.
		coBeginMoving = null;
	}

	void ShowImage()
	{
		if (maskGlow != null)
		{
			maskGlow.enabled = true;
			imageGlow.gameObject.SetActive(true);
		}
	}

	void HideImage()
	{
		if (maskGlow != null)
		{
			maskGlow.enabled = false;
			imageGlow.gameObject.SetActive(false);
		}
	}

	void StopGlow()
	{
		HideImage();
		TweenUtils.KillAndNull(ref tweenerGlow);
		if (coBeginMoving != null)
		{
			StopCoroutine(coBeginMoving);
			coBeginMoving = null;
		}
	}

	public void RefreshWidth()
	{
		// Does nothing while no loop runs, including while the coroutine is still waiting for a
		// width.
		if (tweenerGlow != null)
		{
			TweenUtils.KillAndNull(ref tweenerGlow);
			coBeginMoving = StartCoroutine(CoBeginMoving());
		}
	}
}
