using System.Collections.Generic;
using System.IO;
using Xunit;

public class BattleTests
{
    // From the map: tap mission 1-2, its OK spends fuel and starts the battle (the barrel tutorial), the player drops
    // a barrel and hires fighters, the battle ends with its result menu, and the map shows the fuel spent.
    [Fact]
    public void PlayerEntersAMissionFromTheMapAndComesBackWithItsResult()
    {
        string data = TutorialTests.PlayTutorial();
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "show", "click buttonOK", "wait 10",
            "tap 400 300", "wait 6", "click actionHireBtnPref(Clone)", "wait 1", "tap 700 300", "wait 5", "tap 400 300", "wait 5" };
        for (int i = 0; i < 7; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)", "wait 8" });
        commands.AddRange(new[] { "wait 20", "show", "click buttonMap", "wait 10", "show", "quit" });
        GameRun run = GameRun.Play(data, commands.ToArray());

        Assert.Contains("text=\"Mission 1-2\"", run.Output);
        Assert.Contains("level_end mission=102", run.Log);
        Assert.Contains("staminaBar/fuelCount text=\"25/30\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
