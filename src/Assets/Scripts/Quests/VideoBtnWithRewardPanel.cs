/*
 * Shows a quest reward next to a button that raises Clicked: Setup stores the reward, creates the
 * reward panel from its prefab and fills the description. The glow is hidden while the button's
 * content is pressed down.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoBtnWithRewardPanel : MonoBehaviour
{
    [SerializeField] private PrefabInstance prefabRewardPanel;
    [SerializeField] private TextV2 labelDescription;
    [SerializeField] private GreenButton mainButton;
    [SerializeField] private Transform glowHolder;
    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event Action Clicked = () => { };
    public QuestReward Reward { get; private set; }
    public RewardPanel Panel { get; private set; }

    void Awake()
    {
        mainButton.onClick.AddListener(OnMainButtonClick);
        mainButton.ContentDownChanged += OnContentDownChanged;
    }

    void OnContentDownChanged(GreenButton button)
    {
        glowHolder.gameObject.SetActive(!button.ContentDown);
    }

    void OnMainButtonClick()
    {
        Clicked();
    }

    public void Setup(QuestReward reward, string description)
    {
        AssignReward(reward);
        Panel = prefabRewardPanel.GetInstance<RewardPanel>();
        Panel.Set(reward, false, false);
        labelDescription.text = description;
    }

    public void AssignReward(QuestReward reward)
    {
        Reward = reward;
    }
}
