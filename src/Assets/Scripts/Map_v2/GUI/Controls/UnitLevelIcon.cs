using UnityEngine;

// The level of a unit in a small badge.
public class UnitLevelIcon : MonoBehaviour
{
    [SerializeField] private TextV2 textLevel;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        textLevel.text = UnitUpgradeManager.Instance.GetRecord(unitId).CurrentRank.ToString();
        gameObject.SetActive(true);
    }
}
