/*
 * A builder zombie that charges at boosted speed with doubled, always-critical melee damage until
 * it finds a melee target. It then strikes once, damages itself and plays a special clip, after
 * which its saved stats are restored. The main coroutine is started by hand after the boost, so
 * the charge runs in CoBeforeMainLoop. Any positive melee hit during the charge cancels the
 * strike, although the special clip and the restore still follow.
 */
using System.Collections;
using UnityEngine;

public class BuilderRunBehaviour : ZombieBehaviour
{
    UnitState defaultState;

    bool stopRunningByDamage;

    protected override void CustomZombieInit()
    {
        //отключаем автозапуск главной корутины
        DenyStartMainCoroutineOnInit = true;

        base.CustomZombieInit();

        ClipMove = ClipData.HashMove2;

        // Stats are saved before the boost so RestoreAfterSpecial can undo it.
        defaultState = new UnitState();
        defaultState.Save(this);

        Creature.Aggression = 100;
        Creature.Agility = 100;
        Creature.Speed.SetCustomSpeed(CreatureSpeed.MoveSpeedVisualToBattle(BattleParams.Instance.BuilderRunSpecialSpeed));
        // Damage is doubled and crit chance set to 1, so the single strike is always critical.
        Creature.MeleeDamage.Value *= 2;
        Creature.MeleeDamage.CritChance = 1f;
        Targeter.MeleeZoneX = 1f;

        HaveResistForFreezeDebuff = true;

        StartCoroutine(CoMain());
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options)
    {
        // Only positive melee damage interrupts the charge; other damage types and zero hits do
        // not.
        if (damage > 0 && dmgType == DamageType.Melee)
        {
            stopRunningByDamage = true;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    protected override IEnumerator CoBeforeMainLoop()
    {
        yield return base.CoBeforeMainLoop();
        
        // Cleared here, so hits taken before the charge starts do not cancel it.
        stopRunningByDamage = false;

        while (!IsDead && !stopRunningByDamage)
        {
            var meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            if (meleeTarget != null)
            {
                SetTarget(meleeTarget);
                break;
            }

            // The walk step is also cut short at its next yield once the flag is set.
            IEnumerator action = CoWalk();
            while (action.MoveNext() && !stopRunningByDamage) yield return action.Current;
            
            if (IsAwayFromBattlefield())
            {
                Destroy();
                yield break;
            }
        }

        if (IsDead)
            yield break;

        // The strike happens only when the charge ended at a target, not when damage stopped it.
        if (!stopRunningByDamage)
        {
            // нанести урон
            SpawnBlood();
            Attack(true);
            //урон по себе
            AttackManager.DoAttack(
                this, this,
                BattleParams.Instance.BuilderRunSelfDamage,
                DamageType.Melee, -Targeter.MoveDirectionX);
        }

        if (IsDead)
            yield break;
        // The special clip plays whether or not the strike happened.
        yield return CoPlayClipOnce(ClipData.HashMeleeSpecial, null);

        if (IsDead) yield break;
        RestoreAfterSpecial();
    }

    void SpawnBlood()
    {
        var bloodSprayShift = new Vector3(Targeter.MoveDirectionX * 30, 0f, 0f);
        var bloodSprayPos = XYZ + bloodSprayShift;
        GameController.Instance.Explosions.SpawnSmallDeathExploson(bloodSprayPos);
    }

    private void RestoreAfterSpecial()
    {
        ClipMove = ClipData.HashMove;
        // Restores the stats saved at init, undoing the speed, aggression, agility and damage
        // boosts.
        defaultState.Restore(this);
    }
}
