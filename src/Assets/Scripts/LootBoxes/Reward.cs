/*
 * A single loot reward tagged by RewardType, with the one payload matching the constructor used
 * and the other payloads left at their defaults. Rewards come from the generators, from a quest
 * reward via FromQuestReward, or from a saved string via Parse; SaveToString writes the
 * space-separated form Parse reads back. The nested info classes carry key, count and cost for
 * packs and currencies, and a currency info decides whether it is tagged Badges or Coins.
 */
using System;
using System.Linq;
using UnityEngine;

public class Reward
{
    /// <summary>
    /// Stays none unless the Paint constructor or the one-time Paint setter changes it.
    /// </summary>
    private PaintManager.Paint paint = PaintManager.Paint.none;

    public Reward(CollectableItem item)
    {
        RewardType = ChestPlace.ChestType.Items;
        Item = item;
    }

    public Reward(CarPartsManager.CarPartInfo carPart)
    {
        RewardType = ChestPlace.ChestType.CarPart;
        CarPart = carPart;
    }

    public Reward(StaminaManager.StaminaDrop staminaDrop)
    {
        RewardType = ChestPlace.ChestType.Stamina;
        StaminaDrop = staminaDrop;
    }

    public Reward(PaintManager.Paint paint)
    {
        RewardType = ChestPlace.ChestType.Paint;
        this.paint = paint;
    }

    public Reward(BuffInfo buff)
    {
        RewardType = ChestPlace.ChestType.Buff;
        Buff = buff;
    }

    public Reward(PackRewardInfo packInfo)
    {
        RewardType = ChestPlace.ChestType.Pack;
        Pack = packInfo;
    }

    /// <summary>
    /// The tag comes from the currency info, so a currency reward is Badges or Coins depending on
    /// its key.
    /// </summary>
    public Reward(CurrencyRewardInfo currencyInfo)
    {
        RewardType = currencyInfo.RewardType;
        Currency = currencyInfo;
    }

    public ChestPlace.ChestType RewardType { get; private set; }
    public CollectableItem Item { get; private set; }
    public CarPartsManager.CarPartInfo CarPart { get; private set; }
    public StaminaManager.StaminaDrop StaminaDrop { get; private set; }
    public BuffInfo Buff { get; private set; }
    public PackRewardInfo Pack { get; private set; }
    public CurrencyRewardInfo Currency { get; private set; }

    /// <summary>
    /// Set-once: only a change from none to a real paint is accepted, so a paint reward created
    /// with none, as PackRewards does, can get its concrete paint one time; a second assignment or
    /// assigning none throws.
    /// </summary>
    public PaintManager.Paint Paint
    {
        get
        {
            return paint;
        }
        set
        {
            if (paint != PaintManager.Paint.none || value == PaintManager.Paint.none)
            {
                throw new InvalidOperationException(
                    string.Format("Can not change paint from {0} to {1}", paint, value));
            }

            paint = value;
        }
    }

    // The one reward that a loot chest's QuestReward holds, as the chest views show it.
    public static Reward FromQuestReward(QuestReward reward)
    {
        // Checks run in this order and the first kind present wins, so a quest reward holding
        // several kinds yields only one; paints count by presence, the others by a positive value.
        if (reward.Items.Any(p => p.Value > 0))
            return new Reward(reward.ItemsList.First());
        if (reward.CarParts.Any(p => p.Value > 0))
            return new Reward(CarPartsManager.Instance.GetCarPartInfo(reward.CarPartsList.First(), true));
        if (reward.Paints.Count > 0)
            return new Reward(reward.Paints.First());
        if (reward.Buffs.Any(p => p.Value > 0))
            return new Reward(BuffManager.Instance.GetBuffInfo(reward.BuffList.First()));
        if (reward.Packs.Any(p => p.Value > 0))
        {
            var pack = reward.Packs.First(p => p.Value > 0);
            // The pack keeps the enum key as a string and its count, with cost 0.
            return new Reward(new PackRewardInfo(pack.Key.ToString(), pack.Value, 0));
        }
        if (reward.CurrencyAmount > 0)
            return new Reward(new CurrencyRewardInfo(reward.CurrencyType, reward.CurrencyAmount, 0));

        // Fallback: the rare drop serves as a template when the quest stamina reaches its count,
        // otherwise the common drop, and the new drop keeps the template's type, weight, rarity,
        // cost and key but takes the quest stamina as count. With a rare count of 10, stamina 12
        // gives the rare template with count 12, and 6 gives the common one with count 6.
        StaminaManager.StaminaDrop rare = StaminaManager.Instance.GetStaminaDrop(StaminaManager.StaminaDropType.Rare);
        StaminaManager.StaminaDrop drop = reward.Stamina >= rare.Count ? rare : StaminaManager.Instance.GetStaminaDrop(StaminaManager.StaminaDropType.Common);
        return new Reward(new StaminaManager.StaminaDrop(drop.DropType, reward.Stamina, drop.Weight, drop.IsRare, drop.Cost, drop.LocalizationKey));
    }

    public static Reward Parse(string s)
    {
        // Expects the SaveToString format: the type name, then one payload token, or key, count
        // and cost for Pack and Badges; fewer tokens make the indexing below throw.
        string[] tokens = s.Split(' ');
        ChestPlace.ChestType type;

        try
        {
            // The type name is matched ignoring case, and a failed match is rethrown with the
            // token in the message.
            type = (ChestPlace.ChestType)Enum.Parse(typeof(ChestPlace.ChestType), tokens[0], true);
        }
        catch (ArgumentException)
        {
            throw new ArgumentException("Failed to parse ChestPlace.ChestType: " + tokens[0]);
        }

        switch (type)
        {
            case ChestPlace.ChestType.Items:
                return new Reward(ItemStorage.Instance.GetAbstractItem(tokens[1], true));
            case ChestPlace.ChestType.CarPart:
                {
                    CarPartId partId;

                    if (!CarPartsManager.ParsePart(tokens[1], out partId, true))
                    {
                        throw new ArgumentException("Failed to parse CarPart: " + tokens[1]);
                    }

                    return new Reward(CarPartsManager.Instance.GetCarPartInfo(partId, true));
                }
            case ChestPlace.ChestType.Stamina:
                {
                    StaminaManager.StaminaDropType staminaDropType;

                    if (!StaminaManager.ParseStamina(tokens[1], out staminaDropType, false))
                    {
                        throw new ArgumentException("Failed to parse stamina: " + tokens[1]);
                    }

                    return new Reward(StaminaManager.Instance.GetStaminaDrop(staminaDropType));
                }
            case ChestPlace.ChestType.Paint:
                {
                    PaintManager.Paint paint;

                    if (!PaintManager.ParsePaint(tokens[1], out paint))
                    {
                        throw new ArgumentException("Failed to parse paint: " + tokens[1]);
                    }

                    return new Reward(paint);
                }
            case ChestPlace.ChestType.Buff:
                {
                    BuffManager.Type buff;

                    if (!BuffManager.ParseBuff(tokens[1], out buff, false))
                    {
                        throw new ArgumentException("Failed to parse buff: " + tokens[1]);
                    }

                    return new Reward(BuffManager.Instance.GetBuffInfo(buff));
                }
            case ChestPlace.ChestType.Pack:
                return new Reward(new PackRewardInfo(tokens[1], tokens[2], tokens[3]));
            case ChestPlace.ChestType.Badges:
                return new Reward(new CurrencyRewardInfo(tokens[1], tokens[2], tokens[3]));
            default:
                throw new ArgumentException("Unexpected ChestPlace.ChestType: " + type);
        }
    }

    public string SaveToString()
    {
        string t = RewardType.ToString() + ' ';

        // Handles the same types as Parse; Coins and any other type throw.
        switch (RewardType)
        {
            case ChestPlace.ChestType.Items:
                // Items, car parts and stamina are saved by id or drop type only, so Parse
                // rebuilds a stamina drop from its type's current values rather than any custom
                // count.
                return t + Item.Id;
            case ChestPlace.ChestType.CarPart:
                return t + CarPart.Id;
            case ChestPlace.ChestType.Stamina:
                return t + StaminaDrop.DropType;
            case ChestPlace.ChestType.Paint:
                return t + Paint;
            case ChestPlace.ChestType.Buff:
                return t + Buff.BuffType;
            case ChestPlace.ChestType.Pack:
                // Pack and currency infos print as key, count and cost, the three tokens Parse
                // passes back to their string constructors.
                return t + Pack.ToString();
            case ChestPlace.ChestType.Badges:
                return t + Currency.ToString();
            default:
                throw new ArgumentException("Unexpected ChestPlace.ChestType: " + RewardType);
        }
    }

    /// <summary>
    /// Shared key, count and cost of pack and currency rewards; count and cost are set only by the
    /// constructor or ParseCountAndCost.
    /// </summary>
    public abstract class RewardCommonInfo<T>
    {
        public RewardCommonInfo(T rewardKey, int rewardCount, int rewardCost)
        {
            Key = rewardKey;
            Count = rewardCount;
            Cost = rewardCost;
        }

        /// <summary>
        /// Lets subclasses set their key themselves and then fill count and cost from string
        /// tokens.
        /// </summary>
        protected RewardCommonInfo()
        {
        }

        public T Key { get; protected set; }
        public int Count { get; private set; }
        public int Cost { get; private set; }

        protected void ParseCountAndCost(string countToken, string costToken)
        {
            int count;
            int cost;

            // Both tokens must parse as integers or neither value is set and construction throws;
            // e.g. "3" and "x" fails with both tokens in the message.
            if (int.TryParse(countToken, out count) && int.TryParse(costToken, out cost))
            {
                Count = count;
                Cost = cost;
            }
            else
            {
                throw new Exception("Failed to parse count or cost for reward: " + GetType() + " " + countToken + " " + costToken);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Key, Count, Cost);
        }
    }

    public class PackRewardInfo : RewardCommonInfo<string>
    {
        public PackRewardInfo(string rewardKey, int rewardCount, int rewardCost) : base(rewardKey, rewardCount, rewardCost)
        {
        }

        public PackRewardInfo(string tokenKey, string tokenCount, string tokenCost)
        {
            Key = tokenKey;
            ParseCountAndCost(tokenCount, tokenCost);
        }
    }

    /// <summary>
    /// Both constructors derive RewardType from the key, so an info for any currency other than
    /// Badges or Coins throws on creation.
    /// </summary>
    public class CurrencyRewardInfo : RewardCommonInfo<InGameCurrencies>
    {
        public CurrencyRewardInfo(InGameCurrencies rewardKey, int rewardCount, int rewardCost) : base(rewardKey, rewardCount, rewardCost)
        {
            SetRewardType();
        }

        public CurrencyRewardInfo(string tokenKey, string tokenCount, string tokenCost)
        {
            // Unlike the type token in Reward.Parse, the currency name is matched
            // case-sensitively.
            Key = ParseKey(tokenKey);
            ParseCountAndCost(tokenCount, tokenCost);
            SetRewardType();
        }

        public ChestPlace.ChestType RewardType { get; private set; }

        private void SetRewardType()
        {
            switch (Key)
            {
                case InGameCurrencies.Badges:
                    RewardType = ChestPlace.ChestType.Badges;
                    break;
                case InGameCurrencies.Coins:
                    RewardType = ChestPlace.ChestType.Coins;
                    break;
                default:
                    throw new Exception("Unexpected reward key for currency: " + Key);
            }
        }

        private InGameCurrencies ParseKey(string token)
        {
            try
            {
                return (InGameCurrencies)Enum.Parse(typeof(InGameCurrencies), token);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException("Failed to parse currency type: " + token);
            }
        }
    }
}
