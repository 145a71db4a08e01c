/*
 * End-of-round statistics screen for up to four players, with network sync over Photon. Show fills
 * and lays out the personal panels from StatisticsData and sets the continue-button prompt for
 * joystick or keyboard. After one second it switches input to the listener layer and subscribes
 * for button events. The master client pushes each player's data to all clients with
 * SendStaticsData. Restart, main-menu and first-round-over actions are broadcast as UI-call
 * messages carrying this object's path and a callback method name.
 */
using LitJson;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class StatisticsUI : MonoBehaviour ,Observer
    {
        DDSystem ddSystem;

        UIMgr uiMgr;

        public List<PersonalStatisticsUI> personal_data_list;

        public Transform continues_btn;

        Vector3 tar_pos = Vector3.zero;
        Vector3 far_pos = new Vector3(10000, 10000, 0);

        /// <summary>
        /// Receiver path carried in every UI-call message sent from here.
        /// </summary>
        const string obj_path = "UI_Root/StatisticsUI";

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
        }

        /// <summary>
        /// Looks up the system and the UI root again in case Show runs before Start.
        /// </summary>
        public void Show()
        {
            if (null == ddSystem)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            if(null == uiMgr)
            {
                uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            }

            transform.localPosition = tar_pos;

            bool isHardMode = GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare;

            int index = StatisticsData.Instance.DataCount;

            int data_index = 0;
            // Panels are filled in dictionary enumeration order, not by each entry's index field.
            foreach(var dataItem in StatisticsData.Instance.statisticsData_dict)
            {
                personal_data_list[data_index++].SetPersonalData(dataItem.Value);
            }

            // Panels are centered by count, all at y 50. Two sit at ±300, three at -500/0/500, and
            // four at ±240 and ±720. More than four still shows only the first four.
            if (index == 1)
            {
                personal_data_list[0].Show(new Vector3(0, 50, 0), isHardMode);
            }
            else if (index == 2)
            {
                personal_data_list[0].Show(new Vector3(-300, 50, 0), isHardMode);
                personal_data_list[1].Show(new Vector3(300, 50, 0), isHardMode);
            }
            else if (index == 3)
            {
                personal_data_list[0].Show(new Vector3(-500, 50, 0), isHardMode);
                personal_data_list[1].Show(new Vector3(0, 50, 0), isHardMode);
                personal_data_list[2].Show(new Vector3(500, 50, 0), isHardMode);
            }
            else if (index >= 4)
            {
                personal_data_list[0].Show(new Vector3(-720, 50, 0), isHardMode);
                personal_data_list[1].Show(new Vector3(-240, 50, 0), isHardMode);
                personal_data_list[2].Show(new Vector3(240, 50, 0), isHardMode);
                personal_data_list[3].Show(new Vector3(720, 50, 0), isHardMode);
            }

            // Hides the unused panels, so with two players panels 2 and 3 are hidden. With four or
            // more, nothing is hidden.
            for(int i = index; i < 4; i++)
            {
                personal_data_list[i].Hide();
            }

            if (GameSettingMgr.singleton.isUseJoystick)
            {
                continues_btn.GetComponentInChildren<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(InputController.KeyType.PickUp));
            }
            else
            {
                continues_btn.GetComponentInChildren<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.PickUp));
            }

            StartCoroutine(DelaySetControll());
        }

        /// <summary>
        /// Nothing on this screen reacts to buttons during the first second. After that, input is
        /// routed to the listener layer and this object subscribes to button events.
        /// </summary>
        private IEnumerator DelaySetControll()
        {
            yield return new WaitForSeconds(1);

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;

            InputListeningSub.GetInstance().addObserver(this);
        }


        public void Hide()
        {
            transform.localPosition = far_pos;
        }

        /// <summary>
        /// Only the master client broadcasts. Each player gets one message carrying that player's
        /// index and serialized data.
        /// </summary>
        public void SendStaticsData()
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                return;
            }

            foreach(var dataItem in StatisticsData.Instance.statisticsData_dict)
            {
                UICallMethodEventMessage evnt = new UICallMethodEventMessage();
                evnt.receiver_name = obj_path;
                evnt.method_name = "GetStaticsData";

                evnt.int_para = dataItem.Value.index;
                evnt.string_para = dataItem.Value.GetAllDataAsString();

                UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);
            }
        }

        /// <summary>
        /// Indexes outside the panel list are dropped.
        /// </summary>
        private void GetStaticsData(UICallMethodEventMessage evnt)
        {
            int data_idnex = evnt.int_para;
            if (data_idnex < 0 || data_idnex >= personal_data_list.Count)
            {
                return;
            }

            personal_data_list[data_idnex].SetData(evnt.string_para);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.ButtomWasPressed)
            {
                InputListeningData data = (InputListeningData)obEvent.obj;

                HandleInput(data.input_key);
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Only PickUp counts. The layer is set to IGNORE first so MouseClick cannot start a second
        /// restart, and the subscription is dropped after the restart message is sent.
        /// </summary>
        void HandleInput(InputController.KeyType input)
        {
            if (input != InputController.KeyType.PickUp)
            {
                return;
            }

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

            ReStartGame();

            InputListeningSub.GetInstance().removeObserver(this);
        }

        public void MouseClick()
        {
            Debug.Log("MouseClick");

            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.IGNORE)
            {
                HandleInput(InputController.KeyType.PickUp);
            }
        }

        private void ReStartGame()
        {
            Debug.Log("ReStartGame");

            UICallMethodEventMessage evnt = new UICallMethodEventMessage();
            evnt.method_name = "ReStartGameCallBack";
            evnt.receiver_name = obj_path;

            // Sent to all clients, this one included, so each runs ReStartGameCallBack.
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);
        }
        private void ReStartGameCallBack()
        {
            uiMgr.sceneChange.Cover(SceneChange.LoadScene.GeniusUI);
        }

        /// <summary>
        /// Covers the scene locally right away. The broadcast then makes every client, this one
        /// included, run BackToMainMenuCallBack and cover again.
        /// </summary>
        public void BackToMainMenu()
        {
            Debug.Log("BackToMainMenu");

            uiMgr.sceneChange.Cover(SceneChange.LoadScene.MainMenu);


            UICallMethodEventMessage evnt = new UICallMethodEventMessage();
            evnt.method_name = "BackToMainMenuCallBack";
            evnt.receiver_name = obj_path;

            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);

            Hide();
        }

        private void BackToMainMenuCallBack()
        {
            uiMgr.sceneChange.Cover(SceneChange.LoadScene.MainMenu);

            Hide();
        }

        public void ToFirstRoundOver()
        {
            Debug.Log("ToFirstRoundOver");

            uiMgr.sceneChange.Cover(SceneChange.LoadScene.Null);

            UICallMethodEventMessage evnt = new UICallMethodEventMessage();
            evnt.method_name = "ToFirstRoundOverCallBack";
            evnt.receiver_name = obj_path;

            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);

            Hide();
        }



        /// <summary>
        /// The master client loads FirstRoundOver; other clients only get the Null cover.
        /// </summary>
        private void ToFirstRoundOverCallBack()
        {
            if (PhotonNetwork.IsMasterClient == true)
            {
                uiMgr.sceneChange.Cover(SceneChange.LoadScene.FirstRoundOver);
            }
            else
            {
                uiMgr.sceneChange.Cover(SceneChange.LoadScene.Null);
            }

            Hide();
        }
    }
}
