/*
 * Looks up named Unity layers to get their indices once, when the class is first used, and
 * combines the character layers into a single bitmask.
 */
using UnityEngine;

/// <summary>
/// Layer constants.
/// </summary>
public static class Layers
{
    public static readonly int LayerDefault = LayerMask.NameToLayer("Default");

    public static readonly int LayerLeftTeamVictim = LayerMask.NameToLayer("LeftTeamVictim");
    public static readonly int LayerRightTeamVictim = LayerMask.NameToLayer("RightTeamVictim");
    public static readonly int LayerLeftTeamAttacker = LayerMask.NameToLayer("LeftTeamAttacker");
    public static readonly int LayerRightTeamAttacker = LayerMask.NameToLayer("RightTeamAttacker");
    public static readonly int LayerAllAttacker = LayerMask.NameToLayer("AllAttacker");
    public static readonly int LayerNeutralVictim = LayerMask.NameToLayer("NeutralVictim");
    public static readonly int LayerFxEffects = LayerMask.NameToLayer("FxEffects");
    public static readonly int LayerGUI = LayerMask.NameToLayer("GUI");

    /// <summary>
    /// Each layer index becomes one bit, so a layer at index 8 adds 1 &lt;&lt; 8 = 256. The victim,
    /// attacker and neutral layers are included; Default, FxEffects and GUI are left out.
    /// </summary>
    public static readonly int LayerMaskHumansAndZombies = (1 << LayerLeftTeamAttacker) | (1 << LayerLeftTeamVictim) | (1 << LayerRightTeamAttacker) | (1 << LayerRightTeamVictim) | (1 << LayerAllAttacker) | (1 << LayerNeutralVictim);
}
