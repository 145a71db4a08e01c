/*
 * Pairs a segment file's path with its segment number, which VideoCreator uses to place that
 * segment in frame time.
 */
namespace FendaRo
{
    public class VideoFileData
    {
        public string FilePath { get; set; }
        public int SegmentNumber { get; set; }

        public VideoFileData(string filePath, int segmentNumber) 
        {
            FilePath = filePath;
            SegmentNumber = segmentNumber;
        }
    }
}
