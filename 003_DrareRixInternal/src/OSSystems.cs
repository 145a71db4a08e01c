using System;
using UnityEngine;

namespace DrareRix.Internal
{
    /// <summary>
    /// Platform services for the running player. Logs go to the callbacks set by
    /// SetLoggerCallbacks, else to the engine log.
    /// </summary>
    internal class OSSystems : IOSSystems
    {
        /// <summary>
        /// Setting that overrides where the video service is found (absolute, or relative to the
        /// player's data folder); needed where the service is not shipped beside the player.
        /// </summary>
        internal const string VIDEO_SERVICE_PATH_SETTING = "DRARERIX_VIDEO_SERVICE_PATH";
        private const string DEFAULT_VIDEO_SERVICE_EXE = "DrareRix/VideoService/FendaRo.exe";

        private Action<string> m_log = Debug.Log;
        private Action<string> m_logWarning = Debug.LogWarning;
        private Action<string> m_logError = Debug.LogError;

        public void NativeOutputDebugString(string message) => Console.Error.WriteLine(message);

        public void Log(string message) => m_log(message);

        public void LogWarning(string message) => m_logWarning(message);

        public void LogError(string message) => m_logError(message);

        public void SetLoggerCallbacks(Action<string> log, Action<string> logWarning, Action<string> logError)
        {
            m_log = log ?? Debug.Log;
            m_logWarning = logWarning ?? Debug.LogWarning;
            m_logError = logError ?? Debug.LogError;
        }

        public string GetRuntimeVideoServiceExePath()
        {
            string path = Environment.GetEnvironmentVariable(VIDEO_SERVICE_PATH_SETTING);
            return string.IsNullOrEmpty(path) ? DEFAULT_VIDEO_SERVICE_EXE : path;
        }

        /// <summary>
        /// The player has no native window handle here, so there is nothing to raise.
        /// </summary>
        public void BringAppToFront(bool isSupportBringToFront)
        {
            TorritroLogManager.LogVerbose($"[OSSystems] BringAppToFront({isSupportBringToFront})");
        }

        public void Clear()
        {
            SetLoggerCallbacks(null, null, null);
        }

        public IntPtr GetWindowHandle() => IntPtr.Zero;
    }
}
