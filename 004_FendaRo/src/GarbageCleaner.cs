/*
 * Deletes files from the configured videos folder: all of them, or only those whose file name
 * begins with "SES-" followed by a session id. The configuration can be replaced at runtime, and
 * the folder path is read again on each delete call.
 */
using FendaRo.ComLib.Configuration;
using Serilog;
using System.IO;
using System.Linq;

namespace FendaRo
{
    public class GarbageCleaner
    {
        public VideoServiceConfiguration Configuration { get; set; }
        public GarbageCleaner(VideoServiceConfiguration configuration)
        {
            Configuration = configuration;
        }

        public void UpdateVideoConfiguration(VideoServiceConfiguration configuration)
        {
            Log.Information("GarbageCleaner: UpdateVideoConfiguration");
            Configuration = configuration;
        }

        public void DeleteAllOldVideos(string sessionId = null)
        {
            CleanDirectory(Configuration.Directory.VideosFolderPath, sessionId);
        }

        // Deletes the directory's files, only those of the given session if one is set
        private void CleanDirectory(string dirPath, string sessionId = null)
        {
            // Only top-level files are enumerated, not subfolders. The test is a plain prefix, so
            // session 42 matches SES-42.mp4 and also SES-420.mp4.
            string[] allFiles = Directory.EnumerateFiles(dirPath).Where(path => sessionId == null || Path.GetFileName(path).StartsWith($"SES-{sessionId}")).ToArray();
            foreach(var file in allFiles)
            {
                File.Delete(file);
            }
        }
    }
}
