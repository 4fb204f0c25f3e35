/*
 * Holds the shop's product catalog and the player's purchase counts, and carries out purchases.
 * LoadItems reads product records into per-category lists, then PostLoadItems builds the set of
 * unit types that any product rewards; ClearLoadedItems undoes both. A purchase starts at
 * RequestPayment. Products with a store id go through StoreService and come back through the
 * purchase event subscribed in Init, while the rest spend in-game currency and are provided at
 * once. ProvidePurchasedProduct gives the reward, raises the events and counts the purchase in
 * boughtProducts, which OnSave and OnLoad persist along with the last store purchase time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Billing;
using Newtonsoft.Json.Linq;
using SaveGame;

public class PromotedUser
{
    public PromotedUser(string nick, int rank)
    {
        Nick = nick;
        Rank = rank;
    }

    public string Nick { get; private set; }
    public int Rank { get; private set; }
}

public class ProductsManager : CommonReader, ISaveable
{
    public static ProductsManager Instance { get; } = new ProductsManager();

    /// <summary>
    /// Events start with an empty handler so they can be raised without a null check; PriceReceived
    /// fires when the store reports info for a store id that a loaded product uses.
    /// </summary>
    public event Action<Product> PriceReceived = (a) => { };

    /// <summary>
    /// Raised before the reward is given; a handler may call Purchase.GiveReward itself, and
    /// ProvidePurchasedProduct then skips its own Give.
    /// </summary>
    public event Action<Purchase> PaymentReceived = (a) => { };
    /// <summary>
    /// Raised after the reward is given but before the purchase is counted, so handlers still see
    /// the previous bought count.
    /// </summary>
    public event Action<Product> ProductProvided = (a) => { };

    /// <summary>
    /// Loaded catalog, grouped by category in record order; LoadItems fills it and ClearLoadedItems
    /// empties it.
    /// </summary>
    private Dictionary<ProductId.ProductCategory, List<Product>> productsDict = new Dictionary<ProductId.ProductCategory, List<Product>>();
    /// <summary>
    /// Purchase counts per category and short id, kept in the server save; a missing entry means
    /// zero.
    /// </summary>
    private Dictionary<ProductId.ProductCategory, Dictionary<string, int>> boughtProducts = new Dictionary<ProductId.ProductCategory, Dictionary<string, int>>();
    /// <summary>
    /// Obsolete bundle purchases read in OnLoad; non-null only until OnSaveGameLoadedMultiple
    /// converts them and clears the list.
    /// </summary>
    private List<Shop.ObsoleteShopBundleType> boughtObsoleteShopBundles;
    /// <summary>
    /// Unit types, as ints, rewarded by any loaded product; null until PostLoadItems runs.
    /// </summary>
    private HashSet<int> unitsInProducts;

    /// <summary>
    /// Wraps one purchase handed to PaymentReceived handlers so that either a handler or
    /// ProvidePurchasedProduct gives the reward, but not both.
    /// </summary>
    public class Purchase
    {
        public Purchase(Product product)
        {
            Product = product;
        }

        public Product Product { get; private set; }
        public bool IsGiven { get; private set; }

        public void GiveReward(bool animate = true)
        {
            // Repeated calls return here, so the reward can't be given twice.
            if (IsGiven)
                return;

            IsGiven = true;
            Product.Reward.Give(animate, false, DropManager.RandomSeed.Common);
        }
    }

    /// <summary>
    /// Set only on the real store purchase path, from the NTP-based date; DateTime.MinValue when
    /// the save has no value.
    /// </summary>
    public DateTime LastIapPurchaseDateTime { get; private set; }

    public ProductsManager() : base("product_") { }

    public IEnumerable<Product> Products
    {
        get
        {
            return productsDict.SelectMany(p => p.Value);
        }
    }

    /// <summary>
    /// Splits on semicolons and drops empty entries, so "Swat;;Circus" yields Swat then Circus and
    /// an empty string adds nothing. Names that Enum.Parse rejects are logged and skipped, while
    /// None or a repeated entry aborts with an exception.
    /// </summary>
    private static void ParseObsoleteBundleList(string data, List<Shop.ObsoleteShopBundleType> listToAdd)
    {
        var bundleArray = data.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
        foreach (var str in bundleArray)
        {
            var bundle = Shop.ObsoleteShopBundleType.None;
            try
            {
                bundle = (Shop.ObsoleteShopBundleType)Enum.Parse(typeof(Shop.ObsoleteShopBundleType), str);
            }
            catch (ArgumentException)
            {
                Debug.LogWarning("Failed to parse obsolete shop bundle type in Shop.ISaveable.OnLoad(): " + str);
                continue;
            }

            if (bundle == Shop.ObsoleteShopBundleType.None)
            {
                throw new Exception("Detected ObsoleteShopBundleType = None in Shop.ISaveable.OnLoad(): " + str);
            }

            if (listToAdd.Contains(bundle))
            {
                throw new Exception("Trying to add bought obsolete shop bundle more than once in Shop.ISaveable.OnLoad(): " + str);
            }

            listToAdd.Add(bundle);
        }
    }

    public static Sprite GetSpriteForProduct(Product product)
    {
        // Deals containing a shop box with count 1 show that box's big icon; the first such pack
        // wins.
        if (product.Category == ProductId.ProductCategory.Deals)
        {
            // to display One Shop Box on products that give only one Shop Box with amount of 1
            if (product.Reward.Packs.Any(p => p.Value == 1))
            {
                var box = product.Reward.Packs.First(p => p.Value == 1).Key;
                return Game.Instance.RewardResources.GetShopBoxBigIcon(box);
            }
        }
        else if (product.Category == ProductId.ProductCategory.OneShopBox)
        {
            // OneShopBox products must hold a pack with count 1, as First throws otherwise.
            var box = product.Reward.Packs.First(p => p.Value == 1).Key;
            return Game.Instance.RewardResources.GetShopBoxBigIcon(box);
        }

        return MapController.Instance.MapResources.SpriteHolderProductIcons.GetSprite(product.Id.ToString());
    }

    public static string GetTitleForProduct(Product product)
    {
        // Deals holding a single shop box reuse the OneShopBox title key; every other product uses
        // its own id.
        ProductId equivalentIdForTitle = new ProductId();
        bool productEquivalentExists = false;

        if (product.Category == ProductId.ProductCategory.Deals)
        {
            if (product.Reward.Packs.Any(p => p.Value == 1))
            {
                var box = product.Reward.Packs.First(p => p.Value == 1).Key;
                // OneShopBox short ids are the box's enum value plus one, so a box with value 2
                // maps to short id "3".
                equivalentIdForTitle = new ProductId(ProductId.ProductCategory.OneShopBox, ((int)box + 1).ToString());
                productEquivalentExists = true;
            }
        }

        if (!productEquivalentExists)
        {
            equivalentIdForTitle = product.Id;
        }

        return LocalizationManager.Instance.Get("gui.menu.shop.productTitle." + equivalentIdForTitle.ToString());
    }

    public static ProductId GetEquivalentProductId(Product product)
    {
        // Same mapping as the title: a reward that reports a single shop box is treated as the
        // matching OneShopBox product.
        if (product.Reward.IsOneShopBox())
        {
            var box = product.Reward.Packs.First(p => p.Value == 1).Key;
            return new ProductId(ProductId.ProductCategory.OneShopBox, ((int)box + 1).ToString());
        }
        else
        {
            return product.Id;
        }
    }

    // The product that sells a shop bundle (unit bundles by name, value packs by number), and back.
    public static ProductId GetProductId(Shop.ShopBundleType bundle)
    {
        var name = bundle.ToString();
        // For example, ValuePack3 becomes a ValuePack product with short id "3". StarterSale has
        // its own fixed id, and every other bundle is a UnitBundle keyed by its enum name.
        if (name.StartsWith("ValuePack"))
            return new ProductId(ProductId.ProductCategory.ValuePack, name.Substring("ValuePack".Length));
        return bundle == Shop.ShopBundleType.StarterSale ? ProductId.StarterSale : new ProductId(ProductId.ProductCategory.UnitBundle, name);
    }

    public static Shop.ShopBundleType GetShopBundleType(ProductId id)
    {
        // Reverses GetProductId: ValuePack short ids get the prefix back, other short ids are
        // parsed as bundle names, and None is passed as the fallback.
        var name = id.Category == ProductId.ProductCategory.ValuePack ? "ValuePack" + id.ShortId : id.ShortId;
        return EnumUtils.TryParse(name, Shop.ShopBundleType.None, false, true);
    }

    /// <summary>
    /// Only the three currency pack categories map to a currency; any other category gives None.
    /// </summary>
    private static InGameCurrencies GetCurrencyFromCategory(ProductId.ProductCategory category)
    {
        switch (category)
        {
            case ProductId.ProductCategory.CoinPack:
                return InGameCurrencies.Coins;
            case ProductId.ProductCategory.PremPack:
                return InGameCurrencies.Prem;
            case ProductId.ProductCategory.Tickets:
                return InGameCurrencies.Tickets;
            default:
                return InGameCurrencies.None;
        }
    }

    /// <summary>
    /// Currency packs get the light matching their currency; every other product gets the yellow
    /// light.
    /// </summary>
    public static Sprite GetLightSpriteForProduct(Product product)
    {
        Sprite result = null;
        var category = product.Category;
        if (category == ProductId.ProductCategory.CoinPack || category == ProductId.ProductCategory.PremPack ||
            category == ProductId.ProductCategory.Tickets)
        {
            var currency = GetCurrencyFromCategory(category);
            result = Game.Instance.RewardResources.Lights.Get(currency);
        }
        else
        {
            result = Game.Instance.RewardResources.Lights.Get(LightsStorage.Color.Yellow);
        }

        return result;
    }

    /// <summary>
    /// Must run before store purchases and prices can reach this class, and before obsolete bundles
    /// can be converted after a save load.
    /// </summary>
    public void Init()
    {
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoadedMultiple;

        StoreService.Instance.PurchaseReceived += OnRealStorePurchaseReceived;
        StoreService.Instance.ProductInfoReceived += OnPriceReceived;
    }

    public override void ClearLoadedItems()
    {
        productsDict.Clear();
        // Set to null rather than emptied, so HasProductWithUnit fails until PostLoadItems
        // rebuilds it.
        unitsInProducts = null;
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Records are numbered product_1, product_2 and so on, and reading stops at the first
        // index for which GetValues returns null.
        var recordIdx = 1;
        while (true)
        {
            var values = GetValues(dict, $"product_{recordIdx}", recordIdx == 1);
            if (values == null)
                break;

            var category = (string) values["category"];
            ProductId.ProductCategory productCategory;
            if (!Enum.TryParse(category, out productCategory))
            {
                Debug.LogWarning("Unknown ProductCategory: " + category);
                // The index still advances for an unknown category, so later records are still
                // read.
                recordIdx++;
                continue;
            }

            // The id goes through ToString, while cost and reward are cast and so must already be
            // strings.
            var internalId = values["id"].ToString();
            var productId = new ProductId(productCategory, internalId);
            var cost = (string) values["cost"];
            var reward = (string) values["reward"];
            var product = new Product(productId, cost, reward);

            List<Product> productList;
            if (!productsDict.TryGetValue(productId.Category, out productList))
            {
                productList = new List<Product>();
                productsDict.Add(productId.Category, productList);
            }

            // A duplicate short id is kept too; GetProduct's Find then returns the earlier one.
            productList.Add(product);
            recordIdx++;
        }

        return true;
    }

    public override void PostLoadItems()
    {
        // Rebuilt from scratch over all loaded products, so it must run after LoadItems; a unit
        // that appears in several products is stored once.
        unitsInProducts = new HashSet<int>();

        foreach (var product in Products)
        {
            foreach (var unitType in product.Reward.Units)
            {
                var intType = (int)unitType;
                unitsInProducts.Add(intType);
            }
        }
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Counts are written only to the server saver, as a JObject keyed by category.
        var boughtProductsJObject = JObject.FromObject(boughtProducts);
        saverServer.SaveItem("ProductsManager.boughtProducts", boughtProductsJObject);

        saverServer.SaveItem("Shop.LastPurchaseDateTime", LastIapPurchaseDateTime);
    }

    public List<Product> GetProducts(ProductId.ProductCategory category)
    {
        // Throws KeyNotFoundException for a category with no loaded products.
        return productsDict[category];
    }

    /// <summary>
    /// Resets purchase state so values from an earlier load don't mix into the next OnLoad.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        boughtProducts.Clear();
        boughtObsoleteShopBundles = null;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Only saves whose LoadedVersion is below this threshold read the obsolete bundle keys;
        // for newer saves boughtObsoleteShopBundles stays null.
        if (loaderServer.LoadedVersion < 27000)
        {
            var boughtShopBundlesSerialized = loaderServer.LoadItem("Shop.boughtShopBundles", string.Empty);
            boughtObsoleteShopBundles = new List<Shop.ObsoleteShopBundleType>();
            ParseObsoleteBundleList(boughtShopBundlesSerialized, boughtObsoleteShopBundles);

            // moving StarterPackWasBought criteria to boughtObsoleteShopBundles list
            var starterPackWasBought = loaderServer.LoadItem("Shop.StarterPackWasBought", false);
            // The separate starter flag is folded into the list, and Starter is added only once.
            if (starterPackWasBought && !boughtObsoleteShopBundles.Contains(Shop.ObsoleteShopBundleType.Starter))
            {
                boughtObsoleteShopBundles.Add(Shop.ObsoleteShopBundleType.Starter);
            }
        }

        // A missing key yields an empty JObject and so an empty dictionary; the whole dictionary
        // is replaced, not merged.
        var jObj = loaderServer.LoadItem("ProductsManager.boughtProducts", new JObject());
        boughtProducts =
            jObj.ToObject<Dictionary<ProductId.ProductCategory, Dictionary<string, int>>>();

        LastIapPurchaseDateTime = loaderServer.LoadItem("Shop.LastPurchaseDateTime", DateTime.MinValue);
    }

    private void OnSaveGameLoadedMultiple()
    {
        // Obsolete purchases become product records, and their units and paints are given in one
        // combined reward. The list is then cleared, so this happens once per load.
        if (boughtObsoleteShopBundles != null)
        {
            var boughtBundlesRewards = new QuestReward();
            foreach (var bundleType in boughtObsoleteShopBundles)
            {
                var category = ProductId.ProductCategory.None;
                string shortId = null;

                switch (bundleType)
                {
                    case Shop.ObsoleteShopBundleType.Starter:
                    case Shop.ObsoleteShopBundleType.Swat:
                    case Shop.ObsoleteShopBundleType.Circus:
                    case Shop.ObsoleteShopBundleType.Specops:
                    case Shop.ObsoleteShopBundleType.Heist:
                    case Shop.ObsoleteShopBundleType.StarterSale:
                    case Shop.ObsoleteShopBundleType.Agent:
                        category = ProductId.ProductCategory.UnitBundle;
                        // StarterSale is recorded as the Starter bundle product, so both share one
                        // short id.
                        shortId = bundleType == Shop.ObsoleteShopBundleType.StarterSale
                            ? Shop.ObsoleteShopBundleType.Starter.ToString()
                            : bundleType.ToString();
                        break;
                    case Shop.ObsoleteShopBundleType.ValuePack1:
                    case Shop.ObsoleteShopBundleType.ValuePack2:
                    case Shop.ObsoleteShopBundleType.ValuePack3:
                    case Shop.ObsoleteShopBundleType.ValuePack4:
                        category = ProductId.ProductCategory.ValuePack;
                        // Value packs map to numeric short ids computed from the enum's integer
                        // value.
                        shortId = ((int) bundleType - 16 + 1).ToString();
                        break;
                }

                if (category != ProductId.ProductCategory.None)
                {
                    var productId = new ProductId(category, shortId);

                    Product product;
                    // Bundles with no loaded product are skipped, so nothing is given or recorded
                    // for them.
                    if (TryGetProduct(productId, out product))
                    {
                        // Only the units and paints of each bundle are granted, not its other
                        // rewards.
                        boughtBundlesRewards += product.Reward.ExtractUnits() + product.Reward.ExtractPaints();
                        RecordBoughtProduct(productId);
                    }
                }
            }

            // The combined reward is given without animation, even when the loop added nothing to
            // it.
            boughtBundlesRewards.Give(false, true, DropManager.RandomSeed.Common);
            boughtObsoleteShopBundles = null;
        }
    }

    /// <summary>
    /// Any exception from GetProduct becomes false with a null product; misses are logged except
    /// for the Deals category.
    /// </summary>
    public bool TryGetProduct(ProductId id, out Product product)
    {
        try
        {
            product = GetProduct(id);
            return true;
        }
        catch (Exception ex)
        {
            if (id.Category != ProductId.ProductCategory.Deals)
                Debug.LogWarning("TryGetProduct: " + ex);
            product = null;
            return false;
        }
    }

    public Product GetProduct(ProductId id)
    {
        return GetProduct(id.Category, id.ShortId);
    }

    public Product GetProduct(ProductId.ProductCategory category, string shortId)
    {
        List<Product> productList;
        if (!productsDict.TryGetValue(category, out productList))
            throw new Exception("no products for category " + category);

        // Short ids are matched with case-sensitive string equality.
        var product = productList.Find(p => shortId.Equals(p.ShortId));
        if (product == null)
            throw new Exception(string.Format("Product not found: {0}+{1}", category, shortId));

        return product;
    }

    public Product GetProductForIap(StoreProductId productId)
    {
        foreach (var kvp in productsDict)
        {
            foreach (var product in kvp.Value)
            {
                // A linear scan over the whole catalog; returns null when no product uses this
                // store id.
                if (product.Cost.IapProductId == productId)
                    return product;
            }
        }

        return null;
    }

    public void RequestPayment(ProductId productId)
    {
        RequestPayment(GetProduct(productId));
    }

    public void RequestPayment(Product product)
    {
        // Products with a store id are paid through StoreService and delivered later, when its
        // purchase event reaches OnRealStorePurchaseReceived.
        if (!product.Cost.IapProductId.IsNone)
        {
            StoreService.Instance.RequestPayment(product.Cost.IapProductId);
        }
        else
        {
            // Trying to buy a product by in-game currencies. Check first if we enough of them.
            if (product.Cost.Cost.IsEmpty ||
                ShopUtils.TrySpendCurrency(product.Cost.Cost, true))
            {
                // Reached when the cost is empty or TrySpendCurrency succeeded; a failed spend
                // provides nothing.
                ProvidePurchasedProduct(product);
            }
        }
    }

    private void OnRealStorePurchaseReceived(StoreProductId realStoreProductId)
    {
        // First throws if no loaded product uses this store id, whereas GetProductForIap returns
        // null in that case.
        var purchasedProduct = Products.First(pi => pi.Cost.IapProductId == realStoreProductId);
        LastIapPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
        ProvidePurchasedProduct(purchasedProduct);
    }

    private void ProvidePurchasedProduct(Product product)
    {
        // Order matters: payment handlers may give the reward first, the fallback Give covers the
        // case where none does, and the purchase is counted only after ProductProvided handlers
        // have run.
        var purchase = new Purchase(product);
        PaymentReceived(purchase);
        if (!purchase.IsGiven)
        {
            product.Reward.Give(false, false, DropManager.RandomSeed.Common);
        }

        ProductProvided(product);

        RecordBoughtProduct(product.Id);

        Analytics.Instance.LogRewardReceived(product.Id.ToString(), product.Reward);
    }

    private void RecordBoughtProduct(ProductId id)
    {
        Product product;
        // Ids with no loaded product are not counted.
        if (!TryGetProduct(id, out product))
            return;

        Dictionary<string, int> dict;
        if (!boughtProducts.TryGetValue(id.Category, out dict))
        {
            dict = new Dictionary<string, int>();
            boughtProducts.Add(id.Category, dict);
        }

        int cnt;
        // TryGetValue leaves cnt at 0 on a first purchase, so the count goes from 0 to 1, then to
        // 2 on a repeat.
        dict.TryGetValue(id.ShortId, out cnt);
        dict[id.ShortId] = cnt + 1;
    }

    public bool IsProductBought(ProductId id)
    {
        // Stays 0 when the category or id was never recorded, so the result is false.
        var cnt = 0;

        Dictionary<string, int> dict;
        if (boughtProducts.TryGetValue(id.Category, out dict))
            dict.TryGetValue(id.ShortId, out cnt);

        return cnt > 0;
    }

    public bool IsAnyProductBoughtFromCategory(ProductId.ProductCategory category)
    {
        Dictionary<string, int> dict;
        if (boughtProducts.TryGetValue(category, out dict))
        {
            // True when any short id in the category has a count above zero.
            return dict.Any(p => p.Value > 0);
        }

        return false;
    }

    public bool HasProductWithUnit(CreatureTemplate.CreatureType unitId)
    {
        // Requires PostLoadItems to have run since the last ClearLoadedItems, because
        // unitsInProducts is null otherwise.
        return unitsInProducts.Contains((int)unitId);
    }

    public bool ProductHasUnitsOrPaintsAndAllOwned(Product product)
    {
        var rwCtr = product.Reward;
        var units = rwCtr.Units;
        var paints = rwCtr.Paints;

        // A reward with neither units nor paints returns false, not true.
        if (units.Count == 0 && paints.Count == 0)
            return false;

        foreach (var unit in units)
        {
            // Any unowned unit or locked paint makes the result false.
            if (!UnitsManager.Instance.IsUnitOwned(unit))
                return false;
        }

        foreach (var paint in paints)
        {
            if (!PaintManager.Instance.IsPaintUnlocked(paint))
                return false;
        }

        return true;
    }

    private void OnPriceReceived(InApp inapp)
    {
        // Store info for ids that no loaded product uses is dropped without raising PriceReceived.
        var product = GetProductForIap(inapp.ProductId);
        if (product == null)
            return;

        PriceReceived(product);
    }
}
