// Stand-ins for the outside servers the game talks to: starts each on loopback, on the port its setting names.
using System;
using System.Threading;

public static class ServersProgram
{
    public static string Host = Setting("GAME_SERVERS_HOST", "127.0.0.1");

    public static string Setting(string name, string fallback)
    {
        return Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    public static int Port(string name, int fallback)
    {
        return int.Parse(Setting(name, fallback.ToString()));
    }

    public static int Main(string[] args)
    {
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

        try
        {
            TimeServer.Start(Port("GAME_NTP_PORT", 12123));
            WebConfigServer.Start(Port("GAME_WEBCONFIG_PORT", 18181));
            ABTestServer.Start(Port("GAME_ABTEST_PORT", 18182));
            WeeklyEventsServer.Start(Port("GAME_WEEKLY_EVENTS_PORT", 18183));
            ValidationServer.Start(Port("GAME_IAP_PORT", 18184));
            LogUploadServer.Start(Port("GAME_LOG_UPLOAD_PORT", 18185));
        }
        catch (Exception e) when (e is System.Net.Sockets.SocketException || e is System.Net.HttpListenerException)
        {
            Console.WriteLine("cannot listen: " + e.Message + " (is another copy running? the GAME_*_PORT settings move them)");
            return 1;
        }
        Console.WriteLine("servers ready");
        stop.Wait();
        return 0;
    }
}
