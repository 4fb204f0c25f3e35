/*
 * The base for discount sequences. It stores the item list from Init and leaves filtering and
 * choosing to the subclass hooks. The service-based overloads ignore their service and reason
 * arguments and delegate to the simple versions. Availability through them is always judged
 * against DiscountsManager.Instance.
 */
using System.Collections.Generic;
using System.Linq;
 
public abstract class BaseDiscountSequence : Discount.ISequence
{
    protected BaseDiscountSequence()
    {        
    }
    
    public List<Discount.ISequenceItem> Discounts { get; private set; }

    public void Init(List<Discount.ISequenceItem> discounts)
    {
        Discounts = discounts;
    }

    public IEnumerable<Discount.ISequenceItem> FindAvailable(Discount.IManager controller)
    {
        // Discounts stays null until Init runs, and Where throws on a null source. The filter runs
        // lazily on each enumeration.
        return Discounts.Where(d => IsElementAvailable(d, controller));
    }

    public abstract bool IsElementAvailable(Discount.ISequenceItem item, Discount.IManager controller);

    public abstract Discount.ISequenceItem SelectNext(IEnumerable<Discount.ISequenceItem> available);

    public IEnumerable<Discount.ISequenceItem> GetAvailableForSelect(Discount.IService service)
    {
        return FindAvailable(DiscountsManager.Instance);
    }

    public Discount.ISequenceItem SelectNext(Discount.IService service, IEnumerable<Discount.ISequenceItem> available, Discount.SelectNextReasons reason)
    {
        return SelectNext(available);
    }
}
