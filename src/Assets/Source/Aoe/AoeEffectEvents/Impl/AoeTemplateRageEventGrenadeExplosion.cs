/*
 * Supplies the rage event grenade explosion template. It adds one-time damage and three visual
 * effects over a fixed area, lasts eight seconds and tracks units.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateRageEventGrenadeExplosion : IHardcodedTemplateLoader
{
    public AoeTemplateRageEventGrenadeExplosion()
    {
    }

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.DamageOnce_EventGrenade);
        effects.Add(Aoe.Effect.Visual_SmallExplosionAnimation);
        effects.Add(Aoe.Effect.Visual_DustExplosion);
        effects.Add(Aoe.Effect.Visual_RoadCrack);
    }

    public Vector2 GetHalfSize()
    {
        // Fixed half extents of 25 along x and 17 along z give a full area of 50 by 34.
        return new Vector2(25, 17);
    }

    public System.TimeSpan GetLifeTime()
    {
        return System.TimeSpan.FromSeconds(8);
    }

    public Aoe.Template GetTemplate()
    {
        return Aoe.Template.RageEventGrenadeExplosion;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
