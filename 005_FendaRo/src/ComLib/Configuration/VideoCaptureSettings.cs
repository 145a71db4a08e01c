/*
 * Serializable capture and encoding options: frame size, bytes per pixel, frame rate, durations,
 * codec and image format names, a thread count and a segment file name pattern.
 */
using System;

namespace FendaRo.ComLib.Configuration
{
    [Serializable]
    public class VideoCaptureSettings
    {
        public int Width;
        public int Height;
        public int PixelBytes;
        public float FrameRate;
        public int CaptureDuration;
        public int CapturingTime;
        public float SaveTotalDurationInSeconds;
        public int ConstantRateFactor;
        public string VideoCodec;
        public string ImageFormat;
        public int VideoProcessingThreadsCount;
        public string SegmentFileNameFormat;
    }
}
