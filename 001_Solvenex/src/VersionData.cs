using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// The build's version strings, an asset set on MainMenu, SyncSceneLoad and GameDataMgr.
    /// A stored profile written under another profile_version can't be continued.
    /// </summary>
    public class VersionData : ScriptableObject
    {
        public string version;
        public string profile_version;
        public string pun_version;
    }
}
