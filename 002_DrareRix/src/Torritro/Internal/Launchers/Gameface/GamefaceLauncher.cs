/*
 * Detects a Gameface launch by asking an IGamefaceExtern from the interface factory for a cloud
 * token, and treats any non-empty token as detection. TryRunningLauncher caches a positive result
 * until Deinit clears it.
 */
using System;
using DrareRix.Torritro.Internal.Launchers;
using DrareRix.Internal;

namespace DrareRix.Torritro.Internal.Launchers.Gameface
{
    internal class GamefaceLauncher : ILauncherProvider
    {
        private const string LOG_PREFIX = "[GAMEFACE LNCR]";
        private IGamefaceExtern m_gamefaceExtern;
        private LaunchableProviderType m_launcherType;
        private bool m_isLauncherRunning = false;

        LaunchableProviderType ILauncherProvider.LauncherType => m_launcherType;

        internal GamefaceLauncher(LaunchableProviderType launcherType)
        {
            m_gamefaceExtern = TorritroUnityManager.TorritroInterfaceFactory.CreateIGamefaceExtern();
            // On a null extern the constructor returns early and leaves the launcher type at its
            // default. A later detection call then throws inside the try in IsRunningInGameface,
            // and detection reports false.
            if (m_gamefaceExtern == null)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} failed to create!");
                return;
            }

            m_launcherType = launcherType;
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} LauncherProvider constructor: {m_launcherType}");
        }

        public void Deinit()
        {
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} Deinit");

            m_isLauncherRunning = false;
        }

        public bool TryRunningLauncher()
        {
            // The extern is queried again only while nothing has been detected, so repeated calls
            // after a success skip it.
            if(!m_isLauncherRunning)
            {
                m_isLauncherRunning = IsRunningInGameface();
            }

            return m_isLauncherRunning;
        }

        private bool IsRunningInGameface()
        {
            var isDetected = false;

            try
            {
                isDetected = !string.IsNullOrEmpty(m_gamefaceExtern.GetCloudToken());
            }
            catch (Exception e)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @InitGameface, Caught: {e}");
            }

            return isDetected;
        }
    }
}
