/*
 * Builds and fills the weekly event leaderboard list. Awake instantiates 201 row panels in the
 * layout group, inserts reward header panels before the rows where a reward's position range
 * starts, and subscribes to TopUpdated. Instance_TopUpdated fills the first 200 rows from the
 * manager's Top array, hides the rest and marks the player's row. A separate sticky panelMe
 * mirrors the player's entry, and Update shows it only while the player's row in the list lies
 * below it.
 */
using Leaderboards;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class WeeklyEventMenuPanelsController : MonoBehaviour
{
    [SerializeField] WeeklyEventPanel prefabPanel;
    [SerializeField] WeeklyEventRewardPanel prefabRewardPanel;
    [SerializeField] VerticalLayoutGroup panelsGroup;
    [SerializeField] WeeklyEventPanel panelMe;

    List<WeeklyEventPanel> panels = new List<WeeklyEventPanel>();
    List<WeeklyEventRewardPanel> rewardPanels = new List<WeeklyEventRewardPanel>();

    /// <summary>
    /// Unity returns world corners in the order bottom-left, top-left, top-right, bottom-right.
    /// panelMeCorners is captured once in Awake, so later moves of panelMe are not picked up.
    /// </summary>
    Vector3[] panelMeCorners = new Vector3[4];
    Vector3[] panelMeInTopCorners = new Vector3[4];

    WeeklyEventPanel panelMeInTop;
    bool isInited = false;

    void Awake()
    {
        var enumerator = WeeklyEventManager.EventRewards.Rewards.GetEnumerator();
        // There are 201 rows: 200 for top positions and one spare at index 200, used for the
        // player when they are outside the top.
        for (int i = 0; i < 201; ++i)
        {
            // A reward panel goes before row i when some reward's range starts at position i+1,
            // since MinValue is 1-based. That panel is initialised with the next reward in the
            // collection's order.
            if (CanShowRewardPanelAtPosition(i) && enumerator.MoveNext())
            {
                var prefabRewardPanel = Instantiate(this.prefabRewardPanel, panelsGroup.transform);
                prefabRewardPanel.Init(enumerator.Current);
                rewardPanels.Add(prefabRewardPanel);
            }
            var obj = Instantiate(prefabPanel, panelsGroup.transform);
            panels.Add(obj);
        }
        ((RectTransform)panelMe.transform).GetWorldCorners(panelMeCorners);
        WeeklyEventManager.Instance.TopUpdated += Instance_TopUpdated;
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.TopUpdated -= Instance_TopUpdated;
    }

    void OnEnable()
    {
        // While Top is null, isInited stays false, so every enable retries the fill.
        if (!isInited)
        {
            Instance_TopUpdated();
        }
    }

    void Instance_TopUpdated()
    {
        int numberOfPlayersInTop = 0;
        if (WeeklyEventManager.Instance.Top != null)
        {
            numberOfPlayersInTop = WeeklyEventManager.Instance.Top.Length;
            isInited = true;
        }
        else
        {
            return;
        }

        var playerId = LeaderboardService.Instance.PlayerId;
        var rewardIterator = rewardPanels.GetEnumerator();
        panelMeInTop = null;
        for (int i = 0; i < 200; ++i)
        {
            var panel = panels[i];
            // A row past the top's length is hidden, and one more reward panel is taken from the
            // iterator and hidden along with it.
            if (i >= numberOfPlayersInTop)
            {
                panel.gameObject.SetActive(false);
                if (rewardIterator.MoveNext())
                {
                    rewardIterator.Current.gameObject.SetActive(false);
                }
                continue;
            }
            if (CanShowRewardPanelAtPosition(i) && rewardIterator.MoveNext())
            {
                rewardIterator.Current.gameObject.SetActive(true);
            }

            var topListPlayer = WeeklyEventManager.Instance.Top[i];
            if (topListPlayer == null)
            {
                Debug.LogErrorFormat("player \"{0}\" in top is null. gcid: {1}", i, playerId);
                continue;
            }

            // A missing deck or nick is logged and shown as "???" and the row is still drawn. A
            // null entry skips the row instead, leaving it as it was.
            string topListPlayerLevel = "???";
            if (topListPlayer.Deck == null || topListPlayer.Deck.Length < 1)
            {
                Debug.LogErrorFormat("player's deck is broken. player index: {0}, userGcid: {1}", i, playerId);
            }
            else
            {
                topListPlayerLevel = topListPlayer.Deck[0].ToString();
            }

            var topListPlayerName = topListPlayer.Nick;
            if (string.IsNullOrEmpty(topListPlayerName))
            {
                Debug.LogErrorFormat("player's nick is broken. player index: {0}, userGcid: {1}", i, playerId);
                topListPlayerName = "???";
            }

            var topListPlayerBest = topListPlayer.Best.ToString();
            var topListPlayerScore = topListPlayer.Score.ToString();

            panel.gameObject.SetActive(true);
            panel.Init(i, topListPlayerLevel, topListPlayerName, topListPlayerBest, topListPlayerScore);

            // CurrentPlayerTopPosition is 1-based, so rank 5 matches i = 4.
            var isMyRank = (i + 1 == WeeklyEventManager.Instance.CurrentPlayerTopPosition);
            if (isMyRank)
            {
                panelMe.Init(i, topListPlayerLevel, topListPlayerName, topListPlayerBest, topListPlayerScore);
                panelMe.MarkAsMe();

                panelMeInTop = panel;
                panelMeInTop.MarkAsMe();
            }
        }

        // This covers a player outside the shown top who has at least one attempt. The spare row
        // 200 and panelMe show that player's own stats with index -1.
        if (panelMeInTop == null && WeeklyEventManager.Instance.Me != null && 0 < WeeklyEventManager.Instance.Me.Attempt)
        {
            panelMe.Init(-1, RankStorage.Instance.PlayerLevel.ToString(), LeaderboardService.Instance.PlayerAlias, WeeklyEventManager.Instance.Me.Best.ToString(), WeeklyEventManager.Instance.Me.Total.ToString());
            panelMe.MarkAsMe();

            panelMeInTop = panels[200];
            panelMeInTop.Init(-1, RankStorage.Instance.PlayerLevel.ToString(), LeaderboardService.Instance.PlayerAlias, WeeklyEventManager.Instance.Me.Best.ToString(), WeeklyEventManager.Instance.Me.Total.ToString());
            panelMeInTop.MarkAsMe();
            panelMeInTop.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        if (!isActiveAndEnabled || panelMeInTop == null)
        {
            return;
        }

        ((RectTransform)panelMeInTop.transform).GetWorldCorners(panelMeInTopCorners);
        // This is true when panelMe's bottom edge is above the list row's bottom edge, meaning the
        // player's row has scrolled below the sticky panel. The XOR below calls SetActive only
        // when that state changes.
        var shouldBeActive = (panelMeCorners[3].y > panelMeInTopCorners[0].y);

        if (panelMe.gameObject.activeInHierarchy ^ shouldBeActive)
        {
            panelMe.gameObject.SetActive(shouldBeActive);
        }
    }

    bool CanShowRewardPanelAtPosition(int position) => WeeklyEventManager.EventRewards.Rewards
        .Any(x => x.PositionsForReward.MinValue - 1 == position);

    private void OnDisable()
    {
        panelMe.gameObject.SetActive(false);
    }
}
