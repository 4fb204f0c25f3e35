/*
 * Supplies the grenader grenade explosion template. It adds one-time damage and three visual
 * effects with no fire effects, over a fixed area, lasts eight seconds and tracks units.
 */
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class AoeTemplateGrenaderGrenadeExplosion : IHardcodedTemplateLoader
{
    public AoeTemplateGrenaderGrenadeExplosion()
    {
    }

    public void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions)
    {
        effects.Add(Aoe.Effect.DamageOnce_GrenaderGrenade);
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
        return Aoe.Template.GrenaderGrenadeExplosion;
    }

    public bool IsTrakingUnits()
    {
        return true;
    }
}
