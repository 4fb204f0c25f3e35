/*
 * Shows a PVP room. Awake creates the fake deck cells, the head panels and the me panel, sets the
 * localized texts, shifts the buttons for the safe-area insets and routes button clicks to
 * Mediator. ApplyRoom rebuilds the scroll list in place order from pooled user panels, with head
 * panels splitting the promotion zone from the remaining places. It then plays the dog tag and
 * medal flights, either after the promoted-players menu closes or after a delay. Show and Hide
 * move the shade groups in or out, either at once or through a tween sequence, and hold high FPS
 * while they run. While enabled, the view follows the scheduler's timer and league end.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class RoomView : ViewColleague
{
    /// <summary>
    /// SetUnitToCell indexes these cells by unit position, so a position must be 0 to 15.
    /// </summary>
    private const int TotalFakeCellsNumber = 16;

    [SerializeField]
    private RectTransform viewRect;

    [SerializeField]
    private CanvasGroup headImageShade;

    [SerializeField]
    private CanvasGroup fakeCellsShade;

    [SerializeField]
    private RectTransform buttonsShade;

    [SerializeField]
    private RectTransform scrollRectShade;

    [SerializeField]
    private RectTransform headPanelShade;

    [SerializeField]
    private RectTransform textsShade;

    [SerializeField]
    private Button editDeckButton;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button fightAllButton;

    [SerializeField]
    private MaterialGroupReplacer fightAllButtonReplacer;
    [SerializeField]
    private MaterialGroupReplacer editDeckButtonReplacer;

    [SerializeField]
    private Transform leftFakeGroup;

    [SerializeField]
    private Transform rightFakeGroup;

    [SerializeField]
    private PVPUnitFakeCell pvpUnitFakeCellProt;

    [SerializeField]
    private PVPUserPanel pvpUserPanelProt;

    [SerializeField]
    private PVPMePanel pvpMePanelProt;

    [SerializeField]
    private PVPHeadPanel pvpHeadPanelProt;

    [SerializeField]
    private Transform scrollRectContent;

    [SerializeField]
    private PVPUserPanelsPool pvpUserPanelsPool;

    [SerializeField]
    private TextV2 leagueText;

    [SerializeField]
    private TextV2 timerText;

    [SerializeField]
    private TextV2 fightAllButtonText;

    [SerializeField]
    private TextV2 editDeckButtonText;

    [SerializeField]
    private SpriteHolder panelsSpriteHolder;

    [SerializeField]
    private SpriteHolder iconsSpriteHolder;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private Image panel;

    private List<PVPUnitFakeCell> fakeCells = new List<PVPUnitFakeCell>();
    private List<PVPUserPanel> panels = new List<PVPUserPanel>();
    private Sequence sequence;
    private Room currentRoom;
    private PVPHeadPanel toNextLeaguePanel;
    private PVPHeadPanel simpleHeadPanel;
    private PVPMePanel pvpMePanel;
    /// <summary>
    /// Localized prefixes read in Awake; the league number and the remaining time are appended to
    /// them later.
    /// </summary>
    private string leagueTextTemplate = string.Empty;
    private string timerTextTemplate = string.Empty;

    private void Awake()
    {
        // In each run of four indices, the first two go to the left group and the last two to the
        // right. Indices 0, 1, 4 and 5 go left, and 2, 3, 6 and 7 go right, which gives eight
        // cells per side.
        for (var i = 0; i < TotalFakeCellsNumber; ++i)
        {
            fakeCells.Add(Instantiate(pvpUnitFakeCellProt,
                        (i % 4 == 0 || i % 4 == 1) ? leftFakeGroup : rightFakeGroup));
        }

        // These three panels are created once and reused; ApplyRoom only toggles them and moves
        // them within the scroll content.
        toNextLeaguePanel = Instantiate(pvpHeadPanelProt, scrollRectContent, false);
        simpleHeadPanel = Instantiate(pvpHeadPanelProt, scrollRectContent, false);
        pvpMePanel = Instantiate(pvpMePanelProt, scrollRectContent, false);
        leagueText.text = string.Empty;
        timerText.text = string.Empty;
        timerTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.endIn");
        leagueTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.league");
        editDeckButtonText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.editDeck");
        fightAllButtonText.text = LocalizationManager.Instance.Get("gui.menu.pvp.main.roomView.fightAll");

		// Each button moves away from the screen edges by the safe-area insets. Edit deck and
		// fight all move left by the right inset, close moves right by the left inset, and all
		// three move up by the bottom inset.
		int rightInset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);
		int leftInset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
		int downInset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Bottom);

		editDeckButton.transform.SetLocalX(editDeckButton.transform.localPosition.x - rightInset);
		editDeckButton.transform.SetLocalY(editDeckButton.transform.localPosition.y + downInset);

		fightAllButton.transform.SetLocalX(fightAllButton.transform.localPosition.x - rightInset);
		fightAllButton.transform.SetLocalY(fightAllButton.transform.localPosition.y + downInset);

		closeButton.transform.SetLocalX(closeButton.transform.localPosition.x + leftInset);
		closeButton.transform.SetLocalY(closeButton.transform.localPosition.y + downInset);

        // Fight all plays its start sound before it asks Mediator to begin the fight.
        editDeckButton.onClick.AddListener(() => Mediator.EditDeck());
        fightAllButton.onClick.AddListener(() => 
		{
			SoundManager.Instance.TryPlayOn<SoundsMap>((m) =>
			{ m.PVPStartButton(); });
			Mediator.BeginFightRoom();
		} );
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequence, false);
    }
	
    public void ClearRoom()
    {
        Debug.Log("Room cleared");
        // Pooled panels go back to the pool and the three fixed panels are hidden, so ApplyRoom
        // starts from an empty list.
        foreach (var pvpUserPanel in panels)
        {
            pvpUserPanelsPool.ReturnObject(pvpUserPanel);
        }

        panels.Clear();
        this.toNextLeaguePanel.gameObject.SetActive(false);
        this.simpleHeadPanel.gameObject.SetActive(false);
        this.pvpMePanel.gameObject.SetActive(false);
    }

    public void ApplyRoom(Room room)
    {
        Debug.Log("RoomView ApplyRoom");
        // The old layout is cleared even for a null room, which leaves an empty list with both
        // action buttons disabled.
        ClearRoom();
        if (room != null)
        {
            Debug.Log("Room != null");
            this.currentRoom = room;
            editDeckButton.interactable = true;

            // Both sprites are looked up by "league" plus the league number; SetNativeSize then
            // fits the icon to its new sprite.
            this.panel.sprite = this.panelsSpriteHolder.GetSprite("league" + room.League);
            this.icon.sprite = this.iconsSpriteHolder.GetSprite("league" + room.League);
            this.icon.SetNativeSize();

            // Running slot in the scroll order; each panel that is placed takes the next slot.
            var siblingIndex = 0;

            leagueText.text = string.Format("{0} {1}", leagueTextTemplate, room.League);

            // Zero promotion places means there is no promotion zone, so the upper head panel
            // stays hidden.
            if (room.MinPromotePlace == 0)
            {
                toNextLeaguePanel.gameObject.SetActive(false);
            }
            else
            {
                toNextLeaguePanel.gameObject.SetActive(true);
                toNextLeaguePanel.transform.SetSiblingIndex(siblingIndex++);
                toNextLeaguePanel.Init(room.League, room.League == room.MaxLeague, true);
            }

            // Places below MinPromotePlace form the promotion zone under the upper head panel, and
            // the rest follow the simple head panel. For example, Size 10, MinPromotePlace 3 and
            // five user ids give: upper head, places 0 to 2, simple head, places 3 and 4, then
            // places 5 to 9 as find-user placeholders.
            for (var i = 0; i < room.MinPromotePlace; ++i)
            {
                // A place with no user id yet becomes a find-user placeholder.
                if (i >= room.UserIds.Length)
                {
                    var panel = pvpUserPanelsPool.Get();
                    panel.InitAsFindUser(i);
                    panel.transform.SetParent(scrollRectContent, false);
                    panel.transform.SetSiblingIndex(siblingIndex++);
                    panels.Add(panel);
                }
                else
                {
                    // The current user's place uses the single me panel instead of a pooled one.
                    if (i == room.CurUserIdx)
                    {
                        this.pvpMePanel.gameObject.SetActive(true);
                        // The shown medal count leaves out one per entry of DogTagsToMe; for
                        // example, 10 medals with 3 entries show 7.
                        this.pvpMePanel.Init(i, room.Medals[i] - room.DogTagsToMe.Length, room.Nicks[i]);
                        this.pvpMePanel.transform.SetSiblingIndex(siblingIndex++);
                    }
                    else
                    {
                        var panel = pvpUserPanelsPool.Get();
                        // The flags passed are: the place is absent from CurUserMedals, a dog tag
                        // goes to or comes from the current user, and the user is new.
                        panel.Init(i,
                                   room.UserIds[i],
                                   room.Nicks[i],
                                   room.Medals[i],
                                   !room.CurUserMedals.Contains(i),
                                   room.DogTagsToMe.Contains(i),
                                   room.DogTagsFromMe.Contains(i),
                                    room.NewUsers.Contains(i));
                        panel.transform.SetParent(scrollRectContent, false);
                        panel.transform.SetSiblingIndex(siblingIndex++);
                        // A click on this panel's combat button starts a fight against its user.
                        panel.CombatButtonClicked += RoomView_CombatButtonClicked;
                        panels.Add(panel);
                    }
                }
            }

            // For a non-null room the simple head panel is always shown, after the promotion zone.
            this.simpleHeadPanel.gameObject.SetActive(true);
            this.simpleHeadPanel.transform.SetSiblingIndex(siblingIndex++);
            this.simpleHeadPanel.Init(room.League, false, false);
            
            // Uses the same placement as the first loop, for places from MinPromotePlace up to
            // Size.
            for (var i = room.MinPromotePlace; i < room.Size; ++i)
            {
                if (i >= room.UserIds.Length)
                {
                    var panel = pvpUserPanelsPool.Get();
                    panel.InitAsFindUser(i);
                    panel.transform.SetParent(scrollRectContent, false);
                    panel.transform.SetSiblingIndex(siblingIndex++);
                    panels.Add(panel);
                }
                else
                {
                    if (i == room.CurUserIdx)
                    {
                        this.pvpMePanel.gameObject.SetActive(true);
                        this.pvpMePanel.Init(i, room.Medals[i] - room.DogTagsToMe.Length, room.Nicks[i]);
                        this.pvpMePanel.transform.SetSiblingIndex(siblingIndex++);
                    }
                    else
                    {
                        var panel = pvpUserPanelsPool.Get();
                        panel.Init(i,
                                   room.UserIds[i],
                                   room.Nicks[i],
                                   room.Medals[i],
                                   !room.CurUserMedals.Contains(i),
                                   room.DogTagsToMe.Contains(i),
                                   room.DogTagsFromMe.Contains(i),
                                   room.NewUsers.Contains(i));
                        panel.transform.SetParent(scrollRectContent, false);
                        panel.transform.SetSiblingIndex(siblingIndex++);
                        panel.CombatButtonClicked += RoomView_CombatButtonClicked;
                        panels.Add(panel);
                    }
                }
            }

            // New-user markers and promoted users are used up here, so applying the same Room
            // again does not flag or announce them twice.
            room.NewUsers = new int[0];
            if (room.PromotedUsers.Count > 0)
            {
                // When there are promoted users, the flights wait until the promoted-players menu
                // closes; otherwise they start after CallAfter's delay of 1.
                var menu = MenuManager.Instance.Present<PVPInstaPromotedPlayers>(m => m.Init(room.PromotedUsers));
                menu.MenuClosed += OnPVPInstaPromotedMenuClosed;
                room.PromotedUsers.Clear();
            }
            else
            {
                this.CallAfter(1, () => FlyingDogTags(room));
            }

            // Fight all needs more than one user id, and the material replacer is enabled exactly
            // when the button is not interactable.
            fightAllButton.interactable = room.UserIds.Length > 1;
            fightAllButtonReplacer.enabled = !(room.UserIds.Length > 1);
        }
        else
        {
            Debug.Log("Room == null");
            editDeckButton.interactable = false;
            fightAllButton.interactable = false;
        }
    }

    /// <summary>
    /// Every panel in panels, placeholders included, sends a dog tag to the me panel, and then the
    /// me panel sends a medal to each of them.
    /// </summary>
    private void FlyingDogTags(Room room)
    {
        foreach (var panel in panels)
        {
            panel.SendDogTagTo(pvpMePanel);
        }

        foreach (var panel in panels)
        {
            pvpMePanel.SendMedalTo(panel);
        }

        // The pending lists are emptied after the flights so that a later ApplyRoom does not
        // replay them.
        room.DogTagsFromMe = new int[0];
        room.DogTagsToMe = new int[0];
    }

    private void OnPVPInstaPromotedMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        // The handler removes itself and uses currentRoom, the room kept by the last non-null
        // ApplyRoom.
        menu.MenuClosed -= OnPVPInstaPromotedMenuClosed;
        FlyingDogTags(currentRoom);
    }

    private void RoomView_CombatButtonClicked(string rivalGcid, string nick)
    {
		SoundManager.Instance.TryPlayOn<SoundsMap>((m) =>
		{ m.PVPStartButton(); });
        Mediator.BeginFightUser(rivalGcid, nick);
    }

    public void UpdateFakeCells(List<PVPUnit> deck)
    {
        // All cells are reset first, so a null or shorter deck leaves the other cells empty.
        ResetFakeCells();
        if (deck != null)
        {
            foreach (var unit in deck)
            {
                this.SetUnitToCell(unit);
            }
        }
    }

    private void ResetFakeCells()
    {
        foreach (var cell in fakeCells)
        {
            cell.SetValue(CreatureTemplate.CreatureType.None);
        }
    }

    private void SetUnitToCell(PVPUnit unit)
    {
        this.fakeCells[unit.Position].SetValue(unit.CreatureType);
    }

    /// <summary>
    /// An instant show puts the shades straight at their resting offsets. The start and complete
    /// hooks still run, so the FPS request is pushed and then popped.
    /// </summary>
    public override void Show()
    {
        OnStartShow();
        headImageShade.alpha = 1f;
        fakeCellsShade.alpha = 1f;
        this.buttonsShade.anchoredPosition = Vector2.zero;
        this.scrollRectShade.anchoredPosition = Vector2.zero;
        this.headPanelShade.anchoredPosition = Vector2.zero;
        this.textsShade.anchoredPosition = Vector2.zero;
        OnCompleteShow();
    }

    public override void Hide()
    {
        OnStartHide();
        headImageShade.alpha = 0f;
        fakeCellsShade.alpha = 0f;
        // A hidden shade sits one full view height away: the buttons and scroll area go below the
        // view, and the head panel and texts go above it.
        var height = viewRect.rect.height;
        this.buttonsShade.anchoredPosition = new Vector2(0f, -height);
        this.scrollRectShade.anchoredPosition = new Vector2(0f, -height);
        this.headPanelShade.anchoredPosition = new Vector2(0f, height);
        this.textsShade.anchoredPosition = new Vector2(0f, height);
        OnCompleteHide();
    }

    /// <summary>
    /// The animated show fades in only the head image; the fake cells shade keeps its alpha until
    /// OnCompleteShow sets it to 1.
    /// </summary>
    public override void Show(float duration)
    {
        OnStartShow();
        // The previous sequence is killed first, so a show can interrupt a running hide and a hide
        // can interrupt a show.
        TweenUtils.KillAndNull(ref sequence, false);
        sequence = DOTween.Sequence()
                            .Join(headImageShade.DOFade(1f, duration))
                            .Join(this.buttonsShade.DOAnchorPos(Vector2.zero, duration))
                            .Join(this.scrollRectShade.DOAnchorPos(Vector2.zero, duration))
                            .Join(this.headPanelShade.DOAnchorPos(Vector2.zero, duration))
                            .Join(this.textsShade.DOAnchorPos(Vector2.zero, duration))
                            .OnComplete(() => OnCompleteShow())
                            .OnKill(() => sequence = null);
    }

    public override void Hide(float duration)
    {
        OnStartHide();
        TweenUtils.KillAndNull(ref sequence, false);
        var height = viewRect.rect.height;
        // The fake cells shade drops to zero at once, while the other shades move over the full
        // duration.
        sequence = DOTween.Sequence()
                            .Join(headImageShade.DOFade(0f, duration))
                            .Join(fakeCellsShade.DOFade(0f, 0f)) //single frame
                            .Join(this.buttonsShade.DOAnchorPos(new Vector2(0f, -height), duration))
                            .Join(this.scrollRectShade.DOAnchorPos(new Vector2(0f, -height), duration))
                            .Join(this.headPanelShade.DOAnchorPos(new Vector2(0f, height), duration))
                            .Join(this.textsShade.DOAnchorPos(new Vector2(0f, height), duration))
                            .OnComplete(() => OnCompleteHide())
                            .OnKill(() => sequence = null);
    }

    /// <summary>
    /// The high FPS request is keyed by the class name plus "Show", which matches the pop in
    /// OnCompleteShow. The object is activated first so that it is visible while it animates in.
    /// </summary>
    private void OnStartShow()
    {
        FpsManager.Instance.PushHighFps(GetType().Name + "Show");
        gameObject.SetActive(true);
    }

    private void OnCompleteShow()
    {
        FpsManager.Instance.PopFps(GetType().Name + "Show");
        fakeCellsShade.alpha = 1f;
    }

    // Hook
    private void OnEnable()
    {
        // The handlers exist only while the view is enabled, so the timer text updates only then.
        PVPScheduler.Instance.TimerChanged += OnPVPTimerChanged;
        PVPScheduler.Instance.LeagueEnded += OnLeagueEnded;
    }

    // Unhook
    private void OnDisable()
    {
        PVPScheduler.Instance.TimerChanged -= OnPVPTimerChanged;
        PVPScheduler.Instance.LeagueEnded -= OnLeagueEnded;
    }

    private void OnStartHide()
    {
        FpsManager.Instance.PushHighFps(GetType().Name + "Hide");
    }

    private void OnCompleteHide()
    {
        FpsManager.Instance.PopFps(GetType().Name + "Hide");
        // Deactivating the view at the end of a hide also runs OnDisable, which removes the
        // scheduler handlers.
        gameObject.SetActive(false);
    }

    private void OnLeagueEnded()
    {
        Debug.Log("RoomView LeagueEnded");
        // When a league ends, the view asks the mediator for a fresh status.
        Mediator.GetStatus();
        return;
    }

    private void OnPVPTimerChanged(System.TimeSpan timeLeft)
    {
        // A negative remaining time is shown as zero.
        if (timeLeft.Ticks < 0)
            timeLeft = System.TimeSpan.Zero;

        timerText.text = string.Format("{0}: {1}", timerTextTemplate, TimeUtils.GetDurationText(timeLeft, 2));
    }
}
