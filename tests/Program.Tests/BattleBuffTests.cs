using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Buffs in a battle entered from the map: BuffPanel_v2's buttons use a buff from BuffManager's stock.
public class BattleBuffTests
{
    // A player with 12 stars (the config's param_buffUnlockStars) and one EnhancedTeam buff in stock taps it in battle: the
    // stock goes from 1 to 0 and the buff's timer counts its duration down.
    [Fact]
    public void ABuffFromTheStockIsUsedForItsDuration()
    {
        string data = SaveState.AfterTutorial(save =>
        {
            save["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit";
            save["BuffManager.JBuffCounts"] = Newtonsoft.Json.Linq.JObject.Parse("{\"EnhancedTeam\": 1}");
            // Four missions at 3 stars each make the 12 stars that unlock buffs.
            foreach (string mission in new[] { "1", "103", "104", "105" }) save["Missions.Stars." + mission] = 3;
        });
        GameRun run = GameRun.Play(data, "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 8", "show",
            "click unitHireBtnPref(Clone)", "wait 1", "click buffButtonPrefab(Clone)/buffButton", "wait 3", "show", "wait 8", "show", "quit");

        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("buttonsHolder/buffButtonPrefab(Clone)/buffCount text=\"1\"", shows[0]);
        Assert.Contains("buttonsHolder/buffButtonPrefab(Clone)/buffCount text=\"0\"", shows[1]);
        // The timer shows what is left of the buff's duration (its InGameDuration for the player's rank), 8 seconds less later.
        int left = TimerSeconds(shows[1]);
        // The timer is read only as 00:ss, so the remaining time must stay under a minute; 20 is a
        // floor after 3 s of use.
        Assert.InRange(left, 20, 59);
        // The 8 s wait between the last two shows must take exactly 8 off the timer.
        Assert.Equal(left - 8, TimerSeconds(shows[2]));
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    private static int TimerSeconds(string show)
    {
        // A timer at a minute or more fails this match and the test.
        Match m = Regex.Match(show, "GameController/buffPanel/timer text=\"00:([0-9][0-9])\"");
        Assert.True(m.Success, show);
        return int.Parse(m.Groups[1].Value);
    }
}
