/*
 * Turns a HighlightPayload into bytes on a stream and back, sending every read and write through
 * the shared StreamSerializer. The layout is a four-byte start frame and a four-byte end frame,
 * then the highlight id and the publish URL, each as a four-byte byte count followed by its UTF-8
 * bytes. Integers go through BitConverter, so they follow the host byte order and both ends must
 * agree on it. ReadAsync consumes exactly the bytes WriteAsync emits, so the two must change
 * together.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FendaRo.VideoStream;

public class HighlightPayloadSerializer : IPayloadSerializer
{
    private StreamSerializer MessageStreamSerializer { get; set; }

    public HighlightPayloadSerializer(StreamSerializer messageStreamSerializer)
    {
        MessageStreamSerializer = messageStreamSerializer;
    }

    /// <summary>
    /// Reads the fields in write order; a negative count raises InvalidDataException, a stream
    /// ending early raises IncompleteReadException, and a zero count yields an empty string.
    /// </summary>
    public async Task<object> ReadAsync(Stream stream, CancellationToken token = default)
    {
        var lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        var start = System.BitConverter.ToInt32(lengthArray, 0);
        lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        var end = System.BitConverter.ToInt32(lengthArray, 0);
        lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        var highlightIdLength = System.BitConverter.ToInt32(lengthArray, 0);
        var data = await MessageStreamSerializer.ReadDataAsync(highlightIdLength, stream, token);
        var highlightId = Encoding.UTF8.GetString(data);

        lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        var publishUrlLength = System.BitConverter.ToInt32(lengthArray, 0);
        data = await MessageStreamSerializer.ReadDataAsync(publishUrlLength, stream, token);
        var publishUrl = Encoding.UTF8.GetString(data);

        return new HighlightPayload
        {
            StartFrame = start,
            EndFrame = end,
            HighlightId = highlightId,
            PublishUrl = publishUrl
        };
    }

    public async Task WriteAsync(object payload, Stream stream, CancellationToken token = default)
    {
        // A null payload also fails this pattern, so it surfaces as ArgumentException, not
        // ArgumentNullException.
        if(payload is not HighlightPayload highlightPayload)
            throw new System.ArgumentException("Payload is not of type HighlightPayload", nameof(payload));
        if(highlightPayload == null)
            throw new System.ArgumentNullException(nameof(highlightPayload));
        if(highlightPayload.HighlightId == null)
            throw new System.ArgumentNullException(nameof(highlightPayload.HighlightId));
        if(highlightPayload.PublishUrl == null)
            throw new System.ArgumentNullException(nameof(highlightPayload.PublishUrl));

        var startLengthArray = System.BitConverter.GetBytes(highlightPayload.StartFrame);
        var endLengthArray = System.BitConverter.GetBytes(highlightPayload.EndFrame);
        // The prefix is the UTF-8 byte count, not the character count: an id of "é" is one
        // character but two bytes.
        var highlightIdLengthArray = System.BitConverter.GetBytes(Encoding.UTF8.GetByteCount(highlightPayload.HighlightId));
        var highlightIdArray = Encoding.UTF8.GetBytes(highlightPayload.HighlightId);
        var publishUrlLengthArray = System.BitConverter.GetBytes(Encoding.UTF8.GetByteCount(highlightPayload.PublishUrl));
        var publishUrlArray = Encoding.UTF8.GetBytes(highlightPayload.PublishUrl);

        // Example: frames 10 and 20, id "ab" and an empty URL give 4+4+4+2+4+0 = 18 bytes, with a
        // final prefix of zero.
        await MessageStreamSerializer.WriteDataAsync(startLengthArray.Length, startLengthArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(endLengthArray.Length, endLengthArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(highlightIdLengthArray.Length, highlightIdLengthArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(highlightIdArray.Length, highlightIdArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(publishUrlLengthArray.Length, publishUrlLengthArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(publishUrlArray.Length, publishUrlArray, stream, token);
    }
}
