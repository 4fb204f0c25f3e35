using UnityEngine;
using UnityEngine.UI;

// What a unit costs to hire in battle: water, or rage for the rage units.
public class CostMana : MonoBehaviour
{
    [SerializeField] private TextV2 textCost;
    [SerializeField] private Image iconWater;
    [SerializeField] private Image iconRage;

    public void Init(CreatureTemplate.CostInfo cost)
    {
        textCost.text = cost.Amount.ToString();
        iconWater.gameObject.SetActive(cost.Resource == WaterManager.Resource.Water);
        iconRage.gameObject.SetActive(cost.Resource == WaterManager.Resource.Rage);
    }
}
