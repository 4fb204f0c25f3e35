/*
 * Bobs an arrow icon down by ArrowShift units and back, endlessly, with an eased yoyo tween, and
 * kills the tween when the object is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Arrow : MonoBehaviour
{
	public const float ArrowShift = 20f;

	[SerializeField] Image arrowIcon;

	Tween tween;

	private void Awake()
    {
		tween = arrowIcon.rectTransform
			.DOLocalMoveY(arrowIcon.rectTransform.localPosition.y - ArrowShift, 0.7f)
			.SetLoops(-1, LoopType.Yoyo)
			.SetEase(Ease.InOutQuad);
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref tween, false);
	}
}
