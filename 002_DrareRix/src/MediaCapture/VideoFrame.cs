/*
 * Pairs a pooled native pixel buffer with its capture frame number.
 */
using Unity.Collections;

namespace DrareRix.MediaCapture
{
    internal class VideoFrame
    {
        public int FrameNumber { get; set; }

        public NativeArray<byte> Image { get; set; }
    }
}
