using DrareRix.MediaCapture;
using DrareRix.Torritro.Internal.Launchers.Gameface;
using DrareRix.Torritro.Internal.Launchers.Nvidia;
using UnityEngine;

namespace DrareRix.Internal
{
    /// <summary>
    /// The IInterfaceFactory component carried by the Resources prefab "TorritroUnityManager".
    /// Hands out the native helpers and the platform pipe, semaphore and process services. No
    /// launcher SDK ships with this build, so the launcher externs are the not-detected ones.
    /// </summary>
    public class TorritroInterfaceFactory : MonoBehaviour, IInterfaceFactory
    {
        private readonly OSSystems m_osSystems = new OSSystems();
        private readonly NativeHelperMethods m_nativeHelperMethods = new NativeHelperMethods();

        public IOSSystems GetIOSSystems() => m_osSystems;

        public INativeHelperMethods GetNativeHelperMethods() => m_nativeHelperMethods;

        public INvidiaExtern CreateINvidiaExtern() => new DummyNvidiaLauncher();

        public IGamefaceExtern CreateIGamefaceExtern() => new DummyGamefaceLauncher();

        public INativePipeServer CreateINativePipeServer() => new NativePipeServer();

        public INativePipeClient CreateINativePipeClient() => new NativePipeClient();

        public INativeSemaphore CreateINativeSemaphore() => new NativeSemaphore();

        public IProcessRunner CreateIProcessRunner() => new ProcessRunner();
    }
}
