/*
 * Builds discount sequences from the config dictionary. Load scans discount rows numbered from 1,
 * keeps those whose sequence field names the requested sequence, and fills each with its element
 * rows. The static helpers let the elements' ParseFromConfig read their own row and their parent's
 * tier. CreateElement maps an element type to its class both here and when saves are restored.
 */
using System;
using System.Collections.Generic;
using static Discount;

/// <summary>
/// Reads the discounts of the config. A discount is a row "discount_N" (sequence, tier, weight, duration and cooldown
/// in hours); what it puts on sale are the rows "discount_N_1", "discount_N_2", ... (packName, discount, weight).
/// </summary>
public class DiscountsConfigLoader : IConfigLoader
{
	private const string Prefix = "discount_";

	public static string GetEssenceValue(Dictionary<string, object> dict, int essenceId, int elementId, string key)
	{
		// Reads row discount_<essenceId>_<elementId>, e.g. discount_3_2 for the second element of
		// discount 3, then takes the key from it.
		var values = CommonReader.GetValues(dict, Prefix + essenceId + "_" + elementId);
		return Convert.ToString(values[key]);
	}

	public static int GetEssenceTier(Dictionary<string, object> dict, int essenceId)
	{
		return Convert.ToInt32(CommonReader.GetValues(dict, Prefix + essenceId)["tier"]);
	}

	public static IElement CreateElement(ElementType type)
	{
		switch (type)
		{
			case ElementType.ShopBundle:
				return new DiscountElementShopBundle();
			case ElementType.ValuePack:
				return new DiscountElementValuePack();
			default:
				throw new Exception("Unexpected discount element type: " + type);
		}
	}

	public ISequence Load(Dictionary<string, object> dict, Sequence sequence)
	{
		// Only the ValuePack sequence holds value-pack elements; every other sequence holds shop
		// bundles.
		var elementType = sequence == Sequence.ValuePack ? ElementType.ValuePack : ElementType.ShopBundle;
		var discounts = new List<ISequenceItem>();
		for (int essenceId = 1; ; essenceId++)
		{
			// The scan ends at the first id for which GetValues returns null, so rows after a gap
			// in the numbering are not read. The first row is read with the flag true, later rows
			// with false.
			var values = CommonReader.GetValues(dict, Prefix + essenceId, essenceId == 1);
			if (values == null)
			{
				break;
			}

			// Sequence names compare case-insensitively; rows of other sequences are skipped
			// without ending the scan.
			if (!sequence.ToString().Equals(Convert.ToString(values["sequence"]), StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			var item = new DiscountSequenceItem(
				essenceId,
				Convert.ToInt32(values["tier"]),
				Convert.ToInt32(values["weight"]),
				TimeSpan.FromHours(Convert.ToDouble(values["duration"])),
				TimeSpan.FromHours(Convert.ToDouble(values["cooldown"])));

			// Element rows are read from 1 until the first id with no row. Elements that fail to
			// parse are left out, so a discount can end up with none.
			for (int elementId = 1; CommonReader.GetValues(dict, Prefix + essenceId + "_" + elementId, false) != null; elementId++)
			{
				var element = CreateElement(elementType);
				if (element.ParseFromConfig(dict, essenceId, elementId))
				{
					item.Elements.Add(element);
				}
			}

			// The discount is added even with no elements; its IsAvailable is then false.
			discounts.Add(item);
		}

		// ShopBundleTiers gets the tier-based sequence, and every other sequence gets the weighted
		// random one.
		if (sequence == Sequence.ShopBundleTiers)
		{
			return new DiscountSequenceCostTiers(discounts);
		}

		return new DiscountSequenceRandom(discounts);
	}
}
