/*
 * Launcher kinds carry fixed values from 0 to 4. Providers report their kind, try to run, and
 * deinitialize.
 */
namespace DrareRix.Torritro.Internal.Launchers
{
    internal enum LaunchableProviderType
    {
        Unity = 0,
        Steam = 1,
        SteamFacepunch = 2,
        Nvidia = 3,
        Gameface = 4,
    }

    internal interface ILauncherProvider
    {
        LaunchableProviderType LauncherType { get; }

        bool TryRunningLauncher();

        void Deinit();
    }
}
