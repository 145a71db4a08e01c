using System;
using DrareRix.Internal;

namespace DrareRix.MediaCapture
{
    /// <summary>
    /// The capture service used while video is off: records nothing and reports success.
    /// </summary>
    internal class DummyMediaService : ICaptureService
    {
        private const string LOG_PREFIX = "[DummyMediaService]";

        public bool IsInitialized { get; private set; }

        public void Initialize(SystemData systemData, string localCaptureDirectory, Action<CaptureStatus> onCaptureStatusUpdate)
        {
            IsInitialized = true;
            onCaptureStatusUpdate?.Invoke(CaptureStatus.InitSuccess);
        }

        public int BeginCapture(SystemData systemData)
        {
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} BeginCapture: video is off.");
            return 0;
        }

        public int TagCaptureWithHighlightData(string highlightId, string uploadUrl)
        {
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} highlight {highlightId} not captured: video is off.");
            return 0;
        }

        public int EndCapture(SystemData systemData) => 0;

        public int Dispose()
        {
            IsInitialized = false;
            return 0;
        }

        public void UpdateFrames(float unscaledDeltaTime) { }

        public void CleanUp() { }
    }
}
