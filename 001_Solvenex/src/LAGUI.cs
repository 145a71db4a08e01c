/*
 * Shows a colour-coded ping readout during online multiplayer games and hides itself otherwise.
 * Start picks a once-per-second coroutine by role. The master client shows its own Photon ping,
 * while other clients blend their own ping with the master's ping fetched from DDSystem. Both
 * loops call SyncPlayerPing on each tick. Both also clear the label and stop once the game type is
 * no longer online multiplayer. Two message handlers relay a timestamp back to its sender and turn
 * the elapsed time into a millisecond figure.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.Globalization;

namespace Solvenex
{
    public class LAGUI : MonoBehaviour
    {
        private TextMeshProUGUI lag_text;

        private DDSystem ddSystem;

        private void Start()
        {
            // Needs a scene object named "system" carrying DDSystem; if Find returns null,
            // GetComponent throws here.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            lag_text = GetComponent<TextMeshProUGUI>();
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                if (PhotonNetwork.IsConnectedAndReady)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        StartCoroutine(CheckServerLag());
                    }
                    else
                    {
                        StartCoroutine(CheckClientLag());
                    }
                }
                else
                {
                    // Offline games or an unready Photon connection disable the readout, and no
                    // loop starts.
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private IEnumerator CheckServerLag()
        {
            while (true)
            {
                if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
                {
                    lag_text.text = "";
                    break;
                }

                int sample_lag = PhotonNetwork.GetPing();
                ddSystem.SyncPlayerPing();
                ShowPing(sample_lag);
                yield return new WaitForSeconds(1f);
            }
        }

        private IEnumerator CheckClientLag()
        {
            while (true)
            {
                if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
                {
                    lag_text.text = "";
                    break;
                }

                int sample_lag = PhotonNetwork.GetPing();
                ddSystem.SyncPlayerPing();

                // 4000 ms stands in when there is no master client; after doubling and halving,
                // any result from it is at least 2000, so the readout shows red.
                int server_ping = 4000;
                if (PhotonNetwork.MasterClient != null)
                {
                    server_ping = ddSystem.GetPlayerPing(PhotonNetwork.MasterClient.ActorNumber);
                }

                // When one ping is at least 1.5 times the other, the larger is doubled before
                // averaging. For example master 300 and own 100 give a ratio of 3, so (600 + 100)
                // / 2 shows 350 ms; 120 and 100 give a ratio of 1.2 and show 110 ms.
                float ping_division = (float)server_ping / (float)sample_lag;

                if (ping_division >= 1.5f)
                {
                    server_ping *= 2;
                }
                else if (ping_division <= 0.67f)
                {
                    sample_lag *= 2;
                }

                int total_ping = server_ping + sample_lag;
                total_ping = (int)(total_ping * 0.5f);
                ShowPing(total_ping);

                yield return new WaitForSeconds(1f);
            }
        }


        private void ShowPing(int ping)
        {
            string str = ping.ToString();
            // Bands are below 100 ms green, 100 to 249 orange, and 250 and up red, all wrapped in
            // TextMeshPro rich-text colour tags.
            if (ping < 100)
            {
                str = "<color=green>" + ping.ToString() + "ms</color>";
            }
            else if (ping < 250)
            {
                str = "<color=orange>" + ping.ToString() + "ms</color>";
            }
            else
            {
                str = "<color=red>" + ping.ToString() + "ms</color>";
            }
            lag_text.text = str;
        }

        private void OnEventServerReceiveLagMsg(UICallMethodEventMessage msg)
        {
            // int_para carries the actor number of the player to answer; the message is renamed
            // for the client handler and sent by RPC only to that player.
            int sender = msg.int_para;
            if (PhotonNetwork.CurrentRoom.Players.ContainsKey(sender))
            {
                var player = PhotonNetwork.CurrentRoom.Players[sender];
                msg.method_name = "OnEventClientReceiveLagMsg";
                UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", player, msg);
            }
        }

        private void OnEventClientReceiveLagMsg(UICallMethodEventMessage msg)
        {
            // string_para holds the sender's realtimeSinceStartup, parsed with invariant culture
            // so a dot decimal separator reads the same under any locale.
            float sender_time = float.Parse(msg.string_para, CultureInfo.InvariantCulture);
            float ping_time = Time.realtimeSinceStartup - sender_time;
            if (ping_time < 0)
            {
                ping_time = 0;
            }
            // Elapsed seconds become ms, and one send interval (1000 / SendRate, integer division)
            // is removed. The result is clamped at zero and scaled by 0.6; for example 0.2 s with
            // SendRate 20 gives 200 - 50 = 150, shown as 90 ms.
            ping_time *= 1000;
            ping_time -= (1000 / PhotonNetwork.SendRate);
            if (ping_time < 0) ping_time = 0;
            ping_time *= 0.6f;
            lag_text.text = ((int)ping_time).ToString() + " ms";
        }
    }
}
