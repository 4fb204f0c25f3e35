/*
 * Shows the friends leaderboard as rows from a pool of panels made in Awake, filled from
 * FbFriendsResults whenever the top list updates. When the player's own row is in the list, a
 * pinned copy, panelMe, is shown while that row sits lower than the pinned panel. isInited keeps
 * OnEnable from rebuilding rows already built; a Facebook session change clears it so the next
 * show rebuilds.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventMenuFriendsPanelsConstoller : MonoBehaviour
{
    /// <summary>
    /// At most this many friends are shown; results past this count get no row.
    /// </summary>
    private const int MaxNumberOfTopPlayers = 200;

    [SerializeField] private WeeklyEventPanel prefabPanel;
    [SerializeField] private VerticalLayoutGroup panelsGroup;
    [SerializeField] private WeeklyEventPanel panelMe;

    private WeeklyEventPanel panelMeInTop;
    private bool isInited;
    private List<WeeklyEventPanel> panels = new List<WeeklyEventPanel>();
    /// <summary>
    /// World corners in Unity's order: bottom-left, top-left, top-right, bottom-right; the pinned
    /// panel's corners are read once in Awake.
    /// </summary>
    private Vector3[] panelMeCorners = new Vector3[4];
    private Vector3[] panelMeInTopCorners = new Vector3[4];

    #region MonoBehaviour 

    private void Awake()
    {
        // Creates MaxNumberOfTopPlayers + 1 rows up front so a refresh only turns pooled rows on
        // and off.
        for (var i = 0; i < MaxNumberOfTopPlayers + 1; i++)
        {
            var panel = Instantiate(this.prefabPanel, this.panelsGroup.transform);
            this.panels.Add(panel);
        }

        ((RectTransform)this.panelMe.transform).GetWorldCorners(this.panelMeCorners);

        WeeklyEventManager.Instance.TopUpdated += Instance_TopUpdated;
        FacebookManager.FbLogin.SessionStateChanged += FbLogin_SessionStateChanged;
    }

    /// <summary>
    /// Forces a rebuild on the next OnEnable, since the friend results may belong to the earlier
    /// session.
    /// </summary>
    private void FbLogin_SessionStateChanged(FbLogin.LoginState obj)
    {
        this.isInited = false;
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.TopUpdated -= Instance_TopUpdated;
    }

    private void OnEnable()
    {
        if (!this.isInited)
        {
            Instance_TopUpdated();
        }
    }

    /// <summary>
    /// Leaves every row as it was and isInited false when there are no friend results; otherwise
    /// fills rows in dictionary order and hides rows past the result count.
    /// </summary>
    private void Instance_TopUpdated()
    {
        int size = 0;
        if (WeeklyEventManager.Instance.FbFriendsResults != null
            && WeeklyEventManager.Instance.FbFriendsResults.Count > 0
            )
        {
            size = WeeklyEventManager.Instance.FbFriendsResults.Count;
            isInited = true;
        }
        else return;

        var userCache = Leaderboards.LeaderboardService.Instance.PlayerId;

        // Cleared so the pinned panel follows the player only when they appear in this refresh.
        panelMeInTop = null;
        var iterator = WeeklyEventManager.Instance.FbFriendsResults.GetEnumerator();
        for (int i = 0; i < MaxNumberOfTopPlayers; i++)
        {
            var panel = this.panels[i];

            if (i >= size)
            {
                panel.gameObject.SetActive(false);
            }
            else if (!iterator.MoveNext())
            {
                // Reached when the enumerator ends before the reported count; the row keeps its
                // previous content.
                Debug.LogErrorFormat("player \"{0}\" in fbTop is null. gcid: {1}", i, userCache);
            }
            else
            {
                var player = iterator.Current;

                var isUserMe = (player.Key.Id == FacebookManager.FbLogin.UserId);
                // The first column shows the player's own level for their row, otherwise the first
                // deck entry, or "???" when the deck is missing.
                var deck = "???";

                if (player.Value.Deck == null || player.Value.Deck.Length < 1
                    )
                {
                    if (!isUserMe)
                    {
                        Debug.LogErrorFormat("player's deck is broken. player index: {0}, userGcid: {1}", i, userCache);
                    }
                }
                else
                {
                    deck = player.Value.Deck[0].ToString();
                }

                var name = player.Key.Name;
                if (string.IsNullOrEmpty(name))
                {
                    Debug.LogErrorFormat("player's nick is broken. player index: {0}, userGcid: {1}", i, userCache);
                    name = "???";
                }

                // Best goes to the kills column and Score to the attempts column.
                var kills = player.Value.Best.ToString();
                var attempts = player.Value.Score.ToString();

                panel.gameObject.SetActive(true);
                panel.Init(i, (isUserMe ? RankStorage.Instance.PlayerLevel.ToString() : deck), name, kills, attempts, iterator.Current.Key.Id);
                // The player's row is copied into the pinned panel and both are marked, and the
                // row is kept for the position check in Update.
                if (isUserMe)
                {
                    this.panelMe.Init(i, (isUserMe ? RankStorage.Instance.PlayerLevel.ToString() : deck), name, kills, attempts, iterator.Current.Key.Id);
                    this.panelMe.MarkAsMe();
                    panel.MarkAsMe();
                    panelMeInTop = panel;
                }
            }
        }
    }

    /// <summary>
    /// Shows the pinned panel when its bottom edge is above the bottom edge of the player's row,
    /// and calls SetActive only when that changes.
    /// </summary>
    private void Update()
    {
        if (!this.isActiveAndEnabled || this.panelMeInTop == null)
            return;

        ((RectTransform)panelMeInTop.transform).GetWorldCorners(panelMeInTopCorners);

        bool needToActivePanelMe = panelMeCorners[3].y > panelMeInTopCorners[0].y;
        if (panelMe.gameObject.activeSelf != needToActivePanelMe)
        {
            this.panelMe.gameObject.SetActive(needToActivePanelMe);
        }
    }

    /// <summary>
    /// Hides the pinned panel on disable; Update shows it again when needed after the next enable.
    /// </summary>
    private void OnDisable()
    {
        this.panelMe.gameObject.SetActive(false);
    }

    #endregion
}
