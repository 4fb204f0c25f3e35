/*
 * Smoke puff that, over 2 s, drifts moveDistance units in a random direction in the local XZ
 * plane. It also fades out and spins half a turn either way from a random start angle, then
 * destroys itself.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class ShielderSmoke : MonoBehaviour
{
	public void Init(int moveDistance)
	{
		float angle = UnityEngine.Random.Range(0f, 360f);
		// Rotates (moveDistance, 0, 0) about the Y axis, so the drift never changes local y.
		Vector3 b = Quaternion.AngleAxis(angle, new Vector3(0f, 1f, 0f)) * new Vector3((float)moveDistance, 0f, 0f);
		Vector3 a = base.transform.localPosition + b;
		Sequence sequence = DOTween.Sequence();
		sequence.Append(base.transform.DOLocalMove(a, 2f, false).SetEase(Ease.OutQuint));
		sequence.Insert(0f, DOTween.ToAlpha(() => this.spriteRenderer.color, delegate(Color c)
		{
			this.spriteRenderer.color = c;
		}, 0f, 2f));
		this.spriteRenderer.transform.Rotate(new Vector3(0f, 0f, 1f), UnityEngine.Random.Range(0f, 360f), Space.Self);
		Vector3 b2 = new Vector3(0f, 0f, (float)((UnityEngine.Random.Range(0, 2) == 0) ? 180 : -180));
		sequence.Insert(0f, this.spriteRenderer.transform.DORotate(b2, 2f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuint));
		sequence.OnComplete(delegate()
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
	}

	[SerializeField]
	private SpriteRenderer spriteRenderer;
}
