/*
 * Freezes the units inside an area effect on its first target update, and posts an achievement
 * when that pass freezes at least three zombies. The freeze strength is the Damage upgrade value
 * of the creature type passed to the constructor.
 */
using Constants;

public class AoeEffect_freeze : AoeEffectEvents
{
    private CreatureTemplate.CreatureType creatureType;

    public AoeEffect_freeze(CreatureTemplate.CreatureType creatureType)
    {
        this.creatureType = creatureType;
    }

    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime)
    {
        base.OnTargetsUpdated(aoe, firstTime);

        // Later target updates return here, so units that enter afterwards are not frozen by this
        // effect.
        if (!firstTime)
            return;

        int zombieCount = 0;
        foreach (var commonBehaviour in aoe.TargetsInArea)
        {
            var result = GameController.Instance.FreezeManager.AddZoneFreeze(commonBehaviour, BattleItemUpgradeManager.Instance.GetParameterValue(creatureType, BattleItemUpgradeManager.UpgradeType.Damage));
            if (result == FreezeManager.FreezeResult.Frozen)
            {
                if (UnitsManager.IsZombie(commonBehaviour.CreatureType))
                {
                    zombieCount++;
                }                
            }
        }

        // Only units whose freeze result was Frozen and that are zombies count toward this
        // threshold.
        if (zombieCount >= 3)
        {
            AchievementService.Instance.Post(Achievement.Freeze3Zombies);
        }
    }
}
