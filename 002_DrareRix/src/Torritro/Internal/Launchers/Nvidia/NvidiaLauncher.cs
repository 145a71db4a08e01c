/*
 * Detects a cloud streaming session by initializing the runtime SDK through an INvidiaExtern from
 * the interface factory, and counts only gfnSuccess as detection. TryRunningLauncher caches a
 * positive result. Deinit shuts the SDK down only when that cached flag is set, then clears the
 * flag so the next call initializes again.
 */
using System;
using DrareRix.Torritro.Internal.Launchers;
using DrareRix.Internal;

namespace DrareRix.Torritro.Internal.Launchers.Nvidia
{
    internal class NvidiaLauncher : ILauncherProvider
    {
        private const string LOG_PREFIX = "[NVIDIA LNCR]";
        private INvidiaExtern m_iInvidiaExtern;
        private LaunchableProviderType m_launcherType;
        private LaunchableProviderType m_authSource;
        private bool m_isLauncherRunning = false;

        LaunchableProviderType ILauncherProvider.LauncherType => m_launcherType;

        internal NvidiaLauncher(LaunchableProviderType launcherType, LaunchableProviderType authSource)
        {
            m_iInvidiaExtern = TorritroUnityManager.TorritroInterfaceFactory.CreateINvidiaExtern();
            // On a null extern the constructor returns early with the fields at their defaults.
            // Later calls into the extern then throw inside the try blocks and are logged.
            if (m_iInvidiaExtern == null)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} failed to create INvidiaExtern!");
                return;
            }
            
            m_launcherType = launcherType;
            m_authSource = authSource;
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} LauncherProvider constructor: {m_launcherType}");
        }

        public void Deinit()
        {
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} Deinit");

            if (m_isLauncherRunning)
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling: gfnShutdownSdk");
                // Shutdown failures are only logged, the flag is still cleared afterward, and the
                // returned error code is not inspected.
                try
                {
                    var result = m_iInvidiaExtern.GfnShutdownSdk();
                }
                catch (Exception e)
                {
                    TorritroLogManager.LogError($"{LOG_PREFIX} Caught: {e}");
                }
            }

            m_isLauncherRunning = false;
        }

        public bool TryRunningLauncher()
        {
            if(!m_isLauncherRunning)
            {
                m_isLauncherRunning = InitNvidiaSDK();
            }

            return m_isLauncherRunning;
        }

        private bool InitNvidiaSDK()
        {
            // Preset to gfnInitFailure so that if the extern throws, the finally block sees a
            // failure and logs it as an error.
            var gfnResult = NvidiaDefinitions.GfnRuntimeError.gfnInitFailure;
            var displayLanguage = NvidiaDefinitions.GetLanguage();
            var isDetected = false;

            try
            {
                gfnResult = m_iInvidiaExtern.GfnInitializeRuntimeSdk(displayLanguage);
            }
            catch (DllNotFoundException e)
            {
                // A missing native library is logged as a warning here, and the finally block then
                // logs gfnInitFailure as an error as well.
                TorritroLogManager.LogWarning($"{LOG_PREFIX} @InitNvidiaSDK, Exception Caught: {e.Message} was not found");
            }
            catch (Exception e)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @InitNvidiaSDK, Caught: {e}");
            }
            finally
            {
                // Only gfnSuccess counts. Client-only, cloud-only and gfnTorritroDummy results are
                // logged verbosely but still return false. For example, DummyNvidiaLauncher
                // returns gfnTorritroDummy, so LauncherManager moves on to the next type.
                if (gfnResult == NvidiaDefinitions.GfnRuntimeError.gfnSuccess)
                {
                    isDetected = true;
                    TorritroLogManager.LogVerbose($"{LOG_PREFIX} @InitNvidiaSDK, result: {gfnResult}");
                }
                else if(gfnResult == NvidiaDefinitions.GfnRuntimeError.gfnInitSuccessClientOnly ||
                    gfnResult == NvidiaDefinitions.GfnRuntimeError.gfnInitSuccessCloudOnly)
                {
                    TorritroLogManager.LogVerbose($"{LOG_PREFIX} @InitNvidiaSDK, result: {gfnResult}");
                }
                else if(gfnResult == NvidiaDefinitions.GfnRuntimeError.gfnTorritroDummy)
                {
                    TorritroLogManager.LogVerbose($"{LOG_PREFIX} @InitNvidiaSDK, result: {gfnResult}");
                }
                else
                {
                    TorritroLogManager.LogError($"{LOG_PREFIX} @InitNvidiaSDK, result: {gfnResult}");
                }
            }

            return isDetected;
        }
    }
}
