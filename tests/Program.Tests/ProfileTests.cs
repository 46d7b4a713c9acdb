using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class ProfileTests
{
    // The tutorial mission played once; the player stays on the victory menu a while, as the fighters finish the zombies
    // left on the road (their kills count for the Zombiepedia).
    private static readonly Lazy<string> tutorialPlayed = new Lazy<string>(() =>
    {
        List<string> commands = new List<string>(TutorialTests.TutorialCommands);
        // IndexOf finds the first "click buttonOk". The wait goes before it, so the fighters keep
        // fighting while the victory menu is up.
        commands.Insert(commands.IndexOf("click buttonOk"), "wait 10");
        string data = GameRun.NewDataDir();
        GameRun.Play(data, commands.ToArray());
        return data;
    });

    // A player on the map after the tutorial mission (its save played once, copied for each test).
    public static string AfterTutorial()
    {
        // Each test gets its own copy, so no test changes the shared played state. commands.txt
        // and servers.log are not copied.
        string data = GameRun.NewDataDir();
        foreach (string file in Directory.GetFiles(tutorialPlayed.Value))
            if (Path.GetFileName(file) != "commands.txt" && Path.GetFileName(file) != "servers.log")
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        return data;
    }

    // The rank button opens the profile; the player edits the name on the on-screen keyboard: 16 letters are cut to 15,
    // and the next start shows the new name.
    [Fact]
    public void ARenamedPlayerKeepsTheNameCutTo15LettersAfterARestart()
    {
        string data = AfterTutorial();
        // "ZombieHunter2000" has 16 letters, and the name shown keeps only the first 15.
        GameRun run = GameRun.Play(data, "wait 10", "click rankBtn", "wait 1", "click buttonEdit", "wait 1", "type ZombieHunter2000", "wait 1", "show", "quit");
        Assert.Contains("ProfileMenu(Clone)/playerName text=\"ZombieHunter200\"", run.Output);

        // This is a second start on the same folder, so the name shown must have been read from
        // the save.
        GameRun next = GameRun.Play(data, "wait 10", "click rankBtn", "wait 1", "show", "quit");
        Assert.Contains("ProfileMenu(Clone)/playerName text=\"ZombieHunter200\"", next.Output);
        Assert.DoesNotContain("[Exception]", run.Log + next.Log);
    }

    // The map plays its music; turning music off in the profile stops it.
    [Fact]
    public void TurningMusicOffStopsTheMapMusic()
    {
        GameRun run = GameRun.Play(AfterTutorial(), "wait 10", "show", "click rankBtn", "wait 1", "click musicToggle/SettingsToggle(Clone)", "wait 1", "show", "quit");
        // The split is on the rank button's click. shows[0] holds the first show, and shows[1]
        // holds everything after the click, the toggle included.
        string[] shows = run.Output.Split("clicked MenuManager/CanvasHUD/rankBar/rankBtn");
        Assert.Contains("musicAudioSource [playing Menu]", shows[0]);
        Assert.Contains("musicToggle/SettingsToggle(Clone) [toggle off]", shows[1]);
        Assert.DoesNotContain("[playing Menu]", shows[1]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The profile's language menu lists the languages; choosing one reloads the map in it: French, then Russian and Chinese,
    // whose map, mission menu and profile show their texts; a new player whose device speaks German starts the tutorial
    // in German. No text is missing from the localization.
    [Fact]
    public void ChoosingALanguageReloadsTheGameInIt()
    {
        // For each language this opens a mission menu from the map and then the profile. Each is
        // shown and closed, so their texts are checked in that language.
        string[] inLanguage = { "wait 10", "show", "click mapScroller 800 440", "wait 1", "show", "click EnterTheBattleMenu(Clone)/buttonClose",
            "wait 1", "click rankBtn", "wait 1", "show", "click ProfileMenu(Clone)/buttonClose", "wait 1" };
        // button#2 is French here. The loop then chooses button#6 and button#7, which the checks
        // below expect to be Russian and Chinese.
        var commands = new List<string> { "wait 10", "click rankBtn", "wait 1", "click languageButton", "wait 1", "show",
            "click prefabPanel(Clone)/button#2", "wait 10", "click rankBtn", "wait 1", "show", "click ProfileMenu(Clone)/buttonClose", "wait 1" };
        foreach (int language in new[] { 6, 7 })
        {
            commands.AddRange(new[] { "click rankBtn", "wait 1", "click languageButton", "wait 1", "click prefabPanel(Clone)/button#" + language });
            commands.AddRange(inLanguage);
        }
        commands.Add("quit");
        GameRun run = GameRun.Play(AfterTutorial(), commands.ToArray());
        Assert.Contains("prefabPanel(Clone)/textLanguage text=\"Français\"", run.Output);
        Assert.Contains("stageContent text=\"Région 1\"", run.Output);
        Assert.Contains("soundToggle/SettingsToggle(Clone)/caption text=\"Son\"", run.Output);
        foreach (string text in new[] { "stageContent text=\"Локация 1\"", "textName text=\"Миссия 1-2\"", "caption text=\"Звук\"",
            "stageContent text=\"区域 1\"", "textName text=\"任务 1-2\"", "caption text=\"音效\"" })
            Assert.Contains(text, run.Output);

        // The device language comes from UNITY_LANGUAGE for this run only. It is put back in
        // finally, even when it was unset, so later runs don't start in German.
        string old = Environment.GetEnvironmentVariable("UNITY_LANGUAGE");
        Environment.SetEnvironmentVariable("UNITY_LANGUAGE", "German");
        GameRun german;
        // A new data folder makes this a new player, so the tutorial is what shows.
        try { german = GameRun.Play(GameRun.NewDataDir(), "wait 10", "show", "quit"); }
        finally { Environment.SetEnvironmentVariable("UNITY_LANGUAGE", old); }
        Assert.Contains("text=\"Tippe auf den Kämpfer, um ihn loszuschicken\"", german.Output);

        foreach (string log in new[] { run.Log, german.Log })
        {
            Assert.DoesNotContain("Localization parse error", log);
            Assert.DoesNotContain("translation not found", log);
            Assert.DoesNotContain("[Exception]", log);
        }
    }
}
