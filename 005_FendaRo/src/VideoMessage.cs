/*
 * One message: its kind plus a payload, left null for kinds without a payload.
 */
namespace FendaRo
{
    public class VideoMessage
    {
        public VideoMessageType MessageType { get; set; }
        public object Payload { get; set; } = null!;
    }
}
