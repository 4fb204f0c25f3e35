/*
 * Draws one unit slot: its icon, background shade, cost, lock, level icon and notification, chosen
 * by a ButtonType set in Init and redrawn by Refresh. Init caches the unit's cost and can set up
 * the offer indicator before the first Refresh. Refresh picks one of three paths: available to
 * hire, locked by rank, or unlocked. Each path sets the grayscale replacers, notification, cost
 * text, lock icon and level icon for that state. Clicks are forwarded through Clicked with the
 * button itself, and separate methods manage the tutorial balloons and a looping glow tween.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class UnitButton : MonoBehaviour
{
    private const int Width = 48;

    #region Inspector variables
    [SerializeField] private Button button;

    [SerializeField] private Image mainIcon;
    [SerializeField] private TextV2 textCost;

    [SerializeField] private RectTransform movablePart;

    [SerializeField] private SpriteHolder spriteHolderUnits;
    [SerializeField] private SpriteHolder spriteHolderBattleItems;

    [SerializeField] private Image imageNotification;
    [SerializeField] private SectionSelector selectorBackground;
    [SerializeField] private MaterialGroupReplacer materialGroupReplacerGrayscaleBackground;
    [SerializeField] private MaterialGroupReplacer materialGroupReplacerGrayscaleMainIcon;
    [SerializeField] private Image imageGlow;

    [SerializeField] private OfferIndicator indicator;

    [SerializeField] private Transform lockIcon;

    [SerializeField] private PrefabInstance prefabInstanceUnitLevelIcon;

    [SerializeField] private Transform goldenLight;
    #endregion


    #region Enums
    public enum ButtonType
    {
        Simple,
        Cost,
        AvailableToHire,
        LockedByRank
    }

    
    public enum BackgroundType
    {
        Light,
        Medium,
        Dark
    }
    #endregion


    #region Instance variables
    private Tweener tweenerGlow;

    public CreatureTemplate.CreatureType UnitId { get; private set; }
    public ButtonType CurrentButtonType { get; private set; }
    
    private BackgroundType backgroundType;

    private BalloonMessage tutorialBuyMessage;
    private BalloonMessage tutorialUpgradeMessage;
    private Transform balloonParent;

    public event Action<UnitButton> Clicked = a => { };

    /// <summary>
    /// Read once in Init, so Refresh shows the cost as it was at the last Init call.
    /// </summary>
    private CreatureTemplate.CostInfo cost;
    /// <summary>
    /// Created lazily by GetUnitLevelIcon from the prefab instance and reused after that.
    /// </summary>
    private UnitLevelIcon unitLevelIcon;

    #endregion

    #region Initialization
    void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);

        imageGlow.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (tweenerGlow != null)
        {
            tweenerGlow.Kill();
        }
    }

    /// <summary>
    /// balloonParent is where tutorial balloons spawn, and canShowRedStar false leaves the
    /// indicator uninitialized. Refresh runs last, so every field it reads is set before it.
    /// </summary>
    public void Init(CreatureTemplate.CreatureType id,
                     ButtonType type,
                     BackgroundType backgroundType,
                     Transform balloonParent = null,
                     bool canShowRedStar = true)
    {
        UnitId = id;
        CurrentButtonType = type;
        this.backgroundType = backgroundType;
        this.balloonParent = balloonParent;

        cost = UnitsManager.Instance.GetUnitCost(id);

        if (canShowRedStar)
        {
            indicator.Init(id, true);
        }

        Refresh();
    }
    #endregion

    //--------------------------------
    private BalloonMessage TutorialBalloonSpawner(string localizationKey)
    {
        var locKey = LocalizationManager.Instance.Get(localizationKey);
        // The balloon receives the localized text, not the key, and is placed with the bottom
        // corner type under balloonParent.
        var balloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(locKey, balloonParent, Corners.CornerType.Bottom, true, 0f, false);
        return balloon;
    }

    public void CheckTutorialBuyBalloon(bool needBalloon)
    {
        // Each balloon field is passed by reference, so the buy and upgrade balloons are tracked
        // separately.
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref tutorialBuyMessage,
            () => TutorialBalloonSpawner("gui.balloon.buyUnitTutorial.btn.unit")
        );
    }

    //--------------------------------
    public void CheckTutorialUpgradeBalloon(bool needBalloon)
    {
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref tutorialUpgradeMessage,
            () => TutorialBalloonSpawner("gui.balloon.upgradetutorial.btn.unit")
        );
    }

    //--------------
    private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
    {
        // Human person units use the units sprite holder and all others the battle items holder;
        // both look the sprite up by the enum name.
        if (UnitsManager.IsHumanPerson(unitId))
        {
            return spriteHolderUnits.GetSprite(unitId.ToString());
        }
        return spriteHolderBattleItems.GetSprite(unitId.ToString());
    }

    //-------------------------------
    public void Refresh()
    {
        // The golden light depends only on the upgrade category, so it is set before, and apart
        // from, the button type switch.
        goldenLight.gameObject.SetActive(UnitsManager.Instance.GetUpgradeCategory(UnitId) == CreatureTemplate.CreatureUpgradeCategory.Golden);

        switch (CurrentButtonType)
        {
            case ButtonType.AvailableToHire:
                RefreshAsAvailableToHire();
                break;
            case ButtonType.LockedByRank:
                RefreshAsLockedByRank();
                break;
            case ButtonType.Simple:
            case ButtonType.Cost:
                RefreshAsUnlocked();
                break;
            default:
                // Any value outside the four named types throws, with the value's name as the
                // message.
                throw new Exception(CurrentButtonType.ToString());
        }
    }

    private void RefreshAsAvailableToHire()
    {
        SetupUnitIcon();

        materialGroupReplacerGrayscaleBackground.enabled = false;
        // Hireable units keep a coloured background but a grayscale icon. Locked units are fully
        // gray, and unlocked ones fully coloured.
        materialGroupReplacerGrayscaleMainIcon.enabled = true;

        // The enum order Light, Medium, Dark maps to section indices 0, 1 and 2, so it must match
        // the selector's section order.
        selectorBackground.ActiveSectionIndex = (int)backgroundType;

        // The notification image shows only when the unit can be bought with in-game currency
        // right now.
        imageNotification.gameObject.SetActive(UnitsManager.Instance.CanBuyUnitForInGameCurrencyNow(UnitId));

        textCost.gameObject.SetActive(false);
        lockIcon.gameObject.SetActive(false);
        
        GetUnitLevelIcon().gameObject.SetActive(false);
    }

    //-------------------------------------------------
    private void RefreshAsLockedByRank()
    {
        SetupUnitIcon();

        materialGroupReplacerGrayscaleBackground.enabled = true;
        materialGroupReplacerGrayscaleMainIcon.enabled = true;

        selectorBackground.ActiveSectionIndex = (int)backgroundType;

        imageNotification.gameObject.SetActive(false);

        textCost.gameObject.SetActive(false);

        lockIcon.gameObject.SetActive(true);

        GetUnitLevelIcon().gameObject.SetActive(false);
    }

    //-------------------------------------------------
    private void RefreshAsUnlocked()
    {
        SetupUnitIcon();

        materialGroupReplacerGrayscaleBackground.enabled = false;
        materialGroupReplacerGrayscaleMainIcon.enabled = false;

        selectorBackground.ActiveSectionIndex = (int)backgroundType;

        imageNotification.gameObject.SetActive(false);

        RefreshTextCostAsUnlocked();
        RefreshUnitLevelAsUnlocked();

        lockIcon.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    private void RefreshUnitLevelAsUnlocked()
    {
        // Simple buttons hide the level icon; Cost buttons hand the unit to the icon's Init.
        if (CurrentButtonType == ButtonType.Simple)
        {
            GetUnitLevelIcon().gameObject.SetActive(false);
        }
        else
        {
            GetUnitLevelIcon().Init(this.UnitId);
        }
    }

    //-------------------------------------------------
    private void RefreshTextCostAsUnlocked()
    {
        if (CurrentButtonType == ButtonType.Simple)
        {
            textCost.gameObject.SetActive(false);
            return;
        }

        textCost.gameObject.SetActive(true);

        textCost.text = cost.Amount.ToString();
        // The text colour is looked up by the cost's resource in Colors.ActiveBattleButtonColors.
        textCost.color = Colors.ActiveBattleButtonColors[cost.Resource];
    }

    //-------------------------------------------------
    private void SetupUnitIcon()
    {
        mainIcon.gameObject.SetActive(true);

        mainIcon.sprite = GetSprite(UnitId);
        // SetNativeSize resizes the image to the new sprite's pixel size, so the icon keeps its
        // own proportions.
        mainIcon.SetNativeSize();
    }

    //-------------------------------------------------
    private void OnButtonClicked()
    {
        Clicked(this);
    }

    public void SetGlowEnabled(bool isEnabled)
    {
        // A call with the current state returns early, so a running tween is not restarted or
        // doubled.
        if (imageGlow.gameObject.activeSelf == isEnabled)
        {
            return;
        }

        imageGlow.gameObject.SetActive(isEnabled);
        imageGlow.color = Color.white;
        if (isEnabled)
        {
            // The colour was just reset to opaque white. The tween fades alpha to 0.3 over one
            // second and back, and loops forever until it is killed in the disable branch or in
            // OnDestroy.
            tweenerGlow = imageGlow.DOFade(0.3f, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        }
        else
        {
            tweenerGlow.Kill();
            tweenerGlow = null;
        }
    }

    private UnitLevelIcon GetUnitLevelIcon()
    {
        return unitLevelIcon ?? (unitLevelIcon = this.prefabInstanceUnitLevelIcon.GetInstance<UnitLevelIcon>());
    }
}
