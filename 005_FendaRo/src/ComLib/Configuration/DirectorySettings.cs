/*
 * Serializable holder of four folder paths, kept as plain strings with no checks or defaults.
 */
using System;

namespace FendaRo.ComLib.Configuration
{
    [Serializable]
    public class DirectorySettings
    {
        public string VideosFolderPath;
        public string BinaryFolderPath;
        public string TmpFolderPath;
        public string WorkFolderPath;
    }
}
