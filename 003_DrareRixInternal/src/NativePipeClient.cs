using System;
using System.IO.Pipes;

namespace DrareRix.Internal
{
    /// <summary>
    /// Message pipe client over .NET named pipes (Unix domain sockets off Windows).
    /// </summary>
    internal class NativePipeClient : INativePipeClient
    {
        private NamedPipeClientStream m_pipe;

        public IntPtr PipeHandle => m_pipe != null && m_pipe.IsConnected ? m_pipe.SafePipeHandle.DangerousGetHandle() : IntPtr.Zero;

        public void Init(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
        {
            m_pipe = new NamedPipeClientStream(serverName, pipeName, direction, options);
        }

        public void NativeConnect(int timeout) => m_pipe.Connect(timeout);

        public int NativeRead(byte[] buffer, int offset, int count) => m_pipe.Read(buffer, offset, count);

        public void NativeWrite(byte[] buffer, int offset, int count)
        {
            m_pipe.Write(buffer, offset, count);
            m_pipe.Flush();
        }

        public bool NativeCloseHandle()
        {
            if (m_pipe == null)
            {
                return false;
            }

            m_pipe.Dispose();
            m_pipe = null;
            return true;
        }
    }
}
