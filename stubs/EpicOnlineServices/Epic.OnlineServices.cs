// Stand-in for the Epic Online Services C# SDK: the types the game names, over a platform with no
// signed-in user. Login attempts answer Result.NotConfigured; queries answer not found.
using System;
using System.Collections.Generic;

namespace Epic.OnlineServices
{
    public enum Result
    {
        Success = 0,
        InvalidUser = 3,
        NotFound = 13,
        NotConfigured = 14,
        AuthPinGrantCode = 1005,
        MFARequired = 1007,
    }

    public enum LoginStatus { NotLoggedIn = 0, UsingLocalProfile = 1, LoggedIn = 2 }

    public enum ExternalCredentialType { Epic = 0, SteamSessionTicket = 14 }

    public sealed class Utf8String
    {
        private readonly string value;

        public Utf8String(string value) { this.value = value ?? string.Empty; }

        public static implicit operator Utf8String(string value) => value == null ? null : new Utf8String(value);
        public static implicit operator string(Utf8String value) => value?.value;

        public static bool operator ==(Utf8String a, Utf8String b) => ReferenceEquals(a, b) || (a is not null && b is not null && a.value == b.value);
        public static bool operator !=(Utf8String a, Utf8String b) => !(a == b);
        public override bool Equals(object obj) => obj is Utf8String other && this == other;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value;
    }

    public sealed class EpicAccountId
    {
        private readonly string id;
        public EpicAccountId(string id) { this.id = id; }
        public override string ToString() => id;
    }

    public sealed class ProductUserId
    {
        private readonly string id;
        public ProductUserId(string id) { this.id = id; }
        public static ProductUserId FromString(Utf8String productUserIdString) => productUserIdString == null ? null : new ProductUserId(productUserIdString);
        public override string ToString() => id;
    }

    public sealed class ContinuanceToken { }
}

namespace Epic.OnlineServices.Platform
{
    public enum NetworkStatus { Disabled = 1, Offline = 2, Online = 3 }

    public enum DesktopCrossplayStatus { Ok = 0, ServiceNotInstalled = 2 }

    public struct GetDesktopCrossplayStatusOptions { }

    public struct GetDesktopCrossplayStatusInfo
    {
        public DesktopCrossplayStatus Status { get; set; }
    }

    public sealed class PlatformInterface
    {
        private NetworkStatus networkStatus = NetworkStatus.Online;
        private readonly Auth.AuthInterface auth = new Auth.AuthInterface();
        private readonly Connect.ConnectInterface connect = new Connect.ConnectInterface();
        private readonly UserInfo.UserInfoInterface userInfo = new UserInfo.UserInfoInterface();
        private readonly Stats.StatsInterface stats = new Stats.StatsInterface();
        private readonly Friends.FriendsInterface friends = new Friends.FriendsInterface();
        private readonly CustomInvites.CustomInvitesInterface customInvites = new CustomInvites.CustomInvitesInterface();
        private readonly UI.UIInterface ui = new UI.UIInterface();

        /// <summary>The cross-play service is not installed on this machine.</summary>
        public Result GetDesktopCrossplayStatus(ref GetDesktopCrossplayStatusOptions options, out GetDesktopCrossplayStatusInfo outCrossplayStatusInfo)
        {
            // The answer is fixed whatever the machine holds, whereas the SDK reports whether the
            // desktop cross-play service is actually installed.
            outCrossplayStatusInfo = new GetDesktopCrossplayStatusInfo { Status = DesktopCrossplayStatus.ServiceNotInstalled };
            return Result.Success;
        }

        public NetworkStatus GetNetworkStatus() => networkStatus;

        public Result SetNetworkStatus(NetworkStatus status)
        {
            networkStatus = status;
            return Result.Success;
        }

        public Auth.AuthInterface GetAuthInterface() => auth;
        public Connect.ConnectInterface GetConnectInterface() => connect;
        public UserInfo.UserInfoInterface GetUserInfoInterface() => userInfo;
        public Stats.StatsInterface GetStatsInterface() => stats;
        public Friends.FriendsInterface GetFriendsInterface() => friends;
        public CustomInvites.CustomInvitesInterface GetCustomInvitesInterface() => customInvites;
        public UI.UIInterface GetUIInterface() => ui;
    }
}

namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType { ExchangeCode = 1, AccountPortal = 6, ExternalAuth = 7 }

    [Flags]
    public enum LinkAccountFlags { NoFlags = 0 }

    [Flags]
    public enum AuthScopeFlags { NoFlags = 0, BasicProfile = 1, FriendsList = 2, Presence = 4, Country = 32 }

    public struct Credentials
    {
        public LoginCredentialType Type { get; set; }
    }

    public struct LoginOptions
    {
        public Credentials? Credentials { get; set; }
        public AuthScopeFlags ScopeFlags { get; set; }
    }

    public struct PinGrantInfo
    {
        public Utf8String UserCode { get; set; }
        public Utf8String VerificationURI { get; set; }
    }

    public struct LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public EpicAccountId LocalUserId { get; set; }
        public PinGrantInfo? PinGrantInfo { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct LinkAccountCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public struct Token
    {
        public Utf8String AccessToken { get; set; }
    }

    public struct AddNotifyLoginStatusChangedOptions { }

    public struct LoginStatusChangedCallbackInfo
    {
        public LoginStatus PrevStatus { get; set; }
        public LoginStatus CurrentStatus { get; set; }
    }

    public delegate void OnLoginStatusChangedCallback(ref LoginStatusChangedCallbackInfo data);

    public struct DeletePersistentAuthOptions { }

    public struct DeletePersistentAuthCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public delegate void OnDeletePersistentAuthCallback(ref DeletePersistentAuthCallbackInfo data);

    public sealed class AuthInterface
    {
        private ulong nextNotifyId;

        /// <summary>No sign-in ever happens here, so the status never changes and the handler is not called.</summary>
        public ulong AddNotifyLoginStatusChanged(ref AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notification) => ++nextNotifyId;

        /// <summary>Nothing is stored, so there is nothing to delete.</summary>
        public void DeletePersistentAuth(ref DeletePersistentAuthOptions options, object clientData, OnDeletePersistentAuthCallback completionDelegate)
        {
            var info = new DeletePersistentAuthCallbackInfo { ResultCode = Result.NotFound };
            // The callback runs synchronously inside this call, so callers see the result before
            // the method returns; the EOS SDK instead queues completion callbacks and runs them
            // during PlatformInterface.Tick, which this stub does not have.
            completionDelegate?.Invoke(ref info);
        }
    }
}

namespace Epic.OnlineServices.Connect
{
    public struct Credentials
    {
        public Utf8String Token { get; set; }
        public ExternalCredentialType Type { get; set; }
    }

    public struct LoginOptions
    {
        public Credentials? Credentials { get; set; }
    }

    public struct LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct CreateUserCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public struct AddNotifyAuthExpirationOptions { }

    public struct AuthExpirationCallbackInfo { }

    public delegate void OnAuthExpirationCallback(ref AuthExpirationCallbackInfo data);

    public sealed class ConnectInterface
    {
        private ulong nextNotifyId;

        /// <summary>Nobody is signed in, so nothing expires and the handler is not called.</summary>
        public ulong AddNotifyAuthExpiration(ref AddNotifyAuthExpirationOptions options, object clientData, OnAuthExpirationCallback notification) => ++nextNotifyId;

        /// <summary>
        /// The id is ignored and the answer is fixed; in the SDK this reports the Connect login
        /// status of the given product user.
        /// </summary>
        public LoginStatus GetLoginStatus(ProductUserId localUserId) => LoginStatus.NotLoggedIn;
    }
}

namespace Epic.OnlineServices.UserInfo
{
    public struct QueryUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public struct QueryUserInfoCallbackInfo
    {
        public Result ResultCode { get; set; }
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public delegate void OnQueryUserInfoCallback(ref QueryUserInfoCallbackInfo data);

    public struct CopyUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public struct UserInfoData
    {
        public Utf8String DisplayName { get; set; }
    }

    public sealed class UserInfoInterface
    {
        /// <summary>Answers InvalidUser: there is no signed-in user to ask for.</summary>
        public void QueryUserInfo(ref QueryUserInfoOptions options, object clientData, OnQueryUserInfoCallback completionDelegate)
        {
            var info = new QueryUserInfoCallbackInfo { ResultCode = Result.InvalidUser, LocalUserId = options.LocalUserId, TargetUserId = options.TargetUserId };
            // The callback runs before QueryUserInfo returns, not during a later SDK tick.
            completionDelegate?.Invoke(ref info);
        }

        public Result CopyUserInfo(ref CopyUserInfoOptions options, out UserInfoData? outUserInfo)
        {
            // Both ids are ignored and nothing is ever found; in the SDK this copies out the data
            // of a user already fetched by QueryUserInfo.
            outUserInfo = null;
            return Result.NotFound;
        }
    }
}

namespace Epic.OnlineServices.Stats
{
    public struct Stat
    {
        public Utf8String Name { get; set; }
        public int Value { get; set; }
    }

    public struct CopyStatByNameOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public Utf8String Name { get; set; }
    }

    public struct IngestStatCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public delegate void OnIngestStatCompleteCallback(ref IngestStatCompleteCallbackInfo data);

    public sealed class StatsInterface
    {
        /// <summary>No stats are held without a signed-in user.</summary>
        public Result CopyStatByName(ref CopyStatByNameOptions options, out Stat? outStat)
        {
            outStat = null;
            return Result.NotFound;
        }
    }
}

namespace Epic.OnlineServices.Achievements
{
    public struct PlayerAchievement
    {
        public Utf8String AchievementId { get; set; }
        public double Progress { get; set; }
    }

    public struct OnUnlockAchievementsCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
        public uint AchievementsCount { get; set; }

        public Result? GetResultCode() => ResultCode;
    }

    public delegate void OnUnlockAchievementsCompleteCallback(ref OnUnlockAchievementsCompleteCallbackInfo data);
}

// Imported by the game; nothing from them is used.
namespace Epic.OnlineServices.Ecom { internal static class NamespaceMarker { } }
namespace Epic.OnlineServices.Lobby { internal static class NamespaceMarker { } }

namespace Epic.OnlineServices.Friends
{
    public struct GetFriendsCountOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct GetFriendAtIndexOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public int Index { get; set; }
    }

    /// <summary>The friends list is only known for a signed-in user, and nobody signs in here: it is empty.</summary>
    public sealed class FriendsInterface
    {
        public int GetFriendsCount(ref GetFriendsCountOptions options) => 0;

        public EpicAccountId GetFriendAtIndex(ref GetFriendAtIndexOptions options) => null;
    }
}

namespace Epic.OnlineServices.CustomInvites
{
    public struct AddNotifyCustomInviteAcceptedOptions { }

    public struct OnCustomInviteAcceptedCallbackInfo
    {
        public Utf8String Payload { get; set; }
    }

    public delegate void OnCustomInviteAcceptedCallback(ref OnCustomInviteAcceptedCallbackInfo data);

    public struct SetCustomInviteOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public Utf8String Payload { get; set; }
    }

    public struct SendCustomInviteOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId[] TargetUserIds { get; set; }
    }

    public struct SendCustomInviteCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public delegate void OnSendCustomInviteCallback(ref SendCustomInviteCallbackInfo data);

    public sealed class CustomInvitesInterface
    {
        private ulong nextNotifyId;

        /// <summary>Nobody signs in, so no invite arrives and the handler is not called.</summary>
        public ulong AddNotifyCustomInviteAccepted(ref AddNotifyCustomInviteAcceptedOptions options, object clientData, OnCustomInviteAcceptedCallback notificationFn) => ++nextNotifyId;

        /// <summary>A payload needs a signed-in user: InvalidUser without one.</summary>
        public Result SetCustomInvite(ref SetCustomInviteOptions options) => options.LocalUserId == null ? Result.InvalidUser : Result.Success;

        /// <summary>Answers InvalidUser: there is no signed-in user to send from.</summary>
        public void SendCustomInvite(ref SendCustomInviteOptions options, object clientData, OnSendCustomInviteCallback completionDelegate)
        {
            var info = new SendCustomInviteCallbackInfo { ResultCode = Result.InvalidUser };
            // The callback is called at once, not on a later tick as in the SDK.
            completionDelegate?.Invoke(ref info);
        }
    }
}

namespace Epic.OnlineServices.UI
{
    public struct ShowFriendsOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct ShowFriendsCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public delegate void OnShowFriendsCallback(ref ShowFriendsCallbackInfo data);

    /// <summary>No overlay is present here.</summary>
    public sealed class UIInterface
    {
        /// <summary>Answers InvalidUser: the social overlay needs a signed-in user.</summary>
        public void ShowFriends(ref ShowFriendsOptions options, object clientData, OnShowFriendsCallback completionDelegate)
        {
            var info = new ShowFriendsCallbackInfo { ResultCode = Result.InvalidUser };
            // The callback runs synchronously here, whereas in the SDK it completes later, during
            // a tick.
            completionDelegate?.Invoke(ref info);
        }
    }
}
