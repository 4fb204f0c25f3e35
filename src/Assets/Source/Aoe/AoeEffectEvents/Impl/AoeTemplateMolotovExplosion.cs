/*
 * Supplies the molotov explosion template. It adds ignition, a fire damage zone and a medium fire
 * visual, with no one-time damage. It tracks units and lasts BurningTime seconds.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateMolotovExplosion : IHardcodedTemplateLoader
{
    /// <summary>
    /// Also serves as the template lifetime in GetLifeTime, so changing it changes how long the
    /// area exists.
    /// </summary>
    public const float BurningTime = 3;

    public AoeTemplateMolotovExplosion()
    {
    }

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.Igniter_Molotov);
        effects.Add(Aoe.Effect.ZoneFireDamage_Molotov);
        effects.Add(Aoe.Effect.Visual_FireZoneMedium);
    }

    public Vector2 GetHalfSize()
    {
        // Half size comes from the molotov creature: AoeRadius for x and AoeHalfRadiusZ for z.
        var creature = UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.item_molotov);
        return new Vector2(creature.AoeRadius, creature.AoeHalfRadiusZ);
    }

    public System.TimeSpan GetLifeTime()
    {
        return System.TimeSpan.FromSeconds(BurningTime);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.MolotovExplosion;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
