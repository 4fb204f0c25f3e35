using UnityEngine;
using UnityEngine.UI;

// The debug menu's units: a panel for each available unit to upgrade it, and the items bonus that a person's upgrade gets.
public class DebugMenuUpgradeUnits : MonoBehaviour
{
	[SerializeField] private DebugMenuUnitsPanel panelPrefab;
	[SerializeField] private RectTransform content;
	[SerializeField] private Button bonusAdd;
	[SerializeField] private Button bonusRemove;
	[SerializeField] private TextV2 bonusLabel;

	public static int Bonus { get; private set; }

	private void Awake()
	{
		bonusAdd.onClick.AddListener(() => SetBonus(Bonus + 1));
		bonusRemove.onClick.AddListener(() => SetBonus(Mathf.Max(0, Bonus - 1)));
		SetBonus(Bonus);

		content.DestroyChilds();
		foreach (var template in UnitsManager.Instance.AvailableUnits)
		{
			Instantiate(panelPrefab, content, false).Init(template);
		}
	}

	private void SetBonus(int bonus)
	{
		Bonus = bonus;
		bonusLabel.text = "BONUS: " + bonus;
	}
}
