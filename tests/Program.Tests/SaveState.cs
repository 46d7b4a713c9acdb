using System;
using System.IO;
using Crypt;
using Newtonsoft.Json.Linq;

// A prepared save state for jobs the game gives no quicker way to reach: the player's profile (the local Cognito
// dataset's "json" record, which the game reads at start) copied from a saved state and changed.
public static class SaveState
{
    // A new player's data folder whose profile already holds these items (the rest are the game's defaults).
    public static string NewPlayer(JObject profile)
    {
        string data = GameRun.NewDataDir();
        // The profile is stored as compact JSON encrypted with SyncManager.CognitoXorKey, the same
        // way Edit writes it back.
        JObject record = new JObject { ["Key"] = "json", ["Value"] = CryptUtils.EncryptString(profile.ToString(Newtonsoft.Json.Formatting.None), SyncManager.CognitoXorKey),
            ["SyncCount"] = 0, ["IsModified"] = true };
        JObject db = new JObject { ["Datasets"] = new JArray(new JObject { ["IdentityId"] = "unknown", ["DatasetName"] = "prilevio", ["Records"] = new JArray(record) }) };
        File.WriteAllText(Path.Combine(data, "aws_cognito_sync.db"), db.ToString());
        return data;
    }

    // A data folder right after the tutorial mission (Data/AfterTutorial: 2 stars, 60 coins), its profile changed by edit.
    // The shop's first bundle (the starter pack, 24 hours) starts now, as it did when the state was saved, whatever the day.
    public static string AfterTutorial(Action<JObject> edit)
    {
        string data = GameRun.NewDataDir();
        foreach (string file in Directory.GetFiles(Path.Combine(GameRun.Root, "tests/Program.Tests/Data/AfterTutorial")))
            File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        Edit(data, profile =>
        {
            // The bundle's start and expected end are set to now and now plus one day.
            profile["Shop.lastShopBundleStart"] = DateTime.UtcNow.ToBinary();
            profile["Shop.lastShopBundleExpectEnd"] = DateTime.UtcNow.AddDays(1).ToBinary();
            // edit runs last, so a test can override the shop dates as well.
            edit(profile);
        });
        return data;
    }

    // A player past the battle lessons whose current location is set, its first mission (in the middle of the map) won with
    // three stars, so that the missions next to it can be played; the profile then changed by edit.
    public static string InLocation(int set, Action<JObject> edit)
    {
        // The first mission's id is the set number followed by "01", so set 2 gives "201".
        string first = set + "01";
        return AfterTutorial(save =>
        {
            save["TutorialStorage.passedTutorials"] = "TutorialStep1,TutorialBarrel,TutorialMorale,TutorialNoise,TutorialFinalBar,TutorialMinigun,TutorialEliteUnit";
            save["SetManager.ActiveSet"] = set;
            save["Missions.Stars." + first] = 3;
            save["Missions.Wins." + first + "_acc"] = 1;
            save["TilesStorage.Set" + set + ".TappedTiles"] = "1,1," + first;
            edit(save);
        });
    }

    /// <summary>
    /// This decrypts, edits and re-encrypts the "json" record of every dataset. If no record
    /// matches, the file is written back with its data unchanged.
    /// </summary>
    public static void Edit(string data, Action<JObject> edit)
    {
        string path = Path.Combine(data, "aws_cognito_sync.db");
        JObject db = JObject.Parse(File.ReadAllText(path));
        foreach (JObject record in db.SelectTokens("Datasets[*].Records[?(@.Key == 'json')]"))
        {
            JObject profile = JObject.Parse(CryptUtils.DecryptString((string)record["Value"], SyncManager.CognitoXorKey));
            edit(profile);
            record["Value"] = CryptUtils.EncryptString(profile.ToString(Newtonsoft.Json.Formatting.None), SyncManager.CognitoXorKey);
        }
        File.WriteAllText(path, db.ToString());
    }
}
