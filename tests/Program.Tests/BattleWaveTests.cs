using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The battle's waves: the weekly event battle's zombies counter, the noise that hires make (NoiseManager, NoiseUI) and the
// final wave (FinalWaveUI) of a mission entered from the map.
public class BattleWaveTests : IClassFixture<BattleWaveTests.Mission102>
{
    private readonly Mission102 mission;

    public BattleWaveTests(Mission102 mission) { this.mission = mission; }

    // The battle tutorials passed, so that no lesson stops the battle.
    private static string Save()
    {
        return SaveState.AfterTutorial(profile =>
        {
            // Stars for these missions, with the lessons below, keep the map and the battle free
            // of tutorials.
            foreach (string id in new[] { "1", "102", "103", "104", "105" }) profile["Missions.Stars." + id] = 3;
            profile["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMedkit,TutorialMorale,TutorialNoise,TutorialEliteUnit,TutorialFinalBar,TutorialMinigun";
        });
    }

    // The weekly event's battle (mission 190, an event mission) started with a free try from the leaderboard: the HUD shows the
    // zombies counter instead of the fuel bar, and the counter goes up with the kills; the pause menu (Escape) names the event.
    [Fact]
    public void AnEventBattleCountsTheZombiesKilled()
    {
        string data = Save();
        // The event started yesterday (5 days active), whatever the day the test runs. The missions give no spawn density of
        // their own: the spawner takes the default one (100 100).
        string config = Path.Combine(data, "primarydata.json");
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(Path.Combine(GameRun.Root, "src/Assets/Resources/primarydata.json")),
            "\"StartingTimePoint\": \"[^\"]*\"", "\"StartingTimePoint\": \"" + DateTime.UtcNow.Date.AddDays(-1).ToString("d.M.yyyy H:mm:ss") + "\"")
            .Replace("\"zombieSpawnDensity\": \"100 100\"", "\"zombieSpawnDensity\": \"\""));
        string server = Path.Combine(data, "weekly-events.json");
        // The event's server file starts with no players and no global kills.
        File.WriteAllText(server, "{\"Players\":[],\"GlobalKills\":0}");
        var commands = new List<string> { "wait 8", "click leaderBoardButton", "wait 3", "click freeStartButton", "wait 4", "show" };
        for (int i = 0; i < 8; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 3" });
        commands.AddRange(new[] { "wait 4", "show", "wait 8", "show", "key Escape", "wait 1", "show", "quit" });
        GameRun run = SocialTests.WithSetting("GAME_WEBCONFIG_FILE", config, () => SocialTests.WithSetting("GAME_WEEKLY_EVENTS_FILE", server,
            () => SocialTests.WithSetting("GAME_SIGNED_IN_PLAYER", "test-player-1", () => GameRun.Play(data, commands.ToArray()))));

        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("scene Battle", shows[0]);
        // The first three shows are the battle's; the fourth, the pause menu, is not checked for
        // the fuel bar.
        foreach (string show in shows[..3]) Assert.DoesNotContain("staminaBar", show);
        int before = Kills(shows[1]), after = Kills(shows[2]);
        // At least one kill by the first count, and more by the second.
        Assert.True(before >= 1 && after > before, before + " then " + after);
        Assert.Contains("PauseMenu(Clone)/textLevelName text=\"Weekly event\"", shows[3]);
        Assert.DoesNotContain("translation not found", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Fighters hired one after another make noise as they fight: the noise bar fills; when it is full the noise deck comes
    // and the bar stays full (red) through the cooldown, then empties.
    [Fact]
    public void NoiseFromTheFightingFillsTheNoiseBar()
    {
        // About 34 s after OK the bar must have risen but not yet filled.
        Assert.InRange(Bar(mission.Shows[0]), 10, 99);
        // At 51 s it is full and stays so through the cooldown.
        Assert.Equal(100, Bar(mission.Shows[1]));
        // At 72 s, after the cooldown, it must be below full again.
        Assert.InRange(Bar(mission.Shows[2]), 0, 99);
        Assert.DoesNotContain("[Exception]", mission.Run.Log);
    }

    // The final wave bar shows its count-down for the last fifth of the time before the final wave; then the final wave's
    // music plays.
    [Fact]
    public void TheFinalWaveBarCountsDownToTheFinalWave()
    {
        // At 51 s the final wave is still more than a fifth of its time away, so there is no
        // timer.
        Assert.DoesNotContain("finalWaveUI/timer", mission.Shows[1]);
        // 80 s to the final wave, its last fifth 16 s, so the timer starts at 00:16; this show
        // comes 72 s after OK, about 00:08, with leeway for when the spawn began.
        Assert.Matches("canvasHudBattle/finalWaveUI/timer text=\"00:(0[5-9]|1[0-6])\"", mission.Shows[2]);
        Assert.Contains("musicAudioSource [playing Battle]", mission.Shows[2]);
        // At 87 s the final wave has come: the timer stands at 00:00 and its music plays.
        Assert.Contains("canvasHudBattle/finalWaveUI/timer text=\"00:00\"", mission.Shows[3]);
        Assert.Contains("musicAudioSource [playing FinalWave]", mission.Shows[3]);
    }

    private static int Kills(string show)
    {
        Match m = Regex.Match(show, "MenuManager/zombiesCounter/zombiesCounterText text=\"(\\d+)\"");
        Assert.True(m.Success, show);
        return int.Parse(m.Groups[1].Value);
    }

    private static int Bar(string show)
    {
        Match m = Regex.Match(show, "GameController/canvasHudBattle/noiseUI/imageFrontMask \\[bar (\\d+)%\\]");
        Assert.True(m.Success, show);
        return int.Parse(m.Groups[1].Value);
    }

    // Mission 1-2 from the map (its tile), a fighter hired every 3 seconds, shown while the noise rises, when it has filled,
    // after its cooldown (the final wave bar counting down) and when the final wave has come (80 s after the spawn began).
    public sealed class Mission102
    {
        public readonly GameRun Run;
        public readonly string[] Shows;

        public Mission102()
        {
            var commands = new List<string> { "wait 8", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 4" };
            for (int i = 0; i < 10; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 3" });
            // Shows at 34, 51, 72 and 87 s after OK: 4 s plus ten hires 3 s apart, then the waits.
            commands.AddRange(new[] { "show", "wait 17", "show", "wait 21", "show", "wait 15", "show", "quit" });
            Run = GameRun.Play(Save(), commands.ToArray());
            Shows = Run.Output.Split("\nend\n");
        }
    }
}
