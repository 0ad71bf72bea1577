// Stand-in for the Unity engine (UnityEngine): Debug logging to standard error, LogType. Drawing calls and Break do nothing.
// Debug.onLog lets the engine core (Application.logMessageReceived) see each message.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        internal static Action<string, string, LogType> onLog;

        static void Write(LogType type, object message, string trace = null)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : type == LogType.Assert ? "Assertion failed: " : "";
            Console.Error.WriteLine(prefix + text + (type == LogType.Exception && trace != null ? "\n" + trace : ""));
            onLog?.Invoke(text, trace ?? (type == LogType.Log ? "" : Environment.StackTrace), type);
        }
        static void Exc(Exception e) => Write(LogType.Exception, e == null ? null : e.GetType().Name + ": " + e.Message, e?.StackTrace ?? "");

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// Every overload here that takes a context object ignores it. Unity uses it to tie the
        /// console entry to that object, so that selecting the entry highlights the object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Exc(exception);
        public static void LogException(Exception exception, Object context) => Exc(exception);

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message); }

        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
