// Stand-in for the Unity engine: Debug, writing to the console (errors and exceptions to standard error).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(string prefix, object message, bool error)
        {
            string text = prefix + (message == null ? "Null" : message.ToString());
            if (error) Console.Error.WriteLine(text); else Console.Out.WriteLine(text);
        }

        public static void Log(object message) => Write("", message, false);
        /// <summary>
        /// The context argument is ignored in this stub, while Unity uses it to link the message to
        /// that object in the Console.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message, false);
        public static void LogWarning(object message) => Write("[Warning] ", message, false);
        public static void LogWarning(object message, Object context) => Write("[Warning] ", message, false);
        public static void LogError(object message) => Write("[Error] ", message, true);
        public static void LogError(object message, Object context) => Write("[Error] ", message, true);
        public static void LogException(Exception exception) => Write("[Exception] ", exception, true);
        public static void LogException(Exception exception, Object context) => Write("[Exception] ", exception, true);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args), false);
        public static void LogErrorFormat(string format, params object[] args) => Write("[Error] ", string.Format(format, args), true);
    }
}
