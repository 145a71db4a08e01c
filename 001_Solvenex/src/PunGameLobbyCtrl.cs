/*
 * Bridges Photon PUN callbacks to static Action events that menus and game code subscribe to, and
 * decides what a lost connection or a departing player means for the current scene: retry, report,
 * clean up heroes, or move to the offline scene. Static flags such as isNeedReconnect,
 * isSelfStopPhoton, isConnectSucceed, isDisConnectFromPhoton and isForPing are shared between the
 * static entry points (StopPhoton, LeaveRoom, ConnectToNameServer, OffLineReset) and the instance
 * callbacks. An entry point sets them before it asks the network to act, so the OnDisconnected
 * that follows knows whether to retry, report or stay quiet. Region helpers switch the name server
 * host, app ids and serialization protocol together before connecting. Static helpers read and
 * write player custom properties, including an avatar image split into fixed-size chunks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Solvenex
{
    /// <summary>
    /// Must sit on a GameObject so that Awake can register it in NetworkMgr and keep it alive
    /// across scenes. The static members below need that registration, and LeaveRoom reads the
    /// instance through NetworkMgr.punGameLobbyCtrl.
    /// </summary>
    public class PunGameLobbyCtrl : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Keys for Photon custom property hashtables. OnJoinedRoom reads mode_str from the room to
        /// pick the game mode.
        /// </summary>
        public const string server_ping_str = "s_p";
        public const string mode_str = "m";

        public const string lobby_id_str = "lobby_id";
        public const string unique_id_str = "u_id";
        public const string player_id_str = "p_id";
        /// <summary>
        /// roomMaster_id_str is written by SetRoomInfo_RoomMaster and read by
        /// GetRoomInfo_RoomMaster. unique_id_str and player_id_str back the matching player getters
        /// and setters.
        /// </summary>
        public const string roomMaster_id_str = "rm_id";
        public const string roomCreator_id_str = "rc_id";
        public const string visiblity_id_str = "v_id";

        public const string dlc_str = "dlc";

        public const string platform_str = "platform";

        /// <summary>
        /// This is a prefix, not a whole key: avatar chunk i is stored under this text followed by
        /// i, starting from 0.
        /// </summary>
        public const string avatar_data_str = "avatar_data_";
        public const string avatar_width_str = "avatar_width";
        public const string avatar_height_str = "avatar_height";
        /// <summary>
        /// The packet count and total byte size are stored next to the chunks, and the reader
        /// checks its chunks against them.
        /// </summary>
        public const string avatar_packet_num_str = "avatar_packet_num";
        public const string avatar_data_size_str = "avatar_data_size";

        /// <summary>
        /// These per-player values are written only for the local player. Other clients read them
        /// back by actor number.
        /// </summary>
        public const string player_seed_str = "p_seed";
        public const string player_level_str = "p_level";
        public const string player_round_str = "p_round";
        public const string player_fps_str = "p_fps";

        /// <summary>
        /// Counts connection attempts that failed before the first success. OnDisconnected
        /// increments it for each retryable failure. OnConnected, OnConnectedToMaster and
        /// OffLineReset set it back to 0. FailConnecteToPhotonWaitDisConnectFromPhoton uses it to
        /// choose a plain retry (1–2), a retry with the saved region cleared (3), or giving up (4
        /// and more).
        /// </summary>
        private static int connect_times = 0;

        /// <summary>
        /// Holds the delayed scene change started by OnPlayerLeftRoom. A later leave event can then
        /// cancel it through StopLeaveChangeSceneCoroutine before it decides again.
        /// </summary>
        Coroutine leaveChangeSceneCoroutine = null;

        /// <summary>
        /// OnJoinedRoom fills these from the current room and LeaveRoom resets them.
        /// </summary>
        [System.NonSerialized] public bool pun_room_is_private = false;
        [System.NonSerialized] public int pun_room_mode = 0;
        [System.NonSerialized] public string pun_room_name = "";
        [System.NonSerialized] public string pun_region = "";
        [System.NonSerialized] public string pun_version = "";

        [System.NonSerialized] public string server_ip;

        [System.NonSerialized] public GameType gameType = GameType.SingelPlayer;
        [System.NonSerialized] public GameRoomCommon gameRoomCommon = GameRoomCommon.EnterLobby;
        /// <summary>
        /// The disconnect tip box that OtherDisConnected creates. Later calls reuse it through
        /// SendMessage rather than creating a second one.
        /// </summary>
        GameObject disConnectedChoiceObj;

        #region callback events
        /// <summary>
        /// Static events raised from the callbacks below. They are always raised through the Invoke
        /// helpers, so an event with no subscriber is skipped instead of throwing.
        /// </summary>
        public static Action ConnectedMaster;
        public static Action ConnectedPhoton;
        public static Action<DisconnectCause> ConnectedMasterFailed;
        public static Action RoomCreated;
        public static Action<short, string> RoomCreatedFailed;
        public static Action RoomJoined;
        public static Action<short, string> RoomJoinedFailed;
        public static Action DisconnectedFromPhoton;
        public static Action<Player> OthersDisconnectedFromPhotonOrLeaveRoom;
        public static Action<Player> OthersDisconnectedFromPhoton;
        public static Action PhotonStopCallBack;
        public static Action<Player> PhotonRoomMerberEnterOrLeave;
        public static Action<Player> PhotonRoomMasterSwitch;
        public static Action<List<RoomInfo>> PhotonRoomListUpdate;
        public static Action<Hashtable> PhotonRoomCustomRoomPropertiesChanged;
        public static Action<short, string> RandomJoinRoomFailed;
        public static Action DisconnectReturnRoom;
        public static Action MaxCCUReached;

        /// <summary>
        /// A delegate with no subscribers is null, so calling it directly would throw
        /// NullReferenceException. The overloads take Action parameters, so they do not clash with
        /// MonoBehaviour.Invoke(string, float).
        /// </summary>
        private static void Invoke(Action callback)
        {
            if (callback != null)
                callback();
        }

        private static void Invoke<T>(Action<T> callback, T value)
        {
            if (callback != null)
                callback(value);
        }

        private static void Invoke<T1, T2>(Action<T1, T2> callback, T1 value1, T2 value2)
        {
            if (callback != null)
                callback(value1, value2);
        }
        #endregion


        #region origin common method

        /// <summary>
        /// Does nothing in offline mode. Otherwise it first sorts the cause. MaxCcuReached raises
        /// MaxCCUReached. Client-side disconnects are marked as self-stops. Connection failures are
        /// reported (when pinging) or retried. Any other cause raises ConnectedMasterFailed unless
        /// pinging. The shared tail then sends the player offline unless the disconnect was
        /// self-initiated.
        /// </summary>
        public override void OnDisconnected(DisconnectCause cause)
        {
            if (PhotonNetwork.OfflineMode) return;
            Debug.LogWarning("OnDisconnectedFromPhoton , isConnectSucceed ： " + isConnectSucceed
                                                                               + " ， isNeedReconnect ：  " + isNeedReconnect
                                                                               + " ， isSelfStopPhoton ： " + isSelfStopPhoton
                                                                               + ", cause: " + cause.ToString());
            // Setting this lets the retry coroutine stop waiting. This assignment runs before the
            // coroutine is started further down.
            isDisConnectFromPhoton = true;
            if (cause == DisconnectCause.MaxCcuReached)
            {
                base.OnDisconnected(cause);
                Debug.LogWarning("MaxCcuReached " + cause.ToString());
                Invoke(MaxCCUReached);
            }
            else if (cause == DisconnectCause.DisconnectByClientLogic)
            {
                Debug.LogWarning("DisconnectByClientLogic " + cause.ToString());
                // The tail below sees this flag, skips the offline-scene switch, and clears the
                // flag again. The net effect is that only this one disconnect is silenced.
                isSelfStopPhoton = true;
            }
            else if (cause == DisconnectCause.ExceptionOnConnect || cause == DisconnectCause.DnsExceptionOnConnect
                     || cause == DisconnectCause.ServerAddressInvalid
                     || cause == DisconnectCause.Exception || cause == DisconnectCause.InvalidAuthentication
                     || cause == DisconnectCause.ClientTimeout
            )
            {
                Debug.LogWarning("OnFailedToConnectToPhoton " + cause.ToString());
                // With a ping connection and a subscriber, the failure is reported and the method
                // returns. If nobody subscribes, control falls through to the tail.
                if (isForPing)
                {
                    if (null != ConnectedMasterFailed)
                    {
                        Invoke(ConnectedMasterFailed, cause);
                        return;
                    }
                }
                else {

                    // Once OnConnected or OnConnectedToMaster has run since the last OffLineReset,
                    // these causes return here and skip both the retry and the offline tail.
                    if (isConnectSucceed)
                    {
                        return;
                    }
                    // Callers such as ConnectToNameServer and StopPhoton clear isNeedReconnect, so
                    // their failures are not retried. OffLineReset turns it back on.
                    if (!isNeedReconnect)
                    {
                        return;
                    }
                    // Example: the first ClientTimeout before any success makes connect_times 1
                    // and starts a retry. The fourth failure makes it 4, and the coroutine then
                    // reports ConnectedMasterFailed instead of retrying.
                    connect_times++;
                    StartCoroutine(FailConnecteToPhotonWaitDisConnectFromPhoton(cause));

                }


            }
            else
            {
                if (!isForPing)
                    Invoke(ConnectedMasterFailed, cause);
            }

            // Reached after MaxCcuReached, after a retry was started, after other causes, and
            // after a ping failure with no subscriber. A disconnect the client did not ask for
            // ends the running game and moves to the offline scene.
            if (!isSelfStopPhoton)
            {
                string scene_name = SceneManager.GetActiveScene().name;

                GameObject ddsystem_ = GameObject.Find("system");
                // Without the "system" object (for example in menus), the method stops here, so no
                // data is saved and DisconnectedFromPhoton is not raised.
                if (ddsystem_ == null) return;
                ddsystem_.GetComponent<DDSystem>().EndGame();
                OffLineDataMgr.singleton.SaveData();
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(
                    UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language], Color.yellow, 2);
                StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
                Invoke(DisconnectedFromPhoton);
            }
            else
            {
                // Resets the self-stop mark so that the next disconnect is judged on its own.
                isSelfStopPhoton = false;
            }
        }

        /// <summary>
        /// Only scenes other than the main menu, the lobbies and the offline scene hear about a
        /// master switch. In those scenes the switch is ignored.
        /// </summary>
        public override void OnMasterClientSwitched(Player newMasterClient)
        {
            Debug.LogError(string.Format("Master Client Switched to {0}", newMasterClient));
            if (PhotonNetwork.OfflineMode) return;
            string scene_name = SceneManager.GetActiveScene().name;
            if (scene_name.Equals("MainMenu"))
            {
                return;
            }
            if (scene_name.Equals("GameLobby") || scene_name.Equals("OffLineScene") || scene_name.Equals("GameLobbyInvited"))
            {
                return;
            }
            foreach (PhotonView v in PhotonNetwork.PhotonViewCollection)
            {

            }

            Invoke(PhotonRoomMasterSwitch, newMasterClient);
        }

        /// <summary>
        /// Both connection callbacks reset the retry counter and set isConnectSucceed. After that,
        /// OnDisconnected returns early on connection-failure causes instead of retrying.
        /// </summary>
        public override void OnConnected()
        {
            base.OnConnected();
            Debug.LogWarning("OnConnectedToPhoton");
            if (PhotonNetwork.OfflineMode) return;
            Invoke(ConnectedPhoton);
            connect_times = 0;
            isConnectSucceed = true;
        }

        public override void OnConnectedToMaster()
        {
            base.OnConnectedToMaster();
            Debug.LogWarning("OnConnectedToMaster");
            if (PhotonNetwork.OfflineMode) return;

            Invoke(ConnectedMaster);
            connect_times = 0;
            isConnectSucceed = true;
        }

        /// <summary>
        /// Polls once per frame until isDisConnectFromPhoton is true or about 5 seconds of frame
        /// time have passed. OnDisconnected sets the flag before it starts this coroutine. It then
        /// reconnects or gives up, depending on connect_times.
        /// </summary>
        IEnumerator FailConnecteToPhotonWaitDisConnectFromPhoton(DisconnectCause cause)
        {
            Debug.LogWarning("FailConnecteToPhotonWaitDisConnectFromPhoton");
            float timer = 0;
            while (!isDisConnectFromPhoton)
            {
                timer += Time.deltaTime;
                if (timer > 5) break;
                yield return new WaitForEndOfFrame();
            }

            if (connect_times <= 2)
            {
                // Clears the flag so that the next failed attempt starts with a fresh false.
                isDisConnectFromPhoton = false;
                if (NetworkMgr.gameLobbyCtrl.Initialized)
                {
                    // For a "CN" country the China name server is used and a saved best region
                    // other than "cn" is discarded. Elsewhere a saved "cn" is discarded. This
                    // keeps the saved region consistent with the chosen host.
                    if (NetworkMgr.gameLobbyCtrl.GetIPCountry() == "CN")
                    {
                        SetNameServerHost(true);
                        if (PhotonNetwork.BestRegionSummaryInPreferences != "cn")
                        {
                            ServerSettings.ResetBestRegionCodeInPreferences();
                        }

                    }
                    else
                    {
                        SetNameServerHost(false);
                        if (PhotonNetwork.BestRegionSummaryInPreferences == "cn")
                        {
                            ServerSettings.ResetBestRegionCodeInPreferences();
                        }

                    }
                    // ConnectUsingSettings is used when the client is fully Disconnected. In any
                    // other state Reconnect is used instead.
                    if (PhotonNetwork.NetworkClientState == ClientState.Disconnected)
                    {
                        PhotonNetwork.ConnectUsingSettings();
                    }
                    else
                    {
                        PhotonNetwork.Reconnect();
                    }
                }
                else
                {
                    if (PhotonNetwork.NetworkClientState == ClientState.Disconnected)
                    {
                        PhotonNetwork.ConnectUsingSettings();
                    }
                    else
                    {
                        PhotonNetwork.Reconnect();
                    }
                }

            }
            else if (connect_times == 3)
            {
                isDisConnectFromPhoton = false;
                ServerSettings.ResetBestRegionCodeInPreferences();
                if (PhotonNetwork.NetworkClientState == ClientState.Disconnected)
                {
                    PhotonNetwork.ConnectUsingSettings();
                }
                else
                {
                    PhotonNetwork.Reconnect();
                }
            }
            else
            {
                // After three retries the failure goes to ConnectedMasterFailed subscribers and no
                // further attempt is made.
                Invoke(ConnectedMasterFailed, cause);
            }
        }

        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            if (PhotonNetwork.OfflineMode) return;
            Invoke(RoomCreated);
        }

        public override void OnLeftRoom()
        {
            base.OnLeftRoom();
            if (PhotonNetwork.OfflineMode) return;
        }

        public override void OnLeftLobby()
        {
            base.OnLeftLobby();
            if (PhotonNetwork.OfflineMode) return;
            Debug.LogWarning("OnLeftLobby");
        }

        public override void OnJoinedLobby()
        {
            base.OnJoinedLobby();
            // The room list starts afresh: the lobby sends its full list after joining.
            _roomList.Clear();
            if (PhotonNetwork.OfflineMode) return;
            Debug.LogWarning("OnJoinedLobby");
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            base.OnCreateRoomFailed(returnCode, message);
            if (PhotonNetwork.OfflineMode) return;
            Debug.LogWarning("OnPhotonCreateRoomFailed");
            Invoke(RoomCreatedFailed, returnCode, message);
        }

        /// <summary>
        /// Records the room's details, derives the game mode from the room's mode property,
        /// prepares player data, and only then tells subscribers about the join.
        /// </summary>
        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            if (PhotonNetwork.OfflineMode) return;
            isSelfStopPhoton = false;

            // A room that is not visible in the lobby list is treated as private.
            pun_room_is_private = !PhotonNetwork.CurrentRoom.IsVisible;

            pun_version = GameSettingMgr.singleton.pun_version;
            pun_room_name = PhotonNetwork.CurrentRoom.Name;
            Debug.LogWarning("OnJoinedRoom " + pun_room_name);
            pun_region = PhotonNetwork.CloudRegion.ToString();
            // Convert.ToInt32 turns a null value into 0. A mode of 0, including null, selects PVE,
            // and any other value selects PVP_Butcher.
            pun_room_mode = Convert.ToInt32(PhotonNetwork.CurrentRoom.CustomProperties[mode_str]);
            if (0 == pun_room_mode)
            {
                GameSettingMgr.singleton.gameMode = GameMode.PVE;
            }
            else
            {
                GameSettingMgr.singleton.gameMode = GameMode.PVP_Butcher;
            }

            Debug.LogWarning("OnJoinedRoom " + GameSettingMgr.singleton.gameMode);
            // Player data is initialized before RoomJoined fires, so subscribers can rely on it.
            NetworkMgr.gameLobbyCtrl.InitPlayerData();
            Invoke(RoomJoined);


        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            base.OnJoinRoomFailed(returnCode, message);
            if (PhotonNetwork.OfflineMode) return;
            Debug.LogWarning("OnPhotonJoinRoomFailed");
            Invoke(RoomJoinedFailed, returnCode, message);
        }

        /// <summary>
        /// Joins and the lobby-scene branch of OnPlayerLeftRoom share the
        /// PhotonRoomMerberEnterOrLeave event.
        /// </summary>
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);
            if (PhotonNetwork.OfflineMode) return;
            Debug.LogWarning("OnPhotonPlayerConnected " + PhotonNetwork.ServerTimestamp);
            Invoke(PhotonRoomMerberEnterOrLeave, newPlayer);
        }
        /// <summary>
        /// OffLine设计思路：
        /// 玩家掉线时有三种情况需要考虑
        /// MainMenu：一般不需要考虑，需考虑点击OffLine的情况
        /// GameLobby：和MainMenu一样
        /// 其他场景：这样跳到OffLine的场景里即可
        /// </summary>
        /// <param name="otherPlayer"></param>
        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            // OthersDisconnectedFromPhoton fires for every leave outside offline mode. Later
            // handling depends on the scene and on isOtherExitGame.
            base.OnPlayerLeftRoom(otherPlayer);
            Debug.LogWarning("OnPhotonPlayerDisconnected" + PhotonNetwork.OfflineMode);
            if (PhotonNetwork.OfflineMode) return;
            Invoke(OthersDisconnectedFromPhoton, otherPlayer);

            // Cancels a scene change queued by an earlier leave, so that this event decides the
            // outcome afresh.
            StopLeaveChangeSceneCoroutine();
            Scene scene = SceneManager.GetActiveScene();
            string scene_name = scene.name;
            if (scene_name.Equals("MainMenu"))
            {
                return;
            }

            if (scene_name.Equals("OffLineScene") || scene_name.Equals("GameLobby")
                                                  || scene_name.Equals("GameLobbyInvited"))
            {
                Invoke(PhotonRoomMerberEnterOrLeave, otherPlayer);
                return;
            }

            // While isOtherExitGame is false, handling is deferred one frame to
            // DelayOthersDisconnectedFromPhotonOrLeaveRoom. The hero cleanup below runs only when
            // it is true, and the static methods here only ever set it to false.
            if (!isOtherExitGame)
            {
                StartCoroutine(DelayOthersDisconnectedFromPhotonOrLeaveRoom(otherPlayer));
                return;
            }

            DDSystem ddsystem_ = GameObject.Find("system").GetComponent<DDSystem>();

            // In a non-PVE mode, one remaining player ends the match and moves offline after the
            // delay.
            GameSettingMgr.singleton.player_num = PhotonNetwork.CurrentRoom.PlayerCount;
            if (GameSettingMgr.singleton.player_num == 1 && GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                leaveChangeSceneCoroutine = StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
                return;
            }
            // Heroes whose UserUniqueID matches a remaining player's TagObject (read as
            // GameRecordData) are reborn and kept. Unmatched heroes and null slots are collected
            // for removal.
            List<Hero> tmpHeros = new List<Hero>();
            for (int i = 0; i < ddsystem_.heros.Count; ++i)
            {
                Hero tmp = ddsystem_.heros[i];
                if (tmp != null)
                {
                    bool isNotExit = false;
                    foreach (Player player in PhotonNetwork.PlayerList)
                    {
                        GameRecordData data = (GameRecordData)player.TagObject;
                        if (tmp.UserUniqueID == data.user_unique_id)
                        {
                            tmp.RebornWhenSomePlayerLeave();
                            isNotExit = true;
                            break;
                        }
                    }
                    if (!isNotExit)
                    {
                        tmpHeros.Add(tmp);
                    }
                }
                else
                {
                    tmpHeros.Add(tmp);
                }
            }
            // Each departed hero's bag is deleted by NetId before its GameObject is destroyed.
            // Null entries collected above are skipped.
            for (int i = 0; i < tmpHeros.Count; ++i)
            {
                Hero tmp = tmpHeros[i];
                if (tmp != null)
                {
                    ddsystem_.bagMgr.DeleteBag(tmp.NetId);
                    DestroyImmediate(tmp.gameObject);
                }
            }
            if (UIMgr.Instance.gameUI != null)
            {
                UIMgr.Instance.gameUI.RemoveCharacterStatus();
            }
            // Only PVE reaches here with one player left, because non-PVE returned earlier. The
            // game switches to single player, stops voice recording, and moves the local hero to
            // index 0. If there is no local hero, it goes offline instead.
            if (GameSettingMgr.singleton.player_num == 1)
            {
                GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
                VoiceChatMgr.Instance.StopVoiceRecord();
                Hero hero = ddsystem_.GetLocalPlayer();
                if (hero != null)
                {
                    ddsystem_.GetLocalPlayer().PlayerIndex = 0;
                    if (UIMgr.Instance.gameUI)
                    {
                        UIMgr.Instance.gameUI.GetCharacterStatus(hero.name).DeleteVoiceUI();
                    }

                }
                else
                {
                    UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(
                        UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language], Color.red, 2);
                    leaveChangeSceneCoroutine = StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
                    return;
                }
            }
            if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                // In PVE, stored data for players who are no longer in the room is pruned.
                ddsystem_.gameDataMgr.DeletePlayerDataNotInRoom();
            }
            ddsystem_.stageCtrl.isEveryClientsLoadSceneOver = true;

            Invoke(OthersDisconnectedFromPhotonOrLeaveRoom, otherPlayer);
        }

        /// <summary>
        /// Safe to call when nothing is pending. It also clears the handle so that a stale
        /// reference is never stopped twice.
        /// </summary>
        public void StopLeaveChangeSceneCoroutine()
        {
            if (leaveChangeSceneCoroutine != null)
            {
                StopCoroutine(leaveChangeSceneCoroutine);
                leaveChangeSceneCoroutine = null;
            }
        }

        /// <summary>
        /// Waits until the end of the frame, then acts only if the player list has shrunk below the
        /// recorded player_num. Example: player_num 3 with 2 players listed raises the event and
        /// calls OtherDisConnected. player_num is not updated here.
        /// </summary>
        IEnumerator DelayOthersDisconnectedFromPhotonOrLeaveRoom(Player otherPlayer)
        {
            yield return new WaitForEndOfFrame();
            Debug.LogWarning("DelayOthersDisconnectedFromPhotonOrLeaveRoom : " + PhotonNetwork.CountOfPlayersInRooms + " " +
                             GameSettingMgr.singleton.player_num + "   " + PhotonNetwork.PlayerList.Length);
            if (PhotonNetwork.PlayerList.Length < GameSettingMgr.singleton.player_num)
            {
                Invoke(OthersDisconnectedFromPhotonOrLeaveRoom, otherPlayer);
                OtherDisConnected(otherPlayer);
            }
        }

        /// <summary>
        /// Room list updates are incremental. Each entry replaces any stored room with the same
        /// name, and entries flagged RemovedFromList are only dropped. Example: an update
        /// containing "A" (changed) and "B" (removed) leaves the new "A" and no "B".
        /// </summary>
        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            base.OnRoomListUpdate(roomList);
            foreach (RoomInfo room in roomList)
            {
                _roomList.RemoveAll(r => r.Name == room.Name);
                if (room.RemovedFromList == false)
                {
                    _roomList.Add(room);
                    Debug.Log(room.Name);
                }
            }

        }
        /// <summary>
        /// 房间状态用到方法
        /// </summary>
        /// <param name="propertiesThatChanged"></param>
        public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            // Unlike most callbacks here, this one has no offline-mode check, so it forwards
            // changes in offline mode as well.
            base.OnRoomPropertiesUpdate(propertiesThatChanged);
            Debug.LogWarning("OnPhotonCustomRoomPropertiesChanged");
            Invoke(PhotonRoomCustomRoomPropertiesChanged, propertiesThatChanged);

        }


        /// <summary>
        /// 房间随机加入失败
        /// </summary>
        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            // Also forwarded without an offline-mode check.
            base.OnJoinRandomFailed(returnCode, message);
            Invoke(RandomJoinRoomFailed, returnCode, message);
        }

        /// <summary>
        /// Ignores lobby, menu, offline and reconnect scenes. In other scenes it saves the scene
        /// name as the offline stage, then either warns, offers the disconnect tip box (PVE), or
        /// moves offline.
        /// </summary>
        public void OtherDisConnected(Player otherPlayer)
        {
            Debug.LogError("OtherDisConnected Callback");
            string scene_name = SceneManager.GetActiveScene().name;
            if (scene_name.Equals("GameLobbyInvited"))
            {
                return;
            }
            if (scene_name.Equals("GameLobby"))
            {
                return;
            }
            if (scene_name.Equals("MainMenu"))
            {
                return;
            }
            if (scene_name.Equals("OffLineScene"))
            {
                return;
            }
            if (scene_name.Equals("ReconnectScene"))
            {
                return;
            }
            Debug.LogError("OtherDisConnected Succeed");
            OffLineDataMgr.singleton.cur_stage_name = scene_name;
            if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                // In these PVE interface scenes, the departure is shown with the leaver's nickname
                // and the game moves offline after the delay.
                if (scene_name.Equals("GeniusUI")
                    || scene_name.Equals("LoadData") || scene_name.Equals("StatisticUI") || scene_name.Equals("LocalPVPStatisticUI"))
                {
                    string player_name = otherPlayer.NickName;
                    string tipStr = string.Format(UITextCtrl.Instance.sb_connect_failed_str[GameSettingMgr.singleton.language], player_name);
                    UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(tipStr, Color.yellow, 2);
                    StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
                    return;
                }

                // Plain assignment replaces any earlier subscribers, so DisconnectedReturnRoom
                // then only starts this instance's offline scene change.
                DisconnectReturnRoom = DisconnectedReturnRoomEvent;
                if (disConnectedChoiceObj == null)
                {
                    string currLanguage = GameSettingMgr.singleton.language.ToString();
                    // The prefab path ends with the current language's enum name, so each language
                    // needs its own prefab under Resources.
                    GameObject prefab = (GameObject)Resources.Load("UI/Disconnect/TipBox_Disconnect_" + currLanguage);
                    //创建实例化物体
                    disConnectedChoiceObj = (GameObject)GameObject.Instantiate(prefab);
                    //父对象设置
                    disConnectedChoiceObj.transform.SetParent(UIMgr.Instance.menuUICanvas);
                    disConnectedChoiceObj.transform.name = "TipBox_Disconnect";
                    disConnectedChoiceObj.transform.localScale = Vector3.one;
                    //位置设置
                    disConnectedChoiceObj.transform.localPosition = new Vector3(-10000, 10000, 0);
                }
                else
                {
                    // Calls UpdataInfo on the existing box's components. With Unity's default
                    // options, SendMessage logs an error if no component has that method.
                    disConnectedChoiceObj.SendMessage("UpdataInfo");
                }
            }
            else
            {
                // In non-PVE modes, a room that still has more than one player keeps playing after
                // a tip and updates player_num. Otherwise the game moves offline.
                if (PhotonNetwork.CurrentRoom.PlayerCount > 1)
                {
                    GameSettingMgr.singleton.player_num = PhotonNetwork.CurrentRoom.PlayerCount;
                    string player_name = otherPlayer.NickName;
                    string tipStr = string.Format(
                                        UITextCtrl.Instance.sb_connect_failed_str[GameSettingMgr.singleton.language],
                                        player_name);
                    UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(tipStr, Color.yellow, 2);
                }
                else
                {
                    StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
                }


            }
        }

        /// <summary>
        /// A static entry point that can be called without a reference to this instance. It does
        /// nothing until OtherDisConnected has assigned DisconnectReturnRoom.
        /// </summary>
        public static void DisconnectedReturnRoom()
        {
            Invoke(DisconnectReturnRoom);
        }

        public void DisconnectedReturnRoomEvent()
        {
            StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
        }


        /// <summary>
        /// The 2-second wait lets the tips that callers show for 2 seconds be read. It then clears
        /// the tip text and covers into the target scene. The coroutine runs on this persistent
        /// object, so a scene load does not stop it.
        /// </summary>
        IEnumerator DelayChangeScene(SceneChange.LoadScene scene)
        {
            yield return new WaitForSeconds(2);
            UIMgr.Instance.sceneChange.SetTipsStr("", Color.white);
            UIMgr.Instance.sceneChange.Cover(scene);
            yield return new WaitForSeconds(1);
        }

        #endregion

        #region unity base

        /// <summary>
        /// Registration must happen before any static method that goes through
        /// NetworkMgr.punGameLobbyCtrl, such as LeaveRoom and StopPhoton. DontDestroyOnLoad keeps
        /// callbacks and coroutines alive across scene loads.
        /// </summary>
        private void Awake()
        {
            NetworkMgr.punGameLobbyCtrl = this;
            Application.quitting += Quitting;
            DontDestroyOnLoad(this.gameObject);
        }
        private void Quitting()
        {
            // StopPhoton marks the stop as self-initiated, so the disconnect during quit does not
            // load the offline scene.
            IsQuitting = true;
            StopPhoton();


        }

        #endregion
        public static void SetNameServerHost(bool isChina)
        {
            if (isChina)
            {
                // Sets the client's NameServerHost to NameServerHost_cn when isChina is true and
                // to NameServerHost otherwise. IsUsingChinaServer checks against the same value.
                PhotonNetwork.NetworkingClient.NameServerHost = NameServerHost_cn;
            }
            else
            {
                PhotonNetwork.NetworkingClient.NameServerHost = NameServerHost;
            }
        }

        public static bool IsUsingChinaServer()
        {
            return (PhotonNetwork.NetworkingClient.NameServerHost == NameServerHost_cn);
        }

        /// <summary>
        /// Only the exact lowercase code "cn" counts.
        /// </summary>
        public static bool IsChinaRegion(string region)
        {
            return (region == "cn");
        }

        #region functions

        // 调用PhotonNetwork.ConnectToMaster 会失败
        public static void ConnectToNameServer(string version)
        {
            // Clearing isNeedReconnect means that if this name server connection fails,
            // OnDisconnected reports the failure or goes offline instead of retrying.
            isNeedReconnect = false;
            isOtherExitGame = false;
            PhotonNetwork.NetworkingClient.ConnectToNameServer();
        }

        // 停止photon连接 只用于真正退出
        public static void StopPhoton()
        {
            // Self-stop is marked so the resulting OnDisconnected skips the offline scene, and
            // retries are switched off. The method then leaves the room and lobby before
            // disconnecting.
            isNeedReconnect = false;
            isSelfStopPhoton = true;
            isDisConnectFromPhoton = false;
            isForPing = false;
            isOtherExitGame = false;
            LeaveRoom();

            if (PhotonNetwork.InLobby)
            {
                PhotonNetwork.LeaveLobby();
            }

            // A client that is connected, or still connecting to the game server, is told to
            // disconnect. Otherwise the disconnected flag is set here directly.
            if (PhotonNetwork.IsConnected || (PhotonNetwork.NetworkingClient.State == ClientState.ConnectingToGameServer))
            {
                PhotonNetwork.Disconnect();
            }
            else
            {
                isDisConnectFromPhoton = true;
            }
            // Raised right after the disconnect request, in the same call.
            Invoke(PhotonStopCallBack);
        }


        //  重定向
        public static void ConnectToRegionInNameServer(string bestRegion)
        {
            Debug.LogWarning("ConnectToRegionInNameServer " + bestRegion);
            ConnectToRegion(bestRegion);
        }

        public static void ConnectToRegion(string bestRegion)
        {
            isOtherExitGame = false;
            // A region code of "cn" selects the China name server, the China app id, no voice app
            // id, and protocol GpBinaryV16. Any other code selects the default host, the realtime
            // app id from ServerSettings, the voice app id, and GpBinaryV18. All of these are set
            // before PhotonNetwork.ConnectToRegion.
            if (bestRegion == "cn")
            {
                SetNameServerHost(true);
            }
            else
            {
                SetNameServerHost(false);
            }

            PhotonNetwork.NetworkingClient.AppId = (bestRegion == "cn") ? _chinaAppID : PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime;
            // This writes into the shared PhotonServerSettings object, so the value stays until a
            // later connect sets it again.
            PhotonNetwork.PhotonServerSettings.AppSettings.AppIdVoice = (bestRegion == "cn") ? "" : _appIDVoice;
            PhotonNetwork.NetworkingClient.SerializationProtocol = (bestRegion == "cn") ? SerializationProtocol.GpBinaryV16 : SerializationProtocol.GpBinaryV18;
            PhotonNetwork.ConnectToRegion(bestRegion);
        }
        /// <summary>
        /// Applies the same host, app id and protocol choice as ConnectToRegion, but only reaches
        /// the name server. It does not set isForPing, which is what OnDisconnected checks to treat
        /// failures as ping failures.
        /// </summary>
        public static void ConnectToPhotonForPing(bool isUseChinaServer)
        {
            SetNameServerHost(isUseChinaServer);
            isOtherExitGame = false;
            PhotonNetwork.NetworkingClient.AppId = isUseChinaServer ? _chinaAppID : PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime;
            PhotonNetwork.PhotonServerSettings.AppSettings.AppIdVoice = isUseChinaServer ? "" : _appIDVoice;
            PhotonNetwork.NetworkingClient.SerializationProtocol = isUseChinaServer ? SerializationProtocol.GpBinaryV16 : SerializationProtocol.GpBinaryV18;
            PhotonNetwork.NetworkingClient.ConnectToNameServer();
        }
        public static void DisconnectFromNameServer()
        {
            Debug.LogWarning("Call DisconnectFromNameServer");
            // Acts only while connected to the name server. It sets the same flags as StopPhoton
            // apart from isForPing, and does not raise PhotonStopCallBack.
            if (PhotonNetwork.Server == ServerConnection.NameServer)
            {
                isNeedReconnect = false;
                isSelfStopPhoton = true;
                isDisConnectFromPhoton = false;
                isOtherExitGame = false;
                LeaveRoom();
                PhotonNetwork.Disconnect();
            }
        }

        /// <summary>
        /// PhotonEngine leaveroom调用结果为断线 
        /// </summary>
        public static void LeaveRoom()
        {
            // The room fields and flags are reset even when the client is not in a room. Pending
            // platform invites are cleared on every platform interface before the room is left.
            NetworkMgr.punGameLobbyCtrl.pun_region = "";
            NetworkMgr.punGameLobbyCtrl.pun_room_name = "";
            NetworkMgr.punGameLobbyCtrl.pun_version = "";
            NetworkMgr.punGameLobbyCtrl.pun_room_is_private = false;
            isNeedReconnect = false;
            isSelfStopPhoton = true;
            isOtherExitGame = false;
            if (PhotonNetwork.InRoom)
            {
                foreach (var item in PlatformManager.PlatformInterfaces)
                {
                    item.Value.ClearInvites();
                }
                PhotonNetwork.LeaveRoom();

            }
        }

        #endregion

        public static void OffLineReset()
        {
            // Restores the pre-connection state. The next connection failure then starts the retry
            // sequence from the first attempt, because isConnectSucceed is false and
            // isNeedReconnect is true.
            isConnectSucceed = false;
            connect_times = 0;
            isDisConnectFromPhoton = false;
            isNeedReconnect = true;
            isOtherExitGame = false;
        }

        #region const

        /// <summary>
        /// SetNameServerHost assigns one of these two hosts and IsUsingChinaServer compares against
        /// the second.
        /// </summary>
        public static readonly string NameServerHost = "ns.photonengine.io"; //NS服务器中国禁用 不能change
        public static readonly string NameServerHost_cn = "pun-cn.example";
        /// <summary>
        /// App ids used by ConnectToRegion and ConnectToPhotonForPing when the China name server is
        /// chosen, and for voice otherwise.
        /// </summary>
        static string _chinaAppID = "YOUR_CHINA_APP_ID";
        static string _appIDVoice = "YOUR_VOICE_APP_ID";

        #endregion

        #region properties

        /// <summary>
        /// 标记断线是否需要重新连接photon，默认为失败需要
        /// </summary>
        private static bool isNeedReconnect = true;

        /// <summary>
        /// 标记用户主动断开
        /// </summary>
        private static bool isSelfStopPhoton = false;

        /// <summary>
        /// 标记断线是否完成（OnDisconnectFromPhoton 方法结束）
        /// </summary>
        [NonSerialized]
        public static bool isDisConnectFromPhoton = false;

        /// <summary>
        /// 是否OnConnected
        /// </summary>
        private static bool isConnectSucceed = false;

        /// <summary>
        /// 仅连接来ping
        /// </summary>
        [NonSerialized]
        public static bool isForPing = false;

        /// <summary>
        /// Changed only through SetDLCSwitch.
        /// </summary>
        public bool canPlay_dlc { get; private set; }

        public void SetDLCSwitch(bool v)
        {
            canPlay_dlc = v;
        }


        /// <summary>
        /// Chunk size in bytes for avatar data. Example: 20000 bytes gives 20000/9216+1 = 3 chunks
        /// of 9216, 9216 and 1568 bytes.
        /// </summary>
        static int avatar_data_size = 9216;

        #endregion
        /// <summary>
        /// Chooses between immediate hero cleanup and the delayed check in OnPlayerLeftRoom. Every
        /// static entry point here resets it to false.
        /// </summary>
        [NonSerialized]
        public static bool isOtherExitGame = false;

        /// <summary>
        /// gameRoomCommon starts at EnterLobby.
        /// </summary>
        public enum GameRoomCommon
        {
            EnterLobby = 0,
            CreateRoom = 1,
            JoinRoom = 2,
            OfflineJoinRoom = 3
        }

        /// <summary>
        /// Set by Quitting before Photon is stopped.
        /// </summary>
        public static bool IsQuitting = false;
        /// <summary>
        /// Maintained by OnRoomListUpdate and cleared on joining a lobby. RoomList returns this
        /// same list object, so readers see later updates and share any changes they make.
        /// </summary>
        private static List<RoomInfo> _roomList = new List<RoomInfo>();
        public static List<RoomInfo> RoomList => _roomList;

        /// <summary>
        /// Server的ping值
        /// </summary>
        public static void SetRoomInfo_Ping()
        {
            // Must be called while in a room, since it dereferences CurrentRoom. The ping is
            // written into the local player's property table, and that whole table is sent as room
            // properties.
            ExitGames.Client.Photon.Hashtable player_custom = PhotonNetwork.LocalPlayer.CustomProperties;
            int ping = PhotonNetwork.GetPing();
            if (player_custom.ContainsKey(server_ping_str))
                player_custom[server_ping_str] = ping;
            else
                player_custom.Add(server_ping_str, ping);
            ((PhotonNetwork.CurrentRoom))
            .SetCustomProperties(player_custom);
        }

        public static void SetRoomInfo_RoomMaster(int master_id)
        {
            // Sends the local player's property table, with rm_id set, as room properties.
            // GetRoomInfo_RoomMaster reads it back from the room.
            ExitGames.Client.Photon.Hashtable room_custom = PhotonNetwork.LocalPlayer.CustomProperties;
            if (room_custom.ContainsKey(roomMaster_id_str))
                room_custom[roomMaster_id_str] = master_id;
            else
                room_custom.Add(roomMaster_id_str, master_id);
            ((PhotonNetwork.CurrentRoom)).SetCustomProperties(room_custom);
        }

        public static Player GetRoomInfo_RoomMaster()
        {
            // When not connected and ready, or not in a room, the local player counts as room
            // master.
            if (!PhotonNetwork.IsConnectedAndReady) return PhotonNetwork.LocalPlayer;
            if (!PhotonNetwork.InRoom) return PhotonNetwork.LocalPlayer;
            Player pc = null;
            Hashtable room_custom = PhotonNetwork.CurrentRoom.CustomProperties;
            if (room_custom.ContainsKey(roomMaster_id_str))
            {
                int rm_id = Convert.ToInt32(room_custom[roomMaster_id_str]);
                pc = PhotonNetwork.NetworkingClient.CurrentRoom.GetPlayer(rm_id);
            }
            // Falls back to Photon's master client when rm_id is absent or names an actor who is
            // no longer in the room. Example: rm_id 2 after actor 2 has left returns MasterClient.
            if (pc == null) pc = PhotonNetwork.MasterClient;
            return pc;
        }

        public static void SetPlayerInfo_UniqueId(string id)
        {
            // Updates the local player's own property table in place and then sends it. Existing
            // keys are overwritten and new keys are added.
            var player_desc = PhotonNetwork.LocalPlayer.CustomProperties;
            if (player_desc.ContainsKey(unique_id_str))
                player_desc[unique_id_str] = id;
            else
                player_desc.Add(unique_id_str, id);
            PhotonNetwork.SetPlayerCustomProperties(player_desc);
        }

        public static string GetPlayerInfo_UniqueId(int player_id)
        {
            string str = player_id.ToString();
            // Players are looked up by actor number. Without that player or without the key, the
            // actor number itself is returned as text, for example "3".
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return str;
            var player_custom_properties = player.CustomProperties;
            if (player_custom_properties.ContainsKey(unique_id_str))
            {
                str = Convert.ToString(player_custom_properties[unique_id_str]);
            }
            return str;
        }

        public static void SetPlayerInfo_PlayerId(string id)
        {
            var player_desc = PhotonNetwork.LocalPlayer.CustomProperties;
            if (player_desc.ContainsKey(player_id_str))
                player_desc[player_id_str] = id;
            else
                player_desc.Add(player_id_str, id);
            PhotonNetwork.SetPlayerCustomProperties(player_desc);
        }

        public static string GetPlayerInfo_PlayerId(int player_id)
        {
            string str = player_id.ToString();
            // Same fallback as GetPlayerInfo_UniqueId: the actor number as text.
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return str;
            var player_custom_properties = player.CustomProperties;
            if (player_custom_properties.ContainsKey(player_id_str))
            {
                str = Convert.ToString(player_custom_properties[player_id_str]);
            }
            return str;
        }
        public static string GetPlayerInfo_NickName(int player_id)
        {
            // A missing player gives the name "Player".
            string str = "Player";
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player != null)
                str = player.NickName;
            return str;
        }

        public static void SetPlayerInfo_Platform(ND.Platform platform)
        {
            var player_desc = PhotonNetwork.LocalPlayer.CustomProperties;
            if (player_desc.ContainsKey(platform_str))
                player_desc[platform_str] = platform;
            else
                player_desc.Add(platform_str, platform);
            PhotonNetwork.SetPlayerCustomProperties(player_desc);
        }

        public static ND.Platform GetPlayerInfo_Platform(int player_id)
        {
            string str = player_id.ToString();
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return ND.Platform.NONE;
            var player_custom_properties = player.CustomProperties;
            if (player_custom_properties.ContainsKey(platform_str))
            {
                // The stored value is unboxed straight to ND.Platform. A missing player or key
                // gives NONE.
                return (ND.Platform)player_custom_properties[platform_str];
            }
            return ND.Platform.NONE;
        }

        public static bool GetPlayerInfo_AvatarData(int player_id, out byte[] data_byte, out int width, out int height)
        {
            // Defaults are no data and 184×184. It returns false for a missing player, a zero
            // packet count, a non-positive size, a packet count out of range, or fewer received
            // bytes than the declared size.
            data_byte = null;
            width = 184;
            height = 184;
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return false;
            var player_custom_properties = player.CustomProperties;
            {
                int packet_num = 0;
                if (player_custom_properties.ContainsKey(avatar_packet_num_str))
                {
                    packet_num = Convert.ToInt32(player_custom_properties[avatar_packet_num_str]);
                }
                if (packet_num == 0) return false;
                int image_data_size = 0;
                if (player_custom_properties.ContainsKey(avatar_data_size_str))
                {
                    image_data_size = Convert.ToInt32(player_custom_properties[avatar_data_size_str]);
                }
                if (image_data_size <= 0) return false;
                // Allows at most size/9216+1 packets, matching the setter. Example: a declared
                // size of 20000 allows up to 3.
                if (packet_num < 0 || packet_num > image_data_size / avatar_data_size + 1) return false;
                long received_size = 0;
                // Each chunk counts for at most one chunk size, so an oversized chunk cannot make
                // up for a missing one.
                for (int i = 0; i < packet_num; i++)
                {
                    if (player_custom_properties.ContainsKey(avatar_data_str + i))
                    {
                        byte[] packet = player_custom_properties[avatar_data_str + i] as byte[];
                        if (packet != null)
                            received_size += Math.Min(packet.Length, avatar_data_size);
                    }
                }
                if (image_data_size > received_size) return false;
                if (player_custom_properties.ContainsKey(avatar_packet_num_str))
                {
                    // Width and height are read from the properties, replacing the 184 defaults.
                    width = Convert.ToInt32(player_custom_properties[avatar_width_str]);
                }
                if (player_custom_properties.ContainsKey(avatar_packet_num_str))
                {
                    height = Convert.ToInt32(player_custom_properties[avatar_height_str]);
                }
                Debug.LogWarning(width + " " + height);

                byte[] temp = new byte[image_data_size];
                // Chunk i goes to offset i*9216 and is clipped to the chunk size, its own length,
                // and the space left in the buffer. Example: with a size of 20000, chunk 2 copies
                // 1568 bytes at offset 18432.
                for (int i = 0; i < packet_num; i++)
                {
                    if (player_custom_properties.ContainsKey(avatar_data_str + i))
                    {
                        byte[] byte_readd = player_custom_properties[avatar_data_str + i] as byte[];
                        if (byte_readd == null) continue;
                        int start = i * avatar_data_size;
                        if (start >= temp.Length) break;
                        int length = avatar_data_size;
                        if (length > byte_readd.Length) length = byte_readd.Length;
                        if (length > temp.Length - start) length = temp.Length - start;
                        Array.Copy(byte_readd, 0, temp, start, length); ;
                    }
                }
                data_byte = temp;
                return true;
            }
        }

        public static void SetPlayerInfo_AvatarData(byte[] image_data, int width, int height)
        {
            // A null image leaves the properties unchanged.
            if (image_data == null) return;
            var player_desc = PhotonNetwork.LocalPlayer.CustomProperties;
            // A length that is an exact multiple of 9216 gets one extra empty chunk. Example:
            // 18432 bytes gives 3 chunks, the last with length 0. An empty array gives one empty
            // chunk.
            int packet_num = image_data.Length / avatar_data_size + 1;
            if (player_desc.ContainsKey(avatar_packet_num_str))
                player_desc[avatar_packet_num_str] = packet_num;
            else
                player_desc.Add(avatar_packet_num_str, packet_num);

            if (player_desc.ContainsKey(avatar_data_size_str))
                player_desc[avatar_data_size_str] = image_data.Length;
            else
                player_desc.Add(avatar_data_size_str, image_data.Length);

            if (player_desc.ContainsKey(avatar_width_str))
                player_desc[avatar_width_str] = width;
            else
                player_desc.Add(avatar_width_str, width);

            if (player_desc.ContainsKey(avatar_height_str))
                player_desc[avatar_height_str] = height;
            else
                player_desc.Add(avatar_height_str, height);
            // Chunk keys at indices beyond the new packet count stay in the table, but the reader
            // never reads past packet_num.
            for (int i = 0; i < packet_num; i++)
            {
                int start = i * avatar_data_size;
                int length = avatar_data_size;
                if ((start + length) > image_data.Length) length = image_data.Length - start;
                byte[] byte_temp = new byte[length];

                Array.Copy(image_data, start, byte_temp, 0, length);
                if (player_desc.ContainsKey(avatar_data_str + i))
                    player_desc[avatar_data_str + i] = byte_temp;
                else
                    player_desc.Add(avatar_data_str + i, byte_temp);
            }
            // Metadata and all chunks go out together in one SetPlayerCustomProperties call.
            PhotonNetwork.SetPlayerCustomProperties(player_desc);
        }

        /// <summary> 设置种子 /// </summary> 
        public static void SetPlayerInfo_PlayerSeed(int seed)
        {
            var propHash = PhotonNetwork.LocalPlayer.CustomProperties;
            if (propHash.ContainsKey(player_seed_str))
                propHash[player_seed_str] = seed;
            else
                propHash.Add(player_seed_str, seed);
            PhotonNetwork.SetPlayerCustomProperties(propHash);
        }
        public static int GetPlayerInfo_PlayerSeed(int player_id)
        {
            // A missing player or key gives a seed of 0.
            int seed = 0;
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return seed;
            var propHash = player.CustomProperties;
            if (propHash.ContainsKey(player_seed_str))
            {
                return Convert.ToInt32(propHash[player_seed_str]);
            }
            return seed;
        }


        /// <summary> 设置level /// </summary> 
        public static void SetPlayerInfo_Level(int level)
        {
            var propHash = PhotonNetwork.LocalPlayer.CustomProperties;
            if (propHash.ContainsKey(player_level_str))
                propHash[player_level_str] = level;
            else
                propHash.Add(player_level_str, level);
            PhotonNetwork.SetPlayerCustomProperties(propHash);
        }
        public static int GetPlayerInfo_Level(int player_id)
        {
            // A missing player or key gives level 0.
            int level = 0;
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return level;
            var propHash = player.CustomProperties;
            if (propHash.ContainsKey(player_level_str))
            {
                return Convert.ToInt32(propHash[player_level_str]);
            }
            return level;
        }

        /// <summary> 设置round /// </summary> 
        public static void SetPlayerInfo_GameRound(int gameRound)
        {
            var propHash = PhotonNetwork.LocalPlayer.CustomProperties;
            if (propHash.ContainsKey(player_round_str))
                propHash[player_round_str] = gameRound;
            else
                propHash.Add(player_round_str, gameRound);
            PhotonNetwork.SetPlayerCustomProperties(propHash);
        }
        public static int GetPlayerInfo_GameRound(int player_id)
        {
            // A missing player or key gives round 0.
            int level = 0;
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return level;
            var propHash = player.CustomProperties;
            if (propHash.ContainsKey(player_round_str))
            {
                return Convert.ToInt32(propHash[player_round_str]);
            }
            return level;
        }

        public static void SetPlayerInfo_FPS(float fps)
        {
            var propHash = PhotonNetwork.LocalPlayer.CustomProperties;
            if (propHash.ContainsKey(player_fps_str))
                propHash[player_fps_str] = fps;
            else
                propHash.Add(player_fps_str, fps);
            PhotonNetwork.SetPlayerCustomProperties(propHash);
        }
        public static float GetPlayerInfo_FPS(int player_id)
        {
            // Returns 40 when the player or the key is missing. Otherwise the stored value is
            // converted with Convert.ToSingle.
            int fps = 40;
            Player player = PhotonNetwork.LocalPlayer.Get(player_id);
            if (player == null) return fps;
            var propHash = player.CustomProperties;
            if (propHash.ContainsKey(player_fps_str))
            {
                return Convert.ToSingle(propHash[player_fps_str]);
            }
            return fps;
        }


        public static GameObject InstantiateMasterObject(string prefabName, Vector3 position, Quaternion rotation,
            byte group = 0, object[] data = null)
        {
            // The master client creates room objects through InstantiateRoomObject. Other clients
            // create objects owned by the local player. Both paths use the same prefab name, group
            // and instantiation data.
            if (PhotonNetwork.IsMasterClient)
                return PhotonNetwork.InstantiateRoomObject(prefabName, position, rotation, group, data);
            return PhotonNetwork.Instantiate(prefabName, position, rotation, group, data);
        }
    }
}
