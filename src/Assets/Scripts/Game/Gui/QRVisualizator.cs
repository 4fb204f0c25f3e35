/*
 * Turns each kind of quest reward into a display description for a reward slot: text, icon, icon
 * offset, light sprite, panel flag, button size, button background and mini icon. It works as a
 * reward visitor. A caller invokes one Handle method for a reward element, which stores a single
 * HandleResult, and must then call Extract before handling the next element. Every offset is added
 * to the baseOffset given at construction, and every Handle method except the one for sets uses a
 * light sprite. Text comes only from the optional localization result.
 */
using UnityEngine;

public class QRVisualizatorStars : IQuestRewardHandler
{
    /// <summary>
    /// Light used by every reward kind except buffs and paints, which look up their own light.
    /// </summary>
    private const LightsStorage.Color DefaultLight = LightsStorage.Color.Yellow;
    /// <summary>
    /// Holds at most one pending result; Handle sets it and Extract clears it.
    /// </summary>
    private HandleResult result;
    private QRLocalization.HandleResult localization;
    private RewardResources resources;
    private MapResources mapResources;
    private Vector2 baseOffset;

    /// <summary>
    /// Resources are read from the game and map singletons here, so both must exist before a
    /// visualizator is built.
    /// </summary>
    public QRVisualizatorStars(QRLocalization.HandleResult localization = null, Vector2 baseOffset = default(Vector2))
    {
        this.localization = localization;
        this.baseOffset = baseOffset;
        resources = Game.Instance.RewardResources;
        mapResources = MapController.Instance.MapResources;
    }

    public enum ButtonTypes
    {
        None,
        Small,
        Medium,
        Big
    }

    private void Handle(string mainText, Sprite icon, Vector2 iconOffset, bool showPanel, Sprite light, ButtonTypes buttonType, Sprite buttonBG, Sprite miniIcon = null)
    {
        // Guards the one-result slot: a second Handle before Extract would silently drop the
        // earlier reward's visuals, so it throws instead.
        if (result != null) {
            throw new System.Exception("Previous QRVisualizator result wasn't extracted");
        }
        // When no mini icon is given, the main icon is used for it as well.
        result = new HandleResult(mainText, icon, iconOffset, showPanel, light, buttonType, buttonBG, miniIcon ?? icon);
    }

    public HandleResult Extract()
    {
        // Returns the pending result and resets the slot, which allows the next Handle call;
        // returns null if nothing was handled.
        var a = result;
        result = null;
        return a;
    }

    public class HandleResult
    {
        public HandleResult(string mainText, Sprite icon, Vector2 iconOffset, bool showPanel, Sprite lightSprite, ButtonTypes buttonType, Sprite buttonBG, Sprite miniIcon)
        {
            MainText = mainText;
            Icon = icon;
            IconOffset = iconOffset;
            ShowPanel = showPanel;
            Light = lightSprite;
            ButtonType = buttonType;
            ButtonBG = buttonBG;
            MiniIcon = miniIcon;
        }

        public string MainText { get; private set; }
        public Sprite Icon { get; private set; }
        public Vector2 IconOffset { get; private set; }
        public bool ShowPanel { get; private set; }
        public Sprite Light { get; private set; }
        public ButtonTypes ButtonType { get; private set; }
        public Sprite ButtonBG { get; private set; }
        public Sprite MiniIcon { get; private set; }
    }

    public void HandleBuff(BuffManager.Type buff, int count)
    {
        // Buffs use their own light and a medium button, and the count does not affect the
        // visuals.
        Handle(null, resources.BuffsIcons.GetSprite(buff.ToString()),
            baseOffset, true, resources.Lights.Get(buff), ButtonTypes.Medium, null);
    }

    public void HandleFeature(string feature)
    {
        // Visuals depend on the feature type resolved from the id. The defaults set below give no
        // text, no light and no panel, with a medium button.
        var id = FeaturesLocker.Instance.GetTypeByID(feature);
        string mainText = null;
        var icon = mapResources.GetFeatureIcon(id);
        var iconOffset = baseOffset;
        var buttonType = ButtonTypes.Medium;
        Sprite buttonBG = null;
        Sprite light = null;
        var showPanel = false;
        Sprite miniIcon = null;
        switch (id) {
            case FeaturesLocker.FeatureTypes.WeeklyEvent:
                // Weekly events get the largest feature lift, 23 units. For example, with
                // baseOffset (5, 0) the icon sits at (5, 23). They are the only case that shows
                // the panel and sets a separate mini icon.
                iconOffset = baseOffset + new Vector2(0f, 23f);
                light = resources.Lights.Get(DefaultLight);
                showPanel = true;
                miniIcon = mapResources.GetWeeklyMiniIcon;
                break;
            case FeaturesLocker.FeatureTypes.TimeBoxes:
            case FeaturesLocker.FeatureTypes.Seller:
            case FeaturesLocker.FeatureTypes.Quest:
                // These feature types share an 18-unit lift and take the localized category as
                // text, which stays null without localization.
                mainText = localization?.Category;
                iconOffset = baseOffset + new Vector2(0f, 18f);
                light = resources.Lights.Get(DefaultLight);
                break;
            case FeaturesLocker.FeatureTypes.PVP:
                mainText = localization?.Category;
                iconOffset = new Vector2(0f, 8f) + baseOffset;
                light = resources.Lights.Get(DefaultLight);
                break;
            case FeaturesLocker.FeatureTypes.Set:
                // Sets get a big button with a background chosen from the set encoded in the
                // feature id. They have no light and no text.
                iconOffset = baseOffset;
                buttonType = ButtonTypes.Big;
                buttonBG = mapResources.GetLargeSetBackground(FeaturesLocker.GetSetFromFeatureId(feature));
                break;
            default:
                // Any other feature type gets a small 4-unit lift with the default light and the
                // category text.
                mainText = localization?.Category;
                iconOffset = new Vector2(0f, 4f) + baseOffset;
                light = resources.Lights.Get(DefaultLight);
                break;
        }
        Handle(mainText, icon, iconOffset, showPanel, light, buttonType, buttonBG, miniIcon);
    }

    public void HandlePacks(Shop.Box pack, int count)
    {
        // Packs pass no main icon; the big shop box icon goes in as the mini icon, so the result's
        // Icon stays null.
        Handle(null, null, new Vector2(0, 20f) + baseOffset, true, resources.Lights.Get(DefaultLight),
            ButtonTypes.Medium, null, resources.GetShopBoxBigIcon(pack));
    }

    public void HandlePaint(PaintManager.Paint paint)
    {
        // Paints show no panel and take their light from the paint itself.
        Handle(null, resources.PaintIcons.GetSprite(PaintManager.SpriteName(paint)),
            new Vector2(0f, 12f) + baseOffset, false, resources.Lights.Get(paint), ButtonTypes.Medium, null);
    }

    public void HandleRandomBuffs(int count)
    {
        Handle(null, resources.LootIconBuffs, new Vector2(0f, 12f) + baseOffset, true,
            resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRandomItem(QuestReward.RandomElement e)
    {
        Handle(null, resources.LootIconItems, new Vector2(0f, 12f) + baseOffset, true,
            resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRandomPaints(int count)
    {
        Handle(null, resources.LootIconItems, new Vector2(0f, 12f) + baseOffset, true,
            resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRewardCarPart(CarPartId part, int count)
    {
        Handle(null, resources.CarPartsIcons.GetSprite(part.ToString()), new Vector2(0f, 12f) + baseOffset,
            true, resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRewardCurrency(InGameCurrencies currency, int count)
    {
        // A fixed amount is handled as a range whose minimum equals its maximum. The range does
        // not affect the visuals.
        HandleRewardCurrency(currency, count, count);
    }

    public void HandleRewardCurrency(InGameCurrencies currency, int minCount, int maxCount)
    {
        // Only Coins get an icon here; any other currency produces a result with a null icon.
        Sprite icon = null;
        switch (currency) {
            case InGameCurrencies.Coins:
                icon = resources.LootIconCoins;
                break;
        }
        Handle(null, icon, new Vector2(0f, 15f) + baseOffset, true, resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRewardItem(CollectableItem item, int count)
    {
        Handle(null, resources.ItemIcons.GetSprite(item.Id), new Vector2(0f, 12f) + baseOffset, true,
            resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRewardStamina(int stamina)
    {
        Handle(null, resources.StaminaIcon, new Vector2(0f, 12f) + baseOffset, true,
            resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleRewardXP(int xp)
    {
        Handle(null, resources.ExpIcon, new Vector2(0f, 12f) + baseOffset,
            true, resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }

    public void HandleUnits(CreatureTemplate.CreatureType unit)
    {
        // Units are the only reward that uses the localized element name as text, and they show no
        // panel.
        Handle(localization?.Element, resources.GetUnitSprite(unit), new Vector2(0f, 20f) + baseOffset,
            false, resources.Lights.Get(DefaultLight), ButtonTypes.Medium, null);
    }
}
