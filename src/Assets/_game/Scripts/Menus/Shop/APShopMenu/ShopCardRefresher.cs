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
    private RewardPanel titleReward;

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

    private void OnEnable()
    {
        Shop.Instance.IsAssistantPackShopPanelActive = true;
        Shop.Instance.CoinPacksBoughtForIAP += OnCoinPacksBoughtForIAP;
        Shop.Instance.BoxPackBoughtForIAP += OnBoxPackBoughtForIAP;
    }

    private void OnDisable()
    {
        Shop.Instance.IsAssistantPackShopPanelActive = false;
        Shop.Instance.CoinPacksBoughtForIAP -= OnCoinPacksBoughtForIAP;
        Shop.Instance.BoxPackBoughtForIAP -= OnBoxPackBoughtForIAP;
    }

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
        titleReward.Set(packs.GetRewardByIndex(index));

        if (IapPacks != null)
        {
            card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyRealCurrency);
            card.UI.GetElement<ButtonBuyRealCurrency>(QuestRewardCard.Element.hugeBtnBuyRealCurrency)
                .Init(IapPacks.GetProductId(index), IapPacks, OnBuyForRealCurrencyClicked);
        }
        else
        {
            var cost = ((Billing.ShopUtils.PacksForCurrency)packs).GetCostByIndex(index);
            card.UI.Activate(QuestRewardCard.Element.hugeBtnBuyGameCurrency);
            card.UI.GetElement<ButtonBuyBig>(QuestRewardCard.Element.hugeBtnBuyGameCurrency).Init(cost, OnBuyForCurrencyClicked);
        }
    }

    private void OnBuyForRealCurrencyClicked()
    {
        Billing.StoreService.Instance.RequestPayment(IapPacks.GetProductId(index));
    }

    private void OnBuyForCurrencyClicked()
    {
        var currencyPacks = (Billing.ShopUtils.PacksForCurrency)packs;
        if (!Billing.ShopUtils.TrySpendCurrency(currencyPacks.GetCostByIndex(index)))
        {
            card.DoJumpAnimation(false);
            return;
        }

        var reward = currencyPacks.GetRewardByIndex(index).Clone();
        reward.Give(true);
        Analytics.Instance.LogRewardReceived("ShopPackForCurrency_" + packs.PackType + "_" + index, reward);
        titleReward.AnimateFlyingReward(reward);
        card.DoJumpAnimation(true);
    }

    private void OnCoinPacksBoughtForIAP(Billing.ProductId id)
    {
        OnBoughtForIAP(Billing.ShopUtils.CoinPacksInfo, id);
    }

    private void OnBoxPackBoughtForIAP(Billing.ShopUtils.IAPPacks iap, Billing.ProductId id)
    {
        OnBoughtForIAP(iap, id);
    }

    private void OnBoughtForIAP(Billing.ShopUtils.IAPPacks iap, Billing.ProductId id)
    {
        if (iap != packs || id != IapPacks.GetProductId(index))
        {
            return;
        }

        titleReward.AnimateFlyingReward(iap.GetRewardByProductID(id));
        card.DoJumpAnimation(true);
    }
}
