/*
 * A value-pack sequence that skips only items already shown in the value-pack service's current
 * iteration, then picks the next item by weight through DropManager.GenerateDrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 
public class DiscountSequenceValuePack : BaseDiscountSequence
{
    public DiscountSequenceValuePack()
    {
    }
 
    public override bool IsElementAvailable(Discount.ISequenceItem item, Discount.IManager controller)
    {
        if (controller.Services[Discount.ServiceTypes.ValuePack].ShowedDiscountsIds_CurrentIteration.Contains(item.ID))
        {
            return false;
        }

        return item.IsAvailable;
    }

    public override Discount.ISequenceItem SelectNext(IEnumerable<Discount.ISequenceItem> available)
    {
        // The items are copied into a list so the index-based item and weight selectors read a
        // fixed collection and the filter does not re-run on each lookup.
        var availableList = available.ToList();
        var discount      = DropManager.GenerateDrop(availableList.Count, index => availableList[index], index => availableList[index].Weight);
        return discount;
    }
}
