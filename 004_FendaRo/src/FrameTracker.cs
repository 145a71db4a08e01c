/*
 * Holds a current frame number, starting at 1, and a total frame count, starting at 0.
 */
namespace FendaRo
{
    public class FrameTracker
    {
        public int CurrentFrame { get; set; }
        public int TotalFrames { get; set; }

        public FrameTracker()
        {
            CurrentFrame = 1;
            TotalFrames = 0;
        }
    }
}
