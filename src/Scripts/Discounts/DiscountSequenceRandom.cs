using System.Collections.Generic;
using System.Linq;
using static Discount;

/// <summary>
/// Offers the discounts not yet shown in the current iteration, picked at random by their weights.
/// </summary>
public class DiscountSequenceRandom : ISequence
{
	public DiscountSequenceRandom(List<ISequenceItem> discounts)
	{
		Discounts = discounts;
	}

	public List<ISequenceItem> Discounts { get; private set; }

	public IEnumerable<ISequenceItem> GetAvailableForSelect(IService service)
	{
		return Discounts.Where(d => d.IsAvailable && !service.ShowedDiscountsIds_CurrentIteration.Contains(d.ID));
	}

	public ISequenceItem SelectNext(IService service, IEnumerable<ISequenceItem> available, SelectNextReasons reason)
	{
		var availableList = available.ToList();
		if (availableList.Count == 0)
		{
			return null;
		}

		return DropManager.GenerateDrop(availableList.Count, index => availableList[index], index => availableList[index].Weight);
	}
}
