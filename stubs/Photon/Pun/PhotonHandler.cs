// Stand-in for PUN 2's PhotonHandler: once a frame it dispatches what the in-process server sent
// back, and at SerializationRate it lets the observed components of owned views write their
// PhotonStream (no other client is in the room to read it).
using UnityEngine;

namespace Photon.Pun
{
    internal class PhotonHandler : MonoBehaviour
    {
        private static PhotonHandler instance;
        private float nextSerializeTime;

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("PhotonMono");
            instance = go.AddComponent<PhotonHandler>();
            DontDestroyOnLoad(go);
        }

        private void Update()
        {
            PhotonNetwork.DispatchIncoming();
        }

        private void LateUpdate()
        {
            if (!PhotonNetwork.InRoom || UnityEngine.Time.realtimeSinceStartup < nextSerializeTime) return;
            nextSerializeTime = UnityEngine.Time.realtimeSinceStartup + 1f / Mathf.Max(1, PhotonNetwork.SerializationRate);
            foreach (var view in new System.Collections.Generic.List<PhotonView>(PhotonNetwork.PhotonViewCollection))
            {
                if (view == null || !view.IsMine || !view.isActiveAndEnabled) continue;
                var stream = new PhotonStream(true, null);
                var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.ServerTimestamp);
                foreach (var component in view.ObservedComponents)
                    if (component is IPunObservable observable && component != null) observable.OnPhotonSerializeView(stream, info);
            }
        }
    }
}
