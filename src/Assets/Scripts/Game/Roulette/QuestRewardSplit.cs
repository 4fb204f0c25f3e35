/*
 * Turns one combined reward into a list of rewards that each hold a single element. It does this
 * by passing a fresh splitter as the handler to the reward's Handle, which calls back one Handle
 * method per element it contains. Each callback appends a new QuestReward carrying just that
 * element and its count. Random items are broken down further, into one reward per unit of their
 * count.
 */
using System.Collections.Generic;

// Splits a reward into single rewards, one for each of its elements (one chest each).
public class QuestRewardSplit : IQuestRewardHandler
{
	private readonly List<QuestReward> rewards = new List<QuestReward>();

	private QuestRewardSplit()
	{
	}

	/// <summary>
	/// The private constructor means each call fills its own list, so results from separate splits
	/// never mix. The order of the result follows the order in which Handle calls back.
	/// </summary>
	public static List<QuestReward> Split(QuestReward reward)
	{
		var split = new QuestRewardSplit();
		reward.Handle(split);
		return split.rewards;
	}

	public void HandleRewardXP(int xp)
	{
		rewards.Add(new QuestReward { XP = xp });
	}

	public void HandleRewardStamina(int stamina)
	{
		rewards.Add(new QuestReward { Stamina = stamina });
	}

	public void HandleRewardCurrency(InGameCurrencies currency, int count)
	{
		rewards.Add(QuestRewardFactory.FromCurrency(currency, count));
	}

	public void HandleRewardItem(CollectableItem item, int count)
	{
		rewards.Add(new QuestReward { Items = { [item] = count } });
	}

	public void HandleRewardCarPart(CarPartId part, int count)
	{
		rewards.Add(new QuestReward { CarParts = { [part] = count } });
	}

	public void HandlePacks(Shop.Box pack, int count)
	{
		rewards.Add(new QuestReward { Packs = { [pack] = count } });
	}

	public void HandleBuff(BuffManager.Type buff, int count)
	{
		rewards.Add(new QuestReward { Buffs = { [buff] = count } });
	}

	public void HandleRandomBuffs(int count)
	{
		rewards.Add(new QuestReward { RandomBuffs = count });
	}

	public void HandlePaint(PaintManager.Paint paint)
	{
		rewards.Add(new QuestReward { Paints = { paint } });
	}

	public void HandleRandomPaints(int count)
	{
		rewards.Add(new QuestReward { RandomPaints = count });
	}

	/// <summary>
	/// A random element with Count 3 yields three rewards, each holding a clone whose Count is 1. A
	/// Count of zero or less adds nothing.
	/// </summary>
	public void HandleRandomItem(QuestReward.RandomElement e)
	{
		for (int i = 0; i < e.Count; ++i)
		{
			var single = e.Clone();
			single.Count = 1;
			rewards.Add(new QuestReward { RandomItems = { single } });
		}
	}
}
