using System;
using System.Collections.Generic;
using System.Linq;
using static Discount;

/// <summary>
/// Offers shop bundles by price tiers: a purchase moves the player to the next tier, otherwise the tier stays.
/// A player who has bought no bundle yet is offered the alternative (conversion) sequence.
/// </summary>
public class DiscountSequenceCostTiers : ISequence
{
	public DiscountSequenceCostTiers(List<ISequenceItem> discounts)
	{
		Discounts = discounts;
	}

	public List<ISequenceItem> Discounts { get; private set; }

	public ISequence AlternativeSequence { get; set; }

	public IEnumerable<ISequenceItem> GetAvailableForSelect(IService service)
	{
		return Discounts.Where(d => d.IsAvailable && !service.ShowedDiscountsIds_CurrentIteration.Contains(d.ID));
	}

	public ISequenceItem SelectNext(IService service, IEnumerable<ISequenceItem> available, SelectNextReasons reason)
	{
		if (AlternativeSequence != null && !Shop.Instance.IsAnyBundleBought)
		{
			var alternative = AlternativeSequence.SelectNext(service, AlternativeSequence.GetAvailableForSelect(service), reason);
			if (alternative != null)
			{
				return alternative;
			}
		}

		var tier = reason == SelectNextReasons.Purchase ? service.CurrentTier + 1 : service.CurrentTier;
		return available
			.OrderBy(d => Math.Abs(d.Tier - tier))
			.ThenBy(d => d.Tier)
			.ThenBy(d => d.ID)
			.FirstOrDefault();
	}

	public ISequenceItem GetByBundle(IService service, Shop.ShopBundleType bundle)
	{
		var items = Discounts.AsEnumerable();
		var alternative = AlternativeSequence as DiscountSequenceRandom;
		if (alternative != null)
		{
			items = items.Concat(alternative.Discounts);
		}

		return items.FirstOrDefault(d => d.Elements.Any(e => e.Bundle == bundle && e.IsAvailable));
	}
}
