using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The team, the unit cards and the bus garage, opened from the map's bottom buttons by a player just past the tutorial
// (60 coins, a cap in the inventory, rank 1, the bus at level 1).
public class GarageTests
{
    private static string NewPlayer() { return SaveState.AfterTutorial(profile => { }); }

    // The team menu lists the battle deck (the naked man, the barrel) and the collection (the jailer, only in a bundle);
    // a deck fighter's card shows his stats and the cost of his next level.
    [Fact]
    public void TheTeamShowsTheDeckAndTheCollectionAndAFightersCard()
    {
        GameRun run = GameRun.Play(NewPlayer(), "wait 6", "click teamButton", "wait 2", "show",
            "click teamMenuPanelCollection/gridButtons/prefabUnitButton(Clone)/button", "wait 2", "show", "click CardMenu(Clone)/buttonClose", "wait 1",
            "click groupButtons/prefabUnitButton(Clone)/button#1", "wait 2", "show", "quit");
        // 8 is the naked man's cost and 10 the barrel's.
        Assert.Contains("teamMenuPanelDefenders/groupButtons/prefabUnitButton(Clone)/textCost text=\"8\"", run.Output);
        Assert.Contains("teamMenuPanelDefenders/groupButtons/prefabUnitButton(Clone)/textCost text=\"10\"", run.Output);
        Assert.Contains("CardMenu(Clone)/currentContent/caption text=\"Jailer\"", run.Output);
        Assert.Contains("currentContent/textExclusiveUnit text=\"Exclusive fighter\"", run.Output);
        Assert.Contains("currentContent/characteristicPanelsGroup/characteristicPanelPrefab(Clone)/currentValue text=\"60\"", run.Output);
        Assert.Contains("CardMenu(Clone)/currentContent/upgradeCost text=\"50\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // At rank 5 the team's collection offers the fighters that the battle fields up to that rank (Charlotte, the medic; the jailer) and a
    // battle item, and no fighter that the battle could not draw: each of its cards is opened in turn.
    [Fact]
    public void AtRankFiveTheCollectionOffersOnlyWhatTheBattleFields()
    {
        // These two values put the player at rank 5.
        string data = SaveState.AfterTutorial(profile => { profile["RankStorage.xp"] = 900; profile["RankStorage.LevelToTakeReward"] = 6; });
        var commands = new List<string> { "wait 6", "click teamButton", "wait 2", "show" };
        for (int card = 1; card <= 4; card++)
            commands.AddRange(new[] { "click teamMenuPanelCollection/gridButtons/prefabUnitButton(Clone)/button#" + card, "wait 2", "show", "click CardMenu(Clone)/buttonClose", "wait 1" });
        commands.Add("quit");
        GameRun run = GameRun.Play(data, commands.ToArray());
        string[] shows = run.Output.Split("\nend\n");
        // The space after "button" counts the button lines themselves, not lines for paths below
        // them.
        Assert.Equal(4, Regex.Matches(shows[0], "teamMenuPanelCollection/gridButtons/prefabUnitButton\\(Clone\\)/button ").Count);
        var captions = Regex.Matches(run.Output, "CardMenu\\(Clone\\)/currentContent/caption text=\"([^\"]*)\"").Select(m => m.Groups[1].Value);
        // The cards in the grid's order.
        Assert.Equal(new[] { "Charlotte", "Red barrel", "Jailer", "Medic" }, captions);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The cap goes into the fighter's health slot through the put item menu (reserved: the team's item count drops to 0);
    // with one item of three the upgrade is refused with its warning and no coins are taken.
    [Fact]
    public void AFighterUpgradeWithoutAllThreeItemsIsRefused()
    {
        GameRun run = GameRun.Play(NewPlayer(), "wait 6", "click teamButton", "wait 2", "click groupButtons/prefabUnitButton(Clone)/button#1", "wait 2",
            "click CardMenu(Clone)/currentContent/itemsGroup/upgradeItemSlotPrefab(Clone)/sectionSelectorButtons/buttonEmpty#1", "wait 0.1", "show",
            "click PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/button", "wait 1",
            "click CardMenu(Clone)/currentContent/buttonUpgrade", "wait 0.5", "show", "click CardMenu(Clone)/buttonClose", "wait 1", "show", "quit");
        Assert.Contains("PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/itemNameText text=\"Cap\"", run.Output);
        Assert.Contains("CardMenu(Clone)/currentContent/itemsGroup/upgradeItemSlotPrefab(Clone)/sectionSelectorButtons/buttonWithItem [button]", run.Output);
        Assert.Contains("WarningMessageManager/message/message text=\"You need items for this upgrade\"", run.Output);
        // The cap is reserved in the slot, so the team's item count drops from 1 to 0.
        Assert.Contains("TeamMenu(Clone)/itemsCountText text=\"0\"", run.Output);
        // 60 - 50 = 10 would show if the refused upgrade had taken its coins.
        Assert.DoesNotContain("coinsBar/counter text=\"10\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The barrel's next level costs 100 coins: with 60 its upgrade opens the coins menu (where to get coins) instead.
    [Fact]
    public void ABattleItemUpgradeWithoutEnoughCoinsOpensTheCoinsMenu()
    {
        GameRun run = GameRun.Play(NewPlayer(), "wait 6", "click teamButton", "wait 2", "click groupButtons/prefabUnitButton(Clone)/button#2", "wait 2",
            "click CardMenu(Clone)/currentContent/buttonUpgrade", "wait 1", "show", "quit");
        Assert.Contains("CardMenu(Clone)/currentContent/upgradeCost text=\"100\"", run.Output);
        Assert.Contains("CurrenciesMenu(Clone)/linksMenuContentInstance/LinksMenuContent(Clone)/caption text=\"Coins\"", run.Output);
        Assert.Contains("coinsBar/counter text=\"60\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The garage shows the bus's stats and the next level's gains; before rank 2 its upgrade is refused; the paint slot
    // offers the paints the player has (the yellow one) through the put item menu, the wheels slot the wheels he owns.
    [Fact]
    public void TheBusGarageRefusesAnUpgradeBeforeRankTwoAndOffersThePaints()
    {
        GameRun run = GameRun.Play(NewPlayer(), "wait 6", "click busUpgradeButton", "wait 2", "show",
            "click BusUpgradeMenu(Clone)/buttonUpgrade", "wait 0.5", "show",
            "click slotBtnNoEmptyState(Clone)/sectionSelectorButtons/buttonWithItem#1", "wait 0.5", "show",
            "click PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/button", "wait 1",
            "click slotBtnNoEmptyState(Clone)/sectionSelectorButtons/buttonWithItem#2", "wait 0.5", "show", "quit");
        Assert.Contains("unitParamPanelPrefab(Clone)/caption text=\"Durability\"", run.Output);
        Assert.Contains("unitParamPanelPrefab(Clone)/currentValue text=\"1000\"", run.Output);
        // 1000 + 250 gives the 1250 of level 2 checked in the next test.
        Assert.Contains("unitParamPanelPrefab(Clone)/nextValue text=\"+250\"", run.Output);
        Assert.Contains("BusUpgradeMenu(Clone)/upgradeText text=\"Reach rank 2 to upgrade the bus\"", run.Output);
        Assert.Contains("WarningMessageManager/message/message text=\"Reach rank 2 first\"", run.Output);
        Assert.Contains("PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/itemNameText text=\"Yellow paint\"", run.Output);
        Assert.Contains("PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/itemNameText text=\"Wheels 1\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Seven fighters claimed, six in the deck: the medkit's card offers "Use", the deck waits for the one it replaces,
    // and a tap on the naked man (8 water) puts the medkit (15) in his place; he goes back to the collection.
    [Fact]
    public void AFighterFromTheCollectionReplacesOneInTheDeck()
    {
        string data = SaveState.AfterTutorial(profile => {
            profile["UnitsManager.ClaimedUnits"] = "1 2 4 8 22 101 102";
            profile["UnitsManager.UnitsSelectedForBattle"] = "h_naked h_farmer h_builder h_chopper h_medic item_barrel";
        });
        GameRun run = GameRun.Play(data, "wait 6", "click teamButton", "wait 2", "click teamMenuPanelCollection/gridButtons/prefabUnitButton(Clone)/button#1", "wait 2",
            "click CardMenu(Clone)/content/currentContent(Clone)/buttonUse", "wait 1", "show", "click groupButtons/prefabUnitButton(Clone)/button#1", "wait 2", "show", "quit");
        Assert.Contains("TeamMenu(Clone)/teamMenuPanelUnitToUse/cost text=\"15\"", run.Output);
        string after = run.Output.Substring(run.Output.LastIndexOf("clicked"));
        Assert.Contains("teamMenuPanelDefenders/groupButtons/prefabUnitButton(Clone)/textCost text=\"15\"", after);
        Assert.DoesNotContain("teamMenuPanelDefenders/groupButtons/prefabUnitButton(Clone)/textCost text=\"8\"", after);
        Assert.Contains("teamMenuPanelCollection/gridButtons/prefabUnitButton(Clone)/textCost text=\"8\"", after);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // At rank 2 with 1000 coins the garage's upgrade takes 300 coins: the bus is at level 2 with 1250 durability. In the
    // next battle (mission 1-2) four bites of 6 in its first 35 s leave the bus's health bar at 58 * 1286 / 1310 of its 58
    // (1250 and the wheels' 60; at level 1, 58 * 1036 / 1060 = 56.69).
    [Fact]
    public void TheBusUpgradesAtRankTwoForCoins()
    {
        // These values make the player rank 2 with 1000 coins.
        string data = SaveState.AfterTutorial(profile => { profile["MoneyManager.coins_acc"] = 1000; profile["RankStorage.xp"] = 150; profile["RankStorage.LevelToTakeReward"] = 3; });
        GameRun run = GameRun.Play(data, "wait 6", "click busUpgradeButton", "wait 2", "click BusUpgradeMenu(Clone)/buttonUpgrade", "wait 3", "show",
            "click BusUpgradeMenu(Clone)/buttonClose", "wait 1", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 10", "tap 400 300", "wait 25", "show", "quit");
        Assert.Contains("BusUpgradeMenu(Clone)/textCurrentLevel text=\"Level 2\"", run.Output);
        Assert.Contains("unitParamPanelPrefab(Clone)/currentValue text=\"1250\"", run.Output);
        // 1000 - 300.
        Assert.Contains("coinsBar/counter text=\"700\"", run.Output);
        // Four bites of 6 take 24 of 1250 + 60: 58 * 1286 / 1310 = 56.94.
        Assert.Contains("busPrefab(Clone)/healthBar/FxHealthBar(Clone)/health/HP_Part_0 [width 56.94]", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // With 500 coins the barrel's upgrade takes 100: level 1, its damage 20 -> 24 and its explosion 40 -> 48.
    [Fact]
    public void ABattleItemUpgradesForCoins()
    {
        string data = SaveState.AfterTutorial(profile => profile["MoneyManager.coins_acc"] = 500);
        GameRun run = GameRun.Play(data, "wait 6", "click teamButton", "wait 2", "click groupButtons/prefabUnitButton(Clone)/button#2", "wait 2",
            "click CardMenu(Clone)/currentContent/buttonUpgrade", "wait 4", "show", "quit");
        Assert.Contains("CardMenu(Clone)/currentContent/textLevelNumber text=\"Level 1\"", run.Output);
        Assert.Contains("characteristicPanelPrefab(Clone)/currentValue text=\"24\"", run.Output);
        Assert.Contains("characteristicPanelPrefab(Clone)/caption text=\"Explosion damage\"", run.Output);
        Assert.Contains("characteristicPanelPrefab(Clone)/currentValue text=\"48\"", run.Output);
        // 500 - 100.
        Assert.Contains("coinsBar/counter text=\"400\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The naked man's three slots take the cap, the bandana and the clover through the put item menu; his upgrade takes
    // 50 coins and the items: level 1, health 60 -> 70, melee 8 -> 10, fortune 11 -> 12.
    [Fact]
    public void AFighterUpgradesWithCoinsAndHisThreeItems()
    {
        // Each inventory entry is an item id and its count, separated by "|".
        string data = SaveState.AfterTutorial(profile => { profile["MoneyManager.coins_acc"] = 500; profile["ItemStorage.inventory"] = "item_cap 1|item_bandana 1|item_clover 1"; });
        string slot = "click CardMenu(Clone)/currentContent/itemsGroup/upgradeItemSlotPrefab(Clone)/sectionSelectorButtons/buttonEmpty#1";
        string item = "click PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/button";
        // buttonEmpty#1 is the first slot still empty, since a filled slot shows buttonWithItem,
        // so the same command fills the three slots in turn.
        GameRun run = GameRun.Play(data, "wait 6", "click teamButton", "wait 2", "click groupButtons/prefabUnitButton(Clone)/button#1", "wait 2",
            slot, "wait 0.5", item, "wait 1", slot, "wait 0.5", item, "wait 1", slot, "wait 0.5", item, "wait 1",
            "click CardMenu(Clone)/currentContent/buttonUpgrade", "wait 5", "show", "quit");
        Assert.Contains("CardMenu(Clone)/currentContent/textLevelNumber text=\"Level 1\"", run.Output);
        Assert.Contains("CardMenu(Clone)/currentContent/characteristicPanelsGroup/characteristicPanelPrefab(Clone)/currentValue text=\"70\"", run.Output);
        Assert.Contains("CardMenu(Clone)/currentContent/characteristicPanelsGroup/characteristicPanelPrefab(Clone)/currentValue text=\"10\"", run.Output);
        Assert.Contains("CardMenu(Clone)/currentContent/characteristicPanelsGroup/characteristicPanelPrefab(Clone)/currentValue text=\"12\"", run.Output);
        // 500 - 50.
        Assert.Contains("coinsBar/counter text=\"450\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
        Assert.DoesNotContain("error inside a tween callback", run.Log);
    }

    // The medkit takes the naked man's place in the deck; the next battle from the map (mission 1-2, after the driver's
    // barrel lesson) offers the deck's hires: the medkit (15) and the barrel as actions, four fighters, no naked man (8).
    [Fact]
    public void TheNextBattleHiresFollowTheDeck()
    {
        string data = SaveState.AfterTutorial(profile => {
            profile["UnitsManager.ClaimedUnits"] = "1 2 4 8 22 101 102";
            profile["UnitsManager.UnitsSelectedForBattle"] = "h_naked h_farmer h_builder h_chopper h_medic item_barrel";
        });
        GameRun run = GameRun.Play(data, "wait 6", "click teamButton", "wait 2", "click teamMenuPanelCollection/gridButtons/prefabUnitButton(Clone)/button#1", "wait 2",
            "click CardMenu(Clone)/content/currentContent(Clone)/buttonUse", "wait 1", "click groupButtons/prefabUnitButton(Clone)/button#1", "wait 2",
            "click TeamMenu(Clone)/buttonClose", "wait 1", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 10",
            "tap 400 300", "wait 6", "click actionHireBtnPref(Clone)#2", "wait 1", "tap 700 300", "wait 5", "tap 400 300", "wait 5", "show", "quit");
        Assert.Contains("scene Battle", run.Output);
        Assert.Contains("unitsPanel/actionHireBtnPref(Clone)/costText text=\"15\"", run.Output);
        Assert.Contains("unitsPanel/actionHireBtnPref(Clone)/costText text=\"10\"", run.Output);
        // Four fighters' costs; the naked man's 8 must be absent.
        foreach (string cost in new[] { "14", "20", "24", "16" })
            Assert.Contains("unitsPanel/unitHireBtnPref(Clone)/costText text=\"" + cost + "\"", run.Output);
        Assert.DoesNotContain("unitsPanel/unitHireBtnPref(Clone)/costText text=\"8\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The garage's wheels slot takes the second wheels and its paint slot the blue paint, each through the put item menu;
    // the saved profile holds the new wheels on the bus (the old ones off it) and the blue paint.
    [Fact]
    public void ASecondCarPartAndPaintGoOnTheBus()
    {
        // Each part entry is the part, the bus it is on (None when off) and a number that is -1
        // when off. Two paints are unlocked.
        string data = SaveState.AfterTutorial(profile => { profile["CarPartsManager.OwnedParts"] = "BusWheels1 Bus1 13;BusWheels2 None -1"; profile["PaintManager.Unlocked"] = "yellow;blue"; });
        GameRun run = GameRun.Play(data, "wait 6", "click busUpgradeButton", "wait 2",
            "click slotBtnNoEmptyState(Clone)/sectionSelectorButtons/buttonWithItem#2", "wait 0.5", "show", "click PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/button#2", "wait 1",
            "click slotBtnNoEmptyState(Clone)/sectionSelectorButtons/buttonWithItem#1", "wait 0.5", "show", "click PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/button#2", "wait 1", "quit");
        Assert.Contains("PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/itemNameText text=\"Wheels 2\"", run.Output);
        Assert.Contains("PutItemMenu(Clone)/itemPanelsParent/prefab(Clone)/itemNameText text=\"Blue paint\"", run.Output);
        Newtonsoft.Json.Linq.JObject saved = null;
        // Used only to read the saved profile.
        SaveState.Edit(data, profile => saved = profile);
        Assert.Equal("BusWheels1 None -1;BusWheels2 Bus1 13", (string)saved["CarPartsManager.OwnedParts"]);
        Assert.Equal("blue", (string)saved["PaintManager.Current"]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // With 12 stars (the config's param_buffUnlockStars) and the bus at level 4, a pack from the shop turns up a buff card:
    // it stocks buff_EnhancedTeam's CraftCountAtOnce for level 4, two buffs, which fly to the bottom panel, are saved and
    // are offered by the next battle's entry menu.
    [Fact]
    public void ABuffFromAPackIsStockedByTheBusLevel()
    {
        string data = SaveState.AfterTutorial(profile => {
            profile["Shop.UnopenedAssistantPacks"] = "shop_box1 1"; profile["BusManager.Level"] = 4;
            // Four missions at 3 stars each give the 12 stars named above.
            foreach (string mission in new[] { "1", "103", "104", "105" }) profile["Missions.Stars." + mission] = 3;
        });
        var commands = new List<string> { "wait 6", "click shopButton", "wait 2", "click buttonOpen", "wait 4" };
        for (int i = 0; i < 5; i++) commands.AddRange(new[] { "click itemPrefab(Clone)/button#1", "wait 1" });
        commands.AddRange(new[] { "wait 2", "click AssistantPackOpenMenu(Clone)/FullscreenCloseButton", "wait 2", "click AssistantPackShopMenu(Clone)/buttonClose", "wait 1",
            "click mapScroller 800 440", "wait 1", "show", "quit" });
        GameRun run = GameRun.Play(data, commands.ToArray());
        Assert.Contains("EnterTheBattleMenu(Clone)/buffsViewerHolder/buffsViewerPrefab(Clone)/buttonsHolder/buffButtonPrefab(Clone)/buffCount text=\"2\"", run.Output);
        // The buff count stocked for bus level 4 is saved as 2.
        Assert.Contains("\"BuffManager.JBuffCounts\":{\"EnhancedTeam\":2}", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
