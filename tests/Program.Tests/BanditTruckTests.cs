using System.Collections.Generic;
using Xunit;

// The bandits' missions of location 5: the bandit truck mission (BattleParams.BanditTruckMissionId) and the extras tied to missions.
public class BanditTruckTests
{
    // A player in location 5 who has won its first mission: the mission next to it is the bandits' truck's.
    private static string Location5AfterMission501()
    {
        return SaveState.InLocation(5, save => save["Missions.LastPlayedMissionIds"] = "1 -1 -1 -1 501 -1");
    }

    // The truck stands in the barricade's place: it drives at the bus and lets its bandits out (its skeleton spawner raises
    // a zombie from under the road now and then); the fighters the player hires beat them and break the truck, and its
    // destruction wins the mission.
    [Fact]
    public void DestroyingTheBanditTruckWinsTheMission()
    {
        // The tap at 720 400 must land on mission 5-2's tile; the first assertion checks the
        // menu's name.
        var commands = new List<string> { "wait 10", "click mapScroller 720 400", "wait 1", "show", "click buttonOK", "wait 8" };
        // A tap with too little courage hires nobody, so tapping every second keeps fighters
        // coming for about 150 seconds.
        for (int i = 0; i < 150; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 1" });
        commands.AddRange(new[] { "wait 5", "show", "quit" });
        GameRun run = GameRun.Play(Location5AfterMission501(), commands.ToArray());

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 5-2\"", run.Output);
        // These bundles load only when the truck and its bandits are spawned.
        Assert.Contains("Loaded bundle battleunits/bandittruck", run.Log);
        Assert.Contains("Loaded bundle battleunits/b_naked", run.Log);
        Assert.Contains("level_end mission=502 result=Win", run.Log);
        Assert.Contains("VictoryMenu(Clone)/textVictory text=\"Victory!\"", run.Output);
        // The battle's art is there: the hire buttons' units, the bullets, the victory's loot (an item) and what it gave.
        Assert.DoesNotContain("Sprite not found", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Mission 5-3 (the bandits' base): its own extra (SpecificMissionManager) is a bandit cap on the road who says the bandits'
    // word; its van (the mission's extraWave), kicked twice, opens and lets out its loot (extraReward: badges, an item), which
    // a tap picks up; a tap on a sitting crow sends the crows flying away.
    [Fact]
    public void TheBanditsBaseMissionHasItsCapItsVanAndItsCrows()
    {
        // The tap at 560 400 is mission 5-3's tile; the van's button is kicked twice, then both
        // loot buttons are picked up.
        GameRun run = GameRun.Play(Location5AfterMission501(), "wait 10", "click mapScroller 560 400", "wait 1", "show", "click buttonOK", "wait 4",
            "show", "click van1/vanButton", "wait 1", "click van1/vanButton", "wait 3", "show", "click fxLootItemPrefab(Clone)/button#1",
            "click fxLootItemPrefab(Clone)/button#2", "wait 0.6", "show", "click sittingCrowPrefab(Clone)/button", "wait 8", "show", "quit");

        // Each "show" output ends in an "end" line, so shows[n] holds the (n+1)th show.
        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 5-3\"", shows[0]);
        Assert.Contains("b_cap_1/spriteContainer/fxBalloonPrefab(Clone)/text text=\"You shall not pass!\"", shows[1]);
        Assert.Contains("van1/vanButton [button]", shows[1]);
        Assert.Contains("sittingCrowPrefab(Clone)/button [button]", shows[1]);
        // Before the kicks no loot may be on screen; after them exactly two pieces.
        Assert.DoesNotContain("fxLootItemPrefab(Clone)", shows[1]);
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(shows[2], "fxLootItemPrefab\\(Clone\\)/button").Count);
        // Picked up, the loot shows what it gave: the badges' icon with their count, the item's icon.
        Assert.Contains("earnedItemIcon(Clone)/amountText text=\"+ 2\"", shows[3]);
        // Eight seconds after the tap, the crows are gone and with them their button.
        Assert.DoesNotContain("sittingCrowPrefab(Clone)/button [button]", shows[4]);
        Assert.DoesNotContain("Sprite not found", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
