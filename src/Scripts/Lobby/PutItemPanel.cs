/*
 * Shows one inventory entry in a lobby list. A nested wrapper puts a collectable item, car part,
 * currency or paint behind a single mode, and the MonoBehaviour draws its icon, localized name,
 * count and an optional chance or sell price. Init or InitAsSellItemPanel must run before
 * CompareTo or the count text, since both read ItemObject. The panel registers itself on the
 * wrapper's OnCountChange, so later Count changes redraw the label. Clicks on its two buttons are
 * forwarded through PanelClicked and SellButtonClicked.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanel : MonoBehaviour, IComparable<PutItemPanel>
{
    /// <summary>
    /// Holds one kind of owned thing plus a count. Mode is picked once from the constructor
    /// arguments, and every other property branches on it, throwing for modes it does not support.
    /// </summary>
    public class CollectableItemsWrapper
    {
        public enum WrapperMode
        {
            None,
            Currency,
            Item,
            CarPart,
            Paint
        }

        private int count = 0;
        private SpriteHolder holder;

        public CollectableItem Item { get; private set; }
        public CarPartId Part { get; private set; }
        public InGameCurrencies Currency { get; private set; }
        public PaintManager.Paint Paint { get; private set; }

        /// <summary>
        /// The setter fires OnCountChange on every assignment, even when the value is unchanged.
        /// During construction no handler is attached yet, so the first assignment notifies nobody.
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                if (OnCountChange != null) OnCountChange();
            }
        }

        public string NameKey
        {
            get
            {
                // Acts as the sprite key, the seller key, the localization suffix and the item
                // storage id. For example, a currency whose name prints as "Gold" yields
                // "bar_gold".
                if (Mode == WrapperMode.CarPart) return Part.ToString();
                else if (Mode == WrapperMode.Item) return Item.Id;
                else if (Mode == WrapperMode.Currency) return string.Format("bar_{0}", Currency.ToString().ToLowerInvariant());
                else if (Mode == WrapperMode.Paint) return PaintManager.SpriteName(Paint);
                else throw new Exception("Undefined PutItemPanel Mode (NameKey): " + Mode);
            }
        }

        public Sprite Sprite
        {
            get
            {
                return holder.GetSprite(NameKey);
            }
        }

        public int Price
        {
            get
            {
                // Only car parts and items have a base price; currency and paint throw. A car part
                // with no info keeps a base of 0, which is still passed with NameKey to
                // SellerManager.GetBuyPrice.
                var price = 0;
                if (Mode == WrapperMode.CarPart)
                {
                    var p = CarPartsManager.Instance.GetCarPartInfo(Part, true);
                    if (p != null) price = p.BuyPrice;
                }
                else if (Mode == WrapperMode.Item) price = Item.BuyPrice;
                else throw new Exception("Undefined price for PutItemPanelMode: " + Mode);
                return SellerManager.Instance.GetBuyPrice(NameKey, price);
            }
        }

        public string LocalizationName
        {
            get
            {
                // Currency uses the raw enum name here, not the "bar_" key from NameKey.
                if (Mode == WrapperMode.Currency) return LocalizationManager.Instance.Get(string.Format("gui.menu.{0}", Currency));
                else if (Mode == WrapperMode.CarPart) return LocalizationManager.Instance.Get("carpart." + NameKey);
                else if (Mode == WrapperMode.Item) return LocalizationManager.Instance.Get("item." + NameKey);
                else if (Mode == WrapperMode.Paint) return LocalizationManager.Instance.Get("gui.menu.bus.paints." + NameKey);
                else throw new Exception("Undefined PutItemPanel Mode (LocalizationName): " + Mode);
            }
        }

        public WrapperMode Mode { get; private set; }

        public Action OnCountChange { get; set; }

        public CollectableItemsWrapper(CollectableItem item, int count, SpriteHolder holder)
        {
            CommonInit(item, CarPartId.None, InGameCurrencies.None, PaintManager.Paint.none, count, holder);
        }

        public CollectableItemsWrapper(CarPartId part, int count, SpriteHolder holder)
        {
            CommonInit(null, part, InGameCurrencies.None, PaintManager.Paint.none, count, holder);
        }

        public CollectableItemsWrapper(InGameCurrencies currency, int count, SpriteHolder holder)
        {
            CommonInit(null, CarPartId.None, currency, PaintManager.Paint.none, count, holder);
        }

        public CollectableItemsWrapper(PaintManager.Paint paint, int count, SpriteHolder holder)
        {
            CommonInit(null, CarPartId.None, InGameCurrencies.None, paint, count, holder);
        }

        /// <summary>
        /// Removes exactly one unit from the matching store and leaves Count untouched, so callers
        /// must adjust Count themselves. Paint mode throws.
        /// </summary>
        public void RemoveFromStorage()
        {
            if (Mode == WrapperMode.Item) ItemStorage.Instance.RemoveItem(NameKey, 1);
            else if (Mode == WrapperMode.CarPart) CarPartsManager.Instance.DeleteUnequippedOwnedPart(Part, 1);
            else if (Mode == WrapperMode.Currency) MoneyManager.Instance.RemoveCurrency(Currency, 1);
            else throw new Exception("Can't remove from storage for WrapperMode: " + Mode);
        }

        private void CommonInit(CollectableItem item, CarPartId part, InGameCurrencies currency, PaintManager.Paint paint, int count, SpriteHolder holder)
        {
            Item = item;
            Part = part;
            Currency = currency;
            Paint = paint;
            Count = count;
            this.holder = holder;

            // The checks run in a fixed order, so a non-null item wins over anything else that is
            // set. If all four are empty, it throws. The public constructors pass None for the
            // unused kinds, so exactly one is set.
            if (Item != null) Mode = WrapperMode.Item;
            else if (Part != CarPartId.None) Mode = WrapperMode.CarPart;
            else if (currency != InGameCurrencies.None) Mode = WrapperMode.Currency;
            else if (Paint != PaintManager.Paint.none) Mode = WrapperMode.Paint;
            else throw new System.Exception("Failed to set Mode for CollectableItemsWrapper");
        }
    }

    [SerializeField] Image background;
    [SerializeField] TextV2 itemsCount;
    [SerializeField] TextV2 itemNameText;
    [SerializeField] TextV2 textChance;
    [SerializeField] Image itemIcon;
    [SerializeField] SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField] Button button;
    [SerializeField] Button buttonSell;
    [SerializeField] Image itemIconBackground;

    /// <summary>
    /// Fetched in Awake. Its enabled flag serves as both the disabled state and the first sort key
    /// in CompareTo.
    /// </summary>
    private MaterialGroupReplacer materialGroupReplacerGrayscale;

    public const int PanelDefaultWidth = 142;
    public const int PanelDefaultHeight = 44;

    /// <summary>
    /// Both events start with empty handlers, so invoking them with no subscribers does not throw.
    /// </summary>
    public event Action<PutItemPanel> PanelClicked = p => { };
    public event Action<PutItemPanel> SellButtonClicked = p => { };

    public Image ItemIcon { get { return itemIcon; } }
    public Image ItemIconBackground { get { return itemIconBackground; } }

    public Button SellButton { get { return buttonSell; } }

    public CollectableItemsWrapper ItemObject { get; private set; }

    public bool IsDisabled {
		get { return materialGroupReplacerGrayscale.enabled; }
		// The setter does nothing when the object has no MaterialGroupReplacer component.
		set { if(materialGroupReplacerGrayscale != null) materialGroupReplacerGrayscale.enabled = value; }
	}

    private void Awake()
	{
        button.onClick.AddListener(OnButtonClicked);
		buttonSell.onClick.AddListener(OnSellButtonClicked);
		materialGroupReplacerGrayscale = GetComponent<MaterialGroupReplacer>();
		// Every panel starts out enabled; InitAsSellItemPanel may gray it out later.
		IsDisabled = false;
	}

    protected virtual void ChangeItemCountText()
    {
        // A count of 1 or less shows nothing; a count of 3 shows "x 3".
        itemsCount.text = ItemObject.Count > 1 ? "x " + ItemObject.Count : string.Empty;
    }

    public void Init(CollectableItemsWrapper itemObject, bool selected, int chance = -1)
	{
        CommonInit(itemObject, selected);
        // Hides the container that holds the sell button. The default chance of -1 hides the
        // chance text, while 0 shows "0%".
        buttonSell.transform.parent.gameObject.SetActive(false);
	    textChance.gameObject.SetActive(chance >= 0);
        if (chance >= 0) textChance.text = chance.ToString() + '%';
    }

	public void InitAsSellItemPanel(CollectableItemsWrapper itemObject)
    {
        CommonInit(itemObject, false);
        // The sell label shows the seller's buy price with a leading "+".
        buttonSell.GetComponentInChildren<TextV2>().text = "+" + FxMoneyFormatter.FormatMoney(itemObject.Price, false);

		textChance.gameObject.SetActive(false);
	    bool isBuyLimitReached = SellerManager.Instance.IsBuyLimitReachedForPrice(ItemObject.Price);
	    
        buttonSell.transform.parent.gameObject.SetActive(true);

        // The panel is grayed out when the seller's buy limit has been reached for this price.
        IsDisabled = isBuyLimitReached;
    }

    private void CommonInit(CollectableItemsWrapper itemObject, bool selected)
    {
        ItemObject = itemObject;
        // Assignment, not +=, replaces any earlier handler, so a wrapper refreshes only the last
        // panel bound to it.
        ItemObject.OnCountChange = ChangeItemCountText;

        itemIcon.sprite = itemObject.Sprite;

        if (selected)
            background.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.SelectedPanelBG];
        else
            background.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.CommonPanelBG];

        // Runs after the sprite is assigned, so the icon takes the new sprite's pixel size.
        itemIcon.SetNativeSize();

        itemNameText.text = itemObject.LocalizationName;

        // Characteristic panels apply only to items; for every other mode they are hidden.
        if (itemObject.Mode == CollectableItemsWrapper.WrapperMode.Item)
            SmallCharacteristicPanel.InitUnitParamPanels(itemObject.Item, smallCharPanels);
        else
            foreach (var p in smallCharPanels)
                p.gameObject.SetActive(false);

        ChangeItemCountText();
    }

    public int CompareTo(PutItemPanel other)
    {
        if (other == null) return 1;

		// Because false sorts before true, enabled panels come before grayed-out ones.
		int toRet = materialGroupReplacerGrayscale.enabled.CompareTo(other.materialGroupReplacerGrayscale.enabled);
		if (toRet != 0) return toRet;

        // Within the same state, panels sort by declaration order of the mode: Currency, Item,
        // CarPart, Paint.
        toRet = ItemObject.Mode.CompareTo(other.ItemObject.Mode);
        if (toRet != 0) return toRet;

        // Panels with equal modes compare by the wrapped value. Items use CollectableItem's own
        // ordering; parts, currencies and paints use enum order.
        switch (ItemObject.Mode)
        {
            case CollectableItemsWrapper.WrapperMode.Item: return ItemObject.Item.CompareTo(other.ItemObject.Item);
            case CollectableItemsWrapper.WrapperMode.CarPart: return ItemObject.Part.CompareTo(other.ItemObject.Part);
            case CollectableItemsWrapper.WrapperMode.Currency: return ItemObject.Currency.CompareTo(other.ItemObject.Currency);
            case CollectableItemsWrapper.WrapperMode.Paint: return ItemObject.Paint.CompareTo(other.ItemObject.Paint);
            default: throw new Exception("Unexpected Mode in CompareTo() for CollectableItemsWrapper: " + ItemObject.Mode);
        }
    }

    /// <summary>
    /// Virtual, so subclasses may replace what a click does.
    /// </summary>
    protected virtual void OnButtonClicked()
    {
        PanelClicked(this);
    }

    private void OnSellButtonClicked()
    {
        SellButtonClicked(this);
    }
}
