/*
 * Owns the capture backends and sends capture calls to whichever one is active through
 * m_captureService. The constructor makes a DummyMediaService the active service.
 * InitializeCaptureServices must run before SwitchService, which picks the backend and reports the
 * outcome through a callback. When core video is disabled, a VideoCapture is also allocated and
 * initialized, and when it completes the dummy is made active again. InjectService is the only
 * method that sets m_isGotService, which gates the per-frame updates, and DisposeIfNeeded tears
 * down both backends and clears the static Instance.
 */
using System;
using System.IO;
using DrareRix.Internal;
using UnityEngine;

namespace DrareRix.MediaCapture
{
    internal class MediaCaptureService : IDisposable
    {
        private const string LOG_PREFIX = "[LegacyMediaCapture]";
        private const int INVALID = -1;
        /// <summary>
        /// Points at the most recently constructed service and is cleared on disposal, so a second
        /// construction replaces the first as Instance.
        /// </summary>
        private static MediaCaptureService m_instance;
        private ICaptureService m_captureService;
        private SystemData m_systemData;
        /// <summary>
        /// False until InjectService runs, and false again after disposal. While it is false,
        /// UpdateFrames does nothing.
        /// </summary>
        private bool m_isGotService;
        private bool disposedValue;
        private VideoCapture m_allocatedVideoCapture;
        private DummyMediaService m_dummyMediaService;

        internal static MediaCaptureService Instance => m_instance;

        public MediaCaptureService(SystemData systemData)
        {
            m_systemData = systemData;
            m_instance = this;
            m_dummyMediaService = new DummyMediaService();
            m_captureService = m_dummyMediaService;
        }

        internal void SwitchService(bool isOn, Action<CaptureStatus, bool> onCaptureStatusUpdateDone)
        {
            // Even before initialization the callback still fires, with Uninitialized and false,
            // so a caller waiting on it gets an answer on this path too.
            if (!m_captureService.IsInitialized)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} can not be switched before initialization!");
                m_systemData.captureStatus = CaptureStatus.Uninitialized;
                onCaptureStatusUpdateDone(m_systemData.captureStatus, false);
                return;
            }

            // Switching off always selects the dummy. Switching on selects the capture type
            // recorded in supportedMediaCapture.
            var newService = MediaCaptureSupport.Dummy;
            if (isOn)
            {
                newService = m_systemData.supportedMediaCapture;
            }

            TorritroLogManager.LogInfo($"{LOG_PREFIX} switching to: {newService}");
            InjectService(newService);

            // This runs whether the new service is the video capture or the dummy. It needs
            // m_allocatedVideoCapture, which only the branch with core video disabled allocates,
            // so with core video enabled the result is reported directly.
            if (m_allocatedVideoCapture == null)
            {
                m_systemData.captureStatus = CaptureStatus.InitSuccess;
                onCaptureStatusUpdateDone(m_systemData.captureStatus, isOn);
                return;
            }

            // The status update and the callback run only when UpdateConfiguration invokes
            // onComplete.
            m_allocatedVideoCapture.UpdateConfiguration(
                onComplete: () =>
            {
                    TorritroLogManager.LogInfo($"{LOG_PREFIX} UpdateConfiguration complete!");
                    m_systemData.captureStatus = CaptureStatus.InitSuccess;
                    onCaptureStatusUpdateDone(m_systemData.captureStatus, isOn);
                });
        }

        /// <summary>
        /// Initialize all systems at once to not fill the code with if-conditions.
        /// </summary>
        internal void InitializeCaptureServices(Action<CaptureStatus> onInitializationComplete)
        {
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} InitializeCaptureServices.");

            // The folder sits under Application.persistentDataPath and is stored in m_systemData,
            // so the backends, which also receive m_systemData, see the same path.
            var captureFolder = Path.Combine(Application.persistentDataPath, "MediaCaptureFolder");
            m_systemData.captureFolder = captureFolder;

            if (!m_systemData.isCoreVideoEnabled)
            {
                // The dummy's own status is only logged here. The caller's callback is tied to the
                // VideoCapture initialization instead.
                m_dummyMediaService.Initialize(m_systemData, captureFolder, (CaptureStatus captureStaus) =>
                {
                    TorritroLogManager.LogVerbose($"{LOG_PREFIX} DummyService: {captureStaus}");
                });
                
                m_allocatedVideoCapture = new VideoCapture();
                m_allocatedVideoCapture.Initialize(m_systemData, captureFolder, (CaptureStatus captureStatus) =>
                {
                    // Once the video capture reports its status, the dummy is made active. This
                    // also sets m_isGotService, so UpdateFrames starts forwarding.
                    InjectService(MediaCaptureSupport.Dummy);
                    onInitializationComplete(captureStatus);
                });
            }
            else
            {
                // With core video enabled, only the dummy is initialized and InjectService is not
                // called, so UpdateFrames stays inactive until SwitchService runs.
                m_dummyMediaService.Initialize(m_systemData, captureFolder, onInitializationComplete);
            }
        }

        /// <summary>
        /// Begin capture of the screen and game. 
        /// </summary>
        public void BeginCapture()
        {
            m_captureService.BeginCapture(m_systemData);
        }

        public void TagVideoWithUploadData(string highlightId, string uploadUrl)
        {
            // A result equal to INVALID (-1) is only logged as a warning; no retry or status
            // change follows.
            if (m_captureService.TagCaptureWithHighlightData(highlightId, uploadUrl) == INVALID)
            {
                TorritroLogManager.LogWarning($"{LOG_PREFIX} Failed calling capture service with MarkHighlight data!");
                return;
            }
        }

        /// <summary>
        /// End the capture of the screen and game. 
        /// </summary>
        public void EndCapture()
        {
            m_captureService.EndCapture(m_systemData);
        }

        /// <summary>
        /// Stops the capture and dispose it.
        /// </summary>
        public void DisposeIfNeeded()
        {
            // After this method, m_captureService is null, so BeginCapture, EndCapture and
            // TagVideoWithUploadData must not be called. UpdateFrames returns early because this
            // flag is false.
            m_isGotService = false;

            if (m_allocatedVideoCapture != null)
            {
                DisposeCaptureService(m_allocatedVideoCapture);
                m_allocatedVideoCapture = null;
            }

            if (m_dummyMediaService != null)
            {
                DisposeCaptureService(m_dummyMediaService);
                m_dummyMediaService = null;
            }

            m_captureService = null;
            m_instance = null;

            // Setting this flag here turns a later Dispose() call into a no-op.
            disposedValue = true;
        }

        internal void UpdateFrames(float unscaledDeltaTime)
        {
            if (!m_isGotService)
            {
                return;
            }

            m_captureService.UpdateFrames(unscaledDeltaTime);
        }

        private void InjectService(MediaCaptureSupport captureServiceSupport)
        {
            switch (captureServiceSupport)
            {
                case MediaCaptureSupport.NewVideo:
                    // NewVideo can be used only if a VideoCapture was allocated during
                    // initialization. Otherwise the dummy is used, so m_captureService is never
                    // left null here.
                    if (m_allocatedVideoCapture != null)
                    {
                        m_captureService = m_allocatedVideoCapture;
                    }
                    else
                    {
                        TorritroLogManager.LogError($"{LOG_PREFIX} Invalid operation! Legacy Video needs to be allocated at creation!");
                        m_captureService = m_dummyMediaService;
                    }
                    break;
                case MediaCaptureSupport.Dummy:
                    m_captureService = m_dummyMediaService;
                    break;
                default:
                    TorritroLogManager.LogError($"{LOG_PREFIX} Unhandled {captureServiceSupport}");
                    m_captureService = m_dummyMediaService;
                    break;
            }
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} Set Media service to use: {captureServiceSupport}");
            m_isGotService = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DisposeIfNeeded();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Calls Dispose and then CleanUp on the backend; the Dispose result is only logged.
        /// </summary>
        private void DisposeCaptureService(ICaptureService captureService)
        {
            var disposeResult = captureService.Dispose();
            TorritroLogManager.LogVerbose($"Dispose {captureService.GetType()} result = {disposeResult}");
            captureService.CleanUp();
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
