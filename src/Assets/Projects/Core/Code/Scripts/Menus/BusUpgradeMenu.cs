/*
 * Runs the bus garage screen, where the player upgrades the bus, fits parts into slots, repaints
 * it and plays with its doors. Awake sets up the bus camera with a garage background and builds
 * one slot button per bus slot. Show creates a fresh BusPresenter under that camera, refreshes the
 * upgrade texts and parameter panels, and starts a looping light-blink tween; Hide destroys the
 * presenter and the tween. Slot-button events and the upgrade button change the bus, redraw it and
 * set needSyncOnHide, so Hide calls SyncManager.Synchronize only when something changed. Show must
 * run before Hide or any bus event, because those use busPresenter.
 */
using Billing;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BusUpgradeMenu : WindowMenu
{
    /// <summary>
    /// Resting alpha of darknessGroup; every blink fades back to this and to NormalLight. DarkTime
    /// is the hold between a blink's fade-in and fade-out, and is also the first blink's fade-in
    /// duration.
    /// </summary>
    const float NormalDarkness = 0.6f;
    const float NormalLight = 1f;
    const float DarkTime = 0.01f;
    [SerializeField] private UnitParamPanel unitParamPanelPrefab;
    [SerializeField] private RectTransform unitParamPanelsHolder;
    [SerializeField] private TextV2 nextLevel;
    [SerializeField] private RectTransform nextLevelPlaceHolder;
    [SerializeField] private TextV2 upgradeText;
    [SerializeField] private CostNameplate buttonUpgradeCost;
    [SerializeField] private GreenButton buttonUpgrade;
    [SerializeField] private MaterialGroupReplacer buttonUpgradeMaterial;
    [SerializeField] private BusPresenter busPresenterPrefab;
    [SerializeField] private RectTransform slotButtonsHolder;
    [SerializeField] private ScrollRect slotButtonsScroll;
    [SerializeField] private BusUpgradeScriptable scriptable;
    [SerializeField] private CanvasGroup darknessGroup;
    [SerializeField] private CanvasGroup lightGroup;
    [SerializeField] private TextV2 textButtonBack;
    [SerializeField] private TextV2 textCurrentLevel;
    [SerializeField] private Button doorButton;
    [SerializeField] private Button topDoorButton;
    [SerializeField] private Button busCorpseButton;
    [SerializeField] private Sprite garageSprite;
    [SerializeField] private Image darknessMaskBgL;
    [SerializeField] private Image darknessMaskBgR;

    /// <summary>
    /// Each entry gets one parameter panel, created in this order by UpdateParamsPanels.
    /// </summary>
    static readonly BusManager.Feature[] UpgradePanels = new[]
    {
        BusManager.Feature.Durability,
        BusManager.Feature.Damage,
        BusManager.Feature.Slots
    };

    private BusPresenter busPresenter;
    private Camera busCamera;
    /// <summary>
    /// Set by part, paint and upgrade changes and cleared by Show, so Hide synchronizes only after
    /// a real change made during this showing.
    /// </summary>
    private bool needSyncOnHide = false;
    private Sequence blinkSequence;
    private UnitParamsPanelData[] panels;
    private List<BusSlotButton> slotButtons;
    /// <summary>
    /// Time.fixedTime of the last click on the bus body; clicks more than 0.7 s apart reset
    /// corpseClicks.
    /// </summary>
    private float lastCorpseClickTime;
    private int corpseClicks;
    /// <summary>
    /// Non-null only while SmokeRolling runs; while it is set, further clicks on the bus body are
    /// ignored.
    /// </summary>
    private Coroutine smokeRolling;

    /// <summary>
    /// Pairs one instantiated parameter panel with the feature it shows, so each refresh can call
    /// Init again on the same instance instead of creating a new panel.
    /// </summary>
    private class UnitParamsPanelData
    {
        private BusManager.Feature panelType;
        private UnitParamPanel instance;

        public UnitParamsPanelData(UnitParamPanel prefab, RectTransform holder, BusManager.Feature panelType)
        {
            this.panelType = panelType;

            this.instance = Instantiate(prefab, holder, false);
        }

        public void Update()
        {
            instance.Init(panelType);
        }

        public bool IsWhiteText()
        {
            // UpdateParamsPanels hides the "next level" label only when every panel reports white
            // text here.
            return instance.NextValueColor == UnitParamPanel.TextColor.White;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonUpgrade.onClick.AddListener(OnButtonUpgradeClicked);

        busCamera = MapController.Instance.BusCamera;
        InitCamera();

        // Parts are equipped on the current bus before the slot buttons are built and initialized
        // below.
        CarPartsManager.Instance.EquipPartsWithoutPosition(BusManager.Instance.CurrentBus, CarPartPositionsStorage.Default.Positions);

        slotButtons = new List<BusSlotButton>();
        foreach (var slot in BusManager.Instance.Slots.Values)
        {
            CreateSlotButton(slot);
        }
        UpdateSlotButtons();

        doorButton.onClick.AddListener(OnDoorButtonClicked);
        topDoorButton.onClick.AddListener(OnTopDoorButtonClicked);
        busCorpseButton.onClick.AddListener(OnBusCorpseButtonClicked);
    }

    /// <summary>
    /// ClearCamera also destroys the GarageBG object that InitCamera made. The SoundManager check
    /// lets teardown go on when the sound manager no longer exists.
    /// </summary>
    protected override void OnDestroy()
    {
        if(buttonUpgradeMaterial.enabled)
        {
            buttonUpgradeMaterial.enabled = false;
        }

        ClearCamera();

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsBusUpgrade);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Every subscription here has a matching removal in OnDisable; keep both lists in step, or a
    /// disabled menu will still react to coin, rank, part and paint changes.
    /// </summary>
    private void OnEnable()
    {
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;
        RankStorage.Instance.LevelGained += OnRankChanged;

        CarPartsManager.Instance.PartsChanged += UpdateSlotButtons;
        BusManager.Instance.BusUpgraded += UpdateSlotButtons;
        BusManager.Instance.RequireRedMarkRefresh += UpdateSlotButtons;
        PaintManager.Instance.PaintsChanged += UpdateSlotButtons;

        SetupDarknesMask(darknessMaskBgL);
        SetupDarknesMask(darknessMaskBgR);
    }

    private void OnDisable()
    {
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
        RankStorage.Instance.LevelGained -= OnRankChanged;

        CarPartsManager.Instance.PartsChanged -= UpdateSlotButtons;
        BusManager.Instance.BusUpgraded -= UpdateSlotButtons;
        BusManager.Instance.RequireRedMarkRefresh -= UpdateSlotButtons;
        PaintManager.Instance.PaintsChanged -= UpdateSlotButtons;
    }

    /// <summary>
    /// Sizes one side mask to half the HUD canvas width. Example: canvas 1000 wide gives half =
    /// 500. A sprite 800 wide keeps its own width and becomes a horizontal fill from the left with
    /// fillAmount 500/800 = 0.625. A sprite 400 wide is stretched to 500 and tiled.
    /// </summary>
    private void SetupDarknesMask(Image img)
    {
        var width = ((RectTransform)MapController.Instance.CanvasHUD.transform).sizeDelta.x;
        var half = width * 0.5f;
        if (half < img.sprite.bounds.size.x)
        {
            img.rectTransform.sizeDelta = new Vector2(img.sprite.bounds.size.x, img.rectTransform.sizeDelta.y);
            img.type = Image.Type.Filled;
            img.fillMethod = Image.FillMethod.Horizontal;
            img.fillOrigin = 0;
            img.fillAmount = half / img.sprite.bounds.size.x;
        }
        else
        {
            img.rectTransform.sizeDelta = new Vector2(half, img.rectTransform.sizeDelta.y);
            img.type = Image.Type.Tiled;
        }
    }

    /// <summary>
    /// Re-inits every button, then hands each one only the new parts that no earlier button already
    /// shows. Example: slot A has new parts {p1, p2} and slot B has {p2, p3}, so A shows p1 and p2
    /// and B shows only p3.
    /// </summary>
    void UpdateSlotButtons()
    {
        foreach (var sb in slotButtons)
        {
            sb.InitBusButton();
        }
        var previousSlotsNewParts = new List<OwnedPart>();
        foreach (var sb in slotButtons)
        {
            var slotNewParts = BusManager.Instance.GetNewPartsInSlot(sb.SlotID);
            var existsNewParts = slotNewParts.Where(p => !previousSlotsNewParts.Contains(p)).ToList();
            foreach (var p in existsNewParts)
            {
                previousSlotsNewParts.Add(p);
            }
            sb.SetNewParts(existsNewParts);
        }
    }

    /// <summary>
    /// The prefab depends on the slot's button type. The menu subscribes to the button's events
    /// before Setup, and passes the scroll viewport to it.
    /// </summary>
    void CreateSlotButton(BusManager.Slot info)
    {
        var prefab = scriptable.GetButtonPrefab(info.ButtonType);
        var button = Instantiate(prefab);
        button.transform.SetParent(slotButtonsHolder, false);
        button.BusRepainted += OnBusRepainted;
        button.PartRemoved += OnPartRemoved;
        button.PartPlaced += OnPartPlaced;
        button.OpeningPutItemMenu += OnSlotButtonOpeningPutItemMenu;
        button.Setup(info, slotButtonsScroll.viewport);

        slotButtons.Add(button);
    }

    private void OnSlotButtonOpeningPutItemMenu()
    {
        // Stops the slot strip from still sliding under the menu that is opening.
        slotButtonsScroll.StopMovement();
    }

    void OnPartPlaced(OwnedPart part)
    {
        needSyncOnHide = true;
        busPresenter.SpawnPart(part);
        SoundManager.Instance.TryPlayOn<SoundsBusUpgrade>(m => m.PlayBusPartMount(true));
        StopSomokeRolling();
        busPresenter.Skin.LayerEffects.StartRollingTouch();
        UpdateInterface();
        UpdateSlotButtons();
    }

    /// <summary>
    /// When the part is removed only to make way for a replacement, only the model is updated here;
    /// sound, effects and the interface and slot refresh are skipped.
    /// </summary>
    void OnPartRemoved(OwnedPart part, bool replacing)
    {
        needSyncOnHide = true;
        busPresenter.RemovePart(part);
        if (!replacing)
        {
            SoundManager.Instance.TryPlayOn<SoundsBusUpgrade>(m => m.PlayBusPartMount(false));
            StopSomokeRolling();
            busPresenter.Skin.LayerEffects.StartRollingTouch();
            UpdateInterface();
            UpdateSlotButtons();
        }
    }

    /// <summary>
    /// Respawns the whole bus model in the current paint rather than recoloring it. Unlike part
    /// changes, this does not refresh the interface or the slot buttons.
    /// </summary>
    void OnBusRepainted()
    {
        needSyncOnHide = true;
        SoundManager.Instance.TryPlayOn<SoundsBusUpgrade>(m => m.PlayBusSpray());
        busPresenter.SpawnBus(PaintManager.Instance.Current);
        StopSomokeRolling();
        busPresenter.Skin.LayerEffects.StartRollingTouch();
    }

    void OnCoinsChanged(int current, int delta)
    {
        UpdateInterface();
    }

    void OnRankChanged()
    {
        UpdateInterface();
    }

    /// <summary>
    /// The presenter is created lazily and is destroyed in Hide, so each showing builds a new one.
    /// The offset places it in the bus camera's view, and the debug controller is added only in
    /// non-production editor runs. The door handlers added here are removed in Hide.
    /// </summary>
    public override void Show()
    {
        base.Show();
        UpdateInterface();

        if (busPresenter == null)
        {
            busPresenter = Instantiate(busPresenterPrefab);
            busPresenter.transform.SetParent(MapController.Instance.BusCamera.transform, false);
            var offset = new Vector3(-59, 10, 50);
            busPresenter.transform.localPosition += offset;
            busPresenter.ShadowZ = 100f;
            if (!Game.IsProduction && Application.isEditor)
            {
                busPresenter.gameObject.AddComponent<BusDebugController>().Init(busPresenter);
            }
        }
        busPresenter.SpawnBus(PaintManager.Instance.Current);

        busPresenter.DoorTopLastFrameReached += OnTopDoorLastFrame;
        busPresenter.DoorAnimationEvent += OnDoorAnimationEvent;

        busCamera.gameObject.SetActive(true);
        needSyncOnHide = false;

        MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);

        // Any running blink is killed first so two looping sequences never drive the same groups.
        if (blinkSequence != null)
        {
            blinkSequence.Kill();
            blinkSequence = null;
        }
        darknessGroup.alpha = NormalDarkness;
        lightGroup.alpha = NormalLight;

        blinkSequence = DOTween.Sequence();

        // Timeline of one loop. Blink 1 starts at 3: darkness goes to 1 and light to 0.1 in 0.01
        // s, holds 0.01, fades back in 0.1 and ends at 3.12. With the 1.5 s gap, blink 2 runs from
        // 4.62 to 4.77 (0.7/0.7). After a 0.1 s gap, blink 3 runs from 4.87 to 5.02 (0.7/0.3). The
        // loop then repeats forever.
        float time = 3f;
        AppendBlink(DarkTime, 0.1f, NormalLight, 0.1f, ref time);
        time += 1.5f;
        AppendBlink(0.07f, 0.07f, 0.7f, 0.7f, ref time);
        time += 0.1f;
        AppendBlink(0.07f, 0.07f, 0.7f, 0.3f, ref time);
        blinkSequence.SetLoops(-1);
        // Clears the field whenever the tween is killed, so later checks see no running sequence.
        blinkSequence.OnKill(() =>
        {
            blinkSequence = null;
        });

        // Scrolls the slot strip back to its left end on every showing.
        slotButtonsScroll.horizontalNormalizedPosition = 0f;
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        busPresenter.Skin.LayerEffects.Jump();
    }

    /// <summary>
    /// Inserts tweens at absolute times, then advances time by fadeIn + DarkTime + fadeOut, so the
    /// next blink can be placed after a gap the caller adds.
    /// </summary>
    void AppendBlink(float fadeInTime, float fadeOutTime, float darkness, float light, ref float time)
    {
        blinkSequence.Insert(time, darknessGroup.DOFade(darkness, fadeInTime));
        blinkSequence.Insert(time, lightGroup.DOFade(light, fadeInTime));
        time += fadeInTime;
        time += DarkTime;
        blinkSequence.Insert(time, darknessGroup.DOFade(NormalDarkness, fadeOutTime));
        blinkSequence.Insert(time, lightGroup.DOFade(NormalLight, fadeOutTime));
        time += fadeOutTime;
    }

    /// <summary>
    /// Needs the presenter created in Show. Smoke is stopped before the presenter is destroyed,
    /// because StopSomokeRolling reads from it.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        StopSomokeRolling();
        MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
        busPresenter.DoorTopLastFrameReached -= OnTopDoorLastFrame;
        busPresenter.DoorAnimationEvent -= OnDoorAnimationEvent;
        Destroy(busPresenter.gameObject);
        busPresenter = null;
        buttonUpgrade.RequireGlow = false;

        busCamera.gameObject.SetActive(false);

        if (needSyncOnHide)
        {
            SyncManager.Instance.Synchronize();
        }

        if (blinkSequence != null)
        {
            blinkSequence.Kill();
            blinkSequence = null;
        }
    }

    /// <summary>
    /// An orthographic size is half the view height, so the camera shows Screen.height / zoom world
    /// units. Example: height 1080 and zoom 2 give size 270, a view 540 units tall. The background
    /// sits 190 units in front of the camera.
    /// </summary>
    private void InitCamera()
    {
        MapController.Instance.ToggleUI(MapController.MapUIStates.HideBgUI);
        busCamera.orthographicSize = Screen.height / (2f * ScreenUtils.GetZoomForHUD());
        var bgObj = new GameObject("GarageBG");
        bgObj.transform.SetParent(busCamera.transform, false);
        bgObj.transform.localPosition = new Vector3(0, 0, 190);
        var bgSprite = bgObj.AddComponent<SpriteRenderer>();
        bgSprite.sprite = garageSprite;
    }

    /// <summary>
    /// Destroys every child of the bus camera, which includes the garage background and any
    /// presenter still attached.
    /// </summary>
    private void ClearCamera()
    {
        if (MapController.Instance != null)
        {
            MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
        }
        busCamera.gameObject.SetActive(false);
        busCamera.transform.DestroyChilds();
    }

    /// <summary>
    /// Refreshes all texts, the upgrade button and the parameter panels. It runs on Show, on coin
    /// and rank changes, and after part changes and upgrades.
    /// </summary>
    private void UpdateInterface()
    {
        textButtonBack.text = LocalizationManager.Instance.Get("gui.btn.back");

        nextLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.nextLevel");
        var levelPattern = LocalizationManager.Instance.Get("gui.menu.levelNumber");
        textCurrentLevel.text = string.Format(levelPattern, BusManager.Instance.Level);

        var hasMoreLevels = !BusManager.Instance.MaxLevelReached;
        buttonUpgrade.gameObject.SetActive(hasMoreLevels);
        // The material replacer is switched off first, so each call turns it on again only while
        // the rank is too low.
        if (buttonUpgradeMaterial.enabled)
        {
            buttonUpgradeMaterial.enabled = false;
        }
        if (hasMoreLevels)
        {
            buttonUpgradeCost.SetCost(InGameCurrencies.Coins, BusManager.Instance.UpgradeCost);
            var hasCoins = BusManager.Instance.UpgradeAvailableByCoins;
            var hasRank = BusManager.Instance.UpgradeAvailableByRank;
            // Glow needs both enough coins and enough rank; either one alone is not enough.
            buttonUpgrade.RequireGlow = hasCoins && hasRank;
            if (hasRank)
            {
                var nextLevel = BusManager.Instance.Level + 1;
                upgradeText.text = string.Format(
                    LocalizationManager.Instance.Get("gui.menu.bus.upgradeText"),
                    nextLevel);
                upgradeText.color = Colors.GreenAvailableText;
            }
            else
            {
                var reqLevel = BusManager.Instance.Level + 1;
                upgradeText.text = string.Format(
                    LocalizationManager.Instance.Get("gui.menu.bus.needRank"),
                    reqLevel);
                upgradeText.color = Colors.MoneyTextInsufficient;
            }
            if(!buttonUpgradeMaterial.enabled && !hasRank)
            {
                buttonUpgradeMaterial.enabled = true;
            }
        }
        else
        {
            upgradeText.text = LocalizationManager.Instance.Get("gui.menu.upgrade.maxLevelReached");
            upgradeText.color = Colors.GreenAvailableText;
        }

        UpdateParamsPanels();
    }

    /// <summary>
    /// Panels are built once, on first use, and then only re-initialized. The next-level label is
    /// replaced by its placeholder when all panels show white next values.
    /// </summary>
    private void UpdateParamsPanels()
    {
        if (panels == null)
        {
            panels = new UnitParamsPanelData[UpgradePanels.Length];
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i] = new UnitParamsPanelData(unitParamPanelPrefab, unitParamPanelsHolder, UpgradePanels[i]);
            }
        }

        foreach(var panel in panels)
        {
            panel.Update();
        }

        var placeNextLevelText = panels.All(panel => panel.IsWhiteText());
        nextLevel.gameObject.SetActive(!placeNextLevelText);
        nextLevelPlaceHolder.gameObject.SetActive(placeNextLevelText);
    }

    /// <summary>
    /// The checks run in order: max level, then rank, then coins. A missing rank only shows a
    /// warning with the next level number.
    /// </summary>
    private void OnButtonUpgradeClicked()
    {
        if (BusManager.Instance.MaxLevelReached)
        {
            throw new Exception("Upgrade button shouldn't be active if max level reached");
        }
        if (!BusManager.Instance.UpgradeAvailableByRank)
        {
            WarningMessageManager.Instance.ShowMessage(string.Format(
                LocalizationManager.Instance.Get("gui.menu.upgrade.needRank"),
                BusManager.Instance.Level + 1));
            return;
        }
        // When coins are short, the cost is wrapped as a coin QuestReward and passed to
        // ShopUtils.TrySpendCurrency; a false result ends the click.
        if (!BusManager.Instance.UpgradeAvailableByCoins)
        {
            var costReward = new QuestReward();
            int cost = BusManager.Instance.UpgradeCost;
            costReward.Currencies[InGameCurrencies.Coins] = cost;
            if (!ShopUtils.TrySpendCurrency(costReward))
            {
                return;
            }
            else
            {
                throw new Exception();
            }
        }

        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.Upgrade());
        BusManager.Instance.Upgrade();
        needSyncOnHide = true;
        busPresenter.Skin.LayerEffects.Jump();
        UpdateInterface();
    }

    /// <summary>
    /// Three clicks, each within 0.7 s of the previous one, start the smoke effect. Example: clicks
    /// at 1.0, 1.5 and 2.1 reach three. Clicks at 1.0 and then 1.8 reset the count, because 1.7
    /// &lt; 1.8. Clicks that do not reach three only play a rolling touch.
    /// </summary>
    void OnBusCorpseButtonClicked()
    {
        if (smokeRolling != null)
        {
            return;
        }
        if (lastCorpseClickTime + 0.7f < Time.fixedTime)
        {
            corpseClicks = 0;
        }
        lastCorpseClickTime = Time.fixedTime;
        ++corpseClicks;
        if (corpseClicks >= 3)
        {
            corpseClicks = 0;
            smokeRolling = StartCoroutine(SmokeRolling());
            SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.StartMission());
        }
        else
        {
            busPresenter.Skin.LayerEffects.StartRollingTouch();
        }
    }

    /// <summary>
    /// Sets the roll to the down state, rolls with -1, and starts smoke on every part's emitter.
    /// After 2 s it stops through StopSomokeRolling, which also clears smokeRolling.
    /// </summary>
    IEnumerator SmokeRolling()
    {
        busPresenter.Skin.LayerEffects.SetRollToDown(0);
        busPresenter.Skin.LayerEffects.StartRolling(-1);
        foreach (var smoke in busPresenter.SmokeByParts)
        {
            smoke.StartSmoke(FxBlackSmoke.SmokeSettings.None);
        }
        yield return new WaitForSeconds(2f);
        StopSomokeRolling();
    }

    /// <summary>
    /// Also called by part, paint and Hide handlers when no coroutine is running, so it always
    /// stops the smoke and the rolling. It needs busPresenter to exist.
    /// </summary>
    void StopSomokeRolling()
    {
        if (smokeRolling != null)
        {
            StopCoroutine(smokeRolling);
            smokeRolling = null;
        }
        foreach (var smoke in busPresenter.SmokeByParts)
        {
            smoke.StopSmoke();
        }
        busPresenter.Skin.LayerEffects.StopRolling();
    }

    /// <summary>
    /// Shows and plays the open clip; OnTopDoorLastFrame then chains it into close.
    /// </summary>
    void OnTopDoorButtonClicked()
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(m.SourceGuiAddit, false));
        busPresenter.Skin.SetDoorTopAnimation(BusSkin.DoorTopAnimation.open);
        busPresenter.Skin.DoorTop.gameObject.SetActive(true);
        busPresenter.Skin.DoorTop.Restart();
    }

    /// <summary>
    /// Called when a top-door clip ends. An open clip is followed by close, and a close clip hides
    /// the door object again.
    /// </summary>
    void OnTopDoorLastFrame()
    {
        switch (busPresenter.Skin.CurrentDoorTopAnimation)
        {
            case BusSkin.DoorTopAnimation.open:
                busPresenter.Skin.SetDoorTopAnimation(BusSkin.DoorTopAnimation.close);
                busPresenter.Skin.DoorTop.Restart();
                break;
            case BusSkin.DoorTopAnimation.close:
                busPresenter.Skin.DoorTop.gameObject.SetActive(false);
                break;
            default:
                Debug.LogWarning("Unexpected CurrentDoorTopAnimation: " + busPresenter.Skin.CurrentDoorTopAnimation);
                break;
        }
    }

    void OnDoorAnimationEvent(RepaintableAnimation animation)
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(m.SourceGuiAddit, false));
    }

    void OnDoorButtonClicked()
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(m.SourceGuiAddit, true));
        busPresenter.Skin.DoorAnimation.Restart();
    }

    /// <summary>
    /// Gives no initializer and no after-present action, and sets stopSavingState to true.
    /// </summary>
    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
