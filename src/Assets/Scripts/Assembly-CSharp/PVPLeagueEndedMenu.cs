/*
 * End-of-league window that shows a three-row standings snippet and the league reward. Init fills
 * the rows and stores the reward. The reward is granted and its flying animation played only when
 * OK is pressed, and then the menu closes. Init must run before OK is pressed, because the click
 * handler uses the stored reward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PVPLeagueEndedMenu : WindowMenu
{
    [SerializeField]
    private PrefabInstance rewardPanelInstance;
    [SerializeField]
    private TextV2 titleText;
    [SerializeField]
    private TextV2 text1;
    [SerializeField]
    private TextV2 rewardText;
    [SerializeField]
    private TextV2 buttonOkText;
    [SerializeField]
    private Button buttonOk;
    [SerializeField]
    private PVPPanelFake fakePanelProt;
    [SerializeField]
    private VerticalLayoutGroup group;

    private RewardPanel rewardPanel;
    private QuestReward rewardToAnimate;

    private List<PVPPanelFake> fakePanels = new List<PVPPanelFake>();

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < 3; i++)
        {
            fakePanels.Add(Instantiate(fakePanelProt, group.transform));
        }

        titleText.text = LocalizationManager.Instance.Get("gui.menu.pvp.leagueEnded.title");
        text1.text = LocalizationManager.Instance.Get("gui.menu.pvp.leagueEnded.text1");
        rewardText.text = LocalizationManager.Instance.Get("gui.menu.pvp.leagueEnded.rewardText");
        buttonOkText.text = LocalizationManager.Instance.Get("gui.menu.pvp.leagueEnded.ok");

        buttonOk.onClick.AddListener(() =>
        {
            rewardToAnimate.Give(true, true, DropManager.RandomSeed.Common);
            rewardPanel.AnimateFlyingReward(rewardToAnimate);
            rewardToAnimate = null;

            RaiseMenuClosed();
        });

        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
    }

    public void Init(QuestReward reward, StatusData statusData)
    {
        int place = statusData.TopPlace;
        int min = Mathf.Min(statusData.Nicks.Length, 3);

        for (int i = 0; i < 3; i++)
        {
            if (i < min)
            {
                fakePanels[i].gameObject.SetActive(true);
                // Row numbers start at TopPlace and rise by one for each row shown: with TopPlace
                // 5 and two nicks, the rows read 5 and 6. Medals needs at least as many entries as
                // the rows shown.
                fakePanels[i].Init(place++, statusData.Nicks[i], statusData.Medals[i]);

                // PlayerIndex is compared with the row index, so a value of 3 or more marks no
                // row.
                if (statusData.PlayerIndex == i)
                {
                    fakePanels[i].MarkAsMe();
                }
            }
            else
            {
                // Unused rows are reset so that no highlight from an earlier Init remains.
                fakePanels[i].CustomReset();
                fakePanels[i].gameObject.SetActive(false);
            }
        }

        rewardToAnimate = reward;
        rewardPanel.Set(rewardToAnimate, true, false);
    }
}
