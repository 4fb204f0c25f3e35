/*
 * Snow effect tied to an area-of-effect object. On subscribe it aligns its sprite offset and reads
 * the visual lifetime from the AoE template. It then plays flake and fog particles, stopping
 * flakes 1 s and fog 3 s before that lifetime ends.
 */
using System;
using System.Collections;
using UnityEngine;

public class FxSnow : MonoBehaviour, IAoeEffectSubscriber
{
	public void AoeSubscribe(AoeObject aoe)
	{
		this.offset.ApplyOffsetY();
		TimeSpan timeSpan;
		aoe.Template.Options.TryGetOption<TimeSpan>(Aoe.TemplateOption.VisualLifeTime, out timeSpan, TimeSpan.Zero, true);
		// With a 5 s lifetime, flakes stop after 4 s and fog after 2 s.
		float waitSeconds = (float)timeSpan.TotalSeconds - 1f;
		float waitSeconds2 = (float)timeSpan.TotalSeconds - 3f;
		if (GameController.Instance.Weather != null && GameController.Instance.Weather.SandEffect.IsEnabled)
		{
			SandEffect.MoveSmoke(this.snowFlakes);
			SandEffect.MoveSmoke(this.snowFog);
		}
		base.StartCoroutine(this.SpawnParticles(waitSeconds, this.snowFlakes));
		base.StartCoroutine(this.SpawnParticles(waitSeconds2, this.snowFog));
	}

	private IEnumerator SpawnParticles(float waitSeconds, ParticleSystem system)
	{
		system.Play();
		yield return new WaitForSeconds(waitSeconds);
		system.Stop();
		yield break;
	}

	[SerializeField]
	private ParticleSystem snowFlakes;

	[SerializeField]
	private ParticleSystem snowFog;

	[SerializeField]
	private ApplySpriteOffsetY offset;
}
