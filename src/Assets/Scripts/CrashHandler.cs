/*
 * Saves the first exception of a run, whether unhandled or logged through Unity, to a file in the
 * persistent data path and shows a native alert about it. Init subscribes the handlers. On a later
 * launch, OnSplashSceneLoaded shows the saved message and calls onSuccess only once the user picks
 * Continue; it calls onSuccess at once when no file exists or Game.IsAppStore is set.
 */
using UnityEngine;
using System.IO;
using System;

public class CrashHandler
{
    private const string ExceptionFilename = "LastLaunchException.txt";

    private static CrashHandler instance = new CrashHandler();
    private bool isInited;
    private string persistentDataPath;
    private string exceptionFilePath;



    private CrashHandler()
    {
        persistentDataPath = Application.persistentDataPath;
    }

    public static CrashHandler Instance { get { return instance; } }
    private string ExceptionFilePath
    {
        // The path is built on first use and cached in the field.
        get { return exceptionFilePath ?? (exceptionFilePath = Path.Combine(persistentDataPath, ExceptionFilename)); }
    }



    public void Init()
    {
        // Without this guard a second call would subscribe twice, so each exception would be
        // written and alerted twice.
        if (isInited)
            return;
        isInited = true;

        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        Application.logMessageReceived += OnHandleLogCallback;
    }

    public void OnSplashSceneLoaded(Action onSuccess)
    {
        if (Game.IsAppStore)
        {
            onSuccess();
            return;
        }

        if (!File.Exists(ExceptionFilePath))
        {
            onSuccess();
            return;
        }

        Debug.Log("Found last launch exception file " + ExceptionFilePath);
        var exceptionMessage = File.ReadAllText(ExceptionFilePath);
        MainThreadQueue.Init();
        NativeAlert.Instance.OKClicked += () =>
        {
            // The file is deleted only on Continue, so choosing Exit leaves it and the alert
            // appears again on the next launch.
            File.Delete(ExceptionFilePath);
            onSuccess();
        };
        NativeAlert.Instance.CancelClicked += () =>
        {
            Game.Quit();
        };
        NativeAlert.Instance.Show("Last launch exception: " + exceptionMessage, "Continue", "Exit", false);
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        HandleException(e.ExceptionObject.ToString());
    }

    private void OnHandleLogCallback(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
            HandleException(type + " " + logString + System.Environment.NewLine + stackTrace);
    }

    private void HandleException(string message)
    {
        // Only the first exception per run is handled, so an exception thrown while handling is
        // ignored too.
        if (Game.Instance.IsCrashed)
            return;
        Game.Instance.IsCrashed = true;
        // FileMode.Create replaces any earlier file, so only the latest crash message is kept.
        using (var file = new FileStream(ExceptionFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
        using (var writer = new StreamWriter(file))
            writer.Write(message);

        var errorMessage = "GAME CRASHED:" + System.Environment.NewLine + message;

        Plugins.IOSLogger.Log(errorMessage);

        NativeAlert.Instance.OKClicked += () =>
        {
            if (!Application.isEditor)
                Game.Quit();
        };
        // In the editor the single button continues instead of quitting.
        NativeAlert.Instance.Show(errorMessage, Application.isEditor ? "Continue" : "Exit", null, false);

    }
}
