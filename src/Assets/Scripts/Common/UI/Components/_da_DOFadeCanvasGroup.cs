/*
 * Pulses a sibling CanvasGroup's alpha between alphaStart and alphaEnd for as long as the
 * component is enabled. On disable it kills the tween and restores alphaStart; without a
 * CanvasGroup it only warns in Awake.
 */
using DG.Tweening;
using UnityEngine;

public class DOFadeCanvasGroup : MonoBehaviour
{
    [SerializeField]
	private float alphaStart = 1f;
	
    [SerializeField]
	private float alphaEnd = 0.5f;
	
    [SerializeField]
	private float duration = 1f;
	
    [SerializeField]
	private Ease ease = Ease.Linear;
	
    private CanvasGroup canvasGroup;
	private Tweener tweener;

	private void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup == null)
		{
			Debug.LogWarning("CanvasGroup not found", gameObject);
		}
	}
	private void OnEnable()
	{
		if (canvasGroup == null)
		{
			return;
		}

		// Alpha is set before tweening so that every enable starts the yoyo from alphaStart.
		canvasGroup.alpha = alphaStart;
		tweener = canvasGroup.DOFade(alphaEnd, duration).SetEase(ease).SetLoops(-1, LoopType.Yoyo);
	}

	private void OnDisable()
	{
		TweenUtils.KillAndNull(ref tweener);
		
		if (canvasGroup != null)
		{
			canvasGroup.alpha = alphaStart;
		}
	}
}
