/*
 * Supplies the necromancer zone template. It adds only the necromancer spawner effect over a fixed
 * area, with zero lifetime and no unit tracking.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateNecromancerZone : IHardcodedTemplateLoader
{
    /// <summary>
    /// These half extents give a full area of 70 along x and 50 along z.
    /// </summary>
    private const float AoeHalfX = 35;
    private const float AoeHalfZ = 25;

    public AoeTemplateNecromancerZone()
    {
    }

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.Spawner_Necromancer);
    }

    public Vector2 GetHalfSize()
    {
        return new Vector2(AoeHalfX, AoeHalfZ);
    }

    public System.TimeSpan GetLifeTime()
    {
        return System.TimeSpan.Zero;
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.NecromancerZone;
    }

    public bool IsTrakingUnits()
    {
        return false;
    }
}
