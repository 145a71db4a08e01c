using System.Collections.Generic;
using ND;
using Photon.Pun;
using Steamworks;

namespace Solvenex
{
    /// <summary>
    /// Steam friends and invites for the invite window. An invite is a rich-presence connect string
    /// holding the room's region, name and Photon version, which SteamGameLobbyCtrl reads on the
    /// receiving side. A friend is invited once per room; ClearInvites forgets who was invited.
    /// </summary>
    public class SteamPlatform : IPlatformInterface
    {
        private const EFriendFlags friendFlags = EFriendFlags.k_EFriendFlagImmediate;
        private readonly HashSet<string> invited = new HashSet<string>();

        /// <summary>
        /// "+connect \"region```|||room```|||version\"": a command, a space, one character, the
        /// payload and one character, the form both lobby controllers cut apart.
        /// </summary>
        public static string InviteConnectString()
        {
            string room_name = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "";
            return "+connect \"" + PhotonNetwork.CloudRegion + "```|||" + room_name + "```|||" + GameSettingMgr.singleton.pun_version + "\"";
        }

        public void InitAchievement(DDSystem ddSystem)
        {
            if (SteamManager.Initialized)
            {
                ddSystem.achievementMgr.Start_OnSteam();
            }
        }

        public int GetFriendCount()
        {
            if (!SteamManager.Initialized)
            {
                return 0;
            }
            return SteamFriends.GetFriendCount(friendFlags);
        }

        public void GetFriendInfo(ref List<FriendInfo> info)
        {
            int count = GetFriendCount();
            for (int i = 0; i < count; i++)
            {
                CSteamID friend = SteamFriends.GetFriendByIndex(i, friendFlags);
                info.Add(new FriendInfo
                {
                    ID = friend.m_SteamID.ToString(),
                    Platform = Platform.Steam,
                    FriendName = SteamFriends.GetFriendPersonaName(friend),
                    PlatformInterface = this
                });
            }
        }

        public void InviteFriendToRoom(string uniqueID)
        {
            ulong steam_id;
            if (!SteamManager.Initialized || !ulong.TryParse(uniqueID, out steam_id) || invited.Contains(uniqueID))
            {
                return;
            }
            if (SteamFriends.InviteUserToGame(new CSteamID(steam_id), InviteConnectString()))
            {
                invited.Add(uniqueID);
            }
        }

        public void AddFriend(string uniqueID)
        {
            ulong steam_id;
            if (SteamManager.Initialized && ulong.TryParse(uniqueID, out steam_id))
            {
                SteamFriends.ActivateGameOverlayToUser("friendadd", new CSteamID(steam_id));
            }
        }

        public void ClearInvites()
        {
            invited.Clear();
        }
    }
}
