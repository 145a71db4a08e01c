using System.IO.Pipes;
using System;

namespace DrareRix.Internal
{
    /// Abstract away Marshalling to remove dependancy in test project to UnityEngine
    public interface INativePipeClient
    {
        /// <summary>
        /// Exposes the raw handle that NativeCloseHandle closes.
        /// </summary>
        IntPtr PipeHandle { get; }
        void Init(string serverName, string pipeName, PipeDirection direction, PipeOptions options);
        void NativeConnect(int timeout);
        /// <summary>
        /// Returns the number of bytes read into the buffer, starting at offset.
        /// </summary>
        int NativeRead(byte[] buffer, int offset, int count);
        void NativeWrite(byte[] buffer, int offset, int count);
        bool NativeCloseHandle();
    }
}
