/*
 * Turns a reward into one string. Each non-zero entry becomes a part, with its words separated by
 * spaces, and the parts are joined with semicolons in a fixed order. For example, 50 xp and 2
 * stamina give "xp 50;stamina 2", and a reward with nothing in it gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;

// Writes a reward in the config's reward format, the one QuestReward.Parse reads.
public static class QuestRewardSaveToString
{
	public static string SaveToString(QuestReward reward)
	{
		var parts = new List<string>();

		foreach (var currency in reward.Currencies.Where(c => c.Value != 0))
			parts.Add(currency.Key + " " + currency.Value);
		if (reward.XP != 0)
			parts.Add("xp " + reward.XP);
		if (reward.Stamina != 0)
			parts.Add("stamina " + reward.Stamina);
		foreach (var item in reward.Items.Where(i => i.Value != 0))
			parts.Add(item.Key.Id + " " + item.Value);
		foreach (var pack in reward.Packs.Where(p => p.Value != 0))
			parts.Add(pack.Key + " " + pack.Value);
		foreach (var part in reward.CarParts.Where(p => p.Value != 0))
			parts.Add(part.Key + " " + part.Value);
		foreach (var buff in reward.Buffs.Where(b => b.Value != 0))
			parts.Add("buff " + buff.Key + " " + buff.Value);
		// Paints have no count and no zero filter: each listed paint gives one part.
		foreach (var paint in reward.Paints)
			parts.Add("paint " + paint);
		foreach (var element in reward.RandomItems)
		{
			// The count comes before the allowed types, so 2 car parts from types A or B read
			// "RandomCarParts 2 A B".
			var tag = element.ItemCategory == QuestReward.RandomElement.Category.CarPart ? "RandomCarParts" : "RandomItems";
			parts.Add(tag + " " + element.Count + " " + string.Join(" ", element.AvailableTypes));
		}
		if (reward.RandomBuffs != 0)
			parts.Add("RandomBuffs " + reward.RandomBuffs);
		if (reward.RandomPaints != 0)
			parts.Add("RandomPaints " + reward.RandomPaints);

		return string.Join(";", parts);
	}
}
