/*
 * Signs the player in to Epic Online Services with a Steam session ticket when crossplay is
 * chosen, then connects the account and registers an Epic platform. Start initializes the EOS
 * manager and registers the status and listener callbacks. If desktop crossplay status is Ok, it
 * passes the Steam ID and hex ticket to an external-auth login. The shared auth callback sends a
 * successful login on to StartConnectLogin, which adds Platform.Epic to
 * PlatformManager.PlatformInterfaces. The connect-login listener then notifies the friends and
 * store managers and queries the user's own info to set the lobby display name.
 */
using System;
using ND;
using Photon.Pun;
using PlayEveryWare.EpicOnlineServices;
using Solvenex;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using UnityEngine;
using UnityEngine.UI;
using Epic.OnlineServices.UserInfo;
using Steamworks;


/// <summary>
/// Implements both the auth and connect login listener interfaces, and
/// RegisterLoginChangedCallbacks registers this object with EOSManager for both.
/// </summary>
public class EOSAuthorization : MonoBehaviour, PlayEveryWare.EpicOnlineServices.IEOSOnAuthLogin, PlayEveryWare.EpicOnlineServices.IEOSOnConnectLogin
{
    [SerializeField] private EOSManager _eosManager;
    /// <summary>
    /// PlayerPrefs key for the crossplay choice; PlatformManager keeps its own copy of the same
    /// text.
    /// </summary>
    private const string _crossPlatformString = "crossplay";
    
    /// <summary>
    /// Handle of the Steam ticket issued so far; while it is not Invalid, GetSessionTicket returns
    /// the cached string instead of requesting a new ticket.
    /// </summary>
    private HAuthTicket sessionTicketHandle = HAuthTicket.Invalid;
    private string sessionTicketString;
    /// <summary>
    /// Set in OnConnectLogin so that OnQueryUserInfoCompleted can call CopyUserInfo on the same
    /// interface.
    /// </summary>
    private UserInfoInterface UserInfoHandle;

    private void Start()
    {
        // Init with the serialized manager comes before the registration below, which reads the
        // platform interface from EOSManager.Instance.
        EOSManager.Instance.Init(_eosManager);
        RegisterLoginChangedCallbacks();
        
        
        // A login starts here only when the crossplay setting is opted in; otherwise Start ends
        // after registering callbacks.
        if (PlayerPrefs.GetInt(_crossPlatformString) == (int)BoolNumber.Ture)
        {
            Epic.OnlineServices.Platform.GetDesktopCrossplayStatusOptions crossplayStatusOptions = new Epic.OnlineServices.Platform.GetDesktopCrossplayStatusOptions();
            var platformInterface = EOSManager.Instance.GetEOSPlatformInterface();
            Epic.OnlineServices.Platform.GetDesktopCrossplayStatusInfo crossplayStatusInfo;
            // The status comes back through the out parameter; any value other than Ok is logged,
            // and no login is attempted.
            platformInterface.GetDesktopCrossplayStatus(ref crossplayStatusOptions, out crossplayStatusInfo);
            if (crossplayStatusInfo.Status == Epic.OnlineServices.Platform.DesktopCrossplayStatus.Ok)
            {
                Debug.Log("Crossplay OK");
                // The shared static callback decides what follows the auth result, including the
                // connect step.
                StartLoginWithSteam(StartLoginWithLoginTypeAndTokenCallback);
            }
            else
            {
                Debug.Log("Crossplay failed with status: " + crossplayStatusInfo.Status);
            }
        }
    }

    private void RegisterLoginChangedCallbacks()
    {
        Epic.OnlineServices.Auth.AddNotifyLoginStatusChangedOptions loginStatusOptions = new Epic.OnlineServices.Auth.AddNotifyLoginStatusChangedOptions();
        // A status change into NotLoggedIn logs out the friends and store managers.
        EOSManager.Instance.GetEOSPlatformInterface().GetAuthInterface().AddNotifyLoginStatusChanged(ref loginStatusOptions, null, OnLoginStatusChangedCallback);

        Epic.OnlineServices.Connect.AddNotifyAuthExpirationOptions expirationOptions = new Epic.OnlineServices.Connect.AddNotifyAuthExpirationOptions();
        // When the expiry notice arrives, the handler reruns the connect login with the current
        // Epic account.
        EOSManager.Instance.GetEOSPlatformInterface().GetConnectInterface().AddNotifyAuthExpiration(ref expirationOptions, null, OnAuthExpirationCallback);
            
        EOSManager.Instance.AddConnectLoginListener(this);
        EOSManager.Instance.AddAuthLoginListener(this);

        EOSAchievementManager _eosAchievementManager = EOSManager.Instance.GetOrCreateManager<EOSAchievementManager>();
        // The achievement manager also listens for connect logins, alongside this object.
        EOSManager.Instance.AddConnectLoginListener(_eosAchievementManager);
    }
    
    private void OnLoginStatusChangedCallback(ref Epic.OnlineServices.Auth.LoginStatusChangedCallbackInfo data)
        {
            Debug.Log("Prev Login Status: " + data.PrevStatus.ToString());
            Debug.Log("New Login Status: " + data.CurrentStatus.ToString());
            // Only the change into NotLoggedIn triggers any action; every other status change is
            // just logged.
            if (data.CurrentStatus == LoginStatus.NotLoggedIn)
            {
                EOSManager.Instance.GetOrCreateManager<EOSFriendsManager>().OnLoggedOut();
                EOSManager.Instance.GetOrCreateManager<EOSStoreManager>().OnLoggedOut();
            }
        }
    
        private void OnAuthExpirationCallback(ref Epic.OnlineServices.Connect.AuthExpirationCallbackInfo data)
        {
            // StartConnectLogin calls this lambda only on its create-user retry path, so a direct
            // success or failure logs nothing from here.
            StartConnectLogin(connectLoginCallback =>
            {
                Debug.Log("Connect Login Result Code: " + connectLoginCallback.ResultCode.ToString());
            });   
        }
        
        public void OnAuthLogin(Epic.OnlineServices.Auth.LoginCallbackInfo loginCallbackInfo)
        {
            // Only logs; StartLoginWithLoginTypeAndTokenCallback acts on the auth result.
            Debug.Log("Auth Login Result Code: " + loginCallbackInfo.ResultCode.ToString());
        }

        public void OnConnectLogin(Epic.OnlineServices.Connect.LoginCallbackInfo loginCallbackInfo)
        {
            Debug.Log("Connect Login Result Code: " + loginCallbackInfo.ResultCode.ToString());
            // On success the friends and store managers are told first, then the user's own info
            // is queried, with the local Epic account as both the asker and the target.
            if (loginCallbackInfo.ResultCode == Result.Success) {
                EOSManager.Instance.GetOrCreateManager<EOSFriendsManager>().OnLoggedIn();
                EOSManager.Instance.GetOrCreateManager<EOSStoreManager>().OnLoggedIn();

                UserInfoHandle = EOSManager.Instance.GetEOSPlatformInterface().GetUserInfoInterface();
                var options = new QueryUserInfoOptions
                {
                    LocalUserId = EOSManager.Instance.GetLocalUserId(),
                    TargetUserId = EOSManager.Instance.GetLocalUserId()
                };
                // The result arrives asynchronously in OnQueryUserInfoCompleted.
                UserInfoHandle.QueryUserInfo(ref options, null, OnQueryUserInfoCompleted);
            }
        }
        
        private void OnQueryUserInfoCompleted(ref QueryUserInfoCallbackInfo data)
        {
            // A failed query leaves EpicGameLobbyCtrl.DisplayName unchanged.
            if (data.ResultCode != Result.Success)
            {
                Debug.LogErrorFormat("Friends (OnQueryUserInfoCompleted): Error calling QueryUserInfo: " + data.ResultCode);
                return;
            }

            Debug.Log("Friends (OnQueryUserInfoCompleted): QueryUserInfo successful");

            // Data is returned as a pointer, which must be copied using CopyUserInfo
            CopyUserInfoOptions copyUserInfoOptions = new CopyUserInfoOptions
            {
                LocalUserId = data.LocalUserId,
                TargetUserId = data.TargetUserId
            };

            Result copyUserInfoResult = UserInfoHandle.CopyUserInfo(ref copyUserInfoOptions, out UserInfoData? copyUserInfo);
            if (copyUserInfoResult != Result.Success)
            {
                Debug.LogErrorFormat("Friends (OnQueryUserInfoCompleted): CopyUserInfo error: {0}", copyUserInfoResult);
                return;
            }

            // If the copy yields no value, Name is null, and that null becomes the lobby display
            // name.
            FriendData foundUser = new FriendData
            {
                LocalUserId = data.LocalUserId,
                UserId = data.TargetUserId,
                Name = copyUserInfo.HasValue ? copyUserInfo?.DisplayName : null
            };

            // Only the display name is kept; the FriendData object is not stored anywhere.
            EpicGameLobbyCtrl.DisplayName = foundUser.Name;
        }

    /// <summary>
    /// A Success result only sets the network to Online; any other result falls back to an account
    /// portal login that reports to AccountPortalCallback.
    /// </summary>
    private static void PersistentLoginCallback(GetPlatformIDResult arg1, string arg2, PlayEveryWare.EpicOnlineServices.EOSManager.OnConnectLoginCallback onConnectLoginCallback)
    {
        if (arg1 == GetPlatformIDResult.Success)
        {
            EOSManager.Instance.GetEOSPlatformInterface().SetNetworkStatus(Epic.OnlineServices.Platform.NetworkStatus.Online);
            Debug.Log($"Result:{arg1}, LocalUserID: {arg2}");
            return;
        }

        LoginToEpic(Epic.OnlineServices.Auth.LoginCredentialType.AccountPortal, AccountPortalCallback);
    }
    
    /// <summary>
    /// Final step of the account portal fallback; LoginToEpic can call it twice for one login, once
    /// after auth and once after the connect step.
    /// </summary>
    private static void AccountPortalCallback(GetPlatformIDResult arg1, string arg2, PlayEveryWare.EpicOnlineServices.EOSManager.OnConnectLoginCallback onConnectLoginCallback)
    {
        var platformInterface = EOSManager.Instance.GetEOSPlatformInterface();
        if (arg1 == GetPlatformIDResult.Success)
        {
            platformInterface.SetNetworkStatus(Epic.OnlineServices.Platform.NetworkStatus.Online);
            Debug.Log($"Result:{arg1}, LocalUserID: {arg2}");
        }
        else
        {
            Debug.Log("Account portal login failed");
        }
    }
    
    /// <summary>
    /// Returns only the account ID part of the local Steam ID, as decimal text.
    /// </summary>
    private string GetSteamID()
    {
        return SteamUser.GetSteamID().GetAccountID().ToString();
    }
    
    private string GetSessionTicket()
    {
        // Once a ticket exists, the cached text is reused, so later logins send the same ticket.
        if (sessionTicketHandle != HAuthTicket.Invalid)
        {
            return sessionTicketString;
        }
        
        // The first request uses a 1024-byte buffer; Steam reports the size it actually needs
        // through outTicketSize.
        int sessionTicketSize = 1024;
        byte[] sessionTicketBuffer = new byte[sessionTicketSize];
        uint outTicketSize = 0;
        
        // This is required for Friends feature
        SteamNetworkingIdentity steamId = new SteamNetworkingIdentity();
        steamId.m_eType = ESteamNetworkingIdentityType.k_ESteamNetworkingIdentityType_GenericString;
        steamId.SetSteamID(SteamUser.GetSteamID());
        // The ticket is issued for an identity that holds both the local Steam ID and this generic
        // string.
        steamId.SetGenericString("epiconlineservices");

        sessionTicketHandle = SteamUser.GetAuthSessionTicket(sessionTicketBuffer, sessionTicketSize, out outTicketSize, ref steamId);
        // For example, an outTicketSize of 1500 grows the buffer to 1500 bytes before the second
        // request.
        if (outTicketSize > sessionTicketSize)
        {
            // try again with a bigger buffer, following the outTicketSize returned. https://partner.steamgames.com/doc/api/ISteamUser#GetTicketForWebApi
            SteamUser.CancelAuthTicket(sessionTicketHandle);
            sessionTicketSize = (int)outTicketSize;
            Array.Resize(ref sessionTicketBuffer, sessionTicketSize);
            sessionTicketHandle = SteamUser.GetAuthSessionTicket(sessionTicketBuffer, sessionTicketSize, out outTicketSize, ref steamId);
        }

        // Now we resize the ticket buffer to the size that was returned and convert it to a string
        Array.Resize(ref sessionTicketBuffer, (int)outTicketSize);
        // BitConverter produces pairs such as "0A-FF"; removing the dashes gives "0AFF", two
        // uppercase hex digits per byte.
        sessionTicketString = BitConverter.ToString(sessionTicketBuffer).Replace("-", "");
        return sessionTicketString;
    }

    private void StartLoginWithSteam(EOSManager.OnAuthLoginCallback onLoginCallback)
    {
        string steamId = GetSteamID();
        string sessionTicket = GetSessionTicket();
        if (steamId == null)
        {
            Debug.LogError("ExternalAuth failed: Steam ID not valid");
            return;
        }

        if (sessionTicket == null)
        {
            Debug.LogError("ExternalAuth failed: Steam session ticket not valid");
            return;
        }

        Debug.Log("Start Login with SteamSessionTicket");
        // Auth login that treats Steam as the external credential, with the Steam account ID as
        // the id and the hex ticket as the token; onLoginCallback receives the result.
        EOSManager.Instance.StartLoginWithLoginTypeAndToken(LoginCredentialType.ExternalAuth, ExternalCredentialType.SteamSessionTicket, steamId, sessionTicket, onLoginCallback);
    }

    /// <summary>
    /// Routes each auth login result. Success goes on to the connect login, an unlinked external
    /// account is first linked through its continuance token, and other codes are only logged.
    /// </summary>
    public static void StartLoginWithLoginTypeAndTokenCallback(LoginCallbackInfo loginCallbackInfo)
    {
        switch (loginCallbackInfo.ResultCode)
        {
            //That means your sample app is not configured correctly because it's accepting MFA logins.
            case Result.MFARequired:
                Debug.Log("MFA Authentication not supported in sample. [" + loginCallbackInfo.ResultCode.ToString() + "]");
                break;
            // The pin grant case logs the verification address and the user code the player needs
            // to link the external account by hand.
            case Result.AuthPinGrantCode:
                Debug.LogError("------------PIN GRANT------------");
                Debug.LogError("External account is not connected to an Epic Account. Use link below");
                Debug.LogError($"URL: {loginCallbackInfo.PinGrantInfo?.VerificationURI}");
                Debug.LogError($"CODE: {loginCallbackInfo.PinGrantInfo?.UserCode}");
                Debug.LogError("---------------------------------");
                break;
            case Result.Success:
                Debug.Log("Start Connect Login");
                StartConnectLogin();
                break;
            case Result.InvalidUser:
                Debug.Log("Trying Auth link with external account: " + loginCallbackInfo.ContinuanceToken);
                // The connect login starts whatever the link result is, because the lambda ignores
                // linkAccountCallbackInfo.
                EOSManager.Instance.AuthLinkExternalAccountWithContinuanceToken(loginCallbackInfo.ContinuanceToken, LinkAccountFlags.NoFlags, linkAccountCallbackInfo => { StartConnectLogin(); });
                break;
            default:
                Debug.Log("Error logging in. [" + loginCallbackInfo.ResultCode.ToString() + "]");
                break;
        }

        if (loginCallbackInfo.ResultCode != Result.Success)
        {
            Debug.Log("Do something on error");
        }
    }

    // Adds Platform.Epic only once, so a second successful connect login keeps the single Epic
    // platform.
    private static void AddEpicPlatform()
    {
        if (!PlatformManager.PlatformInterfaces.ContainsKey(Platform.Epic))
        {
            PlatformManager.PlatformInterfaces.Add(Platform.Epic, new EpicPlatform());
        }
        // This is logged on every call, including when the key was already present.
        Debug.Log("Add Epic cross platform");
    }

    private static void StartConnectLogin(EOSManager.OnConnectLoginCallback onConnectLoginCallback = null)
    {
        // Connects with the Epic account ID that the auth login left on EOSManager.
        EpicAccountId userId = EOSManager.Instance.GetLocalUserId();
    
        EOSManager.Instance.StartConnectLoginWithEpicAccount(userId, connectLoginCallbackInfo =>
        {
            switch (connectLoginCallbackInfo.ResultCode)
            {
                case Result.Success:
                    Debug.Log("Connect Login Success");
                    // A direct success registers the Epic platform but does not invoke
                    // onConnectLoginCallback.
                    AddEpicPlatform();
                    break;
                case Result.InvalidUser:
                    // InvalidUser means no connect user exists yet for this Epic account, so one
                    // is created from the continuance token and the connect login is retried once.
                    EOSManager.Instance.CreateConnectUserWithContinuanceToken(connectLoginCallbackInfo.ContinuanceToken, createUserCallbackInfo =>
                    {
                        print("Creating new connect user");
                        // The retry runs without checking createUserCallbackInfo, and only the
                        // retry's result, success or not, is passed to onConnectLoginCallback.
                        EOSManager.Instance.StartConnectLoginWithEpicAccount(EOSManager.Instance.GetLocalUserId(), retryCallbackInfo =>
                        {
                            if (retryCallbackInfo.ResultCode == Result.Success)
                            {
                                AddEpicPlatform();
                            }
                            onConnectLoginCallback?.Invoke(retryCallbackInfo);
                        });
                    });
                    break;
                default:
                    // Other failures are only logged, and onConnectLoginCallback is not invoked.
                    Debug.Log("Connect Login Failed with Result Code " + connectLoginCallbackInfo.ResultCode.ToString());
                    break;
            }
        });
    }

    /// <summary>
    /// Logs in with the exchange code the launcher passes on the command line as authPassword. A
    /// failure switches the platform to Offline; a success joins the shared auth callback path.
    /// </summary>
    private void StartLoginWithExchangeCode(EOSManager.OnConnectLoginCallback onConnectLoginCallback)
    {
        var commandLineValues = EOSManager.Instance.GetCommandLineArgsFromEpicLauncher();
        EOSManager.Instance.StartLoginWithLoginTypeAndToken(LoginCredentialType.ExchangeCode, null, commandLineValues.authPassword, callbackInfo =>
        {
            if (callbackInfo.ResultCode != Result.Success)
            {
                print("Failed to login with Exchange Code [" + callbackInfo.ResultCode.ToString() + "]");
                EOSManager.Instance.GetEOSPlatformInterface().SetNetworkStatus(Epic.OnlineServices.Platform.NetworkStatus.Offline);
                return;
            }

            StartLoginWithLoginTypeAndTokenCallback(callbackInfo);
        });
    }
    
    /// <summary>
    /// Runs an auth login with the given credential type and the profile, friends, presence and
    /// country scopes, then a connect login using the resulting Epic token.
    /// </summary>
    private static void LoginToEpic(Epic.OnlineServices.Auth.LoginCredentialType loginType, Action<GetPlatformIDResult, string, EOSManager.OnConnectLoginCallback> callback)
    {
        var credentials = new Epic.OnlineServices.Auth.Credentials
        {
            Type = loginType
        };

        EOSManager.Instance.StartLoginWithLoginOptions(new Epic.OnlineServices.Auth.LoginOptions {
            Credentials = credentials,
            ScopeFlags = Epic.OnlineServices.Auth.AuthScopeFlags.BasicProfile
            | Epic.OnlineServices.Auth.AuthScopeFlags.FriendsList
            | Epic.OnlineServices.Auth.AuthScopeFlags.Presence
            | Epic.OnlineServices.Auth.AuthScopeFlags.Country
        }, loginCallback =>
        {
            if (loginCallback.ResultCode != Result.Success)
            {
                Debug.LogFormat("StartLoginWithLoginOptions ResultCode ({0})", loginCallback.ResultCode);
                
                var authInterface = EOSManager.Instance.GetEOSPlatformInterface().GetAuthInterface();
                var deletePersistentAuthOptions = new Epic.OnlineServices.Auth.DeletePersistentAuthOptions();
                // Clears any stored persistent login so the next attempt does not reuse it; no
                // completion callback is passed.
                authInterface.DeletePersistentAuth(ref deletePersistentAuthOptions, null, null);
                
                // A failure reports an empty user id string.
                callback?.Invoke(GetPlatformIDResult.Failed, string.Empty, null);
                return;
            }

            // Success is reported right after auth, before the connect step; the connect outcome
            // below invokes callback again, so one login reports twice.
            callback?.Invoke(GetPlatformIDResult.Success, loginCallback.LocalUserId.ToString(), null);
            
            // 인증에 성공하면 Epic Connect service 
            var authToken = EOSManager.Instance.GetUserAuthTokenForAccountId(loginCallback.LocalUserId);
            // If there is no auth token, the null-conditional access leaves Token null.
            var connectLoginOptions = new Epic.OnlineServices.Connect.LoginOptions()
            {
                Credentials = new Epic.OnlineServices.Connect.Credentials
                {
                    Token = authToken?.AccessToken,
                    Type = Epic.OnlineServices.ExternalCredentialType.Epic
                }
            };
            
            EOSManager.Instance.StartConnectLoginWithOptions(
                connectLoginOptions,
                connectLoginCallback =>
                {
                    if (connectLoginCallback.ResultCode == Result.Success)
                    {
                        callback?.Invoke(GetPlatformIDResult.Success, loginCallback.LocalUserId.ToString(), null);
                    }
                    else if (connectLoginCallback.ResultCode == Result.InvalidUser)
                    {
                        // Create user then sign in
                        EOSManager.Instance.CreateConnectUserWithContinuanceToken(
                            connectLoginCallback.ContinuanceToken, onCreateConnectUserCallback =>
                            {
                                // A created connect user counts as success here, with no further
                                // connect login.
                                if (onCreateConnectUserCallback.ResultCode == Result.Success)
                                {
                                    callback?.Invoke(GetPlatformIDResult.Success, loginCallback.LocalUserId.ToString(), null);
                                }
                                else
                                {
                                    Debug.LogFormat("CreateConnectUserWithContinuanceToken ResultCode ({0})", onCreateConnectUserCallback.ResultCode);
                                    callback?.Invoke(GetPlatformIDResult.Failed, string.Empty, null);
                                }
                            });
                    }
                    else
                    {
                        // Any other connect result reports Failed with an empty user id, after the
                        // earlier Success.
                        Debug.LogFormat("StartConnectLoginWithEpicAccount ResultCode ({0})", connectLoginCallback.ResultCode);
                        callback?.Invoke(GetPlatformIDResult.Failed, string.Empty, null);
                    }
                });
        });
    }
}
