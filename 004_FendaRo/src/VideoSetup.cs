/*
 * Prepares the file system and FFMpegCore before the service runs. Install first rewrites the
 * configured paths. The data folder is expanded and normalized, and the videos, temp, work and log
 * paths are placed under it. The binary folder is placed under the executable's directory. Install
 * then creates the four folders if missing and sets FFMpegCore's global temp and working folders,
 * using the binary folder only when it exists.
 */
using System.Diagnostics;
using FFMpegCore;
using FendaRo.ComLib.Configuration;

namespace FendaRo
{
    public class VideoSetup
    {
        private VideoServiceConfiguration Configuration { get; set; }
        public VideoSetup(VideoServiceConfiguration configuration)
        {
            Configuration = configuration;
        }

        public void Install()
        {
            // Must run first: the folder creation and FFOptions below use the rewritten paths.
            SetSettingsFullPath();
            CreateAndConfigureDirectory(Configuration.App.ApplicationPersistentDataPath);
            CreateAndConfigureDirectory(Configuration.Directory.VideosFolderPath);
            CreateAndConfigureDirectory(Configuration.Directory.TmpFolderPath);
            CreateAndConfigureDirectory(Configuration.Directory.WorkFolderPath);
            var ffOptions = new FFOptions
            {
                TemporaryFilesFolder = Configuration.Directory.TmpFolderPath,
                WorkingDirectory = Configuration.Directory.WorkFolderPath
            };
            if (Directory.Exists(Configuration.Directory.BinaryFolderPath))
            {
                ffOptions.BinaryFolder = Configuration.Directory.BinaryFolderPath;
            }
            FFMpegCore.GlobalFFOptions.Configure(ffOptions);
        }

        private void SetSettingsFullPath()
        {
            Configuration.App.ApplicationPersistentDataPath = FixPath(Configuration.App.ApplicationPersistentDataPath);

            // Path.Combine keeps the second part when it is rooted, so an absolute configured
            // folder is used as it stands.
            Configuration.Directory.VideosFolderPath = CombinePaths(
                Configuration.App.ApplicationPersistentDataPath,
                Configuration.Directory.VideosFolderPath);

            Configuration.Directory.TmpFolderPath = CombinePaths(
                Configuration.App.ApplicationPersistentDataPath,
                Configuration.Directory.TmpFolderPath);

            Configuration.Directory.WorkFolderPath = CombinePaths(
                Configuration.App.ApplicationPersistentDataPath,
                Configuration.Directory.WorkFolderPath);

            Configuration.Log.LogFilePath = CombinePaths(
                Configuration.App.ApplicationPersistentDataPath,
                Configuration.Log.LogFilePath);

            // Empty when the main module path is unavailable; Path.Combine then leaves the binary
            // folder relative.
            var getCurrentApplicationPath = Path.GetDirectoryName(Process.GetCurrentProcess()?.MainModule?.FileName)
                    ?? String.Empty;

            Configuration.Directory.BinaryFolderPath = CombinePaths(
                getCurrentApplicationPath,
                Configuration.Directory.BinaryFolderPath);
        }

        private void CreateAndConfigureDirectory(string path)
        {
            var expandedPath = Environment.ExpandEnvironmentVariables(path);
            if (!Directory.Exists(expandedPath))
                _ = Directory.CreateDirectory(expandedPath);
        }

        private string FixPath(string path)
        {
            // Expands %VAR% tokens and turns forward slashes into backslashes. Elsewhere
            // %localappdata%low is the user's local data folder and backslashes become slashes.
            if (!OperatingSystem.IsWindows())
                return Environment.ExpandEnvironmentVariables(path.Replace("%localappdata%low",
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    StringComparison.OrdinalIgnoreCase)).Replace(@"\", "/");
            return Environment.ExpandEnvironmentVariables(path).Replace(@"/", @"\");
        }

        private string CombinePaths(params string[] paths)
        {
            // Each part is normalized separately before joining, so mixed slashes in configuration
            // end up consistent.
            return Path.Combine(paths.Select(path => FixPath(path)).ToArray());
        }

    }
}
