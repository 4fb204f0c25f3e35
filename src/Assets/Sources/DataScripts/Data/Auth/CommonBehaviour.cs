/*
 * Callback signature for one ICommonBehaviour damaging another, with damage amount, damage type,
 * horizontal direction and options.
 */
using UnityEngine;

public delegate void WasAttackedDelegate(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options);
