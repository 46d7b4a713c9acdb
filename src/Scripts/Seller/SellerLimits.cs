/*
 * Reads seller limits per player rank from a config dictionary into a rank-keyed map and returns
 * the entry for the player's current level. ClearLoadedItems must run before LoadItems, because it
 * creates the map. LoadItems reads SellerLimit_rank_1, then rank 2 and so on, until a rank is
 * missing. Each rank's three integer fields are parsed into a LimitData. GetCurrentRankLimit looks
 * up RankStorage's player level in that map.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SellerLimits : CommonReader
{
    #region Fields

    public class LimitData
    {
        private int countItemsForBuy;
        private int countItemsForSell;
        private int coinsForBuy;

        public int CountItemsForBuy {get {return countItemsForBuy;}}
        public int CountItemsForSell {get {return countItemsForSell;}}
        public int CoinsForBuy {get {return coinsForBuy;}}


        /// <summary>
        /// Stops at the first field that fails. int.TryParse sets that field to 0, and later fields
        /// keep their earlier values; for example, input "5", "x", "7" leaves 5, 0 and the previous
        /// coins value.
        /// </summary>
        public bool TryParse(string strCountItemsForBuy, string strCountItemsForSell, string strCoinsForBuy)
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

    private const string KeyCountItemsForBuy = "CountItemsForBuy";
    private const string KeyCountItemsForSell = "CountItemsForSell";
    private const string KeyCoinsForBuy = "CoinsForBuy";

    private static SellerLimits instance = new SellerLimits();

    private Dictionary<int, LimitData> limitStorage;

    #endregion

    #region Properties

    public static SellerLimits Instance {get {return instance;}}

    #endregion

    #region Constructors

    public SellerLimits() : base(string.Empty)
    {}

    #endregion

    #region Public methods

    public override void ClearLoadedItems()
    {
        limitStorage = new Dictionary<int, LimitData>();
    }

    /// <summary>
    /// Ranks must be contiguous: if rank 4 is missing, ranks 5 and up are never read. A parse
    /// failure returns false and keeps the ranks already stored.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int rank = 1;
        while (true)
        {
            Dictionary<string, object> values = GetValues(dict, "SellerLimit_rank_" + rank, rank == 1);
            if (values == null)
            {
                break;
            }

            // An empty value fails int.TryParse, so it makes the whole load return false.
            var strCountItemsForBuy = GetValue(values, KeyCountItemsForBuy, string.Empty, true).ToString();
            var strCountItemsForSell = GetValue(values, KeyCountItemsForSell, string.Empty, true).ToString();
            var strCoinsForBuy = GetValue(values, KeyCoinsForBuy, string.Empty, true).ToString();

            var parsedLimit = new LimitData();
            if (!parsedLimit.TryParse(strCountItemsForBuy, strCountItemsForSell, strCoinsForBuy))
            {
                var errorMessage = string.Format("Failed to parse SellerLimit, rank {0}. Data invalid: {1}; {2}; {3}", rank, strCountItemsForBuy, strCountItemsForSell, strCoinsForBuy);
                Debug.LogError(errorMessage);
                return false;
            }

            limitStorage[rank] = parsedLimit;

            ++rank;
        }
        return true;
    }

    /// <summary>
    /// Throws when the player's level has no entry, for example level 0 or a level above the
    /// highest loaded rank.
    /// </summary>
    public LimitData GetCurrentRankLimit()
    {
        var currentRank = RankStorage.Instance.PlayerLevel;
        if (!limitStorage.ContainsKey(currentRank))
        {
            var errorMessage = string.Format("Not found seller limit. Requested rank: {0}", currentRank);
            throw new InvalidOperationException(errorMessage);
        }
        return limitStorage[currentRank];
    }

    #endregion
}
