using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class BattleTests
{
    // From the map into mission 1-2: tap its tile, OK (spends fuel), the driver's barrel lesson (hire the barrel, drop it).
    private static readonly string[] EnterMission102 =
    {
        "wait 10", "click mapScroller 800 440", "wait 1", "show", "click buttonOK", "wait 10",
        "tap 400 300", "wait 6", "click actionHireBtnPref(Clone)", "wait 1", "tap 700 300", "wait 5", "tap 400 300", "wait 5",
    };

    private static readonly string HireButton = "click unitHireBtnPref(Clone)";

    // The player hires fighters whenever courage allows; a tap with too little courage hires nobody; the fighters beat
    // the zombies and break the barricade; the victory menu shows the mission's coins and XP, and the map the new totals.
    [Fact]
    public void PlayerHiresFightersAndWinsAMissionFromTheMap()
    {
        var commands = new List<string>(EnterMission102);
        // Two hires, 2.5 s apart (past the cooldown), leave too little courage for a third.
        commands.AddRange(new[] { HireButton, "wait 2.5", HireButton, "wait 2.5", "show", HireButton, "show" });
        // Taps with too little courage hire nobody, so a tap each second keeps the front fed until
        // the barricade breaks.
        for (int i = 0; i < 150; i++) commands.AddRange(new[] { HireButton, "wait 1" });
        // 35 s for the victory menu, then OK and 20 s for the map to load.
        commands.AddRange(new[] { "wait 35", "show", "click buttonOk", "wait 20", "show", "quit" });
        GameRun run = GameRun.Play(SaveState.AfterTutorial(save => { }), commands.ToArray());

        Assert.Contains("text=\"Mission 1-2\"", run.Output);
        // Too little courage (a fighter costs 8): the tap leaves courage as it was, and nobody comes out.
        MatchCollection courage = Regex.Matches(run.Output, "waterBar/resourceCount text=\"(\\d+)\"");
        Assert.True(courage.Count >= 2);
        string before = courage[0].Groups[1].Value, after = courage[1].Groups[1].Value;
        // Below the 8 a fighter costs, so the third tap can hire nobody.
        Assert.True(int.Parse(before) < 8);
        Assert.Equal(before, after);

        Assert.Contains("level_end mission=102 result=Win", run.Log);
        Assert.Contains("VictoryMenu(Clone)/textVictory text=\"Victory!\"", run.Output);
        Assert.Contains("VictoryMenu(Clone)/rewardPanelInstance/RewardPanel(Clone)/coins/textCoins text=\"80\"", run.Output);
        Assert.Contains("VictoryMenu(Clone)/rewardPanelInstance/RewardPanel(Clone)/exp/textExp text=\"25\"", run.Output);
        // Back on the map: 60 + 80 coins; the win and the XP (the 25 and the opened tiles') saved.
        Assert.Contains("scene Map", run.Output);
        Assert.Contains("MenuManager/CanvasHUD/coinsBar/counter text=\"140\"", run.Output);
        Assert.Contains("\"Missions.Wins.102_acc\":1", run.Log);
        MatchCollection xp = Regex.Matches(run.Log, "\"RankStorage.xp\":(\\d+)");
        // At least 25 more: the opened tiles may add XP of their own.
        Assert.True(int.Parse(xp[xp.Count - 1].Groups[1].Value) >= int.Parse(xp[0].Groups[1].Value) + 25);
        // The barricade's pieces fly off with their animation as it breaks.
        Assert.DoesNotContain("Not found animation for broken part of barricade", run.Log);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Nobody hired: the zombies break the bus, the defeat menu offers a retry for fuel, and the map shows the fuel spent.
    [Fact]
    public void MissionWithoutHiresEndsInDefeat()
    {
        // 75 s with nobody hired is enough for the zombies to break the bus.
        var commands = new List<string>(EnterMission102) { "wait 75", "show", "click buttonMap", "wait 10", "show", "quit" };
        GameRun run = GameRun.Play(SaveState.AfterTutorial(save => { }), commands.ToArray());

        Assert.Contains("level_end mission=102 result=Loss", run.Log);
        // Line ends are made "\n" so that the trailing "\n" proves the lesson's barrel is the only
        // unit used.
        Assert.Contains("units=item_barrel:1\n", run.Log.Replace("\r", ""));
        Assert.Contains("DefeatMenu(Clone)/retryStaminaButtonHolder/RetryStaminaButton(Clone)/textButtonRetry text=\"Retry\"", run.Output);
        // The fuel left, out of 30, after entering the mission.
        Assert.Contains("staminaBar/fuelCount text=\"25/30\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
