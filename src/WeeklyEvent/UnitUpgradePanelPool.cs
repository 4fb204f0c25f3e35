/// <summary>
/// Pool that clears a panel's event subscribers before storing it for reuse.
/// </summary>
public class UnitUpgradePanelPool : ObjectPool<UnitUpgradePanel>
{
	public override void ReturnObject(UnitUpgradePanel t)
	{
		t.ClearEventSubscribers();
		base.ReturnObject(t);
	}
}
