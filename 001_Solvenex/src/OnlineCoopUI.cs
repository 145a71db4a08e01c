/*
 * Menu panels for co-op play, all driven by a shared DDSystem found on the "system" object and by
 * localized strings from UITextCtrl indexed with the current language. DialogListCtrl lets the
 * player edit a list of quick-chat lines, loading them from a JSON save and writing them back only
 * when they differ from the defaults. ControllerUnitUI cycles a selector through five controller
 * slots. LocalCoopUI runs a local lobby: it subscribes to InputListeningSub, lets each input
 * device claim a player slot, and on start writes player count and controller types into
 * GameSettingMgr before covering the screen with a scene change.
 */
using InControl;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Edits the saved chat lines through TMP_InputField boxes, followed by extra menu entries such
    /// as Back. A single cursor runs over both groups, so input fields and menu entries share one
    /// index range.
    /// </summary>
    public class DialogListCtrl : MonoBehaviour
    {
        public List<TMP_InputField> dialog_input_list;
        public TextMeshProUGUI title_text;
        public TextMeshProUGUI dialog_tips_text;

        /// <summary>
        /// Found by child name in Show rather than assigned in the inspector.
        /// </summary>
        private TextMeshProUGUI tips_text;

        public List<GameObject> menu_list;

        /// <summary>
        /// tar_pos is the on-screen position; far_pos parks the panel well outside the visible area
        /// while it is closed.
        /// </summary>
        private Vector3 tar_pos = Vector3.zero;
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);

        /// <summary>
        /// dialog_count is the number of input fields, and menu_count is that plus the number of
        /// menu entries. Cursor values below dialog_count select a field; the rest select
        /// menu_list[currentIndex - dialog_count].
        /// </summary>
        private int dialog_count;
        private int currentIndex;
        private int menu_count;

        private UIGameRoom uiGameRoom;

        private DDSystem ddSystem;
        private void Start()
        {
            // Show can be called before Unity runs Start on this object, so both Start and Show
            // fill these references lazily when they are still null.
            if (uiGameRoom == null)
            {
                uiGameRoom = transform.parent.GetComponent<UIGameRoom>();
            }
            title_text.text = UITextCtrl.Instance.use_dialog_title_str[GameSettingMgr.singleton.language];
            dialog_tips_text.text = UITextCtrl.Instance.use_dialog_tips_str[GameSettingMgr.singleton.language];
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
        }
        /// <summary>
        /// Opens the panel with the cursor on the first field. The lines come from the save when
        /// one exists, and from the defaults otherwise.
        /// </summary>
        public void Show()
        {
            currentIndex = 0;
            transform.gameObject.SetActive(true);
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (uiGameRoom == null)
            {
                uiGameRoom = transform.parent.GetComponent<UIGameRoom>();
            }
            transform.localPosition = tar_pos;
            // Entry 0 of a saved list is the fixed dialog_0_str line that SaveDialog prepends, so
            // loading starts at index 1 and field i receives saved entry i + 1.
            bool had_save = GameDataPersistance.IsHadSaveDialog();

            List<string> dialog_list = new List<string>();

            if (had_save)
            {
                string dialog_str = GameDataPersistance.GetDialogList();
                var _dic = Json.Deserialize(dialog_str) as Dictionary<string, object>;
                // The save must be a JSON object with a "DialogList" array. If that array is
                // absent, the defaults are used instead.
                List<object> e_dialog_list = _dic["DialogList"] as List<object>;
                if (e_dialog_list != null)
                {
                    for (int i = 1; i < e_dialog_list.Count; i++)
                    {
                        dialog_list.Add(e_dialog_list[i].ToString());
                    }
                }
                else
                {
                    dialog_list = GetDefaultDialog();
                }
            }
            else
            {
                dialog_list = GetDefaultDialog();
            }
            // Each field reads dialog_list[i], so the list must have at least as many entries as
            // there are input fields. GetDefaultDialog supplies seven.
            for (int i = 0; i < dialog_input_list.Count; i++)
            {
                TMP_InputField tmp_Input = dialog_input_list[i];
                // Simplified Chinese gets a 38-character limit; every other language gets 80.
                if (GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese)
                {
                    tmp_Input.characterLimit = 38;
                }
                else
                {
                    tmp_Input.characterLimit = 80;
                }
                tmp_Input.text = dialog_list[i];
            }

            dialog_count = dialog_input_list.Count;

            // Example: with seven fields and one menu entry, menu_count is 8 and the cursor wraps
            // over 0..7.
            menu_count = dialog_input_list.Count;
            menu_count += menu_list.Count;

            tips_text = transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
            // The label text is set on the TextMeshProUGUI found on the highlight object or its
            // parents, so the highlight object must sit on or under the label.
            menu_list[0].GetComponentInParent<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];

            tips_text.text = UITextCtrl.Instance.close_typewrite_str[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// Builds the list in the same shape Show reads back: dialog_0_str first, then each field's
        /// text in order.
        /// </summary>
        public void SaveDialog()
        {
            List<string> dialog_list = new List<string>();
            dialog_list.Add(UITextCtrl.Instance.dialog_0_str[GameSettingMgr.singleton.language]);
            for (int i = 0; i < dialog_input_list.Count; i++)
            {
                string dialog = dialog_input_list[i].text;
                dialog_list.Add(dialog);
            }

            bool need_save = false;

            // GetDefaultDialog returns a new list on every call, so inserting the fixed first line
            // here changes no other list. The comparison then lines up index for index with
            // dialog_list.
            List<string> defaultDialog = GetDefaultDialog();

            defaultDialog.Insert(0, UITextCtrl.Instance.dialog_0_str[GameSettingMgr.singleton.language]);
            // The loop runs over the default list's length, eight entries, and indexes dialog_list
            // with the same positions. The first mismatch is enough to require a save.
            for (int i = 0; i < defaultDialog.Count; i++)
            {
                Debug.Log(defaultDialog[i]);
                Debug.Log(dialog_list[i]);
                if (defaultDialog[i] != dialog_list[i])
                {
                    need_save = true;
                    break;
                }
            }

            if (need_save)
            {
                Debug.Log("DialogList Change");
                // Every entry, the fixed first line included, goes through the sensitive-word
                // filter before the list is serialized. What reaches disk is the filtered text,
                // not the raw input.
                for (int i = 0; i < dialog_list.Count; i++)
                {
                    string receive_str = dialog_list[i];
                    receive_str = NetworkMgr.sensitiveWordFilter.FilterSensitiveWord_Chat(receive_str, NetworkMgr.gameLobbyCtrl.UniqueId);
                    dialog_list[i] = receive_str;
                }
                Dictionary<string, object> _dic = new Dictionary<string, object>();
                _dic.Add("DialogList", dialog_list);
                string dialog_str = Json.Serialize(_dic);
                GameDataPersistance.SaveDialogList(dialog_str, need_save);
            }
        }

        /// <summary>
        /// Input from the controller. Confirm on a field moves to the next item, and confirm on a
        /// menu entry closes the panel. Up and Down wrap around menu_count, and Exit jumps to the
        /// last item.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.PickUp:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                        if (currentIndex < dialog_count)
                        {
                            // Newlines typed into a field are removed before it loses focus.
                            string str = dialog_input_list[currentIndex].text;
                            dialog_input_list[currentIndex].text = str.Replace("\n", "");
                            dialog_input_list[currentIndex].DeactivateInputField();
                            // Advancing from the last field lands on the first menu entry, because
                            // dialog_count is always less than menu_count while menu_list has
                            // entries.
                            currentIndex = (currentIndex + 1) % menu_count;
                            ShowSelected();
                        }
                        else
                        {
                            BackToMenu();
                        }
                        Debug.LogWarning("PickUp");
                    }
                    break;
                case InputController.KeyType.Up:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        // Moving up from 0 wraps to the last index, menu_count - 1. This mirrors
                        // the modulo used for Down.
                        if (currentIndex == 0)
                        {
                            currentIndex = menu_count - 1;
                        }
                        else
                        {
                            currentIndex--;
                        }
                        ShowSelected();
                    }
                    break;
                case InputController.KeyType.Down:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        currentIndex = (currentIndex + 1) % menu_count;
                        ShowSelected();
                    }
                    break;
                case InputController.KeyType.EXIT:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        currentIndex = menu_count - 1;
                        ShowSelected();
                    }
                    break;
            }
        }

        /// <summary>
        /// Hovering moves the keyboard/gamepad cursor too, so mouse and controller share one
        /// selection.
        /// </summary>
        public void OnMouseOver(int index)
        {
            currentIndex = index;
            ShowSelected();
        }

        /// <summary>
        /// Clicking only records the index; of all clicked indexes, only 7 closes the panel here.
        /// </summary>
        public void OnMouseCilck(int index)
        {
            currentIndex = index;
            if (currentIndex == 7)
            {
                BackToMenu();
            }
        }

        /// <summary>
        /// Exactly one item is highlighted. A selected field takes input focus and all menu
        /// highlights are hidden. A selected menu entry removes focus from every field and shows
        /// only its own highlight.
        /// </summary>
        private void ShowSelected()
        {
            if (currentIndex < dialog_count)
            {
                dialog_input_list[currentIndex].ActivateInputField();
                for (int i = 0; i < menu_list.Count; i++)
                {
                    menu_list[i].gameObject.SetActive(false);
                }
            }
            else
            {
                for (int i = 0; i < dialog_input_list.Count; i++)
                {
                    dialog_input_list[i].DeactivateInputField();
                }
                for (int i = 0; i < menu_list.Count; i++)
                {
                    // Converts the shared cursor into a menu_list position, e.g. cursor 7 with 7
                    // fields gives menu entry 0.
                    int edit_index = currentIndex - dialog_count;
                    if (i == edit_index)
                    {
                        menu_list[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        menu_list[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the panel and hands control back to the parent UIGameRoom. Saving happens after
        /// the panel is hidden, and GetControl is the last step.
        /// </summary>
        public void BackToMenu()
        {
            for (int i = 0; i < dialog_count; i++)
            {
                dialog_input_list[i].DeactivateInputField();
            }
            transform.localPosition = far_pos;
            transform.gameObject.SetActive(false);
            SaveDialog();
            uiGameRoom.GetControl();
        }

        /// <summary>
        /// Seven localized default lines for the current language. A fresh list is built on each
        /// call, so callers may modify it.
        /// </summary>
        private List<string> GetDefaultDialog()
        {
            List<string> dialog_list = new List<string>();
            dialog_list.Add(UITextCtrl.Instance.dialog_1_str[GameSettingMgr.singleton.language]);
            dialog_list.Add(UITextCtrl.Instance.dialog_2_str[GameSettingMgr.singleton.language]);
            dialog_list.Add(UITextCtrl.Instance.dialog_3_str[GameSettingMgr.singleton.language]);
            dialog_list.Add(UITextCtrl.Instance.dialog_4_str[GameSettingMgr.singleton.language]);
            dialog_list.Add(UITextCtrl.Instance.dialog_5_str[GameSettingMgr.singleton.language]);
            dialog_list.Add(UITextCtrl.Instance.dialog_6_str[GameSettingMgr.singleton.language]);
            dialog_list.Add(UITextCtrl.Instance.dialog_7_str[GameSettingMgr.singleton.language]);
            return dialog_list;
        }
    }

    public class InviteListCtrl : MonoBehaviour
    {
        public Transform grid;
        public TextMeshProUGUI name_text;

        private int m_selected_index = 0;

        private List<InviteUnit> invite_list;

        public GameObject inviteUnitPrefab;
    }
    public class InviteUnit : MonoBehaviour
    {
        public TextMeshProUGUI tips_text;
        public TextMeshProUGUI join_btn_text;
        public UnityEngine.UI.Image selected_image;

        [NonSerialized]
        public GameObject sendMsgObj;

        private bool isCanInput = true;
    }
    public class OnlineCoopUI : MonoBehaviour
    {
        public List<GameObject> menu_list;
        private List<DictionaryOfGameLanguageAndString> menu_name_str_list;
        public TextMeshProUGUI tipsText;

        private DictionaryOfGameLanguageAndString tips_str;

        private DDSystem ddSystem;

        public TextMeshProUGUI dialog_tips_title_text;
        public TextMeshProUGUI dialog_tips_text;

        private int current_index;

        public InviteListCtrl inviteListCtrl;

        public DialogListCtrl dialogListCtrl;

        private int menu_count;

        private bool isCanInput = true;
    }
    public class LanCoopUI : MonoBehaviour
    {
    }
    public class ServerUnitUI : MonoBehaviour
    {

    }

    /// <summary>
    /// Selector for one of five controller slots: slot 0 is the keyboard and slots 1 to 4 are
    /// gamepads.
    /// </summary>
    public class ControllerUnitUI : MonoBehaviour
    {
        /// <summary>
        /// Built on first use by InitTextStr: one keyboard label followed by four gamepad labels,
        /// matching the five slots.
        /// </summary>
        private List<DictionaryOfGameLanguageAndString> controller_name_list;

        /// <summary>
        /// Slots at or above this count are shown as unavailable. It stays 0, so every slot is
        /// greyed, until SelectedController sets it.
        /// </summary>
        private int max_controller_count = 0;

        public TextMeshProUGUI controller_text;
        [NonSerialized]
        public int current_index;

        public TextMeshProUGUI controller_name_text;
        private void InitTextStr()
        {
            if (controller_name_list == null)
            {
                controller_name_list = new List<DictionaryOfGameLanguageAndString>();
                controller_name_list.Add(UITextCtrl.Instance.keyboard_str);
                controller_name_list.Add(UITextCtrl.Instance.gamepad_str);
                controller_name_list.Add(UITextCtrl.Instance.gamepad_str);
                controller_name_list.Add(UITextCtrl.Instance.gamepad_str);
                controller_name_list.Add(UITextCtrl.Instance.gamepad_str);
            }
        }
        /// <summary>
        /// Left and Right cycle current_index through 0..4 with wraparound, refresh the display,
        /// and return the new slot so the caller can store it.
        /// </summary>
        public int HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Left:
                    {
                        if (current_index == 0)
                        {
                            // Moving left from slot 0 wraps to slot 4, the last of the five.
                            current_index = 4;
                        }
                        else
                        {
                            current_index--;
                        }
                    }
                    ChangeController();
                    break;
                case InputController.KeyType.Right:
                    {
                        current_index = (current_index + 1) % 5;
                    }
                    ChangeController();
                    break;
            }
            return current_index;
        }

        /// <summary>
        /// Stores how many controllers are available and redraws the current slot against that
        /// limit.
        /// </summary>
        public void SelectedController(int max_controller_count)
        {
            this.max_controller_count = max_controller_count;
            ChangeController();
        }

        /// <summary>
        /// Redraws the slot label and device name. A slot beyond the available count gets grey text
        /// and no device name. Otherwise the text is white, and for a gamepad slot the device name
        /// is shown when more than one controller is available.
        /// </summary>
        public void ChangeController()
        {
            InitTextStr();

            if (current_index >= max_controller_count)
            {
                controller_text.color = new Color(0.37f, 0.37f, 0.37f);
                controller_name_text.text = "";
            }
            else
            {
                controller_text.color = Color.white;

                if (current_index > 0 && max_controller_count > 1)
                {
                    // Gamepad slot n shows InputManager.Devices[n - 1], because slot 0 is the
                    // keyboard and has no entry in that list.
                    controller_name_text.text = InputManager.Devices[current_index - 1].Name;
                }
                else
                {
                    controller_name_text.text = "";
                }
            }
            // The keyboard label is shown alone; gamepad labels get their slot number appended,
            // e.g. slot 2 shows the gamepad label followed by " 2".
            if (current_index == 0)
            {
                controller_text.text = controller_name_list[current_index][GameSettingMgr.singleton.language];
                return;
            }
            controller_text.text = controller_name_list[current_index][GameSettingMgr.singleton.language] + " " + current_index.ToString();
        }
    }

    /// <summary>
    /// Local co-op lobby. While shown it receives button presses as an Observer of
    /// InputListeningSub. Each device that presses Attack claims the first free player slot, and
    /// the Start entry is enabled once enough players have joined.
    /// </summary>
    public class LocalCoopUI : MonoBehaviour, Observer
    {
        /// <summary>
        /// far_pos moves the panel off screen when it is hidden; tar_pos is its visible position.
        /// </summary>
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);
        private Vector3 tar_pos = new Vector3(0, 0, 0);

        private int menu_count;
        public List<GameObject> menu_list;
        public List<UI_ShowJoinedPlayer> player_list;

        private int current_index;

        [NonSerialized]
        public int max_player_num;

        /// <summary>
        /// isCanStart is recomputed by CheckedIsCanStart after every join or leave. isCanInput
        /// blocks all handling once the panel starts the game, goes back, or hides.
        /// </summary>
        private bool isCanStart = false;
        private bool isCanInput = true;

        /// <summary>
        /// Cleared for two frame ends after each handled press, so one physical press is processed
        /// once.
        /// </summary>
        private bool isListenerInput = true;

        /// <summary>
        /// One entry per player slot, holding the claiming device's index or -1 when the slot is
        /// free. A device's index is its position in InputManager.Devices, and 8 is used for input
        /// with no device (null).
        /// </summary>
        private List<int> controller_index_list;

        private int cur_player_num;

        private DDSystem ddSystem;
        /// <summary>
        /// The menu buttons are set up one frame late, through a coroutine that waits for end of
        /// frame.
        /// </summary>
        private void Start()
        {
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            StartCoroutine(nameof(DelaySetButtom));
        }

        private IEnumerator DelaySetButtom()
        {
            yield return new WaitForEndOfFrame();
            SetMenuButtom();
        }

        /// <summary>
        /// Replaces GameSettingMgr's controller list with all nine controller types, after clearing
        /// the old list, and then has the menu input controller rebuild its buttons.
        /// </summary>
        private void SetMenuButtom()
        {
            GameSettingMgr.singleton.type_list.Clear();
            List<ControllerType> controllerType_list = new List<ControllerType>();
            controllerType_list.Add(ControllerType.Controller_1);
            controllerType_list.Add(ControllerType.Controller_2);
            controllerType_list.Add(ControllerType.Controller_3);
            controllerType_list.Add(ControllerType.Controller_4);
            controllerType_list.Add(ControllerType.Controller_5);
            controllerType_list.Add(ControllerType.Controller_6);
            controllerType_list.Add(ControllerType.Controller_7);
            controllerType_list.Add(ControllerType.Controller_8);
            controllerType_list.Add(ControllerType.KeyBoard);
            GameSettingMgr.singleton.type_list = controllerType_list;

            ddSystem.menuInputCtrl.SetMenuButtom();
        }

        /// <summary>
        /// Which devices may act depends on the key. Attack joins, reroll and Exit need a device
        /// that already holds a slot, and Up/Down/PickUp accept any device only while nobody has
        /// joined.
        /// </summary>
        public void HandleInput(InputController.KeyType input, InputDevice device)
        {
            if (!isCanInput)
            {
                return;
            }
            switch (input)
            {
                case InputController.KeyType.Attack:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                        // A device that already holds a slot returns here, so JoinPlayer is only
                        // reached by devices that have not joined.
                        if (IsCanInputMenu(device))
                        {
                            return;
                        }
                        JoinPlayer(device);
                    }
                    break;
                case InputController.KeyType.SP_ATK:
                case InputController.KeyType.TAB:
                    {
                        if (!IsCanInputMenu(device))
                        {
                            return;
                        }
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ChangeFace(device);
                    }
                    break;
                case InputController.KeyType.Up:
                    {
                        // With players in the lobby, only their devices can move the menu cursor;
                        // with none, any device can.
                        if (cur_player_num != 0 && !IsCanInputMenu(device))
                        {
                            return;
                        }
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        if (current_index == 0)
                        {
                            current_index = menu_count - 1;
                        }
                        else
                        {
                            current_index--;
                        }
                        ShowSelected();
                    }
                    break;
                case InputController.KeyType.Down:
                    {
                        if (cur_player_num != 0 && !IsCanInputMenu(device))
                        {
                            return;
                        }
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        current_index = (current_index + 1) % menu_count;
                        ShowSelected();
                    }
                    break;
                case InputController.KeyType.EXIT:
                    {
                        if (!IsCanInputMenu(device))
                        {
                            return;
                        }
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        LeftPlayer(device);
                    }
                    break;
                case InputController.KeyType.PickUp:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                        // With no players joined, any device can pick Back (index 1); every other
                        // confirm requires a joined device.
                        if (cur_player_num == 0 && current_index == 1)
                        {
                            ConfirmMenu();
                            break;
                        }
                        if (!IsCanInputMenu(device))
                        {
                            return;
                        }
                        ConfirmMenu();
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts only when isCanStart is set. It locks input and records the player count. For
        /// games that are not online, it rebuilds the controller-type list from the occupied slots,
        /// in slot order, before covering the screen with the matching scene load.
        /// </summary>
        private void StartGame()
        {
            if (isCanStart)
            {
                isCanInput = false;
                GameSettingMgr.singleton.player_num = cur_player_num;

                GameSettingMgr.singleton.type_list = new List<ControllerType>();
                
                // One joined player switches the game type to single player before the online
                // check below.
                if (GameSettingMgr.singleton.player_num == 1)
                    GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
                if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
                {
                    for (int i = 0; i < controller_index_list.Count; i++)
                    {
                        int index = controller_index_list[i];
                        if (index != -1)
                        {
                            // With several players each occupied slot contributes
                            // (ControllerType)deviceIndex, which relies on ControllerType's
                            // numeric values matching the stored device indexes. A lone player is
                            // always mapped to Controller_1, whatever device joined.
                            if (cur_player_num > 1)
                            {
                                GameSettingMgr.singleton.type_list.Add((ControllerType)index);
                            }
                            else
                            {
                                GameSettingMgr.singleton.type_list.Add(ControllerType.Controller_1);
                            }
                        }
                    }

                    UIMgr.Instance.sceneChange.transform.localPosition = new Vector3(0, 0, 0);
                    // PVE loads local data. Any other mode goes through the PVP start scene.
                    if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
                    {
                        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LoadDataOnLocal);
                    }
                    else
                    {
                        for (int i = 0; i < controller_index_list.Count; i++)
                        {
                            if (controller_index_list[i] == -1)
                            {
                                continue;
                            }
                            GameRecordData gameRecord = new GameRecordData();
                            gameRecord.user_unique_id = NetworkMgr.gameLobbyCtrl.UniqueId;
                        }
                        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.StartPVPMode);
                    }
                }
            }
        }
        private IEnumerator DelayDestroySystem()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Destroy(ddSystem.gameObject);
        }
        /// <summary>
        /// Only the entry at current_index is highlighted; all other entries among the first
        /// menu_count are turned off.
        /// </summary>
        private void ShowSelected()
        {
            for (int i = 0; i < menu_count; i++)
            {
                if (i == current_index)
                {
                    menu_list[i].gameObject.SetActive(true);
                }
                else
                {
                    menu_list[i].gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Index 0 is Start and index 1 is Back. Any other index does nothing.
        /// </summary>
        private void ConfirmMenu()
        {
            if (current_index == 0)
            {
                StartGame();
            }
            else if (current_index == 1)
            {
                BackToMenu();
            }
        }
        /// <summary>
        /// Blocks input, hides the panel, which also unsubscribes it, and strips the co-op
        /// controller types. The start screen and main-menu input layer are restored afterwards by
        /// DelaySetInput.
        /// </summary>
        private void BackToMenu()
        {
            isCanInput = false;
            Debug.LogWarning("BackToMenu");
            StartCoroutine(nameof(DelaySetInput));
            Hide();
            RemoveCoopControllers();
        }
        /// <summary>
        /// Shows the start screen one frame after leaving, then waits two more frame ends before
        /// switching the input layer to the main menu.
        /// </summary>
        private IEnumerator DelaySetInput()
        {
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.starGameUI.Show();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.MainMenu;
        }
        /// <summary>
        /// PVE can start with any number of players; other modes need at least two. The Start label
        /// turns white when starting is allowed and grey otherwise.
        /// </summary>
        private void CheckedIsCanStart()
        {
            if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                menu_list[0].GetComponentInParent<TextMeshProUGUI>().color = Color.white;
                isCanStart = true;
                return;
            }
            if (cur_player_num >= 2)
            {
                menu_list[0].GetComponentInParent<TextMeshProUGUI>().color = Color.white;
                isCanStart = true;
            }
            else
            {
                isCanStart = false;
                menu_list[0].GetComponentInParent<TextMeshProUGUI>().color = new Color(0.37f, 0.37f, 0.37f);
            }
        }

        /// <summary>
        /// Finds the device's index by walking InputManager.Devices, with 8 for null, and reports
        /// whether any slot holds that index.
        /// </summary>
        private bool IsCanInputMenu(InputDevice device)
        {
            //遍历控制器列表找到device id
            int deviceIndex = 0;

            if (device == null)
                deviceIndex = 8;
            else
            {
                foreach (InputDevice dev in InputManager.Devices)
                {
                    if (dev == device)
                        break;
                    deviceIndex++;
                }
            }
            return controller_index_list.Contains(deviceIndex);
        }

        /// <summary>
        /// Puts the device into the first free slot, shows that slot's player with its stored seed,
        /// and gives the gamepad a short 0.3 rumble. Afterwards it re-checks whether the game can
        /// start.
        /// </summary>
        private void JoinPlayer(InputDevice device)
        {
            //遍历控制器列表找到device id
            int deviceIndex = 0;
            // isGamepad is true only when the device is found in InputManager.Devices; null input
            // is treated as keyboard index 8.
            bool isGamepad = false;
            if (device == null)
            {
                deviceIndex = 8;
                isGamepad = false;
            }
            else
            {
                foreach (InputDevice dev in InputManager.Devices)
                {
                    if (dev == device)
                    {
                        isGamepad = true;
                        ddSystem.joystickCtrl.SoftShakeJoystick(device, 0.3f);
                        break;
                    }
                    deviceIndex++;
                }
            }
            for (int i = 0; i < controller_index_list.Count; i++)
            {
                // A slot already holding this device is released, and the loop then goes on to the
                // next free slot.
                if (controller_index_list[i] == deviceIndex)
                {
                    player_list[i].HidePlayer();
                    controller_index_list[i] = -1;
                    cur_player_num--;
                }
                else if (controller_index_list[i] == -1)
                {
                    controller_index_list[i] = deviceIndex;
                    cur_player_num++;
                    player_list[i].ShowPlayer(GameSettingMgr.singleton.player_seed_list[i], isGamepad);
                    break;
                }
            }
            CheckedIsCanStart();
        }

        /// <summary>
        /// Gives the device's player a new random seed, stored in player_seed_list so StartGame and
        /// later joins see it, and redraws the face from that seed.
        /// </summary>
        private void ChangeFace(InputDevice device)
        {
            //遍历控制器索引列表，找到对应的索引值
            int deviceIndex = 0;

            if (device == null)
                deviceIndex = 8;
            else
            {
                foreach (InputDevice dev in InputManager.Devices)
                {
                    if (dev == device)
                        break;
                    deviceIndex++;
                }
            }
            for (int i = 0; i < controller_index_list.Count; i++)
            {
                if (controller_index_list[i] == deviceIndex)
                {
                    int seed = UnityEngine.Random.Range(-2147483647, 2147483646);
                    GameSettingMgr.singleton.player_seed_list[i] = seed;
                    player_list[i].ChangeFace(seed);
                    break;
                }
            }
        }

        /// <summary>
        /// Frees every slot held by the device and then shifts the remaining players down to the
        /// lowest slots, keeping their order and seeds. If nobody is left, the lobby returns to the
        /// main menu.
        /// </summary>
        private void LeftPlayer(InputDevice device)
        {
            int deviceIndex = 0;
            //遍历控制器索引列表，找到对应的索引值
            if (device == null)
            {
                deviceIndex = 8;
            }
            else
            {
                foreach (InputDevice dev in InputManager.Devices)
                {
                    if (dev == device)
                        break;
                    deviceIndex++;
                }
            }
            for (int i = 0; i < controller_index_list.Count; i++)
            {
                if (controller_index_list[i] == deviceIndex)
                {
                    player_list[i].HidePlayer();
                    controller_index_list[i] = -1;
                    cur_player_num--;
                }
            }
            // Compaction example: slots [3, -1, 8, -1] become [3, 8, -1, -1]. Player 8's old seed
            // moves to slot 1, and slot 2 gets a fresh random seed. The copies taken first keep
            // later reads from seeing values already moved in this loop.
            int idx = 0;
            var oldControllers = new List<int>(controller_index_list);
            var oldSeeds = new List<int>(GameSettingMgr.singleton.player_seed_list);
            for (int i = 0; i < oldControllers.Count; i++)
            {
                if (oldControllers[i] != -1)
                {
                    controller_index_list[i] = -1;
                    controller_index_list[idx] = oldControllers[i];
                    player_list[i].HidePlayer();
                    player_list[idx].ShowPlayer(GameSettingMgr.singleton.player_seed_list[i], true);
                    GameSettingMgr.singleton.player_seed_list[i] = UnityEngine.Random.Range(-2147483647, 2147483646);
                    GameSettingMgr.singleton.player_seed_list[idx] = oldSeeds[i];
                    ++idx;
                }
            }

            CheckedIsCanStart();
            //如果加入的玩家列表为空，则返回到菜单界面
            if (cur_player_num <= 0)
            {
                BackToMenu();
            }
        }

        /// <summary>
        /// Mouse hover moves the shared cursor and plays the change sound only when the index
        /// actually changes.
        /// </summary>
        public void OnOverMenu(int index)
        {
            if (!isCanInput)
                return;
            if (current_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            }
            current_index = index;
            ShowSelected();
        }

        /// <summary>
        /// A click confirms any entry once a player has joined; with nobody joined, only Back
        /// (index 1) is confirmed.
        /// </summary>
        public void OnClickMenu(int index)
        {
            if (!isCanInput)
                return;
            current_index = index;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
            ShowSelected();
            if (cur_player_num > 0)
            {
                ConfirmMenu();
                return;
            }
            if (current_index == 1)
            {
                ConfirmMenu();
            }
        }
        /// <summary>
        /// Resets and opens the lobby: the cursor goes to Start, player panels are laid out, every
        /// slot is emptied, input is routed to the Listener layer, and this panel subscribes for
        /// button notifications.
        /// </summary>
        public void Show(int max_player)
        {
            // The parameter is replaced with 4 at entry, so the four-slot layout is used whatever
            // the caller passes.
            max_player = 4;
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            max_player_num = max_player;
            isCanInput = true;
            menu_count = menu_list.Count;
            current_index = 0;
            gameObject.SetActive(true);
            ShowSelected();
            transform.localPosition = tar_pos;
            controller_index_list = new List<int>();
            List<Vector3> position_list = new List<Vector3>();

            // Panel x positions are spaced 460 apart around the centre, e.g. -690, -230, 230, 690
            // for four players, all at height 70.
            if (max_player_num == 2)
            {
                position_list.Add(new Vector3(-230, 70, 0));
                position_list.Add(new Vector3(230, 70, 0));
            }
            else if (max_player_num == 4)
            {
                position_list.Add(new Vector3(-690, 70, 0));
                position_list.Add(new Vector3(-230, 70, 0));
                position_list.Add(new Vector3(230, 70, 0));
                position_list.Add(new Vector3(690, 70, 0));
            }

            // player_list must hold at least max_player_num panels. Panels past that count are
            // hidden below.
            for (int i = 0; i < max_player_num; i++)
            {
                player_list[i].Show(position_list[i]);
            }

            cur_player_num = 0;
            for (int i = 0; i < player_list.Count; i++)
            {
                player_list[i].HidePlayer();
                if (i >= max_player_num)
                {
                    player_list[i].Hide();
                }
            }

            // One -1 (free) entry per playable slot, so controller_index_list has max_player_num
            // entries.
            if (max_player_num == 2)
            {
                controller_index_list.Add(-1);
                controller_index_list.Add(-1);
            }
            else
            {
                controller_index_list.Add(-1);
                controller_index_list.Add(-1);
                controller_index_list.Add(-1);
                controller_index_list.Add(-1);
            }

            InitTextStr();
            CheckedIsCanStart();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            InputListeningSub.GetInstance().addObserver(this);
        }

        /// <summary>
        /// Moves the panel off screen and unsubscribes from button notifications, without
        /// deactivating the GameObject.
        /// </summary>
        public void Hide()
        {
            isCanInput = false;
            transform.localPosition = far_pos;
            ClearSelfFromSub();
        }
        private void InitTextStr()
        {
            menu_list[0].GetComponentInParent<TextMeshProUGUI>().text = UITextCtrl.Instance.start_str[GameSettingMgr.singleton.language];
            menu_list[1].GetComponentInParent<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
        }
        /// <summary>
        /// Only ButtomWasPressed events are handled. The payload is cast to InputListeningData, and
        /// the debounce coroutine starts right after the press is handled.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.ButtomWasPressed)
            {
                if (!isListenerInput)
                    return;
                InputListeningData inputData = (InputListeningData)obEvent.obj;
                HandleInput(inputData.input_key, inputData.controller);
                StartCoroutine(nameof(WaitSetToListenerInput));
            }
        }

        private IEnumerator WaitSetToListenerInput()
        {
            isListenerInput = false;
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            isListenerInput = true;
        }

        /// <summary>
        /// Unsubscribing here keeps the notifier from holding a destroyed observer.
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
        /// Removes one entry of each type except Controller_1 from GameSettingMgr's list, so only
        /// the first player's controller type remains.
        /// </summary>
        private void RemoveCoopControllers()
        {
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_2);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_3);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_4);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_5);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_6);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_7);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.Controller_8);
            GameSettingMgr.singleton.type_list.Remove(ControllerType.KeyBoard);
        }
    }
}
