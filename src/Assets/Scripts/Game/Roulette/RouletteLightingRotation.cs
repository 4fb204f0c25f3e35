/*
 * Drives the lamp lighting while the roulette wheel turns: each call to OnRotationChanged maps the
 * current segment rotation to a brightness, splits it between even and odd lamps, and dims all
 * lamps once rotation changes become small. Reset must run before a spin so the smallest-change
 * tracker and the last rotation start fresh.
 */
using UnityEngine;

public class RouletteLightingRotation
{
	private RouletteLightingController controller;
	private float delta;
	private float lastRotation;

	public bool Enabled { get; set; }

	public RouletteLightingRotation Init(RouletteLightingController controller)
	{
		this.controller = controller;
		return this;
	}

	public void Reset()
	{
		// float.MaxValue means no change has been measured yet, so the first call to
		// OnRotationChanged always records its own change as the smallest so far.
		delta = float.MaxValue;
		lastRotation = controller.RouletteController.SegmentsRotation;
	}

	private float GetAngleDelta(float value1, float value2)
	{
		return Mathf.Min(Mathf.Abs(value1 - value2), Mathf.Abs((value1 + 360f) - value1));
	}

	public void OnRotationChanged()
	{
		if (!Enabled) 
			return;

		var currentDelta = GetAngleDelta(lastRotation, controller.RouletteController.SegmentsRotation);
		// delta only ever shrinks until the next Reset, so once the wheel has slowed, the lamps
		// stay dimmed even if a later frame moves further.
		if (currentDelta < delta)
		{
			delta = currentDelta;
		}

		lastRotation = controller.RouletteController.SegmentsRotation;
	
		// Maps the rotation to 0 at 180 degrees and 1 at 0 or 360 degrees. For example, 90 gives
		// 0.25, then -0.5, then 0.5. InverseLerp clamps, so any rotation past 360 gives 1.
		var v = Mathf.InverseLerp(0f, 360f, controller.RouletteController.SegmentsRotation);
		v = Mathf.Lerp(-1f, 1f, v);
		v = Mathf.Abs(v);

		for (var i = 0; i < controller.RouletteController.Lamps.Count; i++)
		{
			var lamp = controller.RouletteController.Lamps[i];

			float value = 0;
			// Even lamps take v and odd lamps take 1 - v, so the two halves alternate as the wheel
			// turns.
			if (i % 2 == 0)
			{
				value = Mathf.Abs(v);
			}
			else
			{
				value = 1f - Mathf.Abs(v);
			}

			// Below one degree of change per call, brightness is scaled by that change. A 0.4
			// degree step turns a lamp at 1 into 0.4.
			if (delta < 1f)
			{
				value *= delta;
			}

			lamp.Lighting = value;
		}

	}
}
