/*
 * Fills a QuestRewardCard. Refresh clears the card's helper, shows the reward in the single-reward
 * element and binds the game-currency buy button to Price; clicks on that button raise BuyClicked.
 * Init must run before the card's own Init, because the card refreshes at once and Refresh reads
 * reward and Price. The product overload also adds a BuyClicked handler that requests payment for
 * that product.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class QuestRewardCardRefresher : QuestRewardCard.IQuestRewardCardRefresher
{
    private QuestReward reward;

    private bool debugMode;

    private ButtonBuyBig buttonBuy;

    private QuestRewardCard card;

    public event Action<QuestRewardCardRefresher> BuyClicked = a => { };

    public QuestReward Price { get; private set; }

    public InGameCurrencies PriceCurrency { get; private set; }

    public int PriceAmount { get; private set; }

    public int Id { get; private set; }

    public SingleQuestReward SingleReward { get; private set; }

    public bool HideResolved { get; private set; }

    public bool IsPurchased { get; private set; }

    public void Init(int id, QuestReward reward, InGameCurrencies priceCurrency, int priceAmount, bool hideResolved, bool debugMode = false)
    {
        ChangePrice(priceCurrency, priceAmount);
        this.reward = reward;
        this.debugMode = debugMode;
        HideResolved = hideResolved;
        Id = id;
    }

    // A card of a product of ProductsManager: its reward at its price, bought through ProductsManager.
    public void Init(QuestRewardCard card, int id, Product product, bool hideResolved, bool debugMode = false)
    {
        this.card = card;
        Init(id, product.Reward, product.Cost.Cost.CurrencyType, product.Cost.Cost.CurrencyAmount, hideResolved, debugMode);
        BuyClicked += r => ProductsManager.Instance.RequestPayment(product);
    }

    public void ChangePrice(InGameCurrencies priceCurrency, int priceAmount)
    {
        // Builds a new QuestReward that holds one currency entry. For example, a price of 50 in
        // currency C sets Currencies[C] to 50, and every other field keeps the value a new
        // QuestReward starts with.
        Price = new QuestReward();
        Price.Currencies[priceCurrency] = priceAmount;
        PriceCurrency = priceCurrency;
        PriceAmount = priceAmount;
    }

    public void Refresh(QuestRewardCard card)
    {
        this.card = card;
        // The helper is cleared first, so after each refresh only the elements activated below
        // stay in use.
        card.UI.ClearAll();
        card.UI.Activate(QuestRewardCard.Element.canvas);
        card.UI.Activate(QuestRewardCard.Element.cardLayout);
        
        SingleReward = card.UI.GetInstance<SingleQuestReward>(QuestRewardCard.Element.singleRewardInstance);
        SingleReward.Init(reward, HideResolved, false, debugMode);
        card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyGameCurrency);
        buttonBuy = card.UI.GetElement<ButtonBuyBig>(QuestRewardCard.Element.hugeBtnBuyGameCurrency);
        buttonBuy.Init(Price, OnButtonBuyClick);
        // When the card is purchased, the cost is hidden and the purchased text is set in its
        // place.
        buttonBuy.IsCostVisible = !IsPurchased;
        
        if (IsPurchased)
        {
            card.UI.Text(
                QuestRewardCard.Element.textPurchased,
                LocalizationManager.Instance.Get("purchased"));
        }
    }

    public void SetAsPurchased(bool isPurchased = true, bool refresh = false)
    {
        IsPurchased = isPurchased;
        if (refresh)
        {
            // Reuses the card that was last passed to Refresh or to the product Init.
            Refresh(card);
        }
    }

    private void OnButtonBuyClick()
    {
        BuyClicked(this);
    }
}
