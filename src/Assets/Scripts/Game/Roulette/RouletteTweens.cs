/*
 * Builds the spin animation for the roulette. Rotate drives the controller's rotation through one
 * DOTween sequence: an overshoot past the reward angle, a return to it, then reward lighting, a
 * win glow, a short pause and placement of the central reward. The sequence is owned here and
 * killed by Dispose or by the next Rotate.
 */
using System;
using DG.Tweening;

public class RouletteTweens : IDisposable
{
	private RouletteController controller;
	private Sequence rotateSequence;
	private float currentRotation;

	public void Init(RouletteController controller)
	{
		this.controller = controller;
	}
	
	public void Rotate()
	{
		// Any previous spin is killed first so that only one sequence drives the rotation.
		TweenUtils.KillAndNull(ref rotateSequence);

		rotateSequence = DOTween.Sequence();
		rotateSequence.OnKill(() => rotateSequence = null);
		
		controller.Lighting.SwitchMode(Roulette.Lighting.Rotate);

		// The tween starts from the wheel's current angle, because GetRotation reads this field.
		currentRotation = controller.SegmentsRotation;

		// Five full rotations, so the wheel turns 1800 degrees plus the reward segment angle.
		var rewardAngle = RouletteManager.Instance.GetDestinationAngleForNextReward(5);
		var easing = controller.AssetScriptable.RouletteEasing;
		
		var rotationStop = DOTween.To(GetRotation, SetRotation, rewardAngle + easing.RollBackAngle, easing.TimeStop)
			.SetEase(easing.EaseStop);
		rotateSequence.Append(rotationStop);

		var rotationBack = DOTween.To(GetRotation, SetRotation, rewardAngle, easing.TimeBack)
			.SetEase(easing.EaseBack);
		
		rotateSequence.Append(rotationBack);

		rotateSequence.AppendCallback(() => controller.Lighting.SwitchMode(Roulette.Lighting.Reward));
		rotateSequence.AppendCallback(() => controller.GlowWinShow());
		// A 0.3-second pause separates the win glow from placing the reward.
		rotateSequence.AppendInterval(0.3f);
		rotateSequence.AppendCallback(() => controller.PlaceCentralReward(true));

	}

	/// <summary>
	/// Stores each value so the next tween in the sequence starts where the previous one ended.
	/// </summary>
	private void SetRotation(float v)
	{
		currentRotation = v;
		controller.SetRotation(v);
	}

	private float GetRotation()
	{
		return currentRotation;
	}

	public void Dispose()
	{
		TweenUtils.KillAndNull(ref rotateSequence);
	}
}
