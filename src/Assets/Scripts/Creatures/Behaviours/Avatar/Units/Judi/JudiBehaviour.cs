/*
 * Adds a sideways dodge to a ranged human unit. The dodge replaces a melee attack at random, or
 * runs once on the next no-target pass after MakeDodgeDebug. MakeDodge starts a tween that slides
 * the health bar, fear mark and balloon sideways while the special clip plays; the freeze event
 * rescales the tween's speed. While the tween exists, incoming attacks are refused. When the clip
 * ends, the real position jumps by the same offset and the child offsets return to zero.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;


public class JudiBehaviour : HumanRangeBehaviour
{
    Tween dodgeTween;


    bool makeDebudDodge = false;


    public void MakeDodgeDebug()
    {
        makeDebudDodge = true;
    }


    protected override IEnumerator CoHasNoMeleeTarget()
    {
        // The flag is cleared before dodging, so one call to MakeDodgeDebug gives one dodge.
        if (makeDebudDodge)
        {
            makeDebudDodge = false;
            yield return MakeDodge();
        }

        yield return base.CoHasNoMeleeTarget();
    }


    protected override IEnumerator CoPerformNonLoopMeleeAttack()
    {
        // Random.Range with integer bounds returns 0 or 1, so an allowed dodge happens about half
        // the time.
        if (CanMakeDodge() && Random.Range(0, 2) == 0)
        {
            yield return MakeDodge();
        }
        else
        {
            yield return base.CoPerformNonLoopMeleeAttack();
        }
    }


    bool CanMakeDodge()
    {
        // In PvP the base check is skipped; only units within 230 of the centre on x may dodge.
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            return Mathf.Abs(XZ.x) < 230f;
        }

        if (PositionChecker.IsPointInsideBase(Team, GetPositionAfterDodge()))
        {
            return false;
        }

        return true;
    }


    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // The tween is non-null from MakeDodgeTween until it is killed, so hits during the slide
        // return false without reaching the base handler.
        if (dodgeTween != null)
        {
            return false;
        }
        
        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }


    float GetDodgeOffsetX()
    {
        // The dodge goes against the move direction: a MoveDirectionX of 1 gives -73.
        return -Targeter.MoveDirectionX * 73;
    }


    Vector3 GetPositionAfterDodge()
    {
        return XYZ + new Vector3(GetDodgeOffsetX(), 0, 0);
    }


    IEnumerator MakeDodge()
    {
        MakeDodgeTween();
        FreezeEffectChanged += DodgeListenFreeze;

        yield return CoPlayClipOnce(ClipData.HashSpecial);

        // The listener is removed and the tween killed before the position jump, so a late freeze
        // change cannot rescale a dead tween.
        FreezeEffectChanged -= DodgeListenFreeze;
        TweenUtils.KillAndNull(ref dodgeTween);

        BattleUnit.PlayClip(ClipData.HashIdle);

        // The visual offset becomes the real offset. Moving XYZ and then zeroing the children
        // keeps the health bar where it was on screen.
        XYZ = GetPositionAfterDodge();
        SetDodgePositionsX(0);
    }


    void DodgeListenFreeze(ICommonBehaviour unit)
    {
        UpdateDodgeTweenTimeScale();
    }


    void SetDodgePositionsX(float x)
    {
        HealthBar.transform.SetLocalX(x);
        BattleUnit.FearAnimationPlace.transform.SetLocalX(x);
        if (Balloon != null)
        {
            Balloon.transform.SetLocalX(x);
        }
    }


    void UpdateDodgeTweenTimeScale()
    {
        if (dodgeTween == null)
        {
            return;
        }

        float slowdown = UnitMover.GetFreezeSlowdown();
        dodgeTween.timeScale = slowdown;
    }


    void MakeDodgeTween()
    {
        // The getter reads the health bar's x only. The setter moves all three children together,
        // so they stay in step from the bar's starting x to the offset over 0.7 seconds.
        dodgeTween = DOTween.To(
            () => HealthBar.transform.localPosition.x,
            c => SetDodgePositionsX(c),
            GetDodgeOffsetX(),
            0.7f
        );

        dodgeTween
            .SetEase(Ease.InOutQuad)
            .OnKill(() => dodgeTween = null);

        // The time scale is set at once, so a dodge that starts while frozen is already slowed.
        UpdateDodgeTweenTimeScale();
    }
}
