/*
 * Forwards init, tick, notification, command, shutdown and logging settings from managed code to
 * the injected native wrappers. Along the way it packs parameters, logs, and wraps exceptions.
 * Initialize and Shutdown catch any exception from the native call, log it with the [INIT_WRPR]
 * prefix and throw a new one. DllNotFoundException stays separate from every other exception type.
 * Initialize also installs TorritroLogManager's native log hook once initialization returns.
 */
using System;
using DrareRix.Internal;

namespace DrareRix.Internal
{
    internal static class TorritroInit
    {
        private const string LOG_PREFIX = "[INIT_WRPR]";

        public static TorritroResult SetLoggingCallback(ITorritroLogWrapper torritroLogWrapper, TorritroLogCallback callback)
        {
            return torritroLogWrapper.SetLogCallback(callback);
        }

        internal static TorritroResult SetLoggingFile(ITorritroLogWrapper m_logWrapper, bool logToFile, string logDirectory)
        {
            // enable is sent as an int, 1 to turn file logging on and 0 to turn it off; the
            // directory is passed even when disabling.
            TorritroSetLoggingToFileParams parms = new TorritroSetLoggingToFileParams()
            {
                apiVersion = 0,
                enable = logToFile ? 1 : 0,
                directory = logDirectory
            };

            return m_logWrapper.SetLoggingFile(ref parms);
        }

        internal static TorritroResult SetLogLevel(ITorritroLogWrapper m_logWrapper, TorritroLogCategory category, TorritroLogLevel logLevel)
        {
            return m_logWrapper.SetLogLevel(category, logLevel);
        }

        internal static TorritroResult Initialize(ITorritroInitWrapper initWrapper, TorritroInitializeParams initializeParams)
        {
            // Both start as Unknown, so the finally log has a value even when a call throws before
            // assignment.
            TorritroResult InitResult = TorritroResult.Unknown;
            TorritroResult logInitResult = TorritroResult.Unknown;

            try
            {
                InitResult = initWrapper.TorritroInitialize(ref initializeParams);
                // The native log hook is installed only after TorritroInitialize returns. If
                // initialization throws, the hook is never set and logInitResult stays Unknown in
                // the finally log.
                logInitResult = TorritroLogManager.InitNativeHook();
            }
            catch (DllNotFoundException e)
            {
                TorritroLogManager.LogError(string.Format("{0} {1} was not found! {2}", LOG_PREFIX, TorritroManager.CoreDllName, e));
                // A missing native library is thrown again as DllNotFoundException so callers can
                // still catch that type; the message embeds the original exception text.
                throw new DllNotFoundException(string.Format("{0} {1} was not found! {2}", LOG_PREFIX, TorritroManager.CoreDllName, e));
            }
            catch (Exception e)
            {
                TorritroLogManager.LogError(string.Format("{0} {1}", LOG_PREFIX, e));
                // Any other exception becomes a plain Exception, so callers lose its original
                // type, but the message keeps its text.
                throw new Exception(string.Format("{0} {1}", LOG_PREFIX, e));
            }
            finally
            {
                // Runs on success and on failure, before any exception leaves the method.
                TorritroLogManager.LogInfo(string.Format("{0} logInitResult = {1}", LOG_PREFIX, logInitResult));
            }
 
            // The init result is returned as is; a failing log hook shows up only in the log line
            // above.
            return InitResult;
        }

        internal static void Tick(ITorritroInitWrapper initWrapper)
        {
            initWrapper.TorritroTick();
        }

        public unsafe static void RemoveNotifications(ITorritroInitWrapper initWrapper, ulong* notificationsIds, int bufferSize)
        {
            // Reads bufferSize ids through the pointer, so the caller must supply at least that
            // many; a size of zero or less removes nothing.
            for (int i = 0; i < bufferSize; i++)
            {
                initWrapper.RemoveNotification(notificationsIds[i]);
            }
        }


        internal static void TorritroCommand(ITorritroInitWrapper initWrapper, string command, string value)
        {
            initWrapper.TorritroCommand(command, value);
        }

        internal static TorritroResult Shutdown(ITorritroInitWrapper initWrapper)
        {
            // Unlike Initialize, this method has no finally log.
            TorritroResult shutdownResult = TorritroResult.Unknown;

            TorritroLogManager.LogVerbose("[INIT_WRPR] Calling TorritroShutdown!");

            try
            {
                shutdownResult = initWrapper.TorritroShutdown();
            }
            catch (DllNotFoundException e)
            {
                TorritroLogManager.LogError(string.Format("{0} {1} was not found! {2}", LOG_PREFIX, TorritroManager.CoreDllName, e));
                throw new DllNotFoundException(string.Format("{0} {1} was not found! {2}", LOG_PREFIX, TorritroManager.CoreDllName, e));
            }
            catch (Exception e)
            {
                TorritroLogManager.LogError(string.Format("{0} {1}", LOG_PREFIX, e));
                throw new Exception(string.Format("{0} {1}", LOG_PREFIX, e));
            }

            return shutdownResult;
        }
    }
}
