/*
 * Shows a text popup that fades in while rising, stays for showTime, then fades out and
 * deactivates itself. The sequence is built once with auto-kill off and replayed through Restart,
 * and it is rebuilt only when the show time changes. A high frame rate is requested while the
 * popup is active.
 */
using PRILEVIO.UI;
using DG.Tweening;
using UnityEngine;

public class WarningMessage : MonoBehaviour
{
	[SerializeField]
	private TextV2 message;

	[SerializeField]
	private CanvasGroup canvasGroup;
	private Tween tweener;
	private float interval = 0.5f;

	public void Init(string txt, float showTime = 0.5f)
	{
		gameObject.SetActive(true);

		message.text = txt;

		if (tweener == null || showTime != interval)
		{
			// Rewinding first restores the start alpha and position, so the new sequence reads the
			// original y rather than a raised one.
			tweener?.Rewind();
			TweenUtils.KillAndNull(ref tweener);
			interval = showTime;
			canvasGroup.alpha = 0;
			var initialY = transform.localPosition.y;
			tweener = DOTween.Sequence().SetAutoKill(false)
				.Append(canvasGroup.DOFade(1, .2f))
				.Insert(0, transform.DOLocalMoveY(initialY + 26, .5f).SetEase(Ease.OutQuad))
				.AppendInterval(interval)
				.Append(canvasGroup.DOFade(0, .2f))
				.OnComplete(() => gameObject.SetActive(false)
				);
		}
		else
		{
			tweener.Restart();
		}
	}

	private void OnEnable()
	{
		FpsManager.Instance.PushHighFps(GetType().Name);
	}
	private void OnDisable()
	{
		FpsManager.Instance.PopFps(GetType().Name);
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref tweener);
	}
}
