/*
 * Builds the five rewards of a cargo pack: four types drawn by weight from the cargo's weights, a
 * rare-item guarantee, then one common fuel drop, returned in shuffled order. Buff and paint
 * weights are zeroed when the buff feature is off or no paint can be reserved. EnsureRareItem must
 * run while the list holds exactly the four drawn rewards, before the fuel reward is appended, so
 * the fuel reward is never replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PackRewards
{
    /// <summary>
    /// Types a pack may be configured with; IsRewardTypeAllowed checks this list only, while
    /// GenerateRewards draws from the cargo weights themselves.
    /// </summary>
    private static readonly List<ChestPlace.ChestType> AllowedRewards = new List<ChestPlace.ChestType>(5)
    {
        ChestPlace.ChestType.Items,
        ChestPlace.ChestType.CarPart,
        ChestPlace.ChestType.Paint,
        ChestPlace.ChestType.Buff,
        ChestPlace.ChestType.Stamina
    };

    private Shop.CargoInfo cargoInfo;

    public PackRewards(Shop.CargoInfo cargoInfo)
    {
        this.cargoInfo = cargoInfo;
    }

    public static bool IsRewardTypeAllowed(ChestPlace.ChestType type)
    {
        return AllowedRewards.Contains(type);
    }

    public List<Reward> GenerateRewards()
    {
        List<Reward> rewards = new List<Reward>(5);
        // A copy of the cargo weights, so zeroing a weight here affects only this generation;
        // assigning through the indexer adds the key with weight 0 if the cargo had none.
        SortedList<ChestPlace.ChestType, int> typesWeight = new SortedList<ChestPlace.ChestType, int>(cargoInfo.Weights);

        if (!BuffManager.Instance.IsFeatureAvailable)
        {
            typesWeight[ChestPlace.ChestType.Buff] = 0;
        }

        if (!PaintManager.Instance.CanReservePaint())
        {
            typesWeight[ChestPlace.ChestType.Paint] = 0;
        }

        for (int i = 0; i < 4; i++)
        {
            // The draw gets the entry count and index-based accessors for keys and weights, so a
            // weight zeroed inside the loop changes later draws.
            ChestPlace.ChestType rewardType = DropManager.GenerateDrop(typesWeight.Count, index => typesWeight.Keys[index], index => typesWeight.Values[index]);
            Reward reward;

            switch (rewardType)
            {
                case ChestPlace.ChestType.Buff:
                    BuffManager.Type buffType = BuffManager.Instance.GetRandomBuffType();
                    reward = new Reward(BuffManager.Instance.GetBuffInfo(buffType));
                    break;
                case ChestPlace.ChestType.CarPart:
                    CarPartId partId = CarPartsManager.Instance.GetRandomDetail(null);
                    reward = new Reward(CarPartsManager.Instance.GetCarPartInfo(partId, true));
                    break;
                case ChestPlace.ChestType.Paint:
                    // Each paint reward reserves one paint at once while its concrete paint stays
                    // none, to be set once later through Reward.Paint; when reserving is no longer
                    // possible, later draws stop picking paint.
                    PaintManager.Instance.TryReserveToUnlock(1);

                    if (!PaintManager.Instance.CanReservePaint())
                    {
                        typesWeight[ChestPlace.ChestType.Paint] = 0;
                    }

                    reward = new Reward(PaintManager.Paint.none);
                    break;
                case ChestPlace.ChestType.Items:
                    reward = new Reward(ItemStorage.Instance.GetRandomItem(null, false));

                    break;
                case ChestPlace.ChestType.Badges:
                    reward = GetBadgeReward();
                    break;
                default:
                    throw new InvalidOperationException(rewardType.ToString());
            }

            rewards.Add(reward);
        }

        EnsureRareItem(rewards);
        rewards.Add(GetFuelReward());
        // Sorting on a random key per reward shuffles the list, so the fuel and rare-item rewards
        // land in random slots.
        return rewards.OrderBy(r => UnityEngine.Random.Range(0, int.MaxValue)).ToList();
    }

    private Reward GetBadgeReward()
    {
        // The config value is read as a min-max pair split on '-', e.g. "2-5"; the upper bound
        // gets +1 because integer Random.Range excludes its maximum, giving 2 to 5 inclusive.
        int[] lootBadgesBoxCount = Array.ConvertAll(
            WebConfigParams.Instance.MilitaryPackBadgesCount.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries),
            int.Parse);

        int count = UnityEngine.Random.Range(lootBadgesBoxCount[0], lootBadgesBoxCount[1] + 1);
        return new Reward(new Reward.CurrencyRewardInfo(InGameCurrencies.Badges, count, 1));
    }

    private Reward GetFuelReward()
    {
        StaminaManager.StaminaDrop dropInfo = StaminaManager.Instance.GetStaminaDrop(StaminaManager.StaminaDropType.Common);
        return new Reward(dropInfo);
    }

    private void EnsureRareItem(List<Reward> rewards)
    {
        if (rewards.Count != 4)
        {
            throw new Exception(string.Format("Rewards count is not {0}", 5));
        }

        bool hasRareItem = rewards.Any(r => r.RewardType == ChestPlace.ChestType.Items && r.Item.Type == ItemType.RareItem);

        if (hasRareItem)
        {
            return;
        }

        Reward rewardToReplace;
        List<Reward> ableToReplace = rewards.Where(r => r.RewardType == ChestPlace.ChestType.Items).ToList();

        // The slot to replace is picked among item rewards if there are any, otherwise among all
        // four, so a buff, car part or paint can be replaced.
        if (ableToReplace.Count == 0)
        {
            rewardToReplace = rewards[UnityEngine.Random.Range(0, rewards.Count)];
        }
        else if (ableToReplace.Count == 1)
        {
            rewardToReplace = ableToReplace[0];
        }
        else
        {
            rewardToReplace = ableToReplace[UnityEngine.Random.Range(0, ableToReplace.Count)];
        }

        Reward newReward = new Reward(ItemStorage.Instance.GetRandomItem(null, true));
        ReplaceReward(rewards, rewardToReplace, newReward);
    }

    private void ReplaceReward(List<Reward> rewards, Reward oldReward, Reward newReward)
    {
        // Reward does not override equality here, so IndexOf finds this exact instance, which was
        // taken from the same list.
        int index = rewards.IndexOf(oldReward);

        // A replaced paint reward gives back the one paint it reserved, keeping reservations in
        // step with the paint rewards handed out.
        if (oldReward.RewardType == ChestPlace.ChestType.Paint)
        {
            PaintManager.Instance.CancelReserve(1);
        }

        Debug.LogFormat("Replaced reward type {0} with {1}", oldReward.RewardType, newReward.RewardType);
        rewards[index] = newReward;
    }
}
