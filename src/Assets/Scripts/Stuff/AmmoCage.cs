/// <summary>
/// Keeps a magazine count that starts full at AmmoOnReload. SpendAmmo subtracts only when the whole
/// amount is there, else nothing; Clone copies only the capacity, so the copy is full;
/// LoadConfigAmmoOnReload changes the capacity without refilling.
/// </summary>
public class AmmoCage
{
	private int current;
	public AmmoCage(int ammoOnReload)
	{
		current = AmmoOnReload = ammoOnReload;
	}

	public int AmmoOnReload { get; private set; }

	public AmmoCage Clone()
	{
		var clone = new AmmoCage(AmmoOnReload);
		return clone;
	}

	public bool CanSpendAmmo(int spendCount)
	{
		if(current >= spendCount)
			return true;

		return false;
	}

	public void SpendAmmo(int spendCount)
	{
		if (current >= spendCount)
			current -= spendCount;
	}

	public bool IsReloaded()
	{
		return current == AmmoOnReload;
	}

	public void Reload(int ammoOnReload)
	{
		current = ammoOnReload;
	}

	public void LoadConfigAmmoOnReload(int onReload)
	{
		AmmoOnReload = onReload;
	}
}
