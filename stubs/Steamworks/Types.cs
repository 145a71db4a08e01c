// Stand-in for Steamworks.NET: ids, handles, results and the callback structs the game names.
using System;

namespace Steamworks
{
    /// <summary>
    /// Only k_EResultOK is declared in this stub, while Steamworks.NET's EResult also names the
    /// failure codes, so any other result prints only as its number.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public enum ESteamNetworkingIdentityType
    {
        k_ESteamNetworkingIdentityType_Invalid = 0,
        k_ESteamNetworkingIdentityType_SteamID = 16,
        k_ESteamNetworkingIdentityType_GenericString = 2,
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint value) { m_AccountID = value; }
        public override string ToString() => m_AccountID.ToString();
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;

        public CSteamID(ulong steamID) { m_SteamID = steamID; }

        /// <summary>The low 32 bits of the id.</summary>
        public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul));

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => !(a == b);
        public override bool Equals(object obj) => obj is CSteamID other && this == other;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);
        public uint m_HAuthTicket;

        public HAuthTicket(uint value) { m_HAuthTicket = value; }

        public static bool operator ==(HAuthTicket a, HAuthTicket b) => a.m_HAuthTicket == b.m_HAuthTicket;
        public static bool operator !=(HAuthTicket a, HAuthTicket b) => !(a == b);
        public override bool Equals(object obj) => obj is HAuthTicket other && this == other;
        public override int GetHashCode() => m_HAuthTicket.GetHashCode();
        public override string ToString() => m_HAuthTicket.ToString();
    }

    public struct HHTMLBrowser
    {
        public static readonly HHTMLBrowser Invalid = new HHTMLBrowser(0);
        public uint m_HHTMLBrowser;

        public HHTMLBrowser(uint value) { m_HHTMLBrowser = value; }

        public static bool operator ==(HHTMLBrowser a, HHTMLBrowser b) => a.m_HHTMLBrowser == b.m_HHTMLBrowser;
        public static bool operator !=(HHTMLBrowser a, HHTMLBrowser b) => !(a == b);
        public override bool Equals(object obj) => obj is HHTMLBrowser other && this == other;
        public override int GetHashCode() => m_HHTMLBrowser.GetHashCode();
        public override string ToString() => m_HHTMLBrowser.ToString();
    }

    public struct SteamNetworkingIdentity
    {
        public ESteamNetworkingIdentityType m_eType;
        private CSteamID steamID;
        private string genericString;

        /// <summary>
        /// This stub's SetSteamID only stores the id and leaves m_eType as it was, whereas the
        /// Steamworks call also sets the type to k_ESteamNetworkingIdentityType_SteamID.
        /// </summary>
        public void SetSteamID(CSteamID id) { steamID = id; }

        public bool SetGenericString(string value)
        {
            if (value == null || value.Length >= 32) return false;
            m_eType = ESteamNetworkingIdentityType.k_ESteamNetworkingIdentityType_GenericString;
            genericString = value;
            return true;
        }
    }

    public class ISteamHTMLSurface
    {
        public enum EHTMLMouseButton
        {
            eHTMLMouseButton_Left = 0,
            eHTMLMouseButton_Right = 1,
            eHTMLMouseButton_Middle = 2,
        }
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }

    public struct HTML_BrowserReady_t
    {
        public const int k_iCallback = 4501;
        public HHTMLBrowser unBrowserHandle;
    }

    public struct HTML_NeedsPaint_t
    {
        /// <summary>
        /// Only the pixel pointer and size are kept here; the Steamworks struct also carries the
        /// browser handle, the update rectangle, the scroll position, the page scale and the page
        /// serial.
        /// </summary>
        public IntPtr pBGRA;
        public uint unWide;
        public uint unTall;
    }
}
