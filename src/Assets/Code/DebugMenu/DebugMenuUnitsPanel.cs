/*
 * Debug row for one unit template, showing its icon, name and level, with a button that raises the
 * level. Whether the unit counts as a human person is decided once in Init. Persons read and
 * upgrade their rank through UnitUpgradeManager, using DebugMenuUpgradeUnits.Bonus. All other
 * units use BattleItemUpgradeManager levels, which only increase while the maximum has not been
 * reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuUnitsPanel : MonoBehaviour
{
	[SerializeField] private Image unitImage;
	[SerializeField] private TextV2 unitName;
	[SerializeField] private TextV2 unitLvl;
	[SerializeField] private Button upgradeButton;
	[SerializeField] private Button resetButton;
	[SerializeField] private SpriteHolder unitsHolder;
	[SerializeField] private SpriteHolder itemsHolder;
	private CreatureTemplate template;
	private bool isPerson;

	private CreatureTemplate.CreatureType UnitID => template.UnitId;
	
	/// <summary>
	/// Must run before Refresh or Upgrade, since both read template and isPerson.
	/// </summary>
	public void Init(CreatureTemplate template)
	{
		this.template = template;
		isPerson = UnitsManager.IsHumanPerson(UnitID);
		Refresh();
		upgradeButton.onClick.AddListener(Upgrade);
	}

	private int GetLvl()
	{
		if (isPerson)
		{
			return UnitUpgradeManager.Instance.GetRecord(UnitID).CurrentRank;
		}
		return BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitID);
	}

	public void Upgrade()
	{
		if (isPerson)
		{
			// Requests the rank one above the current one, for example rank 3 to rank 4.
			UnitUpgradeManager.Instance.DebugUpgrade(UnitID, GetLvl()+1, DebugMenuUpgradeUnits.Bonus);
		}
		else
		{
			if (!BattleItemUpgradeManager.Instance.IsMaxLevelReached(UnitID))
			{
				BattleItemUpgradeManager.Instance.IncrementLvl(UnitID);
			}
		}
		
		Refresh();
	}

	private void Refresh()
	{
		// The sprite is looked up by the unit enum's name, in the units holder for persons and in
		// the items holder otherwise.
		unitImage.sprite = isPerson ? unitsHolder.GetSprite(UnitID.ToString()) : itemsHolder.GetSprite(UnitID.ToString());
		unitName.text = UnitID.ToString();
		unitLvl.text = GetLvl().ToString();
	}
}
