/*
 * Holds one configured discount: its id, tier, weight, timing and the elements it may put on sale.
 * When it starts, CreateSavingDiscount draws one currently available element by weight and
 * resolves it in the shop. It then wraps the element into a DiscountSaving that ends Duration
 * after now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Discount;

public class DiscountSequenceItem : ISequenceItem
{
	public DiscountSequenceItem(int id, int tier, int weight, TimeSpan duration, TimeSpan onCompleteCooldown)
	{
		ID = id;
		Tier = tier;
		Weight = weight;
		Duration = duration;
		OnCompleteCooldown = onCompleteCooldown;
		Elements = new List<IElement>();
	}

	public int ID { get; private set; }

	public int Tier { get; private set; }

	public int Weight { get; private set; }

	public List<IElement> Elements { get; private set; }

	public bool IsAvailable
	{
		// Available while any element is; a discount with no elements is never available.
		get { return Elements.Any(e => e.IsAvailable); }
	}

	public TimeSpan Duration { get; private set; }

	public TimeSpan OnCompleteCooldown { get; private set; }

	public ISavingDiscount CreateSavingDiscount(DateTime now)
	{
		var available = Elements.Where(e => e.IsAvailable).ToList();
		// Only elements available right now enter the weighted draw, so an already bought bundle
		// cannot be picked.
		var element = DropManager.GenerateDrop(available.Count, index => available[index], index => available[index].Weight);
		element.Resolve();
		return new DiscountSaving(element, now + Duration, OnCompleteCooldown);
	}

	public override string ToString()
	{
		return string.Format("Discount {0} tier {1}: {2}", ID, Tier, string.Join(", ", Elements));
	}
}
