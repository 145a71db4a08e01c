using UnityEngine;

namespace DrareRix.UnityScripts
{
    /// <summary>
    /// The settings asset loaded as Resources "TorritroSettings"; LocalConfigSystem copies these
    /// fields into the local config when a session starts.
    /// </summary>
    public class TorritroSettings : ScriptableObject
    {
        public string gameName;
        public string gameVersion;
        public string platformUrl;
        public string apiKey;
        public string betaVersion;
        public string launcherUserId;
        public string torritroToAutoStart;
        public bool runWithoutLauncher;
        public bool autoStartInTorritro;
        public TorritroLogLevel torritroLogLevel = TorritroLogLevel.Warning;
        public TorritroLogCategory torritroLogCategory = TorritroLogCategory.All;
    }
}
