using System.Text.RegularExpressions;
using Xunit;

public class ZombiepediaTests
{
    // A line of show for a text in the picture of a page of the book (a renderer draws its page's texture).
    private static string Page(string renderer, string text)
    {
        // The bracketed segment matches whatever name sits between the renderer and contentHolder;
        // every other part is escaped to match literally.
        return Regex.Escape("ZombiepediaMenu(Clone)/pageHolder/" + renderer + "/") + @"\[[^\]]+\]" + Regex.Escape("/contentHolder/page(Clone)/" + text);
    }

    // The Zombiepedia opens on the spread of the zombie met in the tutorial (statistics on the left, the naked zombie on the
    // right, with its kills and parameters); dragging the right page over turns to the next spread (unknown units), dragging
    // the left page back shows the naked zombie again. The open spread is on the front pages (Renderer_2, Renderer_3).
    // A second tap on the book's button while it is open changes nothing: Escape closes the book, and Escape again asks whether to quit.
    [Fact]
    public void TheBookFlipsForwardAndBackToTheZombieMetInTheTutorialWithItsKills()
    {
        GameRun run = GameRun.Play(ProfileTests.AfterTutorial(), "wait 10", "click zombiepediaButton", "wait 2", "show",
            "click zombiepediaButton", "wait 1", "drag pointerEventsRight 900 360 300 360", "wait 2", "show",
            "drag pointerEventsLeft 300 360 900 360", "wait 2", "show", "key Escape", "wait 2", "key Escape", "wait 1", "show", "quit");
        // Split on "dragged ", the looks are: [0] before the first drag, [1] after the right page
        // turns, [2] after the left page turns back and the Escapes.
        string[] shows = run.Output.Split("dragged ");
        Assert.Matches(Page("Renderer_2", "firstPage(Clone)/statistics/ZP_statistics(Clone)/unitsKilledValue text=\"") + "[1-9]", shows[0]);
        Assert.Matches(Page("Renderer_3", "unitPage(Clone)/name/ZP_name(Clone)/nameLabel text=\"Naked zombie\""), shows[0]);
        Assert.Matches(Page("Renderer_3", "unitPage(Clone)/kills/ZP_kills(Clone)/labelValue text=\"") + "[1-9]", shows[0]);

        Assert.Matches(Page("Renderer_2", "unknownPage(Clone)/pageNumber/ZP_pageNumber(Clone)/pageNumber text=\"2\""), shows[1]);
        Assert.Matches(Page("Renderer_3", "unknownPage(Clone)/pageNumber/ZP_pageNumber(Clone)/pageNumber text=\"3\""), shows[1]);

        Assert.Matches(Page("Renderer_3", "unitPage(Clone)/kills/ZP_kills(Clone)/labelValue text=\"") + "[1-9]", shows[2]);
        // The first Escape closed the book, so this one brings up the quit question.
        Assert.Contains("QuitConfirmMenu(Clone)/description text=\"Quit the game?\"", shows[2]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
