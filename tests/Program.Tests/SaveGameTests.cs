using System;
using System.IO;
using System.Reflection;
using System.Text;
using Crypt;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json.Linq;
using SaveGame;
using Xunit;

public class SaveGameTests
{
    // Runs the action with the setting pointed at a new folder, then puts the setting back (runs started later inherit it).
    private static void WithFolder(string variable, Action<string> action)
    {
        string old = Environment.GetEnvironmentVariable(variable);
        string dir = GameRun.NewDataDir();
        Environment.SetEnvironmentVariable(variable, dir);
        try { action(dir); }
        finally { Environment.SetEnvironmentVariable(variable, old); }
    }

    // The saver writes gzip + XOR into persistentDataPath/14600.sav; the loader reads back every kind of item and subtree.
    [Fact]
    public void SaverAndLoaderRoundTripThroughTheCryptedSaveFile()
    {
        WithFolder("UNITY_DATA_DIR", dir =>
        {
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var saver = new SaveGameJsonSaver();
            saver.SaveItem("MoneyManager.coins_acc", 1234);
            saver.SaveItem("Settings.PlayerName", "Zed");
            saver.SaveItem("TimeManager.LocalDate", when);
            saver.SaveItem("f", 2.5f);
            saver.EnterSubtree("Missions", 0);
            saver.SaveItem("stars", 3);
            saver.LeaveSubtree();
            saver.SaveToStorage();

            byte[] file = File.ReadAllBytes(Path.Combine(dir, "14600.sav"));
            Assert.DoesNotContain("PlayerName", Encoding.UTF8.GetString(file));
            Assert.NotEqual(0x1f, file[0]); // not a plain gzip stream: XORed

            var loader = new SaveGameJsonLoader();
            Assert.True(loader.LoadFromStorage());
            Assert.Equal(1234, loader.LoadItem("MoneyManager.coins_acc", 0));
            Assert.Equal("Zed", loader.LoadItem("Settings.PlayerName", ""));
            Assert.Equal(when, loader.LoadItem("TimeManager.LocalDate", DateTime.MinValue));
            Assert.Equal(2.5f, loader.LoadItem("f", 0f));
            Assert.Equal(7, loader.LoadItem("missing", 7));
            loader.EnterSubtree("Missions", 0);
            Assert.Equal(3, loader.LoadItem("stars", 0));
            loader.LeaveSubtree();
            Assert.Equal(1234, loader.LoadItem("MoneyManager.coins_acc", 0));

            // An older save name is read only by a loader that names it; a first launch gets the defaults.
            File.Move(Path.Combine(dir, "14600.sav"), Path.Combine(dir, "14500.sav"));
            Assert.False(new SaveGameJsonLoader().LoadFromStorage());
            var older = new SaveGameJsonLoader(14500, "14500.sav");
            Assert.True(older.LoadFromStorage());
            Assert.Equal(1234, older.LoadItem("MoneyManager.coins_acc", 0));
            Assert.Equal(5, new SaveGameDefaultLoader().LoadItem("MoneyManager.coins_acc", 5));
        });
    }

    // The defaults collector passes the loaded value on and records each item's default (what the sync merge compares with).
    [Fact]
    public void DefaultsCollectorRecordsTheDefaultsAndPassesTheSavedValues()
    {
        var saved = SaveGameJsonLoader.FromJsonObject(new JObject { ["MoneyManager.coins_acc"] = 40 });
        var collector = new SaveGameDefaultsCollector(saved);
        Assert.Equal(40, collector.LoadItem("MoneyManager.coins_acc", 0));
        Assert.Equal("Player", collector.LoadItem("Settings.PlayerName", "Player"));
        Assert.Equal(0, (int)collector.Defaults["MoneyManager.coins_acc"]);
        Assert.Equal("Player", (string)collector.Defaults["Settings.PlayerName"]);
    }

    // Migration/packs is "userId,count" lines, gzipped and XORed; a listed player gets that many packs, anyone else none.
    [Fact]
    public void MigrationPacksListGivesTheListedPlayersCount()
    {
        WithFolder("UNITY_RESOURCES_DIR", dir =>
        {
            Directory.CreateDirectory(Path.Combine(dir, "Migration"));
            using (var file = File.Create(Path.Combine(dir, "Migration", "packs.bytes")))
            using (var crypt = new CryptStream(file, CryptMode.Crypt, Migration.PacksFileXorKey))
            using (var gzip = new GZipOutputStream(crypt) { IsStreamOwner = false })
            using (var text = new StreamWriter(gzip))
                text.Write("someone-else,5\nold-user-1,3\n");

            MethodInfo count = typeof(Migration).GetMethod("GetPacksCountToRefund", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(3, count.Invoke(Migration.Instance, new object[] { "old-user-1" }));
            Assert.Equal(0, count.Invoke(Migration.Instance, new object[] { "new-user" }));
        });
    }

    // A player of a version before 1.1.0 (the old Cognito cache holds its user id) gets the update menu with a gift pack;
    // claiming it adds the pack and keeps the old user id in the save, and the next start gives nothing again.
    [Fact]
    public void PlayerFromBefore110GetsTheUpdateMenuAndItsPack()
    {
        string data = GameRun.NewDataDir();
        File.WriteAllText(Path.Combine(data, "aws_cognito_cache.db"),
            "{\"Datasets\":[{\"IdentityId\":\"unknown\",\"DatasetName\":\"prilevio\",\"Records\":[{\"Key\":\"json\"," +
            "\"Value\":\"{\\\"SyncManager.userId\\\":\\\"old-user-1\\\"}\",\"SyncCount\":1,\"IsModified\":false}]}]}");
        GameRun run = GameRun.Play(data, "wait 3", "show", "click buttonOk", "wait 1", "quit");
        Assert.Contains("UserId old-user-1, will refund 1 packs", run.Log);
        Assert.Contains("NewUpdateMenu(Clone)/caption3 text=\"Here is a gift for you\"", run.Output);
        Assert.Contains("packs/textPacks text=\"1\"", run.Output);
        Assert.Contains("\"Shop.UnopenedAssistantPacks\":\"shop_box1 1\"", run.Log);
        Assert.Contains("\"SyncManager.userId\":\"old-user-1\"", run.Log);
        Assert.DoesNotContain("GAME CRASHED", run.Output);

        // Once: the next start neither shows the menu nor gives the pack again.
        GameRun next = GameRun.Play(data, "wait 3", "show", "quit");
        Assert.DoesNotContain("NewUpdateMenu", next.Output);
        Assert.Contains("\"Shop.UnopenedAssistantPacks\":\"shop_box1 1\"", next.Log);
    }

    // Without a 14600.sav the game opens the older save names in turn, and its next save is written as 14600.sav.
    [Fact]
    public void StartFallsBackToAnOlderSaveName()
    {
        string data = GameRun.NewDataDir();
        GameRun.Play(data, "wait 0.2", "quit");
        File.Move(Path.Combine(data, "14600.sav"), Path.Combine(data, "14400.sav"));
        GameRun run = GameRun.Play(data, "wait 0.2", "quit");
        Assert.Contains("crypted file 14500.sav not found", run.Log);
        Assert.Contains("opened crypted save file 14400.sav", run.Log);
        Assert.Contains("creating new file 14600.sav", run.Log);
    }
}
