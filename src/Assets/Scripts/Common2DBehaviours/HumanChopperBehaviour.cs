/*
 * Adds a self-heal special action to the human AI. The action is queued as CustomMainLoopAction,
 * which the base main loop runs: it plays the special clip, heals on each of its animation events,
 * then starts a cooldown. CheckSpecialAction recomputes availability whenever freeze, HP, battle
 * end, PvP block or the action state changes. In PvE it toggles a button the player clicks; in PvP
 * it requests the action automatically as soon as it becomes available.
 */
using System;
using System.Collections;
using UnityEngine;

public class HumanChopperBehaviour : HumanBehaviour
{
    public const int HealEvents = 4; // количество анимационных событий, срабатывающих на лечение

    /// <summary>
    /// Created only in PvE; stays null in PvP, which CheckSpecialAction tolerates.
    /// </summary>
    private BattleUnitButton button;
    
    // true, когда кулдаун вызванной активности
    private bool actionOnCooldown;
    
    // HP за одно отыгранное анимационное событие
    private int healPerEvent; 
    
    // ограничение для лечения - чопер не будет запрашивать действие, пока его HP выше этой величины
    private int hpForMakeHealAvailable;

    private bool ActionRequested => CustomMainLoopAction != null;
    
    private bool CanHealByHP => Creature.HealthPoints.Current <= hpForMakeHealAvailable;

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);
        
        // Splits the healed share of max HP over the four events: Max 1000 and
        // ChopperPercentForHeal 0.2 give 1000*0.2/4 = 50 per event.
        healPerEvent = Mathf.RoundToInt(Creature.HealthPoints.Max * BattleParams.Instance.ChopperPercentForHeal / HealEvents);
        // With the numbers above, heal becomes available at 1000 - 200 = 800 HP or less, so a full
        // heal never overshoots max.
        hpForMakeHealAvailable = Creature.HealthPoints.Max - healPerEvent * HealEvents;

        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            GameController.Instance.PVPBattleGui.BlockedSet += OnPvpBlockSet;
        }
        else
        {
            // PvE
            button = info.BattleUnit.GetBattleUnitButtonInstance(UnitButtonOffset);
            button.Init(BattleUnitButton.Type.Chopper);
            button.Clicked += RequestSpecialAction;
        }

        FreezeEffectChanged += OnFreezeChanged;
        FreezeDebuffActiveChanged += OnFreezeDebuffActiveChanged;
        GameController.Instance.BattleEnded += OnBattleEnded;
        Creature.HealthPoints.Changed += OnHpChanged;
        // Sets the initial button state, or in PvP queues the heal at once if it is already
        // allowed.
        CheckSpecialAction();
    }

    private void RequestSpecialAction()
    {
        if (!IsActionRequestAvailable())
        {
            return;
        }

        // The base main loop picks this up as CustomMainLoopAction; the recheck disables the
        // button because a request is now pending.
        CustomMainLoopAction = CustomBehaviourMainLoopAction();
        CheckSpecialAction();
    }

    private IEnumerator CustomBehaviourMainLoopAction()
    {
        // Set before the clip plays, so no new request can be made while this one runs.
        actionOnCooldown = true;
        CheckSpecialAction();
        
        IEnumerator waitAnimation = CoPlayClipOnce(ClipSpecial, SpecialAnimationEvent);
        while (!IsDead && waitAnimation.MoveNext())
        {
            yield return waitAnimation.Current;
        }

        // The cooldown runs as its own coroutine so the main loop resumes immediately; clearing
        // CustomMainLoopAction here also ends the main loop's wait.
        StartCoroutine(StartActionCooldown());
        CustomMainLoopAction = null;
        CheckSpecialAction();
    }

    private void SpecialAnimationEvent()
    {
        Heal(healPerEvent);
    }

    private IEnumerator StartActionCooldown()
    {
        float waitStart = Time.fixedTime;
        float waitDuration = BattleParams.Instance.ChopperHealCooldown;
        float waitEnd = waitStart + waitDuration;
        while (Time.fixedTime < waitEnd)
        {
            yield return WaitFor.FixedUpdate;
        }

        actionOnCooldown = false;
        CheckSpecialAction();
    }

    private void CheckSpecialAction()
    {
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            // In PvP the heal is requested automatically. RequestSpecialAction rechecks, but the
            // pending request makes availability false, so the recursion stops after one level.
            RequestSpecialAction();
        }
        else
        {
            // PvE
            if (button != null)
            {
                button.Toggle(IsActionRequestAvailable());
            }
        }
    }

    private bool IsActionRequestAvailable()
    {
        return GameController.Instance != null 
               && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress 
               && !ActionRequested
               && !IsFrozen
               && !FreezeDebuffActive
               && !IsDead
               && !actionOnCooldown
               && CanHealByHP
               && (GameController.Settings.Mode != GameController.Mode.PvP || !GameController.Instance.PVPBattleGui.Blocked);
    }
    
    private void OnFreezeChanged(ICommonBehaviour unit)
    {
        CheckSpecialAction();
    }
    
    private void OnFreezeDebuffActiveChanged()
    {
        CheckSpecialAction();
    }
    
    private void OnBattleEnded()
    {
        CheckSpecialAction();
    }

    private void OnHpChanged()
    {
        CheckSpecialAction();
    }

    private void OnPvpBlockSet()
    {
        CheckSpecialAction();
    }

    protected override void OnMeleeAttackTriggered()
    {
        base.OnMeleeAttackTriggered();
        
        if (!IsNextAttackCritical)
        {
            return;
        }
        
        // эффект для чопера при критическом ударе
        var vector = new Vector3(Targeter.MoveDirectionX * 38, 0, 0);
        var pos = XYZ + vector;
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, pos, Quaternion.identity);
    }
    
    protected override void Die()
    {
        // Refreshes the button state before base.Die runs.
        CheckSpecialAction();
        base.Die();
    }

    private void OnDestroy()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }
}
