using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The zombies' special abilities in battles of location 3 entered from the map: the player, with mission 3-1 won, taps
// a mission next to it, hires fighters every second and looks at the screen each second. The damage numbers over the
// units show each blow; the Zombiepedia's kills and unlocked zombies (saved at the end) show who came and who died.
public class ZombieAbilityTests
{
    // Location 3 is the current one and its first mission is won, so missions 3-2 and 3-3 next to it can be played.
    private static string Location3()
    {
        // With location 3 current and its first mission won, the missions next to it can be
        // entered.
        return SaveState.InLocation(3, save => save["SetManager.ShowedSets"] = "1_2_3");
    }

    // Into the mission on the tile at that screen point (a look at its menu), then a hire and a look every second.
    private static GameRun Battle(string tile, int seconds)
    {
        var commands = new List<string> { "wait 10", "click mapScroller " + tile, "wait 1", "show", "click buttonOK", "wait 6" };
        // A look every second catches the damage numbers while they are on screen.
        for (int i = 0; i < seconds; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 1", "show" });
        commands.Add("quit");
        return GameRun.Play(Location3(), commands.ToArray());
    }

    private static HashSet<int> DamageNumbers(string output)
    {
        // This is a set, so it only records which values appeared; counts per look need the split
        // used in the boss test.
        return new HashSet<int>(Regex.Matches(output, "fxDamageTextPrefab\\(Clone\\)/text text=\"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)));
    }

    // The Zombiepedia as last saved (the save at the end of the run).
    private static JObject Saved(GameRun run, string key)
    {
        // The pattern matches only a flat object or a flat array. The key is saved many times, and
        // the last match is the final save.
        MatchCollection saves = Regex.Matches(run.Log, "\"" + Regex.Escape(key) + "\":(\\{[^}]*\\}|\\[[^\\]]*\\])");
        Assert.True(saves.Count > 0, key + " not saved");
        string last = saves[saves.Count - 1].Groups[1].Value;
        // Arrays are wrapped under "list", so callers always get a JObject.
        return last.StartsWith("[") ? new JObject { ["list"] = JArray.Parse(last) } : JObject.Parse(last);
    }

    // Mission 3-2: the dog bites (7), the cop strikes (12), the kamikaze's blow (45) kills it, the boomer's
    // death blows up the fighters near it (30 at 40 px, 15 at 100 px), and the demon, charged by the corpses it sucked
    // (5 a corpse), hits with its megahit (its 22 plus the charge at the middle ring).
    [Fact]
    public void BoomerKamikazeDemonDogAndCopUseTheirAbilities()
    {
        GameRun run = Battle("720 400", 50);

        Assert.Contains("EnterTheBattleMenu(Clone)/textName text=\"Mission 3-2\"", run.Output);
        Assert.Contains("scene Battle", run.Output);
        HashSet<int> damage = DamageNumbers(run.Output);
        Assert.Contains(7, damage);
        Assert.Contains(12, damage);
        Assert.Contains(45, damage);
        Assert.Contains(30, damage);
        Assert.Contains(15, damage);
        // A megahit is 22 plus 5 per sucked corpse, for example 3 corpses give 37. d > 22 needs at
        // least one corpse, and 80 is the upper bound checked here.
        Assert.Contains(damage, d => d > 22 && (d - 22) % 5 == 0 && d < 80);
        JObject kills = Saved(run, "Zombiepedia.Kills");
        Assert.True((int?)kills["z_kamikaze"] >= 1, kills.ToString());
        Assert.True((int?)kills["z_boomer"] >= 1, kills.ToString());
        IEnumerable<string> met = Saved(run, "Zombiepedia.Unlocked")["list"].Select(t => (string)t);
        foreach (string zombie in new[] { "z_dog", "z_cop", "z_boomer", "z_kamikaze", "z_demon" }) Assert.Contains(zombie, met);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Mission 3-3: the boss's stomp hits every unit on the road at once (40 each, 5 to the bases), the megavolt's
    // discharge strikes a fighter's blow back with lightning (300), and the necromancer raises black skeletons, which the
    // Zombiepedia then counts among the zombies met and killed.
    [Fact]
    public void BossMegavoltAndNecromancerUseTheirAbilities()
    {
        GameRun run = Battle("560 400", 35);

        Assert.Contains("scene Battle", run.Output);
        string[] shows = run.Output.Split("\nend\n");
        // Three or more 40s in a single look show the stomp hitting several units at once, which
        // the set of damage numbers cannot show.
        Assert.Contains(shows, s => Regex.Matches(s, "fxDamageTextPrefab\\(Clone\\)/text text=\"40\"").Count >= 3);
        HashSet<int> damage = DamageNumbers(run.Output);
        Assert.Contains(5, damage);
        Assert.Contains(300, damage);
        Assert.Contains("z_blackSkeleton", Saved(run, "Zombiepedia.Unlocked")["list"].Select(t => (string)t));
        Assert.True((int?)Saved(run, "Zombiepedia.Kills")["z_blackSkeleton"] >= 1);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
