using UnityEngine;
using UnityEngine.UI;

// The price on a button: the amount and the icon of its currency.
public class CostNameplate : MonoBehaviour
{
    [SerializeField] private TextV2 textCost;
    [SerializeField] private Image imageCurrency;

    public void SetCost(InGameCurrencies currency, int amount)
    {
        textCost.text = FxMoneyFormatter.FormatMoney(amount);
        imageCurrency.sprite = Game.Instance.RewardResources.BarIcons.GetSprite("bar_{0}", currency.ToString().ToLowerInvariant());
    }

    public void SetCost(QuestReward cost, RewardPanel rewardPanel)
    {
        rewardPanel.Set(cost, false, false);
        SetCost(cost.CurrencyType, cost.CurrencyAmount);
    }
}
