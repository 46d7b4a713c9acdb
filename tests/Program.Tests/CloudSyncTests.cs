using System;
using System.Collections.Generic;
using System.IO;
using Amazon.CognitoSync.SyncManager;
using Crypt;
using Newtonsoft.Json.Linq;
using Xunit;
using Record = Amazon.CognitoSync.SyncManager.Record;

public class CloudSyncTests
{
    // Edits the progress the first install uploaded, in the Cognito stand-in's remote folder.
    private static void EditCloudSave(string remote, Action<JObject> change)
    {
        string file = Path.Combine(remote, "cognito.json");
        JObject service = JObject.Parse(File.ReadAllText(file));
        // The first dataset's first record is taken, so this relies on the first install having
        // uploaded exactly one record; the second install logs remoteRecords.Count=1.
        JObject record = (JObject)((JProperty)service["Datasets"].First).Value["Records"][0];
        // The record's value is stored encrypted with SyncManager.CognitoXorKey. It must be
        // decrypted to edit and re-encrypted with the same key below, or the next run's decryption
        // would not give back this JSON.
        JObject json = JObject.Parse(CryptUtils.DecryptString((string)record["Value"], SyncManager.CognitoXorKey));
        change(json);
        record["Value"] = CryptUtils.EncryptString(json.ToString(), SyncManager.CognitoXorKey);
        File.WriteAllText(file, service.ToString());
    }

    // Runs the game as the signed-in test player, with the Cognito stand-in's remote side in the shared folder.
    private static GameRun PlaySignedIn(string remote, string data, params string[] commands)
    {
        // Process-wide variables: GameRun.Play's child process inherits them. They are cleared in
        // finally, even when the run throws, so that later runs are not signed in.
        Environment.SetEnvironmentVariable("GAME_COGNITO_DIR", remote);
        Environment.SetEnvironmentVariable("GAME_SIGNED_IN_PLAYER", "test-player-1");
        try { return GameRun.Play(data, commands); }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_COGNITO_DIR", null);
            Environment.SetEnvironmentVariable("GAME_SIGNED_IN_PLAYER", null);
        }
    }

    // The first install uploads its progress when the map opens; a second install of the same player with 6 stars
    // or fewer takes the cloud copy in the conflict, reloads the map and shows the first install's coins.
    [Fact]
    public void SecondInstallOfTheSignedInPlayerTakesTheCloudCopy()
    {
        string remote = GameRun.NewDataDir();
        string first = SaveState.AfterTutorial(json => json["MoneyManager.coins_acc"] = 500);
        // "wait 6" lets the map open and the upload finish before the show, so the shared folder
        // holds the cloud copy for the next install.
        GameRun a = PlaySignedIn(remote, first, "wait 6", "show", "quit");
        Assert.Contains("signed in as test player test-player-1", a.Log);
        Assert.Contains("coinsBar/counter text=\"500\"", a.Output);
        Assert.Contains("SyncManager.OnSyncFinished result=SuccessNoReloadNeeded", a.Log);

        // An unchanged after-tutorial save has 2 stars, 6 or fewer, so the low-stars rule
        // downloads without asking.
        string second = SaveState.AfterTutorial(json => { });
        // A longer wait than the first run's, since the download is followed by a reload of the
        // map.
        GameRun b = PlaySignedIn(remote, second, "wait 10", "show", "quit");
        Assert.Contains("AWSCognito.OnRemoteRecordsReceived remoteRecords.Count=1", b.Log);
        Assert.Contains("downloading because having low stars", b.Log);
        Assert.Contains("SyncManager.OnSyncFinished result=SuccessWithReloadNeeded", b.Log);
        Assert.Contains("coinsBar/counter text=\"500\"", b.Output);
        Assert.DoesNotContain("[Exception]", b.Log);
    }

    // With more than 6 stars on both sides and no purchases, the player chooses in the alert; "Load from cloud" takes
    // the other install's progress.
    [Fact]
    public void PlayerWithMoreThanSixStarsChoosesInTheAlert()
    {
        string remote = GameRun.NewDataDir();
        PlaySignedIn(remote, SaveState.AfterTutorial(json => json["MoneyManager.coins_acc"] = 500), "wait 6", "quit");

        // Two more missions at 3 stars raise the local total from 2 to 8, above 6, so the
        // low-stars download no longer applies.
        string second = SaveState.AfterTutorial(json => { json["Missions.Stars.102"] = 3; json["Missions.Stars.103"] = 3; });
        // "Save to cloud" is the OK button, so Cancel is the alert's other choice, which the log
        // shows resolving with the remote copy.
        GameRun b = PlaySignedIn(remote, second, "wait 6", "show", "click NativeAlert/Buttons/Cancel", "wait 4", "show", "quit");
        Assert.Contains("NativeAlert/Message text=\"The saved game in the cloud differs", b.Output);
        Assert.Contains("NativeAlert/Buttons/OK/Text text=\"Save to cloud\"", b.Output);
        Assert.Contains("resolving with remote", b.Log);
        Assert.Contains("SyncManager.OnSyncFinished result=SuccessWithReloadNeeded", b.Log);
        Assert.Contains("coinsBar/counter text=\"500\"", b.Output);
    }

    // Above 6 stars the cloud copy is still taken without asking when it has more purchases (BoughtIAPCount), or
    // when support marked it with forceDownload.
    [Fact]
    public void CloudCopyWithMorePurchasesOrForcedIsTakenWithoutAsking()
    {
        string remote = GameRun.NewDataDir();
        PlaySignedIn(remote, SaveState.AfterTutorial(json => json["MoneyManager.coins_acc"] = 500), "wait 6", "quit");
        // One purchase in the cloud copy; the log line below shows it above the local count.
        EditCloudSave(remote, json => json["StoreService.BoughtIAPCount"] = 1);
        // 2 + 3 + 3 = 8 stars, above 6, so only the purchase count or forceDownload can skip the
        // alert.
        Action<JObject> eightStars = json => { json["Missions.Stars.102"] = 3; json["Missions.Stars.103"] = 3; };

        GameRun b = PlaySignedIn(remote, SaveState.AfterTutorial(eightStars), "wait 6", "show", "quit");
        Assert.Contains("downloading because hasRemoteIAPCount == true && remoteIAPCount > localIAPCount", b.Log);
        Assert.Contains("coinsBar/counter text=\"500\"", b.Output);
        Assert.DoesNotContain("NativeAlert", b.Output);

        // The purchase count goes back to 0 so only forceDownload can cause the download. 700
        // coins tell this download apart from the first one's 500.
        EditCloudSave(remote, json => { json["StoreService.BoughtIAPCount"] = 0; json["MoneyManager.coins_acc"] = 700; json["forceDownload"] = 1; });
        // A new after-tutorial save, so this run does not start from the progress run b
        // downloaded.
        GameRun c = PlaySignedIn(remote, SaveState.AfterTutorial(eightStars), "wait 6", "show", "quit");
        Assert.Contains("downloading because forceDownload == 1", c.Log);
        Assert.Contains("coinsBar/counter text=\"700\"", c.Output);
    }

    // A cloud save written by a newer version of the game (saver.version above 14600) asks for an update instead of
    // being loaded.
    [Fact]
    public void CloudSaveOfANewerVersionAsksForAnUpdate()
    {
        string remote = GameRun.NewDataDir();
        PlaySignedIn(remote, SaveState.AfterTutorial(json => { }), "wait 6", "quit");
        // 14700 is above 14600.
        EditCloudSave(remote, json => json["saver.version"] = 14700);

        GameRun b = PlaySignedIn(remote, SaveState.AfterTutorial(json => { }), "wait 6", "show", "quit");
        Assert.Contains("NativeAlert/Message text=\"Please update the game to version 14700\"", b.Output);
        Assert.Contains("SyncManager.OnSyncFinished result=Failed", b.Log);
    }

    // The merge of a conflict by key suffix: _acc adds both sides' gains since the last sync (or the default),
    // _lst unions, _sel keeps the local value, _min the least, any other the most; keys of one side are kept.
    // The merged record is written over the remote one (its sync count, modified).
    [Fact]
    public void ConflictResolverMergesEachKeyByItsSuffix()
    {
        var local = new JObject
        {
            ["MoneyManager.coins_acc"] = 70, ["Missions.Wins.1_acc"] = 2, ["Missions.IsUnlocked_lst"] = "1,102",
            ["Shop.activeShopBundle_sel"] = "Starter", ["best_min"] = 5, ["Missions.Stars.1"] = 2, ["flag"] = false, ["localOnly"] = 1,
            ["Stats.distance_acc"] = 10
        };
        var remote = new JObject
        {
            ["MoneyManager.coins_acc"] = 100, ["Missions.Wins.1_acc"] = 3, ["Missions.IsUnlocked_lst"] = "102,103",
            ["Shop.activeShopBundle_sel"] = "None", ["best_min"] = 3, ["Missions.Stars.1"] = 3, ["flag"] = true, ["remoteOnly"] = 2,
            ["Stats.distance_acc"] = 12.5
        };
        // Each side's _acc gain is counted from these values: coins (70 - 60) + (100 - 60) added
        // to 60 give 110; wins 0 + 2 + 3 give 5.
        var resolver = new ConflictResolver(new JObject { ["MoneyManager.coins_acc"] = 60, ["Stats.distance_acc"] = 8 }, new JObject { ["Missions.Wins.1_acc"] = 0 });
        // The remote record (sync count 7) comes first, the local one (5, modified) second; the
        // merged record takes the remote count and is marked modified.
        var conflict = new SyncConflict(new Record("json", remote.ToString(), 7, DateTime.UtcNow, false), new Record("json", local.ToString(), 5, DateTime.UtcNow, true));

        Record resolved = resolver.ResolveConflict(conflict);
        JObject merged = JObject.Parse(resolved.Value);
        Assert.Equal(110, (int)merged["MoneyManager.coins_acc"]);
        Assert.Equal(5, (int)merged["Missions.Wins.1_acc"]);
        // The union keeps the local order, then adds the remote entries not already present.
        Assert.Equal("1,102,103", (string)merged["Missions.IsUnlocked_lst"]);
        Assert.Equal("Starter", (string)merged["Shop.activeShopBundle_sel"]);
        // _min takes 3 of 5 and 3; the unsuffixed keys take the most: 3 stars of 2 and 3, true
        // over false.
        Assert.Equal(3, (int)merged["best_min"]);
        Assert.Equal(3, (int)merged["Missions.Stars.1"]);
        Assert.True((bool)merged["flag"]);
        Assert.Equal(1, (int)merged["localOnly"]);
        Assert.Equal(2, (int)merged["remoteOnly"]);
        Assert.Equal(12.5, (double)merged["Stats.distance_acc"]); // an integer here and a decimal there: the remote value stays
        Assert.Equal(7, resolved.SyncCount);
        Assert.True(resolved.IsModified);

        // Another record: the later change wins.
        var older = new Record("other", "old", 4, new DateTime(2024, 1, 1), true);
        var newer = new Record("other", "new", 4, new DateTime(2024, 1, 2), false);
        Assert.Equal("new", resolver.ResolveConflict(new SyncConflict(newer, older)).Value);
        // The argument order is swapped to show that the later change wins on either side.
        Assert.Equal("new", resolver.ResolveConflict(new SyncConflict(older, newer)).Value);
    }
}
