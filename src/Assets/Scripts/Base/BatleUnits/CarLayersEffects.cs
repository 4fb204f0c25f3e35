/*
 * Animates a car with DOTween on top of the positions captured at construction: the wheels, a
 * holder, and the three body layers inside it. The holder's position is always rebuilt from its
 * base plus the corpse offset and the current touch offset, so those effects combine. Rolling,
 * touch and jump each keep one tween, which is killed before a new one starts; Kill stops all
 * three.
 */
using DG.Tweening;
using UnityEngine;

// The body of a car over its wheels: its offset (the corpse offset), the rolling of its layers while it drives, a shake when it is touched and a jump.
public class CarLayersEffects
{
	private const float RollAmplitude = 1f;
	private const float RollPeriod = 0.3f;
	private const float LayerPhaseShift = 0.7f;
	private const float TouchOffsetY = -2f;
	private const float TouchTime = 0.1f;
	private const float JumpHeight = 6f;
	private const float JumpTime = 0.2f;
	private const float BodyJumpDelay = 0.05f;

	private readonly Transform wheels;
	private readonly Transform holder;
	private readonly Transform[] layers;
	private readonly Vector3[] layerPositions;
	private readonly Vector3 holderPosition;
	private readonly Vector3 wheelsPosition;

	private Vector2 corpseOffset;
	private float touchOffsetY;
	private float rollToDown = 1f;
	private int rollDirection = 1;
	private Tween rolling;
	private Tween touch;
	private Sequence jump;

	public CarLayersEffects(Transform wheels, Transform layerBack, Transform layerMiddle, Transform layerFront, Transform layerHolder)
	{
		this.wheels = wheels;
		holder = layerHolder;
		layers = new[] { layerBack, layerMiddle, layerFront };
		layerPositions = new Vector3[layers.Length];
		for (int i = 0; i < layers.Length; i++)
		{
			layerPositions[i] = layers[i].localPosition;
		}
		holderPosition = holder.localPosition;
		wheelsPosition = wheels.localPosition;
	}

	public float GetCorpseOffset(bool x)
	{
		return x ? corpseOffset.x : corpseOffset.y;
	}

	public void SetCorpseOffset(float x, float y)
	{
		corpseOffset = new Vector2(x, y);
		ApplyHolderPosition();
	}

	public void SetRollToDown(float value)
	{
		rollToDown = value;
	}

	public void StartRolling(int direction = 1)
	{
		TweenUtils.KillAndNull(ref rolling);
		rollDirection = direction;
		// Runs the phase from 0 to 2π every 0.3 seconds, linearly and with endless loops, until
		// StopRolling or Kill.
		rolling = DOTween.To(() => 0f, SetRollPhase, Mathf.PI * 2f, RollPeriod).SetEase(Ease.Linear).SetLoops(-1);
	}

	public void StopRolling()
	{
		TweenUtils.KillAndNull(ref rolling);
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].localPosition = layerPositions[i];
		}
	}

	public void StartRollingTouch()
	{
		TweenUtils.KillAndNull(ref touch);
		// Dips the holder to -2 over 0.1 seconds and yoyos back, 0.2 seconds in all. OnKill resets
		// the offset to 0, so a touch cut short leaves no dip.
		touch = DOTween.To(() => 0f, SetTouchOffset, TouchOffsetY, TouchTime)
			.SetLoops(2, LoopType.Yoyo)
			.OnKill(() => SetTouchOffset(0f));
	}

	public void Jump()
	{
		TweenUtils.KillAndNull(ref jump);
		// Wheels rise 6 units over 0.2 s and are back down at 0.4 s; the body starts 0.05 s later
		// and lands at 0.45 s. The body's Y targets leave out the touch offset, so OnKill
		// reapplies the full holder position.
		jump = DOTween.Sequence()
			.Insert(0f, wheels.DOLocalMoveY(wheelsPosition.y + JumpHeight, JumpTime).SetEase(Ease.OutQuad))
			.Insert(JumpTime, wheels.DOLocalMoveY(wheelsPosition.y, JumpTime).SetEase(Ease.InQuad))
			.Insert(BodyJumpDelay, holder.DOLocalMoveY(holderPosition.y + corpseOffset.y + JumpHeight, JumpTime).SetEase(Ease.OutQuad))
			.Insert(BodyJumpDelay + JumpTime, holder.DOLocalMoveY(holderPosition.y + corpseOffset.y, JumpTime).SetEase(Ease.InQuad))
			.OnKill(ApplyHolderPosition);
	}

	public void Kill()
	{
		TweenUtils.KillAndNull(ref rolling);
		TweenUtils.KillAndNull(ref touch);
		TweenUtils.KillAndNull(ref jump);
	}

	private void SetRollPhase(float phase)
	{
		for (int i = 0; i < layers.Length; i++)
		{
			// wave runs from 0 to 1, and Lerp maps it to the range -rollToDown to 1; with
			// rollToDown at 1, a layer moves between -1 and +1. Each layer is 0.7 rad behind the
			// one before, and a negative direction mirrors that shift.
			float wave = (Mathf.Sin(phase + i * LayerPhaseShift * rollDirection) + 1f) / 2f;
			layers[i].localPosition = layerPositions[i] + Vector3.up * Mathf.Lerp(-rollToDown, 1f, wave) * RollAmplitude;
		}
	}

	private void SetTouchOffset(float offsetY)
	{
		touchOffsetY = offsetY;
		ApplyHolderPosition();
	}

	private void ApplyHolderPosition()
	{
		holder.localPosition = holderPosition + new Vector3(corpseOffset.x, corpseOffset.y + touchOffsetY, 0f);
	}
}
