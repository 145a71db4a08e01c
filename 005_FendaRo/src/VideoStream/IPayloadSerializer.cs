/*
 * Contract for per-message payload codecs: write a payload object to a stream and read one back as
 * object.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FendaRo.VideoStream;

public interface IPayloadSerializer
{
    Task WriteAsync(object payload, Stream stream, CancellationToken token = default(CancellationToken));
    Task<object> ReadAsync(Stream stream, CancellationToken token = default(CancellationToken));
}
