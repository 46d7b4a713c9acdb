using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The fighters of the shipped config's special kinds in a battle entered from the map (mission 1-2), and the rage bar.
public class HumanAbilityTests
{
    // A player who owns these units (claimed ids) and takes that deck into battle, past those lessons; mission 1-3 won with three stars.
    private static string Player(string claimedUnits, string deck, string passedTutorials)
    {
        // Each test starts from the save left by the finished tutorial and overwrites only these
        // keys, so anything else stays as the tutorial left it.
        return SaveState.AfterTutorial(save =>
        {
            save["UnitsManager.ClaimedUnits"] = claimedUnits;
            save["UnitsManager.UnitsSelectedForBattle"] = deck;
            // Each test leaves out of this list the one lesson it waits for (morale, elite or
            // minigun), so that lesson can still show.
            save["TutorialStorage.passedTutorials"] = passedTutorials;
            save["Missions.Stars.103"] = 3;
        });
    }

    // The hire buttons go by cost (the redneck 8, Charlotte 14, the medic 16): the medic is hired when courage reaches 16, Charlotte
    // next; both go into the fight (their health bars show under their own names once hurt), and each zombie they kill adds its
    // rage to the rage bar, whose count rises from 0.
    [Fact]
    public void TheMedicAndCharlotteFightAndTheirKillsFillTheRageBar()
    {
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 17" };
        // By the cost order above, button #3 is the medic and #2 Charlotte; #1, the redneck, is
        // never clicked.
        for (int i = 0; i < 3; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#3", "wait 1" });
        commands.Add("wait 12");
        for (int i = 0; i < 4; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#2", "wait 1" });
        // Fourteen looks, three seconds apart; the rage check below needs at least three readings.
        for (int i = 0; i < 14; i++) commands.AddRange(new[] { "wait 3", "show" });
        commands.Add("quit");
        // The player owns the medic and Charlotte (claimed units 22 and 3) and takes them into battle; the lessons are behind him.
        string data = Player("1 3 22", "h_charlotte h_medic",
            "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit");
        GameRun run = GameRun.Play(data, commands.ToArray());

        Assert.Matches(@"h_medic_\d+/spriteContainer/fxHealthBarPrefab\(Clone\) \[health \d+%\]", run.Output);
        Assert.Matches(@"h_charlotte_\d+/spriteContainer/fxHealthBarPrefab\(Clone\) \[health \d+%\]", run.Output);
        // Every rage count in output order; only the last must exceed the first, so a count that
        // dips in between still passes.
        List<int> rage = Regex.Matches(run.Output, "rageBar/resourceCount text=\"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.True(rage.Count > 2 && rage.Last() > rage.First(), string.Join(" ", rage));
        // Output holds what the "show" commands print; Log holds the game's own log, where
        // exceptions land.
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Morale (MoraleV2Manager, battleparam_moraleOn): the lumberjack's chainsaw frightens his own side (a teammates' debuffer,
    // morale aura -100 within his reach), so a redneck (morale 50) who comes out after him falls to low morale; the driver's
    // morale lesson, which waits for a fighter with low morale, then shows. Before the redneck nobody's morale is low.
    [Fact]
    public void TheLumberjacksSawLowersTheMoraleOfTheRedneckNearHim()
    {
        string data = Player("1 25", "h_naked h_saw",
            "TutorialStep1,TutorialBarrel,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit");
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 24" };
        // Button #2 hires the lumberjack; the redneck (#1) comes only after the first look.
        for (int i = 0; i < 3; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#2", "wait 1" });
        commands.AddRange(new[] { "wait 6", "show", "click unitHireBtnPref(Clone)#1", "wait 8", "show", "quit" });
        GameRun run = GameRun.Play(data, commands.ToArray());

        // Each look ends with an "end" line, so shows[i] is the i-th look: shows[0] before the
        // redneck, shows[1] after him.
        string[] shows = run.Output.Split("\nend\n");
        // The lumberjack's bundle in the log shows he really entered the battle.
        Assert.Contains("Loaded bundle battleunits/h_saw", run.Log);
        Assert.DoesNotContain("balloon/descTop text=\"Killing zombies raises morale\"", shows[0]);
        Assert.Contains("driverMenu(Clone)/balloon/descTop text=\"Killing zombies raises morale\"", shows[1]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The soldier in a cap (claimed unit 21) has a special (probability 70 on a new target): he makes his side's fighters elite,
    // and the driver's elite lesson, left unpassed in the save, shows once one turns elite; before the soldier nobody is. The medic
    // (unit 22), hired behind the soldier, heals the hurt fighters around him, himself too: a health bar rises between two looks.
    [Fact]
    public void TheSoldierMakesTheRedneckEliteAndTheMedicHeals()
    {
        string data = Player("1 21 22", "h_naked h_soldierCap h_medic",
            "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun");
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 17" };
        for (int i = 0; i < 2; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#1", "wait 1" });
        commands.AddRange(new[] { "wait 12", "show" });
        // Button #3 is the soldier. shows[0] is taken before his hire and shows[1] after it, which
        // is what the elite checks below rely on.
        for (int i = 0; i < 3; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#3", "wait 1" });
        commands.AddRange(new[] { "wait 4", "show" });
        for (int i = 0; i < 6; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#2", "wait 3" });
        for (int i = 0; i < 14; i++) commands.AddRange(new[] { "wait 2", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(data, commands.ToArray());

        string[] shows = run.Output.Split("\nend\n");
        Assert.DoesNotContain("balloon/descTop text=\"An elite fighter joined you\"", shows[0]);
        Assert.Contains("driverMenu(Clone)/balloon/descTop text=\"An elite fighter joined you\"", shows[1]);
        Assert.Contains("Loaded bundle battleunits/h_medic", run.Log);
        // Health readings grouped by fighter instance (kind plus number), each group in output
        // order.
        var health = Regex.Matches(run.Output, @"(h_[a-zA-Z]+_\d+)/spriteContainer/fxHealthBarPrefab\(Clone\) \[health (\d+)%\]")
            .GroupBy(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value)).ToList();
        // Zip pairs each reading with the next one for the same fighter, so 40 then 55 gives the
        // pair (40, 55) and counts as healing.
        Assert.True(health.Any(h => h.Zip(h.Skip(1)).Any(p => p.Second > p.First)), string.Join("; ", health.Select(h => h.Key + " " + string.Join(" ", h))));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The minigun (the rage special): zombies' kills fill the rage bar (3 a zombie, 40 more for an elite one) to its 100 while
    // soldiers and rednecks fight; the driver's minigun lesson, left unpassed in the save, then shows. The player
    // taps the rage button: Bill fires the minigun at the zombies (25 a shot) for 8 seconds, and the rage bar drains as he fires.
    [Fact]
    public void FullRageLetsBillFireTheMinigun()
    {
        string data = Player("1 3 21", "h_naked h_charlotte h_soldierCap",
            "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialEliteUnit");
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 17" };
        // Sixty seconds of soldiers (#3) and rednecks (#1). At 3 a kill, filling 100 takes 34
        // plain zombies. Two elite kills (2 × 43 = 86) plus five plain ones (15) also get there.
        for (int i = 0; i < 20; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#3", "click unitHireBtnPref(Clone)#1", "wait 3" });
        for (int i = 0; i < 3; i++) commands.AddRange(new[] { "wait 1", "show" });
        // The rage button is tapped twice, with a look after each tap; the looks before it (shows
        // 0 to 2) stay free of minigun hits.
        for (int i = 0; i < 2; i++) commands.AddRange(new[] { "click MenuManager/rageBar/rageButtonCollider", "wait 1", "show" });
        for (int i = 0; i < 4; i++) commands.AddRange(new[] { "wait 1", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(data, commands.ToArray());

        string[] shows = run.Output.Split("\nend\n");
        string before = string.Join("", shows.Take(3));
        // The last look before the tap must show a full bar.
        Assert.Contains("rageBar/resourceCount text=\"100\"", shows[2]);
        Assert.Contains("driverMenu(Clone)/balloon/descTop text=\"Rage is full: use the minigun!\"", before);
        // No 25-damage hit is allowed before the tap, so any 25 seen later comes from the minigun.
        Assert.DoesNotContain("fxDamageTextPrefab(Clone)/text text=\"25\"", before);
        List<int> rage = Regex.Matches(string.Join("", shows.Skip(3)), "rageBar/resourceCount text=\"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        // The six looks after the tap fall within the minigun's 8 seconds, so the bar must still
        // be falling there.
        Assert.True(rage.Count > 3 && rage.Last() < rage.First() && rage.Last() < 100, string.Join(" ", rage));
        Assert.Contains("fxDamageTextPrefab(Clone)/text text=\"25\"", string.Join("", shows.Skip(3)));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The lumberjack (unit 25), hired beside the grenader (24) and the flamethrower (17): on a critical blow his saw keeps cutting
    // (SawBehaviour's loop: a critical 28 a cut, twice his 14, while the target stands in reach; nobody else deals 28).
    [Fact]
    public void TheLumberjacksSawKeepsCuttingOnACriticalBlow()
    {
        string data = Player("1 17 24 25", "h_naked h_flamethrower h_grenader h_saw",
            "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit");
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 21", "click unitHireBtnPref(Clone)#3" };
        // The first 30 rounds click button #4 and the last 40 click #2, one click a second with a
        // look after each.
        for (int i = 0; i < 70; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#" + (i < 30 ? 4 : 2), "wait 1", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(data, commands.ToArray());

        List<string> damage = Regex.Matches(run.Output, "fxDamageTextPrefab\\(Clone\\)/text text=\"(\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        // One critical blow that keeps cutting shows 28 at least twice, since nobody else deals
        // 28.
        Assert.True(damage.Count(d => d == "28") >= 2, string.Join(" ", damage));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The grenadier (unit 24), hired first, then flamethrowers (17): their shots hit the zombies' bodies. The grenadier's grenade
    // blows up among them (battleparam_grenaderGrenadeDamage 40); the flamethrower's fire sets them burning, a burning zombie
    // taking the fire's 6 give or take a fifth each second (5 or 7: bites and the other blows deal 6, 8 and 12).
    [Fact]
    public void TheGrenadiersGrenadeAndTheFlamethrowersFireHurtTheZombies()
    {
        string data = Player("1 17 24", "h_naked h_flamethrower h_grenader",
            "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit");
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 21" };
        // Button #3, the grenadier, gets the first 12 rounds; flamethrowers (#2) get the other 48.
        for (int i = 0; i < 60; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#" + (i < 12 ? 3 : 2), "wait 1", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(data, commands.ToArray());

        List<string> damage = Regex.Matches(run.Output, "fxDamageTextPrefab\\(Clone\\)/text text=\"(\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Contains("40", damage);
        // 6 give or take a fifth spans 4.8 to 7.2, so ticks show 5, 6 or 7. 6 proves nothing,
        // because bites also deal 6.
        Assert.True(damage.Contains("5") || damage.Contains("7"), string.Join(" ", damage));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The config's plain fighters (the farmer 2, builder 4, Carlos 5, chopper 8 and jailer 18), each hired in turn in mission 1-7
    // (its tiles opened, the missions before it won), whose zombies, the builder and the yellow one among them, strike back:
    // each kind comes out of its battle data and hits (the farmer's shot 12, the builder's blow 14, the chopper's 20, the
    // jailer's 18, Carlos's 24), and no blow crashes the battle. The device speaks German: its decimal comma changes none of the
    // config's numbers (a crit chance of 0.05 is no sure crit).
    [Fact]
    public void ThePlainFightersEachHitInMission107()
    {
        string data = Player("2 4 5 8 18", "h_farmer h_builder h_chopper h_carlos h_jailer",
            "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit");
        SaveState.Edit(data, save =>
        {
            // Each entry ends with the id of the mission on that tile; opening the tiles of
            // missions 1 to 1-6 leaves 1-7 next on the map.
            save["TilesStorage.Set1.TappedTiles"] = "1,1,1;3,1,102;5,1,103;7,2,104;7,4,105;5,5,106";
            foreach (int id in new[] { 102, 103, 104, 105, 106 })
            {
                save["Missions.Stars." + id] = 3;
                save["Missions.Wins." + id + "_acc"] = 1;
            }
        });
        // The hire buttons go by cost, the jailer (exclusive) last: the redneck 8, farmer 14, builder 20, chopper 24, Carlos 30, jailer 28.
        var commands = new List<string> { "wait 10", "click mapScroller 480 600", "wait 1", "show", "click buttonOK", "wait 6" };
        // Starting at #6 hires the jailer first, then Carlos, chopper, builder and farmer, 26
        // seconds each; the redneck (#1) is never hired.
        foreach (int button in new[] { 6, 5, 4, 3, 2 })
            for (int i = 0; i < 26; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#" + button, "wait 1", "show" });
        commands.Add("quit");
        // The locale is set only for this run; under de_DE, 0.05 is written 0,05, which is what
        // the crit check guards.
        GameRun run = SocialTests.WithSetting("LC_ALL", "de_DE.UTF-8", () => GameRun.Play(data, commands.ToArray()));

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 1-7\"", run.Output);
        foreach (string kind in new[] { "h_farmer", "h_builder", "h_chopper", "h_carlos", "h_jailer", "z_builder", "z_yellow" })
            Assert.Contains("Loaded bundle battleunits/" + kind, run.Log);
        List<string> damage = Regex.Matches(run.Output, "fxDamageTextPrefab\\(Clone\\)/text text=\"(\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        foreach (string hit in new[] { "12", "14", "20", "18", "24" })
            Assert.True(damage.Contains(hit), hit + " not in " + string.Join(" ", damage));
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
