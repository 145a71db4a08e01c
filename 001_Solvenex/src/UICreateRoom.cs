/*
 * Runs the create-room panel, a keyboard and mouse menu of five entries in menu_list: room name
 * (0), game mode dropdown (1), private toggle (2), back (3) and create (4). HandleInput either
 * moves between those entries or, while the mode dropdown is open, walks its items and keeps a
 * two-row scroll window in view. A mode choice only sticks when made inside that dropdown, and
 * OnModeChange otherwise restores the last accepted mode. Create checks that the name is non-blank
 * and unused by any listed room before handing name, privacy and mode index to UIGameLobby.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Hunter.UI;
using RoomStruct = Photon.Realtime.RoomInfo;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Solvenex
{
    public class UICreateRoom : MonoBehaviour
    {
        public TMP_InputField room_name_inputField;
        public UnityEngine.UI.Toggle private_toggle;
        public Hunter.UI.Dropdown modeListDropDown;

        public List<GameObject> menu_list;

        /// <summary>
        /// Index into menu_list of the highlighted entry, from 0 to 4; HideSelected and
        /// ShowSelected act on whatever it holds, so it must change only between those two calls.
        /// </summary>
        private int current_index = 0;

        private int menu_count;

        /// <summary>
        /// Hide parks the panel at far_pos as well as deactivating it, and Show puts it back at
        /// tar_pos, the local origin.
        /// </summary>
        private Vector3 far_pos = new Vector3(10000f, 10000f, 0f);
        private Vector3 tar_pos = new Vector3(0, 0, 0);

        private DDSystem ddSystem;

        /// <summary>
        /// False while hidden; HandleInput and OnModeChange ignore everything until Show sets it
        /// again.
        /// </summary>
        private bool isCanInput = true;

        /// <summary>
        /// True while keys drive the open mode dropdown instead of the main entries.
        /// </summary>
        private bool isSubMenuInput = false;

        private UIGameLobby uiGamelobby;

        /// <summary>
        /// Highlighted item inside the open dropdown, as opposed to cur_mode_selected_index, the
        /// accepted mode that CreateRoom passes on.
        /// </summary>
        private int cur_mode_selecting_index = 0;
        private int mode_select_top_index = 0; //当前滚动条上面剩余项的index;
        private int mode_select_bottom_index = 0;//当前滚动条下面剩余项的index;
        private int mode_select_row_num = 2;//滚动条展示项数

        private int total_mode_num;

        private int cur_mode_selected_index = 0;

        /// <summary>
        /// Toggle items of the dropdown, fetched again each time it opens; the mode helpers below
        /// read them by cur_mode_selecting_index.
        /// </summary>
        private Hunter.UI.Toggle[] serverItemList;

        private Scrollbar server_list_scroll_bar;

        private void Start()
        {
            // menu_list needs at least five entries; Start writes localized labels for indices 0
            // to 4, with entries 1, 3 and 4 labelled through the text under their parent.
            menu_count = menu_list.Count;

            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            uiGamelobby = transform.parent.GetComponent<UIGameLobby>();

            menu_list[0].GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.room_name_str[GameSettingMgr.singleton.language];
            menu_list[1].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.mode_str[GameSettingMgr.singleton.language];
            menu_list[2].GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.private_str[GameSettingMgr.singleton.language];

            menu_list[3].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
            menu_list[4].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.create_str[GameSettingMgr.singleton.language];

            List<string> mode_options = new List<string>();
            mode_options.Add(UITextCtrl.Instance.adventure_mode_str[GameSettingMgr.singleton.language]);
            mode_options.Add(UITextCtrl.Instance.party_mode_str[GameSettingMgr.singleton.language]);
            modeListDropDown.AddOptions(mode_options);
            // total_mode_num counts every option the dropdown now holds and bounds Down and the
            // scrollbar formula while navigating it.
            total_mode_num = modeListDropDown.options.Count;

            // onHide ends dropdown navigation, OnSelectingIndexChanged keeps
            // cur_mode_selecting_index in step with the dropdown, onValueChanged filters mode
            // changes, and onClick covers opening it by mouse.
            modeListDropDown.onHide.AddListener(OnModeDropdownHide);
            modeListDropDown.OnSelectingIndexChanged.AddListener(OnSelectingModeItemChange);
            modeListDropDown.onValueChanged.AddListener(OnModeChange);

            modeListDropDown.onClick.AddListener(OnModeDownListClick);
        }

        public void Show()
        {
            gameObject.SetActive(true);

            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            // The old highlight is cleared before current_index resets to 0, so no stale entry
            // stays lit when the panel reopens.
            transform.localPosition = tar_pos;

            HideSelected();

            isCanInput = true;

            isSubMenuInput = false;

            current_index = 0;

            ShowSelected();
        }

        public void Hide()
        {
            isCanInput = false;

            transform.localPosition = far_pos;

            gameObject.SetActive(false);
        }



        public void HandleInput(InputController.KeyType input)
        {
            if (!isCanInput)
            {
                return;
            }

            // While the dropdown has key focus, input only acts when entry 1 is current; otherwise
            // it is dropped.
            if (isSubMenuInput)
            {
                if (current_index == 1)
                {
                    switch (input)
                    {

                        case InputController.KeyType.Up:
                            {
                                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                                HideSelectedMode();
                                // Up and Down clamp at the first and last option instead of
                                // wrapping, and the old item's hover look is cleared before the
                                // new one is highlighted.
                                if (cur_mode_selecting_index > 0)
                                {
                                    cur_mode_selecting_index = cur_mode_selecting_index - 1;
                                }
                                ShowSelectedMode();
                            }
                            break;
                        case InputController.KeyType.Down:
                            {
                                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                                HideSelectedMode();
                                if (cur_mode_selecting_index < total_mode_num - 1)
                                {
                                    cur_mode_selecting_index = cur_mode_selecting_index + 1;
                                }
                                ShowSelectedMode();
                            }
                            break;
                        case InputController.KeyType.PickUp:
                            {
                                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                                ConfirmSelectedMode();
                            }
                            break;
                        case InputController.KeyType.EXIT:
                            {
                                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                                // EXIT closes the dropdown without picking an item.
                                modeListDropDown.Hide();
                            }
                            break;
                    }


                }
            }
            else
            {
                switch (input)
                {
                    case InputController.KeyType.Up:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelected();
                            // Up moves entries 1 and 2 up one step and sends back (3) to private
                            // (2); name (0) and create (4) stay put.
                            if (current_index > 0 && current_index < 3)
                            {
                                current_index = current_index - 1;
                            }
                            else if (current_index == 3)
                            {
                                current_index = 2;
                            }
                            ShowSelected();
                        }
                        break;
                    case InputController.KeyType.Down:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelected();
                            // Down walks 0 → 1 → 2 → 3 and stops there; create (4) is only reached
                            // by Left or Right from back.
                            if (current_index < 3)
                            {
                                current_index = current_index + 1;
                            }
                            ShowSelected();
                        }
                        break;

                    case InputController.KeyType.Left:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelected();
                            // Left and Right both swap between back (3) and create (4); other
                            // entries ignore them.
                            if (current_index == 3)
                            {
                                current_index = 4;
                            }
                            else if (current_index == 4)
                            {
                                current_index = 3;
                            }
                            ShowSelected();
                        }
                        break;
                    case InputController.KeyType.Right:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelected();
                            if (current_index == 3)
                            {
                                current_index = 4;
                            }
                            else if (current_index == 4)
                            {
                                current_index = 3;
                            }
                            ShowSelected();
                        }
                        break;
                    case InputController.KeyType.EXIT:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelected();
                            // EXIT jumps straight to back and confirms it, which closes the panel.
                            current_index = 3;
                            Confirm();
                        }
                        break;
                    case InputController.KeyType.PickUp:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                            Confirm();
                        }
                        break;
                }

            }


        }

        private void Confirm()
        {
            UnityEngine.Debug.LogWarning("Confirm" + current_index.ToString());
            if (current_index == 0)
            {
                menu_list[current_index].GetComponent<TextColorTransition>().BeSelected();
                // Entry 0 focuses the name field with the caret placed at the end of the text.
                room_name_inputField.ActivateInputField();
                room_name_inputField.MoveTextEnd(true);
            }
            else if (current_index == 1)
            {
                StartSelecteMode();
            }
            else if (current_index == 2)
            {
                menu_list[current_index].GetComponent<TextColorTransition>().BeSelected();
                room_name_inputField.DeactivateInputField();
                // Entry 2 flips the private toggle, unfocuses the name field and returns without
                // moving on.
                private_toggle.isOn = !private_toggle.isOn;
                return;
            }
            else if (current_index == 3)
            {
                room_name_inputField.DeactivateInputField();
                BackToMenu();
            }
            else if (current_index == 4)
            {
                // Entry 4 rejects names that are empty or only whitespace; CreateRoom then checks
                // again for an exact empty string and for duplicates.
                if (string.IsNullOrEmpty(room_name_inputField.text.Trim()))
                {
                    uiGamelobby.ShowTipsAndHide(UITextCtrl.Instance.enter_room_str[GameSettingMgr.singleton.language], Color.red);
                    return;
                }
                room_name_inputField.DeactivateInputField(false);
                CreateRoom();
            }
        }

        private void StartSelecteMode()
        {
            // If the dropdown opens, its first item is highlighted and the scroll window reset to
            // rows 0 to 2; if it does not open, the dropdown is only made interactable again.
            if (modeListDropDown.Show())
            {
                cur_mode_selecting_index = 0;
                serverItemList = modeListDropDown.GetComponentsInChildren<Hunter.UI.Toggle>();
                if (serverItemList != null && serverItemList.Length > cur_mode_selecting_index && serverItemList[cur_mode_selecting_index] != null)
                {
                    serverItemList[cur_mode_selecting_index].Select();
                }
                server_list_scroll_bar = modeListDropDown.GetComponentInChildren<Scrollbar>();
                mode_select_top_index = 0;
                mode_select_bottom_index = mode_select_row_num;
                StartCoroutine(DelayStartSelectedServer());
            }
            else
            {
                modeListDropDown.interactable = true;
            }
        }

        private void OnModeDownListClick()
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
            // Mouse path: opening by click moves the menu to entry 1 and gives the dropdown key
            // focus at once, with no frame delay.
            current_index = 1;
            ShowSelected();
            cur_mode_selecting_index = 0;
            serverItemList = modeListDropDown.GetComponentsInChildren<Hunter.UI.Toggle>();
            if (serverItemList != null && serverItemList.Length > cur_mode_selecting_index && serverItemList[cur_mode_selecting_index] != null)
            {
                serverItemList[cur_mode_selecting_index].Select();
            }
            server_list_scroll_bar = modeListDropDown.GetComponentInChildren<Scrollbar>();
            mode_select_top_index = 0;
            mode_select_bottom_index = mode_select_row_num;
            isSubMenuInput = true;
        }



        private IEnumerator DelayStartSelectedServer()
        {
            // Waits two frames, then keeps the dropdown and its items non-interactable across
            // three end-of-frame waits before giving the dropdown key focus. Until then
            // isSubMenuInput is false, so keys pressed meanwhile still go to the main entries.
            yield return null;
            yield return null;
            modeListDropDown.interactable = false;
            foreach (var serverItem in serverItemList)
            {
                serverItem.interactable = false;
            }
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            isSubMenuInput = true;
            modeListDropDown.interactable = true;
            foreach (var serverItem in serverItemList)
            {
                serverItem.interactable = true;
            }
        }

        private void HideSelectedMode()
        {
            if (serverItemList != null && serverItemList.Length > cur_mode_selecting_index && serverItemList[cur_mode_selecting_index] != null)
            {
                // OnPointerExit with null event data clears the hover look of the item being left.
                serverItemList[cur_mode_selecting_index].OnPointerExit(null);
            }
        }

        private void ConfirmSelectedMode()
        {
            if (cur_mode_selecting_index < serverItemList.Length && serverItemList[cur_mode_selecting_index] != null)
            {
                serverItemList[cur_mode_selecting_index].InternalToggle();
            }

        }

        private void ShowSelectedMode()
        {
            if (serverItemList != null && serverItemList.Length > cur_mode_selecting_index && serverItemList[cur_mode_selecting_index] != null)
            {
                serverItemList[cur_mode_selecting_index].Select();

                // The visible rows run from top to bottom index; stepping past either edge shifts
                // the whole window by one row.
                if (cur_mode_selecting_index < mode_select_top_index || cur_mode_selecting_index > mode_select_bottom_index)
                {
                    if (cur_mode_selecting_index < mode_select_top_index)
                    {
                        mode_select_top_index--;
                        mode_select_bottom_index--;
                    }
                    else
                    {
                        mode_select_top_index++;
                        mode_select_bottom_index++;
                    }
                }
                // Starts at 1 while the window is at the top. With five modes, reaching index 3
                // shifts the window to 1..3, giving 1 - (3 - 2) / (5 - 1 - 2) = 0.5. With two
                // modes the window never shifts and the value stays 1.
                server_list_scroll_bar.value = 1.0f - (float)(mode_select_bottom_index - mode_select_row_num) / (float)(total_mode_num - 1 - mode_select_row_num);
            }
        }

        private void OnModeDropdownHide()
        {
            // Only leaves dropdown navigation when entry 1 is current, removing the highlight
            // found on menu_list[1] or one of its parents.
            if (current_index == 1)
            {
                isSubMenuInput = false;
                menu_list[current_index].GetComponentInParent<TextColorTransition>().HideSelected();
            }
        }

        private void OnSelectingModeItemChange(int index)
        {
            cur_mode_selecting_index = index;
        }

        private void OnModeChange(int index)
        {
            if (!isCanInput)
            {
                return;
            }

            // A change made outside dropdown navigation is undone by writing back the last
            // accepted mode; only changes while navigating it at entry 1 are kept.
            if (!isSubMenuInput || current_index != 1)
            {
                modeListDropDown.value = cur_mode_selected_index;
            }
            else
            {
                cur_mode_selected_index = index;
            }
        }

        private void BackToMenu()
        {
            Hide();
            uiGamelobby.SetControl();
        }

        private void CreateRoom()
        {

            string room_name = room_name_inputField.text;
            bool isPrivate = private_toggle.isOn;

            // Only an exact empty string is refused here; names of only whitespace are stopped
            // earlier in Confirm and MouseClick.
            if (room_name == "")
            {
                uiGamelobby.ShowTipsAndHide(UITextCtrl.Instance.enter_room_str[GameSettingMgr.singleton.language], Color.red);
                return;
            }

            // The duplicate test is an exact, case-sensitive match against the rooms
            // PunGameLobbyCtrl currently lists.
            if (CheckIsHadRoom(room_name))
            {
                string tip = string.Format(UITextCtrl.Instance.same_room_name_str[GameSettingMgr.singleton.language], room_name);
                uiGamelobby.ShowTipsAndHide(tip, Color.red);
                return;
            }

            // The panel hides before UIGameLobby takes over with the name, privacy flag and
            // accepted mode index.
            Hide();
            uiGamelobby.CreateRoom(room_name, isPrivate, cur_mode_selected_index);
        }

        private bool CheckIsHadRoom(string room_name)
        {
            var list = PunGameLobbyCtrl.RoomList;
            RoomStruct[] roomsData = list.ToArray();
            foreach (var roomStruct in roomsData)
            {
                if (roomStruct.Name == room_name)
                {
                    return true;
                }
            }
            return false;
        }

        private void HideSelected()
        {
            // Entries with a TextColorTransition use its highlight; others are highlight objects
            // that are simply switched on or off.
            var ttc = menu_list[current_index].GetComponent<TextColorTransition>();
            if (ttc != null)
            {
                ttc.HideSelected();
            }
            else
            {
                menu_list[current_index].SetActive(false);
            }
        }

        private void ShowSelected()
        {
            var ttc = menu_list[current_index].GetComponent<TextColorTransition>();
            if (ttc != null)
            {
                ttc.BeSelected();
            }
            else
            {
                menu_list[current_index].SetActive(true);
            }
        }

        public void MouseOver(int index)
        {
            // Mouse handlers follow the lobby's IsCanInput flag, not this panel's isCanInput.
            if (!UIMgr.Instance.gameLobbyUI.IsCanInput)
            {
                return;
            }
            HideSelected();
            current_index = index;
            ShowSelected();
        }

        public void MouseClick(int index)
        {
            if (!UIMgr.Instance.gameLobbyUI.IsCanInput)
            {
                return;
            }
            // Clicking create with a blank name shows the tip and leaves the highlight where it
            // was.
            if (index == 4)
            {
                if (string.IsNullOrEmpty(room_name_inputField.text.Trim()))
                {
                    uiGamelobby.ShowTipsAndHide(UITextCtrl.Instance.enter_room_str[GameSettingMgr.singleton.language], Color.red);
                    return;
                }
            }
            HideSelected();
            current_index = index;
            ShowSelected();
            // A click moves the highlight to the clicked entry and confirms it, the same as PickUp
            // on that entry.
            Confirm();
        }
    }
}
