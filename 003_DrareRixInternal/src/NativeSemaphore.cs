using System;
using System.Threading;
using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    /// <summary>
    /// The pipe-connection semaphore. Named (shared with the video service) on Windows; named
    /// semaphores are not supported elsewhere, so there it is local to this process.
    /// </summary>
    internal class NativeSemaphore : INativeSemaphore
    {
        private Semaphore m_semaphore;

        public void Initialize(int initialCount, int maximumCount, string name)
        {
            m_semaphore = OperatingSystem.IsWindows()
                ? new Semaphore(initialCount, maximumCount, name)
                : new Semaphore(initialCount, maximumCount);
        }

        public void WaitOne(int? millisecondsTimeout = null) => m_semaphore.WaitOne(millisecondsTimeout ?? Timeout.Infinite);

        public void Release() => m_semaphore.Release();

        public void Dispose()
        {
            m_semaphore?.Dispose();
            m_semaphore = null;
        }
    }
}
