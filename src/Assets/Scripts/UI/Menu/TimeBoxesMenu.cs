/*
 * Runs the time-boxes window. It keeps one panel per box from the TimeBoxes singleton, rebuilds
 * the panels only when the box count changes, and refreshes them once a second through a coroutine
 * started in Show. While enabled, it listens for box state changes, tutorial completion, the
 * skip-video quest and visual changes to the Spins currency. A Spins change pays out any pending
 * clock reward and redraws the clock progress bar. Panel claim clicks come back here: the box
 * reward is claimed, then handed to the panel to animate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimeBoxesMenu : WindowMenu {
    [SerializeField] TextV2 caption;
    [SerializeField] TextV2 subcaption;
    [SerializeField] RectTransform panelsHolder;
    [SerializeField] TimeBoxesMenuPanel panelPrefab;

    [SerializeField] RectTransform bottomPanel;
    [SerializeField] PrefabInstance buttonWatchVideoInstance;
    [SerializeField] RectTransform groupButtonWatchVideo;

    [SerializeField] ProgressBar clocksBar;
    [SerializeField] Image clocksBarPack;
    [SerializeField] Image clocksBarBigIcon;
    [SerializeField] SpriteHolder spriteHolderShopBoxesBig;

    /// <summary>
    /// Kept in the same order as the TimeBoxes box indices, because Init pairs panels[i] with
    /// GetBoxInfo(i).
    /// </summary>
    List<BaseTimeBoxesMenuPanel> panels = new List<BaseTimeBoxesMenuPanel>();
    WatchVideoButton buttonWatchVideo;

    SkipTimeBoxCoinsVideoQuest VideoQuest => SpecialQuestManager.Instance.SkipTimeBoxCoinsVideo;
    /// <summary>
    /// Resolved on first access and cached, so the call in Awake creates the instance.
    /// </summary>
    WatchVideoButton WatchVideoButton => buttonWatchVideo ?? (buttonWatchVideo = buttonWatchVideoInstance.GetInstance<WatchVideoButton>());

    protected override void Awake() {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        
        caption.text = CommonMenu.Localize("menu.TimeBoxes.Caption");
        subcaption.text = CommonMenu.Localize("menu.TimeBoxes.Subcaption");
        
        // Clears children placed in the holder, so the holder starts empty like the panels list.
        for (int i = panelsHolder.transform.childCount - 1; i >= 0; i--) {
            Destroy(panelsHolder.transform.GetChild(i).gameObject);
        }

        // Example: a HUD height of 400 gives 80 extra, so y = round(20) - 20 = 0; a height of 320
        // gives y = -20.
        int extraPanelHeight = ScreenUtils.GetHUDHeight() - 320;

        bottomPanel.anchoredPosition = new Vector2(0, Mathf.RoundToInt(extraPanelHeight * 0.25f) - 20);

        WatchVideoButton.Clicked += OnWatchVideoClicked;
        WatchVideoButton.Init(global::WatchVideoButton.TextType.SpeedUp);
    }

    void CreatePanels() {
        var needCount = TimeBoxes.Instance.GetBoxCount();
        // Existing panels are reused when the count matches; Init re-initializes them either way.
        if (panels.Count == needCount)
            return;
        
        for (int i = panelsHolder.transform.childCount - 1; i >= 0; i--) {
            Destroy(panelsHolder.transform.GetChild(i).gameObject);
        }
        panels.Clear();

        foreach (var boxInfo in TimeBoxes.Instance.BoxInfos) {
            var panel = Instantiate(panelPrefab);
            // Passing false keeps the prefab's local layout instead of its world position.
            panel.transform.SetParent(panelsHolder, false);
            panel.ButtonClaimClicked += OnPanelButtonClaimClicked;
            panel.ButtonCheatClicked += OnPanelButtonCheatClicked;
            panels.Add(panel);
        }
    }
    
    public void Init() {
        // Claims any finished video reward before the box states are read.
        if (VideoQuest.IsWaitingForClaim)
            VideoQuest.ClaimReward(false);

        TimeBoxes.Instance.TimeBoxesMenuShowed();

        CreatePanels();
        
        // Relies on panels having at least GetBoxCount entries, one created per BoxInfos item.
        for (int i = 0, count = TimeBoxes.Instance.GetBoxCount(); i < count; i++) {
            var boxInfo = TimeBoxes.Instance.GetBoxInfo(i);
            var panel = panels[i];
            panel.Init(boxInfo, i);
        }
    }

    void OnEnable() {
        TimeBoxes.Instance.BoxStateChanged += OnBoxStateChanged;
        TimeBoxes.Instance.TutorialCompleted += OnTutorialCompleted;
        VideoQuest.VideoAvailabilityChanged += OnVideoAvailabilityChanged;
        VideoQuest.VideoFinished += OnVideoFinished;
        // Applies the current availability at once, since the event only reports later changes.
        OnVideoAvailabilityChanged(VideoQuest.IsVideoAvailable);
        
        MoneyManager.Instance.CurrencyVisualChanged[InGameCurrencies.Spins] += OnCurrencyVisualChanged;
        
        // Runs on every enable, so clocks gained while the menu was hidden are paid out and shown.
        ProcessClockReward();
        RefreshClockBar();
    }

    void OnDisable() {
        TimeBoxes.Instance.BoxStateChanged -= OnBoxStateChanged;
        TimeBoxes.Instance.TutorialCompleted -= OnTutorialCompleted;
        VideoQuest.VideoAvailabilityChanged -= OnVideoAvailabilityChanged;
        VideoQuest.VideoFinished -= OnVideoFinished;
        
        MoneyManager.Instance.CurrencyVisualChanged[InGameCurrencies.Spins] -= OnCurrencyVisualChanged;
    }

    public override void Show() {
        base.Show();
        // Each Show starts a new loop; Unity stops it when this GameObject is deactivated.
        StartCoroutine(CoUpdateTimers());
    }

    IEnumerator CoUpdateTimers() {
        // The first refresh comes after half a second, then every second, with no exit of its own.
        yield return new WaitForSeconds(0.5f);
        while (true) {
            Refresh();
            yield return new WaitForSeconds(1f);
        }
    }

    void Refresh() {
        foreach (var panel in panels) {
            panel.Refresh();
        }
    }

    void OnCurrencyVisualChanged(int current, int delta) {
        ProcessClockReward();
        RefreshClockBar();
    }

    void RefreshClockBar() {
        var progress = TimeBoxes.Instance.GetClockBoxOpeningProgress();

        // Example: 3 of 10 clocks gives a fill of 0.3 and the text "3/10".
        clocksBar.Progress = progress.CurrentClocks / (float) progress.NeedClocks;
        clocksBar.Text = $"{progress.CurrentClocks}/{progress.NeedClocks}";
        
        clocksBarPack.sprite = spriteHolderShopBoxesBig.GetSprite("box_" + progress.Box);
        clocksBarPack.SetNativeSize();
    }
    
    void ProcessClockReward() {
        // A null result means nothing is due; otherwise the flight starts from the centre of the
        // clock bar pack icon.
        var reward = TimeBoxes.Instance.ProcessClockReward();
        if (reward != null) {
            Game.Instance.FlyingRewardAnimator.AnimateReward(
                reward,
                (rewardType, positions) => {
                    positions.StartPosition = new FlyingMoney.AnimPosition(clocksBarPack.rectTransform.GetWorldCenter());
                }
            );
        }
    }

    void OnPanelButtonClaimClicked(BaseTimeBoxesMenuPanel panel) {
        // The big clock-bar icon is passed as the fly destination for Spins.
        QuestReward reward = panel.BoxInfo.ClaimRewardWithAnimating();
        panel.AnimateFlyingReward(reward, clocksBarBigIcon);
    }
    
    void OnPanelButtonCheatClicked(BaseTimeBoxesMenuPanel panel) {
        // The force-end cheat does nothing in production builds.
        if (Game.IsProduction)
            return;

        panel.BoxInfo.ForceEnd();
    }

    void OnBoxStateChanged(TimeBoxInfo info) {
        // Matched by reference; events for boxes without a panel are ignored.
        var panel = panels.Find(p => p.BoxInfo == info);
        if (panel != null) {
            panel.Refresh();
        }
    }

    void OnTutorialCompleted() {
        // Runs the full Init again, which rebuilds panels if the box count changed.
        Init();
    }

    void OnVideoAvailabilityChanged(bool isAvailable) {
        groupButtonWatchVideo.gameObject.SetActive(isAvailable);
    }

    void OnWatchVideoClicked() {
        VideoQuest.PlayVideo();
    }

    void OnVideoFinished() {
        // Claims the reward as soon as the video ends while this menu is enabled.
        if (VideoQuest.IsWaitingForClaim)
            VideoQuest.ClaimReward(false);
    }
}
