/*
 * A lobby controller that always reports itself initialized and builds its unique id and display
 * name from the machine's host name, so instances on different machines get distinct identities.
 * The id is set after base.Start, replacing any value the base set there.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class TestNetworkGameLobbyCtrl : NetworkGameLobbyCtrl
    {
        protected override void Start()
        {
            base.Start();
            m_unique_id = "Test_" + Dns.GetHostName();
            Debug.LogWarning(NickName);
        }

        /// <summary>
        /// 用于显示的 玩家名字
        /// </summary>
        public override string NickName
        {
            get
            {
                return "Player_" + Dns.GetHostName();
            }
        }

        public override bool Initialized
        {
            get
            {
                return true;
            }
        }
    }
}
