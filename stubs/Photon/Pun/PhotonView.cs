// Stand-in for PUN 2 (Photon.Pun.PhotonView): view IDs, ownership in a room of this one client, and
// RPCs delivered by reflection to the [PunRPC] methods of the MonoBehaviours on the view's object.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        internal static readonly Dictionary<int, PhotonView> Registry = new Dictionary<int, PhotonView>();
        private static readonly Dictionary<Type, MethodInfo[]> rpcMethodCache = new Dictionary<Type, MethodInfo[]>();

        public object[] InstantiationData;
        public List<Component> ObservedComponents = new List<Component>();
        internal int ownerActorNr;
        internal bool instantiated;
        private int viewId;

        /// <summary>Setting an ID registers the view under it; 0 unregisters it.</summary>
        public int ViewID
        {
            get => viewId;
            set
            {
                if (value == viewId) return;
                PhotonView registered;
                if (viewId != 0 && Registry.TryGetValue(viewId, out registered) && ReferenceEquals(registered, this))
                    Registry.Remove(viewId);
                viewId = value;
                if (value == 0) return;
                if (Registry.TryGetValue(value, out registered) && !ReferenceEquals(registered, this) && registered != null)
                    Debug.LogError("PhotonView ID duplicate found: " + value + ". New: " + this + " old: " + registered);
                Registry[value] = this;
            }
        }

        /// <summary>The view takes part in the network: it has a view ID and the client is in a room (an offline room counts).</summary>
        public bool isActived => viewId > 0 && PhotonNetwork.InRoom;

        /// <summary>The owner, or the master client for scene and room objects.</summary>
        public Player Owner => ownerActorNr == 0 ? PhotonNetwork.MasterClient : PhotonNetwork.CurrentRoom?.GetPlayer(ownerActorNr);

        public int OwnerActorNr => Owner?.ActorNumber ?? ownerActorNr;

        public bool IsMine
        {
            get
            {
                if (PhotonNetwork.OfflineMode) return true;
                int controller = ownerActorNr == 0 ? (PhotonNetwork.MasterClient?.ActorNumber ?? -1) : ownerActorNr;
                return controller == PhotonNetwork.LocalPlayer.ActorNumber;
            }
        }

        protected virtual void Awake()
        {
            // Scene views get their ID when they come up (the editor would have set one).
            if (viewId == 0) ViewID = AllocateViewID(0);
        }

        protected virtual void OnDestroy()
        {
            ViewID = 0;
        }

        /// <summary>
        /// This sets only the local field, and a null player makes the scene's master client the
        /// owner. PUN instead sends the ownership change to everyone in the room.
        /// </summary>
        public void TransferOwnership(Player newOwner)
        {
            ownerActorNr = newOwner?.ActorNumber ?? 0;
        }

        public static PhotonView Find(int viewID)
        {
            PhotonView view;
            return Registry.TryGetValue(viewID, out view) && view != null ? view : null;
        }

        /// <summary>Lowest free ID of the actor's range (0: scene and room objects); past 999 IDs keep counting up.</summary>
        internal static int AllocateViewID(int actorNr)
        {
            // When the range is used up this keeps counting, where PUN throws. An actor's IDs run
            // on into the next actor's range, and scene IDs jump to int.MaxValue / 2.
            int id = actorNr * PhotonNetwork.MaxViewIds + 1;
            while (Registry.ContainsKey(id) && (actorNr != 0 || id < PhotonNetwork.MaxViewIds)) id++;
            if (actorNr == 0 && id >= PhotonNetwork.MaxViewIds)
            {
                id = int.MaxValue / 2;
                while (Registry.ContainsKey(id)) id++;
            }
            return id;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSendRpc(methodName)) return;
            switch (target)
            {
                case RpcTarget.All:
                // AllBuffered runs at once, just like All. No buffer is kept for players who join
                // later, whereas PUN's server stores buffered calls and replays them to late
                // joiners.
                case RpcTarget.AllBuffered:
                    ExecuteRpc(methodName, parameters);
                    break;
                case RpcTarget.AllViaServer:
                    // Comes back from the server; offline it runs at once.
                    PhotonNetwork.Deliver(() => { if (this != null) ExecuteRpc(methodName, parameters); });
                    break;
                case RpcTarget.MasterClient:
                    if (PhotonNetwork.IsMasterClient) ExecuteRpc(methodName, parameters);
                    break;
                case RpcTarget.Others:
                    // Nobody else is in the room.
                    break;
            }
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!CanSendRpc(methodName)) return;
            // A target player other than the local one receives nothing here, whereas PUN would
            // send the call to that player.
            if (targetPlayer != null && targetPlayer.IsLocal) ExecuteRpc(methodName, parameters);
        }

        private bool CanSendRpc(string methodName)
        {
            if (viewId < 1) Debug.LogError("Illegal view ID:" + viewId + " method: " + methodName + " GO:" + name);
            if (PhotonNetwork.InRoom) return true;
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return false;
        }

        private void ExecuteRpc(string methodName, object[] parameters)
        {
            if (parameters == null) parameters = new object[0];
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.ServerTimestamp);
            int receivers = 0;
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null) continue;
                foreach (var method in RpcMethods(behaviour.GetType()))
                {
                    if (method.Name != methodName) continue;
                    var args = MatchArguments(method.GetParameters(), parameters, info);
                    if (args == null) continue;
                    receivers++;
                    try { method.Invoke(behaviour, args); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    break;
                }
            }
            if (receivers == 0)
                Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + parameters.Length);
        }

        private static MethodInfo[] RpcMethods(Type type)
        {
            MethodInfo[] methods;
            if (rpcMethodCache.TryGetValue(type, out methods)) return methods;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(PunRPC), true) && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(m);
            methods = list.ToArray();
            rpcMethodCache[type] = methods;
            return methods;
        }

        /// <summary>The call's arguments for these parameters (PhotonMessageInfo may come last), or null if they don't fit.</summary>
        private static object[] MatchArguments(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
        {
            int n = ps.Length;
            bool wantsInfo = n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
            if (wantsInfo) n--;
            var result = new object[ps.Length];
            if (wantsInfo) result[n] = info;
            if (n == 1 && ps[0].ParameterType == typeof(object[]) && !(args.Length == 1 && (args[0] == null || args[0] is object[])))
            {
                result[0] = args;
                return result;
            }
            if (n != args.Length) return null;
            for (int i = 0; i < n; i++)
            {
                var want = ps[i].ParameterType;
                var arg = args[i];
                if (arg == null)
                {
                    if (want.IsValueType && Nullable.GetUnderlyingType(want) == null) return null;
                }
                else if (!want.IsInstanceOfType(arg))
                {
                    if (want.IsEnum && arg.GetType() == Enum.GetUnderlyingType(want)) arg = Enum.ToObject(want, arg);
                    else if (arg.GetType().IsEnum && want == Enum.GetUnderlyingType(arg.GetType())) arg = Convert.ChangeType(arg, want);
                    else return null;
                }
                result[i] = arg;
            }
            return result;
        }
    }
}
