/*
 * Builds the full list of store products. Each entry pairs an internal ProductId with its store
 * product id string and picks the InApp subclass that decides what a successful purchase grants.
 * The list holds supply packs, then coin packs, then shop bundles.
 */
using System.Collections.Generic;
using Billing;

internal static class InAppFactory
{
	public static List<InApp> InApps()
	{
		// Each call creates new InApp objects, so prices set on one list's items do not appear in
		// another list.
		List<InApp> inApps = InAppFactory._InApps();
		return inApps;
	}

	private static List<InApp> _InApps()
	{
		List<InApp> list = new List<InApp>();
		// InAppUtils finds these by offset from SupplyPack1, so the four ids must stay consecutive
		// enum values.
		list.Add(new InAppSupplyPacks(ProductId.SupplyPack1, "com.torralio.deadaheadtactics.smallmilitarypack"));
		list.Add(new InAppSupplyPacks(ProductId.SupplyPack2, "com.torralio.deadaheadtactics.mediummilitarypack"));
		list.Add(new InAppSupplyPacks(ProductId.SupplyPack3, "com.torralio.deadaheadtactics.largemilitarypack"));
		list.Add(new InAppSupplyPacks(ProductId.SupplyPack4, "com.torralio.deadaheadtactics.epicmilitarypack"));
		// InAppUtils finds these by offset from CoinPack1 in the same way.
		list.Add(new InAppCoinPacks(ProductId.CoinPack1, "com.torralio.deadaheadtactics.coinpack1"));
		list.Add(new InAppCoinPacks(ProductId.CoinPack2, "com.torralio.deadaheadtactics.coinpack2"));
		list.Add(new InAppCoinPacks(ProductId.CoinPack3, "com.torralio.deadaheadtactics.coinpack3"));
		list.Add(new InAppCoinPacks(ProductId.CoinPack4, "com.torralio.deadaheadtactics.coinpack4"));
		// InAppShopBundle looks each id up in its BundlesProductIds table in its constructor, so
		// every bundle id listed here needs an entry there or building the list throws
		// KeyNotFoundException.
		list.Add(new InAppShopBundle(ProductId.StarterPack, "com.torralio.deadaheadtactics.starterpack"));
		list.Add(new InAppShopBundle(ProductId.SwatShopBundle, "com.torralio.deadaheadtactics.swatpack"));
		list.Add(new InAppShopBundle(ProductId.CircusShopBundle, "com.torralio.deadaheadtactics.circusbundle"));
		list.Add(new InAppShopBundle(ProductId.CoinsShopBundle1, "com.torralio.deadaheadtactics.coinpack4sale50"));
		list.Add(new InAppShopBundle(ProductId.CoinsShopBundle2, "com.torralio.deadaheadtactics.coinpack3sale90"));
		list.Add(new InAppShopBundle(ProductId.CoinsShopBundle3, "com.torralio.deadaheadtactics.coinpack3sale50"));
		list.Add(new InAppShopBundle(ProductId.CoinsShopBundle4, "com.torralio.deadaheadtactics.coinpack3sale75"));
		list.Add(new InAppShopBundle(ProductId.CoinsShopBundle5, "com.torralio.deadaheadtactics.coinpack2sale70"));
		return list;
	}
}
