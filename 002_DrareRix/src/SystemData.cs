/*
 * Keeps one shared instance of the runtime settings, tokens, launcher provider and media capture
 * state for DrareRix. The constructor records the forced capture support and the default highlight
 * values, logs them, and then publishes itself as the instance. Deinit and the finalizer clear it
 * again. Reads through Instance made before construction or after Deinit get null.
 */
using DrareRix.Internal;
using DrareRix.Torritro.Internal.Launchers;
using DrareRix.MediaCapture;
using UnityEngine;

namespace DrareRix
{
    internal class SystemData
    {
        private const string LOG_PREFIX = "[SYSTEM DATA]";
        internal struct GameData
        {
            public string apiKey;
        }

        private static SystemData m_instance;
        public static SystemData Instance
        {
            get
            {
                // Only logs; the null is still returned, so callers must check it.
                if (m_instance == null)
                {
                    Debug.LogError("You must call Torritro.Initialize before using DrareRix.");
                }

                return m_instance;
            }
        }

        public Internal.LocalConfigData localConfigData;

        public GameData gameData;
        public int processInstanceId;
        public bool isCoreVideoEnabled;

        public MediaCaptureSupport supportedMediaCapture;
        public MediaCapture.CaptureStatus captureStatus;

        public TorritroSessionVideoStateCallbackData torritroSessionVideoData;

        public string captureFolder;
        public string userToken;
        public string logFile;
        public string fullConfig;

        internal TorritroTokens torritroTokens;
        internal LaunchableProviderType launchableProviderType;
        internal ILauncherProvider launchableProvider;

        /// <summary>
        /// True only on the Windows player or editor, and only when the launcher provider is
        /// neither Nvidia nor Gameface; an Nvidia launch on Windows, for example, gives false.
        /// </summary>
        internal bool IsMediaCaptureSupported()
        {
            return (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) &&
                    (
                        launchableProviderType != LaunchableProviderType.Nvidia &&
                        launchableProviderType != LaunchableProviderType.Gameface
                    );
        }

        public SystemData(MediaCaptureSupport forceMediaCaptureSupport)
        {
            // A second construction logs a fatal message but does not stop; the new object still
            // replaces the old one as the instance.
            if (m_instance != null)
            {
                TorritroLogManager.LogFatal($"{LOG_PREFIX} SystemData is a singleton. This should not happen!");
            }

            supportedMediaCapture = forceMediaCaptureSupport;
            // Default highlight length, logged as seconds.
            torritroSessionVideoData.maxHighlightDuration = 60;

            torritroSessionVideoData.apiUpdateUploadUrl = "https://services.highlights.example/api/v3/highlights/video-upload-status";

            TorritroLogManager.LogInfo($"{LOG_PREFIX} supportedMediaCapture defaults to {supportedMediaCapture}");
            TorritroLogManager.LogInfo($"{LOG_PREFIX} maxHighlightDurationInSeconds defaults to {torritroSessionVideoData.maxHighlightDuration} seconds");
            TorritroLogManager.LogInfo($"{LOG_PREFIX} mediaCaptureUpdatesUrl defaults to " + torritroSessionVideoData.apiUpdateUploadUrl);

            // Set last, so Instance is published only once the defaults above are in place.
            m_instance = this;
        }

        public void Deinit()
        {
            m_instance = null;
        }

        /// <summary>
        /// The finalizer also clears the static instance if it still refers to this object; it
        /// leaves a newer instance in place.
        /// </summary>
        ~SystemData()
        {
            System.Threading.Interlocked.CompareExchange(ref m_instance, null, this);
        }

    }
}
