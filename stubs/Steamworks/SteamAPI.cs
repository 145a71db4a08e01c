// Stand-in for Steamworks.NET: a Steam client inside the process with no user signed in.
// Stats and achievements are kept in memory; remote storage is files under
// Application.persistentDataPath/steam_remote; DLCs answer not owned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Solvenex.Tests")]

namespace Steamworks
{
    public static class SteamAPI
    {
        private static readonly Queue<Action> pending = new Queue<Action>();
        internal static bool IsInitialized { get; private set; }

        public static bool Init()
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
            pending.Clear();
        }

        /// <summary>Delivers the callbacks posted since the last run.</summary>
        public static void RunCallbacks()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++) pending.Dequeue()();
        }

        internal static void Post<T>(T param) { pending.Enqueue(() => Callback<T>.Dispatch(param)); }
    }

    public static class SteamUser
    {
        private static uint lastTicket;

        /// <summary>The client runs offline: it is not signed in to the service here.</summary>
        public static bool BLoggedOn() => false;

        /// <summary>The client's local user (an individual account in the public universe), as an offline client has one.</summary>
        public static CSteamID GetSteamID() => new CSteamID(0x0110000100000000ul + 10000001u);

        /// <summary>Without a signed-in user no ticket is issued: the invalid handle and a size of 0.</summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket, ref SteamNetworkingIdentity pSteamNetworkingIdentity)
        {
            pcbTicket = 0;
            return HAuthTicket.Invalid;
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        private static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        private static readonly List<string> unlockedSinceStore = new List<string>();

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            SteamAPI.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetStat(string pchName, out int pData) => stats.TryGetValue(pchName, out pData);

        public static bool SetStat(string pchName, int nData)
        {
            stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved) => achievements.TryGetValue(pchName, out pbAchieved);

        public static bool SetAchievement(string pchName)
        {
            if (!(achievements.TryGetValue(pchName, out bool had) && had)) unlockedSinceStore.Add(pchName);
            achievements[pchName] = true;
            return true;
        }

        /// <summary>Posts UserStatsStored_t, and UserAchievementStored_t for each achievement unlocked since the last store.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            SteamAPI.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
            foreach (var name in unlockedSinceStore) SteamAPI.Post(new UserAchievementStored_t { m_rgchAchievementName = name });
            unlockedSinceStore.Clear();
            return true;
        }
    }

    public static class SteamApps
    {
        private static readonly HashSet<uint> ownedDlcs = new HashSet<uint>();

        /// <summary>Nothing is owned unless a test marked it with SetDlcOwnedForTest.</summary>
        public static bool BIsDlcInstalled(AppId_t appID) => ownedDlcs.Contains(appID.m_AppId);

        internal static void SetDlcOwnedForTest(AppId_t appID, bool owned)
        {
            if (owned) ownedDlcs.Add(appID.m_AppId);
            else ownedDlcs.Remove(appID.m_AppId);
        }

        public static string GetCurrentGameLanguage() => "english";
    }

    public static class SteamUtils
    {
        public static string GetSteamUILanguage() => "english";

        /// <summary>No country is known without a connection: empty.</summary>
        public static string GetIPCountry() => string.Empty;
    }

    public static class SteamFriends
    {
        /// <summary>No persona names without a signed-in user: empty.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => string.Empty;

        /// <summary>No friends list without a signed-in user: 0.</summary>
        public static int GetFriendCount(EFriendFlags iFriendFlags) => 0;

        /// <summary>There is no friend at any index: the nil id.</summary>
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => CSteamID.Nil;

        /// <summary>Nobody can be invited without a signed-in user: false.</summary>
        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString) => false;

        /// <summary>No overlay is present here: nothing opens and no GameOverlayActivated_t is posted.</summary>
        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
    }

    public static class SteamRemoteStorage
    {
        private static string PathOf(string pchFile)
        {
            string dir = Path.Combine(UnityEngine.Application.persistentDataPath, "steam_remote");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, Path.GetFileName(pchFile));
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            if (pvData == null || cubData < 0 || cubData > pvData.Length) return false;
            using (var stream = File.Create(PathOf(pchFile))) stream.Write(pvData, 0, cubData);
            return true;
        }

        /// <summary>Reads at most cubDataToRead bytes; returns how many were read (0 if the file is missing).</summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            string path = PathOf(pchFile);
            if (!File.Exists(path)) return 0;
            using (var stream = File.OpenRead(path))
            {
                int total = 0, n;
                while (total < cubDataToRead && (n = stream.Read(pvData, total, cubDataToRead - total)) > 0) total += n;
                return total;
            }
        }

        public static bool FileExists(string pchFile) => File.Exists(PathOf(pchFile));
    }

    /// <summary>No HTML renderer is present: Init answers false and no browser is created.</summary>
    public static class SteamHTMLSurface
    {
        public static bool Init() => false;
        public static SteamAPICall_t CreateBrowser(string pchUserAgent, string pchUserCSS) => SteamAPICall_t.Invalid;
        public static void RemoveBrowser(HHTMLBrowser unBrowserHandle) { }
        public static void SetSize(HHTMLBrowser unBrowserHandle, uint unWidth, uint unHeight) { }
        public static void LoadURL(HHTMLBrowser unBrowserHandle, string pchURL, string pchPostData) { }
        public static void MouseMove(HHTMLBrowser unBrowserHandle, int x, int y) { }
        public static void MouseWheel(HHTMLBrowser unBrowserHandle, int nDelta) { }
        public static void MouseDown(HHTMLBrowser unBrowserHandle, ISteamHTMLSurface.EHTMLMouseButton eMouseButton) { }
        public static void MouseUp(HHTMLBrowser unBrowserHandle, ISteamHTMLSurface.EHTMLMouseButton eMouseButton) { }
        public static void MouseDoubleClick(HHTMLBrowser unBrowserHandle, ISteamHTMLSurface.EHTMLMouseButton eMouseButton) { }
    }
}
