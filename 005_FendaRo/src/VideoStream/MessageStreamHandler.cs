/*
 * Frames VideoMessage values over one stream: a four-byte message type, followed by a payload only
 * for types with a registered serializer. StartCapture, StopCapture and Shutdown are therefore
 * just the type bytes, while CaptureHighlight and UpdateConfig add their payload. A one-permit
 * semaphore makes reads and writes take turns, so bytes from different calls never interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FendaRo.VideoStream;

public class MessageStreamHandler : IDisposable
{
    private Stream Stream { get; set; }
    private SemaphoreSlim Semaphore { get; set; }
    private StreamSerializer StreamSerializer { get; set; }
    private IDictionary<VideoMessageType, IPayloadSerializer> PayloadSerializers { get; set; }

    public MessageStreamHandler(Stream stream)
    {
        Stream = stream;
        StreamSerializer = new StreamSerializer();
        PayloadSerializers = new Dictionary<VideoMessageType, IPayloadSerializer>
        {
            { VideoMessageType.CaptureHighlight, new HighlightPayloadSerializer(StreamSerializer) },
            { VideoMessageType.UpdateConfig, new VideoConfigUpdatePayloadSerializer(StreamSerializer) }
        };
        Semaphore = new SemaphoreSlim(1, 1);
    }

    public async Task<VideoMessage> ReadMessage(CancellationToken token)
    {
        // The wait itself ignores the token, and a read blocked on incoming data holds the permit,
        // so writes stall until it returns.
        await Semaphore.WaitAsync();
        try
        {
            var messageTypeBytes = await StreamSerializer.ReadDataAsync(4, Stream, token);
            var message = new VideoMessage
            {
                MessageType = (VideoMessageType)BitConverter.ToInt32(messageTypeBytes, 0)
            };

            // An unknown type value still casts to the enum and comes back with a null payload.
            if (PayloadSerializers.ContainsKey(message.MessageType))
                message.Payload = await PayloadSerializers[message.MessageType].ReadAsync(Stream, token);

            return message;
        }
        finally
        {
            Semaphore.Release();
        }
    }

    public async Task WriteMessage(VideoMessage videoMessage)
    {
        await Semaphore.WaitAsync();
        try
        {
            var messageType = BitConverter.GetBytes((int)videoMessage.MessageType);
            await StreamSerializer.WriteDataAsync(messageType.Length, messageType, Stream);

            if (PayloadSerializers.ContainsKey(videoMessage.MessageType))
                await PayloadSerializers[videoMessage.MessageType].WriteAsync(videoMessage.Payload, Stream);
        }
        finally
        {
            Semaphore.Release();
        }
    }

    /// <summary>
    /// Only the semaphore is released; the stream stays open and belongs to the caller.
    /// </summary>
    public void Dispose()
    {
        Semaphore.Dispose();
    }
}
