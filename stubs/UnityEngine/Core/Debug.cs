// Stand-in for UnityEngine.Debug and UnityEngine.LogType (Unity engine): log lines to standard error with their level.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        /// <summary>
        /// The context argument is ignored in this stub; in Unity it names the object the console
        /// highlights for this entry.
        /// </summary>
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, Format(format, args)); }

        public static void LogException(Exception exception)
        {
            // The frames of the game's code; the engine's reflection calls below them are left out.
            System.Text.StringBuilder trace = new System.Text.StringBuilder();
            foreach (string line in (exception.StackTrace ?? "").Split('\n'))
            {
                if (line.Contains("System.Reflection.") || line.Contains("InvokeStub_")) break;
                trace.Append(line.TrimEnd('\r')).Append('\n');
            }
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, trace.ToString().TrimEnd('\n'));
        }

        private static string Format(string format, object[] args)
        {
            // In this stub a malformed format string logs the format text unchanged, where Unity's
            // format methods throw the FormatException.
            try { return string.Format(format, args); }
            catch (FormatException) { return format; }
        }

        private static void Write(LogType type, object message)
        {
            Write(type, message == null ? "Null" : message.ToString(), Application.HasLogHandlers && type != LogType.Log ? Environment.StackTrace : "");
        }

        private static readonly object writeLock = new object();

        internal static void Write(LogType type, string text, string stackTrace)
        {
            lock (writeLock)
            {
                Console.Error.WriteLine("[" + type + "] " + text);
                if (type == LogType.Exception && stackTrace.Length > 0) Console.Error.WriteLine(stackTrace);
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
