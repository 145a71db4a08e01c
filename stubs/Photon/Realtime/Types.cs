// Stand-in for Photon Realtime (PUN 2): players, rooms, room options, lobbies, connection states
// and the callback interfaces. A game's server is not rebuilt; rooms live in this process.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated,
        ConnectingToNameServer,
        ConnectedToNameServer,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoinedLobby,
        ConnectingToGameServer,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected
    }

    public enum ServerConnection
    {
        MasterServer,
        GameServer,
        NameServer
    }

    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        DnsExceptionOnConnect,
        ServerAddressInvalid,
        Exception,
        ClientTimeout,
        InvalidAuthentication,
        MaxCcuReached,
        DisconnectByClientLogic
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public bool CleanupCacheOnLeave = true;
        public bool PublishUserId;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; } = "";
        public bool IsLocal { get; }
        public object TagObject;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        internal Room RoomReference;

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        /// <summary>The player with this actor number in the same room, or null.</summary>
        public Player Get(int id) => RoomReference?.GetPlayer(id);
    }

    public class RoomInfo
    {
        public bool RemovedFromList;
        public string Name { get; protected set; }
        public virtual int PlayerCount { get; protected set; }
        public int MaxPlayers { get; set; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        internal bool CleanupCacheOnLeave = true;

        internal Room(string name, RoomOptions options)
        {
            Name = name;
            if (options == null) return;
            MaxPlayers = options.MaxPlayers;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            CleanupCacheOnLeave = options.CleanupCacheOnLeave;
            if (options.CustomRoomProperties != null)
                foreach (var kv in options.CustomRoomProperties) CustomProperties[kv.Key] = kv.Value;
        }

        public override int PlayerCount => Players.Count;

        public Player GetPlayer(int id)
        {
            Player p;
            return Players.TryGetValue(id, out p) ? p : null;
        }

        internal void AddPlayer(Player player)
        {
            Players[player.ActorNumber] = player;
            player.RoomReference = this;
            // The first player added becomes master client here, whereas on a Photon server the
            // server assigns the master client.
            if (MasterClientId == 0) MasterClientId = player.ActorNumber;
        }

        /// <summary>Merges the properties (a null value removes its key) and raises OnRoomPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            // This stub takes no expected-properties argument, so it has none of the
            // check-and-swap that PUN's overload offers. A null or empty table returns false, and
            // no callback is raised.
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var changed = LoadBalancingClient.Merge(CustomProperties, propertiesToSet);
            Pun.PhotonNetwork.Deliver(() => PhotonCallbacks.Each<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed)));
            return true;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }
}
