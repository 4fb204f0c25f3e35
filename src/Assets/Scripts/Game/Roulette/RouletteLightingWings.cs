/*
 * Lights lamps one at a time with a fixed target value, stepping from a start lamp around the ring
 * in a given direction every StepTime seconds until the stop lamp is reached. Reset lights the
 * start lamp at once, and IsInProgress reports whether the stop lamp has not yet been reached.
 */
using System;
using UnityEngine;

public class RouletteLightingWings
{
	/// <summary>
	/// Seconds between lighting two neighbouring lamps.
	/// </summary>
	public const float StepTime = 0.05f;

	private RouletteLightingController controller;
	private float currentStepTime;
	private int currentIndex;
	private int stopIndex;
	private Roulette.Direction direction;
	private float targetValue;

	public RouletteLightingWings Init(RouletteLightingController controller)
	{
		this.controller = controller;
		return this;
	}
	
	public void Reset(int from, int to, Roulette.Direction direction, float targetValue)
	{
		currentStepTime = 0;
		currentIndex = from;
		stopIndex = to;
		this.direction = direction;
		this.targetValue = targetValue;
		
		controller.RouletteController.Lamps[currentIndex].Lighting = targetValue;
	}

	public bool IsInProgress()
	{
		// Stays true until the stepping index lands exactly on stopIndex. If from equals to, it is
		// false right after Reset.
		return currentIndex != stopIndex;
	}
	
	public void OnFrameUpdate(float deltaTime)
	{
		currentStepTime += deltaTime;
		// At most one lamp is lit per frame. Leftover time carries into the next frame.
		if (currentStepTime >= StepTime)
		{
			currentStepTime -= StepTime;

			// Wraps past either end of the lamp list before lighting, so the index always stays in
			// range.
			currentIndex += (int) direction;
			if (currentIndex < 0)
				currentIndex = controller.RouletteController.Lamps.Count - 1;
			if (currentIndex >= controller.RouletteController.Lamps.Count)
				currentIndex = 0;

			controller.RouletteController.Lamps[currentIndex].Lighting = targetValue;
		}
	}
}
