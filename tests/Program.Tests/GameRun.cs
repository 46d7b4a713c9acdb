/*
 * Runs host/start under bash from the repository root with a command file written into the data
 * folder, and returns standard output as Output and standard error as Log. Runs never overlap,
 * since the assembly turns off test parallelization.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as a player would: host/start (the server stand-ins, then the host) with the player's commands.
public sealed class GameRun
{
    public string Output;
    public string Log;

    public static string Root
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Program.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    // A new player's data folder; runs that pass the same folder share the save.
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static GameRun Play(string dataDir, params string[] commands)
    {
        string file = Path.Combine(dataDir, "commands.txt");
        File.WriteAllLines(file, commands);
        ProcessStartInfo info = new ProcessStartInfo("bash", "host/start " + file)
        {
            WorkingDirectory = Root,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
        };
        info.Environment["UNITY_DATA_DIR"] = dataDir;
        info.Environment["UNITY_RANDOM_SEED"] = "1";
        info.Environment["GAME_SERVERS_LOG"] = Path.Combine(dataDir, "servers.log");
        using (Process p = Process.Start(info))
        {
            // Closing standard input gives the script end of input at once.
            p.StandardInput.Close();
            // Standard error drains asynchronously while standard output is read to the end, so
            // neither full pipe can stall the child.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return new GameRun { Output = output, Log = err.Result };
        }
    }
}
