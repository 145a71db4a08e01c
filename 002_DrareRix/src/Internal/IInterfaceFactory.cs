/*
 * Lists the platform services the SDK obtains from one place: two Get methods for OS systems and
 * native helpers, and six Create methods for the vendor externs, pipe server and client, semaphore
 * and process runner.
 */
using DrareRix.Torritro.Internal.Launchers.Gameface;
using DrareRix.Torritro.Internal.Launchers.Nvidia;
using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    public interface IInterfaceFactory
    {
        /// <summary>
        /// TorritroSessionActivateParams calls this to fill in the native window handle.
        /// </summary>
        IOSSystems GetIOSSystems();
        INativeHelperMethods GetNativeHelperMethods();
        INvidiaExtern CreateINvidiaExtern();
        IGamefaceExtern CreateIGamefaceExtern();
        INativePipeServer CreateINativePipeServer();
        INativePipeClient CreateINativePipeClient();
        INativeSemaphore CreateINativeSemaphore();
        IProcessRunner CreateIProcessRunner();
    }
}
