using System;
using System.IO;
using Xunit;

public class QuestTests
{
    // The video quests open at three stars (param_videoUnlockStars); the tutorial mission gives two, a campaign victory
    // more: the player's profile after the tutorial is given a third star on mission 1.
    private static string MapWithThreeStars()
    {
        string data = TutorialTests.PlayTutorial();
        SaveState.Edit(data, p => p["Missions.Stars.1"] = 3);
        return data;
    }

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

        Assert.Contains("coinsBar/counter text=\"60\"", shows[0]);
        Assert.Contains("QuestUnitMenu(Clone)/textDescription text=\"Watch a video and get a reward\"", shows[1]);
        Assert.Contains("RewardPanel(Clone)/coins/textCoins text=\"50\"", shows[1]);
        Assert.Contains("UnityAdsManager, OnAdFinished placementId=coinsQuest shown=True", run.Log);
        Assert.Contains("QuestUnitMenu(Clone)/textOk text=\"Claim\"", shows[2]);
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
        File.WriteAllText(config, File.ReadAllText(Path.Combine(GameRun.Root, "src/Assets/Resources/primarydata.json"))
            .Replace("\"param_videoCoinsCooldownMinutes\": 30,", "\"param_videoCoinsCooldownMinutes\": 1,"));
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

    private static string[] Concat(string[] first, params string[] more)
    {
        string[] all = new string[first.Length + more.Length];
        first.CopyTo(all, 0);
        more.CopyTo(all, first.Length);
        return all;
    }

    private static T WithSetting<T>(string variable, string value, Func<T> action)
    {
        string old = Environment.GetEnvironmentVariable(variable);
        Environment.SetEnvironmentVariable(variable, value);
        try { return action(); }
        finally { Environment.SetEnvironmentVariable(variable, old); }
    }
}
