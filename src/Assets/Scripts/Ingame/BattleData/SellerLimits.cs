/*
 * Loads seller limits per rank (items to buy, items to sell, coins to buy) from a config
 * dictionary into a table keyed by rank, and returns the entry for the player's current level.
 * LoadItems walks ranks upward from 1 until a rank section is absent, parsing each through
 * LimitData.TryParse. A parse failure logs an error and ends the load with false. The table is
 * created only by ClearLoadedItems, so that must run before LoadItems or GetCurrentRankLimit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SellerLimits : CommonReader
{
    const string KeyCountItemsForBuy = "CountItemsForBuy";
    const string KeyCountItemsForSell = "CountItemsForSell";
    const string KeyCoinsForBuy = "CoinsForBuy";

    private static SellerLimits instance = new SellerLimits();
    public static SellerLimits Instance
    {
        get
        {
            return instance;
        }
    }

    public class LimitData
    {
        private int countItemsForBuy;
        public int CountItemsForBuy
        {
            get { return countItemsForBuy; }
        }
        private int countItemsForSell;
        public int CountItemsForSell
        {
            get { return countItemsForSell; }
        }
        private int coinsForBuy;
        public int CoinsForBuy
        {
            get { return coinsForBuy; }
        }

        /// <summary>
        /// Parses the three strings in order and stops at the first failure, so fields parsed
        /// before it keep their new values.
        /// </summary>
        public bool TryParse(string strCountItemsForBuy, 
            string strCountItemsForSell,
            string strCoinsForBuy)
        {
            if (!int.TryParse(strCountItemsForBuy, out countItemsForBuy))
            {
                return false;
            }

            if (!int.TryParse(strCountItemsForSell, out countItemsForSell))
            {
                return false;
            }

            if (!int.TryParse(strCoinsForBuy, out coinsForBuy))
            {
                return false;
            }

            return true;
        }
    }

    private Dictionary<int, LimitData> limitStorage;

    public SellerLimits()
        : base(string.Empty)
    {

    }

    public override void ClearLoadedItems()
    {
        limitStorage = new Dictionary<int, LimitData>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Ranks start at 1 and must be contiguous: with sections for ranks 1, 2 and 4, the loop
        // stops at 3 and rank 4 is never read.
        int rank = 1;

        while (true)
        {
            var rankData = GetValues(dict, string.Format("SellerLimit_rank_{0}", rank), rank == 1);
            if (rankData == null)
            {
                break;
            }

            var strCountItemsForBuy = GetValue(rankData, KeyCountItemsForBuy, string.Empty, true).ToString();
            var strCountItemsForSell = GetValue(rankData, KeyCountItemsForSell, string.Empty, true).ToString();
            var strCoinsForBuy = GetValue(rankData, KeyCoinsForBuy, string.Empty, true).ToString();

            var limitData = new LimitData();
            if (!limitData.TryParse(strCountItemsForBuy, strCountItemsForSell, strCoinsForBuy))
            {
                var msg = string.Format("Failed to parse SellerLimit, rank {0}. Data invalid: {1}; {2}; {3}", rank, strCountItemsForBuy, strCountItemsForSell, strCoinsForBuy);
                Debug.LogError(msg);
                // Ranks stored before the failing one stay in the table.
                return false;
            }
            limitStorage[rank] = limitData;

            ++rank;
        }

        return true;
    }

    public LimitData GetCurrentRankLimit()
    {
        // Looks up by the player's level, so every reachable level needs a loaded rank; a missing
        // one throws instead of returning null.
        var rank = RankStorage.Instance.PlayerLevel;
        if (!limitStorage.ContainsKey(rank))
        {
            var msg = string.Format("Not found seller limit. Requested rank: {0}", rank);
            throw new InvalidOperationException(msg);
        }

        return limitStorage[rank];
    }
}
