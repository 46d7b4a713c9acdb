using System.Collections.Generic;
using Xunit;

public class TutorialTests
{
    // The player's input for the tutorial mission: send the driver's balloon away, hire fighters, OK on the victory menu.
    public static string[] TutorialCommands
    {
        get
        {
            var commands = new List<string> { "wait 10", "show", "tap 400 300", "wait 2", "click unitHireBtnPref(Clone)", "wait 13", "show" };
            for (int i = 0; i < 6; i++) commands.AddRange(new[] { "tap 400 300", "wait 2", "click unitHireBtnPref(Clone)", "wait 8" });
            commands.AddRange(new[] { "wait 10", "show", "click buttonOk", "wait 5", "show", "quit" });
            return commands.ToArray();
        }
    }

    // A new player's data folder after the tutorial mission.
    public static string PlayTutorial()
    {
        string data = GameRun.NewDataDir();
        GameRun.Play(data, TutorialCommands);
        return data;
    }

    // A new player's first mission: the driver asks to send fighters, the player hires them, the battle is won,
    // the victory menu gives its reward and OK goes back to the map; the next start opens the map with that reward saved.
    [Fact]
    public void NewPlayerWinsTheTutorialMissionAndTheNextStartOpensTheMap()
    {
        string data = GameRun.NewDataDir();
        GameRun run = GameRun.Play(data, TutorialCommands);

        Assert.Contains("text=\"Tap the fighter to send him out\"", run.Output);
        Assert.Contains("BaseTutorialStep.MakePassed TutorialStep1", run.Log);
        Assert.Contains("result=Win", run.Log);
        Assert.Contains("text=\"Victory!\"", run.Output);
        Assert.Contains("scene Map", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);

        GameRun next = GameRun.Play(data, "wait 10", "show", "quit");
        Assert.Contains("time 10.00 scene Map", next.Output);
        Assert.Matches("coinsBar/counter text=\"[1-9][0-9]*\"", next.Output);
        Assert.Contains("staminaBar/fuelCount text=\"30/30\"", next.Output);
        Assert.Contains("bottomButtonsPanel/teamButton [button]", next.Output);
    }
}
