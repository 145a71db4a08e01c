using System;
using System.IO;
using System.IO.Pipes;
using DrareRix.Internal;

namespace DrareRix.MediaCapture
{
    /// <summary>
    /// A write/read Stream over an INativePipeClient, so the message handler can write to the
    /// video service's pipe through the platform's pipe implementation.
    /// </summary>
    internal class CustomNamedPipeClientStream : Stream
    {
        private readonly INativePipeClient m_pipeClient;
        private readonly PipeDirection m_direction;
        private bool m_isConnected;

        public CustomNamedPipeClientStream(INativePipeClient pipeClient, string serverName, string pipeName, PipeDirection direction, PipeOptions options)
        {
            m_pipeClient = pipeClient ?? throw new ArgumentNullException(nameof(pipeClient));
            m_direction = direction;
            m_pipeClient.Init(serverName, pipeName, direction, options);
        }

        public bool IsConnected => m_isConnected;

        public void Connect(int timeout)
        {
            m_pipeClient.NativeConnect(timeout);
            m_isConnected = true;
        }

        public override bool CanRead => m_direction != PipeDirection.Out;
        public override bool CanWrite => m_direction != PipeDirection.In;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => m_pipeClient.NativeRead(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => m_pipeClient.NativeWrite(buffer, offset, count);

        public override void Flush() { }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_pipeClient.NativeCloseHandle();
                m_isConnected = false;
            }
            base.Dispose(disposing);
        }
    }
}
