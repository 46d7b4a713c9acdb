using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The fighters of the shipped config's special kinds in a battle entered from the map (mission 1-2), and the rage bar.
public class HumanAbilityTests
{
    // A player who owns the medic and Charlotte (claimed units 22 and 3) and takes them into battle; the lessons are behind him.
    private static string PlayerWithMedicAndCharlotte()
    {
        return SaveState.AfterTutorial(save =>
        {
            save["UnitsManager.ClaimedUnits"] = "1 3 22";
            save["UnitsManager.UnitsSelectedForBattle"] = "h_charlotte h_medic";
            save["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit";
            save["Missions.Stars.103"] = 3;
        });
    }

    // The hire buttons go by cost (the redneck 8, Charlotte 14, the medic 16): the medic is hired when courage reaches 16, Charlotte
    // next; both go into the fight (their health bars show under their own names once hurt), and each zombie they kill adds its
    // rage to the rage bar, whose count rises from 0.
    [Fact]
    public void TheMedicAndCharlotteFightAndTheirKillsFillTheRageBar()
    {
        var commands = new List<string> { "wait 10", "click mapScroller 800 440", "wait 1", "click buttonOK", "wait 17" };
        for (int i = 0; i < 3; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#3", "wait 1" });
        commands.Add("wait 12");
        for (int i = 0; i < 4; i++) commands.AddRange(new[] { "click unitHireBtnPref(Clone)#2", "wait 1" });
        for (int i = 0; i < 14; i++) commands.AddRange(new[] { "wait 3", "show" });
        commands.Add("quit");
        GameRun run = GameRun.Play(PlayerWithMedicAndCharlotte(), commands.ToArray());

        Assert.Matches(@"h_medic_\d+/spriteContainer/fxHealthBarPrefab\(Clone\) \[health \d+%\]", run.Output);
        Assert.Matches(@"h_charlotte_\d+/spriteContainer/fxHealthBarPrefab\(Clone\) \[health \d+%\]", run.Output);
        List<int> rage = Regex.Matches(run.Output, "rageBar/resourceCount text=\"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.True(rage.Count > 2 && rage.Last() > rage.First(), string.Join(" ", rage));
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
