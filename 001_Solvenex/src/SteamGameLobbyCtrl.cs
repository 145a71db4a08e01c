/*
 * Adapts the network lobby controller to Steam. When SteamManager is initialized, identity,
 * display name, language, country, the DLC check and offline state come from Steamworks, with
 * fallbacks otherwise. Start caches the user's Steam id and registers the overlay and rich
 * presence join callbacks, which OnDisable unregisters. A join request is parsed into region, room
 * name and Photon version. If already in a lobby or room, the scene is covered back to the main
 * menu; otherwise the values go to the Photon lobby controller and the invited event is raised.
 */
using Photon.Pun;
using Photon.Realtime;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ND;

namespace Solvenex
{
    public class SteamGameLobbyCtrl : NetworkGameLobbyCtrl
    {
        /// <summary>
        /// Holds the one running invite coroutine, so a newer join request can cancel the older
        /// one.
        /// </summary>
        Coroutine steamAcceptInviteCoroutine;
        protected Steamworks.CSteamID m_appOwner;
        /// <summary>
        /// Static, so all instances share one pair of registrations, and each CallBackRegister
        /// replaces the stored Callback objects.
        /// </summary>
        protected static Callback<GameOverlayActivated_t> m_GameOverlayActivated;
        protected static Callback<GameRichPresenceJoinRequested_t> m_gameRichPresenceJoinRequested;
        protected override void Start()
        {
            base.Start();
            if (SteamManager.Initialized)
            {
                m_appOwner = SteamUser.GetSteamID();
            }

            CallBackRegister();
        }
        private void OnDisable()
        {
            CallBackUnRegister();
        }

        public override void InitPlayerData()
        {
            base.InitPlayerData();
            PunGameLobbyCtrl.SetPlayerInfo_Platform(Platform.Steam);
        }
        /// <summary>
        /// Fetches the Steam id lazily if Start ran before Steam was ready; when Steam is not
        /// initialized it resets to a zero id instead of keeping an earlier one.
        /// </summary>
        public CSteamID AppOwner
        {
            get
            {
                if (SteamManager.Initialized)
                {
                    if (m_appOwner == CSteamID.Nil)
                    {
                        m_appOwner = SteamUser.GetSteamID();
                    }
                }
                else
                {
                    m_appOwner = new CSteamID(0);
                }

                return m_appOwner;
            }
        }

        void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            // Overlay toggles only pause or resume while input is on the main menu layer.
            if (GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer != InputController.InputLayer.MainMenu)
            {
                return;
            }

            // m_bActive is 1 when the Steam overlay opens and 0 when it closes.
            if (1 == pCallback.m_bActive)
            {
                GameObject mobj = GameObject.Find("UI_Root");
                if (null != mobj)
                {
                    UIMgr mui_mgr = mobj.GetComponent<UIMgr>();
                    if (null != mui_mgr && null != mui_mgr.pauseMenu)
                    {
                        mui_mgr.pauseMenu.PauseGame();
                    }
                }
            }
            else
            {
                GameObject mobj = GameObject.Find("UI_Root");
                if (null != mobj)
                {
                    UIMgr mui_mgr = mobj.GetComponent<UIMgr>();
                    if (null != mui_mgr && null != mui_mgr.pauseMenu)
                    {
                        mui_mgr.pauseMenu.ResumeGame();
                    }
                }
            }
        }

        public override bool Initialized
        {
            get
            {
                return SteamManager.Initialized;
            }
        }

        public override bool OfflineMode
        {
            get
            {
                // Offline whenever Steam is not initialized or the user is not logged on to
                // Steam's servers.
                return !SteamManager.Initialized || !SteamUser.BLoggedOn();
            }
        }

        public override bool IsCanPlayDLC
        {
            get
            {
                // Checks a single fixed DLC app id; always false when Steam is not initialized.
                return Initialized && SteamApps.BIsDlcInstalled((new AppId_t(1415420u)));
            }
        }

        public override void CallBackRegister()
        {
            base.CallBackRegister();
            // Callbacks are created only when Steam is ready, so without Steam no overlay or join
            // events arrive.
            if (SteamManager.Initialized)
            {
                m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
                m_gameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequestedCallback);
            }
            else
            {
                Debug.LogWarning("Steam Manager is not init");
            }
        }
        void OnGameRichPresenceJoinRequestedCallback(GameRichPresenceJoinRequested_t param)
        {
            // Stopping the earlier coroutine keeps two requests from both writing the invite
            // fields.
            if (steamAcceptInviteCoroutine != null)
            {
                StopCoroutine(steamAcceptInviteCoroutine);
                steamAcceptInviteCoroutine = null;
            }
            steamAcceptInviteCoroutine = StartCoroutine(OnGameRichPresenceJoinRequestedCallbackCoroutine(param));
        }
        IEnumerator OnGameRichPresenceJoinRequestedCallbackCoroutine(GameRichPresenceJoinRequested_t param)
        {
            if (!DDSystem.Instance)
            { yield break; }

            // Waits until the scene cover is gone so the invite is not handled during a
            // transition.
            yield return new WaitUntil(() => (!DDSystem.Instance.IsSceneCover));

            isBeInvitedToPlay = true;

            // Skips the text up to the first space plus one more character, and drops the last
            // character: for x "abc" (length 7), index is 1, the start is 3 and the length is
            // 7-3-1=3, giving abc.
            var index = param.m_rgchConnect.IndexOf(' ');
            var pun_data = param.m_rgchConnect.Substring(index + 2, param.m_rgchConnect.Length - (index + 2) - 1);
            // The first three parts are taken as region, room name and Photon version, in that
            // order.
            string[] pun_data_arr = pun_data.Split(new string[] { "```|||" }, StringSplitOptions.None);
            inviteRegion = pun_data_arr[0];
            inviteRoomName = pun_data_arr[1];
            invitePhotonVersion = pun_data_arr[2];
            // In this branch the invite fields and isBeInvitedToPlay stay set, but the Photon
            // lobby settings are not written before the scene is covered back to the main menu.
            if (PhotonNetwork.InLobby || PhotonNetwork.InRoom)
            {
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
            else
            {
                NetworkMgr.punGameLobbyCtrl.pun_region = inviteRegion;
                NetworkMgr.punGameLobbyCtrl.pun_room_name = inviteRoomName;
                NetworkMgr.punGameLobbyCtrl.pun_version = invitePhotonVersion;
                Invoke(InvitedToPlayEventCallback);
            }
                
        }

        public override void CallBackUnRegister()
        {
            base.CallBackUnRegister();
            // Same condition as CallBackRegister, so only callbacks that were created are
            // unregistered.
            if (SteamManager.Initialized)
            {
                m_GameOverlayActivated.Unregister();
                m_gameRichPresenceJoinRequested.Unregister();
            }
        }

        public override string UniqueId
        {
            get
            {
                if (SteamManager.Initialized)
                {
                    // An id of five characters or fewer counts as unset and is replaced by the
                    // Steam account id. Without Steam, the id is rewritten on every read: to the
                    // Photon actor number when connected, or to "1" otherwise.
                    if (m_unique_id == null || m_unique_id == "" || m_unique_id.Length <= 5)
                    {
                        m_unique_id = AppOwner.GetAccountID().m_AccountID.ToString();
                    }
                }
                else if (PhotonNetwork.IsConnected)
                {
                    m_unique_id = PhotonNetwork.LocalPlayer.ActorNumber.ToString();
                }
                else
                {
                    m_unique_id = "1";
                }

                return m_unique_id;
            }
        }
        /// <summary>
        /// Same logic as UniqueId and writes the same field, so both properties return the same
        /// value.
        /// </summary>
        public override string PlayerId
        {
            get
            {
                if (SteamManager.Initialized)
                {
                    if (m_unique_id == null || m_unique_id == "" || m_unique_id.Length <= 5)
                    {
                        m_unique_id = AppOwner.GetAccountID().m_AccountID.ToString();
                    }
                }
                else if (PhotonNetwork.IsConnected)
                {
                    m_unique_id = PhotonNetwork.LocalPlayer.ActorNumber.ToString();
                }
                else
                {
                    m_unique_id = "1";
                }

                return m_unique_id;
            }
        }
        /// <summary>
        /// Every id is accepted as legal.
        /// </summary>
        public override bool IsLegalUniqueId(string id)
        {
            return true;
        }

        /// <summary>
        /// 用于显示的 玩家名字
        /// </summary>
        public override string NickName
        {
            get
            {
                if (!SteamManager.Initialized)
                { return base.NickName; }
                // With the local user's id this returns that user's Steam display name.
                return Steamworks.SteamFriends.GetFriendPersonaName(AppOwner);
            }
        }
       

        /// <summary>
        /// Reads the Steam client's UI language; English without Steam.
        /// </summary>
        public override GameLanguage GetPlatformLanguage()
        {
            GameLanguage ret = GameLanguage.English;
            if (this.Initialized)
            {
                string language_str = SteamUtils.GetSteamUILanguage();
                return GetLanguageByString(language_str);
            }
            return ret;
        }
        /// <summary>
        /// Reads the language selected for this game in Steam, which can differ from the client UI
        /// language.
        /// </summary>
        public override GameLanguage GetPlatformGameSettingLanguage()
        {
            GameLanguage ret = GameLanguage.English;
            if (this.Initialized)
            {
                string language_str = SteamApps.GetCurrentGameLanguage();
                return GetLanguageByString(language_str);
            }
            return ret;
        }

        /// <summary>
        /// Maps Steam language codes to GameLanguage: both schinese and tchinese give
        /// SimplifiedChinese, and any unlisted code gives English.
        /// </summary>
        public GameLanguage GetLanguageByString(string language_str)
        {
            GameLanguage ret = GameLanguage.English;
            
            switch (language_str)
            {
                //简体中文
                case "schinese":
                    ret = GameLanguage.SimplifiedChinese;
                    break;
                //英语
                case "english":
                    ret = GameLanguage.English;
                    break;
                //繁体中文
                case "tchinese":
                    ret = GameLanguage.SimplifiedChinese;
                    break;
                //西班牙语-西班牙
                case "spanish":
                    ret = GameLanguage.Spanish;
                    break;
                //俄语
                case "russian":
                    ret = GameLanguage.Russian;
                    break;
                //日语
                case "japanese":
                    ret = GameLanguage.Japanese;
                    break;
                //德语
                case "german":
                    ret = GameLanguage.German;
                    break;
                //英语
                default:
                    ret = GameLanguage.English;
                    break;
            }

            return ret;
        }

        public override void SendAddFriendInvite(string unique_id)
        {
            base.SendAddFriendInvite(unique_id);
            // Runs the base behaviour, then asks the Steam platform interface to add the friend.
            PlatformManager.PlatformInterfaces[Platform.Steam].AddFriend(unique_id);
        }

        public override string GetIPCountry()
        {
            if (SteamManager.Initialized)
            {
                return Steamworks.SteamUtils.GetIPCountry();
            }
            return base.GetIPCountry();
        }

        //接受邀请，进入游戏
        public void OnJoinRequestedLobby(string connectInfo)
        {
            // Uses the same separator as a rich presence request, but the whole string is split
            // with no prefix stripped. It then raises the invite event and joins the lobby.
            string[] pun_data_arr = connectInfo.Split(new string[] { "```|||" }, StringSplitOptions.None);
            NetworkMgr.punGameLobbyCtrl.pun_region = pun_data_arr[0];
            NetworkMgr.punGameLobbyCtrl.pun_room_name = pun_data_arr[1];
            NetworkMgr.punGameLobbyCtrl.pun_version = pun_data_arr[2];
            isBeInvitedToPlay = true;
            Invoke(InvitedToPlayEventCallback);
            JoinLobby();
        }

    }


}
