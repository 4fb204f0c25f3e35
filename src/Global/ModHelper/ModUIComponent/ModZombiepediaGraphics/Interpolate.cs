/*
 * Returns a lambda per ease type. Both lambdas share Progress, which maps elapsed time into 0..1
 * before easing.
 */
using UnityEngine;

/// <summary>
/// Easing functions: Ease(type) gives f(start, distance, elapsedTime, duration).
/// </summary>
public static class Interpolate {
	public enum EaseType {
		Linear,
		EaseInQuint
	}

	public delegate float Function(float start, float distance, float elapsedTime, float duration);

	public static Function Ease(EaseType type) {
		switch (type) {
			case EaseType.EaseInQuint:
				// Raises progress to the fifth power: halfway through, start 0 and distance 10
				// give 0.3125.
				return (start, distance, elapsedTime, duration) => start + distance * Mathf.Pow(Progress(elapsedTime, duration), 5);
			default:
				return (start, distance, elapsedTime, duration) => start + distance * Progress(elapsedTime, duration);
		}
	}

	private static float Progress(float elapsedTime, float duration) {
		// A zero or negative duration jumps straight to the end, and time past the duration holds
		// it there.
		return duration <= 0f ? 1f : Mathf.Clamp01(elapsedTime / duration);
	}
}
