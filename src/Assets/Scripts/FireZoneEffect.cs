using System;
using System.Collections;
using UnityEngine;

// The fire of a burning zone on the road: burns for the zone's visual life time, then dies out.
public class FireZoneEffect : MonoBehaviour, IAoeEffectSubscriber
{
	public void AoeSubscribe(AoeObject aoe)
	{
		this.offset.ApplyOffsetY();
		TimeSpan timeSpan;
		aoe.Template.Options.TryGetOption<TimeSpan>(Aoe.TemplateOption.VisualLifeTime, out timeSpan, TimeSpan.Zero, true);
		var shape = this.fire.shape;
		shape.scale = new Vector3(aoe.HalfSize.x * 2f, aoe.HalfSize.y, 1f);
		base.StartCoroutine(this.Burn((float)timeSpan.TotalSeconds));
	}

	private IEnumerator Burn(float seconds)
	{
		this.fire.Play();
		yield return new WaitForSeconds(seconds);
		this.fire.Stop();
		yield break;
	}

	[SerializeField]
	private ParticleSystem fire;

	[SerializeField]
	private ApplySpriteOffsetY offset;
}
