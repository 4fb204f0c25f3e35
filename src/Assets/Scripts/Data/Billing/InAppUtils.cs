/*
 * Describes the two in-app pack families, coins and supply, as runs of consecutive ProductId
 * values. A shared base maps between a product and its zero-based index, and each family fills in
 * its count, discounts and amounts. Both families are single static instances reached through
 * properties.
 */
namespace Billing
{
    public static class InAppUtils
    {
        public enum InAppPack
        {
            None,
            Coins,
            Supply,
        }


        static SupplyPacks supplyPacks = new SupplyPacks();
        static CoinPacks coinPacks = new CoinPacks();


        public static SupplyPacks SupplyPacksInfo { get { return supplyPacks; } }

        public static CoinPacks CoinPacksInfo { get { return coinPacks; } }


        public abstract class CommonPacks
        {
            public abstract int IAPCount { get; }

            public abstract int[] BundleDiscount { get; }

            public abstract ProductId FirstProductId { get; }

            public abstract InAppPack PackType { get; }

            /// <summary>
            /// Only the coin family maps to the coin chest; every other pack type maps to the pack
            /// chest.
            /// </summary>
            public ChestPlace.ChestType ChestType { get { return PackType == InAppPack.Coins ? ChestPlace.ChestType.Coins : ChestPlace.ChestType.Pack; } }


            public abstract int GetAmount(ProductId productId);


            public ProductId GetProductId(int index)
            {
                // Products in a family are assumed to be numbered in sequence. Index 2 of the
                // supply family is SupplyPack1 + 2.
                return (ProductId)((int)FirstProductId + index);
            }


            public int GetIndex(ProductId productId)
            {
                return (int)productId - (int)FirstProductId;
            }


            public int GetDiscount(ProductId productId)
            {
                // Nothing checks the range here; IsValidProductId is the range test.
                return BundleDiscount[GetIndex(productId)];
            }
            
            
            public bool IsValidProductId(ProductId productId)
            {
                // Half-open range: with a count of 4, indexes 0 to 3 are valid.
                return productId >= FirstProductId && productId < FirstProductId + IAPCount;
            }
        }


        public class SupplyPacks : CommonPacks
        {
            public override int IAPCount { get { return 4; } }

            public override int[] BundleDiscount { get { return BundleDiscountArray; } }

            public override ProductId FirstProductId { get { return ProductId.SupplyPack1; } }

            public override InAppPack PackType { get { return InAppPack.Supply; } }


            /// <summary>
            /// Indexed by the same position as the discounts. For example, index 2 is 10 packs at
            /// -33.
            /// </summary>
            static readonly int[] AmountsInBundleArray = new[]
            {
                1, 4, 10, 25
            };


            static readonly int[] BundleDiscountArray = new[]
            {
                0, -25, -33, -40
            };

            public override int GetAmount(ProductId productId)
            {
                return AmountsInBundleArray[GetIndex(productId)];
            }
        }


        public class CoinPacks : CommonPacks
        {
            public override int IAPCount { get { return 4; } }

            public override int[] BundleDiscount { get { return BundleDiscountArray; } }

            public override ProductId FirstProductId { get { return ProductId.CoinPack1; } }

            public override InAppPack PackType { get { return InAppPack.Coins; } }


            static readonly int[] BundleDiscountArray = new[]
            {
                0, -25, -33, -40
            };

            public override int GetAmount(ProductId productId)
            {
                // Coin amounts come from Shop per index rather than from a table here.
                return global::Shop.Instance.GetCoinPackAmount(GetIndex(productId));
            }
        }
    }
}
