/*
 * Combines two freeze sources on one target, a countdown timer and a counter of freeze pushes,
 * into a single frozen state. Every change funnels through UpdateTarget, which calls the target
 * only when that combined state flips. Once SetAsRemoving is called, the freeze is released and
 * none of the methods here clear that flag.
 */
using System;
using UnityEngine;

public class FreezeInfo
{
    public ICommonBehaviour Target {get; private set;}
    public bool IsUnitFrozen { get; private set; }
    bool Removing {get; set;}
    int PushFreezes {get; set;}
    float TimedFreeze {get; set;}

    public FreezeInfo(ICommonBehaviour target)
    {
        this.Target = target;

        this.IsUnitFrozen = false;
        this.Removing = false;
        this.PushFreezes = 0;
        this.TimedFreeze = 0.0f;
    }

    public void ApplyFreezeTime(float time)
    {
        // Only extends the timer, e.g. with 2.0 remaining, ApplyFreezeTime(1.5) keeps 2.0.
        if (this.TimedFreeze >= time)
            return;

        this.TimedFreeze = time;
        this.UpdateTarget();
    }

    public void TimeUpdate(float dt)
    {
        if (this.TimedFreeze > 0.0f)
        {
            this.TimedFreeze -= dt;
        }

        // Clamps overshoot, e.g. 0.1 remaining minus a dt of 0.3 gives -0.2, reset to 0.
        if (this.TimedFreeze < 0.0f)
        {
            this.TimedFreeze = 0.0f;
        }

        this.UpdateTarget();
    }

    public void PushFreeze()
    {
        this.PushFreezes++;
        this.UpdateTarget();
    }

    public void PushUnfreeze()
    {
        this.PushFreezes--;

        // Stops extra unfreezes from building negative credit that would cancel later pushes.
        if (this.PushFreezes < 0)
            this.PushFreezes = 0;

        this.UpdateTarget();
    }

    public bool ShouldSetAsRemoving()
    {
        return this.Target == null || this.Target.IsDead == true || this.IsNeedFreeze() == false;
    }

    public void SetAsRemoving()
    {
        this.Removing = true;
        this.UpdateTarget();
    }

    bool IsNeedFreeze()
    {
        var freezed = this.TimedFreeze > 0.0f;
        var pushFreezed = this.PushFreezes > 0;

        return this.Removing == false && (freezed || pushFreezed);
    }

    void UpdateTarget()
    {
        var isNeedFreeze = this.IsNeedFreeze();
        var isUnitFrozen = this.IsUnitFrozen;

        // Returns when nothing changes, so the target checks and exceptions below run only when a
        // transition is needed.
        if (isNeedFreeze == isUnitFrozen)
            return;

        if (this.Target == null)
        {
            throw new Exception("Failed to apply freeze to target, because it == null");
        }

        if (this.Target is CommonUnitBehaviour == false)
        {
            throw new Exception("Target to apply freeze info is not CommonUnitBehaviour");
        }

        this.Target.SetFreezeEffect(isNeedFreeze);
        this.IsUnitFrozen = isNeedFreeze;
        this.UpdateVisualEffects();
    }

    void UpdateVisualEffects()
    {
        CommonUnitBehaviour unitBehaviour = this.Target as CommonUnitBehaviour;
        if (unitBehaviour == null || unitBehaviour.BattleUnit == null || unitBehaviour.BattleUnit.AnimatorSprite == null)
        {
            return;
        }

        // Runs only on a transition, so the tint shows the timer at that moment; a freeze held
        // only by pushes leaves it off.
        var hasFrost = this.TimedFreeze > 0.0f && unitBehaviour.IsDead == false;

        var battleUnit = unitBehaviour.BattleUnit;

        battleUnit.ColorController.SetFreezeEffect(hasFrost);
    }
}
