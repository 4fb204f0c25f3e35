/*
 * Declares what any battle unit exposes: position and scale, type, team, creature and life state,
 * plus freezing, burning and clickability. It raises events for being attacked, dying, freeze
 * changes and animation changes. Its calls deal damage, heal, read resists and attack freeze,
 * toggle the freeze effect and destroy the unit.
 */
using System;
using UnityEngine;

public interface ICommonBehaviour : IBounds, ISize
{
    event WasAttackedDelegate WasAttacked;
    event Action<ICommonBehaviour, bool> Died;
    event Action<ICommonBehaviour> FreezeEffectChanged;
    event CommonBehaviour.AnimationChangedDelegate AnimationChanged;

    Vector3 XYZ { get; set; }
    Vector2 XZ { get; set; }
    Vector3 Scale { get; set; }
    UnitType Type { get; }
    UnitTeam Team { get; }
    bool IsDead { get; }
    bool IsFrozen { get; }
    bool Disintegrated { get; }
    bool CanBurn { get; }
    bool InClickableZone { get; set; }
    CreatureTemplate.CreatureType CreatureType { get; }
    CreatureInstance Creature { get; }

    bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options);
    void Heal(int healValue);
    float GetResist(DamageType dmgType);
    float GetAntiResist(DamageType dmgType);
    int GetAttackFreeze(DamageType damageType);
    void SetFreezeEffect(bool isFreezeActive);
    void Destroy();
}
