/*
 * Gives a shielded ranged unit a second set of animations once its shield is gone. A health-change
 * handler watches for the shield dropping from positive to zero or below and installs a one-off
 * main-loop action. That action hides the health bar while the ChangeState clip plays and drops a
 * shield decal. It then swaps the idle, move, aim, fire, reload and melee clips to their '2'
 * variants and steps the unit back.
 */
using UnityEngine;
using System.Collections;

public class HeavyGuardBehaviour : HumanRangeBehaviour
{
    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);
        HealthBar.ShowHealthWhenFull = true;
        // Starts at the maximum so the first drop to zero is caught. Afterwards the stored value
        // is non-positive and the switch cannot trigger again.
        lastShieldValue = Creature.HealthPoints.ShieldMax;
        Creature.HealthPoints.Changed += HealthPoints_Changed;
    }

    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();

        clipChangeState = Animator.StringToHash("ChangeState");
    }

    private void HealthPoints_Changed()
    {
        if (lastShieldValue > 0 && Creature.HealthPoints.ShieldCurrent <= 0)
        {
            lastShieldValue = Creature.HealthPoints.ShieldCurrent;
            CustomMainLoopAction = CoChangeState();
        }
    }

    private IEnumerator CoChangeState()
    {
        HealthBar.HiddenBySpecial = true;

        var waitAnimation = CoPlayClipOnce(clipChangeState);

        // Stepped by hand so the clip stops early if the unit dies; the clip swap still runs
        // afterwards.
        while (!IsDead && waitAnimation.MoveNext())
        {
            yield return waitAnimation.Current;
        }

        HealthBar.HiddenBySpecial = false;

        GameController.Instance.CorpseManager.SpawnDecal(
            GameController.Instance.BattleEffects.FxShieldDecal,
            XYZ,
            Targeter.MoveDirectionX);

        ClipIdle = Animator.StringToHash("Idle2");
        ClipMove = Animator.StringToHash("Move2");
        ClipAim = Animator.StringToHash("Idle2");
        ClipFire = Animator.StringToHash("Fire2");
        ClipReload = Animator.StringToHash("Idle2");

        MeleeAttackClips.Clear();
        MeleeAttackClips.Add(Animator.StringToHash("Melee2"));

        CustomMainLoopAction = null;
        // Moves against the move direction: with MoveDirectionX = 1 the unit shifts 20 back on X.
        XYZ += new Vector3(-1 * 20 * Targeter.MoveDirectionX, 0.0f);
    }

    protected override int GetMeleeClip()
    {
        int ret;

        if (ClipMeleeCritical != 0 && IsNextAttackCritical)
        {
            ret = ClipMeleeCritical;
        }
        else
        {
            // Only the first melee clip is used, which after the state change is Melee2.
            ret = MeleeAttackClips[0];
        }

        return ret;
    }

    private int clipChangeState;
    private int lastShieldValue;
}
