/*
 * Drives one purchasable offer in a seller menu. Init fills the icon, name, count badge and light
 * from a Reward, prices the offer through SellerManager, and wires the buy button. On a click with
 * enough coins, it deducts the cost, animates the reward flying toward a bottom-bar button or a
 * currency counter, bumps the seller's sale count, raises ItemBought, and then delivers the reward
 * to the matching storage manager. Without enough coins, it opens the currencies menu instead. The
 * public Init must run first, because id, reward, count and cost are the state every later step
 * reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SellerMenuPanel : MonoBehaviour
{
    [SerializeField] Image imageIcon;
    [SerializeField] TextV2 textCount;
    [SerializeField] TextV2 textName;
    [SerializeField] SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField] SpriteHolder spriteHolderItems;
    [SerializeField] SpriteHolder spriteHolderCarParts;
    [SerializeField] SpriteHolder spriteHolderPaints;
    [SerializeField] Sprite spriteStaminaBig;
    [SerializeField] Button buyButton;
    [SerializeField] CostNameplate costText;
    [SerializeField] Image imageLight;
    [SerializeField] SpriteHolder spriteHolderLights;
    [SerializeField] HorizontalLayoutGroup groupAwardAmount;
    [SerializeField] Sprite carpartSprite;
    [SerializeField] Sprite packSprite;
    [SerializeField] Sprite badgesSprite;

    /// <summary>
    /// Icon chosen in CommonInit and reused for every flying copy on purchase; it stays null for a
    /// reward type CommonInit does not handle.
    /// </summary>
    Sprite sprite;
    /// <summary>
    /// Seller slot id that SellerManager uses for price lookup and sell-limit counting.
    /// </summary>
    int id;
    /// <summary>
    /// Coin price cached by UpdateCost; the buy check compares against this value, so UpdateCost
    /// must be called again if prices change.
    /// </summary>
    int cost;
    int count;
    Reward reward;
    CreatureTemplate.CreatureType unitId;

    /// <summary>
    /// Raised with the slot id after a successful purchase; the empty default handler lets it be
    /// invoked without a null check.
    /// </summary>
    public event Action<int> ItemBought = (int a) => { };

    public void Init(int id, Reward reward, int count)
    {
        // Visuals are built from the parameters first; the fields are assigned before UpdateCost
        // because GetCost reads reward and id from them.
        Init(reward, count);
        this.id = id;
        this.reward = reward;
        this.count = count;
        UpdateCost();
        buyButton.onClick.AddListener(OnButtonBuyClicked);

        // Car parts get a fixed light sprite with its animator turned off; every other type takes
        // its light from OpenPlace and keeps the animation running.
        if (reward.RewardType == ChestPlace.ChestType.CarPart)
        {
            imageLight.sprite = carpartSprite;
        }
        else
        {
            imageLight.sprite = OpenPlace.GetLightSprite(reward, spriteHolderLights, false);
        }
        imageLight.GetComponent<Animator>().enabled = reward.RewardType != ChestPlace.ChestType.CarPart;
        // The award amount group is shown only for stamina offers.
        groupAwardAmount.gameObject.SetActive(reward.RewardType == ChestPlace.ChestType.Stamina);

        // An offer that is already sold out when shown is hidden straight away.
        if (SellerManager.Instance.IsSellsLimitReached(id))
        {
            gameObject.SetActive(false);
        }
    }

    private void OnButtonBuyClicked()
    {
        if (MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) >= cost)
        {
            // One sprite per unit, so buying a count of 3 sends three flying icons.
            List<Sprite> flySprites = new List<Sprite>();
            for (int i = 0; i < count; i++)
            {
                flySprites.Add(sprite);
            }

            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, cost);
            
            // Stamina, coins and badges play their own counter animations and leave
            // destinationImage null; the other handled types fly the item sprites to a bottom-bar
            // button.
            Image destinationImage = null;
            switch (reward.RewardType)
            {
                case ChestPlace.ChestType.Stamina:
                    MenuManager.Instance.FlyingMoney.AnimateStamina(imageIcon.transform.position, count);
                    break;
                case ChestPlace.ChestType.Items:
                    destinationImage = MenuManager.Instance.BottomButtonsPanel.TeamButton.image;
                    break;
                case ChestPlace.ChestType.CarPart:
                case ChestPlace.ChestType.Paint:
                    destinationImage = MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image;
                    break;
                case ChestPlace.ChestType.Buff:
                    destinationImage = MenuManager.Instance.BottomButtonsPanel.BuffsDestination.image;
                    break;
                case ChestPlace.ChestType.Pack:
                    destinationImage = MenuManager.Instance.BottomButtonsPanel.ShopButton.image;
                    break;
                case ChestPlace.ChestType.Coins:
                    MenuManager.Instance.FlyingMoney.AnimateCoins(imageIcon.transform.position, count);
                    break;
                case ChestPlace.ChestType.Badges:
                    MenuManager.Instance.FlyingMoney.AnimateBadges(imageIcon.transform.position, count);
                    break;
                default:
                    throw new InvalidOperationException("Unexpected reward in SellerMenuPanel: " + reward.RewardType);
            }
            if (destinationImage != null)
            {
                MenuManager.Instance.FlyingMoney.AnimateItems(imageIcon.transform.position, destinationImage, flySprites);
            }

            // The count is incremented before the limit check, so the purchase that reaches the
            // limit is the one that hides the panel.
            SellerManager.Instance.AddSellCount(id);
            if (SellerManager.Instance.IsSellsLimitReached(id))
            {
                gameObject.SetActive(false);
            }
            // Listeners are notified before the reward reaches storage.
            ItemBought(id);
            SendBoughtItemToStorage();
        }
        else
        {
            // Nothing is charged here; the currencies menu opens already set to coins.
            MenuManager.Instance.Present<CurrenciesMenu>((CurrenciesMenu m) =>
            {
                m.Init(InGameCurrencies.Coins);
            });
        }
    }

    /// <summary>
    /// Recomputes the price and refreshes the nameplate; it depends on reward and id already being
    /// set by Init.
    /// </summary>
    public void UpdateCost()
    {
        cost = GetCost();
        costText.SetCost(InGameCurrencies.Coins, cost);
    }

    /// <summary>
    /// Takes a base price from the reward's own data for its type, then lets SellerManager adjust
    /// it for this slot id. Types without a case here throw, and since Init calls UpdateCost, they
    /// make Init throw as well.
    /// </summary>
    private int GetCost()
    {
        int result = 0;
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.CarPart:
                result = reward.CarPart.SellPrice;
                break;
            case ChestPlace.ChestType.Items:
                result = reward.Item.SellPrice;
                break;
            case ChestPlace.ChestType.Stamina:
                result = reward.StaminaDrop.Cost;
                break;
            case ChestPlace.ChestType.Pack:
                result = reward.Pack.Cost;
                break;
            case ChestPlace.ChestType.Badges:
                result = reward.Currency.Cost;
                break;
            default:
                throw new InvalidOperationException("SellerMenuPanel unsupported itemType: " + reward.RewardType);
        }

        result = SellerManager.Instance.GetSellPrice(id, result);
        
        return result;
    }

    /// <summary>
    /// A car part adds one owned part regardless of count, while items and stamina use the panel's
    /// count. Packs and badges take their amounts from the reward's own data. Unhandled types only
    /// log a warning.
    /// </summary>
    private void SendBoughtItemToStorage()
    {
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.CarPart:
                CarPartsManager.Instance.AddOwnedPart(reward.CarPart.Id);
                break;
            case ChestPlace.ChestType.Items:
                ItemStorage.Instance.AddItem(reward.Item.Id, count);
                break;
            case ChestPlace.ChestType.Stamina:
                StaminaManager.Instance.AddToStash(count);
                break;
            case ChestPlace.ChestType.Pack:
                // The pack key is parsed case-insensitively into Shop.Box; Enum.Parse throws if
                // the key matches no member.
                Shop.Instance.AddUnopenedPack((Shop.Box)Enum.Parse(typeof(Shop.Box), reward.Pack.Key, true), reward.Pack.Count);
                break;
            case ChestPlace.ChestType.Badges:
                MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Badges, reward.Currency.Count);
                break;
            default:
                Debug.LogWarning("SellerMenuPanel unsupported itemType: " + reward.RewardType);
                break;
        }
    }

    /// <summary>
    /// Builds the shared visuals and then the per-type name text; a type without a case throws only
    /// after CommonInit has already set the icon.
    /// </summary>
    private void Init(Reward reward, int count)
    {
        CommonInit(reward, count);
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.Items:
                InitItem(reward.Item);
                break;
            case ChestPlace.ChestType.CarPart:
                InitCarPart(reward.CarPart.Id);
                break;
            case ChestPlace.ChestType.Stamina:
                InitStamina(reward.StaminaDrop.DropType);
                break;
            case ChestPlace.ChestType.Paint:
                InitPaint();
                break;
            case ChestPlace.ChestType.Pack:
                InitPack();
                break;
            case ChestPlace.ChestType.Badges:
                InitBadges();
                break;
            default:
                throw new InvalidOperationException("Unsupported itemType in reward panel: " + reward.RewardType);
        }
    }

    //-на вход получаем тип данных(Items, карпарт, гемы и тд), его класс, количество айтемов 
    private void CommonInit(Reward reward, int count)
    {
        //-по типу предмета получаем нужный холдер и берем из него спрайт. Потом спрайт заданируется на картинку. размер выставлется native
        sprite = null;
        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.CarPart:
                sprite = spriteHolderCarParts.GetSprite(reward.CarPart.Id.ToString());
                break;
            case ChestPlace.ChestType.Items:
                sprite = spriteHolderItems.GetSprite(reward.Item.Id);
                break;
            case ChestPlace.ChestType.Stamina:
                sprite = spriteStaminaBig;
                break;
            case ChestPlace.ChestType.Paint:
                sprite = spriteHolderPaints.GetSprite(PaintManager.SpriteName(reward.Paint));
                break;
            case ChestPlace.ChestType.Pack:
                sprite = packSprite;
                break;
            case ChestPlace.ChestType.Badges:
                sprite = badgesSprite;
                break;
            default:
                Debug.LogWarning("Unsupported itemType in reward panel: " + reward.RewardType);
                break;
        }
        // The icon and its size are left unchanged when no sprite was found.
        if (sprite != null)
        {
            imageIcon.sprite = sprite;
            imageIcon.SetNativeSize();
        }

        //-если айтемом больше одного, подписываем его количество сверху
        textCount.gameObject.SetActive(count > 1);
        // The text is written even when hidden: a count of 1 hides the badge but still sets it to
        // "1".
        textCount.text = count.ToString();

        //-дезактивируем панельки доп.инфо
        foreach (var panel in smallCharPanels)
        {
            panel.gameObject.SetActive(false);
        }
    }

    private void InitItem(CollectableItem item)
    {
        // The localization key is the item id with an "item." prefix.
        textName.text = LocalizationManager.Instance.Get("item." + item.Id);

        // Items are the only type that hands the characteristic panels on, after CommonInit has
        // hidden them all.
        SmallCharacteristicPanel.InitUnitParamPanels(item, smallCharPanels);
    }

    private void InitCarPart(CarPartId partId)
    {
        // The car part name key is built from the CarPartId's string form.
        textName.text = LocalizationManager.Instance.Get("carpart." + partId);
    }

    private void InitPaint()
    {
        textName.text = LocalizationManager.Instance.Get("item.item_paint");
    }

    private void InitPack()
    {
        // Pack and badge icons are shifted down by 62 units; other types are not repositioned, so
        // they keep whatever position the panel already had.
        imageIcon.rectTransform.anchoredPosition = new Vector2(0, -62);
        textName.text = LocalizationManager.Instance.Get("gui.menu.seller.pack");
    }

    private void InitBadges()
    {
        imageIcon.rectTransform.anchoredPosition = new Vector2(0, -62);
        textName.text = LocalizationManager.Instance.Get("gui.menu.seller.badges");
    }

    private void InitStamina(StaminaManager.StaminaDropType staminaType)
    {
        // Stamina names come straight from StaminaManager rather than from a localization key
        // built here.
        textName.text = StaminaManager.Instance.GetStaminaDropName(staminaType);
    }
}
