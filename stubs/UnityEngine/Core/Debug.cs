// Stand-in for UnityEngine.Debug and LogType (Unity engine): logs print to the console (Engine.LogWriter) and
// raise Application.logMessageReceived; drawing calls are no-ops.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert = 1, which is missing here.
    /// </summary>
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild { get { return Engine.DebugBuild; } }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Engine.Log(prefix + text);
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, message, ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
        public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
        /// <summary>
        /// The context is dropped, whereas Unity links the message to that object in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception)
        {
            string at = exception.StackTrace ?? "";
            int nl = at.IndexOf('\n');
            string first = (nl < 0 ? at : at.Substring(0, nl)).Trim();
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + (first.Length > 0 ? " (" + first + ")" : ""), at);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
    }
}
