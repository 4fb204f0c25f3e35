/*
 * Gives a ranged human a sideways dodge that can replace a melee attack. During a dodge the
 * special clip plays while a tween slides the health bar, fear-animation anchor and balloon to the
 * dodge offset. At the end the unit itself is moved by that offset and those children return to
 * zero, so the shift passes from the children to the unit. While the tween exists, incoming
 * attacks are ignored.
 */
using System.Collections;
using Debug = UnityEngine.Debug;
using UnityEngine;
using DG.Tweening;

public class DodgeableBehaviour : HumanRangeBehaviour
{
    #region CustomMainLoopAction chain states
    protected override IEnumerator CoHasNoMeleeTarget()
    {
        // The flag is cleared first, so one debug request gives exactly one dodge, and the normal
        // no-target behaviour still runs afterwards.
        if (makeDebudDodge)
        {
            makeDebudDodge = false;
            yield return MakeDodge();
        }

        yield return base.CoHasNoMeleeTarget();
    }

    protected override IEnumerator CoPerformNonLoopMeleeAttack()
    {
        // The integer Random.Range excludes its maximum, so the result is 0 or 1. When a dodge is
        // allowed, about half of melee attacks become dodges.
        if (CanMakeDodge() && Random.Range(0, 2) == 0)
        {
            yield return MakeDodge();
        }
        else
        {
            yield return base.CoPerformNonLoopMeleeAttack();
        }
    }
    #endregion

    #region Own methods
    private bool CanMakeDodge()
    {
        // In PvP only the current X is checked, which must lie within ±230. Otherwise the landing
        // point must not be inside the team's base.
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            return Mathf.Abs(XZ.x) < 230.0f;
        }

        return !PositionChecker.IsPointInsideBase(Team, GetPositionAfterDodge());
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // dodgeTween is set for the whole dodge, so hits are refused without calling the base
        // handler.
        if (dodgeTween != null)
        {
            return false;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    private float GetDodgeOffsetX()
    {
        // The dodge goes against the move direction. With MoveDirectionX = 1, an h_judi gets -73,
        // an h_hero -16, and any other type -1.
        int dir = -Targeter.MoveDirectionX;

        switch (CreatureType)
        {
            case CreatureTemplate.CreatureType.h_judi:
                dir *= 73;
                break;

            case CreatureTemplate.CreatureType.h_hero:
                dir *= 16;
                break;
        }

        return dir;
    }

    private Vector3 GetPositionAfterDodge()
    {
        return XYZ + new Vector3(GetDodgeOffsetX(), 0.0f);
    }

    private IEnumerator MakeDodge()
    {
        MakeDodgeTween();
        FreezeEffectChanged += DodgeListenFreeze;

		yield return CoPlayClipOnce(ClipData.HashSpecial);

        FreezeEffectChanged -= DodgeListenFreeze;
        TweenUtils.KillAndNull(ref dodgeTween);

        BattleUnit.PlayClip(ClipData.HashIdle);
        // The children have reached the offset, so moving XYZ by it and zeroing them keeps
        // everything visually in place.
        XYZ = GetPositionAfterDodge();
        SetDodgePositionsX(0.0f);
	}

    private void DodgeListenFreeze(ICommonBehaviour unit)
    {
        UpdateDodgeTweenTimeScale();
    }

    private void SetDodgePositionsX(float x)
    {
        HealthBar.transform.SetLocalX(x);
        BattleUnit.FearAnimationPlace.transform.SetLocalX(x);

        if (Balloon != null)
        {
            Balloon.transform.SetLocalX(x);
        }
    }

    private void UpdateDodgeTweenTimeScale()
    {
        if (dodgeTween == null)
        {
            return;
        }

        dodgeTween.timeScale = Creature.Speed.AnimatorSpeed;
    }

    private void MakeDodgeTween()
    {
        // Tweens linearly from the health bar's current local X to the offset over 0.7 s. The
        // setter moves all three child visuals together.
        dodgeTween = DOTween.To(
            () => HealthBar.transform.localPosition.x,
			(c) => { SetDodgePositionsX(c); },
			GetDodgeOffsetX(),
            0.7f);

        dodgeTween.SetEase(Ease.Linear);

        // Clears the field on kill, which is what Attacked and UpdateDodgeTweenTimeScale test.
        dodgeTween.OnKill(() => {
			dodgeTween = null;
		});

        UpdateDodgeTweenTimeScale();
	}
	#endregion

	#region Data members
	private Tween dodgeTween;
	private bool makeDebudDodge;
	#endregion

	#region Temp debug code
	public void MakeDodgeDebug()
	{
		makeDebudDodge = true;
	}
	#endregion
}
