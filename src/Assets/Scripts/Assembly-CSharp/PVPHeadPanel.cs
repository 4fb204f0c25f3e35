/*
 * Fills a PVP leaderboard section header with a localized title and a reward panel. The reward
 * either comes from the caller or is looked up in PVPRewards by league.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPHeadPanel : MonoBehaviour
{
    [SerializeField]
    private TextV2 titleText;
    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    private RewardPanel rewardPanel;

    /// <summary>The older leaderboard's header, with the reward it names.</summary>
    public void Init(QuestReward reward, bool toNextLeague, int league)
    {
        // The reward panel is taken from its PrefabInstance once and kept for later calls.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        }

        // The title format gets the league the places lead to: with league 3, promotion shows 4
        // and staying shows 3.
        titleText.text = string.Format(LocalizationManager.Instance.Get(toNextLeague
            ? "gui.menu.pvp.main.headPanel.toNextLeague" : "gui.menu.pvp.main.headPanel.stayInLeague"), toNextLeague ? league + 1 : league);
        rewardPanel.Set(reward);
    }

    /// <summary>
    /// The header of the places that get promoted (or rewarded in the last league), or of the places that stay.
    /// </summary>
    public void Init(int league, bool isMaxLeague, bool toNextLeague)
    {
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        }

        // In the top league the promotion header drops the number but still shows that league's
        // CoolReward; the places that stay get the SimpleReward.
        if (toNextLeague)
        {
            titleText.text = isMaxLeague
                ? LocalizationManager.Instance.Get("gui.menu.pvp.main.headPanel.maxLeague")
                : string.Format(LocalizationManager.Instance.Get("gui.menu.pvp.main.headPanel.toNextLeague"), league + 1);
            rewardPanel.Set(PVPRewards.Instance.GetReward(PVPRewards.RewardType.CoolReward, league));
        }
        else
        {
            titleText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.pvp.main.headPanel.stayInLeague"), league);
            rewardPanel.Set(PVPRewards.Instance.GetReward(PVPRewards.RewardType.SimpleReward, league));
        }
    }
}
