// Stand-in for UnityEngine.Application, RuntimePlatform and SystemLanguage (Unity engine): the player's settings, from environment variables.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static bool HasLogHandlers { get { return logMessageReceived != null || logMessageReceivedThreaded != null; } }

        [ThreadStatic] private static bool raising;

        // A handler that logs does not call the handlers again; one that throws does not reach the code that logged.
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (raising) return;
            raising = true;
            try
            {
                LogCallback threaded = logMessageReceivedThreaded;
                if (threaded != null) threaded(condition, stackTrace, type);
                LogCallback main = logMessageReceived;
                if (main != null) main(condition, stackTrace, type);
            }
            catch (Exception e) { Console.Error.WriteLine("[Exception] in a log handler: " + e); }
            finally { raising = false; }
        }

        private static string Setting(string variable, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        // UNITY_DATA_DIR: the folder of PlayerPrefs and the save files (default: a folder in the temp directory).
        public static string persistentDataPath
        {
            get
            {
                string dir = Setting("UNITY_DATA_DIR", Path.Combine(Path.GetTempPath(), "unity-data"));
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // UNITY_STREAMING_ASSETS: default "StreamingAssets" next to the assemblies.
        public static string streamingAssetsPath { get { return Setting("UNITY_STREAMING_ASSETS", Path.Combine(AppContext.BaseDirectory, "StreamingAssets")); } }

        // UNITY_APP_VERSION: the bundle version of the player settings.
        public static string version { get { return Setting("UNITY_APP_VERSION", "1.0.0"); } }

        public static string productName { get { return Setting("UNITY_PRODUCT_NAME", "Game"); } }

        // UNITY_PLATFORM: Android (default), IPhonePlayer or WindowsEditor.
        public static RuntimePlatform platform
        {
            get
            {
                RuntimePlatform p;
                return Enum.TryParse(Setting("UNITY_PLATFORM", "Android"), out p) ? p : RuntimePlatform.Android;
            }
        }

        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor; } }

        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

        public static bool isConsolePlatform { get { return false; } }

        public static bool isPlaying { get { return true; } }

        // UNITY_LANGUAGE: the device language (default English).
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage l;
                return Enum.TryParse(Setting("UNITY_LANGUAGE", "English"), out l) ? l : SystemLanguage.English;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public static void Quit() { Engine.RequestQuit(); }
    }
}
