/*
 * Reads and writes raw byte runs with no framing of its own; callers write their own length
 * prefixes.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FendaRo.VideoStream;

public class StreamSerializer
{
    private const int ReadChunkSize = 81920;

    /// <summary>
    /// Grows the buffer as data arrives instead of allocating the full length up front: for 200000
    /// it starts at 81920, doubles to 163840, then caps at 200000, so the returned array is exactly
    /// length bytes.
    /// </summary>
    public async Task<byte[]> ReadDataAsync(int length, Stream stream, CancellationToken token = default)
    {
        if (length < 0)
        {
            throw new InvalidDataException("Length prefix read from the stream is negative.");
        }
        var buffer = new byte[Math.Min(length, ReadChunkSize)];
        int totalRead = 0, read;
        while (totalRead < length)
        {
            if (totalRead == buffer.Length)
            {
                Array.Resize(ref buffer, (int)Math.Min(length, (long)buffer.Length * 2));
            }
            read = await stream.ReadAsync(buffer, totalRead, buffer.Length - totalRead, token);
            if (read <= 0)
            {
                break;
            }
            totalRead += read;
        }
        if (totalRead < length)
        {
            throw new IncompleteReadException();
        }
        return buffer;
    }

    /// <summary>
    /// Writes the first length bytes of data.
    /// </summary>
    public async Task WriteDataAsync(int length, byte[] data, Stream stream, CancellationToken token = default)
    {
        await stream.WriteAsync(data, 0, length, token);
    }
}
