using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Zombies' specials in the battles of location 4 that field them (missions 4-2 to 4-5, entered from the map).
public class ZombieAbilityBTests
{
    // Location 4 current, its first mission (4-1, in the middle) won: the missions next to it can be played.
    private static string Location4(string deck)
    {
        return SaveState.InLocation(4, save =>
        {
            save["SetManager.ShowedSets"] = "1_4";
            save["UnitsManager.ClaimedUnits"] = "1 2 101";
            save["UnitsManager.UnitsSelectedForBattle"] = deck;
        });
    }

    // Enters the mission on the tile at that screen point and hires a naked man and a farmer in turn every 8 seconds.
    private static GameRun Battle(string tile, int hires)
    {
        string data = Location4("h_naked h_farmer item_barrel");
        var commands = new[] { "wait 10", "click mapScroller " + tile, "wait 1", "show", "click buttonOK", "wait 12" }.ToList();
        for (int i = 0; i < hires; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#" + (i % 2 + 1), "wait 8" });
        commands.Add("quit");
        return GameRun.Play(data, commands.ToArray());
    }

    // Mission 4-2 fields the shielder, the smoker and the undead: the shielder's sneeze of smoke gives the zombies around
    // it full shields (the config's battleparam_ShieldSize, 30), the smoker spits its charges of shots, and the undead,
    // killed, rises from its corpse with a fifth less of its 80 HP each time.
    [Fact]
    public void TheShielderShieldsTheSmokerShootsTheUndeadRisesAgain()
    {
        GameRun run = Battle("720 400", 10);

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 4-2\"", run.Output);
        Assert.Contains("level_begin mission=402", run.Log);
        Assert.Matches("Shielder: shield 30 for z_(smoker|puke|undead|naked)", run.Log);
        Assert.Contains("Smoker shoots 3 shots", run.Log);
        Assert.Contains("Undead rises again (1) with 64 HP", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Mission 4-3 fields the psy and the pre-alien: the psy's telekinetic blast pushes the fighters coming at it
    // (PushManager), the nearer the farther, and hurts them in proportion (up to its melee damage, 20), a pushed fighter
    // frozen till its push ends; the pre-alien, killed, bursts and leaves no corpse.
    [Fact]
    public void ThePsyPushesTheFightersAwayAndThePreAlienBursts()
    {
        GameRun run = Battle("560 400", 7);

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 4-3\"", run.Output);
        MatchCollection pushes = Regex.Matches(run.Log, "Psy pushes h_[a-z]+ by ([0-9]+) with damage ([0-9]+)");
        Assert.NotEmpty(pushes);
        foreach (Match m in pushes)
        {
            int dist = int.Parse(m.Groups[1].Value), damage = int.Parse(m.Groups[2].Value);
            Assert.InRange(dist, 3, 97);
            Assert.InRange(damage, 0, 20);
        }
        Assert.Matches(@"\[Animator\] (h_[a-z]+)(_[0-9]+) stands still\n\[Log\] Psy pushes \1 by .*\n(.*\n)*?\[Log\] \[Animator\] \1\2 moves again", run.Log);
        Assert.Contains("PreAlien bursts, leaving no corpse", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Mission 4-4 fields the pukewalkers and the yellow fat one. The fat one, killed, bursts three times, each burst an
    // explosion of its melee damage (20) that poisons (4 a second) the fighters it reaches.
    [Fact]
    public void TheYellowFatBurstsThreeTimes()
    {
        GameRun run = Battle("720 320", 9);

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 4-4\"", run.Output);
        Assert.Contains("YellowFat bursts (1) with damage 20 and poison 4", run.Log);
        Assert.Contains("YellowFat bursts (2) with damage 20 and poison 4", run.Log);
        Assert.Contains("YellowFat bursts (3) with damage 20 and poison 4", run.Log);
        Assert.DoesNotContain("ExpStrength > 3", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Mission 4-5 fields witches: a witch that sees a fighter coming on her way (within 300) cries and runs at him
    // twice as fast (about 200 instead of 110).
    [Fact]
    public void TheWitchCriesAndRunsFaster()
    {
        GameRun run = Battle("560 320", 1);

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 4-5\"", run.Output);
        Match cry = Regex.Match(run.Log, "Witch cries: runs at ([0-9]+) instead of ([0-9]+)");
        Assert.True(cry.Success, "no witch cried");
        Assert.True(int.Parse(cry.Groups[1].Value) > int.Parse(cry.Groups[2].Value));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Mission 4-4 again, rednecks only and a longer fight: a pukewalker's critical bite (5%: 16, twice its 8) poisons the
    // redneck it bites, who then loses the pukewalker's poison, 3, every second (PoisonManager); nobody else deals 3 here.
    [Fact]
    public void APukewalkersCriticalBitePoisonsARedneck()
    {
        var commands = new[] { "wait 10", "click mapScroller 720 320", "wait 1", "show", "click buttonOK", "wait 12" }.ToList();
        for (int i = 0; i < 100; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#1", "wait 1", "show", "wait 1", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(Location4("h_naked h_farmer item_barrel"), commands.ToArray());

        int poisoned = run.Output.Split("\nend\n").Count(look => look.Contains("fxDamageTextPrefab(Clone)/text text=\"3\""));
        Assert.True(poisoned >= 3, poisoned + " looks show a 3");
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
