/*
 * Fills one league's row with its name, icon and top reward. The player's own league also gets a
 * mark and time info, and leagues above it get a locked look. Init may be called again on the same
 * panel, which reuses its reward panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPLeaguesMenuPanel : MonoBehaviour
{
    [SerializeField] private TextV2 leagueText;
    [SerializeField] private TextV2 infoText;
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder iconsSpriteHolder;
    [SerializeField] private PrefabInstance rewardPanelInstance;
    [SerializeField] private Image currentLeagueMark;
    [SerializeField] private MaterialGroupReplacer lockedReplacer;

    private RewardPanel rewardPanel;

    /// <summary>
    /// seasonEnds and roomEnds are unix timestamps.
    /// </summary>
    public void Init(int league, int currentLeague, int currentRank, int seasonEnds, int roomEnds)
    {
        // The reward panel instance is created on the first call and kept for later calls.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        }

        leagueText.text = string.Format("{0} {1}", LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.league"), league);
        // League 3 looks up the sprite named league3.
        icon.sprite = iconsSpriteHolder.GetSprite("league" + league);
        rewardPanel.Set(PVPRewards.Instance.GetReward(PVPRewards.RewardType.CoolReward, league));

        bool isCurrent = league == currentLeague;
        currentLeagueMark.gameObject.SetActive(isCurrent);
        lockedReplacer.enabled = league > currentLeague;
        infoText.gameObject.SetActive(isCurrent);
        if (isCurrent)
        {
            var now = ConfigAndDateLoader.Instance.NTPBasedDate;
            // The format receives the rank, the time left in the room and the time left in the
            // season, both measured from the NTP-based date.
            infoText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.pvp.leagues.currentLeague"),
                currentRank,
                TimeUtils.GetDurationText(TimeUtils.ConvertToDateTime(roomEnds) - now),
                TimeUtils.GetDurationText(TimeUtils.ConvertToDateTime(seasonEnds) - now));
        }
    }
}
