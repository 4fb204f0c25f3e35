/*
 * Builds one shop card per trader slot and handles buying them with coins. Init must run first,
 * since it supplies the section, the prefab and the callback. OnShow lets the seller regenerate
 * slots against the NTP-based date, then rebuilds the cards. While enabled, every ItemsChanged
 * event rebuilds them, and OnHide destroys them. A purchase is checked, paid, given and counted.
 * The card is then marked bought at the limit or repriced, and the owner's callback receives it.
 */
using System;
using UnityEngine;

// The trader's deals as cards in a section of the shop: bought with coins, each up to the trader's limit.
public class SellerDealsUI
{
    private ShopMenuSection section;
    private QuestRewardCard cardPrefab;
    private Action<QuestRewardCard> cardBought;
    /// <summary>
    /// Indexed by seller slot, matching each refresher's Id; slots without a reward stay null.
    /// </summary>
    private QuestRewardCard[] cards = new QuestRewardCard[0];

    public void Init(ShopMenuSection section, QuestRewardCard cardPrefab, Action<QuestRewardCard> cardBought)
    {
        this.section = section;
        this.cardPrefab = cardPrefab;
        this.cardBought = cardBought;
    }

    public void Enabled()
    {
        SellerManager.Instance.ItemsChanged += RecreateCards;
    }

    public void Disabled()
    {
        SellerManager.Instance.ItemsChanged -= RecreateCards;
    }

    public void OnShow()
    {
        SellerManager.Instance.CheckDateForGenerateSlots(ConfigAndDateLoader.Instance.NTPBasedDate);
        RecreateCards();
    }

    public void OnShowCompleted()
    {
        SellerManager.Instance.SetIsNewState(false);
    }

    public void OnHide()
    {
        DestroyCards();
    }

    private void DestroyCards()
    {
        foreach (var card in cards)
        {
            if (card != null)
            {
                // Null entries come from slots that had no reward.
                UnityEngine.Object.Destroy(card.gameObject);
            }
        }
        cards = new QuestRewardCard[0];
    }

    private void RecreateCards()
    {
        DestroyCards();
        if (!SellerManager.Instance.IsSellerUnlocked)
        {
            return;
        }

        // Sized by SlotsToGenerate, so index i stays slot i even when some slots are skipped.
        cards = new QuestRewardCard[SellerManager.Instance.SlotsToGenerate];
        for (var i = 0; i < cards.Length; i++)
        {
            var reward = SellerManager.Instance.GetSellSlotInfo(i);
            if (reward == null)
            {
                continue;
            }

            var refresher = new QuestRewardCardRefresher();
            // The price comes from the seller for slot i, based on the reward's own computed
            // price.
            refresher.Init(i, reward, InGameCurrencies.Coins, SellerManager.Instance.GetSellPrice(i, reward.CalcPrice()), false);
            refresher.BuyClicked += OnBuyClicked;
            // A slot already sold out at build time shows as purchased right away.
            refresher.SetAsPurchased(SellerManager.Instance.IsSellsLimitReached(i), false);

            var card = UnityEngine.Object.Instantiate(cardPrefab, section.GroupPanels.transform, false);
            card.Init(refresher);
            cards[i] = card;
        }
    }

    private void OnBuyClicked(QuestRewardCardRefresher refresher)
    {
        var index = refresher.Id;
        var card = cards[index];
        // Any refusal plays the failed jump. TrySpendCurrency is checked last, so coins are spent
        // only after the other checks pass.
        if (refresher.IsPurchased || SellerManager.Instance.IsSellsLimitReached(index) || !Billing.ShopUtils.TrySpendCurrency(refresher.Price))
        {
            card.DoJumpAnimation(false);
            return;
        }

        SellerManager.Instance.GiveMoneyToSeller(refresher.PriceAmount);
        // A clone is given and animated, so the reward object shown by the card is not the one
        // handed out.
        var reward = refresher.SingleReward.Reward.Clone();
        reward.Give(true);
        refresher.SingleReward.AnimateFlyingReward(reward);
        Analytics.Instance.LogRewardReceived("BuyFromTraderForCoins" + refresher.PriceAmount, reward);

        SellerManager.Instance.AddSellCount(index);
        // The count is added before this check. At the limit the card turns to purchased;
        // otherwise it gets the seller's new price for the next buy.
        if (SellerManager.Instance.IsSellsLimitReached(index))
        {
            refresher.SetAsPurchased(true, false);
        }
        else
        {
            refresher.ChangePrice(InGameCurrencies.Coins, SellerManager.Instance.GetSellPrice(index, reward.CalcPrice()));
        }

        card.Refresh();
        card.DoJumpAnimation(true);
        if (cardBought != null)
        {
            cardBought(card);
        }
    }
}
