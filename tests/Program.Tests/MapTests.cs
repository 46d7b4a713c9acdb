using Xunit;

public class MapTests
{
    // Tapping the closed tile next to the won mission spends a stamina point and opens it (the next tile gets its cost),
    // its experience flies to the rank bar (set 1: 2 a tile); a restart keeps both, and Escape asks whether to quit.
    [Fact]
    public void TappingAClosedTileSpendsStaminaAndOpensItForGood()
    {
        string data = TutorialTests.PlayTutorial();
        GameRun run = GameRun.Play(data, "wait 10", "show", "click MapController/mapScroller 640 520", "wait 3", "show", "quit");
        // Splitting the output gives one piece per show, in order: shows[0] is before the tap and
        // shows[1] is after it.
        string[] shows = run.Output.Split("\nend\n");
        // Opening the tile adds 2 experience, so the rank bar goes from 36/100 to 38/100.
        Assert.Contains("rankBar/textNumbers text=\"36/100\"", shows[0]);
        Assert.Contains("rankBar/textNumbers text=\"38/100\"", shows[1]);
        Assert.Contains("fuelCount text=\"29/30\"", shows[1]);
        Assert.Contains("Cell[4][3]/tileCostIcon(Clone)/text text=\"-1\"", shows[1]);
        Assert.DoesNotContain("Cell[3][3]/tileCostIcon", shows[1]);

        // This restart uses the same data folder, so the spent point and the opened tile must come
        // from the save.
        GameRun next = GameRun.Play(data, "wait 10", "show", "key Escape", "wait 1", "show", "quit");
        Assert.Contains("fuelCount text=\"29/30\"", next.Output);
        Assert.DoesNotContain("Cell[3][3]/tileCostIcon", next.Output);
        Assert.Contains("QuitConfirmMenu(Clone)/description text=\"Quit the game?\"", next.Output);
        Assert.DoesNotContain("[Exception]", run.Log + next.Log);
    }
}
