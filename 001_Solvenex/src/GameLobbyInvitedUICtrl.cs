/*
 * Brings a player who accepted an invitation into the online game lobby, or sends them back to the
 * main menu. Awake builds the localized lobby UI, saves the voice-chat receive setting and turns
 * it off, then starts two coroutines: the join sequence and a 60-second watchdog. The join
 * sequence waits for the invited room's name, region and version, checks the version, lets the
 * player pick a record, joins, and waits until Photon reports the client in a room. Every way out,
 * success or failure, restores the saved voice-chat setting and stops the other coroutine, so only
 * one outcome runs.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class GameLobbyInvitedUICtrl : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the integer value of the current language, so the list needs one prefab per
        /// language in the enum's order.
        /// </summary>
        public List<GameObject> ui_gameLobby_list;

        /// <summary>
        /// Holds the voice-chat receive setting saved in Awake. Receiving stays off while the join
        /// runs, and this value is written back on every exit path.
        /// </summary>
        private bool old_isReceiveVoiceChat;
        
        void Awake()
        {
            Instantiate(ui_gameLobby_list[(int)GameSettingMgr.singleton.language]);
            UIMgr.Instance.sceneChange.Default();
            old_isReceiveVoiceChat = GameSettingMgr.singleton.isReceiveVoiceChat;
            GameSettingMgr.singleton.isReceiveVoiceChat = false;
            // Both coroutines are started by name so they can be stopped with
            // StopCoroutine(string), which only matches coroutines started this way.
            StartCoroutine("DelayStartGameLobby");
            StartCoroutine("CheckConnectedTimer");
        }
        
        /// <summary>
        /// If the client is still not in a room after 60 seconds, this cancels the join sequence,
        /// shows the failure tip for 2 seconds and returns to the main menu. The success path stops
        /// it before then.
        /// </summary>
        private IEnumerator CheckConnectedTimer()
        {
            yield return new WaitForSeconds(60f);
            if (!PhotonNetwork.InRoom)
            {
                StopCoroutine("DelayStartGameLobby");
                GameSettingMgr.singleton.isReceiveVoiceChat = old_isReceiveVoiceChat;
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red , 2.0f);
                yield return new WaitForSeconds(2.0f);
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
        }
        
        private IEnumerator DelayStartGameLobby()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connecting_server_str[GameSettingMgr.singleton.language], Color.yellow);
            yield return new WaitForEndOfFrame();
            Debug.LogWarning(NetworkMgr.punGameLobbyCtrl.pun_room_name + " " + NetworkMgr.punGameLobbyCtrl.pun_region + " " + NetworkMgr.punGameLobbyCtrl.pun_version);
            // Polls every 0.1 s until all three invitation values are non-null and non-empty.
            // Nothing here limits the wait, so only the watchdog ends one that never completes.
            while (NetworkMgr.punGameLobbyCtrl.pun_room_name == null || NetworkMgr.punGameLobbyCtrl.pun_room_name == "" ||
                   NetworkMgr.punGameLobbyCtrl.pun_region == null || NetworkMgr.punGameLobbyCtrl.pun_region == "" ||
                   NetworkMgr.punGameLobbyCtrl.pun_version == null || NetworkMgr.punGameLobbyCtrl.pun_version == "")
            {
                yield return new WaitForSeconds(0.1f);
            }
            
            Debug.LogWarning("DelayStartGameLobby:" + GameSettingMgr.singleton.pun_version + " " + NetworkMgr.punGameLobbyCtrl.pun_version);
            // Being already in the invited room is treated as a failure, which leads to the error
            // tip, leaving the lobby and the main menu.
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == NetworkMgr.punGameLobbyCtrl.pun_room_name)
            {
                JoinRoomError();
                yield break;
            }
            // The room's version must equal the local one exactly. Any difference goes to
            // VersionNotMatch without a join attempt.
            if (NetworkMgr.punGameLobbyCtrl.pun_version == GameSettingMgr.singleton.pun_version)
            {
                string json = GameDataPersistance.GetRecordData();
                UIMgr.Instance.recordUI.InitRecordOnNet(json);
                while (!UIMgr.Instance.recordUI.IsSelectedEnd)
                {
                    yield return new WaitForEndOfFrame();
                }
                
                UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.joining_room_str[GameSettingMgr.singleton.language], Color.yellow);
                UIMgr.Instance.gameLobbyUI.ShowInOfflineUI();
                // Both lobby-UI error hooks go to the parameterless JoinRoomError, so a join or a
                // connection failure ends in the same return to the menu.
                UIMgr.Instance.gameLobbyUI.offlineUIJoinError = JoinRoomError;
                UIMgr.Instance.gameLobbyUI.offlineUIConnectedError = JoinRoomError;
                UIMgr.Instance.gameLobbyUI.JoinRoom(NetworkMgr.punGameLobbyCtrl.pun_room_name, NetworkMgr.punGameLobbyCtrl.pun_region);
                // Polls each frame until the client is in a room. Then the lobby is entered, input
                // moves to the listener layer, voice chat is restored and the watchdog is stopped.
                while (!PhotonNetwork.InRoom)
                {
                    yield return new WaitForEndOfFrame();
                }
                NetworkGameLobbyCtrl.OnEnterLobby();
                GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.Listener;
                GameSettingMgr.singleton.isReceiveVoiceChat = old_isReceiveVoiceChat;
                UIMgr.Instance.sceneChange.UnCover();
                StopCoroutine("CheckConnectedTimer");
            }
            else
            {
                VersionNotMatch();
            }
        }

        private void JoinRoomError()
        {
            StartCoroutine(JoinRoomErrorTimer(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language]));
        }
        
        private void JoinRoomError(string tips)
        {
            StartCoroutine(JoinRoomErrorTimer(tips));
        }
        
        /// <summary>
        /// Stops both coroutines, shows the red tip for 2 seconds and restores voice chat. It then
        /// leaves the network lobby before loading the main menu.
        /// </summary>
        private IEnumerator JoinRoomErrorTimer(string tips)
        {
            StopCoroutine("DelayStartGameLobby");
            StopCoroutine("CheckConnectedTimer");
            UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(tips, Color.red, 2.0f);
            GameSettingMgr.singleton.isReceiveVoiceChat = old_isReceiveVoiceChat;
            yield return new WaitForSeconds(2.0f);
            NetworkGameLobbyCtrl.OnLeaveLobby();
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }

        private void VersionNotMatch()
        {
            StartCoroutine(VersionNotMatchTimer());
        }
        
        /// <summary>
        /// Follows the same return path as JoinRoomErrorTimer but shows the version message and
        /// skips OnLeaveLobby.
        /// </summary>
        private IEnumerator VersionNotMatchTimer()
        {
            StopCoroutine("DelayStartGameLobby");
            StopCoroutine("CheckConnectedTimer");
            UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.version_no_match_str[GameSettingMgr.singleton.language], Color.red, 2.0f);
            GameSettingMgr.singleton.isReceiveVoiceChat = old_isReceiveVoiceChat;
            yield return new WaitForSeconds(2.0f);
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }
    }
}
