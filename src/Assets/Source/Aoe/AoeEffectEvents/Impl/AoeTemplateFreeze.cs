/*
 * Supplies the freeze template. It sets the visual lifetime and fade in the template options, then
 * adds a snow road visual, the nitrogen freeze effect and a snow visual. It tracks units and takes
 * its area size from the nitrogen creature.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateFreeze : IHardcodedTemplateLoader
{
    /// <summary>
    /// These public constants feed the visual lifetime and fade options written in AddEffects.
    /// </summary>
    public const float FreezeLifeSeconds = 6;
    public const float FreezeFadeSeconds = 3;

    public AoeTemplateFreeze()
    {
    }

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        // Unlike the other loaders here, this one writes template options as well as adding
        // effects.
        templateOptions[Aoe.TemplateOption.VisualLifeTime] = System.TimeSpan.FromSeconds(FreezeLifeSeconds);
        templateOptions[Aoe.TemplateOption.VisualFadeTime] = System.TimeSpan.FromSeconds(FreezeFadeSeconds);
        effects.Add(Aoe.Effect.Visual_SnowRoad);
        effects.Add(Aoe.Effect.Freeze_Nitrogen);
        effects.Add(Aoe.Effect.Visual_Snow);
    }

    public Vector2 GetHalfSize()
    {
        // Half size comes from the nitrogen creature: AoeRadius for x and AoeHalfRadiusZ for z.
        var creature = UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.item_nitrogen);
        return new Vector2(creature.AoeRadius, creature.AoeHalfRadiusZ);
    }

    public System.TimeSpan GetLifeTime()
    {
        // Nine seconds equals FreezeLifeSeconds plus FreezeFadeSeconds (6 + 3).
        return System.TimeSpan.FromSeconds(9);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.Freeze;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
