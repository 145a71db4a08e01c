/*
 * Runs a networked yes/no vote on moving to the next stage. Init, called from Start, localizes the
 * texts, saves the current input layer and shows the box. Showing the box pauses the game, routes
 * input through the observer and starts a real-time countdown. Each player's Confirm sends a vote
 * to the master client; RPCConfirm counts the votes, and once enough have arrived the stage
 * changes only if every vote is yes. Hiding moves the box off screen rather than disabling it, so
 * Update and the countdown keep running.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class SceneChangeTip : MonoBehaviour, Observer
	{
        [System.NonSerialized] public string tips_str;
        [System.NonSerialized] public string yes_str;
        [System.NonSerialized] public string no_str;
        [System.NonSerialized] public string time_str;

        [System.NonSerialized] public string stageWayName;
        /// <summary>
        /// Seconds shown before the box votes yes on its own.
        /// </summary>
        public int count_down_time = 30;

        private TextMeshProUGUI tips_text;
        private TextMeshProUGUI yes_text;
        private TextMeshProUGUI no_text;
        private GameObject yes_text_obj;
        private GameObject no_text_obj;
        private int current_index;
        private const string obj_path = "UI_Root/Menu_Canvas/TipBox_SceneChange";
        private DDSystem ddsystem;
        private const string stageWay_path = "stage/way/";
        private bool isConfirm;
        private List<bool> bool_list;
        private int ready_num;
        private int voter_num;
        private bool isDecided;
        private bool isCanInput;
        private InputController.InputLayer input_layer;
        private Coroutine count_down_IEnum;

        private void Start()
        {
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            Init();
        }

        private void Init()
        {
            tips_text = transform.Find("tips_str").GetComponent<TextMeshProUGUI>();
            no_text = transform.Find("no_text/Text").GetComponent<TextMeshProUGUI>();
            yes_text = transform.Find("yes_text/Text").GetComponent<TextMeshProUGUI>();

            yes_text_obj = transform.Find("yes_text").gameObject;
            no_text_obj = transform.Find("no_text").gameObject;

            no_str = UITextCtrl.Instance.no_str[GameSettingMgr.singleton.language];
            yes_str = UITextCtrl.Instance.yes_str[GameSettingMgr.singleton.language];
            tips_str = UITextCtrl.Instance.scene_change_tip_str[GameSettingMgr.singleton.language];

            // Saved before Show switches to the Listener layer, so that Hide can restore it.
            input_layer = ddsystem.inputCtrl.inputLayer;

            tips_text.text = tips_str;
            yes_text.text = yes_str;
            no_text.text = no_str;
            no_text_obj.SetActive(true);
            yes_text_obj.SetActive(true);

            Show();
        }

        private void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    ddsystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    if (current_index == 0)
                    {
                        current_index = 1;
                    }
                    else
                    {
                        current_index = 0;
                    }

                    ShowSelected();
                    break;
                case InputController.KeyType.PickUp:
                    ddsystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    Confirm();
                    break;
                case InputController.KeyType.EXIT:
                    // EXIT always counts as a no vote.
                    current_index = 0;
                    Confirm();
                    break;
            }
        }

        private void ShowSelected()
        {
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
            // Allows one vote per showing: only Show clears isConfirm, so later clicks, key
            // presses or the end of the countdown do nothing.
            if (isConfirm)
            {
                return;
            }

            isConfirm = true;
            Hide();
            UICallMethodEventMessage uiMethodMessage = new UICallMethodEventMessage();
            uiMethodMessage.method_name = "RPCConfirm";
            uiMethodMessage.receiver_name = obj_path;
            // Index 1 means yes. The message names RPCConfirm and this box's scene path, and it
            // goes only to the master client.
            uiMethodMessage.bool_para = current_index == 0 ? false : true;
            UIMessageRpcReceiver.Instance.photonView.RPC(
                "RpcUICallMethodEvent",
                Photon.Pun.RpcTarget.MasterClient, uiMethodMessage);
        }

        public void RPCConfirm(UICallMethodEventMessage evet)
        {
            // ready_num and bool_list grow together, one entry per vote, and only Show resets
            // them.
            ready_num++;
            bool_list.Add(evet.bool_para);
            // Decides once votes reach the number of players asked who are still in the room; also
            // checked every frame so a player leaving mid-vote is noticed.
            CheckVotes();
        }

        private void CheckVotes()
        {
            // Example: with three players at Show and one who leaves, Min(3, 2) = 2 votes are
            // enough. isDecided makes the decision happen only once per showing.
            if (!isDecided && ready_num > 0 && Photon.Pun.PhotonNetwork.InRoom
                && ready_num >= Mathf.Min(voter_num, Photon.Pun.PhotonNetwork.CurrentRoom.PlayerCount))
            {
                isDecided = true;
                DecideSceneChange();
            }
        }

        private void Update()
        {
            CheckVotes();
        }

        private void DecideSceneChange()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // A single false among the recorded votes cancels the change. If all votes are yes,
            // the StageWay named by stageWayName under stage/way/ is told to go to the next stage;
            // nothing happens if the name is empty or the object is missing.
            var isChange = true;
            foreach (var vote in bool_list)
            {
                if (!vote)
                {
                    isChange = false;
                }
            }

            if (isChange && !string.IsNullOrEmpty(stageWayName))
            {
                GameObject stageWayObj = GameObject.Find(stageWay_path + stageWayName);
                if (stageWayObj != null)
                {
                    stageWayObj.GetComponent<StageWay>().RpcToNextStage();
                }
            }
        }

        private void Show()
        {
            // Time.timeScale 0 pauses scaled time, which is why the countdown waits in real time.
            Time.timeScale = 0f;
            transform.localPosition = Vector3.zero;
            isConfirm = false;
            isCanInput = true;
            gameObject.SetActive(true);
            current_index = 0;
            ready_num = 0;
            isDecided = false;
            // The expected voter count is the room size at this moment. Outside a room it is
            // int.MaxValue, but CheckVotes then never decides because it also requires InRoom.
            voter_num = Photon.Pun.PhotonNetwork.InRoom ? Photon.Pun.PhotonNetwork.CurrentRoom.PlayerCount : int.MaxValue;
            if (bool_list == null)
            {
                bool_list = new List<bool>();
            }
            else
            {
                bool_list.Clear();
            }

            ShowSelected();
            ddsystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            InputListeningSub.GetInstance().addObserver(this as Observer);

            // A running countdown is kept rather than restarted, and ReShow stops it first so that
            // a fresh one begins.
            if (count_down_IEnum == null)
            {
                count_down_IEnum = StartCoroutine(StartCountDown());
            }
        }

        private void Hide()
        {
            isCanInput = false;
            Time.timeScale = 1f;
            ClearSelfFromSub();
            ddsystem.inputCtrl.inputLayer = input_layer;
            // The object stays active while parked off screen, so Update keeps checking votes.
            transform.localPosition = new Vector3(10000, -10000, 0);
        }

        private void ReShow()
        {
            if(count_down_IEnum != null)
            {
                StopCoroutine(count_down_IEnum);
                count_down_IEnum = null;
            }
            Show();
        }

        /// <summary>
        /// While registered, each button press from InputListeningSub goes to HandleInput, and Hide
        /// unregisters it.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.ButtomWasPressed:
                    {
                        HandleInput(((InputListeningData) obEvent.obj).input_key);
                        break;
                    }
            }
        }

        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }

        public void MouseOver(int index)
        {
            // Show sets isCanInput and Hide clears it, so mouse events on the parked box are
            // ignored.
            if (!isCanInput) return;
            if (current_index != index)
            {
                ddsystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            }
            current_index = index;
            ShowSelected();
        }

        public void MouseClick()
        {
            if (!isCanInput) return;
            ddsystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
            Confirm();
        }

        private System.Collections.IEnumerator StartCountDown()
        {
            // Example with 30: the text counts from 30 s down to 1 s, one step per real second.
            // Then the box selects yes and confirms, which does nothing if this player already
            // voted.
            for(int c_time = count_down_time; c_time > 0; c_time--)
            {
                tips_text.text = tips_str + " ( " + c_time.ToString() + " s ) ";
                yield return new WaitForSecondsRealtime(1f);
            }

            current_index = 1;
            Confirm();
        }
    }
}
