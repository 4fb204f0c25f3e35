/*
 * A sequence that offers each item at most once overall: it drops any item whose ID is in
 * ShowedDiscountsIds_All and takes the first remaining item in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 
public class DiscountSequenceStart : BaseDiscountSequence
{
    public DiscountSequenceStart()
    {
    }
 
    public override bool IsElementAvailable(Discount.ISequenceItem item, Discount.IManager controller)
    {
        if (controller.ShowedDiscountsIds_All.Contains(item.ID))
        {
            return false;
        }

        return item.IsAvailable;
    }

    public override Discount.ISequenceItem SelectNext(IEnumerable<Discount.ISequenceItem> available)
    {
        // First throws InvalidOperationException when nothing is available.
        var result = available.First();
        return result;
    }
}
