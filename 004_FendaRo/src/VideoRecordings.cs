/*
 * Holds a thread-safe queue of video segment files, a segment counter that starts at zero, and the
 * file name format they follow.
 */
using System.Collections.Concurrent;
using FFMpegCore;
using FendaRo.ComLib.Configuration;

namespace FendaRo
{
    public class VideoRecordings
    {
        public ConcurrentQueue<VideoFileData> Files { get; set; }
        public int VideoSegNumber { get; set; }
        public string FileFormat { get; set; }

        public VideoRecordings(string fileFormat)
        {
            Files = new ConcurrentQueue<VideoFileData>();
            VideoSegNumber = 0;
            FileFormat = fileFormat;
        }
    }
}
