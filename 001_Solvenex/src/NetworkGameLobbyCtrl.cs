/*
 * Base lobby controller that keeps itself across scene loads and handles joining a friend's Photon
 * room from an invite. An accepted invite is parsed into region, room name and version; if Photon
 * is already connected the game first returns to the main menu and waits for the Photon stop
 * callback before rejoining, otherwise it joins at once. Joining then waits for a suitable scene
 * and covers the screen to load the invited room. Platform subclasses override the virtual
 * identity, status and language members, whose defaults here are empty or fixed.
 */
using DrareRix;
using ND;
using Photon;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Solvenex
{
    public class NetworkGameLobbyCtrl : MonoBehaviour
    {
        public static Action OnEnterLobby;
        public static Action OnLeaveLobby;
        protected string inviteRoomName;
        protected string inviteRegion;
        protected string invitePhotonVersion;
        /// <summary>
        /// Static, so the last instance whose Start ran decides which EnterLobby gets called.
        /// </summary>
        protected static Action InvitedToPlayEventCallback;
        private Coroutine epicAcceptInviteCoroutine;
        private Coroutine stopPhotonCoroutine;

        /// <summary>
        /// Set while an invite is being handled so OnPhoton_StopCallback knows to rejoin;
        /// EnterLobby clears it.
        /// </summary>
        protected bool isBeInvitedToPlay;
        protected string m_unique_id;
        protected string m_player_id;

        /// <summary>
        /// Only the first instance registers with NetworkMgr, but every instance survives scene
        /// loads.
        /// </summary>
        protected virtual void Awake()
        {
            if (NetworkMgr.gameLobbyCtrl == null)
            {
                NetworkMgr.gameLobbyCtrl = this;

            }

            DontDestroyOnLoad(this.gameObject);
        }

        protected virtual void Start()
        {
            InvitedToPlayEventCallback = EnterLobby;
            OnEnterLobby += JoinLobby;
            OnLeaveLobby += LeaveLobby;
            PunGameLobbyCtrl.PhotonStopCallBack = OnPhoton_StopCallback;
        }

        /// The player can cancel the pending invitation or accept it. If he accepts,
        /// your application will be notified via the following function
        public void CustomInviteAccepted(CustomInviteData data)
        {
            // Cancels an earlier acceptance still in progress, so only the newest invite is
            // processed.
            if (epicAcceptInviteCoroutine != null)
            {
                StopCoroutine(epicAcceptInviteCoroutine);
                epicAcceptInviteCoroutine = null;
            }
            epicAcceptInviteCoroutine = StartCoroutine(CustomInviteAcceptedCoroutine(data));
        }

        IEnumerator CustomInviteAcceptedCoroutine(CustomInviteData data)
        {
            if (!DDSystem.Instance)
                yield break;

            // Waits until no scene-cover transition is running before acting on the invite.
            yield return new WaitUntil(() => { return !DDSystem.Instance.IsSceneCover; });

            isBeInvitedToPlay = true;

            // The payload uses the LobbyInfo format. For +invite_info "eu```|||r1```|||v2" the
            // first space is at 12, so the substring starts at 14 (past the space and opening
            // quote) and drops the closing quote, and the split yields eu, r1 and v2.
            string invite_data = (string)data.Payload;
            int first_index = invite_data.IndexOf(' ');
            string[] ar = invite_data.Substring(first_index + 2,
                invite_data.Length - (first_index + 2) - 1).Split(new string[] { "```|||" },
                StringSplitOptions.None);

            inviteRegion = ar[0];
            inviteRoomName = ar[1];
            invitePhotonVersion = ar[2];

            // Connected players are sent back to the main menu first; the rejoin then happens in
            // InviteJoinRoom once PunGameLobbyCtrl fires its stop callback.
            if (PhotonNetwork.IsConnected)
            {
                Time.timeScale = 1;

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

        /// <summary>
        /// Does nothing unless an invite is pending, so ordinary stops do not trigger a rejoin.
        /// </summary>
        void OnPhoton_StopCallback()
        {
            if (isBeInvitedToPlay)
            {
                if (stopPhotonCoroutine != null)
                {
                    StopCoroutine(stopPhotonCoroutine);
                    stopPhotonCoroutine = null;
                }
                stopPhotonCoroutine = StartCoroutine(InviteJoinRoom());
            }
        }

        IEnumerator InviteJoinRoom()
        {
            // Continues only once Photon is no longer connected and ready and no scene cover is
            // running.
            yield return new WaitUntil(() => { return (!PhotonNetwork.IsConnectedAndReady && !DDSystem.Instance.IsSceneCover); });

            JoinLobby();
            NetworkMgr.punGameLobbyCtrl.pun_region = inviteRegion;
            NetworkMgr.punGameLobbyCtrl.pun_room_name = inviteRoomName;
            NetworkMgr.punGameLobbyCtrl.pun_version = invitePhotonVersion;

            Invoke(InvitedToPlayEventCallback);
        }

        /// 初始化 human 类型玩家的个人信息
        public virtual void InitPlayerData()
        {
            PunGameLobbyCtrl.SetPlayerInfo_UniqueId(NetworkMgr.gameLobbyCtrl.UniqueId);
            PunGameLobbyCtrl.SetPlayerInfo_PlayerId(NetworkMgr.gameLobbyCtrl.PlayerId);
            PunGameLobbyCtrl.SetPlayerInfo_PlayerSeed(GameSettingMgr.singleton.player_seed_list[0]);

            // 设置photon 用户昵称
            PhotonNetwork.LocalPlayer.NickName = NetworkMgr.gameLobbyCtrl.NickName;
        }

        protected void EnterLobby()
        {
            Debug.LogWarning("EnterLobby");
            isBeInvitedToPlay = false;

            // Already sitting in the target room means nothing needs to happen.
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == NetworkMgr.punGameLobbyCtrl.pun_room_name)
            {
                return;
            }

            StartCoroutine(DelayJoinGame());
        }


        IEnumerator DelayJoinGame()
        {
            string curSceneName = SceneManager.GetActiveScene().name;
            Debug.LogWarning(curSceneName);

            // From Loading it polls every 0.1 s and keeps waiting while any scene other than
            // MainMenu is active.
            if (curSceneName.Equals("Loading"))
            {
                while (!curSceneName.Equals("MainMenu"))
                {
                    curSceneName = SceneManager.GetActiveScene().name;
                    yield return new WaitForSeconds(0.1f);
                }
                // Input is ignored so the player cannot act while the invited room loads.
                GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                JoinGameLobbyScene();
            }
            else if (curSceneName.Equals("MainMenu"))
            {
                GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                yield return new WaitForSeconds(1f);
                JoinGameLobbyScene();
            }
            else if (curSceneName.Equals("GameLobby") || curSceneName.Equals("GameLobbyInvited"))
            {
                GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                yield return new WaitForSeconds(1f);
                JoinGameLobbyScene();
            }
            else if (curSceneName.Equals("OffLineScene"))
            {
                GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                yield return new WaitForSeconds(1f);
                JoinGameLobbyScene();
            }
            else
            {
                Debug.LogError("You can not join Lobby");
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(
                    UITextCtrl.Instance.cannot_join_room_str[GameSettingMgr.singleton.language],
                    Color.yellow, 2);
            }


        }

        private void JoinGameLobbyScene()
        {
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.InvitedGameRoom);
        }



        public virtual bool Initialized { get { return false; } }
        public virtual bool OfflineMode { get { return false; } }
        public virtual bool IsCanPlayDLC { get { return false; } }

        /// <summary>
        /// Builds the invite payload that CustomInviteAcceptedCoroutine parses, with the version
        /// taken from the game settings.
        /// </summary>
        public string LobbyInfo
        {
            get
            {
                return string.Format("+invite_info \"{0}```|||{1}```|||{2}\"", NetworkMgr.punGameLobbyCtrl.pun_region,
                    NetworkMgr.punGameLobbyCtrl.pun_room_name, GameSettingMgr.singleton.pun_version);
            }
        }

        public void CreateLobby() {
            VoiceChatMgr.Instance.StartVoiceRecord();
        }
        public void JoinLobby()
        {
            VoiceChatMgr.Instance.StartVoiceRecord();
        }

        /// <summary>
        /// Checks the voice manager exists first, since this also runs from OnDisable, when it may
        /// already be gone.
        /// </summary>
        public void LeaveLobby()
        {
            if(VoiceChatMgr.Instance)
                VoiceChatMgr.Instance.StopVoiceRecord();
        }

        public virtual string GetIPCountry()
        {
            return "";
        }

        public virtual void CallBackRegister() { }

        public virtual void CallBackUnRegister() { }

        public virtual GameLanguage GetPlatformLanguage()
        {
            return GameLanguage.English;
        }

        public virtual GameLanguage GetPlatformGameSettingLanguage()
        {
            return GameLanguage.English;
        }

        public virtual string NickName { 
            get {
                return "Player";
            }
        }
        public virtual string UniqueId { 
            get {
                return m_unique_id;
            }
        }
        public virtual string PlayerId { 
            get {
                return m_player_id;
            }
        }
        public virtual void SendAddFriendInvite(string unique_id) {
        }
        public virtual bool IsLegalUniqueId(string id) {
            return false;
        }
        /// <summary>
        /// Null-safe invoke used for the static invite callback.
        /// </summary>
        protected static void Invoke(Action callback)
        {
            if(callback != null)
                callback.Invoke();
        }
    }
}
