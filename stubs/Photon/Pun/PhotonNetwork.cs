// Stand-in for PUN 2 (Photon.Pun.PhotonNetwork). A game's server is not rebuilt: the rooms run in
// this process for this one client. Offline mode answers at once, as PUN does; in online mode the
// "server" answers on the next dispatch (PhotonHandler, once a frame). RPCs go to the local
// [PunRPC] methods; nobody else is ever in the room.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal const int MaxViewIds = 1000;
        private const string PlayerPrefsKey = "PUNCloudBestRegion";
        private const short ErrorGameDoesNotExist = 32758;
        private const short ErrorNoRandomMatchFound = 32760;

        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        public static string GameVersion { get; set; }
        public static int SendRate { get; set; } = 30;
        public static int SerializationRate { get; set; } = 10;
        public static bool IsMessageQueueRunning { get; set; } = true;

        private static bool offlineMode;
        private static Room offlineModeRoom;
        private static bool everConnected;
        private static readonly Queue<Action> incoming = new Queue<Action>();
        private static ServerSettings serverSettings;

        public static ServerSettings PhotonServerSettings
        {
            get
            {
                if (serverSettings == null)
                    serverSettings = Resources.Load<ServerSettings>("PhotonServerSettings") ?? ScriptableObject.CreateInstance<ServerSettings>();
                return serverSettings;
            }
        }

        public static bool OfflineMode
        {
            get => offlineMode;
            set
            {
                if (value == offlineMode) return;
                if (value && IsConnected)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                offlineMode = value;
                if (value)
                {
                    LocalPlayer.ActorNumber = -1;
                    PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                }
                else if (offlineModeRoom != null)
                {
                    LeftRoomCleanup(offlineModeRoom);
                    offlineModeRoom = null;
                    PhotonCallbacks.Each<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                }
            }
        }

        public static Player LocalPlayer => NetworkingClient.LocalPlayer;
        public static Room CurrentRoom => offlineMode ? offlineModeRoom : NetworkingClient.CurrentRoom;
        public static bool IsConnected => offlineMode || NetworkingClient.IsConnected;
        public static bool IsConnectedAndReady => offlineMode || NetworkingClient.IsConnectedAndReady;
        public static bool InRoom => offlineMode ? offlineModeRoom != null : NetworkingClient.InRoom;
        public static bool InLobby => !offlineMode && NetworkingClient.InLobby;
        public static ServerConnection Server => offlineMode ? ServerConnection.GameServer : NetworkingClient.Server;
        public static string CloudRegion => offlineMode ? null : NetworkingClient.CloudRegion;

        public static ClientState NetworkClientState =>
            offlineMode ? (offlineModeRoom != null ? ClientState.Joined : ClientState.ConnectedToMasterServer) : NetworkingClient.State;

        public static bool IsMasterClient =>
            offlineMode || (CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber);

        public static Player MasterClient
        {
            get
            {
                if (offlineMode) return LocalPlayer;
                return CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
            }
        }

        public static Player[] PlayerList
        {
            get
            {
                var room = CurrentRoom;
                if (room == null) return new Player[0];
                var list = new List<Player>(room.Players.Values);
                list.Sort((a, b) => a.ActorNumber.CompareTo(b.ActorNumber));
                return list.ToArray();
            }
        }

        /// <summary>Players in rooms on this (in-process) server: only this client's room.</summary>
        public static int CountOfPlayersInRooms => NetworkingClient.InRoom ? NetworkingClient.CurrentRoom.PlayerCount : 0;

        /// <summary>
        /// In both modes this is the local Environment.TickCount. When online, PUN returns the
        /// server's synchronized time instead.
        /// </summary>
        public static int ServerTimestamp => Environment.TickCount;
        public static double Time => (uint)ServerTimestamp / 1000.0;

        /// <summary>Round trip to the in-process server.</summary>
        public static int GetPing() => RegionHandler.LocalPing;

        public static string BestRegionSummaryInPreferences
        {
            get => PlayerPrefs.GetString(PlayerPrefsKey, null);
            set
            {
                if (string.IsNullOrEmpty(value)) PlayerPrefs.DeleteKey(PlayerPrefsKey);
                else PlayerPrefs.SetString(PlayerPrefsKey, value);
            }
        }

        public static IEnumerable<PhotonView> PhotonViewCollection => PhotonView.Registry.Values;

        public static void AddCallbackTarget(object target) => PhotonCallbacks.Add(target);
        public static void RemoveCallbackTarget(object target) => PhotonCallbacks.Remove(target);

        // ---- dispatch -------------------------------------------------------------------------

        /// <summary>Queues what the server sends back; PhotonHandler dispatches it next frame.</summary>
        internal static void Enqueue(Action message)
        {
            incoming.Enqueue(message);
            PhotonHandler.Ensure();
        }

        /// <summary>Offline mode answers at once; online the answer comes on the next dispatch.</summary>
        internal static void Deliver(Action message)
        {
            if (offlineMode) message();
            else Enqueue(message);
        }

        internal static void DispatchIncoming()
        {
            for (int n = incoming.Count; n > 0 && IsMessageQueueRunning && incoming.Count > 0; n--)
                incoming.Dequeue()();
        }

        // ---- connection -----------------------------------------------------------------------

        public static bool ConnectUsingSettings()
        {
            if (offlineMode)
            {
                OfflineMode = false;
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
            }
            if (NetworkingClient.IsConnected) return false;
            var regions = new RegionHandler(NetworkingClient.ServedRegions);
            regions.PingMinimumOfRegions(null, BestRegionSummaryInPreferences);
            NetworkingClient.RegionHandler = regions;
            BestRegionSummaryInPreferences = regions.SummaryToCache;
            return ConnectToMaster(regions.BestRegion.Code, true);
        }

        public static bool ConnectToRegion(string region)
        {
            if (NetworkingClient.IsConnected && NetworkingClient.Server != ServerConnection.NameServer) return false;
            return ConnectToMaster(region, true);
        }

        public static bool Reconnect()
        {
            if (!everConnected || NetworkingClient.IsConnected || offlineMode) return false;
            return ConnectToMaster(NetworkingClient.CloudRegion, false);
        }

        private static bool ConnectToMaster(string region, bool announceConnected)
        {
            everConnected = true;
            NetworkingClient.State = ClientState.ConnectingToMasterServer;
            Enqueue(() =>
            {
                if (NetworkingClient.State != ClientState.ConnectingToMasterServer) return;
                NetworkingClient.CloudRegion = region;
                NetworkingClient.Server = ServerConnection.MasterServer;
                NetworkingClient.State = ClientState.ConnectedToMasterServer;
                if (announceConnected) PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnConnected());
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (offlineMode)
            {
                OfflineMode = false;
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
                return;
            }
            if (!NetworkingClient.IsConnected) return;
            NetworkingClient.State = ClientState.Disconnecting;
            Enqueue(() =>
            {
                if (NetworkingClient.State != ClientState.Disconnecting) return;
                var room = NetworkingClient.CurrentRoom;
                NetworkingClient.CurrentRoom = null;
                NetworkingClient.State = ClientState.Disconnected;
                if (room != null)
                {
                    LeftRoomCleanup(room);
                    PhotonCallbacks.Each<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                }
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // ---- lobby ----------------------------------------------------------------------------

        public static bool JoinLobby()
        {
            if (offlineMode || NetworkingClient.State != ClientState.ConnectedToMasterServer) return false;
            NetworkingClient.State = ClientState.JoinedLobby;
            Enqueue(() =>
            {
                PhotonCallbacks.Each<ILobbyCallbacks>(t => t.OnJoinedLobby());
                // Rooms here hold only this client, so no other room is ever open to join.
                PhotonCallbacks.Each<ILobbyCallbacks>(t => t.OnRoomListUpdate(new List<RoomInfo>()));
            });
            return true;
        }

        public static bool LeaveLobby()
        {
            if (!InLobby) return false;
            NetworkingClient.State = ClientState.ConnectedToMasterServer;
            Enqueue(() => PhotonCallbacks.Each<ILobbyCallbacks>(t => t.OnLeftLobby()));
            return true;
        }

        // ---- rooms ----------------------------------------------------------------------------

        private static bool CanMatchmake(string what)
        {
            if (NetworkingClient.State == ClientState.ConnectedToMasterServer || NetworkingClient.State == ClientState.JoinedLobby)
                return true;
            Debug.LogError(what + " failed. Client is on " + NetworkingClient.Server + " (must be Master Server for matchmaking) and ready: " + NetworkingClient.IsConnectedAndReady);
            return false;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (offlineMode) return EnterOfflineRoom(roomName, roomOptions, "CreateRoom");
            if (!CanMatchmake("CreateRoom")) return false;
            NetworkingClient.State = ClientState.ConnectingToGameServer;
            // The lobby and expected users are not used here. A null name gets a new GUID string
            // on this side at once, where PUN leaves naming to the server.
            Enqueue(() => EnterRoom(new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions), true));
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            // The room can't already exist: rooms here hold only this client, so it is created.
            return CreateRoom(roomName, roomOptions, typedLobby, expectedUsers);
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (offlineMode) return EnterOfflineRoom(roomName, null, "JoinRoom");
            if (!CanMatchmake("JoinRoom")) return false;
            // Online, JoinRoom here always fails on the next dispatch with the game-does-not-exist
            // error, since no other room exists. PUN would join an existing room of that name.
            JoinFailed((t, c, m) => t.OnJoinRoomFailed(c, m), ErrorGameDoesNotExist, "Game does not exist");
            return true;
        }

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers)
        {
            if (offlineMode) return EnterOfflineRoom("offline room", null, "JoinRandomRoom");
            if (!CanMatchmake("JoinRandomRoom")) return false;
            // The property filter and player count are not read, and the join always fails online.
            // PUN would join any open room that fits them.
            JoinFailed((t, c, m) => t.OnJoinRandomFailed(c, m), ErrorNoRandomMatchFound, "No match found");
            return true;
        }

        private static void JoinFailed(Action<IMatchmakingCallbacks, short, string> callback, short code, string message)
        {
            var back = NetworkingClient.State;
            NetworkingClient.State = ClientState.ConnectingToGameServer;
            Enqueue(() =>
            {
                NetworkingClient.State = back;
                PhotonCallbacks.Each<IMatchmakingCallbacks>(t => callback(t, code, message));
            });
        }

        private static bool EnterOfflineRoom(string roomName, RoomOptions roomOptions, string what)
        {
            if (offlineModeRoom != null)
            {
                Debug.LogError(what + " failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            offlineModeRoom = new Room(roomName ?? "offline room", roomOptions);
            EnterRoom(offlineModeRoom, true);
            return true;
        }

        private static void EnterRoom(Room room, bool created)
        {
            LocalPlayer.ActorNumber = 1;
            room.AddPlayer(LocalPlayer);
            PhotonHandler.Ensure();
            NetworkingClient.CurrentRoom = room;
            if (!offlineMode)
            {
                NetworkingClient.Server = ServerConnection.GameServer;
                NetworkingClient.State = ClientState.Joined;
            }
            if (created) PhotonCallbacks.Each<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            PhotonCallbacks.Each<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        /// <summary>
        /// becomeInactive is ignored, so leaving always removes the player from the room. PUN can
        /// keep an inactive slot when the room's PlayerTtl allows it.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (offlineMode)
            {
                if (offlineModeRoom == null) return false;
                var left = offlineModeRoom;
                offlineModeRoom = null;
                LeftRoomCleanup(left);
                PhotonCallbacks.Each<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                return true;
            }
            if (!NetworkingClient.InRoom)
            {
                Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one.");
                return false;
            }
            NetworkingClient.State = ClientState.Leaving;
            Enqueue(() =>
            {
                if (NetworkingClient.State != ClientState.Leaving) return;
                var room = NetworkingClient.CurrentRoom;
                NetworkingClient.CurrentRoom = null;
                LeftRoomCleanup(room);
                NetworkingClient.Server = ServerConnection.MasterServer;
                NetworkingClient.State = ClientState.ConnectedToMasterServer;
                PhotonCallbacks.Each<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>The room empties (and ends); objects instantiated in it go when the room cleans up on leave.</summary>
        private static void LeftRoomCleanup(Room room)
        {
            if (NetworkingClient.CurrentRoom == room) NetworkingClient.CurrentRoom = null;
            room.Players.Remove(LocalPlayer.ActorNumber);
            LocalPlayer.RoomReference = null;
            LocalPlayer.ActorNumber = -1;
            if (room.CleanupCacheOnLeave) DestroyInstantiated();
        }

        /// <summary>
        /// Nothing is sent and nothing changes. The result is true only when the given player
        /// already is the master, while PUN returns true once the change request is sent.
        /// </summary>
        public static bool SetMasterClient(Player masterClientPlayer)
        {
            // Alone in the room, the local player already is the master client.
            return InRoom && masterClientPlayer != null && masterClientPlayer == MasterClient;
        }

        public static bool SetPlayerCustomProperties(Hashtable customProperties)
        {
            // Here a null table becomes an empty one, so no property changes. PUN turns null into
            // a table that sets each existing property to null, clearing them all.
            if (customProperties == null) customProperties = new Hashtable();
            var changed = LoadBalancingClient.Merge(LocalPlayer.CustomProperties, customProperties);
            if (InRoom)
                Deliver(() => PhotonCallbacks.Each<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(LocalPlayer, changed)));
            return true;
        }

        // ---- scenes, objects, RPCs ------------------------------------------------------------

        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);
        /// <summary>
        /// Both overloads load the scene at once with LoadScene and leave IsMessageQueueRunning as
        /// it is. PUN loads asynchronously and pauses the message queue until the scene is in.
        /// </summary>
        public static void LoadLevel(int levelNumber) => SceneManager.LoadScene(levelNumber);

        /// <summary>Nothing waits to be sent: the in-process server gets every operation at once.</summary>
        public static void SendAllOutgoingCommands() { }

        /// <summary>No RPC is buffered for later joiners, as none can join a room of this one client.</summary>
        public static void RemoveRPCs(Player targetPlayer) { }

        public static PhotonView GetPhotonView(int viewID) => PhotonView.Find(viewID);

        /// <summary>
        /// The group argument is not used here. PUN places the object's views in that interest
        /// group.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when in a room. Client state: " + NetworkClientState);
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, LocalPlayer.ActorNumber, data);
        }

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom || !IsMasterClient)
            {
                Debug.LogError("PhotonNetwork.InstantiateRoomObject() can only be called by the master client in a room.");
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, 0, data);
        }

        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, int ownerActorNr, object[] data)
        {
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            // Instantiated inactive so Awake and OnEnable already see the view IDs and data.
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            var go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            var views = go.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < views.Length; i++)
            {
                views[i].InstantiationData = data;
                views[i].ownerActorNr = ownerActorNr;
                views[i].instantiated = true;
                views[i].ViewID = PhotonView.AllocateViewID(ownerActorNr);
            }
            if (wasActive) go.SetActive(true);
            return go;
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView != null) Destroy(targetView.gameObject);
            else Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            var views = targetGo.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
                return;
            }
            if (!views[0].IsMine && !IsMasterClient)
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + views[0]);
                return;
            }
            foreach (var v in views) v.ViewID = 0;
            UnityEngine.Object.Destroy(targetGo);
        }

        public static void DestroyAll()
        {
            if (!IsMasterClient)
            {
                Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
                return;
            }
            DestroyInstantiated();
        }

        private static void DestroyInstantiated()
        {
            foreach (var view in new List<PhotonView>(PhotonView.Registry.Values))
            {
                if (view == null || !view.instantiated) continue;
                var go = view.gameObject;
                foreach (var v in go.GetComponentsInChildren<PhotonView>(true)) v.ViewID = 0;
                UnityEngine.Object.Destroy(go);
            }
        }
    }
}
