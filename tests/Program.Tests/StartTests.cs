using System.IO;
using Xunit;

public class StartTests
{
    // Starter -> Splash -> Map through the real load path; a new player's first start then goes into the tutorial mission.
    [Fact]
    public void NewPlayerLoadsConfigDateAndSaveThenEntersTheTutorialMission()
    {
        // A new data folder has no save, so this run takes the first-start path that goes into the
        // tutorial mission.
        GameRun run = GameRun.Play(GameRun.NewDataDir(), "wait 10", "quit");
        Assert.Contains("Applied ONLINE config", run.Log);
        Assert.Contains("NTP date", run.Log);
        Assert.Contains("crypted file 14600.sav not found", run.Log);
        Assert.Contains("ConfigAndDateLoader, user data loaded", run.Log);
        Assert.Contains("scene Battle", run.Output);
        Assert.Contains("IsTutorialStepInProgress = true", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
        // The save is written on quit, so this line appears only because the commands end with
        // "quit".
        Assert.Contains("written file 14600.sav", run.Log);
    }

    // Quitting saves (the app pauses first); the next start opens the save that the first one wrote.
    [Fact]
    public void QuittingSavesAndTheNextStartLoadsThatSave()
    {
        string data = GameRun.NewDataDir();
        GameRun first = GameRun.Play(data, "wait 2", "quit");
        Assert.Contains("ConfigAndDateLoader, user data loaded", first.Log);
        Assert.True(File.Exists(Path.Combine(data, "14600.sav")));

        // Reusing the same data folder lets the second start find the file that the first start
        // wrote.
        GameRun second = GameRun.Play(data, "wait 2", "quit");
        Assert.Contains("opened crypted save file 14600.sav", second.Log);
        Assert.DoesNotContain("crypted file 14600.sav not found", second.Log);
    }
}
