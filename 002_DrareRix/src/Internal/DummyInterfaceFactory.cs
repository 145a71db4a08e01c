/*
 * Implements IInterfaceFactory by building a new object of a fixed Dummy implementation on every
 * call, so each caller gets its own instance and none are shared. The DummyNativeHelperMethods
 * class here answers every token and highlight query with a constant string and ignores the
 * session handle it is given.
 */
using DrareRix.Torritro.Internal.Launchers.Gameface;
using DrareRix.Torritro.Internal.Launchers.Nvidia;
using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    internal class DummyInterfaceFactory : IInterfaceFactory
    {
        public IOSSystems GetIOSSystems()
        {
            return new DummyOSSystems();
        }

        public INativeHelperMethods GetNativeHelperMethods()
        {
            return new DummyNativeHelperMethods();
        }

        public INvidiaExtern CreateINvidiaExtern()
        {
            return new DummyNvidiaLauncher();
        }

        public IGamefaceExtern CreateIGamefaceExtern()
        {
            return new DummyGamefaceLauncher();
        }

        public INativePipeClient CreateINativePipeClient()
        {
            return new DummyNativePipeClient();
        }

        public INativePipeServer CreateINativePipeServer()
        {
            return new DummyNativePipeServer();
        }

        public INativeSemaphore CreateINativeSemaphore()
        {
            return new DummyNativeSemaphore();
        }

        public IProcessRunner CreateIProcessRunner()
        {
            return new DummyProcessRunner();
        }
    }

    /// <summary>
    /// Each method returns the same literal whatever sessionHandle holds, so the results cannot be
    /// used to tell sessions apart.
    /// </summary>
    internal class DummyNativeHelperMethods : INativeHelperMethods
    {
        public string GetAuthToken(TorritroHSession sessionHandle)
        {
            return "DummyToken";
        }

        public string GetLastHighlightId(TorritroHSession sessionHandle)
        {
            return "DummyHighlightId";
        }

        public string GetLastHighlightUrl(TorritroHSession sessionHandle)
        {
            return "DummyHighlightUrl";
        }
    }
}
