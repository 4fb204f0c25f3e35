/*
 * Blinks a light sprite forever. Each cycle flips the target alpha between 0 and 1, waits a random
 * 1–5 s, then tweens to it over 0.5 s. Because newAlpha starts at 1, the first tween fades the
 * light out.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxXmasLight : MonoBehaviour
{
	private void Awake()
	{
		base.StartCoroutine(this.CoLight());
	}

	private IEnumerator CoLight()
	{
		for (;;)
		{
			float rand = UnityEngine.Random.Range(1f, 5f);
			this.newAlpha = ((this.newAlpha == 1) ? 0 : 1);
			yield return new WaitForSeconds(rand);
			DOTween.ToAlpha(() => this.lightSprite.color, delegate(Color x)
			{
				this.lightSprite.color = x;
			}, (float)this.newAlpha, 0.5f);
		}
	}

	[SerializeField]
	private SpriteRenderer lightSprite;

	private int newAlpha = 1;
}
