// Stand-in for UnityEngine.Debug (Unity engine, not available here): the Log* calls print one line each to Console.Out,
// warnings prefixed "Warning: ", errors "Error: ".
using System;

namespace UnityEngine
{
    public sealed class Debug
    {
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }

        /// <summary>Prints an exception as one error line: type, message and the innermost frame.</summary>
        public static void LogException(Exception exception)
        {
            string where = "";
            if (exception.StackTrace != null)
            {
                string first = exception.StackTrace.Split('\n')[0].Trim();
                if (first.Length > 0) where = " (" + first + ")";
            }
            Write("Error: ", exception.GetType().Name + ": " + exception.Message + where);
        }

        private static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}
