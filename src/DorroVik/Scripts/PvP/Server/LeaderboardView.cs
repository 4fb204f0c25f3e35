/*
 * Shows the PVP league table: a league title, up to ten player rows split under two reward
 * headers, and a row of placeholder cells for the saved deck. CreatePanels rebuilds the rows from
 * the ranked players and the player's position. It puts the first three under the next-league
 * header and the rest under the current-league header, and draws the player's own row with a
 * separate panel type. Combat clicks on rival rows are forwarded as PanelCombatButtonClicked with
 * the rival's Gcid. The view shows when the menu switches to Leaderboard and hides for EditTeam,
 * animating opposite to EditTeamView.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardView : MonoBehaviour
{
    /// <summary>
    /// Number of top rows drawn under the next-league header.
    /// </summary>
    private const int UsersToNextLeague = 3;
    /// <summary>
    /// Total rows shown; players ranked lower get no row.
    /// </summary>
    private const int TotalUsersPerLeague = 10;

    [SerializeField] private TextV2 leagueText;
    [SerializeField] private TextV2 timerText;
    [SerializeField] private TextV2 editDeckButtonText;
    [SerializeField] private Button editDeckButton;
    [SerializeField] private TextV2 fightAllButtonText;
    [SerializeField] private Button fightAllButton;
    [SerializeField] private Button buttonClose;
    [SerializeField] private PVPHeadPanel headPanelProt;
    [SerializeField] private PVPMePanel panelMeProt;
    [SerializeField] private PVPUserPanel userPanelProt;
    [SerializeField] private RectTransform toNextLeaguePlace;
    [SerializeField] private RectTransform toCurrentLeaguePlace;
    [SerializeField] private PVPMenu menu;
    [SerializeField] private RectTransform body;
    [SerializeField] private RectTransform head;
    [SerializeField] private MaterialGroupReplacer fightAllButtonReplacer;

    [SerializeField] private GridLayoutGroup fakeGroup;
    [SerializeField] private PVPUnitFakeCell fakeCellProt;

    public Button.ButtonClickedEvent OnFightAllButtonClicked { get { return fightAllButton.onClick; } }
    public Button.ButtonClickedEvent OnCloseButtonClicked { get { return buttonClose.onClick; } }
    public Button.ButtonClickedEvent OnEditDeckButtonClicked { get { return editDeckButton.onClick; } }

    /// <summary>
    /// The empty default handler lets the event be raised without a null check.
    /// </summary>
    public event Action<string> PanelCombatButtonClicked = delegate { };

    private string leagueTextString;

    private List<PVPUnitFakeCell> fakeCells = new List<PVPUnitFakeCell>();
    
    private PVPMePanel panelMe;
    private List<PVPUserPanel> users = new List<PVPUserPanel>();
    private PVPHeadPanel toCurrentLeagueHeadPanel;
    private PVPHeadPanel toNextLeagueHeadPanel;

    private void Awake()
    {
        leagueTextString = LocalizationManager.Instance.Get("gui.menu.pvp.main.league");
        editDeckButtonText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.editTeam");
        fightAllButtonText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.fightAll");
        leagueText.text = string.Empty;
        timerText.text = string.Empty;
        // Both headers are created once here and reinitialised by each CreatePanels call.
        toNextLeagueHeadPanel = Instantiate(headPanelProt, toNextLeaguePlace, false);
        toCurrentLeagueHeadPanel = Instantiate(headPanelProt, toCurrentLeaguePlace, false);
        CreateFakeCells();

        menu.StateChanged += OnPVPMenuStateChanged;
    }

    private void OnDestroy()
    {
        menu.StateChanged -= OnPVPMenuStateChanged;
    }

    private void OnPVPMenuStateChanged(PVPMenu.MenuMode state, bool instantly)
    {
        switch (state)
        {
            case PVPMenu.MenuMode.EditTeam:
                Hide(instantly);
                break;
            case PVPMenu.MenuMode.Leaderboard:
                Show(instantly);
                break;
        }
    }

    private void CreateFakeCells()
    {
        // One fake cell per saved deck slot.
        for (var i = 0; i < PVPManager.Instance.SavedUnits.Length; i++)
        {
            var cell = Instantiate(fakeCellProt, fakeGroup.transform, false);
            cell.Init(menu, i);
            fakeCells.Add(cell);
        }
    }

    public void CreatePanels(PVPPlayer[] players, int position, int league)
    {
        // Old rows are destroyed first, so repeated calls do not stack panels.
        CustomReset();

        leagueText.text = string.Format("{0} {1}", leagueTextString, league);

        // Header rewards are fixed here: 100 coins for the next-league group and 50 for the
        // current one.
        var rewardTop = new QuestReward();
        rewardTop.Currencies[InGameCurrencies.Coins] = 100;
        toNextLeagueHeadPanel.Init(rewardTop, true, league);
        var rewardBottom = new QuestReward();
        rewardBottom.Currencies[InGameCurrencies.Coins] = 50;
        toCurrentLeagueHeadPanel.Init(rewardBottom, false, 0);

        // The player is one of the rows, so fighting all needs at least one rival.
        FightAllButtonSetActive(players.Length > 1);

        int count = Mathf.Min(players.Length, UsersToNextLeague);

        // With no players, both sections stay hidden as CustomReset left them.
        if (count == 0)
        {
            return;
        }

        toNextLeaguePlace.gameObject.SetActive(true);
        for (var i = 0; i < count; i++)
        {
            // Position is 1-based, so the player's row is index position - 1 and uses the me
            // panel, which gets no combat handler.
            if (i == position - 1)
            {
                panelMe = Instantiate(panelMeProt, toNextLeaguePlace, false);
                panelMe.Init(players[i]);
            }
            else
            {
                var panel = Instantiate(userPanelProt, toNextLeaguePlace, false);
                panel.Init(players[i]);
                panel.CombatButtonClicked += OnPanelCombatButtonClicked;
                users.Add(panel);
            }
        }
        
        // Example: 8 players with position 5 give rows 0 to 2 in the top section and rows 3 to 7
        // below, with the player at index 4; a position above 10 leaves the player without a row.
        if (players.Length <= UsersToNextLeague)
        {
            return;
        }

        toCurrentLeaguePlace.gameObject.SetActive(true);
        int total = Mathf.Min(players.Length, TotalUsersPerLeague);
        for (var i = UsersToNextLeague; i < total; i++)
        {
            if (i == position - 1)
            {
                panelMe = Instantiate(panelMeProt, toCurrentLeaguePlace, false);
                panelMe.Init(players[i]);
            }
            else
            {
                var panel = Instantiate(userPanelProt, toCurrentLeaguePlace, false);
                panel.Init(players[i]);
                panel.CombatButtonClicked += OnPanelCombatButtonClicked;
                users.Add(panel);
            }
        }
    }

    private void FightAllButtonSetActive(bool active)
    {
        fightAllButtonReplacer.enabled = !active;
        fightAllButton.interactable = active;
    }

    /// <summary>
    /// Only the Gcid is forwarded; the nick is dropped.
    /// </summary>
    private void OnPanelCombatButtonClicked(string gcid, string nick)
    {
        PanelCombatButtonClicked(gcid);
    }

    /// <summary>
    /// Destroys every row and the player's panel and hides both sections, while the headers and
    /// fake cells are kept.
    /// </summary>
    private void CustomReset()
    {
        foreach (var user in users)
        {
            Destroy(user.gameObject);
        }
        users.Clear();

        if (panelMe != null)
        {
            Destroy(panelMe.gameObject);
            panelMe = null;
        }

        toNextLeaguePlace.gameObject.SetActive(false);
        toCurrentLeaguePlace.gameObject.SetActive(false);

        leagueText.text = string.Empty;
    }

    private void Show(bool instantly)
    {
        // The body slides to its rest position and the head grows to 39 high, each activated as
        // its tween starts.
        body.DOLocalMoveY(0f, instantly ? 0f : 0.3f).OnStart(() => body.gameObject.SetActive(true));
        head.DOSizeDelta(new Vector2(0, 39), instantly ? 0f : 0.3f).OnStart(() => head.gameObject.SetActive(true));
        editDeckButton.interactable = true;

        ((RectTransform)fakeGroup.transform).DOAnchorPosY(-71, instantly ? 0f : 0.3f);
        // The fake grid takes -71 with 8-high cells, the layout EditTeamView's grid takes on Hide.
        DOTween.To(() => fakeGroup.cellSize,
            newCellSize => fakeGroup.cellSize = newCellSize,
            new Vector2(56, 8),
            instantly ? 0f : 0.3f);
    }

    private void Hide(bool instantly)
    {
        // The body slides down by its parent's height and the head shrinks to zero, each
        // deactivated only when its tween is killed.
        body.DOLocalMoveY(-((RectTransform)body.parent).rect.height, instantly ? 0f : 0.3f)
            .OnKill(() => body.gameObject.SetActive(false));
        head.DOSizeDelta(Vector2.zero, instantly ? 0f : 0.3f).OnKill(() => head.gameObject.SetActive(false));
        editDeckButton.interactable = false;

        ((RectTransform)fakeGroup.transform).DOAnchorPosY(-80, instantly ? 0f : 0.3f);
        // The fake grid takes -80 with 24-high cells, matching EditTeamView's grid when that view
        // shows.
        DOTween.To(() => fakeGroup.cellSize,
            newCellSize => fakeGroup.cellSize = newCellSize,
            new Vector2(56, 24),
            instantly ? 0f : 0.3f);
    }
}
