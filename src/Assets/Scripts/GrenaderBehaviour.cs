/*
 * Gives a unit a grenade throw, triggered by an on-unit button outside PvP and automatically in
 * PvP. A request installs a coroutine as CustomMainLoopAction. That coroutine plays the special
 * clip, whose animation event spawns the grenade and starts a cooldown, and then clears the
 * action. Every relevant state change calls CheckSpecialAction. In PvP it tries to request a
 * throw; otherwise it toggles the button to match IsGrenadeThrowAvailable.
 */
using UnityEngine;
using System.Collections;

public class GrenaderBehaviour : HumanBehaviour
{
    /// <summary>
    /// A throw counts as pending whenever any main-loop action is set, so any other custom action
    /// also blocks throws.
    /// </summary>
    private bool GrenadeRequested => CustomMainLoopAction != null;

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            GameController.Instance.PVPBattleGui.BlockedSet += OnPvpBlockSet;
        }
        else
        {
            button = info.BattleUnit.GetBattleUnitButtonInstance(UnitButtonOffset);
            button.Init(BattleUnitButton.Type.Grenade);
            button.Clicked += RequestSpecialAction;
        }

        FreezeEffectChanged += OnFreezeChanged;
        FreezeDebuffActiveChanged += OnFreezeDebuffActiveChanged;
        GameController.Instance.BattleEnded += OnBattleEnded;

        // Sets the initial button state, or in PvP starts a throw at once if one is available.
        CheckSpecialAction();

        if (Settings.Instance.LocalSave.IsDebugEffectsOn)
        {
            // With debug effects on, a grenade is parented to the unit at the throw offset and set
            // up as a preview.
            var grenade = Instantiate(GameController.Instance.GrenadePrefab, transform, false)
                .GetComponent<GrenadeBehaviour>();

            grenade.transform.localPosition = GetGrenadeOffset();
            grenade.MoveDirX = Targeter.MoveDirectionX;
            grenade.SetupAsPreview();
        }
    }

    private void RequestSpecialAction()
    {
        if (!IsGrenadeThrowAvailable())
        {
            return;
        }

        // Assigned before the check, so GrenadeRequested is already true. The button turns off,
        // and in PvP the re-entrant RequestSpecialAction returns immediately.
        CustomMainLoopAction = CustomMainLoopActionGrenade();
        CheckSpecialAction();
    }

    private IEnumerator CustomMainLoopActionGrenade()
    {
        var waitArcherSpecial = CoPlayClipOnce(ClipSpecial, SpecialAnimationEvent);
        // Stepping the clip by hand lets the throw end as soon as the unit dies instead of
        // finishing the clip.
        while (!IsDead && waitArcherSpecial.MoveNext())
        {
            yield return waitArcherSpecial.Current;
        }

        // Clearing the action lifts the GrenadeRequested block. The next throw still waits for the
        // cooldown started when the grenade spawned.
        CustomMainLoopAction = null;
        CheckSpecialAction();
    }

    private void SpecialAnimationEvent()
    {
        SpawnGrenade();
    }

    private Vector3 GetGrenadeOffset()
    {
        // X is 42 ahead in the move direction and Z stays 74. Facing left gives (-42, 0, 74).
        return new Vector3(Targeter.MoveDirectionX * 42, 0f, 74.0f);
    }

    private void SpawnGrenade()
    {
        var grenade = Instantiate(GameController.Instance.GrenadePrefab).GetComponent<GrenadeBehaviour>();
        grenade.MoveDirX = Targeter.MoveDirectionX;
        // Spawned unparented at a world position, so it moves independently of the thrower.
        grenade.transform.position = XYZ + GetGrenadeOffset();
        grenade.transform.localScale = Scale;
        grenadeOnCooldown = true;
        CheckSpecialAction();
        StartCoroutine(StartGrenadeCooldown());
    }

    private float GetGrenadeCooldownSeconds()
    {
        switch (CreatureType)
        {
            case CreatureTemplate.CreatureType.h_grenader:
                return BattleParams.Instance.GrenaderGrenadeCooldownSeconds;

            case CreatureTemplate.CreatureType.h_queen:
                return BattleParams.Instance.QueenGrenadeCooldownSeconds;

            default:
                // Only h_grenader and h_queen have a cooldown. For any other type the throw raises
                // here, after the grenade is already spawned.
                throw new System.NotSupportedException("Invalid creature type");
        }
    }

    private IEnumerator StartGrenadeCooldown()
    {
        // Measured in fixed time, stepping per FixedUpdate. A 10 s cooldown started at fixedTime 3
        // ends on the first fixed step at or after 13.
        var waitStart = Time.fixedTime;
        var waitDuration = GetGrenadeCooldownSeconds();
        var waitEnd = waitStart + waitDuration;

        while (Time.fixedTime < waitEnd)
        {
            yield return WaitFor.FixedUpdate;
        }

        grenadeOnCooldown = false;
        CheckSpecialAction();
    }

    private void CheckSpecialAction()
    {
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            // PvP has no button, so each check is a throw attempt that succeeds whenever a throw
            // is available.
            RequestSpecialAction();
            return;
        }

        if (button != null)
        {
            button.Toggle(IsGrenadeThrowAvailable());
        }
    }

    private bool IsGrenadeThrowAvailable()
    {
        // A missing GameController or a battle not in progress blocks throws.
        if (GameController.Instance == null || GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
        {
            return false;
        }

        if (GrenadeRequested)
        {
            return false;
        }

        if (IsFrozen)
        {
            return false;
        }

        if (FreezeDebuffActive)
        {
            return false;
        }

        if (IsDead)
        {
            return false;
        }

        if (grenadeOnCooldown)
        {
            return false;
        }

        if (GameController.Settings.Mode == GameController.Mode.PvP
            && GameController.Instance.PVPBattleGui.Blocked)
        {
            return false;
        }

        return true;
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

    private void OnPvpBlockSet()
    {
        CheckSpecialAction();
    }

    protected override void OnDieAnimEvent()
    {
        base.OnDieAnimEvent();
        SmallExplosionDeath(CreatureType);
    }

    protected override void Die()
    {
        // Only h_grenader is marked disintegrated, not h_queen.
        if (CreatureType == CreatureTemplate.CreatureType.h_grenader)
        {
            MarkDisintegrated();
        }

        CheckSpecialAction();
        base.Die();
    }

    private void OnDestroy()
    {
        // Only the BattleEnded subscription is removed here, and only if the controller still
        // exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    private BattleUnitButton button;
    private bool grenadeOnCooldown;
}
