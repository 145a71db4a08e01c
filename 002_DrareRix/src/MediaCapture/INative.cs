/*
 * Declares setup-then-use contracts for a named pipe server, a named semaphore and an external
 * process runner. Each takes its settings in Initialize rather than in a constructor.
 */
using System;
using System.IO.Pipes;
using System.Threading;

namespace DrareRix.MediaCapture
{
    public interface INativePipeServer
    {
        void Initialize(string pipeName, CancellationToken token, uint maxNumberOfInstances, uint bufferOutSize, uint bufferInSize);
        void WaitForConnection();
        void Write(byte[] buffer, int count);
        void Disconnect();
        void Dispose();
    }

    public interface INativeSemaphore
    {
        void Initialize(int initialCount, int maximumCount, string name);
        /// <summary>
        /// The timeout defaults to null, so callers that omit it leave the length of the wait to
        /// the implementation.
        /// </summary>
        void WaitOne(int? millisecondsTimeout = null);
        void Release();
        void Dispose();
    }

    public interface IProcessRunner
    {
        void Initialize(string path, string args, string options, Action<string> errorCallback = null);
        void StartProcess();
        bool IsRunning();
        void StopProcess();
    }
}
