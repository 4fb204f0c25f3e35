/*
 * After the base resurrection handling, health is reset to a fraction of max. The fraction shrinks
 * with each resurrection and uses per-type settings, and the change is made without health-bar
 * animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UndeadBehaviour : ZombieBehaviour
{
    protected override void ResurrectActions()
    {
        base.ResurrectActions();

        // Only z_undead and z_soldier have settings; any other type using this behaviour throws
        // here.
        if (!UnitsDebuff.ContainsKey(CreatureType))
            throw new Exception("Undead debuff options missing: " + CreatureType);

        var found = UnitsDebuff[CreatureType];
        // For z_soldier, counter 1 gives 1 - 0.5 = 0.5, and counter 2 gives 0, which is raised to
        // 0.01. With Max 200 that is 2 HP.
        var hpPercent = 1f - ResurrectCounter*found.DeathDebuff;

        if (hpPercent < found.HpPercentMin)
            hpPercent = found.HpPercentMin;

        var newHp = Mathf.RoundToInt(Creature.HealthPoints.Max*hpPercent);
        // The floor of 1 stops rounding from producing zero health when Max is small.
        if (newHp < 1)
            newHp = 1;

        HealthBar.NoAnimationFlags.Add(FxHealthBar.NoAnimationReasons.Undead);
        // Subtracting the difference from Current aims health at newHp. The Undead no-animation
        // reason is added only around this one change.
        Creature.HealthPoints.Subtract(Creature.HealthPoints.Current - newHp);
        HealthBar.NoAnimationFlags.Remove(FxHealthBar.NoAnimationReasons.Undead);
    }

    #region default params

    private class ResurrectData
    {
        public ResurrectData(float deathDebuff, float minHpPercent)
        {
            DeathDebuff = deathDebuff;
            HpPercentMin = minHpPercent;
        }

        public float DeathDebuff { get; private set; }

        public float HpPercentMin { get; private set; }
    }

    private static readonly Dictionary<CreatureTemplate.CreatureType, ResurrectData> UnitsDebuff =
        new Dictionary<CreatureTemplate.CreatureType, ResurrectData>()
        {
            {
                CreatureTemplate.CreatureType.z_undead,
                new ResurrectData(deathDebuff: .2f, minHpPercent: .01f)
            },
            {
                CreatureTemplate.CreatureType.z_soldier,
                new ResurrectData(deathDebuff: .5f, minHpPercent: .01f)
            },
        };
    #endregion
}
