/*
 * Buy button that shows a quest-reward cost in a reward panel instance and runs a given click
 * action. Init must run before IsCostVisible, since the panel reference is only fetched there.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonBuyBig : MonoBehaviour
{
    [SerializeField]
    private CostNameplate cost;
    [SerializeField]
    private PrefabInstance rewardPanelInstance;
    [SerializeField]
    private Button button;

    private RewardPanel rewardPanel;

    public Button BuyButton { get { return button; } }

    public bool IsCostVisible
    {
        set { rewardPanel.gameObject.SetActive(value); }
        get { return rewardPanel.gameObject.activeSelf; }
    }

    public void Init(QuestReward buyCost, UnityAction onClick)
    {
        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        cost.SetCost(buyCost, rewardPanel);

        // Clearing listeners first means a repeated Init replaces the click action instead of
        // adding another.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }
}
