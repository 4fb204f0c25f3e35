/*
 * Supplies the simple dust template. It holds a single dust explosion visual with zero half size,
 * a one-second lifetime and no unit tracking.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateSimpleDust : IHardcodedTemplateLoader
{
    public AoeTemplateSimpleDust()
    {
    }

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.Visual_DustExplosion);
    }

    public Vector2 GetHalfSize()
    {
        // Both half extents are zero.
        return Vector2.zero;
    }

    public System.TimeSpan GetLifeTime()
    {
        return System.TimeSpan.FromSeconds(1.0f);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.SimpleDust;
    }

    public bool IsTrakingUnits()
    {
        return false;
    }
}
