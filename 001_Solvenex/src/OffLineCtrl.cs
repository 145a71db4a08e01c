/*
 * Runs when the offline scene starts: it spawns the offline UI prefab for the current language,
 * resets the scene transition, has the master client destroy all networked objects, and then
 * starts two coroutines side by side. DelayStartOfflineUI reopens the current room, or tries to
 * rejoin the saved one. CheckConnectedTimer is a 15-second watchdog that returns to the main menu
 * if no room was entered. Whichever path ends first stops the other by its string name. Join
 * failures come back through callbacks set on gameLobbyUI: a failed join falls back to
 * JoinOrCreateRoom, and a failed create cancels both coroutines and leaves for the menu.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class OffLineCtrl : MonoBehaviour {
        public List<GameObject> offline_ui_list;

        void Start()
        {
            // The language enum, cast to int, indexes offline_ui_list, so the list needs one
            // prefab per language in enum order.
            Instantiate(offline_ui_list[(int)GameSettingMgr.singleton.language]);

            UIMgr.Instance.sceneChange.Default();

            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.DestroyAll();
            }

            PunGameLobbyCtrl.isOtherExitGame = false;

            // Both coroutines are started by name because Unity's StopCoroutine(string) only stops
            // coroutines that were started with a string.
            StartCoroutine("DelayStartOfflineUI");
            StartCoroutine("CheckConnectedTimer");
        }

        IEnumerator CheckConnectedTimer()
        {
            yield return new WaitForSeconds(15.0f);

            // If the player is still outside a room after 15 seconds, the UI coroutine is
            // cancelled, a red tip is shown for 2 seconds, and the scene is covered toward the
            // main menu.
            if (!PhotonNetwork.InRoom)
            {
                StopCoroutine("DelayStartOfflineUI");

                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red, 2.0f);

                yield return new WaitForSeconds(2.0f);

                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
        }

        IEnumerator DelayStartOfflineUI()
        {
            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.reconnecting_str[GameSettingMgr.singleton.language], Color.yellow);

            yield return new WaitForEndOfFrame();

            UIMgr.Instance.recordUI.Hide();

            UIMgr.Instance.gameLobbyUI.ShowInOfflineUI();

            if (PhotonNetwork.InRoom) {
                UIMgr.Instance.gameLobbyUI.Hide();

                PhotonNetwork.CurrentRoom.IsOpen = true;
                // A private room stays hidden from the lobby list; any other room becomes visible
                // again.
                PhotonNetwork.CurrentRoom.IsVisible = NetworkMgr.punGameLobbyCtrl.pun_room_is_private ? false : true;

                UIMgr.Instance.gameRoomUI.Show();
            }
            else
            {
                // These callbacks are set before JoinRoom so that a failure from that call reaches
                // them.
                UIMgr.Instance.gameLobbyUI.offlineUIJoinError = OnReJoinRoomError;
                UIMgr.Instance.gameLobbyUI.offlineUICreateError = OnReCreateRoomError;

                UIMgr.Instance.gameLobbyUI.JoinRoom(NetworkMgr.punGameLobbyCtrl.pun_room_name, NetworkMgr.punGameLobbyCtrl.pun_region);

                // The loop polls every frame with no limit of its own; only the watchdog or
                // OnReCreateRoomError ends a wait that never succeeds.
                while (!PhotonNetwork.InRoom)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer = InputController.InputLayer.Listener;

            // Once a room is entered, the watchdog is stopped so it cannot send the player to the
            // menu later.
            StopCoroutine("CheckConnectedTimer");

            UIMgr.Instance.sceneChange.UnCover();
        }

        void OnReJoinRoomError(string tips)
        {
            RoomOptions roomOpitons = new RoomOptions();
            roomOpitons.MaxPlayers = GameSettingMgr.singleton.MaxPlayerNum;

            roomOpitons.IsVisible = NetworkMgr.punGameLobbyCtrl.pun_room_is_private ? false : true;

            ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
            // The room stores the current ping under "s_p" and the saved mode under "m", and both
            // keys are exposed to the lobby listing.
            customProperties.Add("s_p", PhotonNetwork.GetPing());
            customProperties.Add("m", NetworkMgr.punGameLobbyCtrl.pun_room_mode);

            roomOpitons.CustomRoomPropertiesForLobby = new string[] { "s_p", "m" };

            roomOpitons.CustomRoomProperties = customProperties;

            // Joins the saved room name if it exists; otherwise creates it with these options.
            PhotonNetwork.JoinOrCreateRoom(NetworkMgr.punGameLobbyCtrl.pun_room_name, roomOpitons , TypedLobby.Default);
        }

        void OnReCreateRoomError()
        {
            StopCoroutine("CheckConnectedTimer");
            StopCoroutine("DelayStartOfflineUI");

            StartCoroutine(OnReCreateRoomErrorTimer());
        }

        IEnumerator OnReCreateRoomErrorTimer()
        {
            UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red, 2.0f);

            yield return new WaitForSeconds(2.0f);

            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }
    }
}
