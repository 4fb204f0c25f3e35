/*
 * During a PVP battle, may drop a loot item each time a right-team unit takes fatal damage. Drops
 * are capped by the league's maximum item count and gated by the league's percentage chance. The
 * constructor subscribes to fatal-damage and battle-end events. OnBattleEnded removes both
 * handlers, while Dispose removes only the fatal-damage handler.
 */
using System.Linq;
using Core;
using Core.Fx;
using Core.Messages;
using Core.Pools;
using UnityEngine;

public class PVPInBattleItemsController
{
    private readonly bool canTakeReward;

    public PVPInBattleItemsController(int currentLeague, bool canTakeReward)
    {
        this.canTakeReward = canTakeReward;

        Events.Instance.UnitReceivedFatalDamage += OnUnitReceivedFatalDamage;
        GameController.Instance.BattleEnded += OnBattleEnded;

        this.currentLeague = currentLeague;
        // League limits are read once, so later changes to PVPRewards do not affect this battle.
        currentLeagueMaxItems = PVPRewards.Instance.GetMaxItemsNumber(currentLeague);
        currentLeagueChance = PVPRewards.Instance.GetChance(currentLeague);
    }

    private void OnBattleEnded()
    {
        Events.Instance.UnitReceivedFatalDamage -= OnUnitReceivedFatalDamage;
        GameController.Instance.BattleEnded -= OnBattleEnded;
    }

    private int currentLeague = 0;
    private int currentLeagueMaxItems = 0;
    private int currentLeagueChance = 0;
    private int gotItemsNumber = 0;

    private void OnUnitReceivedFatalDamage(CommonUnitBehaviour unit)
    {
        if (!canTakeReward)
            return;

        if (unit.Team != UnitTeam.Right)
            return;

        if (gotItemsNumber >= currentLeagueMaxItems)
            return;

        // Random.Range(0, 100) gives 0 to 99, and an item drops when the roll is at most the
        // chance. With chance 30, rolls 0 to 30 drop, which is 31 of 100. Chance 0 still drops on
        // a roll of 0.
        if (currentLeagueChance < Random.Range(0, 100))
            return;

        var reward = PVPRewards.Instance.GetReward(PVPRewards.RewardType.InBattleReward, currentLeague);
        reward.Resolve(DropManager.RandomSeed.Common);

        var fxItem = Object.Instantiate(GameController.Instance.BattleEffects.FxLootItem);
        var position = unit.XYZ;
        // Integer Random.Range excludes the upper bound, so the offsets are -20 to 20 on x and -45
        // to 45 on z.
        position.x += Random.Range(-20, 21);
        position.z += Random.Range(-45, 46);
        fxItem.transform.position = position;
        fxItem.Init(reward.ItemsList.First(), 1, 2f, true);

        ++gotItemsNumber;
        // Records the current enemy's user ID in the manager's UsersWithDroppedItems.
        PVPManager.Instance.UsersWithDroppedItems.Add(GameController.Settings.PVPSettings.CurrentEnemy.UserId);
    }

    public void Dispose()
    {
        Events.Instance.UnitReceivedFatalDamage -= OnUnitReceivedFatalDamage;
    }
}
