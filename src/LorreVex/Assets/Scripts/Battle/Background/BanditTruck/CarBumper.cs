// A car's bumper hitting a unit: the damage that kills it through its shield.
public static class CarBumper
{
    public static int GetDamageForTarget(CommonBehaviour target)
    {
        var healthPoints = target.Creature.HealthPoints;
        return healthPoints.Current + healthPoints.ShieldCurrent;
    }

    public static void KillByBumper(CommonBehaviour target)
    {
        AttackManager.DoAttack(null, target, GetDamageForTarget(target), DamageType.Melee, 1, c => {
            c[AttackOption.Critical] = true;
            c[AttackOption.DamagePastShield] = true;
        });
    }
}
