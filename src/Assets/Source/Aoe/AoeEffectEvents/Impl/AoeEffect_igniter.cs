/*
 * Starts repeated fire damage on each unit the first time it appears in the area. The interval and
 * damage come from the effect options, defaulting to one second and 1.
 */
using Constants;

public class AoeEffect_igniter : AoeEffectEvents
{
    private CreatureTemplate.CreatureType creature;

    public AoeEffect_igniter(CreatureTemplate.CreatureType creature)
    {
        this.creature = creature;
    }

    protected override void OnTargetAppeared(AoeObject aoe, ICommonBehaviour unit, bool firstTime)
    {
        base.OnTargetAppeared(aoe, unit, firstTime);

        // A unit's later appearances do not stack another burn.
        if (!firstTime)
        {
            return;
        }

        Options.TryGetOption(Aoe.EffectOption.Interval, out System.TimeSpan interval, defaultValue: System.TimeSpan.FromSeconds(1));
        Options.TryGetOption(Aoe.EffectOption.Damage, out int damage, 1);

        // The call passes no employer, and the constructor's creature type as the inflammable
        // material.
        GameController.Instance.FireManager.MakeRepeatDamage(unit, interval, damage, employer: null, inflammableMaterialType: creature);
    }
}
