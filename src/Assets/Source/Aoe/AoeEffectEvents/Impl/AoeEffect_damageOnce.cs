/*
 * Deals one hit, on the area's first target update only, to each living unit inside it whose type
 * isn't ignored. The damage amount and type (explosion unless set) come from the effect options,
 * and the damage is credited to the dealer unit type. Each hit pushes away from the area's centre.
 */
using System.Linq;
using Constants;

public class AoeEffect_damageOnce : AoeEffectEvents
{
    private CreatureTemplate.CreatureType dealer;

    public AoeEffect_damageOnce(CreatureTemplate.CreatureType dealer)
    {
        this.dealer = dealer;
    }

    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime)
    {
        base.OnTargetsUpdated(aoe, firstTime);

        if (!firstTime)
            return;

        Options.TryGetOption(Aoe.EffectOption.Damage, out int damage, 0);
        Options.TryGetOption(Aoe.EffectOption.DamageType, out DamageType damageType, DamageType.Explosion);
        Options.TryGetOption(Aoe.EffectOption.IgnoringTypes, out UnitType[] ignoringTypes, new UnitType[0], mustHave: false);

        float centerX = aoe.transform.position.x;
        // ToList takes a snapshot, so hits that change the target set during the loop don't
        // disturb it.
        foreach (var unit in aoe.TargetsInArea.Where(u => !ignoringTypes.Contains(u.Type)).ToList())
        {
            if (unit.IsDead)
                continue;

            // Units at or right of the centre are pushed right, others left.
            int direction = unit.XYZ.x >= centerX ? 1 : -1;
            AttackManager.DoAttack(null, unit, damage, damageType, direction, o => o[AttackOption.DealerUnitId] = dealer);
        }
    }
}
