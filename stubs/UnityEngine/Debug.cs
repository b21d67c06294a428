// Stand-in for UnityEngine.Debug (Unity engine): lines go to Host.Log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Host.Log?.Invoke(message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is dropped, and warnings and errors become text prefixes on one log
        /// stream; Unity keeps context and log type apart.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Log("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => LogError($"{exception.GetType().Name}: {exception.Message}\n{exception.StackTrace}");
    }
}
