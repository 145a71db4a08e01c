/*
 * Drives the save-slot selection screen. It shows four record slots plus a back item, filled from
 * a JSON string whose "record" array gives each slot's round, level, time and first-time flag.
 * InitRecord starts a local session in which each controller in turn picks a slot no earlier
 * player has taken. InitRecordOnNet starts an online session with a single pick. Controller keys
 * and mouse clicks go through HandleInputOnClient, which moves the highlight held in item_index
 * and opens selectedUI when a slot is picked. SelectedEnd then sends the dialog's result to the
 * local or network finish, and each finish stores the choice as a GameRecordData on the Photon
 * local player's TagObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;
using MiniJSON;

namespace Solvenex
{
    public class RecordUI : MonoBehaviour
    {
        /// <summary>
        /// Indices 0 to 3 are the record slots, each with a RecordUnitUI. Entries from 4 on are
        /// highlight objects that are switched active or inactive as a whole, and their label text
        /// sits under their parent.
        /// </summary>
        public List<GameObject> item_list;

        /// <summary>
        /// Indexed by player_index, so it needs one sprite per local player who can reach the
        /// selection.
        /// </summary>
        public List<Sprite> player_sprite;

        public Image player_name;

        public List<KeyTipsUI> key_tips_ui_list;

        public SelectedRecordUI selectedUI;

        /// <summary>
        /// True while the selectedUI confirm dialog is open. Keys then go to the dialog, and mouse
        /// hover and click are ignored.
        /// </summary>
        bool selectedInput = false;


        /// <summary>
        /// Chooses turn-based local handling or single-pick network handling. InitRecord and
        /// InitRecordOnNet set it.
        /// </summary>
        bool isLocalGame = false;


        /// <summary>
        /// The highlighted entry of item_list. Navigation wraps it within 0 to item_count - 1.
        /// </summary>
        int item_index = 0;
        int item_count;
        DDSystem ddSystem;
        /// <summary>
        /// The slot waiting for confirmation, or -1 when there is none. Both finish methods return
        /// early while it is -1.
        /// </summary>
        int selected_index = -1;

        /// <summary>
        /// Controller type of each local player in turn order. player_index walks through this
        /// list.
        /// </summary>
        List<ControllerType> controllType_list;
        int player_index;

        /// <summary>
        /// Slots already taken by earlier local players. They cannot be picked again and are drawn
        /// with HadBeenSelected.
        /// </summary>
        List<int> selected_index_list;

        /// <summary>
        /// The parsed "record" array from the init data. Each element is a dictionary for one slot.
        /// </summary>
        List<object> record_list;

        /// <summary>
        /// Cleared when a selection finishes or the screen leaves for the main menu. Its value is
        /// also passed to selectedUI.Show.
        /// </summary>
        public bool IsCanInput { get; private set; }

        #region share

        string ownerUniqueId
        {
            get { return NetworkMgr.gameLobbyCtrl.UniqueId; }
        }
        /// <summary>
        /// item_count is fixed here from the list size. A scene object named "system" carrying a
        /// DDSystem must exist.
        /// </summary>
        private void Awake()
        {
            item_count = item_list.Count;
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        /// <summary>
        /// Local sessions first check the key against the current player's controller type. Online
        /// sessions pass it straight through.
        /// </summary>
        public void HandleInput(ControllerType contrl_type, InputController.KeyType input)
        {
            if (isLocalGame)
            {
                HandleInputOnLocal(contrl_type, input);
            }
            else
            {
                HandleInputOnClient(input);
            }
        }

        List<DictionaryOfGameLanguageAndString> itemName_str_list;
        bool isInitTextStr = false;
        /// <summary>
        /// Builds the label table only once, although Show calls this every time the screen opens.
        /// </summary>
        private void InitTextStr()
        {
            if (isInitTextStr)
            {
                return;
            }

            isInitTextStr = true;

            // Five labels: the record label for positions 0 to 3 and the back label for position
            // 4. The loops in Show index this list by item position.
            itemName_str_list = new List<DictionaryOfGameLanguageAndString>();
            itemName_str_list.Add(UITextCtrl.Instance.record_str);
            itemName_str_list.Add(UITextCtrl.Instance.record_str);
            itemName_str_list.Add(UITextCtrl.Instance.record_str);
            itemName_str_list.Add(UITextCtrl.Instance.record_str);
            itemName_str_list.Add(UITextCtrl.Instance.back_str);


            // init keytitps ui
            key_tips_ui_list[0].tips_str = UITextCtrl.Instance.confirm_str;
            key_tips_ui_list[1].tips_str = UITextCtrl.Instance.back_str;

        }
        #endregion
        #region local
        /// <summary>
        /// Starts a local session. It shows and labels the screen, routes menu input to the
        /// RecordUI layer, stores the turn order, resets taken slots and draws the first player's
        /// view.
        /// </summary>
        public void InitRecord(List<ControllerType> type_list, string data)
        {
            Show();

            isLocalGame = true;
            IsCanInput = true;
            ddSystem.menuInputCtrl.SetMenuButtom();

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.RecordUI;

            controllType_list = type_list;

            // data must be a JSON object whose "record" key holds a list of at least four slot
            // dictionaries. Otherwise the cast here or the loop in ReloadRecordList throws.
            var p = Json.Deserialize(data) as Dictionary<string, object>;
            selected_index_list = new List<int>();
            record_list = (List<object>)p["record"];
            player_index = 0;
            ReloadRecordList();
        }

        /// <summary>
        /// Redraws the slots for the current player and puts the highlight back on slot 0. With
        /// more than one player, the player sprite and key tips follow that player's controller:
        /// keyboard icons for KeyBoard, pad icons otherwise. A single player gets pad icons
        /// whenever InControl reports any device.
        /// </summary>
        void ReloadRecordList()
        {
            // show key tips
            if (GameSettingMgr.singleton.player_num > 1)
            {
                player_name.enabled = true;
                player_name.sprite = player_sprite[player_index];

                if (controllType_list[player_index] == ControllerType.KeyBoard)
                {
                    foreach (var v in key_tips_ui_list)
                    {
                        v.ShowInMenu(false, false);
                    }
                }
                else
                {
                    foreach (var v in key_tips_ui_list)
                    {
                        v.ShowInMenu(true, false);
                    }
                }
            }
            else
            {
                if (InControl.InputManager.Devices.Count > 0)
                {
                    foreach (var v in key_tips_ui_list)
                    {
                        v.ShowInMenu(true, false);
                    }
                }
                else
                {
                    foreach (var v in key_tips_ui_list)
                    {
                        v.ShowInMenu(false, false);
                    }
                }
            }


            // Only the first four records are read. Each needs a genius dictionary with a level,
            // plus gameRound, time and isFirstTime keys.
            for (int i = 0; i < 4; i++)
            {
                Dictionary<string, object> cur_data = record_list[i] as Dictionary<string, object>;

                string genius_str = Convert.ToString((cur_data["genius"] as Dictionary<string, object>)["level"]);
                string game_round = Convert.ToString(cur_data["gameRound"]);
                string save_time = Convert.ToString(cur_data["time"]);


                // Records without a nightmareGameRound key show "1".
                string night_mare_round = "1";
                if (cur_data.ContainsKey("nightmareGameRound"))
                {
                    night_mare_round = Convert.ToString(cur_data["nightmareGameRound"]);
                }


                bool is_first_time = Convert.ToBoolean(cur_data["isFirstTime"]);
                RecordUnitUI ui = item_list[i].GetComponent<RecordUnitUI>();
                ui.SetRecord(game_round, genius_str, save_time, night_mare_round, is_first_time);


                // Slots taken by earlier players are marked so the current player sees them as
                // unavailable.
                if (selected_index_list.Contains(i))
                {
                    ui.HadBeenSelected();
                }
            }

            // The old highlight is cleared before item_index changes, because ShowSelected acts on
            // whatever item_index holds at the time.
            ShowSelected(false);
            item_index = 0;
            selected_index = -1;
            ShowSelected(true);
        }



        /// <summary>
        /// Plays the start sound and blocks menu input. It does not load anything itself.
        /// </summary>
        void StartGame()
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.start_game_button.ToString(), false, false, true);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
        }

        /// <summary>
        /// Finishes one local player's pick. Example with two controllers: player 0 confirms slot
        /// 2, 0 &gt;= 1 is false, so player_index becomes 1, slot 2 is locked and the list redraws.
        /// Player 1 then confirms, and 1 &gt;= 1 starts the game.
        /// </summary>
        void SelectedEndOnLocal(bool isConfirm)
        {
            if (!isConfirm)
            {
                return;
            }

            if (selected_index == -1)
            {
                return;
            }
            GameRecordData data = new GameRecordData();
            data.user_unique_id = ownerUniqueId;
            data.record_index = selected_index;
            // Each confirm overwrites TagObject, so after the last pick it holds only that
            // player's choice.
            Photon.Pun.PhotonNetwork.LocalPlayer.TagObject = data;

            if (player_index >= controllType_list.Count - 1)
            {
                // start the game

                IsCanInput = false;
                // Every pick, including the last, registers its record with gameDataMgr together
                // with the slot index.
                ddSystem.gameDataMgr.AddRecord(record_list[selected_index], selected_index);

                StartGame();
            }
            else
            {
                // continue to next select

                player_index++;

                selected_index_list.Add(selected_index);
                ddSystem.gameDataMgr.AddRecord(record_list[selected_index], selected_index);

                ReloadRecordList();
            }
        }

        /// <summary>
        /// Ignores keys once every player has picked, and keys from any device other than the
        /// current player's.
        /// </summary>
        public void HandleInputOnLocal(ControllerType contrl_type, InputController.KeyType input)
        {
            if (player_index >= controllType_list.Count)
            {
                return;
            }

            if (controllType_list[player_index] != contrl_type)
            {
                return;
            }

            HandleInputOnClient(input);

        }


        #endregion
        #region client

        /// <summary>
        /// Returns the highlighted index. While the confirm dialog is open, it returns whatever
        /// selectedUI.HandleInput returns instead.
        /// </summary>
        public int HandleInputOnClient(InputController.KeyType input)
        {
            if (selectedInput)
            {
                return selectedUI.HandleInput(input);
            }

            switch (input)
            {
                case InputController.KeyType.Up:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);

                    ShowSelected(false);
                    // Up wraps around: with five items, index 0 goes to 4.
                    if (item_index == 0)
                    {
                        item_index = item_count - 1;
                    }
                    else
                    {
                        item_index--;
                    }
                    ShowSelected(true);
                    break;
                case InputController.KeyType.Down:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);

                    ShowSelected(false);
                    // Down wraps through the modulo: with five items, (4 + 1) % 5 = 0.
                    item_index = ((item_index + 1) % item_count);
                    ShowSelected(true);
                    break;
                case InputController.KeyType.PickUp:
                    // Slots 0 to 3 open the confirm dialog unless they are already taken, and
                    // index 4 leaves for the main menu. The click sound plays in every case, even
                    // on a taken slot.
                    if (item_index < 4)
                    {
                        if (!selected_index_list.Contains(item_index))
                        {
                            selected_index = item_index;
                            ShowSelectedUI();
                        }
                    }
                    else if (item_index == 4)
                    {
                        BackToMainMenu();
                    }
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    break;
                // Exit only moves the highlight to the last item, which is the back entry when
                // there are five. A further PickUp there leaves the screen.
                case InputController.KeyType.EXIT:

                    ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false, false, true);

                    ShowSelected(false);
                    item_index = item_count - 1;
                    ShowSelected(true);
                    break;
            }

            return item_index;
        }

        /// <summary>
        /// Closes the confirm dialog and passes its result to the local or network finish. A cancel
        /// only closes the dialog.
        /// </summary>
        void SelectedEnd(bool isConfirm)
        {
            selectedInput = false;
            selectedUI.Hide();
            if (isLocalGame)
            {
                SelectedEndOnLocal(isConfirm);
            }
            else
            {
                SelectedEndOnNet(isConfirm);
            }
        }

        /// <summary>
        /// Re-applies the highlight on item_index before input switches to the dialog.
        /// </summary>
        void ShowSelectedUI()
        {
            ShowSelected(false);
            ShowSelected(true);
            selectedInput = true;
            selectedUI.Show(IsCanInput);
        }
        /// <summary>
        /// Because the argument is passed as out, DeleteRecord must assign it, and that value
        /// replaces the slot's entry in record_list. The slot is then drawn blank with a
        /// placeholder time.
        /// </summary>
        void Delete()
        {
            // delete the file
            object infomation = record_list[selected_index];
            ddSystem.gameDataMgr.DeleteRecord(out infomation, ownerUniqueId, selected_index);

            //update the new list
            record_list[selected_index] = infomation;

            //show
            item_list[selected_index].GetComponent<RecordUnitUI>().SetRecord("", "", "0000/00/00 00:00", "", true);
        }

        #endregion
        #region public

        /// <summary>
        /// Activates the screen at the origin and lifts the scene cover. Slot i gets the record
        /// label followed by i + 1, and items from 4 on write their label into text found under
        /// their parent.
        /// </summary>
        void Show()
        {
            InitTextStr();

            gameObject.SetActive(true);
            gameObject.transform.localPosition = Vector3.zero;

            GameObject.Find("UI_Root").GetComponent<UIMgr>();
            UIMgr.Instance.sceneChange.UnCover();

            for (int i = 0; i < 4; i++)
            {
                // Needs item_count to be at most five, the size of itemName_str_list.
                item_list[i].transform.Find("name").GetComponent<TMPro.TextMeshProUGUI>().text = itemName_str_list[i][GameSettingMgr.singleton.language] + " " + ( i + 1).ToString();
            }

            for (int i = 4; i < item_count; i++)
            {
                item_list[i].transform.parent.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = itemName_str_list[i][GameSettingMgr.singleton.language];
            }
        }

        /// <summary>
        /// Moves the panel far off-screen before deactivating it.
        /// </summary>
        public void Hide()
        {
            gameObject.transform.localPosition = new Vector3(-10000, -10000, 0);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Input is blocked before the cover starts, so no key reaches this screen during the scene
        /// change.
        /// </summary>
        private void BackToMainMenu()
        {
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            IsCanInput = false;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }
        #endregion

        /// <summary>
        /// Slots 0 to 3 switch their text color and RecordUnitUI highlight. Other items are
        /// highlight objects that are simply activated or deactivated.
        /// </summary>
        void ShowSelected(bool isShow)
        {
            if (isShow)
            {
                if (item_index < 4)
                {
                    item_list[item_index].GetComponentInChildren<TextColorTransition>().BeSelected();
                    item_list[item_index].GetComponent<RecordUnitUI>().BeSelected();
                    
                }
                else
                {
                    item_list[item_index].SetActive(true);
                }
            }
            else
            {

                if (item_index < 4)
                {
                    item_list[item_index].GetComponentInChildren<TextColorTransition>().HideSelected();
                    item_list[item_index].GetComponent<RecordUnitUI>().HideSelected();
                }
                else
                {
                    item_list[item_index].SetActive(false);
                }
            }
        }
        /// <summary>
        /// Hovering moves the highlight and plays a sound only when it lands on a new item. It is
        /// ignored while the dialog is open or another input layer is active.
        /// </summary>
        public void MouseOver(int index)
        {
            if (selectedInput)
            {
                return;
            }
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.RecordUI)
            {
                return;
            }

            if (item_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            }

            ShowSelected(false);
            item_index = index;
            ShowSelected(true);
        }

        /// <summary>
        /// A click highlights the item and then acts as PickUp. In local sessions it passes the
        /// current player's controller type, so the turn check accepts it.
        /// </summary>
        public void MouseClick(int index)
        {
            if (selectedInput)
            {
                return;
            }
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.RecordUI)
            {
                return;
            }

            ShowSelected(false);
            item_index = index;
            ShowSelected(true);
            if (isLocalGame)
            {
                HandleInputOnLocal(controllType_list[player_index], InputController.KeyType.PickUp);
            }
            else
            {
                HandleInputOnClient(InputController.KeyType.PickUp);
            }
        }

        #region  net
        /// <summary>
        /// Online counterpart of InitRecord: there is one picker, so player_index stays 0 and no
        /// controller list is used.
        /// </summary>
        public void InitRecordOnNet(string data)
        {
            Show();
            ddSystem.menuInputCtrl.SetMenuButtom();

            selected_index_list = new List<int>();

            isLocalGame = false;
            player_index = 0;
            IsCanInput = true;

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.RecordUI;
            var p = Json.Deserialize(data) as Dictionary<string, object>;
            selected_index_list = new List<int>();
            record_list = (List<object>)p["record"];
            ReloadRecordListOnNet();
        }

        /// <summary>
        /// Same as ReloadRecordList, except the key tips depend only on whether InControl reports a
        /// device and no player sprite is set.
        /// </summary>
        void ReloadRecordListOnNet()
        {


            // show key tips
            if (InControl.InputManager.Devices.Count > 0)
            {
                foreach (var v in key_tips_ui_list)
                {
                    v.ShowInMenu(true, false);
                }
            }
            else
            {
                foreach (var v in key_tips_ui_list)
                {
                    v.ShowInMenu(false, false);
                }
            }

            for (int i = 0; i < 4; i++)
            {
                Dictionary<string, object> cur_data = record_list[i] as Dictionary<string, object>;

                string genius_str = Convert.ToString((cur_data["genius"] as Dictionary<string, object>)["level"]);
                string game_round = Convert.ToString(cur_data["gameRound"]);
                string save_time = Convert.ToString(cur_data["time"]);
                string night_mare_round = "1";
                if (cur_data.ContainsKey("nightmareGameRound"))
                {
                    night_mare_round = Convert.ToString(cur_data["nightmareGameRound"]);
                }

                bool is_first_time = Convert.ToBoolean(cur_data["isFirstTime"]);
                RecordUnitUI ui = item_list[i].GetComponent<RecordUnitUI>();
                ui.SetRecord(game_round, genius_str, save_time, night_mare_round, is_first_time);


                if (selected_index_list.Contains(i))
                {
                    ui.HadBeenSelected();
                }
            }

            ShowSelected(false);
            item_index = 0;
            selected_index = -1;
            ShowSelected(true);
        }

        /// <summary>
        /// Becomes true once DelayHideUI has hidden the screen after an online pick.
        /// </summary>
        public bool IsSelectedEnd { get; protected set; }
        /// <summary>
        /// Online finish. IsCanInput is cleared at once, so repeated confirms return early. The
        /// stored GameRecordData also carries the slot's level and game round as integers.
        /// </summary>
        void SelectedEndOnNet(bool isConfirm)
        {
            if (!IsCanInput)
            {
                return;
            }

            if (!isConfirm)
            {
                return;
            }

            if (selected_index == -1)
            {
                return;
            }
            Debug.LogWarning("SelectedEndOnNet " + selected_index.ToString());

            IsCanInput = false;
            GameRecordData data = new GameRecordData();
            data.user_unique_id = ownerUniqueId;
            data.record_index = selected_index;

            Dictionary<string, object> cur_data = record_list[selected_index] as Dictionary<string, object>;
            Dictionary<string, object> genius_str = cur_data["genius"] as Dictionary<string, object>;
            data.record_level = Convert.ToInt32(genius_str["level"]);
            data.gameRound = Convert.ToInt32(cur_data["gameRound"]);
            Photon.Pun.PhotonNetwork.LocalPlayer.TagObject = data;

            StartCoroutine(DelayHideUI());
        }

        /// <summary>
        /// Covers the scene, waits 1.5 seconds, then hides the panel and raises IsSelectedEnd.
        /// </summary>
        IEnumerator DelayHideUI()
        {
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);

            yield return new WaitForSeconds(1.5f);

            Hide();

            IsSelectedEnd = true;
        }
        #endregion



    }
}
