/*
 * Shows one unit card in an upgrade menu, either for a human person or for a human item, keyed by
 * a CreatureType essence id. Refresh reloads the creature and its unlock info. It then takes the
 * locked (hire) path or the hired path, and each path fills the parameter panels, the middle
 * Use/Hire button and one bottom section picked through BottomPartsSelector by SectionType. For
 * persons, pooled UnitUpgradePanel objects stand for each reached rank, and their slot events feed
 * previews into the parameter panels. SwitchMenuMode turns an upgrade mode on or off by disabling
 * swipes, showing a fade and tweening the panels and viewport, and OnDeactivated undoes that state
 * without animation. An upgrade click checks bus level, inserted items and money before the base
 * animation runs, and OnUpgradeAnimationCompleted applies the upgrade and refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The generic argument makes the base essence id a CreatureType, which this class reads back
/// through UnitId.
/// </summary>
public class UnitUpgradeContent : UpgradeableContent<CreatureTemplate.CreatureType> {
    /// <summary>
    /// Жестко закодированные на панели стоимости, которые не надо прятать при неинициализации.
    /// </summary>
    const int DefaultItemsCountForDemonstration = 3;

    /// <summary>
    /// None hides both middle buttons. Use and Hire show their own button, but only while upgrade
    /// mode is off.
    /// </summary>
    enum MiddleButtonType {
        None, Use, Hire
    }

    /// <summary>
    /// Values are cast to int and written to BottomPartsSelector.ActiveSectionIndex, so they must
    /// match the section order. MaxLevel aliases NeedBusLevel (2), so both states share one section
    /// and differ only in text. Upgradable follows the alias as 3, and AutomaticUpgrade is pinned
    /// at 5.
    /// </summary>
    enum SectionType {
        None = -1,
        EmptySpace,
        Exclusive, // а также Weekly Event
        NeedBusLevel,
        MaxLevel = NeedBusLevel,
        Upgradable,
        AutomaticUpgrade = 5 // solid unit should be upgraded by it's own,
    }
    
    [Space]
    [Header("Unit Upgrade Content")]
    [SerializeField] Image unitIcon;
    /// <summary>
    /// Persons take their icon from this holder and items from spriteHolderHumanItem, both keyed by
    /// the UnitId string.
    /// </summary>
    [SerializeField] SpriteHolder spriteHolderUnitsX2;
    [SerializeField] SpriteHolder spriteHolderHumanItem;
    [SerializeField] GridLayoutGroup gridDebugButtonsStats;
    /// <summary>
    /// Index i of each debug list acts on ParamPanels[i]; OnDebugButtonStatClicked recovers i with
    /// IndexOf on the matching list.
    /// </summary>
    [SerializeField] List<Button> debugButtonsMinus;
    [SerializeField] List<Button> debugButtonsPlus;

    /// <summary>
    /// RefreshBottomNeedBusLevel shows it with the bus hint, and RefreshBottomMaxLevel hides it.
    /// </summary>
    [SerializeField] TextV2 textUnderNeedBusLevel; //Контроллить не поведнцией а вручную.
    [SerializeField] Transform busButtonHolder;
    
    [SerializeField] TextV2 textHire;
    [SerializeField] TextV2 textUpgradeToLevel;
    /// <summary>
    /// Shared by the NeedBusLevel and MaxLevel states, which use the same section; each state
    /// writes its own string here.
    /// </summary>
    [SerializeField] TextV2 textNeedBusLevel;

    [SerializeField] MaterialGroupReplacer unitIconMaterial;
    /// <summary>
    /// Slot i shows the reserved item for upgrade slot i, and its Text is handed to the upgrade
    /// animation as that stat's target.
    /// </summary>
    [SerializeField] SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField] Button buttonOpenBusMenu;
    /// <summary>
    /// One instance serves both the shop-bundle and the weekly-event variant; Refresh on
    /// ExclusiveUnitSection chooses which.
    /// </summary>
    [SerializeField] PrefabInstance exclusiveSection;
    [SerializeField] PrefabInstance automaticUpgradeSection;
    /// <summary>
    /// Resolved on first use through the CostMana property rather than in Awake.
    /// </summary>
    [SerializeField] PrefabInstance prefabInstanceCostMana;
    [SerializeField] OfferIndicator saleImage;
    [SerializeField] OfferIndicator discountStar;
    [SerializeField] Button buttonUse;
    [SerializeField] TextV2 textButtonUse;
    [SerializeField] Button buttonHire;
    /// <summary>
    /// Cost display of the hire button, filled by SetCostForButtonWithGlow in RefreshMiddleButton.
    /// </summary>
    [SerializeField] CostNameplate hireButton;
    [SerializeField] Transform upgradeSlotsHolder;
    [SerializeField] UnitAbilitiesPanel unitAbilitiesPanel;
    [SerializeField] SpriteHolder spriteHolder;
    [SerializeField] Image image;

    [SerializeField] Button buttonReset;

    [SerializeField] TextV2 lvlText;
    [SerializeField] RectTransform lvlIcon;

    [SerializeField] ScrollRect scrollRect;
    /// <summary>
    /// Sized to the full HUD in Awake and shown only while upgrade mode is on. Its button leaves
    /// that mode.
    /// </summary>
    [SerializeField] Image upgradeFade;
    [SerializeField] Button upgradeFadeButton;

    /// <summary>
    /// Its minHeight is 68 for a normal bottom section and 18 for the empty one, and SwitchMenuMode
    /// tweens it to 0 and back to 68.
    /// </summary>
    [SerializeField] LayoutElement bottomSection;
    [SerializeField] RectMask2D bottomSectionMask;
    [SerializeField] AnimatedTiledImage legendaryBorder;
    /// <summary>
    /// Index 0 is used for None and Regular categories and index 1 for Golden.
    /// </summary>
    [SerializeField] SectionSelector selectorLevelIcon;

    /// <summary>
    /// Cached from localization in Awake. Init shows nextLevelText for human items and
    /// changeStatsText for persons.
    /// </summary>
    string nextLevelText = string.Empty;
    string changeStatsText = string.Empty;

    /// <summary>
    /// Holds one panel per reached rank, taken from upgradePanelsPool. Each new panel is moved to
    /// sibling index 1, so the newest rank sits directly under the title.
    /// </summary>
    List<UnitUpgradePanel> upgradePanels = new List<UnitUpgradePanel>();

    UnitUpgradeManager.UnitUpgradeRecord upgradeRecord;
    CreatureTemplate creature;
    UnitsManager.UnlockInfo unlockInfo;
    bool isPerson;
    bool isItem;
    /// <summary>
    /// Set to the inverse of SwipeHandler.IsEnabled in SwitchMenuMode. While true, the hired
    /// refresh leaves the bottom section alone and the middle buttons stay hidden.
    /// </summary>
    bool upgradeModeEnabled;
    /// <summary>
    /// Cleared by each sequence's OnKill callback. It is killed on Init, before every mode switch
    /// and in OnDestroy.
    /// </summary>
    Sequence switchMenuModeSequence;
    CostMana costMana;
    /// <summary>
    /// Both balloons are passed by ref to BalloonMsgManager.CheckBalloon, which decides whether to
    /// spawn or keep them.
    /// </summary>
    BalloonMessage tutorialBuyUnitMessage;
    BalloonMessage tutorialChangeUnitStatsMessage;
    /// <summary>
    /// The one upgrade panel currently in edit mode. Starting edit on another panel cancels this
    /// one first.
    /// </summary>
    UnitUpgradePanel editedUpgradePanel;
    /// <summary>
    /// Non-null only while this content holds panels taken from it, which happens only for persons
    /// given a pool.
    /// </summary>
    UnitUpgradePanelPool upgradePanelsPool;

    CreatureTemplate.CreatureType UnitId {
        get { return EssenceId; }
    }

    CostMana CostMana {
        get { return costMana ?? (costMana = prefabInstanceCostMana.GetInstance<CostMana>()); }
    }

    /// <summary>
    /// Validates the small panel count and caches texts. In debug simulation it attaches repeat
    /// handlers to the stat buttons, then creates slots and wires every button and event this card
    /// uses.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        if (smallCharPanels.Length != DefaultItemsCountForDemonstration) {
            throw new Exception("smallCharPanels.Length is " + smallCharPanels.Length);
        }

        nextLevelText = LocalizationManager.Instance.Get("gui.menu.upgrade.nextLevel");
        changeStatsText = LocalizationManager.Instance.Get("gui.menu.upgrade.changeStats");
        gridDebugButtonsStats.gameObject.SetActive(Settings.Instance.LocalSave.DebugSimulation);
        // Each debug button gets a RepeatButton, and every Clicked call applies the stat change as
        // many times as RepeatButton.GetRepeatMultiplier returns for that repeat count.
        if (Settings.Instance.LocalSave.DebugSimulation) {
            //achtung! was one single bind, but extract to list just to easy create temporary pairs.
            foreach (var debugButton in debugButtonsMinus) {
                var repeatable = debugButton.gameObject.AddComponent<RepeatButton>();
                repeatable.Clicked += (repeatCount) => {
                    for (int i = 0; i < RepeatButton.GetRepeatMultiplier(repeatCount); i++) {
                        OnDebugButtonStatClicked(debugButton, false);
                    }
                };
            }
            foreach (var debugButton in debugButtonsPlus) {
                var repeatable = debugButton.gameObject.AddComponent<RepeatButton>();
                repeatable.Clicked += (repeatCount) => {
                    for (int i = 0; i < RepeatButton.GetRepeatMultiplier(repeatCount); i++) {
                        OnDebugButtonStatClicked(debugButton, true);
                    }
                };
            }
        }
        // Stays hidden until RefreshAsHired decides whether stats can be changed.
        buttonReset.gameObject.SetActive(false);

        // Creates three slots up front. RefreshBottomUpgradable later initializes
        // DefaultItemsCountForDemonstration slots, which is also three.
        CreateSlots(3);

        buttonOpenBusMenu.onClick.AddListener(OnButtonOpenBusMenuClicked);
        exclusiveSection.GetInstance<ExclusiveUnitSection>().ButtonClicked += OnExclusiveSectionButtonClicked;
        automaticUpgradeSection.GetInstance<AutomaticUpgradeSection>().ButtonClicked += OnButtonOpenBusMenuClicked;
        buttonUse.onClick.AddListener(OnButtonUseClicked);
        buttonHire.onClick.AddListener(OnButtonHireClicked);
        
        // The reset button enters the stat-change mode through OnChangeUnitStatsButtonClicked
        // rather than clearing slots.
        buttonReset.onClick.AddListener(OnChangeUnitStatsButtonClicked);

        // These two subscriptions are removed in OnDestroy, provided MapController.Instance still
        // exists then.
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckBuyUnitTutorial;
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckChangeUnitStatsTutorial;
        unitAbilitiesPanel.RequestCloseBalloons += CloseEveryInfoBalloons;

        // The fade covers the whole HUD so that a tap anywhere outside the content leaves upgrade
        // mode.
        var HUDHeight = ScreenUtils.GetHUDHeight();
        var HUDWidth = ScreenUtils.GetHUDWidth();
        upgradeFade.rectTransform.sizeDelta = new Vector2(HUDWidth, HUDHeight);
        upgradeFadeButton.onClick.AddListener(OnUpgradeFadeButtonClicked);
    }

    void OnEnable() {
        // Cost changes refresh the card only while it is enabled; OnDisable removes the same
        // handler.
        UnitsManager.Instance.NeedCheckUnitsCost += Refresh;
    }

    void OnDisable() {
        UnitsManager.Instance.NeedCheckUnitsCost -= Refresh;
    }

    /// <summary>
    /// The base Init runs first because everything after it reads EssenceId. The upgrade record
    /// must be loaded before SetUpUpgradePanels, which uses its CurrentRank. Any mode-switch tween
    /// left from the previous essence is killed.
    /// </summary>
    public void Init(UpgradeableMenu<CreatureTemplate.CreatureType> menu, CreatureTemplate.CreatureType essenceId, UnitUpgradePanelPool pool) {
        Init(menu, essenceId);
        upgradeRecord = UnitUpgradeManager.Instance.GetRecord(essenceId);
        creature = UnitsManager.Instance.GetCreature(essenceId);
        SetUpUpgradePanels(pool);
        TweenUtils.KillAndNull(ref switchMenuModeSequence, false);
        TextNextLevel.text = UnitsManager.IsHumanItem(EssenceId) ? nextLevelText : changeStatsText;
        // The award sprite name is built from the buy currency in lower case, so Coins gives
        // "award_coins". Without a buy condition the sprite keeps its previous value.
        if (creature.BuyCondition != null) {
            image.sprite = spriteHolder.GetSprite(string.Format("award_{0}", creature.BuyCondition.Currency.ToString().ToLowerInvariant()));
        }
    }

    /// <summary>
    /// Returns the previous essence's panels to their pool before taking new ones, so a reused card
    /// never keeps stale ranks. Only a person with a non-null pool gets panels for ranks 1 to
    /// CurrentRank. With panels present the content is pinned at the top (pivot y 1, anchored y
    /// 116.5); for items or a missing pool it is centred at zero.
    /// </summary>
    void SetUpUpgradePanels(UnitUpgradePanelPool pool) {
        if (upgradePanelsPool != null) { //Возвратить старые панели в пул.
            foreach (var panel in upgradePanels) {
                upgradePanelsPool.ReturnObject(panel);
            }
            upgradePanels.Clear();
            upgradePanelsPool = null;
        }
        if (pool != null && UnitsManager.IsHumanPerson(EssenceId)) { //Получить новые панели.
            upgradePanelsPool = pool;
            AddUpgradePanels(upgradeRecord.CurrentRank);
            //Показать/спрятать панели по потребности.
            if (upgradePanels.Count > 0) {
                scrollRect.content.pivot = new Vector2(0.5f, 1);
                scrollRect.content.anchoredPosition = new Vector2(0, 116.5f);
            }
        } else {
            scrollRect.content.pivot = new Vector2(0.5f, 0.5f);
            scrollRect.content.anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Adds one panel per rank starting at 1. For rank 3 it adds panels 1, 2 and 3, and because
    /// each goes to sibling index 1 they end up ordered 3, 2, 1 under the title.
    /// </summary>
    void AddUpgradePanels(int totalLevelsNumber) {
        for (int i = 1; i <= totalLevelsNumber; i++) {
            AddUpgradePanel().Init(ItemsTarget, EssenceId, i);
        }
    }

    /// <summary>
    /// A new panel starts hidden and is revealed only when upgrade mode shows all panels. Its five
    /// events route slot edits, item arrival and upgrade requests back to this card.
    /// </summary>
    UnitUpgradePanel AddUpgradePanel() {
        var context = upgradePanelsPool.Get();
        context.transform.SetParent(scrollRect.content, false);
        context.transform.SetSiblingIndex(1); // под тайтлом  
        context.Hide();
        context.EditButtonClicked += OnUpgradePanelEditButtonClicked;
        context.ItemHasReachedPosition += OnUpgradePanelItemHasReachedPosition;
        context.SetUpgradeButtonClicked += OnUpgradePanelSetUpgradeButtonClicked;
        context.ItemInserted += OnUnitUpgradePanelItemInserted;
        context.SlotCleared += OnUnitUpgradePanelSlotCleared;
        upgradePanels.Add(context);
        return context;
    }

    /// <summary>
    /// Returns the first parameter panel bound to that upgrade type, or null if none is.
    /// </summary>
    UnitParamPanel GetParamPanel(UnitUpgradeManager.UpgradeType upgradeType) {
        return ParamPanels.FirstOrDefault(x => x.UnitUpgradeType == upgradeType);
    }

    /// <summary>
    /// Maps the slot to its upgrade type for this creature, clears that stat's preview and
    /// re-evaluates whether any panel still needs the next-level caption.
    /// </summary>
    void OnUnitUpgradePanelSlotCleared(int slotIndex) {
        var type = UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature);
        var panel = GetParamPanel(type);
        if (panel != null) {
            panel.SetEmptyValue();
            TextNextLevel.gameObject.SetActive(ParamPanels.Any(p => p.HaveNextLevelText));
        }
    }

    /// <summary>
    /// Previews the inserted item's value for the slot's stat at the given upgrade level, then
    /// updates the next-level caption the same way as clearing a slot does.
    /// </summary>
    void OnUnitUpgradePanelItemInserted(CollectableItem item, int slotIndex, int upgradeLevel) {
        var type = UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature);
        var panel = GetParamPanel(type);
        if (panel != null) {
            panel.SetNewValue(item.GetValue(type), upgradeLevel);
            TextNextLevel.gameObject.SetActive(ParamPanels.Any(p => p.HaveNextLevelText));
        }
    }

    /// <summary>
    /// Plays the upgrade animation on the parameter panels of the three slot stats, passing Refresh
    /// as the third callback to each of them.
    /// </summary>
    void OnUpgradePanelSetUpgradeButtonClicked(UnitUpgradePanel panel) {
        const int defaultPanelsCount = 3;
        for (int i = 0; i < defaultPanelsCount; i++) {
            UnitUpgradeManager.UpgradeType type = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            var panelInfo = GetParamPanel(type);
            panelInfo.AnimateUpgrade(() => { }, null, Refresh);
        }
    }

    /// <summary>
    /// Keeps at most one panel in edit mode. Switching to another panel cancels the old one and
    /// refreshes to drop its preview, while clicking the same panel again changes nothing.
    /// </summary>
    void OnUpgradePanelEditButtonClicked(UnitUpgradePanel panel) {
        if (editedUpgradePanel != null && editedUpgradePanel != panel) {
            editedUpgradePanel.CancelEditMode();
            Refresh();
        }
        editedUpgradePanel = panel;
    }

    /// <summary>
    /// Blinks the unit icon once a dragged item reaches its slot.
    /// </summary>
    void OnUpgradePanelItemHasReachedPosition() {
        BlinkUnitIcon();
    }

    void ClearUpgradePanels() {
        foreach (var panel in upgradePanels) {
            upgradePanelsPool.ReturnObject(panel);
        }
        upgradePanels.Clear();
    }

    /// <summary>
    /// Level 0, which the locked path always passes, hides the level badge entirely.
    /// </summary>
    void UpdateLevelIconText(int level) {
        lvlIcon.gameObject.SetActive(level != 0);
        if (level != 0) {
            lvlText.text = level.ToString();
        }
    }

    /// <summary>
    /// Reloads the creature and unlock info on every call because hiring and upgrading change them.
    /// Anything that is neither a person nor an item throws. Locked units take the hire path and
    /// all others the hired path. Golden units get the legendary border and level icon section 1,
    /// None and Regular get section 0 without a border, and any other category leaves both
    /// unchanged.
    /// </summary>
    public override void Refresh() {
        creature = UnitsManager.Instance.GetCreature(UnitId);
        unlockInfo = UnitsManager.Instance.GetUnitUnlockInfo(creature);
        isPerson = UnitsManager.IsHumanPerson(creature.UnitId);
        isItem = UnitsManager.IsHumanItem(creature.UnitId);
        if (!isPerson && !isItem) {
            throw new InvalidOperationException("Invalid UnitId: " + UnitId);
        }
        if (unlockInfo.IsLocked) {
            RefreshAsAvailableToHire();
        } else {
            RefreshAsHired();
        }
        CheckBuyUnitTutorial();
        switch (creature.UpgradeCategory) {
            case CreatureTemplate.CreatureUpgradeCategory.None:
            case CreatureTemplate.CreatureUpgradeCategory.Regular:
                legendaryBorder.gameObject.SetActive(false);
                selectorLevelIcon.ActiveSectionIndex = 0;
                break;

            case CreatureTemplate.CreatureUpgradeCategory.Golden:
                legendaryBorder.gameObject.SetActive(true);
                selectorLevelIcon.ActiveSectionIndex = 1;
                break;
        }
    }

    /// <summary>
    /// UpdateParamsPanels must run first because the number of panels it filled decides how many
    /// panels, debug buttons and stat lines stay visible. The rest sets the caption, icon, cost,
    /// offer marks and abilities that both paths share.
    /// </summary>
    void CommonRefresh(bool denyDebugButtons) {
        int unitParamPanelIndex = UpdateParamsPanels();
        bool enableDebugButtons = Settings.Instance.LocalSave.DebugSimulation && !denyDebugButtons;
        Caption.text = LocalizationManager.Instance.Get("unit." + UnitId);
        UpdateImageIcon();
        gridDebugButtonsStats.gameObject.SetActive(enableDebugButtons);
        HideExcessParamPanels(unitParamPanelIndex);
        HideExcessDebugButtons(enableDebugButtons, unitParamPanelIndex);
        UpdateStatsLines(unitParamPanelIndex);
        CostMana.Init(UnitsManager.Instance.GetUnitCost(UnitId));
        saleImage.Init(UnitId, false);
        discountStar.Init(UnitId, false);
        unitAbilitiesPanel.Refresh(UnitId);
    }

    /// <summary>
    /// Hired path. The reset button appears only when stats can be changed and the unit is not
    /// Golden. Use is offered unless the unit is already selected for battle. The bottom shows max
    /// level, automatic upgrade for Golden units, nothing new while upgrade mode is on, a bus-level
    /// requirement, or the upgrade offer, in that order of checks.
    /// </summary>
    void RefreshAsHired() {
        // Debug stat buttons are offered only for persons.
        CommonRefresh(denyDebugButtons: isItem);
        if (UnitsManager.Instance.CanChangeUnitStats(creature.UnitId) && creature.UpgradeCategory != CreatureTemplate.CreatureUpgradeCategory.Golden) {
            buttonReset.gameObject.SetActive(true);
            CheckChangeUnitStatsTutorial();
        } else {
            buttonReset.gameObject.SetActive(false);
        }
        int level;
        bool maxLevel;
        GetLevelData(out level, out maxLevel);
        bool alreadySelected = UnitsManager.Instance.UnitsSelectedForBattle.Contains(creature.UnitId);
        if (!alreadySelected) {
            RefreshMiddleButton(MiddleButtonType.Use);
        } else {
            RefreshMiddleButton(MiddleButtonType.None);
        }
        UpdateLevelText(level);
        UpdateLevelIconText(level);
        // The icon material effect is off for hired units and on for locked ones, as
        // RefreshAsAvailableToHire sets it.
        unitIconMaterial.enabled = false;
        if (maxLevel) {
            RefreshBottomMaxLevel();
        } else {
            int upgradeCost, upgradeLevel;
            bool needBusLevel;
            GetUpgradeData(out upgradeCost, out upgradeLevel, out needBusLevel);

            if (creature.UpgradeCategory == CreatureTemplate.CreatureUpgradeCategory.Golden) {
                RefreshBottomAutomaticUpgrade();
            } else {
                if (upgradeModeEnabled) {
                    // do not refresh bottom.
                } else {
                    if (needBusLevel) {
                        RefreshBottomNeedBusLevel(upgradeLevel);
                    } else {
                        // Items never show the cost in grayscale; persons do when the reserved
                        // items cannot level the unit up.
                        bool isGrayScaleActive = !isItem && !Menu.ReservedItems.CanLevelUp(UnitId);
                        RefreshBottomUpgradable(upgradeCost, isGrayScaleActive, level);
                        CheckUpgradeTutorialBalloon();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the three small panels with the reserved items in slot order. With two reserved items,
    /// slots 0 and 1 get them and slot 2 gets null.
    /// </summary>
    void RefreshUpgradedParams() {
        var items = Menu.ReservedItems.GetItems(UnitId);
        for (int i = 0; i < DefaultItemsCountForDemonstration; i++) {
            var collectableItem = i < items.Count ? items[i] : null;
            smallCharPanels[i].Init(UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature), collectableItem);
        }
    }

    /// <summary>
    /// No upgrade tutorial balloon appears while the card is inactive, while a buy balloon is
    /// pending for any person, or once the upgrade tutorial is passed. Otherwise it appears only
    /// for a person that can be upgraded.
    /// </summary>
    protected override bool CanShowUpgradeTutorialBalloon() {
        if (!IsContentActive) {
            return false;
        }
        if (MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForAnyHumanPerson()) {
            return false;
        }
        if (TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade")) {
            return false;
        }
        return UnitsManager.IsHumanPerson(UnitId) && UnitsManager.Instance.CanUpgradeHumanUnit(UnitId);
    }

    /// <summary>
    /// The creature null check covers StateChanged firing before Init has loaded a creature, since
    /// the handler is attached in Awake. The balloon is anchored on the hire button.
    /// </summary>
    void CheckBuyUnitTutorial() {
        var needShow = IsContentActive && creature != null && MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForHumanPerson(creature.UnitId);
        MapController.Instance.BalloonMsgManager.CheckBalloon(needShow, ref tutorialBuyUnitMessage, BuyUnitTutorialBalloonSpawner);
    }

    /// <summary>
    /// Unlike the buy check, this condition looks at any human person rather than this unit. The
    /// balloon is anchored on the reset button.
    /// </summary>
    void CheckChangeUnitStatsTutorial() {
        var needShow = IsContentActive && creature != null && MapController.Instance.UnitUpgradeBalloonController.NeedUnitChangeStatBalloonForAnyHumanPerson();
        MapController.Instance.BalloonMsgManager.CheckBalloon(needShow, ref tutorialChangeUnitStatsMessage, ChangeUnitStatsTutorialBalloonSpawner);
    }

    BalloonMessage BuyUnitTutorialBalloonSpawner() {
        var message = LocalizationManager.Instance.Get("gui.balloon.buyUnitTutorial.unitCard");
        return MapController.Instance.BalloonMsgManager.SpawnBalloon(message, buttonHire.transform);
    }

    BalloonMessage ChangeUnitStatsTutorialBalloonSpawner() {
        var message = LocalizationManager.Instance.Get("gui.balloon.changeUnitTutorial.btn.change");
        return MapController.Instance.BalloonMsgManager.SpawnBalloon(message, buttonReset.transform);
    }

    /// <summary>
    /// Locked path, shown at level 0 with the icon material on, no debug buttons and no reset
    /// button. Hire appears only if in-game currency can buy the unit. The bottom prefers the shop
    /// bundle (told whether coins also work), then the weekly event, and otherwise an empty short
    /// section.
    /// </summary>
    void RefreshAsAvailableToHire() {
        CommonRefresh(denyDebugButtons: true);
        UpdateLevelText(0);
        UpdateLevelIconText(0);
        unitIconMaterial.enabled = true;
        buttonReset.gameObject.SetActive(false);

        bool availableByCoins = UnitsManager.Instance.CanGetLockedUnitByInGameCurrency(creature);
        if (availableByCoins) {
            RefreshMiddleButton(MiddleButtonType.Hire);
        } else {
            RefreshMiddleButton(MiddleButtonType.None);
        }

        bool availableByBundle = UnitsManager.Instance.CanGetLockedUnitByBundle(creature);
        bool availableByWeeklyEvent = UnitsManager.Instance.CanGetLockedUnitByWeeklyEvent(creature);

        if (availableByBundle) {
            RefreshBottomExclusive(availableByCoins);
        } else if (availableByWeeklyEvent) {
            RefreshBottomWeeklyEvent();
        } else {
            RefreshBottomEmpty(); //nothing available
        }
    }

    /// <summary>
    /// Sets the icon at native size and hands the same Image to the base class as EssenceImage.
    /// </summary>
    void UpdateImageIcon() {
        var spriteSource = isPerson ? spriteHolderUnitsX2 : spriteHolderHumanItem;
        unitIcon.sprite = spriteSource.GetSprite(UnitId.ToString());
        unitIcon.SetNativeSize();
        EssenceImage = unitIcon;
    }

    /// <summary>
    /// Shows a minus/plus pair only for filled panels. With five filled panels, pairs 0 to 4 are
    /// shown and any later pair is hidden.
    /// </summary>
    void HideExcessDebugButtons(bool enableDebugButtons, int unitParamPanelIndex) {
        if (!enableDebugButtons) { return; }
        for (int i = 0; i < ParamPanels.Count; i++) {
            if (i < debugButtonsMinus.Count) {
                debugButtonsMinus[i].gameObject.SetActive(i < unitParamPanelIndex);
                debugButtonsPlus[i].gameObject.SetActive(i < unitParamPanelIndex);
            }
        }
    }

    /// <summary>
    /// Returns how many ParamPanels were filled: 5 for any person and 3 to 5 for items. The
    /// next-level caption checks only those filled panels, because later ones may still hold data
    /// from another unit.
    /// </summary>
    int UpdateParamsPanels() {
        int result = isPerson ? InitHumanParamPanels(creature) : InitHumanItemsParamPanels(creature);
        TextNextLevel.gameObject.SetActive(ParamPanels.Take(result).Any(p => p.HaveNextLevelText));
        return result;
    }

    /// <summary>
    /// Hire fills its cost from GetCost in the creature's buy currency; None changes no text. Both
    /// buttons are then shown or hidden from the state, and upgrade mode hides them regardless.
    /// </summary>
    void RefreshMiddleButton(MiddleButtonType state) {
        switch (state) {
            case MiddleButtonType.Hire:
                int consts = UnitsManager.Instance.GetCost(creature.UnitId);
                SetCostForButtonWithGlow(creature.BuyCondition.Currency, hireButton, buttonHire, consts);
                textHire.text = LocalizationManager.Instance.Get("gui.menu.upgrade.hire");
                break;

            case MiddleButtonType.Use:
                textButtonUse.text = LocalizationManager.Instance.Get("gui.btn.use");
                break;
        }
        buttonUse.gameObject.SetActive(state == MiddleButtonType.Use && !upgradeModeEnabled);
        buttonHire.gameObject.SetActive(state == MiddleButtonType.Hire && !upgradeModeEnabled);
    }

    /// <summary>
    /// Upgrade slots are shown only for persons. The caption names the next level, so level 4 reads
    /// as an upgrade to 5.
    /// </summary>
    void RefreshBottomUpgradable(int upgradeCost, bool isGrayScaleActive, int lvl) {
        upgradeSlotsHolder.gameObject.SetActive(isPerson);
        if (isPerson) {
            InitSlots(DefaultItemsCountForDemonstration);
        }
        RefreshUpgradedParams();

        textUpgradeToLevel.text = string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.upgradeToLvl"), lvl + 1);

        SetUpgradeCost(upgradeCost, isGrayScaleActive);
        BottomPartsSelector.ActiveSectionIndex = (int) SectionType.Upgradable;
        SetBottomSectionMinHeight();
    }

    /// <summary>
    /// needBusLevel is the level handed on from GetUpgradeData: the requirement level for persons,
    /// or the current item level plus one for items.
    /// </summary>
    void RefreshBottomNeedBusLevel(int needBusLevel) {
        textNeedBusLevel.text = string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), needBusLevel);
        textUnderNeedBusLevel.gameObject.SetActive(true);
        textUnderNeedBusLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.tryUpgradeBus");
        busButtonHolder.gameObject.SetActive(true);
        BottomPartsSelector.ActiveSectionIndex = (int) SectionType.NeedBusLevel;
        SetBottomSectionMinHeight();
    }

    /// <summary>
    /// Reuses the bus-level section with the max-level text and hides its hint and bus button.
    /// </summary>
    void RefreshBottomMaxLevel() {
        textNeedBusLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.maxLevelReached");
        textUnderNeedBusLevel.gameObject.SetActive(false);
        busButtonHolder.gameObject.SetActive(false);
        BottomPartsSelector.ActiveSectionIndex = (int) SectionType.MaxLevel;
        SetBottomSectionMinHeight();
    }

    void RefreshBottomExclusive(bool availableByCoins) {
        exclusiveSection.GetInstance<ExclusiveUnitSection>().Refresh(ExclusiveUnitSection.SectionType.ShopBundle, new ExclusiveUnitSection.Options { AvailableByCoins = availableByCoins });
        BottomPartsSelector.ActiveSectionIndex = (int) SectionType.Exclusive;
        SetBottomSectionMinHeight();
    }

    void RefreshBottomAutomaticUpgrade() {
        BottomPartsSelector.ActiveSectionIndex = (int) SectionType.AutomaticUpgrade;
        SetBottomSectionMinHeight();
    }

    /// <summary>
    /// The event variant is used only when the NeedWinEvent flag is locked; any other flag
    /// combination reaching here throws with the unit and its flags.
    /// </summary>
    void RefreshBottomWeeklyEvent() {
        if (unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedWinEvent)) {
            exclusiveSection.GetInstance<ExclusiveUnitSection>().Refresh(ExclusiveUnitSection.SectionType.Event, null);
            BottomPartsSelector.ActiveSectionIndex = (int) SectionType.Exclusive;
            SetBottomSectionMinHeight();
        } else {
            throw new Exception("Refresh bottom any locker, but no suitable locking flag: " + creature.UnitId + " " + unlockInfo.LockedFlags);
        }
    }

    void RefreshBottomEmpty() {
        BottomPartsSelector.ActiveSectionIndex = (int) SectionType.EmptySpace;
        SetBottomSectionMinHeight(true);
    }

    /// <summary>
    /// 68 is the normal bottom height and 18 the empty one. SwitchMenuMode tweens the same field
    /// between 0 and 68.
    /// </summary>
    void SetBottomSectionMinHeight(bool empty = false) {
        bottomSection.minHeight = empty ? 18 : 68;
    }

    /// <summary>
    /// Persons read their rank from UnitUpgradeManager and items their level from
    /// BattleItemUpgradeManager; any other unit throws.
    /// </summary>
    void GetLevelData(out int lvl, out bool maxLvlReached) {
        if (isPerson) {
            lvl = UnitUpgradeManager.Instance.GetRecord(UnitId).CurrentRank;
            maxLvlReached = UnitUpgradeManager.Instance.IsMaxLevelReached(UnitId);
        } else if (isItem) {
            lvl = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId);
            maxLvlReached = BattleItemUpgradeManager.Instance.IsMaxLevelReached(UnitId);
        } else {
            throw new Exception("Unexpected unit: " + UnitId);
        }
    }

    /// <summary>
    /// For persons a bus level is needed when the requirement's level exceeds the bus level, so a
    /// requirement of 6 with bus level 5 gives true. For items the target level is the current
    /// level plus one, and the bus check is left to BattleItemUpgradeManager.
    /// </summary>
    void GetUpgradeData(out int upgradeCost, out int upgradeLevel, out bool needBusLevel) {
        if (isPerson) {
            var req = UnitUpgradeManager.Instance.GetRequirement(UnitId);
            upgradeCost = req.UpgradeCost;
            upgradeLevel = req.UpgradeLevel;
            needBusLevel = upgradeLevel > BusManager.Instance.Level;
        } else if (isItem) {
            upgradeCost = BattleItemUpgradeManager.Instance.GetUpgradeCost(UnitId);
            upgradeLevel = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId) + 1;
            needBusLevel = BattleItemUpgradeManager.Instance.NeedNewBusLevelToUpgrade(UnitId);
        } else {
            throw new Exception("Unexpected unit: " + UnitId);
        }
    }

    /// <summary>
    /// Always fills five panels: Health, then Ranged if the creature has a weapon or Melee if not,
    /// then Speed, Fortune and PrepareTime. ParamPanels must therefore hold at least five entries.
    /// </summary>
    int InitHumanParamPanels(CreatureTemplate creature) {
        int i = 0;
        ParamPanels[i++].Init(creature, UnitUpgradeManager.UpgradeType.Health);
        if (creature.Weapon != null) {
            ParamPanels[i++].Init(creature, UnitUpgradeManager.UpgradeType.Ranged);
        } else {
            ParamPanels[i++].Init(creature, UnitUpgradeManager.UpgradeType.Melee);
        }
        ParamPanels[i++].Init(creature, UnitUpgradeManager.UpgradeType.Speed);
        ParamPanels[i++].Init(creature, UnitUpgradeManager.UpgradeType.Fortune);
        ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);

        return i;
    }

    /// <summary>
    /// Each item type has its own panel list; armed tells upgradable panels whether the unit is
    /// available. Counts are 3 for barrel, medkit, generator and nitrogen, 4 for turret and
    /// molotov, and 5 for red barrel. Any other id throws.
    /// </summary>
    int InitHumanItemsParamPanels(CreatureTemplate creature) {
        int i = 0;
        bool armed = UnitsManager.Instance.IsHumanUnitAvailable(creature);
        switch (creature.UnitId) {
            case CreatureTemplate.CreatureType.item_barrel:
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.HitPoints, armed);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;

            case CreatureTemplate.CreatureType.item_medkit:
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.Radius);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Healing, armed);
                break;

            case CreatureTemplate.CreatureType.item_generator:
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Duration, armed);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;

            case CreatureTemplate.CreatureType.item_turret:
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.HitPoints, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.ReloadTime, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, armed);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;

            case CreatureTemplate.CreatureType.item_molotov:
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Density, armed);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.Duration);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.Radius);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;

            case CreatureTemplate.CreatureType.item_red_barrel:
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.HitPoints, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.MedkitRadius, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Density, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, armed);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;

            case CreatureTemplate.CreatureType.item_nitrogen:
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.DensityAndHp, armed);
                ParamPanels[i++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, armed);
                ParamPanels[i++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;

            default:
                throw new InvalidOperationException("Unexpected UnitId: " + creature.UnitId);
        }
        return i;
    }

    /// <summary>
    /// Closes balloons and drops every reserved item for this unit before refreshing, so the slots
    /// come back empty.
    /// </summary>
    protected void ResetSlots() {
        CloseEveryInfoBalloons();
        Menu.ReservedItems.RemoveItems(creature.UnitId);
        Refresh();
    }

    /// <summary>
    /// Closes this menu without restoring earlier menus, opens TeamMenu if it is not already
    /// showing, and then asks it to place this unit.
    /// </summary>
    void OnButtonUseClicked() {
        Menu.RaiseMenuClosedWithOptions(CommonMenu.CloseOptions.BlockRestoringMenus); // UNITY-728 fix: сделать как было в MenuManager для World Map.

        var teamMenu = MenuManager.Instance.GetMenu<TeamMenu>();
        if (!teamMenu.IsShowing) {
            MenuManager.Instance.Present<TeamMenu>(m => m.Init(), MenuManager.PresentMenuOptions.None);
        }
        teamMenu.ShowUnitToUsePanel(UnitId);
    }

    /// <summary>
    /// Locked units reach this only by error and throw. Persons and items use separate upgrade
    /// rules.
    /// </summary>
    protected override void OnUpgradeButtonClicked() {
        if (unlockInfo.IsLocked) {
            throw new Exception("Trying to upgrade locked unit: " + creature.UnitId);
        }

        if (UnitsManager.IsHumanPerson(UnitId)) {
            OnUpgradeUnitButtonClicked();
        } else {
            OnUpgradeItemButtonClicked();
        }
    }

    /// <summary>
    /// Checks run in order: bus level (with a warning), inserted items, then money, and the first
    /// failure stops the upgrade. isBusUpgradable tells the animation whether the following rank is
    /// also within the current bus level. Each slot's stat is mapped to its small panel text;
    /// Dictionary.Add throws if two slots resolve to the same stat.
    /// </summary>
    void OnUpgradeUnitButtonClicked() {
        var req = UnitUpgradeManager.Instance.GetRequirement(UnitId);
        bool needBusLevel = req.UpgradeLevel > BusManager.Instance.Level;

        if (needBusLevel) {
            WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), req.UpgradeLevel));
            return;
        }
        if (!AreItemsInserted()) {
            return;
        }
        if (!IsEnoughMoney(req.UpgradeCost)) {
            return;
        }

        var nextReq = UnitUpgradeManager.Instance.GetNextRequirement(UnitId);
        bool isBusUpgradable = nextReq != null && nextReq.UpgradeLevel <= BusManager.Instance.Level;

        // Keeping the content pinned at the top lets it scroll to the panel added after the
        // upgrade.
        scrollRect.content.SetPivot(new Vector2(0.5f, 1)); // Закрепить top, чтобы контент можно было скроллить по только добавленную панель.

        var paramToTextMap = new Dictionary<UnitUpgradeManager.UpgradeType, TextV2>();
        for (int i = 0; i < DefaultItemsCountForDemonstration; i++) {
            paramToTextMap.Add(UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature), smallCharPanels[i].Text);
        }
        bool forUnitCollection = true;
        AnimateUpgrade(forUnitCollection, isBusUpgradable, paramToTextMap);
    }

    /// <summary>
    /// Items need no inserted items. The warning names the bus level above the current one, and no
    /// stat text map is passed to the animation.
    /// </summary>
    void OnUpgradeItemButtonClicked() {
        bool needBusLevel = BattleItemUpgradeManager.Instance.NeedNewBusLevelToUpgrade(UnitId);
        if (needBusLevel) {
            WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), BusManager.Instance.Level + 1));
            return;
        }
        if (!IsEnoughMoney(BattleItemUpgradeManager.Instance.GetUpgradeCost(UnitId))) {
            return;
        }
        bool forUnitCollection = true;
        AnimateUpgrade(forUnitCollection, false, null);
    }

    /// <summary>
    /// Ignores hidden panels and panels that are not upgradable unit stats. Otherwise it changes
    /// the stat by one in the chosen direction and refreshes.
    /// </summary>
    void OnDebugButtonStatClicked(Button button, bool add) {
        var group = add ? debugButtonsPlus : debugButtonsMinus;
        int index = group.IndexOf(button);
        var panel = ParamPanels[index];
        if (!panel.gameObject.activeSelf) {
            return;
        }

        if (panel.CurrentPanelType != UnitParamPanel.PanelType.UnitUpgradableParam) {
            return;
        }
        var type = panel.UnitUpgradeType;
        UnitUpgradeManager.Instance.DebugChangeStat(UnitId, type, add ? +1 : -1);
        Refresh();
    }

    void OnResetStatsButtonClicked() {
        ResetSlots();
        Refresh();
    }

    /// <summary>
    /// Only persons can change stats; items throw. Tutorial progress is recorded and its balloon
    /// closed before the mode switch.
    /// </summary>
    void OnChangeUnitStatsButtonClicked() {
        if (isPerson) {
            TutorialStorage.Instance.UpdateTutorial("tutorialChangeUnitStats", 0);
            if (tutorialChangeUnitStatsMessage != null) {
                tutorialChangeUnitStatsMessage.Close();
            }
            SwitchMenuMode();
        } else {
            throw new InvalidOperationException("Unexpected UnitId: " + creature.UnitId + ". Humans Items not supported");
        }
    }

    void OnUpgradeFadeButtonClicked() {
        SwitchMenuMode();
    }

    /// <summary>
    /// Toggles swiping and sets upgrade mode to the opposite. Entering enables scrolling, hides the
    /// middle buttons, sends the coins bar back and refreshes every panel's slots. It then shows
    /// the panels over 0.2 s, enables the mask and collapses the bottom to 0. Leaving reverses this
    /// and refreshes only when the tween completes.
    /// </summary>
    void SwitchMenuMode() {
        SwipeHandler.IsEnabled = !SwipeHandler.IsEnabled;
        upgradeModeEnabled = !SwipeHandler.IsEnabled;
        upgradeFade.gameObject.SetActive(upgradeModeEnabled);
        TweenUtils.KillAndNull(ref switchMenuModeSequence, false);
        if (upgradeModeEnabled) {
            scrollRect.enabled = upgradeModeEnabled;
            RefreshMiddleButton(MiddleButtonType.None);
            MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
            for (int i = 0; i < upgradePanels.Count; i++) {
                upgradePanels[i].RefreshSlots();
            }
            switchMenuModeSequence = DOTween.Sequence();
            switchMenuModeSequence.AppendCallback(() => {
                foreach (var panel in upgradePanels) {
                    panel.Show(0.2f);
                }
            }).AppendInterval(0.2f).AppendCallback(() => bottomSectionMask.enabled = true).Append(
                DOTween.To(() => bottomSection.minHeight, newMinHeight => bottomSection.minHeight = newMinHeight, 0, 0.1f)).OnKill(() => switchMenuModeSequence = null);
            // Content shorter than the HUD is re-centred; taller content stays pinned at the top
            // so it can scroll.
            if (scrollRect.content.rect.height < ScreenUtils.GetHUDHeight()) {
                switchMenuModeSequence.AppendCallback(() => { scrollRect.content.SetPivot(new Vector2(0.5f, 0.5f)); });
            }
            // The growth is computed once when the sequence is built. With a HUD 1200 high and a
            // viewport 400 high, the size delta becomes 780 (1200 - 400 - 20).
            switchMenuModeSequence.Append(scrollRect.viewport.DOSizeDelta(new Vector2(0, ScreenUtils.GetHUDHeight() - scrollRect.viewport.rect.height - 20), 0.1f));
        } else {
            if (editedUpgradePanel != null) {
                editedUpgradePanel.CancelEditMode();
            }
            MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
            // Exit order: shrink the viewport, pin the content to the top, hide the panels,
            // restore the bottom height to 68, drop the mask, then move the content back to y
            // 116.5.
            switchMenuModeSequence = DOTween.Sequence().Append(scrollRect.viewport.DOSizeDelta(Vector2.zero, 0.1f)).AppendCallback(() => {
                scrollRect.content.SetPivot(new Vector2(0.5f, 1f));
                foreach (var panel in upgradePanels) {
                    panel.Hide(0.2f);
                }
            }).Append(DOTween.To(() => bottomSection.minHeight, newMinHeight => bottomSection.minHeight = newMinHeight, 68, 0.2f)).AppendCallback(() => bottomSectionMask.enabled = false).
                Append(scrollRect.content.DOAnchorPosY(116.5f, 0.2f)).OnComplete(() => {
                    // The Refresh here redraws the bottom section that the hired path skipped
                    // while upgrade mode was on.
                    scrollRect.enabled = upgradeModeEnabled;
                    Refresh();
                }).OnKill(() => {
                    switchMenuModeSequence = null;
                });
        }
    }

    void OnButtonOpenBusMenuClicked() {
        MenuManager.Instance.Present<BusUpgradeMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }

    /// <summary>
    /// The bundle variant opens the offer menu on the active shop bundle. The event variant opens
    /// the weekly event menu and throws if that feature is unavailable. Any other variant throws.
    /// </summary>
    void OnExclusiveSectionButtonClicked(ExclusiveUnitSection section) {
        switch (section.CurrentSectionType) {
            case ExclusiveUnitSection.SectionType.ShopBundle:
                MenuManager.Instance.Present<OfferMenu>(m => m.InitActiveShopBundle(), MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;

            case ExclusiveUnitSection.SectionType.Event:
                if (!WeeklyEventManager.Instance.IsFeatureAvailable) {
                    throw new Exception("Trying to open weekly event menu, but event feature is not available");
                }
                MenuManager.Instance.Present<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;

            default:
                throw new Exception("Unexpected section: " + section.CurrentSectionType);
        }
    }

    /// <summary>
    /// Builds a price in the unit's buy currency and stops if it cannot be spent. Only a Coins
    /// purchase reports its cost as coinsCost; any other currency reports 0. Actual removal is
    /// passed to SetUnitBought as an action. A newly bought person is then given its first upgrade
    /// at the current bus level. A failed purchase after a successful spend check throws.
    /// </summary>
    void OnButtonHireClicked() {
        int cost = UnitsManager.Instance.GetCost(creature.UnitId);
        var currency = creature.BuyCondition.Currency;
        var price = new QuestReward();
        price.Currencies[currency] = cost;
        if (!Billing.ShopUtils.TrySpendCurrency(price, true, false)) {
            return;
        }
        var buyMethod = UnitsManager.Instance.IGCToUBM(currency);
        int coinsCost = currency == InGameCurrencies.Coins ? cost : 0;
        Action removeCurrency = () => MoneyManager.Instance.RemoveCurrency(creature.BuyCondition.Currency, cost);
        bool bought = UnitsManager.Instance.SetUnitBought(UnitId, true, buyMethod, removeCurrency, coinsCost);
        if (bought) {
            if (UnitsManager.IsHumanPerson(UnitId)) {
                TutorialStorage.Instance.UpdateTutorial("tutorialBuyUnit", 0);
                UnitUpgradeManager.Instance.Upgrade(UnitId, UnitsManager.Instance.GetUpgradeCategory(UnitId), BusManager.Instance.Level);
            }
            Refresh();
            SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.GainRankOrUnit());
            BlinkUnitIcon();
            new ShakeAnimation().Shake(transform, transform.localPosition, 3);
        } else {
            throw new InvalidOperationException("Failed to buy unit for coins, unit: " + UnitId);
        }
    }

    /// <summary>
    /// Runs the base completion first, then applies the person or item upgrade, refreshes the card
    /// and marks the menu for sync on hide.
    /// </summary>
    protected override void OnUpgradeAnimationCompleted() {
        base.OnUpgradeAnimationCompleted();
        bool forUnitCollection = UnitsManager.IsHumanPerson(UnitId);
        if (forUnitCollection) {
            OnHumanUpgradeAnimationCompleted();
        } else {
            OnItemUpgradeAnimationCompleted();
        }
        Refresh();
        Menu.SetNeedSyncOnHide();
    }

    /// <summary>
    /// The rank is read before Upgrade, so CurrentRank 2 gives a new panel for rank 3. Upgrade
    /// consumes the reserved items. In upgrade mode the new panel is shown and shifted in, and the
    /// older panels are shifted with the false flag.
    /// </summary>
    void OnHumanUpgradeAnimationCompleted() {
        int rank = UnitUpgradeManager.Instance.GetRecord(UnitId).CurrentRank + 1;
        UnitUpgradeManager.Instance.Upgrade(UnitId, (UnitReservedItems)Menu.ReservedItems);
        var panel = AddUpgradePanel();
        panel.Init(ItemsTarget, EssenceId, rank);
        if (upgradeModeEnabled) {
            panel.Show();
            panel.Shift(0.3f);
            foreach (var item in upgradePanels.Except(new List<UnitUpgradePanel> { panel })) {
                item.Shift(0.3f, false);
            }
        }
    }

    void OnItemUpgradeAnimationCompleted() {
        BattleItemUpgradeManager.Instance.Upgrade(UnitId);
    }

    /// <summary>
    /// An item fits a slot only if it is effective for this creature and gives a non-zero value for
    /// that slot's stat.
    /// </summary>
    protected override bool CanInsertItemInSlot(int slotIndex, CollectableItem item) {
        if (!item.IsEffectiveForUnit(creature)) {
            return false;
        }
        var t = UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature);
        bool isUnsuitableItemForSlot = (item.GetValue(t) == 0);
        return !isUnsuitableItemForSlot;
    }

    /// <summary>
    /// Explains a refused slot. An item not effective for the unit gets the generic unsuitable
    /// message; otherwise the message names the stat the slot needs, localized by its upgrade type
    /// name.
    /// </summary>
    protected override void OnDisabledPutItemPanelPressed(int slotIndex, PutItemPanel panel) {
        var itemObject = panel.ItemObject;
        var collectableItem = itemObject.Item;
        bool itemIsEffectiveForUnit = collectableItem.IsEffectiveForUnit(creature);
        if (!itemIsEffectiveForUnit) {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.putitem.unsuitable"));
            return;
        }

        string msg = LocalizationManager.Instance.Get("gui.menu.putitem.needItemWithParam");
        string param = LocalizationManager.Instance.Get("gui.menu.upgrade." + UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature));
        WarningMessageManager.Instance.ShowMessage(string.Format(msg, param));
    }

    void CheckTutorialBalloons() {
        CheckBuyUnitTutorial();
        CheckUpgradeTutorialBalloon();
        CheckChangeUnitStatsTutorial();
    }

    /// <summary>
    /// Claims the unit if it is waiting to be claimed and marks it as shown whenever the card
    /// becomes active.
    /// </summary>
    protected override void OnActivated() {
        base.OnActivated();
        CheckTutorialBalloons();
        var unitInfo = UnitsManager.Instance.GetUnitUnlockInfo(creature);
        if (unitInfo.State == UnitsManager.UnitUnlockState.NeedClaim) {
            UnitsManager.Instance.ClaimUnit(UnitId, true);
        }
        UnitsManager.Instance.SetUnitShowed(creature.UnitId);
    }

    /// <summary>
    /// Leaves upgrade mode at once with no tween, restoring swipes, the coins bar, the fade,
    /// scrolling and the viewport size. The base deactivation and the balloon checks run
    /// afterwards.
    /// </summary>
    protected override void OnDeactivated() { //disable
        if (upgradeModeEnabled) {
            upgradeModeEnabled = false;
            if (editedUpgradePanel != null) {
                editedUpgradePanel.CancelEditMode();
            }
            MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
            SwipeHandler.IsEnabled = true;
            upgradeFade.gameObject.SetActive(false);
            scrollRect.enabled = false;
            scrollRect.viewport.sizeDelta = Vector2.zero;
        }
        base.OnDeactivated();
        CheckTutorialBalloons();
    }

    protected override string GetButtonInfoDescription() {
        return LocalizationManager.Instance.Get("unit.description." + UnitId);
    }

    /// <summary>
    /// Also closes the balloons of the abilities panel, which the base class does not know about.
    /// </summary>
    protected override void CloseEveryInfoBalloons() {
        base.CloseEveryInfoBalloons();
        unitAbilitiesPanel.CloseBalloons();
    }

    /// <summary>
    /// Unsubscribes only while MapController.Instance is non-null, then kills any running
    /// mode-switch tween.
    /// </summary>
    protected override void OnDestroy() {
        if (MapController.Instance != null) {
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckBuyUnitTutorial;
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckChangeUnitStatsTutorial;
        }
        TweenUtils.KillAndNull(ref switchMenuModeSequence, false);
        base.OnDestroy();
    }
}
