/*
 * Launches the external video service process with its configuration passed as one quoted JSON
 * argument, then creates a ScreenCapturer that connects to it over named pipes and reports
 * readiness through onCaptureStatusUpdate. Public calls become pipe messages: start, stop,
 * shutdown and config updates are written immediately, and the capturer's own StartCapture or
 * StopCapture runs only after that write finishes, while highlight tags go through the ordered
 * queue. Initialize must run first; until then ScreenCapturer is null, so UpdateFrames,
 * BeginCapture, EndCapture, UpdateConfiguration and TagCaptureWithHighlightData throw
 * NullReferenceException.
 */
using FendaRo.ComLib.Configuration;
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using DrareRix.Internal;

namespace DrareRix.MediaCapture
{
    internal class VideoCapture : ICaptureService
    {
        private const string LOG_PREFIX = "[NEW_VIDEO]";

        /// <summary>
        /// Points at the most recently constructed instance; the private static StartCapture and
        /// StopCapture act through it.
        /// </summary>
        private static VideoCapture m_instance;

        public bool IsInitialized { get; private set; } = false;

        private ScreenCapturer ScreenCapturer { get; set; }

        private VideoServiceConfiguration VideoServiceConfiguration { get; set; }

        private IProcessRunner VideoRecorder { get; set; }

        private bool IsDebugMode { get; set; }

        private SystemData m_systemData;
        private Action m_onVideoConfigUpdated;

        /// <summary>
        /// Appended to the message pipe, image pipe and semaphore names, so each running instance
        /// of the application gets its own; format "N" gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string UniqueIdForInstance = Guid.NewGuid().ToString("N");

        public VideoCapture()
        {
            m_instance = this;
            IsDebugMode = false;
        }

        ~VideoCapture()
        {
            // The identity check keeps an older instance being finalized from clearing a newer
            // instance's reference.
            if (ReferenceEquals(m_instance, this))
            {
                m_instance = null;
            }
        }

        public void Initialize(SystemData systemData, string videoDirectory, Action<CaptureStatus> onCaptureStatusUpdate)
        {
            // Set before any step that can throw, so it stays true even if starting the service
            // fails.
            IsInitialized = true;
            m_systemData = systemData;

            // Clean up first, if re-reinitialized.
            ScreenCapturer?.CleanUp();

            // Stop Video Recorder
            VideoRecorder?.StopProcess();

            // Built fresh on every call, so a re-initialize also picks up the current session
            // values from systemData.
            VideoServiceConfiguration = new VideoConfigurationGenerator().GetConfiguration(systemData, videoDirectory, IsDebugMode);
            // We can run multiple instances of the application, the pipes should be unique!
            PostFixPipeNames(VideoServiceConfiguration, UniqueIdForInstance);

            string videoServiceExePath = GetServiceExePath();
            // The regex doubles any backslashes that directly precede a quote and escapes the
            // quote, so the whole JSON reaches the process as one argument: {"k":"v"} becomes
            // "{\"k\":\"v\"}" and a \" inside the JSON becomes \\\".
            string configurationJson = JsonUtility.ToJson(VideoServiceConfiguration);
            // Surround the JSON in double quotes, and of course any double quote in the content needs to be escaped
            string jsonDoubleQuoted = "\"" + Regex.Replace(configurationJson, @"(\\*)""", m => m.Groups[1].Value + m.Groups[1].Value + "\\\"") + "\"";
            string args = $"-hidewindow";

            // In debug mode no process is started, and the capturer still tries to connect to
            // whatever serves the pipes.
            if (!IsDebugMode)
            {
                VideoRecorder = TorritroUnityManager.TorritroInterfaceFactory.CreateIProcessRunner();
                if (VideoRecorder != null)
                {
                    VideoRecorder.Initialize(videoServiceExePath, jsonDoubleQuoted, args, OnServiceError);
                }
                else
                {
                    throw new Exception("Failed to initialize IProcessRunner");
                }
                VideoRecorder.StartProcess();
            }

            // The capturer starts connecting from its constructor; its first check of
            // OnCaptureInitialized comes after at least a one-second delay plus one retry wait,
            // which is what lets the callback be assigned after construction. If it is still null
            // then, the capturer cancels and cleans itself up.
            ScreenCapturer = new ScreenCapturer(VideoServiceConfiguration);
            ScreenCapturer.OnCaptureInitialized = () =>
            {
                TorritroLogManager.LogInfo($"{LOG_PREFIX} Initialized!");
                // Runs on the main thread, since the capturer enqueues it through the main-thread
                // dispatcher.
                onCaptureStatusUpdate.Invoke(CaptureStatus.InitSuccess);
            };
        }

        public void UpdateConfiguration(Action onComplete)
        {
            TorritroLogManager.LogInfo($"{LOG_PREFIX} Sending VideoMessageType.UpdateConfig!");
            m_onVideoConfigUpdated = onComplete;
            // Keeping the local copy in step matters because TagCaptureWithHighlightData derives
            // StartFrame from this CaptureDuration.
            VideoServiceConfiguration.Video.CaptureDuration = m_systemData.torritroSessionVideoData.maxHighlightDuration;

            // FireCallbackFromMainThread runs once the write task completes, faulted or not, or at
            // once if the capturer is not initialized or already cleaned up.
            ScreenCapturer.SendMessageImmediate(new FendaRo.VideoMessage()
            {
                MessageType = FendaRo.VideoMessageType.UpdateConfig,
                Payload = new FendaRo.VideoConfigUpdatePayload()
                {
                    CaptureDuration = m_systemData.torritroSessionVideoData.maxHighlightDuration,
                    ApiUpdateUploadUrl = m_systemData.torritroSessionVideoData.apiUpdateUploadUrl,
                    AppToken = m_systemData.userToken
                }
            }, FireCallbackFromMainThread);
        }

        private void FireCallbackFromMainThread()
        {
            // Reads the field when it fires, so if UpdateConfiguration is called again before a
            // write completes, both completions enqueue the newer onComplete.
            UnityScripts.TorritroUnityMainThreadDispatcher.Enqueue(m_onVideoConfigUpdated);
        }

        /// <summary>
        /// Releases only the capturer's resources; the service process is stopped only when
        /// Initialize runs again.
        /// </summary>
        public void CleanUp()
        {
            if (ScreenCapturer != null)
            {
                ScreenCapturer.CleanUp();
            }
            else
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} ScreenCapturer already disposed!");
            }
        }

        public void UpdateFrames(float unscaledDeltaTime)
        {
            ScreenCapturer.UpdateFrames(unscaledDeltaTime);
        }

        /// <summary>
        /// The StartCapture message is written before the capturer begins taking frames. Returns 0
        /// whatever happens, and logs before the write completes.
        /// </summary>
        public int BeginCapture(SystemData systemData)
        {
            ScreenCapturer.SendMessageImmediate(new FendaRo.VideoMessage()
            {
                MessageType = FendaRo.VideoMessageType.StartCapture
            }, () =>
            {
                ScreenCapturer.StartCapture();
            });
            TorritroLogManager.LogInfo($"{LOG_PREFIX} Starting Capture!");

            return 0;
        }

        /// <summary>
        /// Only asks the service to shut down; nothing local is stopped or released here.
        /// </summary>
        public int Dispose()
        {
            ScreenCapturer?.SendMessageImmediate(new FendaRo.VideoMessage()
            {
                MessageType = FendaRo.VideoMessageType.Shutdown
            }, null);
            TorritroLogManager.LogInfo($"{LOG_PREFIX} Recording shutting down!");
            return 0;
        }

        /// <summary>
        /// StopCapture runs in the write task's continuation rather than on the caller's thread,
        /// and it can block there while it waits on the semaphore.
        /// </summary>
        public int EndCapture(SystemData systemData)
        {
            ScreenCapturer.SendMessageImmediate(new FendaRo.VideoMessage()
            {
                MessageType = FendaRo.VideoMessageType.StopCapture,
            }, () =>
            {
                ScreenCapturer.StopCapture();
            });
            TorritroLogManager.LogInfo($"{LOG_PREFIX} Stopping Capture!");

            return 0;
        }

        public int TagCaptureWithHighlightData(string highlightId, string uploadUrl)
        {
            // UpdateFrames increments the counter before capturing, so +1 is the number the next
            // captured frame will get. At 30 fps and a 60-second duration the window is 1800
            // frames: frame 2999 gives 1200..3000, while frame 299 gives 0..300 after clamping.
            int currentFrame = ScreenCapturer.CurrentVideoFrameNumber + 1;
            ScreenCapturer.SendMessage(new FendaRo.VideoMessage()
            {
                MessageType = FendaRo.VideoMessageType.CaptureHighlight,
                Payload = new FendaRo.HighlightPayload()
                {
                    PublishUrl = uploadUrl,
                    HighlightId = highlightId,
                    StartFrame = Mathf.Max(currentFrame - (int)(VideoServiceConfiguration.Video.FrameRate * VideoServiceConfiguration.Video.CaptureDuration), 0),
                    EndFrame = currentFrame
                }
            });
            TorritroLogManager.LogInfo($"{LOG_PREFIX} Highlight (id: {highlightId}) uploading!");
            return 0;
        }

        private void PostFixPipeNames(VideoServiceConfiguration configuration, string postFix)
        {
            // Done in place before serialization, so the service process and the capturer both use
            // the suffixed names.
            configuration.Network.ImagePipeName += postFix;
            configuration.Network.MessagePipeName += postFix;
            configuration.Network.PipeConnectionSemaphore += postFix;
        }

        private void OnServiceError(string error)
        {
            TorritroLogManager.LogError($"{LOG_PREFIX} {error}");
        }

        private string GetServiceExePath()
        {
            IOSSystems systems = TorritroUnityManager.TorritroInterfaceFactory.GetIOSSystems();
            if (systems == null)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} failed to create IOSSystems!");
                // Initialize still goes on to pass this null path to the process runner.
                return null;
            }

            string videoServiceExeRelative = systems.GetRuntimeVideoServiceExePath();
            if (Application.isEditor)
            {
                // In the editor the relative path is resolved from the directory two levels above
                // the folder holding the executing assembly.
                string projectPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName;
                return Path.Combine(projectPath, videoServiceExeRelative);
            }
            else
            {
                return Path.Combine(Application.dataPath, videoServiceExeRelative);
            }
        }

        private static void StartCapture()
        {
            if (null != m_instance)
            {
                m_instance.ScreenCapturer.StartCapture();
            }
            else
            {
                TorritroLogManager.LogError("May not StartCaptue without a VideoCapture instance!");
            }
        }

        private static void StopCapture()
        {
            if (null != m_instance)
            {
                m_instance.ScreenCapturer.StopCapture();
            }
            else
            {
                TorritroLogManager.LogError("May not StopCapture without a VideoCapture instance!");
            }
        }
    }
}
