/*
 * Listens for Photon's master-connection and room-creation callbacks and only logs them after
 * running the base handlers.
 */
using Photon.Pun;
using Photon.Realtime;
using Random = UnityEngine.Random;
using System;
using System.Diagnostics;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using UnityEngine;
using Object = System.Object;

namespace Solvenex
{
    public class PunEventCallBack : MonoBehaviourPunCallbacks
    {
        public override void OnConnectedToMaster()
        {
            base.OnConnectedToMaster();
            // Fully qualified because System.Diagnostics, also imported, has its own Debug class.
            UnityEngine.Debug.LogWarning("OnConnectedToMaster");
        }

        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            UnityEngine.Debug.LogWarning("OnCreatedRoom");
        }
    }
}
