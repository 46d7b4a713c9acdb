/*
 * Collects Unity log messages from any thread into rotating numbered log files, writing them on a
 * dedicated worker thread. On request it zips the files and posts the archive to an upload
 * endpoint. The log callback only queues formatted text and signals waitHandle. The worker drains
 * that queue into the open file, runs any pending upload and exits once disposed. Uploads hop to
 * the main thread to run a coroutine, and the worker blocks on waitHandleWWW until that coroutine
 * reports back. Init must run before Upload or Dispose do anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;

public class LogCollector : IDisposable
{
    public enum UploadResult
    {
        Success,
        Error,
        NoFiles
    }

    private static LogCollector instance = new LogCollector();
    /// <summary>
    /// Read from an environment variable, with a fixed endpoint used when the variable is unset.
    /// </summary>
    private static readonly string Url = Environment.GetEnvironmentVariable("GAME_LOG_UPLOAD_URL") ?? "http://internal.torralio.example/upload_log_file";
    private const string LogDirName = "daqlogs";
    private const string LogFileFormat = "log{0}.log";
    private const string ZipFilename = "logs.zip";
    private const int MaxCounter = 3;
    private Thread workerThread;
    private string logDir;
    private string zipFilePath;
    private bool isLogging;
    private volatile bool needUpload;
    private Action<string> onUploadComplete;
    private string persistentDataPath;
    private StreamWriter fileWriter;
    private volatile bool disposed;
    private object messagesLock = new object();
    private Queue<string> messagesQueue = new Queue<string>();
    /// <summary>
    /// Signalled by new messages, by upload requests and by Dispose. As an auto-reset event,
    /// several signals before the worker waits collapse into one wake-up, which loses nothing
    /// because the worker drains the whole queue each time.
    /// </summary>
    private AutoResetEvent waitHandle = new AutoResetEvent(false);
    /// <summary>
    /// Released when the main-thread upload finishes, or by Dispose so that a worker waiting on an
    /// upload can exit.
    /// </summary>
    private AutoResetEvent waitHandleWWW = new AutoResetEvent(false);

    private LogCollector()
    {
    }

    public static LogCollector Instance
    {
        get
        {
            return instance;
        }
    }

    private string LogDirPath
    {
        get
        {
            return logDir ?? (logDir = Path.Combine(persistentDataPath, LogDirName));
        }
    }

    private string ZipFilePath
    {
        get
        {
            return zipFilePath ?? (zipFilePath = Path.Combine(LogDirPath, ZipFilename));
        }
    }

    public void Init()
    {
        if (Game.IsAppStore || isLogging)
            return;

        isLogging = true;

        persistentDataPath = Application.persistentDataPath;
        if (!Directory.Exists(LogDirPath))
            Directory.CreateDirectory(LogDirPath);

        workerThread = new Thread(WorkerFunc);
        workerThread.IsBackground = false;
        workerThread.Start();

        Application.logMessageReceivedThreaded += OnLogMessageReceived;

        Debug.Log("LogCollector.Init");
    }

    public void Dispose()
    {
        if (disposed || !isLogging)
            return;

        Debug.Log("LogCollector.Dispose...");

        disposed = true;

        // Both events are set so the worker wakes whether it is idle or blocked on an upload. Join
        // then waits until the worker has closed the file.
        waitHandle.Set();
        waitHandleWWW.Set();

        workerThread.Join();

        Debug.Log("LogCollector.Dispose done");
    }

    public void Upload(Action<string> onComplete)
    {
        // When Init never ran or returned early, the callback is told at once instead of the
        // request being queued.
        if (!isLogging)
        {
            onComplete("Error: not logging");
            return;
        }

        onUploadComplete = onComplete;
        needUpload = true;
        waitHandle.Set();
    }

    private string GetLogPath(int counter)
    {
        return Path.Combine(LogDirPath, string.Format(LogFileFormat, counter));
    }

    /// <summary>
    /// Returns the first missing index in the ring log0 to log3 and deletes the file after it, so a
    /// gap always sits just past the newest file. Example: with log0 and log1 present, log2 is
    /// returned and log3 deleted, and the next run returns log3 and deletes log0. If all four
    /// exist, log0 is deleted and reused and log1 is removed.
    /// </summary>
    private string GetNextLogFilePath()
    {
        int counter = 0;
        string logPath;
        while (true)
        {
            logPath = GetLogPath(counter);
            if (!File.Exists(logPath))
                break;

            ++counter;
            if (counter == MaxCounter + 1)
            {
                counter = 0;
                File.Delete(GetLogPath(0));
                break;
            }
        }

        String nextLogPath = GetLogPath((counter + 1) % (MaxCounter + 1));
        if (File.Exists(nextLogPath))
            File.Delete(nextLogPath);

        return logPath;
    }

    private void OnLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        string tstr = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff");
        string message =
            string.Format("{0} {1}{2}{3}{4}{5}", tstr, type == LogType.Log ? string.Empty : type + " ", logString,
                Environment.NewLine, stackTrace, Environment.NewLine);

        lock (messagesLock)
            messagesQueue.Enqueue(message);

        waitHandle.Set();
    }

    private void OpenFile()
    {
        if (fileWriter != null)
            return;

        FileStream fileStream = File.Open(GetNextLogFilePath(), FileMode.Append, FileAccess.Write, FileShare.Read);
        fileWriter = new StreamWriter(fileStream);
    }

    private void CloseFile()
    {
        if (fileWriter != null)
        {
            fileWriter.Dispose();
            fileWriter = null;
        }
    }

    private void WorkerFunc()
    {
        while (true)
        {
            // Each wake-up writes all queued messages, then handles a pending upload, then checks
            // for shutdown, so messages logged before Dispose still reach the file.
            waitHandle.WaitOne();

            if (messagesQueue.Count != 0)
            {
                OpenFile();

                lock (messagesLock)
                {
                    while (messagesQueue.Count != 0)
                    {
                        string message = messagesQueue.Dequeue();
                        fileWriter.Write(message);
                    }
                }
            }

            // needUpload is cleared before the upload runs, so a request arriving during it
            // triggers another pass. Exceptions are logged rather than ending the worker.
            if (needUpload && !disposed)
            {
                needUpload = false;

                try
                {
                    DoUpload();
                }
                catch (Exception e)
                {
                    Debug.LogError("DoUpload exception: " + e);
                }
            }

            if (disposed)
                break;
        }

        CloseFile();
    }

    private void DoUpload()
    {
        // The pattern is log*.log, so logs.zip in the same directory is never packed into its own
        // archive.
        string[] files = Directory.GetFiles(LogDirPath, string.Format(LogFileFormat, "*"));
        if (files.Length == 0)
        {
            AutoResetEvent evt = new AutoResetEvent(false);

            MainThreadQueue.Instance.BeginInvokeOnMainThread(() =>
            {
                if (onUploadComplete != null)
                {
                    onUploadComplete("Nothing to upload");
                    onUploadComplete = null;
                }

                evt.Set();
            });

            evt.WaitOne();

            return;
        }

        fileWriter.Flush();

        using (var zipStream = new FileStream(ZipFilePath, FileMode.Create, FileAccess.Write))
        {
            using (ZipOutputStream zipOutputStream = new ZipOutputStream(zipStream))
            {
                zipOutputStream.IsStreamOwner = true;
                zipOutputStream.SetLevel(3);

                foreach (var fileName in files)
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    string entryName = ZipEntry.CleanName(Path.GetFileName(fileName));
                    ZipEntry newEntry = new ZipEntry(entryName);
                    newEntry.DateTime = fileInfo.LastWriteTime;
                    newEntry.Size = fileInfo.Length;

                    zipOutputStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096];
                    using (FileStream fileInputStream =
                        new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        StreamUtils.Copy(fileInputStream, zipOutputStream, buffer);
                    }

                    zipOutputStream.CloseEntry();
                }

                zipOutputStream.Close();
            }
        }

        // The coroutine and web request are started from the main thread. The worker then waits on
        // waitHandleWWW until the coroutine's callback releases it.
        MainThreadQueue.Instance.BeginInvokeOnMainThread(() =>
        {
            // After Dispose no upload starts, and Dispose sets waitHandleWWW too, so the worker is
            // not left waiting.
            if (disposed)
                return;

            Game.Instance.StartCoroutine(CoUpload((message) =>
            {
                if (onUploadComplete != null)
                {
                    onUploadComplete(message);
                    onUploadComplete = null;
                }

                waitHandleWWW.Set();
            }));
        });

        waitHandleWWW.WaitOne();
    }

    private IEnumerator CoUpload(Action<string> onComplete)
    {
        string serverFilename = string.Format("{0:yyyy.MM.dd HH-mm-ss}.zip", DateTime.Now);
        string contentType = "application/zip";
        UnityWebRequest request = HttpUtils.PostFile(Url, ZipFilePath, "file", serverFilename, contentType);

        yield return request.Send();

        // A transport error or any status other than 200 counts as failure. For a non-200 status
        // the message is the code, for example "code 500".
        bool isError = request.isError || request.responseCode != 200;
        string error = request.responseCode == 200 ? request.error : "code " + request.responseCode;
        request.Dispose();

        // The worker is still blocked on waitHandleWWW here, so the file can be closed and the
        // whole log directory emptied. The next message then opens log0 in the fresh directory.
        if (!isError)
        {
            CloseFile();
            Directory.Delete(LogDirPath, true);
            Directory.CreateDirectory(LogDirPath);
        }

        if (isError)
            onComplete("Error: " + error);
        else
            onComplete("Success");
    }
}
