using System;
using System.Globalization;
using Billing;

// A product of the shop: what it costs, a store in-app or the game's currencies, and what it gives.
public class Product
{
    private const string IapCostTag = "iap";

    public class ProductCost
    {
        // "iap <store product> <price in dollars>" or the currencies as a reward string ("coins 100").
        public ProductCost(string cost)
        {
            var tokens = cost.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length > 1 && tokens[0].Equals(IapCostTag, StringComparison.OrdinalIgnoreCase))
            {
                IapProductId = StoreProductId.Parse(tokens[1]);
                Cost = new QuestReward();
                RawCost = tokens.Length > 2 ? float.Parse(tokens[2], CultureInfo.InvariantCulture) : 0f;
            }
            else
            {
                IapProductId = StoreProductId.None;
                Cost = QuestReward.Parse(cost);
                RawCost = Cost.CurrencyAmount;
            }
        }

        public StoreProductId IapProductId { get; private set; }

        public QuestReward Cost { get; private set; }

        public float RawCost { get; private set; }
    }

    public Product(ProductId id, string cost, string reward)
    {
        Id = id;
        Cost = new ProductCost(cost);
        Reward = QuestReward.Parse(reward);
    }

    public ProductId Id { get; private set; }

    public ProductId.ProductCategory Category
    {
        get { return Id.Category; }
    }

    public string ShortId
    {
        get { return Id.ShortId; }
    }

    public ProductCost Cost { get; private set; }

    public QuestReward Reward { get; private set; }
}
