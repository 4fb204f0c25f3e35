/*
 * Supplies the zero-level red barrel explosion template. It adds one-time damage, ignition, a fire
 * damage zone and four visual effects, lasts eight seconds and tracks units. Its area is sized
 * from the red barrel creature's data.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateBarrelExplZeroLvl : IHardcodedTemplateLoader
{
    public AoeTemplateBarrelExplZeroLvl()
    {
    }

    /// <summary>
    /// Effects are appended in order to the caller's list; the template options are left unchanged.
    /// </summary>
    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.DamageOnce_RedBarrelZeroLvl);
        effects.Add(Aoe.Effect.Igniter_RedBarrelZeroLvl);
        effects.Add(Aoe.Effect.ZoneFireDamage_RedBarrelZeroLvl);
        effects.Add(Aoe.Effect.Visual_SmallExplosionAnimation);
        effects.Add(Aoe.Effect.Visual_FireZoneSmall);
        effects.Add(Aoe.Effect.Visual_DustExplosion);
        effects.Add(Aoe.Effect.Visual_RoadCrack);
    }

    public Vector2 GetHalfSize()
    {
        // The half size is read from the red barrel creature: AoeRadius gives x and AoeHalfRadiusZ
        // gives z, so changing that creature's data resizes this area.
        var creature = UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.item_red_barrel);
        return new Vector2(creature.AoeRadius, creature.AoeHalfRadiusZ);
    }

    public System.TimeSpan GetLifeTime()
    {
        return System.TimeSpan.FromSeconds(8);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.RedBarrelExplosionZeroLvl;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
