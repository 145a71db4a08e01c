/*
 * Builds the service settings object from the first command-line argument, read as JSON. It falls
 * back to a built-in default set in three cases: there are no arguments, the JSON deserializes to
 * null, or parsing throws a JsonException. Program calls LoadConfiguration first and then passes
 * its result to FillMissingConfigurationsIfAny. That second call replaces non-positive network
 * retry, backoff and timeout values with the same constants the default set uses, so a parsed set
 * and a default set agree on them.
 */
using FendaRo.ComLib.Configuration;
using Newtonsoft.Json;
using Serilog;
using System.Linq;

namespace FendaRo
{
    public class ConfigurationLoader
    {
        /// <summary>
        /// Fallback values shared by GetDefaultConfiguration and FillMissingConfigurationsIfAny.
        /// The backoff delays are in milliseconds and the timeouts in seconds.
        /// </summary>
        private const int DEFAULT_VIDEO_UPLOAD_MAX_RETRY_COUNT = 3;
        private const int DEFAULT_VIDEO_ULOAD_EXPO_INITIAL_BACKOFF_DELAY = 2000; // milliseconds
        private const int DEFAULT_VIDEO_UPLOAD_TIME_OUT_SEC = 45; // seconds
        private const int DEFAULT_STATUS_UPDATE_MAX_RETRY_COUNT = 3;
        private const int DEFAULT_STATUS_UPDATE_EXPO_INITIAL_BACKOFF_DELAY = 2000; // milliseconds
        private const int DEFAULT_STATUS_UPLOAD_TIME_OUT_SEC = 15; // seconds

        /// <summary>
        /// Only args[0] is read and any further arguments are ignored. Example: no arguments give
        /// the default set, and an args[0] of "null" deserializes to null, which also gives the
        /// default set.
        /// </summary>
        public VideoServiceConfiguration LoadConfiguration(string[] args)
        {
            // An empty argument array is the only case handled before parsing.
            if (!args.Any())
            {
                Log.Warning($"No application arguments provided. Using default {nameof(VideoServiceConfiguration)}.");
                return GetDefaultConfiguration();
            }

            string configJson = args[0];
            // Only the length of the JSON is logged, not its contents; a null argument is logged
            // as 0 chars.
            Log.Information($"Recieved config ({configJson?.Length ?? 0} chars).");
            try
            {
                // The null-coalescing fallback covers JSON that is valid but describes no object,
                // such as the literal null.
                return JsonConvert.DeserializeObject<VideoServiceConfiguration>(configJson) ?? GetDefaultConfiguration();
            }
            catch (JsonException ex)
            {
                // Only JSON errors are caught here; other exception types propagate to the caller.
                Log.Error($"Error deserializing {nameof(VideoServiceConfiguration)}: {ex.Message}. Using default configuration.");
                return GetDefaultConfiguration();
            }
        }

        /// <summary>
        /// Changes the given object in place and leaves every section other than Network untouched.
        /// Zero and negative values both count as missing, so an explicit 0 retry count in the JSON
        /// becomes 3, and a backoff delay of -5 becomes 2000 ms.
        /// </summary>
        public void FillMissingConfigurationsIfAny(VideoServiceConfiguration configuration)
        {
            if (configuration.Network.VideoUploadMaxRetryCount <= 0)
            {
                configuration.Network.VideoUploadMaxRetryCount = DEFAULT_VIDEO_UPLOAD_MAX_RETRY_COUNT; // Default number of retries
            }
            if (configuration.Network.VideoUploadExpoInitialBackoffDelay <= 0)
            {
                configuration.Network.VideoUploadExpoInitialBackoffDelay = DEFAULT_VIDEO_ULOAD_EXPO_INITIAL_BACKOFF_DELAY; // Default initial backoff delay in milliseconds (2 seconds)
            }
            if (configuration.Network.StatusUpdateMaxRetryCount <= 0)
            {
                configuration.Network.StatusUpdateMaxRetryCount = DEFAULT_STATUS_UPDATE_MAX_RETRY_COUNT; // Default number of retries
            }
            if (configuration.Network.StatusUpdateExpoInitialBackoffDelay <= 0)
            {
                configuration.Network.StatusUpdateExpoInitialBackoffDelay = DEFAULT_STATUS_UPDATE_EXPO_INITIAL_BACKOFF_DELAY; // Default initial backoff delay in milliseconds (2 seconds)
            }
            // Both timeouts are in seconds: a value of 0 becomes 45 for video uploads and 15 for
            // status updates.
            if (configuration.Network.VideoUploadTimeoutInSec <= 0)
            {
                configuration.Network.VideoUploadTimeoutInSec = DEFAULT_VIDEO_UPLOAD_TIME_OUT_SEC; // Default HTTP timeout in seconds (45 seconds)
            }
            if (configuration.Network.StatusUploadTimeoutInSec <= 0)
            {
                configuration.Network.StatusUploadTimeoutInSec = DEFAULT_STATUS_UPLOAD_TIME_OUT_SEC; // Default HTTP timeout in seconds (15 seconds)
            }
        }

        /// <summary>
        /// Returns a new object on each call, so callers never share one instance. The folder paths
        /// are relative. ApplicationPersistentDataPath keeps its environment-variable token as
        /// written, because nothing here expands it. AppToken is empty, so status-update calls in
        /// VideoCreator are skipped under this set.
        /// </summary>
        private VideoServiceConfiguration GetDefaultConfiguration()
        {
            return new VideoServiceConfiguration
            {
                Video = new VideoCaptureSettings
                {
                    Width = 1280,
                    Height = 720,
                    PixelBytes = 3,
                    FrameRate = 30f,
                    CapturingTime = 5,
                    SaveTotalDurationInSeconds = 120f,
                    ConstantRateFactor = 28,
                    CaptureDuration = 60,
                    VideoCodec = "libx264",
                    ImageFormat = "yuv420p",
                    VideoProcessingThreadsCount = 1,
                    SegmentFileNameFormat = "SEG-%09d.mp4",
                },
                Directory = new DirectorySettings
                {
                    VideosFolderPath = @"videos",
                    BinaryFolderPath = @"",
                    TmpFolderPath = @"tmp",
                    WorkFolderPath = @"work",
                },
                Log = new LogSettings
                {
                    LogFilePath = @"video-log.txt",
                    SaveLogsForXDays = 3,
                    LogLevel = (int)Serilog.Events.LogEventLevel.Debug,
                    ManageLogsBy = (int)Serilog.RollingInterval.Day,
                },
                Network = new NetworkSettings
                {
                    MessagePipeName = "TorritroMessages",
                    ImagePipeName = "TorritroImages",
                    ApiUpdateUploadUrl = @"https://services.example/api/v3/game-manager/highlight/video-upload-status",
                    PipeConnectionTimeout = 60000,
                    WaitBetweenConnectionTries = 1000, // 1 second
                    MaxReconnectionAttempts = 60, // 1 minute
                    PipeConnectionSemaphore = "PipeConnectionSemaphore",
                    VideoUploadMaxRetryCount = DEFAULT_VIDEO_UPLOAD_MAX_RETRY_COUNT,
                    VideoUploadExpoInitialBackoffDelay = DEFAULT_VIDEO_ULOAD_EXPO_INITIAL_BACKOFF_DELAY, // 2 seconds
                    VideoUploadTimeoutInSec = DEFAULT_VIDEO_UPLOAD_TIME_OUT_SEC, // 45 seconds
                    StatusUpdateMaxRetryCount = DEFAULT_STATUS_UPDATE_MAX_RETRY_COUNT,
                    StatusUpdateExpoInitialBackoffDelay = DEFAULT_STATUS_UPDATE_EXPO_INITIAL_BACKOFF_DELAY, // 2 seconds
                    StatusUploadTimeoutInSec = DEFAULT_STATUS_UPLOAD_TIME_OUT_SEC, // 15 seconds
                },
                App = new ApplicationSettings
                {
                    ApplicationPersistentDataPath = @"%localappdata%low\FendaRo",
                    AppToken = string.Empty,
                    ConnectionTimeout = 60,
                    DisconnectTimeout = 1,
                    InactivityTimeout = 10,
                    MaxImageCapacity = 150,
                },
            };
        }
    }
}
