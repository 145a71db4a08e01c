// Stand-in for the PlayEveryWare EOS plugin (EOSManager and the sample managers the game uses) over
// the Epic stand-in: no user is ever signed in; logins answer Result.NotConfigured and the store
// owns nothing.
using System;
using System.Collections.Generic;
using Epic.OnlineServices;
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.Stats;
using UnityEngine;

namespace PlayEveryWare.EpicOnlineServices
{
    public interface IEOSOnAuthLogin
    {
        void OnAuthLogin(Epic.OnlineServices.Auth.LoginCallbackInfo loginCallbackInfo);
    }

    public interface IEOSOnConnectLogin
    {
        void OnConnectLogin(Epic.OnlineServices.Connect.LoginCallbackInfo loginCallbackInfo);
    }

    public interface IEOSSubManager { }

    public class EOSManager : MonoBehaviour
    {
        public delegate void OnAuthLoginCallback(Epic.OnlineServices.Auth.LoginCallbackInfo loginCallbackInfo);
        public delegate void OnConnectLoginCallback(Epic.OnlineServices.Connect.LoginCallbackInfo connectLoginCallbackInfo);
        public delegate void OnCreateConnectUserCallback(Epic.OnlineServices.Connect.CreateUserCallbackInfo createUserCallbackInfo);
        public delegate void OnAuthLinkExternalAccountCallback(LinkAccountCallbackInfo linkAccountCallbackInfo);

        public static readonly EOSSingleton Instance = new EOSSingleton();

        public struct CommandLineArgs
        {
            public string authPassword;
        }

        public sealed class EOSSingleton
        {
            private readonly PlatformInterface platform = new PlatformInterface();
            private readonly List<IEOSOnAuthLogin> authListeners = new List<IEOSOnAuthLogin>();
            private readonly List<IEOSOnConnectLogin> connectListeners = new List<IEOSOnConnectLogin>();
            private readonly Dictionary<Type, IEOSSubManager> managers = new Dictionary<Type, IEOSSubManager>();
            public void Init(EOSManager coroutineOwner) { }

            public PlatformInterface GetEOSPlatformInterface() => platform;

            public void AddAuthLoginListener(IEOSOnAuthLogin listener) { authListeners.Add(listener); }
            public void AddConnectLoginListener(IEOSOnConnectLogin listener) { connectListeners.Add(listener); }

            public T GetOrCreateManager<T>() where T : IEOSSubManager, new()
            {
                if (!managers.TryGetValue(typeof(T), out var manager)) managers[typeof(T)] = manager = new T();
                return (T)manager;
            }

            public EpicAccountId GetLocalUserId() => null;
            public ProductUserId GetProductUserId() => null;
            public bool HasLoggedInWithConnect() => false;
            public Token? GetUserAuthTokenForAccountId(EpicAccountId accountId) => null;

            public CommandLineArgs GetCommandLineArgsFromEpicLauncher()
            {
                var args = new CommandLineArgs();
                foreach (var arg in Environment.GetCommandLineArgs())
                    if (arg.StartsWith("-AUTH_PASSWORD=", StringComparison.Ordinal)) args.authPassword = arg.Substring("-AUTH_PASSWORD=".Length);
                return args;
            }

            public void StartLoginWithLoginTypeAndToken(LoginCredentialType loginType, string id, string token, OnAuthLoginCallback onLoginCallback)
                => StartLoginWithLoginTypeAndToken(loginType, ExternalCredentialType.Epic, id, token, onLoginCallback);

            public void StartLoginWithLoginTypeAndToken(LoginCredentialType loginType, ExternalCredentialType externalCredentialType, string id, string token, OnAuthLoginCallback onLoginCallback)
                => AuthLoginFailed(onLoginCallback);

            public void StartLoginWithLoginOptions(LoginOptions loginOptions, OnAuthLoginCallback onLoginCallback) => AuthLoginFailed(onLoginCallback);

            public void StartConnectLoginWithOptions(Epic.OnlineServices.Connect.LoginOptions connectLoginOptions, OnConnectLoginCallback onLoginCallback)
                => ConnectLoginFailed(onLoginCallback);

            public void StartConnectLoginWithEpicAccount(EpicAccountId epicAccountId, OnConnectLoginCallback onConnectLoginCallback)
                => ConnectLoginFailed(onConnectLoginCallback);

            public void CreateConnectUserWithContinuanceToken(ContinuanceToken token, OnCreateConnectUserCallback onCreateUserCallback)
                => onCreateUserCallback?.Invoke(new Epic.OnlineServices.Connect.CreateUserCallbackInfo { ResultCode = Result.NotConfigured });

            public void AuthLinkExternalAccountWithContinuanceToken(ContinuanceToken token, LinkAccountFlags linkAccountFlags, OnAuthLinkExternalAccountCallback callback)
                => callback?.Invoke(new LinkAccountCallbackInfo { ResultCode = Result.NotConfigured });

            public void OnShutdown()
            {
                authListeners.Clear();
                connectListeners.Clear();
                managers.Clear();
            }

            private void AuthLoginFailed(OnAuthLoginCallback callback)
            {
                var info = new Epic.OnlineServices.Auth.LoginCallbackInfo { ResultCode = Result.NotConfigured };
                callback?.Invoke(info);
                foreach (var listener in authListeners.ToArray()) listener.OnAuthLogin(info);
            }

            private void ConnectLoginFailed(OnConnectLoginCallback callback)
            {
                var info = new Epic.OnlineServices.Connect.LoginCallbackInfo { ResultCode = Result.NotConfigured };
                callback?.Invoke(info);
                foreach (var listener in connectListeners.ToArray()) listener.OnConnectLogin(info);
            }
        }
    }

    public class FriendData
    {
        public EpicAccountId LocalUserId;
        public EpicAccountId UserId;
        public Utf8String Name;
    }

    public class EOSFriendsManager : IEOSSubManager
    {
        public void OnLoggedIn() { }
        public void OnLoggedOut() { }
    }

    public class EOSStoreManager : IEOSSubManager
    {
        public void OnLoggedIn() { }
        public void OnLoggedOut() { }

        /// <summary>Nothing is owned: the stand-in has no store.</summary>
        public bool IsDLCOwned(string entitlementId) => false;
    }

    public class EOSAchievementManager : IEOSSubManager, IEOSOnConnectLogin
    {
        public Dictionary<ProductUserId, List<Stat>> ProductUserIdToStatsCache { get; } = new Dictionary<ProductUserId, List<Stat>>();

        public void OnConnectLogin(Epic.OnlineServices.Connect.LoginCallbackInfo loginCallbackInfo)
        {
            if (loginCallbackInfo.ResultCode == Result.Success) RefreshData();
        }

        /// <summary>The caches only hold what the service sent; nothing is sent without a signed-in user.</summary>
        public void RefreshData() { }

        public IEnumerable<PlayerAchievement> EnumerateCachedPlayerAchievement(ProductUserId productUserId) => Array.Empty<PlayerAchievement>();

        /// <summary>Answers InvalidUser: there is no signed-in user to unlock for.</summary>
        public void UnlockAchievementManually(string achievementId, OnUnlockAchievementsCompleteCallback callback)
        {
            var info = new OnUnlockAchievementsCompleteCallbackInfo { ResultCode = Result.InvalidUser, AchievementsCount = 0 };
            callback?.Invoke(ref info);
        }

        /// <summary>Answers InvalidUser, passing the list back as ClientData like the service does.</summary>
        public void IngestStat(List<Tuple<string, int>> stats, OnIngestStatCompleteCallback callback)
        {
            var info = new IngestStatCompleteCallbackInfo { ResultCode = Result.InvalidUser, ClientData = stats };
            callback?.Invoke(ref info);
        }
    }
}
