/*
 * Routes log text from managed code and from the native library to three replaceable callbacks,
 * which default to Unity's Debug.Log, Debug.LogWarning and Debug.LogError. Managed messages go
 * through the static Log* methods into the single Instance. It filters them by m_logLevel, joins
 * the parts, adds a level prefix and picks a callback. Native messages arrive through
 * InvokeLogCallbackWithTorritroMessage once InitNativeHook has registered it, and they skip the
 * managed filter. Init must run before any Log* call, because those methods call through Instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DrareRix.DataStructures;
using UnityEngine;

namespace DrareRix.Internal
{
    internal class TorritroLogManager
    {
        public const string LOG_PREFIX_INFO = "DrareRix: ";
        public const string LOG_PREFIX_WARNING = "<color=\"#FFFF00\">DrareRix: </color>";
        public const string LOG_PREFIX_ERROR = "<color=\"#FF0000\">DrareRix: </color>";

        /// <summary>
        /// These are static, so SetLogCallback on the instance also changes where native messages
        /// go.
        /// </summary>
        private static Action<string> m_logInfoCallback           = new Action<string>(Debug.Log);
        private static Action<string> m_logWarningCallback        = new Action<string>(Debug.LogWarning);
        private static Action<string> m_logErrorCallback          = new Action<string>(Debug.LogError);

        private StringBuilder m_concatenateStringBuilder = new StringBuilder();
        private StringBuilder m_logBuilder = new StringBuilder(200);
        /// <summary>
        /// Set by the static constructor through InjectImplementation and used for every native log
        /// setting and for registering the native hook.
        /// </summary>
        private static ITorritroLogWrapper m_logWrapper;

        public static TorritroLogManager Instance { get; private set; }

        private TorritroLogLevel m_logLevel;
        private StringBuilderPool m_stringBuilderPool;

        public static void Init()
        {
            // Repeated calls keep the first instance and its settings.
            if (Instance != null)
            {
                return;
            }

            Instance = new TorritroLogManager();
        }

        public static TorritroResult InitNativeHook()
        {
            return TorritroInit.SetLoggingCallback(m_logWrapper, InvokeLogCallbackWithTorritroMessage);
        }

        static TorritroLogManager()
        {
            var torritroCoreInterface = TorritroUnityHelpers.TryGetTorritroCoreInterface();
            var torritroLogWrapper = torritroCoreInterface.GetTorritroLogWrapper();
            InjectImplementation(torritroLogWrapper);
        }

        ~TorritroLogManager()
        {
            // Only the current instance clears the shared state; finalizing any other instance
            // leaves it alone.
            if (Instance != this)
            {
                return;
            }

            Instance = null;
            m_logInfoCallback = null;
            m_logWarningCallback = null;
            m_logErrorCallback = null;
        }

        //log level
        public TorritroResult SetLogLevel(TorritroLogLevel logLevel, TorritroLogCategory category)
        {
            // One managed level covers all categories, while the native side gets the level for
            // the given category only; the last call sets the managed filter.
            m_logLevel = logLevel;
            // Logged after the level is stored, so the new level filters this message.
            LogInfo($"SetLogLevel to category: '{category}' with level '{logLevel}'");
            return TorritroInit.SetLogLevel(m_logWrapper, category, logLevel);
        }

        //set logfile support - off be default
        public TorritroResult SetLogToFile(bool logToFile, string logDirectory = null)
        {
            // The directory is logged even when it is null or when file logging is being turned
            // off.
            LogInfo("Set log output to: " + logDirectory);
            return TorritroInit.SetLoggingFile(m_logWrapper, logToFile, logDirectory);
        }

        //callback support to extend beyond unity
        public TorritroResult SetLogCallback(Action<string> infoCallback, Action<string> warningCallback,
            Action<string> errorCallback)
        {

            // Replaces the shared static callbacks, which the native hook also uses.
            m_logInfoCallback = infoCallback;
            m_logWarningCallback = warningCallback;
            m_logErrorCallback = errorCallback;

            //SetupIOSSystems
            TorritroUnityManager.TorritroInterfaceFactory.GetIOSSystems().SetLoggerCallbacks(m_logInfoCallback, m_logWarningCallback, m_logErrorCallback);

            return TorritroResult.Success;
        }

        public static void LogFatal(params string[] msgs)
        {
            Instance.WriteLog(TorritroLogLevel.Fatal, msgs);
        }

        public static void LogError(params string[] msgs)
        {
            Instance.WriteLog(TorritroLogLevel.Error, msgs);
        }

        public static void LogWarning(params string[] msgs)
        {
            Instance.WriteLog(TorritroLogLevel.Warning, msgs);
        }

        public static void LogInfo(params string[] msgs)
        {
            Instance.WriteLog(TorritroLogLevel.Log, msgs);
        }

        public static void LogVerbose(params string[] msgs)
        {
            Instance.WriteLog(TorritroLogLevel.Verbose, msgs);
        }

        public static void LogVeryVerbose(params string[] msgs)
        {
            Instance.WriteLog(TorritroLogLevel.VeryVerbose, msgs);
        }

        internal static void InjectImplementation(ITorritroLogWrapper torritroLogWrapper)
        {
            m_logWrapper = torritroLogWrapper;
        }

        [AOT.MonoPInvokeCallback(typeof(TorritroLogCallback))]
        private static void InvokeLogCallbackWithTorritroMessage(ref TorritroLogMessage msg)
        {
            // The timestamp is decoded as ANSI and the message as UTF-8.
            string timestamp = Marshal.PtrToStringAnsi(msg.timestamp);
            string message = SafePtrToUtf8String(msg.message);

            var fullMessage = $"{timestamp}:{msg.category}:{msg.level} {message}";
            // Levels at or above Log go to the info callback, levels at or below Error to the
            // error callback, and levels in between to the warning callback; m_logLevel is not
            // applied here.
            if (msg.level >= DrareRix.TorritroLogLevel.Log)
            {
                m_logInfoCallback.Invoke(fullMessage);
            }
            else if (msg.level <= DrareRix.TorritroLogLevel.Error)
            {
                m_logErrorCallback.Invoke(fullMessage);
            }
            else
            {
                m_logWarningCallback.Invoke(fullMessage);
            }
        }

        private static unsafe string SafePtrToUtf8String(IntPtr ptrToMsg)
        {
            string msg = string.Empty;
            if (ptrToMsg == IntPtr.Zero)
            {
                return msg;
            }

            int length = 0;

            byte* bytes = (byte*)ptrToMsg.ToPointer();// get pointer ze

            // The text must end with a zero byte. The length counts bytes rather than characters,
            // which is what Encoding.UTF8.GetString expects.
            while (bytes[length] != 0)
            {
                length++; //find length ze
            }

            msg = Encoding.UTF8.GetString(bytes, length); //convert to string ze

            return msg;
        }

        private StringBuilder GetStringBuilderForLogging()
        {
            if (m_stringBuilderPool == null)
            {
                m_stringBuilderPool = new StringBuilderPool(10, 500);
            }
            m_stringBuilderPool.GetNextItem(out StringBuilder stringBuilder);

            return stringBuilder;
        }
        private void WriteLog(TorritroLogLevel level, params string[] msgs)
        {
            if (IsLogLevelOn(level))
            {
                // Each part gets a leading space, so LogInfo("a", "b") yields " a b", and
                // "DrareRix:  a b" with the prefix.
                m_concatenateStringBuilder.Clear();
                for (int i = 0; i < msgs.Length; i++)
                {
                    m_concatenateStringBuilder.Append(" ");
                    m_concatenateStringBuilder.Append(msgs[i]);
                }

                string msgFinal = GetPrefix(level);
                string msg = m_concatenateStringBuilder.ToString();
                m_logBuilder.Length = 0; //clear but keep reserved mem
                m_logBuilder.Append(msgFinal + msg);
                ReportLogMessage(m_logBuilder.ToString(), level);
            }
        }

        private static string GetPrefix(TorritroLogLevel logLevel)
        {
            // Levels at or above Log get the plain prefix, Warning gets the yellow one, and every
            // other level gets the red one.
            if (logLevel >= DrareRix.TorritroLogLevel.Log)
            {
                return LOG_PREFIX_INFO;
            }

            if (logLevel == DrareRix.TorritroLogLevel.Warning)
            {
                return LOG_PREFIX_WARNING;
            }

            return LOG_PREFIX_ERROR;
        }

        private bool IsLogLevelOn(TorritroLogLevel level)
        {
            // A message passes when its level is at or below m_logLevel; with Warning configured,
            // Error passes and Log does not. Until SetLogLevel runs, m_logLevel holds the enum's
            // default value.
            return level <= m_logLevel;
        }

        private void ReportLogMessage(string msg, TorritroLogLevel level)
        {
            // Uses the same split as GetPrefix, so the prefix colour and the chosen callback
            // always agree.
            if (level >= DrareRix.TorritroLogLevel.Log)
            {
                m_logInfoCallback.Invoke(msg);
            }
            else if (level == DrareRix.TorritroLogLevel.Warning)
            {
                m_logWarningCallback.Invoke(msg);
            }
            else
            {
                m_logErrorCallback.Invoke(msg);
            }
        }
    }
}
