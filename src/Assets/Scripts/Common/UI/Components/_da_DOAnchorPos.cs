/*
 * While enabled, moves a RectTransform's anchored position back and forth between startPos and
 * endPos with a yoyo tween. On disable it kills the tween and snaps back to startPos.
 */
using DG.Tweening;
using UnityEngine;

public class DOAnchorPos : MonoBehaviour
{
	[SerializeField]
	private Vector2 startPos;

	[SerializeField]
	private Vector2 endPos;

	[SerializeField]
	private float duration = 1f;

	[SerializeField]
	private Ease ease = Ease.Linear;

	private RectTransform rt;
	private Tweener tweener;

	private void Awake()
	{
		rt = (RectTransform)transform;
	}

	private void OnEnable()
	{
		if (rt == null)
		{
			return;
		}
		
		rt.anchoredPosition = startPos;
		// A loop count of -1 makes the tween repeat until it is killed.
		tweener = rt.DOAnchorPos(endPos, duration).SetEase(ease).SetLoops(-1, LoopType.Yoyo);
	}

	private void OnDisable()
	{
		TweenUtils.KillAndNull(ref tweener);

		if (rt != null)
		{
			rt.anchoredPosition = startPos;
		}
	}
}
