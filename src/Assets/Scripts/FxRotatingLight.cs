/*
 * Holds a light sprite that Hide fades to zero alpha over 0.3 s. Each Hide first kills any earlier
 * fade, OnDestroy kills a running fade, and the OnKill callback clears the stored tween.
 */
using DG.Tweening;
using UnityEngine;

public class FxRotatingLight : MonoBehaviour
{
	public SpriteRenderer LightRender
	{
		get
		{
			return this.lightRender;
		}
	}

	public void Hide()
	{
		TweenUtils.KillAndNull<Tween>(ref this.hideTween, false);
		Color color = Colors.ChangeAlpha(this.lightRender.color, 0f);
		this.hideTween = DOTween.To(() => this.lightRender.color, delegate(Color c)
		{
			this.lightRender.color = c;
		}, color, 0.3f).OnKill(delegate()
		{
			this.hideTween = null;
		});
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull<Tween>(ref this.hideTween, false);
	}

	[SerializeField]
	private SpriteRenderer lightRender;

	private Tween hideTween;
}
