/// <summary>
/// Pairs an item with a count; copies of this struct must be written back after changes.
/// </summary>
public struct InventoryItem
{
	public InventoryItem( CollectableItem item, int count )
	{
		Item  = item;
		Count = count;
	}

	public CollectableItem Item  { get; set; }
	public int             Count { get; set; }
}
