using UnityEngine;

// The level of a unit (a person's rank, a battle item's level) in a small badge.
public class UnitLevelIcon : MonoBehaviour
{
    [SerializeField] private TextV2 textLevel;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        var level = UnitsManager.IsHumanItem(unitId)
            ? BattleItemUpgradeManager.Instance.GetCurrentLevel(unitId)
            : UnitUpgradeManager.Instance.GetRecord(unitId).CurrentRank;
        textLevel.text = level.ToString();
        gameObject.SetActive(true);
    }
}
