/*
 * Picks the launcher the game was started from: it creates a provider for each supported type in a
 * fixed order and keeps the first one whose TryRunningLauncher returns true. The winning provider
 * and its type are stored in SystemData, and DeinitLauncher later calls Deinit on that stored
 * provider. LauncherProviderFactory builds providers for Gameface and Nvidia and maps each
 * provider type to a display name.
 */
using System;
using DrareRix.Torritro.Internal.Launchers;
using DrareRix.Torritro.Internal.Launchers.Gameface;
using DrareRix.Torritro.Internal.Launchers.Nvidia;
using DrareRix.Internal;

namespace DrareRix.Torritro.Internal.Launchers
{
    internal class LauncherManager
    {
        private const string LOG_PREFIX = "[LauncherManager]";

        internal static bool TryLauncherSetup(SystemData systemData)
        {
            // The order matters. Gameface is tried before Nvidia and the loop stops at the first
            // detection, so Nvidia is never initialized when Gameface is found.
            LaunchableProviderType[] launchableProviders = new LaunchableProviderType[]
            {
                LaunchableProviderType.Gameface,
                LaunchableProviderType.Nvidia,
            };

            for (int i = 0; i < launchableProviders.Length; i++)
            {
                if (TryDetectLauncher(systemData, launchableProviders[i]))
                {
                    return true;
                }
            }

            TorritroLogManager.LogInfo("No launcher used in wrapper.");
            return false;
        }

        internal static void DeinitLauncher(SystemData systemData)
        {
            systemData.launchableProvider?.Deinit();
        }

        private static bool TryDetectLauncher(SystemData systemData, LaunchableProviderType launcerType)
        {
            // A provider that is not detected is dropped without Deinit being called, and
            // systemData is left unchanged.
            var launchableProvider = LauncherProviderFactory.CreateLaunchableProvider(launcerType);
            if (launchableProvider.TryRunningLauncher())
            {
                systemData.launchableProvider = launchableProvider;
                systemData.launchableProviderType = launcerType;

                TorritroLogManager.LogVerbose($"{LOG_PREFIX} Detected: {launcerType}");
                return true;
            }

            return false;
        }
    }

    internal class LauncherProviderFactory
    {
        internal static string GetLaunchProviderAsString(LaunchableProviderType launchableProviderType)
        {
            switch (launchableProviderType)
            {
                case LaunchableProviderType.Nvidia: return "Nvidia";
                case LaunchableProviderType.Steam: return "Steam";
                // SteamFacepunch maps to the same name as Steam.
                case LaunchableProviderType.SteamFacepunch: return "Steam";
                case LaunchableProviderType.Unity: return "Unity";
                case LaunchableProviderType.Gameface: return "Gameface";
                default: return "Unknown";
            }
        }

        internal static ILauncherProvider CreateLaunchableProvider(LaunchableProviderType type)
        {
            switch (type)
            {
                case LaunchableProviderType.Nvidia:
                    return new NvidiaLauncher(type, LaunchableProviderType.Nvidia);
                case LaunchableProviderType.Gameface:
                    return new GamefaceLauncher(type);
            }

            // Types without a case above, such as Steam or Unity, throw ArgumentException.
            throw new ArgumentException($"Invalid type to CreateLaunchableProvider", nameof(type));
        }
    }
}
