/*
 * One shop card, bound by one of two Inits: a ProductsManager product, or a pack list and an index
 * in it. Refresh rebuilds the card's UI and picks one of four buy buttons, each with its own click
 * handler. Completed purchases come back through events subscribed while the card is enabled. Each
 * handler drops purchases that are not this card's, then animates the reward on titleReward and
 * jumps the card, so Refresh must have run before a purchase arrives.
 */
using UnityEngine;
using UnityEngine.UI;

// A card of the shop's packs: the pack's image and reward, bought in the store (coins and box packs for real money)
// or with the game's currencies.
public class ShopCardRefresher : MonoBehaviour, QuestRewardCard.IQuestRewardCardRefresher
{
    private QuestRewardCard card;
    private Sprite packSprite;
    private Billing.ShopUtils.ShopPacks packs;
    private int index;
    /// <summary>
    /// Null until the first Refresh; SetDiscount uses that to know whether the card has been drawn.
    /// </summary>
    private RewardPanel titleReward;
    private float discountPercent;

    // The product of the card when it sells a product of ProductsManager (then packs is unused).
    public Product Product { get; private set; }

    /// <summary>
    /// Null when packs is not an IAPPacks, for example on a product card.
    /// </summary>
    private Billing.ShopUtils.IAPPacks IapPacks
    {
        get { return packs as Billing.ShopUtils.IAPPacks; }
    }

    public void Init(QuestRewardCard card, Sprite packSprite, Billing.ShopUtils.ShopPacks packs, int index)
    {
        this.card = card;
        this.packSprite = packSprite;
        this.packs = packs;
        this.index = index;
    }

    /// <summary>
    /// Leaves packs untouched, so Refresh and the handlers go by Product.
    /// </summary>
    public void Init(QuestRewardCard card, int index, Product product, Sprite packSprite)
    {
        this.card = card;
        this.index = index;
        Product = product;
        this.packSprite = packSprite;
    }

    /// <summary>
    /// The discount is shown only on the real-money product button, rounded: 12.6 becomes 13. A
    /// card that hasn't been drawn yet picks it up on its first Refresh.
    /// </summary>
    public void SetDiscount(float discountPercent)
    {
        this.discountPercent = discountPercent;
        if (titleReward != null)
        {
            Refresh(card);
        }
    }

    private void OnEnable()
    {
        ProductsManager.Instance.PaymentReceived += OnProductPaymentReceived;
        Shop.Instance.IsAssistantPackShopPanelActive = true;
        Shop.Instance.CoinPacksBoughtForIAP += OnCoinPacksBoughtForIAP;
        Shop.Instance.BoxPackBoughtForIAP += OnBoxPackBoughtForIAP;
    }

    private void OnDisable()
    {
        ProductsManager.Instance.PaymentReceived -= OnProductPaymentReceived;
        Shop.Instance.IsAssistantPackShopPanelActive = false;
        Shop.Instance.CoinPacksBoughtForIAP -= OnCoinPacksBoughtForIAP;
        Shop.Instance.BoxPackBoughtForIAP -= OnBoxPackBoughtForIAP;
    }

    /// <summary>
    /// The branch order decides the button: a product with a store id, a product with a
    /// game-currency cost, store packs, and otherwise packs for currency.
    /// </summary>
    public void Refresh(QuestRewardCard card)
    {
        this.card = card;
        card.UI.ClearAll();
        card.UI.Activate(QuestRewardCard.Element.canvas);
        card.UI.Activate(QuestRewardCard.Element.cardLayout);

        card.UI.Activate(QuestRewardCard.Element.packImage);
        if (packSprite != null)
        {
            card.UI.GetElement<Image>(QuestRewardCard.Element.packImage).sprite = packSprite;
        }

        card.UI.Activate(QuestRewardCard.Element.titleRewardInstance);
        titleReward = card.UI.GetInstance<RewardPanel>(QuestRewardCard.Element.titleRewardInstance);
        // The reward comes from the product when there is one, or else from the pack at index.
        titleReward.Set(Product != null ? Product.Reward : packs.GetRewardByIndex(index));

        if (Product != null && !Product.Cost.IapProductId.IsNone)
        {
            card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyRealCurrency);
            card.UI.GetElement<ButtonBuyRealCurrency>(QuestRewardCard.Element.hugeBtnBuyRealCurrency)
                .Init(Product.Cost.IapProductId.Id, Mathf.RoundToInt(discountPercent), OnBuyProductClicked);
        }
        else if (Product != null)
        {
            card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyGameCurrency);
            card.UI.GetElement<ButtonBuyBig>(QuestRewardCard.Element.hugeBtnBuyGameCurrency).Init(Product.Cost.Cost, OnBuyProductClicked);
        }
        else if (IapPacks != null)
        {
            card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyRealCurrency);
            card.UI.GetElement<ButtonBuyRealCurrency>(QuestRewardCard.Element.hugeBtnBuyRealCurrency)
                .Init(IapPacks.GetProductId(index), IapPacks, OnBuyForRealCurrencyClicked);
        }
        else
        {
            // This branch takes packs to be PacksForCurrency; the cast throws for any other pack
            // type.
            var cost = ((Billing.ShopUtils.PacksForCurrency)packs).GetCostByIndex(index);
            card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyGameCurrency);
            card.UI.GetElement<ButtonBuyBig>(QuestRewardCard.Element.hugeBtnBuyGameCurrency).Init(cost, OnBuyForCurrencyClicked);
        }
    }

    private void OnBuyProductClicked()
    {
        ProductsManager.Instance.RequestPayment(Product);
    }

    private void OnProductPaymentReceived(ProductsManager.Purchase purchase)
    {
        // Compared by reference, so purchases of other cards' products are ignored.
        if (Product == null || purchase.Product != Product)
        {
            return;
        }

        purchase.GiveReward(true);
        titleReward.AnimateFlyingReward(Product.Reward);
        card.DoJumpAnimation(true);
    }

    private void OnBuyForRealCurrencyClicked()
    {
        Billing.StoreService.Instance.RequestPayment(IapPacks.GetProductId(index));
    }

    private void OnBuyForCurrencyClicked()
    {
        var currencyPacks = (Billing.ShopUtils.PacksForCurrency)packs;
        // If the currency can't be spent, the card jumps with false and nothing is given.
        if (!Billing.ShopUtils.TrySpendCurrency(currencyPacks.GetCostByIndex(index)))
        {
            card.DoJumpAnimation(false);
            return;
        }

        var reward = currencyPacks.GetRewardByIndex(index).Clone();
        reward.Give(true);
        // The analytics key ends with an underscore and the index, for example "_2" for index 2.
        Analytics.Instance.LogRewardReceived("ShopPackForCurrency_" + packs.PackType + "_" + index, reward);
        titleReward.AnimateFlyingReward(reward);
        card.DoJumpAnimation(true);
    }

    private void OnCoinPacksBoughtForIAP(Billing.ProductId id)
    {
        // Coin packs are reported without a pack object, so the fixed CoinPacksInfo is used for
        // the same comparison as box packs.
        OnBoughtForIAP(Billing.ShopUtils.CoinPacksInfo, id);
    }

    private void OnBoxPackBoughtForIAP(Billing.ShopUtils.IAPPacks iap, Billing.ProductId id)
    {
        OnBoughtForIAP(iap, id);
    }

    private void OnBoughtForIAP(Billing.ShopUtils.IAPPacks iap, Billing.ProductId id)
    {
        // If iap equals packs, then IapPacks is not null on the right side; a product card has no
        // packs of this kind, so it returns at the first test.
        if (iap != packs || id != IapPacks.GetProductId(index))
        {
            return;
        }

        titleReward.AnimateFlyingReward(iap.GetRewardByProductID(id));
        card.DoJumpAnimation(true);
    }
}
