// Stand-in for UnityEngine.Debug and LogType (Unity engine): logs print to the console (Engine.LogWriter) and
// raise Application.logMessageReceived; drawing calls are no-ops.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Engine.Log(prefix + message);
            Application.RaiseLog(message, stackTrace ?? "", type);
        }
        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message), null); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), Environment.StackTrace); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception)
        {
            string at = exception.StackTrace ?? "";
            int nl = at.IndexOf('\n');
            string first = (nl < 0 ? at : at.Substring(0, nl)).Trim();
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + (first.Length > 0 ? " (" + first + ")" : ""), at);
            if (Engine.Verbose) Engine.Log(exception.ToString());
        }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        static void LogAssertion(object message) { Write(LogType.Assert, Str(message), Environment.StackTrace); }

        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static int BreakCount;
        public static void Break() { BreakCount++; }
    }
}
