using System.Threading;
using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    /// <summary>
    /// Placeholder pipe server used before the real platform service is ready; every call only logs
    /// and does nothing.
    /// </summary>
    internal class DummyNativePipeServer : INativePipeServer
    {
        public void Initialize(string pipeName, CancellationToken token, uint maxNumberOfInstances, uint bufferOutSize, uint bufferInSize)
        {
            TorritroLogManager.LogInfo($"DummyNativePipeServer Initialize");
        }

        public void WaitForConnection()
        {
            TorritroLogManager.LogInfo($"DummyNativePipeServer WaitForConnection");
        }

        public void Write(byte[] buffer, int count)
        {
            TorritroLogManager.LogInfo($"DummyNativePipeServer Write");
        }

        public void Disconnect()
        {
            TorritroLogManager.LogInfo($"DummyNativePipeServer Disconnect");
        }

        public void Dispose()
        {
            TorritroLogManager.LogInfo($"DummyNativePipeServer Dispose");
        }
    }
}
