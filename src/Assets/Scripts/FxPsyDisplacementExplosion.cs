/*
 * One-shot burst effect. On Start the sprite is set to 0.1 scale, then over 0.6 s it fades to zero
 * alpha while growing to 1.2 with a fast-out ease, and the object destroys itself when the
 * sequence completes.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class FxPsyDisplacementExplosion : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer sprite;

	private static readonly Vector3 InitialScale = new Vector3(0.1f, 0.1f, 1f);

	private static readonly Vector3 MaxScale = new Vector3(1.2f, 1.2f, 1f);

	private void Start()
	{
		this.sprite.transform.localScale = InitialScale;
		Sequence sequence = DOTween.Sequence();
		sequence.Insert(0f, DOTween.ToAlpha(() => this.sprite.color, delegate(Color c)
		{
			this.sprite.color = c;
		}, 0f, 0.6f).SetEase(Ease.InOutQuad));
		sequence.Insert(0f, this.sprite.transform.DOScale(MaxScale, 0.6f).SetEase(Ease.OutExpo));
		sequence.OnComplete(delegate()
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
	}
}
