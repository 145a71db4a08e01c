using System.IO.Pipes;
using System.Threading;
using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    /// <summary>
    /// Image pipe server over .NET named pipes; the video service connects to it as a client.
    /// </summary>
    internal class NativePipeServer : INativePipeServer
    {
        private NamedPipeServerStream m_pipe;
        private CancellationToken m_token;

        public void Initialize(string pipeName, CancellationToken token, uint maxNumberOfInstances, uint bufferOutSize, uint bufferInSize)
        {
            m_token = token;
            m_pipe = new NamedPipeServerStream(pipeName, PipeDirection.Out, (int)maxNumberOfInstances, PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous, (int)bufferInSize, (int)bufferOutSize);
        }

        public void WaitForConnection() => m_pipe.WaitForConnectionAsync(m_token).GetAwaiter().GetResult();

        public void Write(byte[] buffer, int count) => m_pipe.Write(buffer, 0, count);

        public void Disconnect()
        {
            if (m_pipe != null && m_pipe.IsConnected)
            {
                m_pipe.Disconnect();
            }
        }

        public void Dispose()
        {
            m_pipe?.Dispose();
            m_pipe = null;
        }
    }
}
