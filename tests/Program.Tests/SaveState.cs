using System;
using System.IO;
using Crypt;
using Newtonsoft.Json.Linq;

// A prepared save state for jobs the game gives no quicker way to reach: the player's profile (the local Cognito
// dataset's "json" record, which the game reads at start) copied from a saved state and changed.
public static class SaveState
{
    // A new data folder with the files of /work/state-after-tutorial-like folder `from`, its profile changed by `edit`.
    public static string CopyAndEdit(string from, Action<JObject> edit)
    {
        string data = GameRun.NewDataDir();
        foreach (string file in Directory.GetFiles(from))
            if (Path.GetFileName(file) != "commands.txt" && Path.GetFileName(file) != "servers.log")
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        Edit(data, edit);
        return data;
    }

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
