/*
 * Stands in for the native pipe client with no-op operations that only log: connect and write do
 * nothing, every read returns -1 without touching the buffer, close returns false, and PipeHandle
 * is never assigned, so it stays IntPtr.Zero.
 */
using System;
using System.IO.Pipes;

namespace DrareRix.Internal
{
    internal class DummyNativePipeClient : INativePipeClient
    {
        private const string LOG_PREFIX = "DummyNativePipeClient";

        public IntPtr PipeHandle { get; }
        public void Init(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
        {
            TorritroLogManager.LogInfo($"DummyNativePipeClient Init");
        }

        public void NativeConnect(int timeout)
        {
            TorritroLogManager.LogInfo($"DummyNativePipeClient NativeConnect");
        }

        public int NativeRead(byte[] buffer, int offset, int count)
        {
            TorritroLogManager.LogInfo($"DummyNativePipeClient NativeRead");
            // Returns -1 on every call; no bytes are written into buffer.
            return -1;
        }

        public void NativeWrite(byte[] buffer, int offset, int count)
        {
            TorritroLogManager.LogInfo($"DummyNativePipeClient NativeWrite");
        }

        public bool NativeCloseHandle()
        {
            TorritroLogManager.LogInfo($"DummyNativePipeClient NativeCloseHandle");
            return false;
        }
    }
}
