using System.Collections.Generic;

// The items a weekly event battle has given so far, shown on its end menu.
public class EventGotItemsCounter
{
    public EventGotItemsCounter()
    {
        Items = new Dictionary<CollectableItem, int>();
    }

    public Dictionary<CollectableItem, int> Items { get; private set; }

    public void Add(CollectableItem item, int count)
    {
        int current;
        Items.TryGetValue(item, out current);
        Items[item] = current + count;
    }
}
