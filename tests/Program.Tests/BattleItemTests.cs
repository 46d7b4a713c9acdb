using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

// Battle items dragged from the HUD (ActionHireButton -> HumanSpawner.SpawnAction) in mission 1-2 entered from the map.
public class BattleItemTests
{
    // A player who owns these items and takes them into battle; the item tutorials are behind him, his bus lasts the battle.
    private static string PlayerWithItems(string claimed, string deck)
    {
        return SaveState.AfterTutorial(save =>
        {
            save["UnitsManager.ClaimedUnits"] = claimed;
            save["UnitsManager.UnitsSelectedForBattle"] = deck;
            save["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMedkit,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit";
            save["BusManager.Level"] = 10;
        });
    }

    // Fighters hired every 4 s kill zombies for rage; the medkit (15 rage) is dropped on the fighters at the front: their
    // health rises; the generator (20 rage) then drops courage (25) that the player taps up: courage rises by it.
    [Fact]
    public void TheMedkitHealsTheFightersAndTheGeneratorsCourageIsPickedUp()
    {
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 8" };
        // Eight hires 4 s apart and a last one followed by 1.5 s: about 33.5 s of fighting before
        // the first show.
        for (int i = 0; i < 9; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", i < 8 ? "wait 4" : "wait 1.5" });
        commands.AddRange(new[] { "show", "click actionHireBtnPref(Clone)#2", "wait 0.2", "tap 944 318", "wait 1.5", "show",
            "click actionHireBtnPref(Clone)#3", "wait 0.2", "tap 638 331", "wait 7", "show",
            "click fxLootPrefab(Clone)/button#4", "click fxLootPrefab(Clone)/button#3", "click fxLootPrefab(Clone)/button#2", "click fxLootPrefab(Clone)/button#1",
            "show", "quit" });
        GameRun run = GameRun.Play(PlayerWithItems("1 102 103", "h_naked item_medkit item_generator"), commands.ToArray());

        string[] shows = run.Output.Split("\nend\n");
        // Exact: no rage may be earned in the 1.7 s between the two shows.
        Assert.Equal(Number(shows[0], "rageBar/resourceCount") - 15, Number(shows[1], "rageBar/resourceCount"));
        bool healed = false;
        // One fighter whose health rose is enough; a fighter missing from the second show counts
        // as not healed.
        foreach (Match m in Regex.Matches(shows[0], @"(h_naked_\d+)/spriteContainer/fxHealthBarPrefab\(Clone\) \[health (\d+)%\]"))
        {
            Match after = Regex.Match(shows[1], Regex.Escape(m.Groups[1].Value) + @"/spriteContainer/fxHealthBarPrefab\(Clone\) \[health (\d+)%\]");
            healed |= after.Success && int.Parse(after.Groups[1].Value) > int.Parse(m.Groups[2].Value);
        }
        Assert.True(healed, shows[0] + shows[1]);
        Assert.Contains("fxEarnedResourceTextPrefab(Clone)/text text=\"+ 25\"", shows[3]);
        // Only a lower bound: courage may rise by more than the 25 between these shows.
        Assert.True(Number(shows[3], "waterBar/resourceCount") >= Number(shows[2], "waterBar/resourceCount") + 25, shows[2] + shows[3]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Upgraded items (BattleItemUpgradeManager: molotov level 10, fire 16 a second; red barrel level 3, 125 HP; nitrogen level 2).
    private static string PlayerWithUpgradedItems()
    {
        string data = PlayerWithItems("1 101 104 106 107", "h_naked item_barrel item_red_barrel item_molotov item_nitrogen");
        SaveState.Edit(data, save => save["BattleItemUpgradeManager.levels"] = Newtonsoft.Json.Linq.JObject.Parse(
            "{\"item_barrel\": 5, \"item_medkit\": 0, \"item_generator\": 0, \"item_red_barrel\": 3, \"item_molotov\": 10, \"item_nitrogen\": 2}"));
        return data;
    }

    // Fighters hired every 4 s until the front holds rage enough (mission 1-2's first minute).
    private static List<string> ToTheFront()
    {
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 8" };
        for (int i = 0; i < 9; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", i < 8 ? "wait 4" : "wait 1.5" });
        commands.Add("show");
        return commands;
    }

    // The red barrel (20 rage) and the molotov (15) dropped on the front: the molotov's fire zone and igniter burn who stands
    // in it for the upgraded fire damage (16, give or take a fifth, each second); the red barrel burns down and blows up.
    [Fact]
    public void TheMolotovBurnsTheFrontAndTheRedBarrelBurnsDownToItsBlast()
    {
        List<string> commands = ToTheFront();
        // Both items go to the same point, 944 367, 1.2 s apart.
        commands.AddRange(new[] { "click actionHireBtnPref(Clone)#2", "wait 0.2", "tap 944 367", "wait 1", "click actionHireBtnPref(Clone)#3", "wait 0.2", "tap 944 367" });
        // Twelve shows 0.5 s apart sample the fire and the barrel over 6 s.
        for (int i = 0; i < 12; i++) commands.AddRange(new[] { "wait 0.5", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(PlayerWithUpgradedItems(), commands.ToArray());

        string[] shows = run.Output.Split("\nend\n");
        // The two items cost 20 + 15 = 35; the bound leaves room for up to 5 rage earned in
        // between.
        Assert.True(Number(shows[1], "rageBar/resourceCount") <= Number(shows[0], "rageBar/resourceCount") - 30, shows[0] + shows[1]);
        int burns = 0;
        var health = new List<int>();
        for (int i = 1; i < shows.Length; i++)
        {
            foreach (Match m in Regex.Matches(shows[i], "fxDamageTextPrefab\\(Clone\\)/text text=\"([0-9]+)\""))
                if (int.Parse(m.Groups[1].Value) >= 13 && int.Parse(m.Groups[1].Value) <= 19) burns++;
            Match bar = Regex.Match(shows[i], @"redBarrel\(Clone\)/healthBar/FxHealthBar\(Clone\) \[health (\d+)%\]");
            if (bar.Success) health.Add(int.Parse(bar.Groups[1].Value));
        }
        Assert.True(burns >= 3, run.Output);
        // At least three readings of the barrel's bar, and the last one lower than the first.
        Assert.True(health.Count >= 3 && health[health.Count - 1] < health[0], run.Output);
        // The output ends in "end\n", so the split's last piece is empty and Length - 2 is the
        // last show.
        Assert.DoesNotContain("redBarrel(Clone)", shows[shows.Length - 2]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The nitrogen (25 rage) dropped on the front blasts who it falls on (its drop's barrel blast, level 2: 56) and freezes
    // who stands there: the zombies' animations stand still; the barrel (10) dropped on a zombie blasts it (level 5: 80).
    [Fact]
    public void TheNitrogenFreezesTheFrontAndTheBarrelsBlastHits()
    {
        List<string> commands = ToTheFront();
        commands.AddRange(new[] { "wait 1.5", "click actionHireBtnPref(Clone)#4", "wait 0.2", "tap 932 325", "wait 1", "show",
            "click actionHireBtnPref(Clone)#1", "wait 0.2", "tap 990 300", "wait 0.4", "show", "quit" });
        GameRun run = GameRun.Play(PlayerWithUpgradedItems(), commands.ToArray());

        string[] shows = run.Output.Split("\nend\n");
        // Exact: the nitrogen costs 25 and nothing is earned in the 1.2 s between.
        Assert.Equal(Number(shows[0], "rageBar/resourceCount") - 25, Number(shows[1], "rageBar/resourceCount"));
        Assert.Contains("fxDamageTextPrefab(Clone)/text text=\"56\"", shows[1]);
        Assert.Matches(@"\[Animator\] z_naked\w* stands still", run.Log);
        // The barrel costs 10; the range leaves room for up to 5 rage earned in the 0.6 s.
        Assert.InRange(Number(shows[2], "rageBar/resourceCount"), Number(shows[1], "rageBar/resourceCount") - 10, Number(shows[1], "rageBar/resourceCount") - 5);
        Assert.Contains("fxDamageTextPrefab(Clone)/text text=\"80\"", shows[2]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    private static int Number(string show, string path)
    {
        // Only the first number after the path is read; the path is escaped, as it holds regex
        // signs.
        Match m = Regex.Match(show, Regex.Escape(path) + " text=\"([0-9]+)\"");
        Assert.True(m.Success, show);
        return int.Parse(m.Groups[1].Value);
    }
}
