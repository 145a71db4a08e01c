// Stand-in for PUN 2 (Photon.Pun): RPC target, the [PunRPC] attribute, message info, the
// PhotonStream queue for IPunObservable, the MonoBehaviour bases with their callbacks, server
// settings, SceneManagerHelper and PhotonAnimatorView.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    /// <summary>
    /// Only these five targets exist here. PUN also has OthersBuffered (4) and AllBufferedViaServer
    /// (6).
    /// </summary>
    public enum RpcTarget
    {
        All = 0,
        Others = 1,
        MasterClient = 2,
        AllBuffered = 3,
        AllViaServer = 5
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class PunRPC : System.Attribute
    {
    }

    public struct PhotonMessageInfo
    {
        private readonly int timeInt;
        /// <summary>
        /// Unlike PUN's struct, this one carries no photonView, so an RPC method cannot get the
        /// receiving view from the info it is given.
        /// </summary>
        public readonly Player Sender;

        public PhotonMessageInfo(Player player, int timestamp)
        {
            Sender = player;
            timeInt = timestamp;
        }

        public double timestamp => (uint)timeInt / 1000.0;
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>The values a view's observed components write, read back in the same order.</summary>
    public class PhotonStream
    {
        private readonly Queue<object> data;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData == null ? new Queue<object>() : new Queue<object>(incomingData);
        }

        public bool IsWriting { get; }

        public void SendNext(object obj)
        {
            if (!IsWriting) Debug.LogError("Error: you cannot write/send to a stream that is being read. Use IsWriting to check.");
            else data.Enqueue(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                Debug.LogError("Error: you cannot read this stream that you are writing!");
                return null;
            }
            return data.Count > 0 ? data.Dequeue() : null;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>Registers itself for the network callbacks while enabled; override the ones you need.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnRegionListReceived(RegionHandler regionHandler) { }
        public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
    }

    public class AppSettings
    {
        public string AppIdRealtime = "";
        public string AppIdVoice = "";
    }

    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();

        public static void ResetBestRegionCodeInPreferences()
        {
            PhotonNetwork.BestRegionSummaryInPreferences = null;
        }
    }

    public class SceneManagerHelper
    {
        public static string ActiveSceneName => SceneManager.GetActiveScene().name;
        public static int ActiveSceneBuildIndex => SceneManager.GetActiveScene().buildIndex;
    }

    /// <summary>Synchronizes an Animator with others in the room; alone in the room there is nothing to send.</summary>
    public class PhotonAnimatorView : MonoBehaviourPun
    {
    }
}
