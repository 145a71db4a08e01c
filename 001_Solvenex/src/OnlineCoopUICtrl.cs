/*
 * Drives the online co-op menu's three ways into a Photon room: opening the lobby, joining through
 * an invitation, and rejoining a known room after a drop. Join outcomes come back through static
 * delegates on PunGameLobbyCtrl. RegisterCallBack points these at this object's OnPhoton_
 * handlers, and UnRegisterCallBack clears them. An invitation join registers them, while entering
 * the lobby or finishing a join clears them. Invitation joins and rejoins each run a join
 * coroutine next to a timeout coroutine, both started by name so either can stop the other.
 * Failures end in a red tip and a load of the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Solvenex
{
    public class OnlineCoopUICtrl : MonoBehaviour
    {
        private bool m_isServer;
        private DDSystem ddSystem;
        /// <summary>
        /// Set by the first ErrorBackToMainMenu call and never reset here, so later errors on this
        /// instance are ignored.
        /// </summary>
        private bool isHadBackToMainMenu = false;

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.menuInputCtrl.SetMenuButtom();
        }
        
        /// <summary>
        /// Clears the Photon callbacks and any running join or timeout coroutines before starting,
        /// so an earlier invitation flow cannot act on the lobby.
        /// </summary>
        public void EnterLobby()
        {
            UnRegisterCallBack();
            StopAllCoroutines();
            StartCoroutine(EnterLobbyTimer());
        }

        /// <summary>
        /// After two frames, shows the lobby and pings servers if the lobby controller is
        /// initialized. Otherwise it shows the connection error for 2 seconds and loads the main
        /// menu.
        /// </summary>
        private IEnumerator EnterLobbyTimer()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (NetworkMgr.gameLobbyCtrl.Initialized)
            {
                UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connecting_server_str[GameSettingMgr.singleton.language], Color.white);
                yield return new WaitForEndOfFrame();
                UIMgr.Instance.gameLobbyUI.Show();
                UIMgr.Instance.gameLobbyUI.CheckServerPing();
            }
            else
            {
                UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language], Color.red);
                yield return new WaitForSeconds(2.0f);
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
        }

        /// <summary>
        /// Callbacks are registered before the join starts, so the joined, failure and
        /// master-connection handlers can finish or abort it.
        /// </summary>
        public void InviteJoinRoom()
        {
            RegisterCallBack();
            StopAllCoroutines();
            StartCoroutine("CheckInviteJoinRoomTimeOut");
            StartCoroutine("InviteJoinRoomTimer");
        }

        /// <summary>
        /// A 30-second timeout: if the client is still outside a room by then, it cancels the
        /// invitation join, shows the failure tip and returns to the main menu after 2 seconds.
        /// </summary>
        private IEnumerator CheckInviteJoinRoomTimeOut()
        {
            yield return new WaitForSeconds(30);
            if (!PhotonNetwork.InRoom)
            {
                StopCoroutine("InviteJoinRoomTimer");
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red , 2.0f);
                yield return new WaitForSeconds(2.0f);
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
        }

        private IEnumerator InviteJoinRoomTimer()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.joining_room_str[GameSettingMgr.singleton.language], Color.white);
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.gameLobbyUI.Hide();
            // Polls every 0.1 s until the room name, region and version are all non-empty. Only
            // the timeout ends a wait that never completes.
            while (NetworkMgr.punGameLobbyCtrl.pun_room_name == null || NetworkMgr.punGameLobbyCtrl.pun_room_name == "" ||
                   NetworkMgr.punGameLobbyCtrl.pun_region == null || NetworkMgr.punGameLobbyCtrl.pun_region == "" ||
                   NetworkMgr.punGameLobbyCtrl.pun_version == null || NetworkMgr.punGameLobbyCtrl.pun_version == "")
            {
                yield return new WaitForSeconds(0.1f);
            }
            // Already being in the invited room counts as success here. The room UI is shown and
            // the timeout is stopped, with no join attempt.
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == NetworkMgr.punGameLobbyCtrl.pun_room_name)
            {
                UIMgr.Instance.gameRoomUI.Show();
                StopCoroutine("CheckInviteJoinRoomTimeOut");
                yield break;
            }
            if (NetworkMgr.punGameLobbyCtrl.pun_version == GameSettingMgr.singleton.pun_version)
            {
                // Waits while a connection is still being set up. A ready client joins directly;
                // otherwise the join happens through ConnectUsingSettings followed by
                // OnPhoton_ConnectionMaster.
                while (PhotonNetwork.IsConnected && !PhotonNetwork.IsConnectedAndReady)
                {
                    yield return new WaitForEndOfFrame();
                }
                
                if (PhotonNetwork.IsConnectedAndReady)
                {
                    PhotonNetwork.JoinRoom(NetworkMgr.punGameLobbyCtrl.pun_room_name);
                }
                else
                {
                    PhotonNetwork.ConnectUsingSettings();
                }
            }
            else
            {
                // A version mismatch stops both invitation coroutines and goes through the guarded
                // ErrorBackToMainMenu.
                VersionNotMatch();
            }
        }
        
        /// <summary>
        /// Leaves the lobby, waits until Photon is stopped and reports the disconnect, then
        /// connects to the given region. Each wait polls once per frame with no limit.
        /// </summary>
        private IEnumerator DisconnectAndReconnectTimer(string region)
        {
            PhotonNetwork.LeaveLobby();
            while (PhotonNetwork.InLobby)
            {
                yield return new WaitForEndOfFrame();
            }

            PunGameLobbyCtrl.StopPhoton();
            while (!PunGameLobbyCtrl.isDisConnectFromPhoton)
            {
                yield return new WaitForEndOfFrame();
            }

            PunGameLobbyCtrl.ConnectToRegion(region);
        }

        private void InviteJoinRoomError()
        {
            StartCoroutine(JoinRoomErrorTimer());
        }

        /// <summary>
        /// Handles an invitation join failure: stops both invitation coroutines, shows the tip for
        /// 2 seconds and loads the main menu. Unlike ErrorBackToMainMenu, it does not check
        /// isHadBackToMainMenu.
        /// </summary>
        private IEnumerator JoinRoomErrorTimer()
        {
            StopCoroutine("CheckInviteJoinRoomTimeOut");
            StopCoroutine("InviteJoinRoomTimer");
            UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red , 2.0f);
            yield return new WaitForSeconds(2.0f);
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }

        private void VersionNotMatch()
        {
            StopCoroutine("CheckInviteJoinRoomTimeOut");
            StopCoroutine("InviteJoinRoomTimer");
            ErrorBackToMainMenu(UITextCtrl.Instance.version_no_match_str[GameSettingMgr.singleton.language]);
        }
        
        /// <summary>
        /// Clears isOtherExitGame, then starts the rejoin sequence together with a 15-second
        /// timeout that returns to the menu if the client is still outside a room.
        /// </summary>
        public void OfflineJoinRoom()
        {
            PunGameLobbyCtrl.isOtherExitGame = false;
            StartCoroutine("DelayStartOfflineJoinRoom");
            StartCoroutine("CheckReConnectedTimer");
        }
        
        private IEnumerator CheckReConnectedTimer()
        {
            yield return new WaitForSeconds(15f);
            if (!PhotonNetwork.InRoom)
            {
                StopCoroutine("DelayStartOfflineJoinRoom");
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red , 2.0f);
                yield return new WaitForSeconds(2.0f);
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
        }
        
        /// <summary>
        /// Reads the stored room name, then takes one of three paths. If already in a room, it
        /// reopens that room and sets its visibility from the private flag. If connected but not in
        /// a room, it joins by name. If not connected, it starts a fresh connection. The screen is
        /// uncovered at once, before any join result arrives.
        /// </summary>
        private IEnumerator DelayStartOfflineJoinRoom()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.reconnecting_str[GameSettingMgr.singleton.language], Color.yellow);
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.gameLobbyUI.Hide();
            string joinRoomName = NetworkMgr.punGameLobbyCtrl.pun_room_name;
            if (PhotonNetwork.IsConnectedAndReady)
            {
                if (PhotonNetwork.InRoom)
                {
                    PhotonNetwork.CurrentRoom.IsOpen = true;
                    PhotonNetwork.CurrentRoom.IsVisible = !NetworkMgr.punGameLobbyCtrl.pun_room_is_private;
                    UIMgr.Instance.gameRoomUI.Show();
                }
                else
                {
                    PhotonNetwork.JoinRoom(joinRoomName); //重新加入房间
                }
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings();
            }
            GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.Listener;
            StopCoroutine("CheckConnectedTimer");
            UIMgr.Instance.sceneChange.UnCover();
        }

        /// <summary>
        /// Runs when a rejoin fails. JoinOrCreateRoom with the same name joins the room if it
        /// exists and otherwise creates it, visible unless private and capped at MaxPlayerNum. The
        /// current ping is stored as room property s_p and exposed to lobby listings, so a ping of
        /// 80 ms appears as s_p = 80.
        /// </summary>
        private void OnReJoinRoomError()
        {
            RoomOptions roomOptions = new RoomOptions();
            roomOptions.MaxPlayers = GameSettingMgr.singleton.MaxPlayerNum;
            roomOptions.IsVisible = !NetworkMgr.punGameLobbyCtrl.pun_room_is_private;
            ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
            hashtable.Add("s_p", PhotonNetwork.GetPing());
            roomOptions.CustomRoomPropertiesForLobby = new[] {"s_p"};
            roomOptions.CustomRoomProperties = hashtable;
            PhotonNetwork.JoinOrCreateRoom(NetworkMgr.punGameLobbyCtrl.pun_room_name, roomOptions, TypedLobby.Default);
        }

        /// <summary>
        /// Success path: clears the callbacks and stops every coroutine here, including the
        /// timeouts, before showing the room UI and giving input to the listener layer.
        /// </summary>
        private void JoinLobbyEnd()
        {
            Debug.LogWarning("JoinLobbyEnd");
            UnRegisterCallBack();
            StopAllCoroutines();
            UIMgr.Instance.gameRoomUI.Show();
            GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.Listener;
            UIMgr.Instance.sceneChange.UnCover();
        }

        /// <summary>
        /// Several failure callbacks can arrive for one attempt. Only the first one unregisters the
        /// callbacks and starts the return to the menu.
        /// </summary>
        private void ErrorBackToMainMenu(string tips_str)
        {
            if (isHadBackToMainMenu)
            {
                return;
            }

            isHadBackToMainMenu = true;
            UnRegisterCallBack();
            StartCoroutine(ErrorBackToMenuTimer(tips_str));
        }
        
        /// <summary>
        /// Shows the red tip, plays the error sound, and loads the main menu after half a second.
        /// </summary>
        private IEnumerator ErrorBackToMenuTimer(string tips_str)
        {
            UIMgr.Instance.sceneChange.SetTipsStr(tips_str, Color.red);
            ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString(),false, false,true);
            yield return new WaitForSeconds(0.5F);
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }

        /// <summary>
        /// ConnectedMasterFailed uses += here and -= on unregister, which leaves other subscribers
        /// alone. The other four delegates are plain assignments, so registering replaces any
        /// existing handler and unregistering sets them to null no matter who set them.
        /// </summary>
        private void RegisterCallBack()
        {
            PunGameLobbyCtrl.ConnectedMasterFailed += OnPhoton_ConnectionFail;
            PunGameLobbyCtrl.RoomJoined = OnPhoton_JoinedRoom;
            PunGameLobbyCtrl.RoomCreatedFailed = OnPhoton_CreateRoomFailed;
            PunGameLobbyCtrl.RoomJoinedFailed = OnPhoton_JoinRoomFailed;
            PunGameLobbyCtrl.ConnectedMaster = OnPhoton_ConnectionMaster;
        }
        
        private void UnRegisterCallBack()
        {
            PunGameLobbyCtrl.ConnectedMasterFailed -= OnPhoton_ConnectionFail;
            PunGameLobbyCtrl.RoomJoined = null;
            PunGameLobbyCtrl.RoomCreatedFailed = null;
            PunGameLobbyCtrl.RoomJoinedFailed = null;
            PunGameLobbyCtrl.ConnectedMaster = null;
        }

        /// <summary>
        /// Handler for PunGameLobbyCtrl.ConnectedMaster. It joins the stored room by name once the
        /// client reaches the master server.
        /// </summary>
        private void OnPhoton_ConnectionMaster()
        {
            PhotonNetwork.JoinRoom(NetworkMgr.punGameLobbyCtrl.pun_room_name);
        }

        private void OnPhoton_ConnectionFail(DisconnectCause cause)
        {
            Debug.LogWarning("OnPhotonConnectionFail");
            ErrorBackToMainMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
        }
        
        private void OnPhoton_CreateRoomFailed(short code, string message)
        {
            Debug.LogWarning("OnPhotonCreateRoomFailed");
            ErrorBackToMainMenu(UITextCtrl.Instance.creating_room_failed_str[GameSettingMgr.singleton.language]);
        }
        
        private void OnPhoton_JoinedRoom()
        {
            JoinLobbyEnd();
        }

        /// <summary>
        /// Chooses the recovery by the lobby controller's current mode. An invitation join gives up
        /// and returns to the menu, an offline rejoin falls back to JoinOrCreateRoom, and any other
        /// mode does nothing.
        /// </summary>
        private void OnPhoton_JoinRoomFailed(short code, string message)
        {
            if (NetworkMgr.punGameLobbyCtrl.gameRoomCommon == PunGameLobbyCtrl.GameRoomCommon.JoinRoom)
            {
                InviteJoinRoomError();
            }
            else if(NetworkMgr.punGameLobbyCtrl.gameRoomCommon == PunGameLobbyCtrl.GameRoomCommon.OfflineJoinRoom)
            {
                OnReJoinRoomError();
            }
        }
    }
}
