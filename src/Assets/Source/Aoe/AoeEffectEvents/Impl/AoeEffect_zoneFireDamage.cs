/*
 * Registers its area with the battle's fire zone tracker for its whole life. On each target update
 * after the first, it deals the configured fire damage to every living unit in the area except
 * bases, pushing each one away from the centre.
 */
using System.Linq;
using Constants;

public class AoeEffect_zoneFireDamage : AoeEffectEvents
{
    public AoeEffect_zoneFireDamage()
    {
    }

    protected override void OnInit(AoeObject aoe)
    {
        base.OnInit(aoe);

        GameController.Instance.FireZonesTracker.Track(aoe);
    }

    protected override void OnDestroy(AoeObject aoe)
    {
        base.OnDestroy(aoe);

        // At teardown no GameController may remain, and then there is nothing to untrack from.
        if (GameController.Instance != null)
        {
            GameController.Instance.FireZonesTracker.Untrack(aoe);
        }
    }

    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime)
    {
        base.OnTargetsUpdated(aoe, firstTime);

        // The first update only records targets; damage starts from the next one.
        if (firstTime)
            return;

        Options.TryGetOption(Aoe.EffectOption.Damage, out int damage, 0);

        float centerX = aoe.transform.position.x;
        foreach (var unit in aoe.TargetsInArea.Where(u => u.Type != UnitType.Base).ToList())
        {
            if (unit.IsDead)
                continue;

            int direction = unit.XYZ.x >= centerX ? 1 : -1;
            AttackManager.DoAttack(null, unit, damage, DamageType.Fire, direction);
        }
    }
}
