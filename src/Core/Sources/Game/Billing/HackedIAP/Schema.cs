/*
 * Store product identifiers in the Billing namespace; values start at 0, so ProductIdMax equals
 * 17, the count of products listed before it.
 */
namespace Billing
{
    public enum ProductId
    {
        SupplyPack1,
        SupplyPack2,
        SupplyPack3,
        SupplyPack4,
        CoinPack1,
        CoinPack2,
        CoinPack3,
        CoinPack4,
        MyLocalInApp,
        StarterPack,
        SwatShopBundle,
        CircusShopBundle,
        CoinsShopBundle1,
        CoinsShopBundle2,
        CoinsShopBundle3,
        CoinsShopBundle4,
        CoinsShopBundle5,
        ProductIdMax
    };
}
