/*
 * Builds the configuration that is serialized for the video service and read by the screen
 * capturer. Both paths start from the same fixed defaults, which already take the data path and
 * user token; outside debug mode the highlight duration, saved-video length and upload URL are
 * then overwritten from the session data. In debug mode those three keep their defaults of 60
 * seconds, 120 seconds and the built-in URL.
 */
using FendaRo.ComLib.Configuration;
using DrareRix.Internal;

namespace DrareRix.MediaCapture
{
    internal class VideoConfigurationGenerator
    {
        private const string LOG_PREFIX = "[VID_CNFG_GEN]";

        public VideoServiceConfiguration GetConfiguration(SystemData systemData, string appDataPath, bool isDebug = false)
        {
            if (isDebug)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Running in video debug mode");
                return GenerateDefaultConfiguration(systemData, appDataPath);
            }
            else
            {
                TorritroLogManager.LogWarning($"{LOG_PREFIX} Using partially HARDCODED NewVideo config.");

                var defaultConfig = GenerateDefaultConfiguration(systemData, appDataPath);
                UpdateDepandantedConfigValues(systemData, appDataPath, defaultConfig);
                return defaultConfig;
            }
        }

        // Some values are updated by game code while the game is running. Those shared configurations are depandanted to this values 
        private void UpdateDepandantedConfigValues(SystemData systemData, string appDataPath, VideoServiceConfiguration videoServiceConfig)
        {
            // Example: a maxHighlightDuration of 45 gives CaptureDuration 45 and
            // SaveTotalDurationInSeconds 90, keeping the two-to-one ratio of the defaults.
            int maxHighlightDuration = systemData.torritroSessionVideoData.maxHighlightDuration;
            // These two repeat what the defaults already set from the same arguments.
            videoServiceConfig.App.ApplicationPersistentDataPath = appDataPath;
            videoServiceConfig.App.AppToken = systemData.userToken;
            videoServiceConfig.Video.CaptureDuration = maxHighlightDuration;
            videoServiceConfig.Video.SaveTotalDurationInSeconds = maxHighlightDuration * 2;
            videoServiceConfig.Network.ApiUpdateUploadUrl = systemData.torritroSessionVideoData.apiUpdateUploadUrl;
        }

        private VideoServiceConfiguration GenerateDefaultConfiguration(SystemData systemData, string appDataPath)
        {
            // The capturer derives its frame size from Width × Height × PixelBytes: 1280 × 720 × 3
            // = 2,764,800 bytes, matching its RGB24 readback. MaxImageCapacity 150 goes to its
            // image pool next to an initial count of 10, and 10 such buffers take about 27.6 MB.
            // The connection settings allow up to 60 attempts, each waiting 1 s and then up to 60
            // s for the pipe, which comes to roughly an hour in the worst case.
            return new FendaRo.ComLib.Configuration.VideoServiceConfiguration()
            {
                App = new FendaRo.ComLib.Configuration.ApplicationSettings()
                {
                    ApplicationPersistentDataPath = appDataPath,
                    AppToken = systemData.userToken,
                    ConnectionTimeout = 5,
                    DisconnectTimeout = 1,
                    InactivityTimeout = 3,
                    MaxImageCapacity = 150
                },
                Video = new FendaRo.ComLib.Configuration.VideoCaptureSettings()
                {
                    Width = 1280,
                    Height = 720,
                    PixelBytes = 3,
                    FrameRate = 30,
                    CapturingTime = 5,
                    SaveTotalDurationInSeconds = 120, // Total max 2 mins video built in file split, 1/2 of which can published on demand. 
                    ConstantRateFactor = 28,
                    CaptureDuration = 60, // Max 1 min highlight publishable.
                    VideoCodec = "libx264",
                    ImageFormat = "yuv420p",
                    VideoProcessingThreadsCount = 1,
                    SegmentFileNameFormat = "SEG-%09d.mp4",
                },
                Directory = new FendaRo.ComLib.Configuration.DirectorySettings()
                {
                    VideosFolderPath = "videos",
                    BinaryFolderPath = "",
                    TmpFolderPath = "tmp",
                    WorkFolderPath = "work",
                },
                Log = new FendaRo.ComLib.Configuration.LogSettings()
                {
                    LogFilePath = "video-log.txt",
                    SaveLogsForXDays = 3,
                    LogLevel = 2, // Info
                    ManageLogsBy = 0, // Overflow: one file, no time-based rolling
                },
                Network = new FendaRo.ComLib.Configuration.NetworkSettings()
                {
                    MessagePipeName = "TorritroMessages",
                    ImagePipeName = "TorritroImages",
                    ApiUpdateUploadUrl = "https://services.videoplatform.example/api/v3/highlights/video-upload-status",
                    PipeConnectionTimeout = 60000, //video take time to play we need this wait types
                    WaitBetweenConnectionTries = 1000,
                    MaxReconnectionAttempts = 60,//video taking too long for the device
                    PipeConnectionSemaphore = "PipeConnectionSemaphore",
                }
            };
        }
    }
}
