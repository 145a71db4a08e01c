/*
 * Runs the entry sequence into the online lobby and lets the player cancel it with the EXIT key
 * while servers are being pinged. Awake finds the shared system object, builds the localized UI
 * and starts the sequence. If the lobby controller is initialized and not in offline mode, the
 * sequence first closes any existing Photon connection. It then pings servers and waits for a
 * record choice before handing input back. Otherwise it shows a connection error and returns to
 * the main menu. EXIT presses arrive through the input-listening subject, which ShowTips
 * subscribes this object to.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

namespace Solvenex
{
    public class GameLobbyUICtrl : MonoBehaviour, Observer
    {
        /// <summary>
        /// Holds one prefab per language, indexed by the language enum's integer value.
        /// </summary>
        public List<GameObject> ui_gameLobby_list;
        
        private DDSystem ddSystem;

        void Awake()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            Instantiate(ui_gameLobby_list[(int)GameSettingMgr.singleton.language]);
            UIMgr.Instance.sceneChange.Default();
            StartCoroutine(DelayStartGameLobby());
        }
        
        private IEnumerator DelayStartGameLobby()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (NetworkMgr.gameLobbyCtrl.Initialized && !NetworkMgr.gameLobbyCtrl.OfflineMode)
            {
                UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connecting_server_str[GameSettingMgr.singleton.language], Color.white);
                yield return new WaitForEndOfFrame();
                StartCoroutine(ShowTips());
                
                UIMgr.Instance.gameLobbyUI.Show();
                UIMgr.Instance.gameLobbyUI.IsCanInput = false;
                // A connection that is ready, or still connecting to a game server, is closed
                // first. The loop below waits each frame until neither condition holds before
                // pinging starts.
                if (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.NetworkingClient.State == Photon.Realtime.ClientState.ConnectingToGameServer)
                {
                    PhotonNetwork.Disconnect();
                }
                while (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.NetworkingClient.State == Photon.Realtime.ClientState.ConnectingToGameServer)
                {
                    yield return new WaitForEndOfFrame();
                }
                UIMgr.Instance.gameLobbyUI.CheckServerPing();
                // EXIT cancels the entry only during this pinging phase. Once pinging ends the
                // observer is removed, so EXIT no longer returns to the menu.
                while (UIMgr.Instance.gameLobbyUI.IsPinging)
                {
                    yield return new WaitForEndOfFrame();
                }
                
                InputListeningSub.GetInstance().removeObserver(this);
                
                string json = GameDataPersistance.GetRecordData();
                UIMgr.Instance.recordUI.InitRecordOnNet(json);
                while (!UIMgr.Instance.recordUI.IsSelectedEnd)
                {
                    yield return new WaitForEndOfFrame();
                }
                UIMgr.Instance.gameLobbyUI.IsCanInput = true;
                UIMgr.Instance.sceneChange.UnCover();
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            }
            else
            {
                UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language], Color.red);
                yield return new WaitForSeconds(2.0f);
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            // Only an EXIT button press reacts. The cast assumes every ButtomWasPressed event
            // carries InputListeningData.
            if (obEvent.type == ObEventType.ButtomWasPressed && ((InputListeningData)obEvent.obj).input_key == InputController.KeyType.EXIT)
            {
                StopConnectServer();
            }
        }

        /// <summary>
        /// Unsubscribes so the input subject keeps no reference to a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }
        
        /// <summary>
        /// Does nothing unless pinging is in progress. StopAllCoroutines ends both the entry
        /// sequence and ShowTips. Input is then set to IGNORE for the one-second return to the
        /// menu.
        /// </summary>
        private void StopConnectServer()
        {
            if (UIMgr.Instance.gameLobbyUI.IsPinging)
            {
                StopAllCoroutines();
                StartCoroutine(StopConnectServerTimer());
                InputListeningSub.GetInstance().removeObserver(this);
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            } 
        }
        
        private IEnumerator StopConnectServerTimer()
        {
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.backing_mainMenu[GameSettingMgr.singleton.language], Color.yellow);
            UIMgr.Instance.gameLobbyUI.StopAllCoroutines();  
            yield return new WaitForSeconds(1.0f);
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }
        
        [DoNotRename]
        private IEnumerator ShowTips()
        {
            KeyTipsUI keyTipsUI = UIMgr.Instance.forwardCanvas.GetComponentInChildren<KeyTipsUI>();
            keyTipsUI.key = InputController.KeyType.EXIT;
            keyTipsUI.tips_str = UITextCtrl.Instance.back_str;
            
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // The first ShowInMenu argument is true only when InControl reports at least one
            // connected device.
            if (InControl.InputManager.Devices.Count > 0)
            {
                keyTipsUI.ShowInMenu(true, true);
            }
            else
            {
                keyTipsUI.ShowInMenu(false, true);
            }
            keyTipsUI.transform.localPosition = new Vector3(900, -480, 0);
            // Subscribes only after four frames have passed, so onNotify receives no input before
            // that.
            InputListeningSub.GetInstance().addObserver(this);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
        }
    }
}
