/*
 * Shows a networked disconnect prompt that pauses the game and lets only the master client choose
 * between continuing and returning to the room. Start gathers UI references and localized strings,
 * then Show pauses time, takes over the input layer, subscribes to key events and starts a
 * 30-second real-time countdown. The master's choice, whether by key, mouse or timeout, goes out
 * as an RPC to every client, each of which runs RPCConfirm on its own copy of this prompt.
 * Continuing removes heroes whose owners left the room, while returning sends everyone back to the
 * room. Hide then restores the input layer and destroys the prompt, and OnDestroy settles the
 * final time scale.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex {
    public class DisconnectTip : MonoBehaviour, Observer {
        private TextMeshProUGUI tips_text;
        private TextMeshProUGUI yes_text;
        private TextMeshProUGUI no_text;
        [System.NonSerialized]
        public string tips_str;
        [System.NonSerialized]
        public string yes_str;
        [System.NonSerialized]
        public string no_str;
        [System.NonSerialized]
        public string time_str;
        private GameObject yes_text_obj;
        private GameObject no_text_obj;
        private int current_index;

        /// <summary>
        /// Scene path of this prompt, sent as receiver_name so that every client's copy receives
        /// the RPCConfirm call.
        /// </summary>
        private const string obj_path = "UI_Root/Menu_Canvas/TipBox_Disconnect";
        private DDSystem ddsystem;
        /// <summary>
        /// Set only on the return-to-room branch so that OnDestroy resumes time instead of possibly
        /// keeping it paused.
        /// </summary>
        private bool returnRoom;

        void Start()
        {
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            GetComponent<Canvas>().sortingLayerName = "UI";
            Init();
        }


        /// <summary>
        /// Guards Confirm so repeated presses send a single RPC; Show resets it to false.
        /// </summary>
        private bool isConfirm;
        private bool isCanInput;
        /// <summary>
        /// Input layer that was active before the prompt took over, restored by Hide.
        /// </summary>
        private InputController.InputLayer input_layer;

        private void OnDestroy()
        {
            // Hide has already restored the earlier layer by the time this runs, so a game paused
            // from the pause menu stays at time scale 0.
            if(!returnRoom)
                Time.timeScale = ddsystem.inputCtrl.inputLayer == InputController.InputLayer.PauseMenu ? 0 : 1;
            else
                Time.timeScale = 1;
        }

        private void Init()
        {
            tips_text = transform.Find("tips_str").GetComponent<TextMeshProUGUI>();
            no_text = transform.Find("no_text/Text").GetComponent<TextMeshProUGUI>();
            yes_text = transform.Find("yes_text/Text").GetComponent<TextMeshProUGUI>();
            yes_text_obj = transform.Find("yes_text").gameObject;
            no_text_obj = transform.Find("no_text").gameObject;

            // Option 0 (no_text) means continue and option 1 (yes_text) means return, which is why
            // continues_str goes to no_str.
            no_str = UITextCtrl.Instance.continues_str[GameSettingMgr.singleton.language];
            yes_str = UITextCtrl.Instance.return_str[GameSettingMgr.singleton.language];

            input_layer = ddsystem.inputCtrl.inputLayer;

            Show();
        }

        private void HostInit()
        {
            // The host sees both option buttons.
            tips_str = UITextCtrl.Instance.disconnected_host_str[GameSettingMgr.singleton.language];
            tips_text.text = tips_str;
            yes_text.text = yes_str;
            no_text.text = no_str;
            no_text_obj.SetActive(true);
            yes_text_obj.SetActive(true);
        }
        private void ClientInit()
        {
            tips_str = UITextCtrl.Instance.disconnected_client_str[GameSettingMgr.singleton.language];
            tips_text.text = tips_str;
            yes_text.text = yes_str;
            no_text.text = no_str;
            // Clients get only the message with the buttons hidden, since every input path returns
            // early for non-master clients.
            no_text_obj.SetActive(false);
            yes_text_obj.SetActive(false);
        }

        private void HandleInput(InputController.KeyType input)
        {
            // Only the master decides; on other clients key presses do nothing.
            if (!PhotonNetwork.IsMasterClient) return;
            switch (input)
            {
                // With exactly two options, both Up and Down just toggle between indices 0 and 1.
                case InputController.KeyType.Up:
                case InputController.KeyType.Down:
                    ddsystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false);
                    if (current_index == 0)
                        current_index = 1;
                    else
                        current_index = 0;
                    ShowSelected();
                    break;
                case InputController.KeyType.PickUp:
                    ddsystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false);
                    Confirm();
                    break;

                // Exit forces option 0, so leaving the prompt means continuing the game.
                case InputController.KeyType.EXIT:
                    current_index = 0;

                    Confirm();
                    break;
            }


        }
        private void ShowSelected()
        {
            // Enables the highlight image on the selected option only; index 0 highlights the
            // continue button.
            if (current_index == 0)
            {
                yes_text_obj.GetComponentInChildren<Image>().enabled = false;
                no_text_obj.GetComponentInChildren<Image>().enabled = true;
            }
            else
            {
                yes_text_obj.GetComponentInChildren<Image>().enabled = true;
                no_text_obj.GetComponentInChildren<Image>().enabled = false;
            }
        }


        private void Confirm()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (isConfirm) return;
            // Set before sending, so a second press or the timeout firing later cannot send
            // another RPC.
            isConfirm = true;
            UICallMethodEventMessage evt = new UICallMethodEventMessage()
            {
                method_name = "RPCConfirm",
                receiver_name = obj_path,

                int_para = PhotonNetwork.CurrentRoom.PlayerCount,
                bool_para = current_index == 0 ? true : false,
            };
            // RpcTarget.All includes the master, so the master also runs RPCConfirm on its own
            // copy.
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evt);
        }
        public void RPCConfirm(UICallMethodEventMessage evet)
        {
            int senderPlayerCount = evet.int_para;
            bool isContinue = evet.bool_para;
            // On a count mismatch the message is dropped and the prompt stays open.
            if (senderPlayerCount == PhotonNetwork.CurrentRoom.PlayerCount)
            {

                isConfirm = true;

                if (isContinue)//继续游戏
                {
                    GameSettingMgr.singleton.player_num = PhotonNetwork.CurrentRoom.PlayerCount;

                    // Heroes are first collected and then destroyed in a second pass. With heroes
                    // owned by users A, B and C and players A and C left in the room, only B's bag
                    // is deleted and B's hero destroyed.
                    List<Hero> disconectedHeros = new List<Hero>();
                    for (int i = 0; i < ddsystem.heros.Count; i++)
                    {
                        Hero hero = ddsystem.heros[i];
                        bool isRoomHave = false;
                        foreach (Player player in PhotonNetwork.PlayerList)
                        {

                            Debug.LogWarning("delete hero " + hero.UserUniqueID + " , player " + ((GameRecordData)player.TagObject).user_unique_id);
                            // Matching relies on every player's TagObject holding a GameRecordData
                            // with the user's unique id.
                            if (hero.UserUniqueID == ((GameRecordData)player.TagObject).user_unique_id)
                            {
                                isRoomHave = true;
                                break;
                            }
                        }
                        if (!isRoomHave)
                        {
                            disconectedHeros.Add(hero);
                        }
                    }

                    Debug.LogWarning("Delete Count" + disconectedHeros.Count);
                    foreach (Hero hero in disconectedHeros)
                    {
                        if (hero != null)
                        {
                            ddsystem.bagMgr.DeleteBag(hero.NetId);
                            Object.DestroyImmediate(hero.gameObject);
                        }
                    }

                    if (null != UIMgr.Instance.gameUI)
                    {
                        UIMgr.Instance.gameUI.RemoveCharacterStatus();
                    }
                    // If only one player remains, the session becomes single-player: voice
                    // recording stops and the local hero's voice UI is removed. The hero also
                    // takes player index 0.
                    if (GameSettingMgr.singleton.player_num == 1)
                    {
                        GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
                        VoiceChatMgr.Instance.StopVoiceRecord();
                        Hero player = ddsystem.GetLocalPlayer();
                        if (player != null)
                        {

                            if (UIMgr.Instance.gameUI)
                                UIMgr.Instance.gameUI.GetCharacterStatus(player.name).DeleteVoiceUI();
                            player.PlayerIndex = 0;

                        }
                    }
                    ddsystem.gameDataMgr.DeletePlayerDataNotInRoom();

                    ddsystem.stageCtrl.isEveryClientsLoadSceneOver = true;
                    Debug.LogError("RPCConfirm  player_num " + GameSettingMgr.singleton.player_num);
                    Hide();
                }
                else
                {
                    // Set before Hide so that OnDestroy sets time scale 1.
                    returnRoom = true;
                    //全员断开
                    PunGameLobbyCtrl.DisconnectedReturnRoom();
                    Hide();//返回房间
                }

            }
        }

        private void Show()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                HostInit();
            }
            else
                ClientInit();
            // Pauses gameplay; the countdown uses real-time waits, so it still advances.
            Time.timeScale = 0;

            transform.localPosition = Vector3.zero;
            isConfirm = false;
            isCanInput = true;

            gameObject.SetActive(true);
            current_index = 0;
            ShowSelected();
            // Switches input to the listener layer so key presses reach this prompt through
            // onNotify.
            ddsystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            InputListeningSub.GetInstance().addObserver(this);
            StartCoroutine(StartCountDown());
        }

        private void Hide()
        {

            isCanInput = false;
            Time.timeScale = 1;
            ClearSelfFromSub();
            // The input layer is restored before Destroy, and OnDestroy reads this restored layer
            // when it decides the time scale.
            ddsystem.inputCtrl.inputLayer = input_layer;
            Destroy(gameObject);
        }

        #region Observer
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.ButtomWasPressed)
            {
                // Only button-press events are handled, and their payload is read as
                // InputListeningData.
                InputController.KeyType k = (obEvent.obj as InputListeningData).input_key;
                HandleInput(k);
            }
        }
        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }
        #endregion


        /// <summary>
        /// Index comes from the hovered UI option; the switch sound plays only when the selection
        /// actually changes.
        /// </summary>
        public void MouseOver(int index)
        {
            if (!isCanInput)
                return;
            if (!PhotonNetwork.IsMasterClient) return;
            if (current_index != index)
                ddsystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false);
            current_index = index;
            ShowSelected();
        }
        public void MouseClick()
        {
            if (!isCanInput)
                return;
            if (!PhotonNetwork.IsMasterClient) return;
            ddsystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false);

            Confirm();
        }

        private IEnumerator StartCountDown()
        {


            // Shows 30 down to 1 seconds in the message, one step per real second, so the count
            // keeps running while time scale is 0.
            for (int time = 30; time > 0; time--)
            {
                tips_text.text = tips_str + " ( " + time + " s ) ";

                yield return new WaitForSecondsRealtime(1.0f);
            }

            // When time runs out the master picks option 0 and continues the game. Clients only
            // stop counting and wait for the master's RPC.
            if (PhotonNetwork.IsMasterClient)
            {
                current_index = 0;
                Confirm();
            }
        }

        private void UpdataInfo()
        {
            // Stops the running countdown before Show starts a new one from 30 and resets the
            // selection and confirm state.
            StopAllCoroutines();
            Show();
        }
    }
}
