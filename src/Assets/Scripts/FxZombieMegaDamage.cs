/*
 * Crack effect for heavy hits on certain zombies. Static checks decide whether a creature, damage
 * type and hit size qualify. Once enabled, an instance restarts its animators, waits crackLifeTime
 * ms of fixed time, then fades every listed sprite to transparent over hidingLifeTime ms. It
 * destroys itself when that tween is killed, which with DOTween's default auto-kill includes
 * normal completion.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxZombieMegaDamage : MonoBehaviour
{
	public static bool IsSuitableCreature(CreatureTemplate.CreatureType creatureType)
	{
		switch (creatureType)
		{
		case CreatureTemplate.CreatureType.z_naked:
		case CreatureTemplate.CreatureType.z_nakedRun:
		case CreatureTemplate.CreatureType.z_puke:
		case CreatureTemplate.CreatureType.z_hunter:
		case CreatureTemplate.CreatureType.z_cheechmarin:
		case CreatureTemplate.CreatureType.z_soldier:
			return true;
		}
		return false;
	}

	public static bool IsSuitableDamage(DamageType damageType)
	{
		switch (damageType)
		{
		case DamageType.Melee:
		case DamageType.Range:
		case DamageType.Explosion:
		case DamageType.ImmortalBoss:
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only when damage exceeds three times the HP before the hit: with 10 HP, 31 damage
	/// qualifies but 30 does not.
	/// </summary>
	public static bool IsStrongHit(int hpBeforeAttack, int dmgValue)
	{
		return dmgValue > hpBeforeAttack * 3;
	}

	private void OnEnable()
	{
		foreach (Animator animator in this.animatorsToPlay)
		{
			// Replays each animator's current layer-0 state from time zero, so a re-enabled
			// instance starts its animation over.
			int shortNameHash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
			animator.Play(shortNameHash, 0, 0f);
		}
		// Stops any earlier timer so re-enabling does not leave two CoMain coroutines running.
		if (this.mainCoroutine != null)
		{
			base.StopCoroutine(this.mainCoroutine);
			this.mainCoroutine = null;
		}
		this.mainCoroutine = base.StartCoroutine(this.CoMain());
	}

	private IEnumerator CoMain()
	{
		float started = Time.fixedTime;
		// The lifetimes are in milliseconds, so the default 5000 waits 5 s of fixed time.
		while (Time.fixedTime - started < (float)this.crackLifeTime / 1000f)
		{
			yield return WaitFor.FixedUpdate;
		}
		// The tween reads only the first sprite's colour but writes to every sprite, so
		// spritesToHide needs at least one entry.
		this.alphaTweener = DOTween.ToAlpha(() => this.spritesToHide[0].color, delegate(Color x)
		{
			this.SetColorForSprite(x);
		}, 0f, (float)this.hidingLifeTime / 1000f).SetUpdate(UpdateType.Fixed).OnKill(delegate
		{
			this.OnTweenKill();
		});
		this.mainCoroutine = null;
		yield break;
	}

	private void SetColorForSprite(Color c)
	{
		foreach (SpriteRenderer spriteRenderer in this.spritesToHide)
		{
			spriteRenderer.color = c;
		}
	}

	private void OnTweenKill()
	{
		// Unity's overloaded null check skips Destroy when this component or its object is already
		// destroyed.
		if (this != null && base.gameObject != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		this.alphaTweener = null;
	}

	private void OnDisable()
	{
		if (this.mainCoroutine != null)
		{
			base.StopCoroutine(this.mainCoroutine);
			this.mainCoroutine = null;
		}
	}

	private void OnDestroy()
	{
		if (this.alphaTweener != null)
		{
			TweenUtils.KillAndNull<Tweener>(ref this.alphaTweener, false);
		}
		// Deactivates and destroys every listed sprite object, skipping entries that are already
		// gone.
		foreach (SpriteRenderer spriteRenderer in this.spritesToHide)
		{
			if (spriteRenderer != null)
			{
				spriteRenderer.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(spriteRenderer.gameObject);
			}
		}
	}

	[SerializeField]
	private Animator[] animatorsToPlay;

	[SerializeField]
	private SpriteRenderer[] spritesToHide;

	[SerializeField]
	private int crackLifeTime = 5000;

	[SerializeField]
	private int hidingLifeTime = 2000;

	private Tweener alphaTweener;

	private Coroutine mainCoroutine;
}
