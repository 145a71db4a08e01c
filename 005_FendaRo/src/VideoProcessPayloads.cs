/*
 * Payload classes for CaptureHighlight and UpdateConfig messages; their serializers write the
 * string fields as UTF-8 with length prefixes and reject null strings.
 */
namespace FendaRo
{
    public class HighlightPayload
    {
        public int StartFrame { get; set; }
        public int EndFrame { get; set; }
        public string HighlightId { get; set; } = null!;
        public string PublishUrl { get; set; } = null!;

        /// <summary>
        /// Joins every field into one line behind short labels.
        /// </summary>
        public override string ToString()
            => $"Hid: {HighlightId}; SF: {StartFrame}; EF: {EndFrame}; PU: {PublishUrl}";
    }

    public class VideoConfigUpdatePayload
    {
        public int CaptureDuration { get; set; }
        public string ApiUpdateUploadUrl { get; set; } = null!;
        public string AppToken { get; set; } = null!;
        public override string ToString()
            => $"{nameof(VideoConfigUpdatePayload)}: CD: {CaptureDuration}; AUUU: {ApiUpdateUploadUrl}; AT: {AppToken}";
    }
}
