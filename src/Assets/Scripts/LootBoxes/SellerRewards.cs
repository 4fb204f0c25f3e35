/*
 * Picks three seller rewards by drawing three entries without replacement from a copy of the
 * configured types, leaving the stored list intact between calls. Items and car parts are drawn
 * with the ones already chosen passed along, stamina is a random drop, and packs and badges take
 * their coin cost from SellerManager. Fewer than three configured types throws before anything is
 * drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SellerRewards
{
    /// <summary>
    /// Types a seller may be configured with; IsRewardTypeAllowed checks this list, not the one
    /// given to the constructor.
    /// </summary>
    private static readonly List<ChestPlace.ChestType> AllowedRewards = new List<ChestPlace.ChestType>
    {
        ChestPlace.ChestType.Items,
        ChestPlace.ChestType.CarPart,
        ChestPlace.ChestType.Stamina,
        ChestPlace.ChestType.Pack
    };

    private List<ChestPlace.ChestType> availableRewards;

    public SellerRewards(List<ChestPlace.ChestType> availableRewards)
    {
        this.availableRewards = availableRewards;
    }

    public static bool IsRewardTypeAllowed(ChestPlace.ChestType type)
    {
        return AllowedRewards.Contains(type);
    }

    public List<Reward> GenerateRewards()
    {
        List<Reward> rewards = new List<Reward>(3);

        // Three draws without replacement need at least three entries; duplicate entries count
        // separately and can yield the same type twice.
        if (availableRewards.Count < 3)
        {
            string error = string.Format("Haven't enough items for generate seller reward. Need: {0}; Have {1}", 3, availableRewards.Count);
            throw new Exception(error);
        }

        List<ChestPlace.ChestType> localAvailableRewards = new List<ChestPlace.ChestType>(availableRewards);

        for (int i = 0; i < 3; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, localAvailableRewards.Count);
            ChestPlace.ChestType randomRewardType = localAvailableRewards[randomIndex];
            // Removing the drawn entry keeps later draws from repeating it, so from [Items,
            // CarPart, Stamina, Pack] three draws give three distinct types.
            localAvailableRewards.RemoveAt(randomIndex);

            Reward reward;

            switch (randomRewardType)
            {
                case ChestPlace.ChestType.Items:
                    // Reads from the rewards list, so it holds only the items chosen in earlier
                    // iterations, not the one being built.
                    IEnumerable<CollectableItem> anotherItemsRewards = rewards.Where(r => r.RewardType == ChestPlace.ChestType.Items).Select(r => r.Item);
                    reward = new Reward(ItemStorage.Instance.GetRandomItem(anotherItemsRewards, false));
                    break;
                case ChestPlace.ChestType.CarPart:
                    IEnumerable<CarPartsManager.CarPartInfo> anotherPartsRewards = rewards.Where(r => r.RewardType == ChestPlace.ChestType.CarPart).Select(r => r.CarPart);
                    CarPartId partId = CarPartsManager.Instance.GetRandomDetail(anotherPartsRewards);
                    reward = new Reward(CarPartsManager.Instance.GetCarPartInfo(partId, true));
                    break;
                case ChestPlace.ChestType.Stamina:
                    StaminaManager.StaminaDrop dropInfo = StaminaManager.Instance.GetRandomStaminaDrop();
                    reward = new Reward(dropInfo);
                    break;
                case ChestPlace.ChestType.Pack:
                    reward = new Reward(new Reward.PackRewardInfo("shop_box1", 1, SellerManager.Instance.PackCoinsCost));
                    break;
                case ChestPlace.ChestType.Badges:
                    reward = new Reward(new Reward.CurrencyRewardInfo(InGameCurrencies.Badges, 1, SellerManager.Instance.BadgesCoinsCost));
                    break;
                default:
                    throw new InvalidOperationException(randomRewardType.ToString());
            }

            rewards.Add(reward);
        }

        return rewards;
    }
}
