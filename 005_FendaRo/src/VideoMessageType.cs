/*
 * Message kinds, sent as their int values, so member order sets the wire codes.
 */
namespace FendaRo
{
    public enum VideoMessageType
    {
        StartCapture,
        StopCapture,
        CaptureHighlight,
        Shutdown,
        UpdateConfig
    }
}
