/*
 * A debug tool for battle. A UI button, or the Escape, K and D keys, picks a mode. In any mode
 * except None and Indication, a left click applies that mode's action to the registered creature
 * nearest the cursor, if it is within 20 battle units. Indication mode instead reads keypad keys
 * each frame to change morale indications on the nearest unit. Home removes every non-base unit
 * and fades all corpses, whatever the mode.
 */
using DG.Tweening;
using System;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;

public class DebugUnitActions : MonoBehaviour
{
    [SerializeField] private Button button;

    [SerializeField] private Text buttonLabel;

    /// <summary>
    /// The values must stay contiguous from 0, because OnButtonClick casts mode + 1 straight back
    /// to Mode.
    /// </summary>
    private enum Mode
    {
        None = 0,
        Indication = 1,
        Push = 2,
        Freeze = 3,
        Kill = 4,
        Damage = 5,
        Fire = 6,
        KillLikeBus = 7,
        Poison = 8,
        LightStike = 9,
        JudiDodge = 10,
    }

    private Mode mode;

    private void Awake()
    {
        // The label is set before any click, so it shows None from the start.
        UpdateButtonText();
        button.onClick.AddListener(OnButtonClick);
    }

    private void OnButtonClick()
    {
        var valuesArray = Enum.GetValues(typeof(Mode));
        // Cycles to the next mode and wraps around. From JudiDodge (10) the index becomes 11,
        // which equals the count of 11 values, so the mode returns to None.
        int index = (int) mode + 1;
        if (index >= valuesArray.Length)
        {
            index = 0;
        }

        mode = (Mode) index;
        UpdateButtonText();
    }

    private void UpdateIndication()
    {
        CommonUnitBehaviour unit = null;

        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            unit = FindNearestAsUnit();
            if (unit == null) return;

            // Keypad0 switches MoraleV2Manager off for the whole battle, not just for this unit,
            // before it clears the unit's morale state. Nothing in this class switches it back on.
            GameController.Instance.MoraleV2Manager.IsEnabled = false;

            unit.BattleUnit.StopAllMoraleIndications();
            unit.Creature.Agility = 0;
            unit.Creature.Aggression = 0;

            unit.BattleUnit.SetBonusRageEffects(false);
            return;
        }

        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            unit = FindNearestAsUnit();
            if (unit == null) return;

            unit.BattleUnit.SetBonusRageEffects(true);
            return;
        }

        // Keypad1 to Keypad4 map directly onto FearAndRageAnimation.AnimationType: 1 Fear, 2 Rage,
        // 3 Elite, 4 ZombieSpecial. If several keys are pressed in one frame, the highest wins,
        // because each later check overwrites the value.
        int indicationTypeInt = 0;
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            indicationTypeInt = 1;
        }

        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            indicationTypeInt = 2;
        }

        if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            indicationTypeInt = 3;
        }

        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            indicationTypeInt = 4;
        }

        // Zero means no indication key was pressed this frame, so the nearest-unit search is
        // skipped.
        if (indicationTypeInt == 0) return;

        unit = FindNearestAsUnit();
        if (unit == null) return;

        var indicationType = (FearAndRageAnimation.AnimationType)indicationTypeInt;
        unit.BattleUnit.StartMoraleIndication(indicationType);
    }

    private Vector2 GetBattlePoint()
    {
        // Projects the mouse position through the main camera into battle space and keeps only its
        // x and z, as a 2D point.
        ScreenUtils.TouchPointToBattlePoint(GameController.Instance.MainCamera, Input.mousePosition, false,
            out _, out var battlePoint, -180, 230, 0);
        return new Vector2(battlePoint.x, battlePoint.z);
    }

    private ICommonBehaviour FindNearestCreature(Vector2 battlePointV2)
    {
        // Sorts every registered unit by distance to the point. FirstOrDefault gives null when the
        // register is empty.
        var creatures = GameController.Instance.UnitRegister.Units.OrderBy(c => Vector2.Distance(battlePointV2, c.XZ));
        var nearestCreature = creatures.FirstOrDefault();
        return nearestCreature;
    }

    private ICommonBehaviour FindNearestCreature()
    {
        return FindNearestCreature(GetBattlePoint());
    }

    private CommonUnitBehaviour FindNearestAsUnit()
    {
        // Returns null when the nearest creature is not a CommonUnitBehaviour, so callers stop on
        // null in both cases.
        return FindNearestCreature() as CommonUnitBehaviour;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            mode = Mode.None;
            UpdateButtonText();
        }
        else if (Input.GetKeyDown(KeyCode.Home))
        {
            // Base units are filtered out here, and ToList takes the selection first, so the loop
            // does not enumerate the register while units are being destroyed.
            var units = GameController.Instance.UnitRegister.Units.Where(u => u.Type != UnitType.Base).ToList();
            foreach (var u in units)
            {
                if (u.Type == UnitType.Base) continue;

                u.Destroy();
            }

            GameController.Instance.CorpseManager.FadeAllCorpses();
        }
        else if (Input.GetKeyDown(KeyCode.K))
        {
            mode = Mode.Kill;
            UpdateButtonText();
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            mode = Mode.KillLikeBus;
            UpdateButtonText();
        }

        // None stops here. Indication handles keypad input and then returns, so mouse clicks never
        // trigger an action in these two modes.
        switch (mode)
        {
            case Mode.None:
                return;
            case Mode.Indication:
                UpdateIndication();
                return;
        }

        if (!Input.GetMouseButtonDown(0)) return;

        var battlePointV2 = GetBattlePoint();
        var creature = FindNearestCreature(battlePointV2);
        if (creature == null) return;

        var creatureBattlePointV2 = creature.XZ;
        var distance = Vector2.Distance(battlePointV2, creatureBattlePointV2);
        // A click farther than 20 from the nearest creature's XZ is ignored.
        if (distance > 20) return;

        var unit = creature as CommonUnitBehaviour;
        var sign = 1;
        if (unit != null)
        {
            // Hits and pushes go against the unit's current move direction; for example, a unit
            // moving right (+1) gets sign -1. Creatures that are not units keep +1.
            sign = -unit.Targeter.MoveDirectionX;
        }

        switch (mode)
        {
            case Mode.None:
                break;
            case Mode.Damage:
                AttackManager.DoAttack(null, creature, 1, DamageType.Melee, sign);
                break;
            case Mode.Freeze:
                GameController.Instance.FreezeManager.AddZoneFreeze(creature, 5f);
                break;
            case Mode.Kill:
                // Uses the same attacker-less melee attack as Damage, but with int.MaxValue damage
                // instead of 1.
                AttackManager.DoAttack(null, creature, int.MaxValue, DamageType.Melee, sign);
                break;
            case Mode.Push:
                var pushManager = GameController.Instance.PushManager;
                if (pushManager.IsCanApplyPushTo(creature))
                {
                    pushManager.ApplyPushTo(creature, 5, sign, PushManager.PushTime);
                }

                break;
            case Mode.Fire:
                GameController.Instance.FireManager.MakeRepeatDamage(creature, TimeSpan.FromSeconds(1), 5);
                break;
            case Mode.KillLikeBus:
                CarBumper.KillByBumper(creature as CommonBehaviour);
                break;
            case Mode.Poison:
                GameController.Instance.PoisonManager.MakeRepeatDamage(creature, 1);
                break;
            case Mode.LightStike:
                if (unit != null)
                {
                    GameController.Instance.BattleEffects.FxLightingSpawner.DoLightStikeByXYZ(unit.XYZ, unit.BattleUnit.AudioSource);
                }
                break;
            case Mode.JudiDodge:
                var dodgingUnit = creature as DodgeableBehaviour;
                if (dodgingUnit != null)
                {
                    dodgingUnit.MakeDodgeDebug();
                }
                break;
            default:
                throw new Exception("Invalid debug action: " + mode);
        }
    }

    private void UpdateButtonText()
    {
        buttonLabel.text = mode.ToString();
    }
}
