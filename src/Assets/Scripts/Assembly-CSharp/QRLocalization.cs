// QRLocalization - provides localized versions of reward elements
using System;

public class QRLocalization : IQuestRewardHandler
{
    /// <summary>
    /// One shared instance. Each Handle call stores a single result, and the caller must take it
    /// with Extract before the next reward element is handled.
    /// </summary>
    public static QRLocalization Instance { get; } = new QRLocalization();

    public class HandleResult
    {
        public HandleResult(string textCategory, string textElement, string description)
        {
            Category = textCategory;
            Element = textElement;
            Description = description;
        }

        public string Category { get; private set; }
        public string Element { get; private set; }

        public string Description { get; private set; }
    }

    private HandleResult result;

    private QRLocalization()
    {}

    private void Handle(string category, string element, string description)
    {
        // A second Handle before Extract throws, naming the pending category and element.
        if (result != null)
            throw new Exception("Previous QRLocalization result wasn't extracted: " + result.Category + " " + result.Element);

        result = new HandleResult(category, element, description);
    }

    public HandleResult Extract()
    {
        // Returns the pending result, or null when there is none, and clears it so the next Handle
        // can run.
        var ret = result;
        result = null;
        return ret;
    }

    private string GetLocalizationOrNull(string key)
    {
        // For optional keys: returns null for a missing key instead of calling Get.
        if (!LocalizationManager.Instance.Contains(key))
            return null;

        return LocalizationManager.Instance.Get(key);
    }

    public void HandleBuff(BuffManager.Type buff, int count)
    {
        Handle(LocalizationManager.Instance.Get("rewardCategory.buff"),
                LocalizationManager.Instance.Get("buff." + buff),
                null);
    }

    public void HandleFeature(string feature)
    {
        var featureType = FeaturesLocker.Instance.GetTypeByID(feature);
        string elementText = null;
        // Only Set features get element text; the category key is built from the feature type.
        if (featureType == FeaturesLocker.FeatureTypes.Set)
            elementText = LocalizationManager.Instance.Get(feature);

        Handle(LocalizationManager.Instance.Get("Feature." + featureType),
            elementText,
            GetLocalizationOrNull(feature + ".description"));
    }

    public void HandlePacks(Shop.Box pack, int count)
    {
        // The element key uses the lowercased box name while the info key uses the name as is;
        // counts passed to the handlers never appear in the text.
        Handle(LocalizationManager.Instance.Get("rewardCategory.shopbox"),
            LocalizationManager.Instance.Get("shopbox." + pack.ToString().ToLowerInvariant()),
            GetLocalizationOrNull("shop.boxInfo." + pack));
    }

    public void HandlePaint(PaintManager.Paint paint)
    {
        Handle(LocalizationManager.Instance.Get("item.item_paint"),
            LocalizationManager.Instance.Get("gui.menu.bus.paints.paint_" + paint),
            null);
    }

    public void HandleRandomBuffs(int count)
    {
        // Random rewards produce only a category, with no element or description.
        Handle(LocalizationManager.Instance.Get("rewardCategory.buff"), null, null);
    }

    public void HandleRandomItem(QuestReward.RandomElement e)
    {
        Handle(LocalizationManager.Instance.Get("rewardCategory.item"), null, null);
    }

    public void HandleRandomPaints(int count)
    {
        Handle(LocalizationManager.Instance.Get("item.item_paint"), null, null);
    }

    public void HandleRewardCarPart(CarPartId part, int count)
    {
        Handle(LocalizationManager.Instance.Get("rewardCategory.carPart"),
            LocalizationManager.Instance.Get("carpart." + part),
            null);
    }

    public void HandleRewardCurrency(InGameCurrencies currency, int count)
    {
        // A fixed amount is passed on as a range whose bounds are equal.
        HandleRewardCurrency(currency, count, count);
    }

    public void HandleRewardCurrency(InGameCurrencies currency, int minCount, int maxCount)
    {
        Handle(LocalizationManager.Instance.Get("rewardCategory.currency"),
            LocalizationManager.Instance.Get(string.Format("gui.menu.{0}", currency)),
            GetLocalizationOrNull("gui.menu.Currencies." + currency + ".description"));
    }

    public void HandleRewardItem(CollectableItem item, int count)
    {
        Handle(LocalizationManager.Instance.Get("rewardCategory.item"),
            LocalizationManager.Instance.Get("item." + item.Id),
            null);
    }

    public void HandleRewardStamina(int stamina)
    {
        Handle(LocalizationManager.Instance.Get("gui.menu.fuel"),
            null,
            null);
    }

    public void HandleRewardXP(int xp)
    {
        Handle(LocalizationManager.Instance.Get("gui.bar.experience.desc"), null, null);
    }

    public void HandleUnits(CreatureTemplate.CreatureType unit)
    {
        // Unlike most handlers here, the description is fetched with Get, so a unit's description
        // key is required rather than optional.
        Handle(LocalizationManager.Instance.Get("rewardCategory.unit"),
            LocalizationManager.Instance.Get("unit." + unit),
            LocalizationManager.Instance.Get("unit.description." + unit));
    }
}
