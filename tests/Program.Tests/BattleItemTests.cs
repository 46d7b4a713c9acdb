using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Battle items dragged from the HUD (ActionHireButton -> HumanSpawner.SpawnAction) in a battle entered from the map.
public class BattleItemTests
{
    // A player who owns the medkit, the generator and the molotov (claimed units 102, 103, 106) and takes them into battle;
    // the item tutorials are behind him, his bus is upgraded to last the battle.
    private static string PlayerWithItems()
    {
        return SaveState.AfterTutorial(save =>
        {
            save["UnitsManager.ClaimedUnits"] = "1 101 102 103 106";
            save["UnitsManager.UnitsSelectedForBattle"] = "h_naked item_barrel item_medkit item_generator item_molotov";
            save["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMedkit,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit";
            save["BusManager.Level"] = 10;
        });
    }

    // Fighters kill zombies for rage; the generator (20 rage) and the medkit (15) are dropped on the road once there is
    // rage enough; the generator then drops courage loot (25 each) every few seconds until the battle ends.
    [Fact]
    public void TheGeneratorAndTheMedkitAreDroppedAndTheGeneratorDropsCourage()
    {
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 8" };
        for (int i = 0; i < 4; i++)
            commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 4", "click actionHireBtnPref(Clone)#3", "wait 0.5", "tap 400 300", "wait 2",
                "click actionHireBtnPref(Clone)#2", "wait 0.5", "tap 600 300", "wait 2" });
        commands.AddRange(new[] { "wait 46", "show", "quit" });
        GameRun run = GameRun.Play(PlayerWithItems(), commands.ToArray());

        Assert.Contains("units=h_naked:3 item_generator:1 item_medkit:1", run.Log);
        Assert.True(Regex.Matches(run.Output, @"fxLootPrefab\(Clone\)/button \[button\]").Count >= 3, run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
