using FendaRo.ComLib.Configuration;
using System;
using System.Threading;

namespace FendaRo
{
    /// <summary>
    /// Owns the shared pipe-connection semaphore and the cancellation source that stops the
    /// service.
    /// </summary>
    public class ServiceLifecycle : IDisposable
    {
        public Semaphore Semaphore { get; private set; }
        private CancellationTokenSource CancellationTokenSource { get; set; }

        public ServiceLifecycle(VideoServiceConfiguration configuration)
        {
            // Named system semaphore with count 1, so every holder of the same name is limited to
            // one holder at a time.
            // Named semaphores exist only on Windows; elsewhere an unnamed one serves this process.
            Semaphore = OperatingSystem.IsWindows()
                ? new Semaphore(1, 1, configuration.Network.PipeConnectionSemaphore)
                : new Semaphore(1, 1);
            CancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationToken CancellationToken => CancellationTokenSource.Token;

        /// <summary>
        /// Must be called before Dispose; cancelling a disposed source throws.
        /// </summary>
        public void Stop()
        {
            CancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            CancellationTokenSource.Dispose();
            Semaphore.Close();
            Semaphore.Dispose();
        }
    }
}
