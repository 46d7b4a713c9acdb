using System;
using System.IO;
using System.Linq;
using Crypt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The world map's progress: fuel (stamina) for tiles and its refill, reward tiles, the rank and its reward, locations (sets).
public class MapProgressTests
{
    /// <summary>
    /// Clicking this tile spends one fuel point, the tile's cost of -1.
    /// </summary>
    private const string TileNextToTheWonMission = "click MapController/mapScroller 640 520";

    // With no fuel left, a closed tile stays closed and the fuel menu says how to get more.
    [Fact]
    public void AClosedTileIsRefusedForWantOfFuel()
    {
        string data = SaveState.AfterTutorial(save => { });
        // The last fuel point was gained at the start (a later date in the save: the game takes its clock's).
        SaveState.Edit(data, save =>
        {
            save["StaminaManager.stamina"] = 0;
            // ToBinary keeps the UTC kind in the stored value.
            save["StaminaManager.lastGainTime"] = DateTime.UtcNow.AddDays(1).ToBinary();
        });
        GameRun run = GameRun.Play(data, "wait 10", TileNextToTheWonMission, "wait 2", "show", "quit");

        Assert.Contains("staminaBar/fuelCount text=\"0/30\"", run.Output);
        Assert.Contains("StaminaMenu(Clone)/linksMenuContentInstance/LinksMenuContent(Clone)/caption text=\"Fuel\"", run.Output);
        Assert.Contains("text=\"Fuel refills over time\"", run.Output);
        Assert.Contains("Cell[3][3]/tileCostIcon(Clone)/text text=\"-1\"", run.Output);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Fuel spent on a tile comes back one point after the configured minutes (the served config says one) of the game's clock.
    [Fact]
    public void SpentFuelComesBackAfterTheConfiguredMinutes()
    {
        string data = SaveState.AfterTutorial(save => { });
        string config = Path.Combine(data, "served-config.json");
        string json = File.ReadAllText(Path.Combine(GameRun.Root, "src/Assets/Resources/primarydata.json"));
        // Replace matches only this exact text, spacing and value 6 included. If the config's
        // formatting changes, the config stays as it was and the timer checks fail.
        File.WriteAllText(config, json.Replace("\"param_staminaMinutesToGain\": 6,", "\"param_staminaMinutesToGain\": 1,"));
        string old = Environment.GetEnvironmentVariable("GAME_WEBCONFIG_FILE");
        // The variable is process-wide, so the finally block restores it, or clears it when it was
        // unset, even if the run throws.
        Environment.SetEnvironmentVariable("GAME_WEBCONFIG_FILE", config);
        GameRun run;
        // The tile is tapped at about 10 s. At 55 s about 15 s of the minute remain, so the timer
        // reads "00:00:1x". Seventeen seconds later the minute is past and the point is back.
        try { run = GameRun.Play(data, "wait 10", TileNextToTheWonMission, "wait 45", "show", "wait 17", "show", "quit"); }
        finally { Environment.SetEnvironmentVariable("GAME_WEBCONFIG_FILE", old); }

        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("staminaBar/fuelCount text=\"29/30\"", shows[0]);
        Assert.Contains("staminaBar/timer text=\"00:00:1", shows[0]);
        Assert.Contains("staminaBar/fuelCount text=\"30/30\"", shows[1]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // An open tile with a find on it (tileReward_0: coins 50) offers it, and the claim brings the coins in.
    [Fact]
    public void ARewardTileIsClaimedForItsFind()
    {
        string data = SaveState.AfterTutorial(save => { });
        GameRun run = GameRun.Play(data, "wait 10", "click MapController/mapScroller 720 390", "wait 1", "show",
            "click TileRewardMenu(Clone)/buttonOK", "wait 5", "show", "quit");

        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("TileRewardMenu(Clone)/textCaption text=\"Resources found\"", shows[0]);
        Assert.Contains("TileRewardMenu(Clone)/rewardPanelInstance/RewardPanel(Clone)/coins/textCoins text=\"50\"", shows[0]);
        // 60 coins before the claim; the find's 50 makes 110.
        Assert.Contains("coinsBar/counter text=\"60\"", shows[0]);
        Assert.Contains("coinsBar/counter text=\"110\"", shows[1]);
        Assert.DoesNotContain("TileRewardMenu(Clone)/buttonOK [button]", shows[1]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // The experience of an opened tile reaches the next rank: its menu shows the reward, OK gives it.
    [Fact]
    public void ARankReachedByATileIsClaimedForItsReward()
    {
        string data = SaveState.AfterTutorial(save => { });
        // 98 experience sits just short of rank 2, so the tile's experience crosses it.
        SaveState.Edit(data, save => save["RankStorage.xp"] = 98);
        GameRun run = GameRun.Play(data, "wait 10", TileNextToTheWonMission, "wait 6", "show",
            "click RankGainedMenu(Clone)/buttonOk", "wait 5", "show", "quit");

        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("RankGainedMenu(Clone)/desc text=\"You reached rank 2\"", shows[0]);
        Assert.Contains("RankGainedMenu(Clone)/rewardPanelInstance/RewardPanel(Clone)/coins/textCoins text=\"150\"", shows[0]);
        Assert.Contains("RankGainedMenu(Clone)/rewardPanelInstance/RewardPanel(Clone)/stamina/textStamina text=\"10\"", shows[0]);
        Assert.Contains("rankBar/rankTxt text=\"2\"", shows[0]);
        Assert.Contains("rankBar/textNumbers text=\"100/250\"", shows[0]);
        // 60 coins plus the rank's 150 make 210.
        Assert.Contains("coinsBar/counter text=\"210\"", shows[1]);
        // 30 fuel, minus 1 for the tile, plus the rank's 10 gives 39; the reward goes past the cap
        // of 30.
        Assert.Contains("staminaBar/fuelCount text=\"39/30\"", shows[1]);
        Assert.DoesNotContain("RankGainedMenu(Clone)/buttonOk [button]", shows[1]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }

    // Every mission of location 1 won with three stars: the location is cleared, the player goes on to location 2,
    // and the card of location 1 then gives its reward.
    [Fact]
    public void AClearedLocationLeadsToTheNextAndGivesItsReward()
    {
        string data = SaveState.AfterTutorial(save => { });
        // Eight missions at three stars each give the 24/24 checked below.
        int[] missions = { 1, 102, 103, 104, 105, 106, 107, 108 };
        SaveState.Edit(data, save =>
        {
            foreach (int id in missions)
            {
                save["Missions.Stars." + id] = 3;
                save["Missions.Wins." + id + "_acc"] = 1;
            }
            save["TilesStorage.Set1.TappedTiles"] = "1,1,1;3,1,102;5,1,103;7,2,104;7,4,105;5,5,106;3,5,107;1,4,108";
        });
        GameRun run = GameRun.Play(data, "wait 10", "show", "click SetCompletedMenu(Clone)/buttonChoose", "wait 2",
            "click btnEnter", "wait 5", "show", "click setChangeButton/smallButton", "wait 2", "click claimButton/GreenButton(Clone)",
            "wait 5", "show", "quit");

        string[] shows = run.Output.Split("\nend\n");
        Assert.Contains("SetCompletedMenu(Clone)/caption1 text=\"Location cleared\"", shows[0]);
        Assert.Contains("SetCompletedMenu(Clone)/barText text=\"24/24\"", shows[0]);
        Assert.Contains("setChangeButton/stageContent text=\"Location 2\"", shows[1]);
        Assert.Contains("coinsBar/counter text=\"60\"", shows[1]);
        // 60 coins plus the location's reward make 560.
        Assert.Contains("coinsBar/counter text=\"560\"", shows[2]);
        Assert.DoesNotContain("claimButton/GreenButton(Clone) [button]", shows[2]);
        Assert.DoesNotContain("[Exception]", run.Log);
    }
}
