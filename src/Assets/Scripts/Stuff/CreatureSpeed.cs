/*
 * Works out a creature's movement values from a base speed and a set of modifiers: a custom
 * override, a random delta, freeze, a mover multiplier and a storm multiplier. Each setter stores
 * its input and then recalculates everything, raising ValueChanged so listeners can reapply the
 * values. A storm blowing from the front sets a fixed slowdown. A storm from behind starts a tween
 * that drops the storm multiplier back to 1 over time.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CreatureSpeed
{
	//движение для агента
	//передвижение тела
	//анимация
	public event Action ValueChanged = () => { };


	public float MoverSpeed { get; private set; }
	public float AnimatorMovePPS { get; private set; }
	public float AnimatorSpeed { get; private set; }
	public float DefaultSpeed { get; private set; }
	public float? CustomSpeed { get; private set; }
	public float CustomMoverMult { get; private set; }
	public float RandomSpeedDelta { get; private set; }
	public float FreezeMult { get; private set; }
	public float SpdMultByStorm { get; set; }

	private Tween speedUpByStormTween;


    /// <summary>
    /// Visual speed 4 gives a battle speed of 20.
    /// </summary>
    public static float MoveSpeedVisualToBattle(int moveSpeedVisual)
	{
		return moveSpeedVisual * 5;
	}


	public CreatureSpeed()
	{
		FreezeMult = 1;
		CustomSpeed = null;
		CustomMoverMult = 1;
		SpdMultByStorm = 1f;
	}


	private void CaclulateValue()
	{
		float spd = 0;

		if (CustomSpeed.HasValue)
		{
			spd = CustomSpeed.Value;
		}
		else
		{
			spd = DefaultSpeed;
		}

		// The random delta is added only to a nonzero speed, so units that should stand still stay
		// at 0.
		if (spd != 0)
		{
			spd += RandomSpeedDelta;
		}

		spd *= SpdMultByStorm;
		
		// Freeze and the mover multiplier affect only actual movement. Example: speed 50, delta 2,
		// storm 1, freeze 0.5 gives MoverSpeed 26, AnimatorMovePPS 52 and AnimatorSpeed 0.5.
		MoverSpeed = spd * FreezeMult * CustomMoverMult;
		AnimatorMovePPS = spd;
		AnimatorSpeed = FreezeMult;
		ValueChanged.Invoke();
	}

	public void SetDefaultSpeed(CreatureTemplate template, UnitUpgradeManager.BonusBattle bonus)
	{
		var spd = MoveSpeedVisualToBattle(template.MoveSpeedVisual + bonus.MoveSpeedVisual);

		// A nonzero input whose result is under 10 is raised to 10 with a warning: visual 1 plus
		// bonus 0 gives 5, then 10. Inputs of 0 and 0 keep the speed at 0.
		if ((template.MoveSpeedVisual != 0 || bonus.MoveSpeedVisual != 0) && spd < 10f)
		{
			Debug.LogWarningFormat("Min speed for {0}; {1}+{2} is invalid. Min value is {3}", template.UnitId,
				template.MoveSpeedVisual, bonus.MoveSpeedVisual, 10f);
			spd = 10f;
		}

		DefaultSpeed = spd;
		CaclulateValue();
	}

	public void SetRandomSpeedDelta(float randomSpeedDelta)
	{
		RandomSpeedDelta = randomSpeedDelta;
		CaclulateValue();
	}

	public void SetFreezeMult(float mult)
	{
		FreezeMult = mult;
		CaclulateValue();
	}

	public void SetCustomSpeed(float? speed)
	{
		CustomSpeed =  speed;
		CaclulateValue();
	}

	public void SetCustomMoverMult(float mult)
	{
		CustomMoverMult = mult;
		CaclulateValue();
	}

	public void TrySlowdownByStorm(int moveDirectionX, PushInfo pushInfo)
	{
		if (moveDirectionX > 0)
		{
			// Takes effect only when moving toward positive X. Any speed-up tween is stopped first
			// so it cannot overwrite the slowdown.
			TweenUtils.KillAndNull(ref speedUpByStormTween);
			SpdMultByStorm = 1f - pushInfo.ApplyResistTo(0.3f);
			CaclulateValue();
		}
	}

	public void KillStormTween()
	{
		TweenUtils.KillAndNull(ref speedUpByStormTween);
	}

	public void SpeedUpByStorm(PushInfo pushInfo)
	{
		TweenUtils.KillAndNull(ref speedUpByStormTween);

		float from = pushInfo.ApplyResistTo(0.7f);

		if (from <= 0)
		{
			return;
		}

		// Tweens the multiplier to 1 + from over 'from' seconds, recalculating on every step.
		// OnKill clears the field, so a finished tween is not killed again later.
		speedUpByStormTween = DOTween.To(() => SpdMultByStorm, v =>
		{
			SpdMultByStorm = v;
			CaclulateValue();
		}, 1f + from, from).OnKill(() => { speedUpByStormTween = null; });
	}
}
