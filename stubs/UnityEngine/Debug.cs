// Stand-in for Unity's Debug: log lines go to standard error.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>Debug.unityLogger: logEnabled = false silences Debug output; filterLogType keeps only
    /// messages at least that severe (Log lets everything through, Error keeps errors/exceptions).</summary>
    public sealed class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        internal bool Passes(LogType type)
        {
            if (!logEnabled) return false;
            int Rank(LogType t) => t switch { LogType.Log => 0, LogType.Warning => 1, LogType.Assert => 2, _ => 3 };
            return Rank(type) >= Rank(filterLogType);
        }
    }

    public static class Debug
    {
        static readonly Logger s_logger = new Logger();
        public static Logger unityLogger => s_logger;

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            string head = exception.GetType().Name + ": " + exception.Message;
            Emit(LogType.Exception, head, exception.StackTrace ?? "", WithoutEngineFrames(exception.ToString()));
        }

        /// <summary>Drops the reflection frames of the stand-in's message dispatch from a trace.</summary>
        static string WithoutEngineFrames(string trace)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var line in trace.Split('\n'))
            {
                var l = line.TrimStart();
                if (l.StartsWith("at System.Reflection.") || l.StartsWith("at InvokeStub_") ||
                    l.StartsWith("at UnityEngine.EngineLoop.") || l.StartsWith("at UnityEngine.CoroutineScheduler.")) continue;
                sb.Append(line.TrimEnd('\r')).Append('\n');
            }
            return sb.ToString().TrimEnd('\n');
        }

        static void Write(LogType type, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Error => "Error: ",
                LogType.Assert => "Assert: ",
                _ => ""
            };
            Emit(type, text, "", prefix + text);
        }

        static void Emit(LogType type, string condition, string stackTrace, string line)
        {
            if (s_logger.Passes(type)) Console.Error.WriteLine(line);
        }
    }
}
