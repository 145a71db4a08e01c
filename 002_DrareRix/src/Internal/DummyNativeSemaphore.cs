using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    /// <summary>
    /// Placeholder semaphore used before the real platform service is ready; waits return at once.
    /// </summary>
    internal class DummyNativeSemaphore : INativeSemaphore
    {
        public void Initialize(int initialCount, int maximumCount, string name)
        {
            TorritroLogManager.LogInfo($"DummyNativeSemaphore Initialize");
        }

        public void WaitOne(int? millisecondsTimeout = null)
        {
            TorritroLogManager.LogInfo($"DummyNativeSemaphore WaitOne");
        }

        public void Release()
        {
            TorritroLogManager.LogInfo($"DummyNativeSemaphore Release");
        }

        public void Dispose()
        {
            TorritroLogManager.LogInfo($"DummyNativeSemaphore Dispose");
        }
    }
}
