/*
 * Animates a snake of lit, dark or fading lamps around the lamp ring. Reset places the head and
 * draws the first frame. OnFrameUpdate moves the head one lamp per stepTime and grows the snake by
 * one lamp every growStep steps. Render repaints every lamp from its distance behind the head.
 * Once the snake covers the whole ring, each further growth counts as Overflow and raises
 * OverflowEvent, which lets a fading snake finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RouletteLightingSnake
{
	/// <summary>
	/// A fading snake is drawn over this many lamps, and IsInProgress ends the fading snake after
	/// this many overflows.
	/// </summary>
	public const int ElementsFade = 3;
	
	private List<RouletteLamp> lamps;
	private int currentIndex;
	private int currentStep;
	private int size;
	private float currentTime;
	private Mode currentMode;
	private float stepTime;
	private Roulette.Direction direction;
	private int growStep;
	
	public int Overflow { get; private set; }

	public event Action<RouletteLightingSnake> OverflowEvent = delegate { };

	public RouletteLightingSnake Init(List<RouletteLamp> lamps)
	{
		this.lamps = lamps;
		return this;
	}
	
	public void Reset(int currentIndex, Mode mode, float stepTime, Roulette.Direction direction, int growStep)
	{
		this.currentIndex = currentIndex;
		currentStep = 0;
		// The snake starts one lamp long, at currentIndex.
		size = 1;
		currentTime = 0f;

		currentMode = mode;
		this.stepTime = stepTime;
		this.direction = direction;
		this.growStep = growStep;
		Overflow = 0;
		
		Render();
	}

	public float GetLightValue(bool isSnake, int indexLengthRelative, int lampIndex, RouletteLamp lamp)
	{
		switch (currentMode)
		{
			case Mode.DarkSnake:
				return isSnake ? 0f : 1f;

			case Mode.LightSnake:
				return isSnake ? 1f : 0f;
			
			// Fade trace: the head (relative 0) gives InverseLerp(0,3,3) = 1, then 2/3 and 1/3,
			// and relative 3 or more gives 0. After overflows, the relative positions up to
			// Overflow go dark, so the fade drains away.
			case Mode.FadeSnake:
				if (!isSnake) {
					return 0f;
				}

				if (Overflow != 0 && indexLengthRelative <= Overflow) {
					return 0f;
				}

				var index = 3 - indexLengthRelative;
				if (index < 0) {
					return 0f;
				}

				var value = Mathf.InverseLerp(0f, ElementsFade, index);
				return value;

			default:
				throw new Exception("Unexpected mode: " + currentMode);
		}
	}
	
	/// <summary>
	/// Light and dark snakes finish when they cover every lamp. A fading snake finishes after
	/// ElementsFade overflows.
	/// </summary>
	public bool IsInProgress()
	{
		if (currentMode == Mode.FadeSnake) {
			return Overflow < ElementsFade;
		}
		
		return size < lamps.Count;
	}

	public void OnFrameUpdate(float deltaTime)
	{
		currentTime += deltaTime;
		// Only one step is taken per call, even when deltaTime covers several stepTimes. The
		// remainder carries over to later frames.
		if (currentTime >= stepTime) {
			currentTime -= stepTime;
		
			// Moves the head by the integer value of direction and wraps it to the other end of
			// the ring.
			currentIndex += (int)direction;
			if (currentIndex >= lamps.Count)
				currentIndex = 0;
			if (currentIndex < 0)
				currentIndex = lamps.Count - 1;

			currentStep++;
			// With growStep 2, the size goes 1, 2, 3 on steps 2, 4 and 6. A growStep of 0 or 1
			// grows the snake on every step.
			if (currentStep >= growStep) {
				currentStep = 0;
				size++;

				// The size is capped at the lamp count, so every growth past full length becomes
				// an Overflow.
				if (size > lamps.Count) {
					size = lamps.Count;
					Overflow++;
					OverflowEvent(this);
				}
			}

			Render();
		}
	}

	private void Render()
	{
		for (var i = 0; i < lamps.Count; i++) {

			// i is the distance behind the head, so the first size positions belong to the snake.
			var isSnake = i < size;
			var indexRelative = GetIndex(currentIndex - (int) direction * i, lamps.Count);

			var lamp = lamps[indexRelative];
			var value = GetLightValue(isSnake, i, indexRelative, lamp);
			lamp.Lighting = value;
		}
	}

	/// <summary>
	/// Wraps only once, so it is correct for values from -length to 2*length - 1. That range covers
	/// Render's offsets.
	/// </summary>
	private int GetIndex(int i, int length)
	{
		if (i < 0) {
			return length + i;
		}

		if (i >= length) {
			return i - length;
		}

		return i;
	}
	
	public enum Mode
	{
		LightSnake,
		DarkSnake,
		FadeSnake,
	}

}
