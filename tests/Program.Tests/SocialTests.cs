using System;
using System.IO;
using Xunit;

// The support FAQ, the KTPlay community's rewards and the local notifications scheduled when the game pauses.
public class SocialTests
{
    // A player on the map after the tutorial mission (Data/AfterTutorial), with starsEach stars in each of five missions
    // (the tutorial's and four of location 1) if given: stars unlock features.
    internal static string AfterTutorial(int starsEach = 0)
    {
        return SaveState.AfterTutorial(profile =>
        {
            // With 0 stars, the missions keep the stars stored in the saved state.
            if (starsEach > 0)
                foreach (string mission in new[] { "1", "102", "103", "104", "105" })
                    profile["Missions.Stars." + mission] = starsEach;
        });
    }

    // The profile's support button opens Helpshift's FAQ with the player's metadata.
    [Fact]
    public void TheProfilesSupportButtonOpensTheFaq()
    {
        GameRun run = GameRun.Play(AfterTutorial(), "wait 8", "click rankBtn", "wait 1", "click buttonSupport", "wait 1", "quit");
        Assert.Contains("HelpshiftSdk.install domain=torralio.helpshift.com", run.Log);
        Assert.Contains("HelpshiftSdk.showFAQs hs-custom-metadata", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // With 9 stars (10 here) the KTPlay button shows; the community it opens holds a reward: the player claims it, closes the
    // community, and the coins arrive (60 + 100).
    [Fact]
    public void ARewardClaimedInTheKTPlayCommunityArrivesWhenItCloses()
    {
        // Two stars in each of five missions makes 10, at least the 9 the button needs.
        string data = AfterTutorial(2);
        GameRun run = WithSetting("GAME_KTPLAY_REWARD", "coins 100", () => GameRun.Play(data, "wait 8", "click ktplayButton", "wait 1", "show",
            "click claimButton", "wait 1", "click closeButton", "wait 4", "show", "quit"));
        // The split is on the closeButton click. shows[0] is before the community closes, and
        // shows[1] is after.
        string[] shows = run.Output.Split("clicked closeButton");
        Assert.Contains("KTPlayOverlay/reward text=\"coins 100\"", shows[0]);
        Assert.Contains("coinsBar/counter text=\"60\"", shows[0]);
        // The coins go from 60 to 160 when the reward of 100 arrives.
        Assert.Contains("coinsBar/counter text=\"160\"", shows[1]);
        Assert.DoesNotContain("KTPlayOverlay", shows[1]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // A tile opened spends a fuel point; leaving the game (a phone pauses it first) schedules the "fuel is full" notification
    // with the plug-in for when the fuel will be full again (the rest of a point's regain time, about 6 minutes).
    [Fact]
    public void PausingWithFuelSpentSchedulesTheFuelFullNotification()
    {
        // The tap at 640 520 opens the tile next to the tutorial mission, as in MapTests. That
        // spends one point, so fuel goes from 30/30 to 29/30.
        GameRun run = GameRun.Play(AfterTutorial(), "wait 8", "click MapController/mapScroller 640 520", "wait 3", "show", "quit");
        Assert.Contains("fuelCount text=\"29/30\"", run.Output);
        // The fourth argument must be a 3 followed by five digits, from 300000 to 399999.
        Assert.Matches(@"\[java\] com\.torralio\.DeadAheadTactics\.UnityNotifications\.Schedule\(0, \w+, Your fuel is full!, 3[0-9]{5}, \{""id"":""StaminaFull""\}\)", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Notifications turned off in the profile: leaving the game with fuel spent schedules none and clears those scheduled.
    [Fact]
    public void NotificationsTurnedOffScheduleNothingOnPause()
    {
        GameRun run = GameRun.Play(AfterTutorial(), "wait 8", "click MapController/mapScroller 640 520", "wait 2", "click rankBtn", "wait 1",
            "click notificationsToggle/SettingsToggle(Clone)", "wait 1", "show", "quit");
        Assert.Contains("fuelCount text=\"29/30\"", run.Output);
        Assert.Contains("notificationsToggle/SettingsToggle(Clone) [toggle off]", run.Output);
        // Turning notifications off clears the ones already scheduled, and pausing afterwards
        // schedules none.
        Assert.Contains("IOSUIApplication.CancelAllLocalNotifications", run.Log);
        Assert.DoesNotContain("UnityNotifications.Schedule", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    /// <summary>
    /// This is internal so that other test classes can reuse it. The old value is restored even if
    /// the run throws.
    /// </summary>
    internal static T WithSetting<T>(string variable, string value, Func<T> action)
    {
        string old = Environment.GetEnvironmentVariable(variable);
        Environment.SetEnvironmentVariable(variable, value);
        try { return action(); }
        finally { Environment.SetEnvironmentVariable(variable, old); }
    }
}
