using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    internal static AssistantPackShopMenu OpenShop()
    {
        // The condition never holds, so this just lets 30 frames pass for the shop menu to come up
        // before it is read.
        MenuManager.Instance.BottomButtonsPanel.ShopButton.onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        return Assert.IsType<AssistantPackShopMenu>(MenuManager.Instance.CurrentMenu);
    }

    // Opens a box from the shop's cases section as a player does: its Open button, then a tap on each chest that comes out
    // (each gives its reward as it comes), then a tap of the screen; the shop shows again.
    internal static void OpenBox(AssistantPackShopMenu shop, Shop.Box box)
    {
        Host.Field<GreenButton>(shop.GetComponentsInChildren<CasePanel>().First(p => p.BoxType == box), "buttonOpen").onClick.Invoke();
        var menu = Assert.IsType<AssistantPackOpenMenu>(MenuManager.Instance.CurrentMenu);
        // The open menu brings its chests in over frames; wait until all the box holds are there,
        // up to 200 frames.
        Assert.True(Engine.RunUntil(() => menu.GetComponentsInChildren<FxLootPackItem>().Length == Shop.Instance.GetChestCountInBoxPack(box), 200));
        // A few more frames after the last chest comes, before any is tapped.
        Engine.RunUntil(() => false, 10);
        foreach (var chest in menu.GetComponentsInChildren<FxLootPackItem>())
            Host.Field<Button>(chest, "button").onClick.Invoke();
        Host.Field<Button>(menu, "fullscreenCloseButton").onClick.Invoke();
        Assert.True(Engine.RunUntil(() => MenuManager.Instance.CurrentMenu == shop, 200));
    }

    // What the chests of a box can give: coins, items, car parts, stamina.
    internal static int Holdings()
    {
        // The sum mixes units, so it only means something compared with itself before and after a
        // box is opened.
        return MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) + ItemStorage.Instance.AvailableInventory.Sum(i => i.Count)
            + CarPartsManager.Instance.GetFreeParts().Count() + StaminaManager.Instance.Stamina;
    }

    // The offers button of the map's right quests panel, once it has come in.
    static BaseQuestButton OffersButton()
    {
        var shown = Host.Field<ScrollRect>(MapController.Instance.QuestsPanels[1], "scrollRect").content;
        // The offers button comes into the panel some frames after the map shows, so wait for it
        // before reading it.
        Assert.True(Engine.RunUntil(() => shown.GetComponentsInChildren<BaseQuestButton>().Any(b => b.Type == BaseQuestButton.QuestType.Offers), 100));
        return shown.GetComponentsInChildren<BaseQuestButton>().First(b => b.Type == BaseQuestButton.QuestType.Offers);
    }

    [Fact]
    public void ACoinPackBoughtWithPremTakesThePriceAndGivesTheCoins()
    {
        Host.StartToMap();
        var money = MoneyManager.Instance;
        var shop = OpenShop();
        // The gold section's cards are added from the last pack down: its last card sells shop_coinpack1 (Prem 10 for Coins 1000).
        var buy = shop.GetComponentsInChildren<ShopMenuSection>()[1].GetComponentsInChildren<ButtonBuyBig>().Last().BuyButton;
        // Adds 9 minus the balance, which may be negative, so Prem ends at exactly 9 whatever it
        // was: one short of the price of 10.
        money.AddCurrency(InGameCurrencies.Prem, 9 - money.CurrencyAmount(InGameCurrencies.Prem));
        var coins = money.CurrencyAmount(InGameCurrencies.Coins);

        buy.onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        // One short, the purchase takes nothing and gives nothing, and the currencies menu opens
        // in its place.
        Assert.Equal(9, money.CurrencyAmount(InGameCurrencies.Prem));
        Assert.Equal(coins, money.CurrencyAmount(InGameCurrencies.Coins));
        Assert.IsType<CurrenciesMenu>(MenuManager.Instance.CurrentMenu);

        // Now exactly the price, so the purchase leaves Prem at 0.
        money.AddCurrency(InGameCurrencies.Prem, 1);
        buy.onClick.Invoke();
        Engine.RunUntil(() => false, 200);
        Assert.Equal(0, money.CurrencyAmount(InGameCurrencies.Prem));
        Assert.Equal(coins + 1000, money.CurrencyAmount(InGameCurrencies.Coins));
    }

    [Fact]
    public void AnInAppPackBoughtInTheStoreIsRefusedUnpaid()
    {
        Host.StartToMap();
        var shop = OpenShop();
        var legBoxes = Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox);
        var blocker = MenuManager.Instance.GetMenu<UI.Blockers.InAppUIBlocker>();

        // The cases section sells legendary boxes for real money; on Android the receipt validator's server is unreachable.
        shop.GetComponentsInChildren<ShopMenuSection>()[0].GetComponentInChildren<ButtonBuyRealCurrency>().GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        // The blocker is up on the tap itself, before any frame runs.
        Assert.True(blocker.IsBlocked);
        // The failed validation lifts the blocker; allow up to 600 frames for it.
        Assert.True(Engine.RunUntil(() => !blocker.IsBlocked, 600));
        Engine.RunUntil(() => false, 200);
        // Unchanged count: no box is given without a receipt that passes.
        Assert.Equal(legBoxes, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));
    }

    [Fact]
    public void AnInAppPackBoughtOnTheEditorPlatformIsGivenOnceAndRecorded()
    {
        // In the editor the code checks receipts with IOSIAPValidatorFake, which passes them. The cases section's first card
        // sells LegendaryBoxes4 (15 legendary boxes): the store's purchase gives them, ProductsManager records its product.
        Host.StartToMap(platform: RuntimePlatform.WindowsEditor);
        var blocker = MenuManager.Instance.GetMenu<UI.Blockers.InAppUIBlocker>();
        OpenShop().GetComponentsInChildren<ShopMenuSection>()[0].GetComponentInChildren<ButtonBuyRealCurrency>().GetComponentInChildren<Button>().onClick.Invoke();
        Assert.True(blocker.IsBlocked);
        Assert.True(Engine.RunUntil(() => !blocker.IsBlocked, 600));
        Engine.RunUntil(() => false, 200);
        // A new player starts with no legendary box, so all 15 come from this one purchase.
        Assert.Equal(15, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));
        Assert.True(ProductsManager.Instance.IsProductBought(new ProductId(ProductId.ProductCategory.OneShopBox, "LegendaryBoxes4")));
    }

    [Fact]
    public void TheOfferOfADiscountedBundleIsTheCodesChoice()
    {
        var dataPath = Host.StartToMap();
        // A new player (rank 1, under param_ValuePacksMinRank) gets no value pack; having bought no bundle, they are offered
        // the config's conversion sequence (StarterSale at 75% off); the right quests panel's offers button presents it.
        Assert.Equal(Shop.ShopBundleType.None, Shop.Instance.ActiveValuePack);
        Assert.Equal(Shop.ShopBundleType.StarterSale, Shop.Instance.ActiveShopBundle);
        Assert.Equal(75, DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ShopBundle));

        OffersButton().Button.onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        var offer = Assert.IsType<OfferMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Equal(("Starter", "Starter pack", "Everything to start with, at a starter price."), (Host.Field<TextV2>(offer, "smallTopLabel").text,
            Host.Field<TextV2>(offer, "titleLabel").text, Host.Field<TextV2>(offer, "descriptionLabel").text));
        // Each bundle that the config's tiers put on sale has its content (texts, background) on the offer screen.
        var tiers = (DiscountSequenceCostTiers)((DiscountShopBundleService)DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle]).SequenceShopBundles;
        // A bundle mapped to Content.None would have no texts or background on the offer screen.
        Assert.DoesNotContain(OfferMenu.Content.None, tiers.Discounts.SelectMany(d => d.Elements).Select(e => OfferMenu.ConvertSBTToContent(e.Bundle)));
        // Presenting the offer marks the current discount watched.
        Assert.True(DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current.IsWatched);
        Host.Field<Button>(offer, "fullscreenCloseButton").onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        // At rank 1 the shop has no value pack card.
        Assert.Null(OpenShop().GetComponentInChildren<APshopContent_valuePack>());

        // At rank 3 the next launch's map picks a value pack, which the shop shows.
        while (RankStorage.Instance.PlayerLevel < WebConfigParams.Instance.ValuePacksMinRank)
            RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP);
        // The value pack is picked when the map starts, so only the next launch shows it.
        Host.Relaunch(dataPath, () =>
        {
            Assert.NotEqual(Shop.ShopBundleType.None, Shop.Instance.ActiveValuePack);
            Assert.NotNull(OpenShop().GetComponentInChildren<APshopContent_valuePack>());
        });
    }
}
