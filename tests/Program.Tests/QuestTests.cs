using System;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

public class QuestTests
{
    // The video quests open at three stars (param_videoUnlockStars); the tutorial mission gives two, a campaign victory
    // more: the player's profile after the tutorial is given a third star on mission 1.
    private static string MapWithThreeStars()
    {
        return SaveState.AfterTutorial(p => p["Missions.Stars.1"] = 3);
    }

    /// <summary>
    /// This gives four shows in this order: the map, the quest menu, the screen after the ad, and
    /// the screen after Claim. The tests index shows[0] to shows[3] by that order.
    /// </summary>
    private static readonly string[] WatchAndClaim =
    {
        "wait 10", "show", "click questButtonPrefab(Clone)/button", "wait 1", "show", "click WatchVideoButton(Clone)", "wait 4", "show",
        "click buttonOk", "wait 4", "show",
    };

    // The coins video quest on the map's quest panel: its menu offers 50 coins for a video, the ad plays for a few
    // seconds, Claim flies the coins to the bar, and the menu comes back offering a bigger reward for the next video.
    [Fact]
    public void WatchingTheCoinsVideoAddsItsCoins()
    {
        string data = MapWithThreeStars();
        GameRun run = GameRun.Play(data, Concat(WatchAndClaim, "quit"));
        string[] shows = run.Output.Split("\nend\n");

        // The saved state holds 60 coins; claiming the 50 gives the 110 checked below.
        Assert.Contains("coinsBar/counter text=\"60\"", shows[0]);
        Assert.Contains("QuestUnitMenu(Clone)/textDescription text=\"Watch a video and get a reward\"", shows[1]);
        Assert.Contains("RewardPanel(Clone)/coins/textCoins text=\"50\"", shows[1]);
        Assert.Contains("UnityAdsManager, OnAdFinished placementId=coinsQuest shown=True", run.Log);
        // Before the video is watched, the menu offers no Claim button.
        Assert.DoesNotContain("buttonOk", shows[1]);
        Assert.Contains("sectionOk/buttonOk/textOk text=\"Claim\"", shows[2]);
        Assert.DoesNotContain("WatchVideoButton(Clone) [button]", shows[2]);
        Assert.Contains("coinsBar/counter text=\"110\"", shows[3]);
        Assert.Contains("QuestUnitMenu(Clone)/textDescription text=\"Watch a video and get more coins\"", shows[3]);
        Assert.Contains("\"MoneyManager.coins_acc\":110", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Closing the menu instead of watching the bonus video starts the quest's cooldown (param_videoCoinsCooldownMinutes,
    // here served as 1 minute by the config server): the quest leaves the panel, is still away after 30 seconds, and
    // is back, offering the base reward again, once the minute has passed on the game's clock.
    [Fact]
    public void TheCoinsVideoQuestComesBackOnlyAfterItsCooldown()
    {
        string data = MapWithThreeStars();
        string config = Path.Combine(data, "webconfig.json");
        // Replace needs the exact text "\"param_videoCoinsCooldownMinutes\": 30,". If the file's
        // spacing or value differs, nothing is replaced and the cooldown stays at 30 minutes.
        File.WriteAllText(config, File.ReadAllText(Path.Combine(GameRun.Root, "src/Assets/Resources/primarydata.json"))
            .Replace("\"param_videoCoinsCooldownMinutes\": 30,", "\"param_videoCoinsCooldownMinutes\": 1,"));
        // GAME_WEBCONFIG_FILE points at the edited config only while this run plays.
        GameRun run = WithSetting("GAME_WEBCONFIG_FILE", config, () => GameRun.Play(data, Concat(WatchAndClaim,
            "click buttonClose", "wait 30", "show", "wait 35", "show", "click questButtonPrefab(Clone)/button", "wait 1", "show", "quit")));
        string[] shows = run.Output.Split("\nend\n");

        Assert.Contains("coinsBar/counter text=\"110\"", shows[3]);
        Assert.Contains("CoinsVideoQuest on cooldown, passed 00:00:00 < cooldown 00:01:00", run.Log);
        Assert.DoesNotContain("questButtonPrefab(Clone)/button", shows[4]);
        Assert.Contains("questButtonPrefab(Clone)/button [button]", shows[5]);
        Assert.Contains("QuestUnitMenu(Clone)/textDescription text=\"Watch a video and get a reward\"", shows[6]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // A time box is skipped by a video: with six stars (time boxes open, param_timeBoxesUnlockStars) and the boxes'
    // tutorial done, the time boxes menu offers "Speed up" while the coins box opens; the ad plays and the box is ready
    // to claim (one box opening less).
    [Fact]
    public void ATimeBoxIsSkippedByAVideo()
    {
        string data = SaveState.AfterTutorial(p =>
        {
            p["Missions.Stars.1"] = 3;
            p["Missions.Stars.102"] = 3;
            p["TimeBoxes.IsTutorialDone"] = true;
            // Dates are stored as DateTime.ToBinary values, the same form SaveState uses for the
            // shop dates.
            p["TimeBox1.1.StartDate"] = p["TimeBox1.2.StartDate"] = DateTime.UtcNow.ToBinary(); // the coins box and the next one just began opening
        });
        GameRun run = GameRun.Play(data, "wait 10", "click timeBoxesQuestButtonPrefab(Clone)/button", "wait 2", "show",
            "click WatchVideoButton(Clone)", "wait 4", "show", "quit");
        string[] shows = run.Output.Split("\nend\n");

        Assert.Contains("WatchVideoButton(Clone)/text text=\"Speed up\"", shows[0]);
        // Before the video one box is ready to claim and two are opening. After it, two are ready
        // and one is opening.
        Assert.Single(Regex.Matches(shows[0], "bottomSectionSelector/ready/buttonClaim"));
        Assert.Equal(2, Regex.Matches(shows[0], "progressText text=").Count);
        Assert.Contains("UnityAdsManager, OnAdFinished placementId=skipTimeBoxCoins shown=True", run.Log);
        Assert.Contains("SkipTimeBoxCoinsVideoQuest ClaimReward", run.Log);
        Assert.Equal(2, Regex.Matches(shows[1], "bottomSectionSelector/ready/buttonClaim").Count);
        Assert.Single(Regex.Matches(shows[1], "progressText text="));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The tutorial mission up to its victory menu's OK (the one victory the map gives a new player today).
    private static string[] TutorialToVictoryOk()
    {
        string[] all = TutorialTests.TutorialCommands;
        // The slice keeps everything up to and including the first OK. If no "click buttonOk" were
        // found, IndexOf gives -1 and the slice is empty.
        int ok = Array.IndexOf(all, "click buttonOk");
        return all[..(ok + 1)];
    }

    // The rate-game question comes after the tenth win: a player with nine wins (RateGame.Wins) wins the tutorial
    // mission, the map's quest panel shows the rate-game quest (made before the coins video quest, each new one
    // slides in on top: it is the second), and it opens the question.
    [Fact]
    public void TheTenthWinBringsTheRateGameQuestion()
    {
        // Only RateGame.Wins is set, so the player still starts in the tutorial mission.
        string data = SaveState.NewPlayer(new JObject { ["RateGame.Wins"] = 9 });
        GameRun run = GameRun.Play(data, Concat(TutorialToVictoryOk(), "wait 15", "show",
            "click scrollRect/content/questButtonPrefab(Clone)/button#2", "wait 1", "show", "quit"));
        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("result=Win", run.Log);
        // The piece after the last show's end is the last element. So Length-2 is the last show
        // and Length-3 the one before, whatever shows the tutorial commands hold.
        Assert.DoesNotContain("RateGameMenu", shows[shows.Length - 3]);
        Assert.Contains("questsPanelLeft/", shows[shows.Length - 3]);
        Assert.Contains("RateGameMenu(Clone)/caption1 text=\"Rate the game\"", shows[shows.Length - 2]);
        Assert.Contains("RateGameMenu(Clone)/buttonRate [button]", shows[shows.Length - 2]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // After a victory on a mission that already had three stars (AdBreakManager: video quests open, no purchase, not
    // within param_adVictoryBreakCooldownMinutes of the last one), OK leads through the "AdBreak" scene, whose ad plays
    // for a few seconds, and on to the map.
    [Fact]
    public void AVictoryOnAThreeStarMissionPassesThroughTheAdBreak()
    {
        // Mission 1 already has three stars, so this win is a victory on a three-star mission.
        string data = SaveState.NewPlayer(new JObject { ["Missions.Stars.1"] = 3, ["Missions.IsUnlocked_lst"] = "1" });
        // The first show is 1 second after OK, inside the AdBreak scene. The second is 7 seconds
        // after OK, once the ad has played and the map has loaded.
        GameRun run = GameRun.Play(data, Concat(TutorialToVictoryOk(), "wait 1", "show", "wait 6", "show", "quit"));
        string[] shows = run.Output.Split("\nend\n");

        Assert.Contains("scene AdBreak", shows[shows.Length - 3]);
        Assert.Contains("AdBreakSceneController/adBreakMenu/text text=\"Ad break\"", shows[shows.Length - 3]);
        Assert.Contains("UnityAdsManager, OnAdFinished placementId=victoryBreak shown=True", run.Log);
        Assert.Contains("scene Map", shows[shows.Length - 2]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    /// <summary>
    /// The result holds the items of first, then those of more, in order.
    /// </summary>
    private static string[] Concat(string[] first, params string[] more)
    {
        string[] all = new string[first.Length + more.Length];
        first.CopyTo(all, 0);
        more.CopyTo(all, first.Length);
        return all;
    }

    /// <summary>
    /// The old value is restored even if the action throws. A variable that was unset is set back
    /// to null, which removes it.
    /// </summary>
    private static T WithSetting<T>(string variable, string value, Func<T> action)
    {
        string old = Environment.GetEnvironmentVariable(variable);
        Environment.SetEnvironmentVariable(variable, value);
        try { return action(); }
        finally { Environment.SetEnvironmentVariable(variable, old); }
    }
}
