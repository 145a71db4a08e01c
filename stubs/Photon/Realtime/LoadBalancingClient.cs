// Stand-in for Photon Realtime (PUN 2): the client behind PhotonNetwork.NetworkingClient, its
// connection state, callback targets and the region list. The name server and regions are served
// in this process; ping values are a plain stand-in (the "server" is local).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>
    /// Imitates Photon Realtime without any network. ConnectToNameServer and PingMinimumOfRegions
    /// queue their results for a later dispatch, where the real client connects to the name server
    /// and measures round trips. Every region here gets a ping of 0, so the best region is the one
    /// whose code equals previousSummary, or else the first listed. The peer class has no members
    /// of its own.
    /// </summary>
    public class LoadBalancingPeer : PhotonPeer
    {
    }

    public class Region
    {
        public string Code { get; }
        public int Ping { get; internal set; } = int.MaxValue;

        internal Region(string code) { Code = code; }
    }

    public class RegionHandler
    {
        /// <summary>Round trip to the in-process server, in ms.</summary>
        internal const int LocalPing = 0;

        public List<Region> EnabledRegions { get; }
        public Region BestRegion { get; private set; }
        /// <summary>What a later ping can start from: the best region's code.</summary>
        public string SummaryToCache => BestRegion?.Code;
        private bool aborted;

        internal RegionHandler(IEnumerable<string> codes)
        {
            EnabledRegions = new List<Region>();
            foreach (var c in codes) EnabledRegions.Add(new Region(c));
        }

        /// <summary>Pings every region and reports through the callback on a later dispatch.</summary>
        public bool PingMinimumOfRegions(Action<RegionHandler> onCompleteCallback, string previousSummary)
        {
            if (EnabledRegions.Count == 0) return false;
            aborted = false;
            foreach (var r in EnabledRegions) r.Ping = LocalPing;
            BestRegion = EnabledRegions.Find(r => r.Code == previousSummary) ?? EnabledRegions[0];
            foreach (var r in EnabledRegions)
                if (r.Ping < BestRegion.Ping) BestRegion = r;
            Pun.PhotonNetwork.Enqueue(() => { if (!aborted) onCompleteCallback?.Invoke(this); });
            return true;
        }

        public void Abort() { aborted = true; }
    }

    public class LoadBalancingClient
    {
        internal static readonly string[] GlobalRegions = { "eu", "us", "asia", "jp", "au", "usw", "sa" };
        internal static readonly string[] ChinaRegions = { "cn" };

        public ClientState State { get; internal set; } = ClientState.PeerCreated;
        public ServerConnection Server { get; internal set; } = ServerConnection.NameServer;
        public string AppId;
        public string NameServerHost = "ns.photonengine.io";
        public string CloudRegion { get; internal set; }
        public SerializationProtocol SerializationProtocol { get; set; } = SerializationProtocol.GpBinaryV18;
        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
        public RegionHandler RegionHandler { get; internal set; }
        public Room CurrentRoom { get; internal set; }
        internal readonly Player LocalPlayer = new Player(-1, true);

        public bool IsConnected => State != ClientState.PeerCreated && State != ClientState.Disconnected;

        public bool IsConnectedAndReady =>
            State == ClientState.ConnectedToNameServer || State == ClientState.ConnectedToMasterServer ||
            State == ClientState.JoinedLobby || State == ClientState.Joined;

        internal bool InLobby => State == ClientState.JoinedLobby;
        internal bool InRoom => State == ClientState.Joined && CurrentRoom != null;

        /// <summary>The regions the current name server offers (a China name server offers "cn" only).</summary>
        internal string[] ServedRegions =>
            NameServerHost != null && NameServerHost.Contains("cn") ? ChinaRegions : GlobalRegions;

        public void AddCallbackTarget(object target) { PhotonCallbacks.Add(target); }
        public void RemoveCallbackTarget(object target) { PhotonCallbacks.Remove(target); }

        /// <summary>Connects to the name server, which then sends its region list (OnRegionListReceived).</summary>
        public bool ConnectToNameServer()
        {
            if (IsConnected) return false;
            State = ClientState.ConnectingToNameServer;
            Pun.PhotonNetwork.Enqueue(() =>
            {
                if (State != ClientState.ConnectingToNameServer) return;
                State = ClientState.ConnectedToNameServer;
                Server = ServerConnection.NameServer;
                RegionHandler = new RegionHandler(ServedRegions);
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnConnected());
                PhotonCallbacks.Each<IConnectionCallbacks>(t => t.OnRegionListReceived(RegionHandler));
            });
            return true;
        }

        /// <summary>Copies the properties into target (null values remove keys); returns what changed.</summary>
        internal static Hashtable Merge(Hashtable target, Hashtable props)
        {
            var changed = new Hashtable();
            foreach (var kv in new List<KeyValuePair<object, object>>(props))
            {
                if (kv.Value == null) target.Remove(kv.Key);
                else target[kv.Key] = kv.Value;
                changed[kv.Key] = kv.Value;
            }
            return changed;
        }
    }

    /// <summary>The registered callback targets (PhotonNetwork.AddCallbackTarget).</summary>
    internal static class PhotonCallbacks
    {
        private static readonly List<object> targets = new List<object>();

        internal static void Add(object target)
        {
            if (target != null && !targets.Contains(target)) targets.Add(target);
        }

        internal static void Remove(object target) { targets.Remove(target); }

        internal static void Each<T>(Action<T> call) where T : class
        {
            foreach (var target in targets.ToArray())
            {
                if (!targets.Contains(target)) continue;
                if (target is UnityEngine.Object uo && uo == null) { targets.Remove(target); continue; }
                if (target is T t)
                {
                    try { call(t); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
            }
        }
    }
}
