using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The weekly event: its leaderboard menu, the event battle and the kills posted to the weekly events server.
public class WeeklyEventTests
{
    /// <summary>
    /// The same id appears in the server record, the signed-in setting and the expected nick in the
    /// leaderboard row.
    /// </summary>
    private const string Player = "test-player-1";

    // A signed-in player with 15 stars who has used the event's 3 free tries (the server's record) starts a paid try (5 coins),
    // hires fighters until the zombies break the bus, posts the kills from the end of battle menu, and the leaderboard the map
    // opens lists the player first, above the rival that the server had; the player's row shows the deck played.
    [Fact]
    public void APaidTryPostsItsKillsToTheTopList()
    {
        // 15 stars (3 in each of five missions) and the battle tutorials passed, as a player who has come this far.
        string data = SaveState.AfterTutorial(profile =>
        {
            // Five missions at 3 stars each make the 15 stars.
            foreach (string mission in new[] { "1", "102", "103", "104", "105" })
                profile["Missions.Stars." + mission] = 3;
            profile["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMedkit,TutorialMorale,TutorialNoise,TutorialEliteUnit,TutorialFinalBar,TutorialMinigun";
        });
        // The event started yesterday (the web config's cycle: 5 days active), whatever the day of the week the test runs.
        string config = Path.Combine(data, "primarydata.json");
        // The start is moved to yesterday in the config's "d.M.yyyy H:mm:ss" format, so the event
        // is always inside its 5 active days.
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(Path.Combine(GameRun.Root, "src/Assets/Resources/primarydata.json")),
            "\"StartingTimePoint\": \"[^\"]*\"", "\"StartingTimePoint\": \"" + DateTime.UtcNow.Date.AddDays(-1).ToString("d.M.yyyy H:mm:ss") + "\""));
        string server = Path.Combine(data, "weekly-events.json");
        // "Attempt":3 means the free tries are used up, so the try costs 5 coins. The rival's
        // total of 1 is what the player's kills must beat.
        File.WriteAllText(server, "{\"Players\":[{\"Id\":\"" + Player + "\",\"Nick\":\"\",\"Attempt\":3,\"Best\":0,\"Total\":0,\"Deck\":[]}," +
            "{\"Id\":\"rival\",\"Nick\":\"Rival\",\"Attempt\":1,\"Best\":1,\"Total\":1,\"Deck\":[1]}],\"GlobalKills\":1}");

        var commands = new List<string> { "wait 8", "click leaderBoardButton", "wait 4", "show", "click badgesStartButton", "wait 4" };
        for (int i = 0; i < 8; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 5" });
        commands.AddRange(new[] { "wait 25", "show", "click buttonOk", "wait 10", "show", "click showBattleDeckButton#1", "wait 1", "show", "quit" });
        // The nested settings are all in force while Play runs.
        GameRun run = SocialTests.WithSetting("GAME_WEBCONFIG_FILE", config, () => SocialTests.WithSetting("GAME_WEEKLY_EVENTS_FILE", server,
            () => SocialTests.WithSetting("GAME_SIGNED_IN_PLAYER", Player, () => GameRun.Play(data, commands.ToArray()))));

        // Split on "\nend\n", the looks are: [0] the leaderboard before the try, [1] the end of
        // battle menu, [2] the leaderboard afterwards, [3] the battle deck.
        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("LeaderBoardMenu(Clone)/freeTriesText text=\"Free tries: 0/3\"", shows[0]);
        Assert.Contains("LeaderBoardMenu(Clone)/badgesCost text=\"5\"", shows[0]);
        int kills = int.Parse(Regex.Match(shows[1], "WeeklyEventEndBattleMenu\\(Clone\\)/zombiesKilledText text=\"(\\d+)\"").Groups[1].Value);
        // More than 1 kill puts the player above the rival's total of 1, so the player ranks
        // first.
        Assert.True(kills > 1);
        Assert.Contains("panelsGroup/prefabPanel(Clone)/rankText text=\"1\"\n" +
            "MenuManager/CanvasHUD/LeaderBoardMenu(Clone)/panels/panelsGroup/prefabPanel(Clone)/nickText text=\"" + Player + "\"", shows[2]);
        Assert.Contains("prefabPanel(Clone)/totalText text=\"" + kills + "\"", shows[2]);
        Assert.Contains("nickText text=\"Rival\"", shows[2]);
        Assert.Contains("coinsBar/counter text=\"55\"", shows[2]);
        Assert.Contains("BattleDeckMenu(Clone)/battleDeckGroup/unitButtonPrefab(Clone)/levelText text=\"Lv. 0\"", shows[3]);
        // The server record now has the nick filled in and Attempt raised from 3 to 4. Best equals
        // this try's kills because the old best was 0.
        Assert.Contains("\"Id\":\"" + Player + "\",\"Nick\":\"" + Player + "\",\"Attempt\":4,\"Best\":" + kills, File.ReadAllText(server));
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
