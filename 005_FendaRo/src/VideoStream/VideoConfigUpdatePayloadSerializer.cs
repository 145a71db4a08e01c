/*
 * Turns a VideoConfigUpdatePayload into bytes on a stream and back through the shared
 * StreamSerializer. The layout is a four-byte capture duration, then the upload URL and the token,
 * each as a four-byte UTF-8 byte count followed by its bytes. Integers follow the host byte order
 * through BitConverter. ReadAsync must consume the fields in the same order and widths that
 * WriteAsync produces them.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FendaRo.VideoStream;

public class VideoConfigUpdatePayloadSerializer : IPayloadSerializer
{
    private StreamSerializer MessageStreamSerializer { get; set; }

    public VideoConfigUpdatePayloadSerializer(StreamSerializer messageStreamSerializer)
    {
        MessageStreamSerializer = messageStreamSerializer;
    }

    /// <summary>
    /// A negative count raises InvalidDataException, a short stream raises IncompleteReadException,
    /// and a zero count gives an empty string.
    /// </summary>
    public async Task<object> ReadAsync(Stream stream, CancellationToken token = default)
    {
        var lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        // The duration is read directly, with no length prefix of its own.
        var captureDuration = System.BitConverter.ToInt32(lengthArray, 0);
        lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        var apiUpdateUploadUrlLength = System.BitConverter.ToInt32(lengthArray, 0);
        var data = await MessageStreamSerializer.ReadDataAsync(apiUpdateUploadUrlLength, stream, token);
        var apiUpdateUploadUrl = Encoding.UTF8.GetString(data);

        lengthArray = await MessageStreamSerializer.ReadDataAsync(4, stream, token);
        var appTokenLength = System.BitConverter.ToInt32(lengthArray, 0);
        data = await MessageStreamSerializer.ReadDataAsync(appTokenLength, stream, token);
        var appToken = Encoding.UTF8.GetString(data);

        return new VideoConfigUpdatePayload
        {
            CaptureDuration = captureDuration,
            ApiUpdateUploadUrl = apiUpdateUploadUrl,
            AppToken = appToken
        };
    }

    public async Task WriteAsync(object payload, Stream stream, CancellationToken token = default)
    {
        // A null payload also fails this pattern and so raises ArgumentException.
        if(payload is not VideoConfigUpdatePayload configUpdatePayload)
            throw new System.ArgumentException("Payload is not of type VideoConfigUpdatePayload", nameof(payload));
        if(configUpdatePayload == null)
            throw new System.ArgumentNullException(nameof(configUpdatePayload));
        if(configUpdatePayload.ApiUpdateUploadUrl == null)
            throw new System.ArgumentNullException(nameof(configUpdatePayload.ApiUpdateUploadUrl));
        if(configUpdatePayload.AppToken == null)
            throw new System.ArgumentNullException(nameof(configUpdatePayload.AppToken));

        var captureDurationArray = System.BitConverter.GetBytes(configUpdatePayload.CaptureDuration);
        // Counts come from GetByteCount, so multibyte characters are measured in bytes, matching
        // what the reader requests.
        var apiUpdateUploadLengthArray = System.BitConverter.GetBytes(Encoding.UTF8.GetByteCount(configUpdatePayload.ApiUpdateUploadUrl));
        var apiUpdateUploadUrlArray = Encoding.UTF8.GetBytes(configUpdatePayload.ApiUpdateUploadUrl);
        var appTokenLengthArray = System.BitConverter.GetBytes(Encoding.UTF8.GetByteCount(configUpdatePayload.AppToken));
        var appTokenArray = Encoding.UTF8.GetBytes(configUpdatePayload.AppToken);

        // Example: duration 30, URL "u" and token "tk" give 4+4+1+4+2 = 15 bytes on the stream.
        await MessageStreamSerializer.WriteDataAsync(captureDurationArray.Length, captureDurationArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(apiUpdateUploadLengthArray.Length, apiUpdateUploadLengthArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(apiUpdateUploadUrlArray.Length, apiUpdateUploadUrlArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(appTokenLengthArray.Length, appTokenLengthArray, stream, token);
        await MessageStreamSerializer.WriteDataAsync(appTokenArray.Length, appTokenArray, stream, token);
    }
}
