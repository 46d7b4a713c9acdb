using System.Collections.Generic;
using Xunit;

public class TutorialTests
{
    // The player's input for the tutorial mission: send the driver's balloon away, hire fighters, OK on the victory menu.
    public static string[] TutorialCommands
    {
        get
        {
            // The tap at 400 300 sends the driver's balloon away before the first hire; the
            // 13-second wait lets the hired fighter engage before the look.
            var commands = new List<string> { "wait 10", "show", "tap 400 300", "wait 2", "click unitHireBtnPref(Clone)", "wait 13", "show" };
            // Six rounds of 10 seconds each (wait 2 plus wait 8), so about a minute of hiring. If
            // the battle took longer, buttonOk would not exist yet when it is clicked.
            for (int i = 0; i < 6; i++) commands.AddRange(new[] { "tap 400 300", "wait 2", "click unitHireBtnPref(Clone)", "wait 8" });
            // The 10 seconds let the victory menu appear before OK is clicked; the 5 seconds let
            // the map load before the last look.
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
        // "time 10.00" ties the map to the first look of the new run, so the start itself opens
        // the map and the tutorial battle is not entered again.
        Assert.Contains("time 10.00 scene Map", next.Output);
        // A non-zero coin count shows that the victory reward was saved.
        Assert.Matches("coinsBar/counter text=\"[1-9][0-9]*\"", next.Output);
        Assert.Contains("staminaBar/fuelCount text=\"30/30\"", next.Output);
        Assert.Contains("bottomButtonsPanel/teamButton [button]", next.Output);
    }

    // After the first mission's lesson (hire a fighter), mission 1-2 teaches the barrel: the driver's balloon asks for a
    // barrel, the player hires it and drops it on the road, the balloon says well done; the lesson is saved, and the next
    // start enters mission 1-2 again without it.
    [Fact]
    public void BarrelLessonIsDoneAsTheBalloonAsksAndNotRepeatedOnTheNextStart()
    {
        string data = PlayTutorial();
        GameRun lesson = GameRun.Play(data, "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 10", "show",
            "tap 400 300", "wait 6", "click actionHireBtnPref(Clone)", "wait 1", "tap 700 300", "wait 5", "show", "tap 400 300", "wait 2", "quit");

        Assert.Contains("balloon/descTop text=\"Place a barrel to hold the zombies back\"", lesson.Output);
        Assert.Contains("balloon/descTop text=\"Well done!\"", lesson.Output);
        Assert.Contains("BaseTutorialStep.MakePassed TutorialBarrel", lesson.Log);
        // Passed lessons are saved as one comma-joined string, listed in the order they were
        // passed.
        Assert.Contains("\"TutorialStorage.passedTutorials\":\"TutorialStep1,TutorialBarrel\"", lesson.Log);

        GameRun next = GameRun.Play(data, "wait 10", "click mapScroller 640 360", "wait 1", "click buttonOK", "wait 10", "show", "quit");
        Assert.Contains("scene Battle", next.Output);
        // Any balloon text at all would mean the barrel lesson started again.
        Assert.DoesNotContain("balloon/descTop", next.Output);
        Assert.DoesNotContain("MakePassed", next.Log);
        Assert.DoesNotContain("[Exception]", next.Log);
    }
}
