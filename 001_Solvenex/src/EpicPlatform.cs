/*
 * Wraps Epic Online Services calls from the PlayEveryWare EOSManager behind IPlatformInterface, so
 * EOSManager must be set up before an instance is made. The constructor subscribes to accepted
 * invites once, and every later accept goes straight to the lobby controller. Friends are read by
 * index up to the reported count. Invites are two calls in order: setting the payload, then
 * sending it. The invited set is only filled from the asynchronous send callback.
 */
using System.Collections.Generic;
using Epic.OnlineServices;
using Epic.OnlineServices.CustomInvites;
using Epic.OnlineServices.Friends;
using Epic.OnlineServices.UI;
using ND;
using PlayEveryWare.EpicOnlineServices;

namespace Solvenex
{
    /// <summary>
    /// Epic friends and invites for the invite window. Invites are Epic custom invites carrying
    /// the same connect string as on Steam; an accepted invite is handed to the lobby controller.
    /// A friend is invited once per room; ClearInvites forgets who was invited.
    /// </summary>
    public class EpicPlatform : IPlatformInterface
    {
        private readonly HashSet<string> invited = new HashSet<string>();

        public EpicPlatform()
        {
            var options = new AddNotifyCustomInviteAcceptedOptions();
            // The client data is null because the handler is an instance method and needs no
            // context.
            EOSManager.Instance.GetEOSPlatformInterface().GetCustomInvitesInterface().AddNotifyCustomInviteAccepted(ref options, null, OnCustomInviteAccepted);
        }

        private void OnCustomInviteAccepted(ref OnCustomInviteAcceptedCallbackInfo info)
        {
            // The payload is cast to string so CustomInviteData carries a plain string for the
            // lobby controller.
            NetworkMgr.gameLobbyCtrl.CustomInviteAccepted(new CustomInviteData { Payload = (string)info.Payload });
        }

        public void InitAchievement(DDSystem ddSystem)
        {
            ddSystem.achievementMgr.Start_OnEpic();
        }

        public int GetFriendCount()
        {
            var options = new GetFriendsCountOptions { LocalUserId = EOSManager.Instance.GetLocalUserId() };
            return EOSManager.Instance.GetEOSPlatformInterface().GetFriendsInterface().GetFriendsCount(ref options);
        }

        public void GetFriendInfo(ref List<FriendInfo> info)
        {
            FriendsInterface friends = EOSManager.Instance.GetEOSPlatformInterface().GetFriendsInterface();
            // The count is read once, and the loop asks for each index below it.
            int count = GetFriendCount();
            for (int i = 0; i < count; i++)
            {
                var options = new GetFriendAtIndexOptions { LocalUserId = EOSManager.Instance.GetLocalUserId(), Index = i };
                EpicAccountId friend = friends.GetFriendAtIndex(ref options);
                // Entries whose account id comes back null are skipped, so the list can be shorter
                // than the count.
                if (friend == null)
                {
                    continue;
                }
                // The caller's list is appended to, not cleared. The account id string is used as
                // both ID and display name, since no name lookup is done.
                info.Add(new FriendInfo
                {
                    ID = friend.ToString(),
                    Platform = Platform.Epic,
                    FriendName = friend.ToString(),
                    PlatformInterface = this
                });
            }
        }

        public void InviteFriendToRoom(string uniqueID)
        {
            // An empty id, or one already invited since the last ClearInvites, sends nothing.
            if (string.IsNullOrEmpty(uniqueID) || invited.Contains(uniqueID))
            {
                return;
            }
            CustomInvitesInterface invites = EOSManager.Instance.GetEOSPlatformInterface().GetCustomInvitesInterface();
            ProductUserId local = EOSManager.Instance.GetProductUserId();
            var setOptions = new SetCustomInviteOptions { LocalUserId = local, Payload = SteamPlatform.InviteConnectString() };
            // The payload is set on the interface before sending, because the send carries the
            // invite last set for the local user. If setting fails, no invite goes out.
            if (invites.SetCustomInvite(ref setOptions) != Result.Success)
            {
                return;
            }
            var sendOptions = new SendCustomInviteOptions { LocalUserId = local, TargetUserIds = new[] { ProductUserId.FromString(uniqueID) } };
            invites.SendCustomInvite(ref sendOptions, null, (ref SendCustomInviteCallbackInfo result) =>
            {
                // The id is recorded only once the send succeeds, so a failed send can be tried
                // again. Until the callback runs, a second call sends again.
                if (result.ResultCode == Result.Success)
                {
                    invited.Add(uniqueID);
                }
            });
        }

        /// <summary>
        /// Epic has no friend request call for games; the social overlay is opened instead.
        /// </summary>
        public void AddFriend(string uniqueID)
        {
            var options = new ShowFriendsOptions { LocalUserId = EOSManager.Instance.GetLocalUserId() };
            EOSManager.Instance.GetEOSPlatformInterface().GetUIInterface().ShowFriends(ref options, null, (ref ShowFriendsCallbackInfo result) => { });
        }

        public void ClearInvites()
        {
            // Emptying the set lets every friend be invited again.
            invited.Clear();
        }
    }
}
