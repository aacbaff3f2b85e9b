// Stand-in for Unity's Debug: log lines go to standard error.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Console.Error.WriteLine(WithoutEngineFrames(exception.ToString()));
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

        /// <summary>
        /// The context is ignored here. Unity attaches it to the console entry, so selecting the
        /// entry highlights that object.
        /// </summary>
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
            Console.Error.WriteLine(prefix + text);
        }
    }
}
