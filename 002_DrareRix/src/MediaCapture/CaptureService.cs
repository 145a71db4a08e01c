/*
 * Defines capture status values, media-capture support levels and the capture service contract:
 * initialize with a status callback, begin, tag with highlight data, end, and dispose.
 */
using System;

namespace DrareRix.MediaCapture
{
    [Serializable]
    internal enum CaptureStatus
    {
        Uninitialized = 0,
        InitSuccess,
        ProcessFailed,
        GeneralError,
    }
    [Serializable]
    internal enum MediaCaptureSupport
    {
        /// <summary>
        /// Null and Undefined alias None at 0, so all three compare equal; after them, Dummy is 1,
        /// Screenshots 2, Video 3 and NewVideo 4.
        /// </summary>
        None = 0,
        Null = None,
        Undefined = None,
        Dummy,
        Screenshots,
        Video,
        NewVideo
    }

    internal interface ICaptureService
    {
        bool IsInitialized { get; }
        void Initialize(SystemData systemData, string localCaptureDirectory, Action<CaptureStatus> onCaptureStatusUpdate);
        int BeginCapture(SystemData systemData);
        int TagCaptureWithHighlightData(string highlightId, string uploadUrl);
        int EndCapture(SystemData systemData);
        int Dispose();

        void UpdateFrames(float unscaledDeltaTime);
        void CleanUp();
    }
}
