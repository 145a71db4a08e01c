/*
 * Test launcher that connects to Photon, enters a room with a fixed name and loads a chosen test
 * scene. StartSinglePlayer switches to offline mode. StartMultiPlayer joins at once if the client
 * is already connected; otherwise it connects first, and OnConnectedToMaster performs the join.
 * After joining, the player's ids are published and saved data is loaded. The loading scene is
 * then added, and once DDSystem reports that sync loading has finished, the scene name is stored
 * in PlayerPrefs and the shared loader scene is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Solvenex
{
    public class MenuTest : MonoBehaviourPunCallbacks
    {
        public string room_name = "test_room";
        public string scene_name = "test_potion";
        public VersionData versionData;
        public int scene_selected;
        bool isServer = false;
        public bool isUseChinaServer;
        TestGameSetting testGameSetting;
        private System.Diagnostics.Process app = null;

        private void Awake()
        {
            // JoinOrCreateRoom and DelayChangeScene both read this without a null check, so a
            // TestGameSetting must be in the scene.
            testGameSetting = FindObjectOfType<TestGameSetting>();
        }
        public override void OnEnable()
        {
            base.OnEnable();
            Debug.LogWarning("OnEnable MenuTest");
        }

        public void StartSinglePlayer()
        {
            Debug.LogWarning("Start Single Player");
            PhotonNetwork.OfflineMode = true;
        }
        public void StartMultiPlayer()
        {
            Debug.LogWarning("Start Online Multiply Player");
            // After StartSinglePlayer has set offline mode, multiplayer refuses to start and only
            // logs an error.
            if (!PhotonNetwork.OfflineMode)
            {
                if (PhotonNetwork.IsConnectedAndReady)
                {
                    JoinOrCreateRoom();
                }
                else
                {
                    PhotonNetwork.OfflineMode = false;
                    // The timeout is in milliseconds, so the connection counts as lost after 20
                    // seconds without a response.
                    PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = 20000;
                    // Connecting is asynchronous; the room join happens later in
                    // OnConnectedToMaster.
                    PhotonNetwork.ConnectUsingSettings();
                }
            }
            else
            {
                Debug.LogError("You had been start single player!");
            }
        }

        public void StartServer()
        {
            StartCoroutine(WaitServerStart());
        }
        IEnumerator WaitServerStart()
        {
            yield return new WaitForEndOfFrame();
        }
        public void StopServer()
        {
            Debug.LogWarning("StopServer");
        }

        void JoinOrCreateRoom()
        {
            RoomOptions op = new RoomOptions();
            op.MaxPlayers = 4;
            // The room is hidden from lobby listings, so other clients can reach it only by its
            // exact name, room_name.
            op.IsVisible = false;
            ExitGames.Client.Photon.Hashtable setParams = new ExitGames.Client.Photon.Hashtable();
            // The ping and the mode (0 for PVE, 1 for anything else) become custom properties, and
            // both keys are exposed to the lobby. They take effect only when this call creates the
            // room.
            setParams.Add("s_p", PhotonNetwork.GetPing());
            setParams.Add("m", testGameSetting.gameMode == GameMode.PVE ? 0 : 1);
            op.CustomRoomPropertiesForLobby = new string[] { "s_p", "m" };
            op.CustomRoomProperties = setParams;
            PhotonNetwork.JoinOrCreateRoom(room_name, op, TypedLobby.Default, null);
        }
        public override void OnConnectedToMaster()
        {
            base.OnConnectedToMaster();
            Debug.LogWarning("OnConnectedToMaster room");
            JoinOrCreateRoom();
        }
        public override void OnJoinedLobby()
        {
            base.OnJoinedLobby();
        }
        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            Debug.LogWarning("OnCreatedRoom");
            // OnCreatedRoom fires only on the client that created the room, so only that client
            // gets isServer set; clients that join keep false.
            isServer = true;
        }
        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            Debug.LogWarning("Joined room " + PhotonNetwork.ServerTimestamp);
            PunGameLobbyCtrl.SetPlayerInfo_UniqueId(NetworkMgr.gameLobbyCtrl.UniqueId);
            PunGameLobbyCtrl.SetPlayerInfo_PlayerId(NetworkMgr.gameLobbyCtrl.PlayerId);
            StartCoroutine(DelayChangeScene());
        }
        IEnumerator DelayChangeScene()
        {
            GameDataPersistance.LoadData();
            testGameSetting.Test();
            yield return SceneManager.LoadSceneAsync("Loading2MainMenu", LoadSceneMode.Additive);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            var system = GameObject.Find("system").GetComponent<DDSystem>();
            // The wait polls once per frame with no timeout until the system reports that its sync
            // load has finished.
            while (!system.IsSyncLoadEnd)
            {
                yield return null;
            }
            // LoadLevel always loads the fixed TestLoadScene, so the real target scene name is
            // passed through PlayerPrefs.
            PlayerPrefs.SetString("Test_SceneName", scene_name);
            PhotonNetwork.LoadLevel("TestLoadScene");
            // In random PvP test mode, the stored name is cleared again as soon as the load has
            // been requested.
            if (GameSettingMgr.singleton.isTestRandomPvPMode)
            {
                PlayerPrefs.SetString("Test_SceneName", "");
            }
        }
    }
}
