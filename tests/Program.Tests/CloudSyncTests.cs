using System;
using System.Collections.Generic;
using System.IO;
using Amazon.CognitoSync.SyncManager;
using Crypt;
using Newtonsoft.Json.Linq;
using Xunit;

public class CloudSyncTests
{
    // An install right after the tutorial mission (2 stars, 60 coins; Data/AfterTutorial), whose synced progress
    // (the dataset record "json" in the local Cognito store) the change edits.
    private static string InstallAfterTutorial(Action<JObject> change)
    {
        string data = GameRun.NewDataDir();
        foreach (string file in Directory.GetFiles(Path.Combine(GameRun.Root, "tests/Program.Tests/Data/AfterTutorial")))
            File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        string store = Path.Combine(data, "aws_cognito_sync.db");
        JObject db = JObject.Parse(File.ReadAllText(store));
        JObject record = (JObject)db["Datasets"][0]["Records"][0];
        JObject json = JObject.Parse(CryptUtils.DecryptString((string)record["Value"], SyncManager.CognitoXorKey));
        change(json);
        record["Value"] = CryptUtils.EncryptString(json.ToString(), SyncManager.CognitoXorKey);
        File.WriteAllText(store, db.ToString());
        return data;
    }

    // Runs the game as the signed-in test player, with the Cognito stand-in's remote side in the shared folder.
    private static GameRun PlaySignedIn(string remote, string data, params string[] commands)
    {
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
        string first = InstallAfterTutorial(json => json["MoneyManager.coins_acc"] = 500);
        GameRun a = PlaySignedIn(remote, first, "wait 6", "show", "quit");
        Assert.Contains("signed in as test player test-player-1", a.Log);
        Assert.Contains("coinsBar/counter text=\"500\"", a.Output);
        Assert.Contains("SyncManager.OnSyncFinished result=SuccessNoReloadNeeded", a.Log);

        string second = InstallAfterTutorial(json => { });
        GameRun b = PlaySignedIn(remote, second, "wait 10", "show", "quit");
        Assert.Contains("AWSCognito.OnRemoteRecordsReceived remoteRecords.Count=1", b.Log);
        Assert.Contains("downloading because having low stars", b.Log);
        Assert.Contains("SyncManager.OnSyncFinished result=SuccessWithReloadNeeded", b.Log);
        Assert.Contains("coinsBar/counter text=\"500\"", b.Output);
        Assert.DoesNotContain("[Exception]", b.Log);
    }
}
