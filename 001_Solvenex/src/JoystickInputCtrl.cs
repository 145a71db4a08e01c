/*
 * Runs a gamepad key-binding panel whose rows are action slots followed by reset, save and back
 * buttons. Show copies the saved mapping from DDSystem's inputMapping into a working list and
 * draws each action's button sprite. Directional input or the mouse then moves a highlight over a
 * two-column grid. Choosing an action row starts listening after a short delay. Update then reads
 * the first pressed button of device 0 and binds it, cancels, or opens a same-key prompt when
 * another action already uses that button. Edits stay in the working list until Save hands it to
 * SaveKeyMapping.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Init finds its parts by name, so the object needs a parent with a SettingUI, a scene object
    /// named system carrying a DDSystem, and children named tips and sameKey_tips.
    /// </summary>
    public class JoystickInputCtrl : MonoBehaviour
    {
        /// <summary>
        /// Show sets the panel to this local position; Hide moves it to far_pos, well outside the
        /// view, before deactivating it.
        /// </summary>
        private Vector3 tar_pos = new Vector3(0, 0, 0);
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);
        /// <summary>
        /// The code fixes the row order. Indices 0..14 are actions and match their slot in
        /// key_mapping, 15 is reset, 16 save and 17 back. Action rows need a KeyInfoUI, button rows
        /// need a child named Image, and every row needs a child named action_name.
        /// </summary>
        public List<GameObject> menu_list;

        private int current_index;
        private int menu_count; //一共有几个按鈕
        private DDSystem ddSystem;
        /// <summary>
        /// True while waiting for a new button; while it is set, HandleInput ignores navigation and
        /// MouseOver and MouseClick return at once.
        /// </summary>
        private bool isListenToChangeKey;
        private GameObject tip_obj;
        /// <summary>
        /// Working copy of the whole mapping list; only the first action_count entries are edited
        /// here, and nothing reaches inputMapping until Save.
        /// </summary>
        private List<BindingKey> key_mapping;
        private int action_count;
        private List<DictionaryOfGameLanguageAndString> menu_name_list;
        private DictionaryOfGameLanguageAndString tips_name;
        private InputControlType inputKey;
        /// <summary>
        /// Slot that already held inputKey, stored by CheckIsHadUse and cleared by ChoiceEnd on
        /// confirm.
        /// </summary>
        private int replace_index;
        private SameKeyTips sameKeyTips;
        /// <summary>
        /// Set one frame after the same-key prompt opens; while it is true, Update stops scanning
        /// and HandleInput forwards input to sameKeyTips.
        /// </summary>
        private bool isSameKeyInput;
        private bool isInitTextStr;

        // Start is called before the first frame update
        void Start()
        {
            Init();
        }

        private void Init()
        {
            menu_count = menu_list.Count;
            // Fixed at 15, so rows 0..14 are actions and every row from 15 up is handled as a
            // button.
            action_count = 15;
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (tip_obj == null)
            {
                tip_obj = transform.Find("tips").gameObject;
            }
            if (sameKeyTips == null)
            {
                sameKeyTips = transform.Find("sameKey_tips").GetComponent<SameKeyTips>();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Scanning pauses while the same-key prompt is open, so the buttons used to answer it
            // are not taken as a new binding.
            if (isListenToChangeKey && !isSameKeyInput)
            {
                bool lisenToKeyword = false;
                // Only buttons with a sprite in joystickSprite_mapping can be bound; the first one
                // found pressed this frame, in the dictionary's enumeration order, is used.
                foreach (var item in ddSystem.inputMapping.joystickSprite_mapping.Keys)
                {
                    // With no device connected nothing can be read, so the scan ends and only the
                    // keyboard check below can act.
                    if (InputManager.Devices.Count == 0)
                    {
                        break;
                    }
                    var bin = InputManager.Devices[0].GetControl(item);
                    if (bin != null && bin.WasPressed)
                    {
                        inputKey = item;
                        // Start, Menu, Options, Select, Back, Share and View are never bound:
                        // pressing one hides the prompt and ends listening with the old binding
                        // kept.
                        if (inputKey != InputControlType.Start && inputKey != InputControlType.Menu
                            && inputKey != InputControlType.Options && inputKey != InputControlType.Select
                            && inputKey != InputControlType.Back && inputKey != InputControlType.Share
                            && inputKey != InputControlType.View)
                        {
                            //按鍵為Options和Share時才不會被偵測到
                            CheckIsHadUse();
                        }
                        else
                        {
                            tip_obj.SetActive(false);
                            StartCoroutine(DelayEndChangeKey());
                        }
                        lisenToKeyword = true;
                        break;
                    }
                }
                // When no gamepad button matched, any key or mouse press seen by Unity's legacy
                // Input cancels listening without changing the binding.
                if (!lisenToKeyword)
                {
                    //可能是鍵盤按鍵
                    if (Input.anyKeyDown)
                    {
                        StartCoroutine(DelayHideTips());
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the frame's end before clearing both flags and hiding the prompt, so
        /// HandleInput calls later in this frame still find the panel listening and ignore the
        /// press.
        /// </summary>
        IEnumerator DelayHideTips()
        {
            yield return new WaitForEndOfFrame();
            isSameKeyInput = false;
            isListenToChangeKey = false;
            tip_obj.SetActive(false);
        }

        /// <summary>
        /// Looks for another action whose first binding already equals inputKey. On a match it
        /// stores that slot, opens the prompt and leaves key_mapping unchanged; otherwise the
        /// button is bound at once. Example: editing slot 4 while slot 6 holds the pressed button
        /// sets replace_index to 6 and keeps both bindings until ChoiceEnd.
        /// </summary>
        void CheckIsHadUse()
        {
            for (int i = 0; i < action_count; i++)
            {
                // Only bindings[0] of each slot is compared, and the edited slot is skipped, so
                // pressing its current button simply binds it again.
                if (key_mapping[i].bindings[0] == (int)inputKey && i != current_index)
                {
                    replace_index = i;
                    StartCoroutine(DelaySameKeyInput());
                    sameKeyTips.Show(true);
                    return;
                }
            }
            EndChangeKey(ddSystem.inputMapping.joystickSprite_mapping[inputKey]);
        }

        //一個延遲是為了讓監聽用的Update先一步更新isSameKeyInput變數，再由HandleInput處理輸入
        IEnumerator DelaySameKeyInput()
        {
            yield return new WaitForEndOfFrame();
            isSameKeyInput = true;
        }

        /// <summary>
        /// Closes the same-key choice: both flags clear and the prompt hides whatever the answer.
        /// On confirm, the edited slot gets inputKey as its only binding. The replaced slot gets a
        /// one-element array holding 0 and is drawn with no sprite, so the button stays bound once.
        /// On decline, key_mapping is unchanged.
        /// </summary>
        private void ChoiceEnd(bool isConfirm)
        {
            isListenToChangeKey = false;
            isSameKeyInput = false;
            tip_obj.SetActive(false);
            if (isConfirm)
            {
                key_mapping[current_index] = new BindingKey(new int[] { (int)inputKey });
                key_mapping[replace_index] = new BindingKey(new int[1]);
                menu_list[current_index].GetComponent<KeyInfoUI>().SetInfo(ddSystem.inputMapping.joystickSprite_mapping[inputKey]);
                menu_list[replace_index].GetComponent<KeyInfoUI>().SetInfo((Sprite)null);
            }
        }

        /// <summary>
        /// Outside listening, input moves the highlight or triggers the highlighted row and plays a
        /// sound. During listening only the same-key prompt receives input, and anything else is
        /// dropped.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            if (!isListenToChangeKey)
            {
                switch (input)
                {
                    // Up: 0 wraps to 7 at the foot of the first column, reset (15) goes to 7 and
                    // back goes to 14. Any other row steps to the index before it, so 8 moves to 7
                    // and 16 to 15.
                    case InputController.KeyType.Up:

                        ShowSelected(false);
                        if (current_index == 0)
                        {
                            current_index += 7;
                        }
                        else if (current_index == 15)   //還原
                        {
                            current_index = 7;
                        }
                        else if (current_index == (menu_count - 1))     //退出
                        {
                            current_index = 14;
                        }
                        else
                        {
                            current_index--;
                        }
                        ShowSelected(true);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        break;
                    // Down: 7 goes to reset (15), 14 goes to back, and other rows add one modulo
                    // menu_count; with 18 rows, back (17) wraps to 0.
                    case InputController.KeyType.Down:
                        ShowSelected(false);
                        if (current_index == 7)
                        {
                            current_index = 15;
                        }
                        else if (current_index == 14)
                        {
                            current_index = menu_count - 1;
                        }
                        else
                        {
                            current_index = (current_index + 1) % menu_count;

                        }
                        ShowSelected(true);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        break;
                    // Left and Right swap columns for action rows: 0..6 go to 8..14 (3 goes to
                    // 11), 8..14 go back to 0..6, and 7, which has no partner, goes to 14. On the
                    // button row, Left steps to the previous index, with reset wrapping to back.
                    case InputController.KeyType.Left:
                        ShowSelected(false);
                        if (current_index < action_count)
                        {
                            //是按鍵
                            if (current_index < 7)
                            {
                                //第0列
                                current_index += 8;
                            }
                            else if (current_index == 7)
                            {
                                current_index = 14;
                            }
                            else
                            {
                                //第1列
                                current_index -= 8;
                            }
                        }
                        else if (current_index == 15)    //還原
                        {
                            current_index = menu_count - 1;
                        }
                        else
                        {
                            current_index--;
                        }
                        ShowSelected(true);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        break;
                    // Right uses the same column swap; on the button row it steps to the next
                    // index, with back wrapping to reset (15).
                    case InputController.KeyType.Right:
                        ShowSelected(false);
                        if (current_index < action_count)
                        {
                            //是按鍵
                            if (current_index < 7)
                            {
                                //第0列
                                current_index += 8;
                            }
                            else if (current_index == 7)
                            {
                                current_index = 14;
                            }
                            else
                            {
                                //第1列
                                current_index -= 8;
                            }
                        }
                        else if (current_index == (menu_count - 1))     //退出
                        {
                            current_index = 15;
                        }
                        else
                        {
                            current_index++;
                        }
                        ShowSelected(true);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        break;
                    // Dispatch by index: actions start rebinding, 15 resets, 16 saves and 17
                    // leaves without saving. The click sound plays in every case, even when
                    // ChangeKey does nothing because no device is connected.
                    case InputController.KeyType.PickUp:
                        if (current_index < action_count)
                        {
                            ChangeKey();
                        }
                        else if (current_index == 15)   //還原
                        {
                            ResetToDeafult();
                        }
                        else if (current_index == 16)
                        {
                            //保存
                            Save();
                        }
                        else if (current_index == 17)
                        {
                            ReturnContrlToParent();
                            Hide();
                        }
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                        break;
                    // Leaving by EXIT skips Save, so edits in the working list are lost; Show
                    // rebuilds the list from inputMapping next time.
                    case InputController.KeyType.EXIT:
                        ReturnContrlToParent();
                        Hide();
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                        break;
                }
            }
            else
            {
                if (isSameKeyInput)
                {
                    sameKeyTips.HandleInput(input);
                }
            }
        }

        /// <summary>
        /// Replaces each action slot with a BindingKey built from its default_key_mapping entry,
        /// then redraws every action sprite from the new slots; the defaults stay in the working
        /// list until Save.
        /// </summary>
        private void ResetToDeafult()
        {
            //還原預設
            for (int i = 0; i < action_count; i++)
            {
                var bindings = new BindingKey(ddSystem.inputMapping.default_key_mapping[i]);
                key_mapping[i] = bindings;
            }
            //更新圖案
            for (int i = 0; i < action_count; i++)
            {
                var sprite = ddSystem.inputMapping.GetJoystickInfo(key_mapping[i]);
                menu_list[i].GetComponent<KeyInfoUI>().SetInfo(sprite);
            }
        }

        private void ReturnContrlToParent()
        {
            transform.parent.GetComponent<SettingUI>().isOtherCtrl = false;
        }

        /// <summary>
        /// Passes the whole working list, not only the action slots, to SaveKeyMapping, then closes
        /// the panel.
        /// </summary>
        private void Save()
        {
            //存檔，隱藏UI，將操按住存到kaydefine
            ddSystem.inputMapping.SaveKeyMapping(key_mapping);
            ReturnContrlToParent();
            Hide();
        }

        private void ChangeKey()
        {
            if (InputManager.Devices.Count > 0)
            {
                // The prompt shows at once, but listening starts only after DelayChange, so the
                // press that chose this row, which WasPressed still reports in this frame, is not
                // read as the new button.
                StartCoroutine(DelayChange());
                tip_obj.SetActive(true);
            }
        }

        /// <summary>
        /// Five end-of-frame waits pass before listening begins; during them HandleInput still
        /// accepts navigation and another confirm.
        /// </summary>
        IEnumerator DelayChange()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            isListenToChangeKey = true;
        }

        private void EndChangeKey(Sprite sprite)
        {
            // When a d-pad direction is chosen, the second binding of the matching move action
            // (0..3) is cleared, so that direction is not bound twice. An action with only one
            // binding has no second binding to clear.
            if (inputKey == InputControlType.DPadUp || inputKey == InputControlType.DPadDown
                || inputKey == InputControlType.DPadLeft || inputKey == InputControlType.DPadRight)
            {
                if (inputKey == InputControlType.DPadUp && key_mapping[0].bindings.Length > 1)
                {
                    key_mapping[0].bindings[1] = 0;
                }
                if (inputKey == InputControlType.DPadDown && key_mapping[1].bindings.Length > 1)
                {
                    key_mapping[1].bindings[1] = 0;
                }
                if (inputKey == InputControlType.DPadLeft && key_mapping[2].bindings.Length > 1)
                {
                    key_mapping[2].bindings[1] = 0;
                }
                if (inputKey == InputControlType.DPadRight && key_mapping[3].bindings.Length > 1)
                {
                    key_mapping[3].bindings[1] = 0;
                }
                // Replacing the whole BindingKey leaves the edited slot with one binding, dropping
                // any second one it had.
                key_mapping[current_index] = new BindingKey(new int[] { (int)inputKey });
                //把刪除掉的按鍵改成0
                tip_obj.SetActive(false);
                menu_list[current_index].GetComponent<KeyInfoUI>().SetInfo(sprite);
                StartCoroutine(DelayEndChangeKey());
            }
            else
            {
                //換的不是搖桿鍵
                key_mapping[current_index] = new BindingKey(new int[] { (int)inputKey });
                tip_obj.SetActive(false);
                menu_list[current_index].GetComponent<KeyInfoUI>().SetInfo(sprite);
                StartCoroutine(DelayEndChangeKey());
            }


        }

        /// <summary>
        /// Keeps isListenToChangeKey set through two more frame ends, so input in the frames right
        /// after the binding is not handled as navigation or a click.
        /// </summary>
        IEnumerator DelayEndChangeKey()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            isListenToChangeKey = false;
        }

        /// <summary>
        /// Draws or clears the highlight on current_index: action rows through KeyInfoUI, other
        /// rows by toggling their child named Image. Callers clear with false before changing
        /// current_index and draw with true after, so one row stays highlighted.
        /// </summary>
        private void ShowSelected(bool isShow)
        {
            if (isShow)
            {
                if (current_index < action_count)
                {
                    menu_list[current_index].GetComponent<KeyInfoUI>().BeSelected();
                }
                else
                {
                    menu_list[current_index].transform.Find("Image").gameObject.SetActive(true);
                }
            }
            else
            {
                if (current_index < action_count)
                {
                    menu_list[current_index].GetComponent<KeyInfoUI>().HideSelected();
                }
                else
                {
                    menu_list[current_index].transform.Find("Image").gameObject.SetActive(false);
                }
            }
        }

        public void Show()
        {
            Init();
            InitTextStr();
            // The list object is reused across openings and refilled with every saved entry, not
            // only the action slots, so Save can write it back whole and unsaved edits from the
            // last opening are discarded.
            if (key_mapping == null)
            {
                key_mapping = new List<BindingKey>();
            }
            else
            {
                key_mapping.Clear();
            }
            for (int i = 0; i < ddSystem.inputMapping.key_mapping.Count; i++)
            {
                var bindings = new BindingKey(ddSystem.inputMapping.key_mapping[i]);
                key_mapping.Add(bindings);
            }
            //初始化圖案
            for (int i = 0; i < action_count; i++)
            {
                // Row i is drawn from the saved mapping through the KeyType overload, with i cast
                // to the action type.
                var sprite = ddSystem.inputMapping.GetJoystickInfo((InputController.KeyType)i);
                menu_list[i].GetComponent<KeyInfoUI>().SetInfo(sprite);
            }

            // ChangeLanguage clears every highlight, so after the ShowSelected pair only the back
            // row, the last index, is selected.
            ChangeLanguage();
            ShowSelected(false);
            current_index = menu_count - 1;
            ShowSelected(true);
            gameObject.transform.localPosition = tar_pos;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The null checks let Hide run before Init has found the prompt objects. Clearing both
        /// flags drops a rebind in progress, and the slot keeps its old binding.
        /// </summary>
        public void Hide()
        {
            if (tip_obj != null)
            {
                tip_obj.SetActive(false);
            }
            if (sameKeyTips != null)
            {
                sameKeyTips.Hide();
            }
            gameObject.transform.localPosition = far_pos;
            isListenToChangeKey = false;
            isSameKeyInput = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets each row's label from menu_name_list in the current language, so menu_name_list
        /// needs at least menu_count entries. Action labels turn the two characters backslash and n
        /// into a line break; button labels are used as stored.
        /// </summary>
        private void ChangeLanguage()
        {
            int i = 0;
            for (i = 0; i < action_count; i++)
            {
                menu_list[i].transform.Find("action_name").GetComponent<TMPro.TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language].Replace("\\n", "\n");
                menu_list[i].GetComponent<KeyInfoUI>().HideSelected();
            }
            for (; i < menu_count; i++)
            {
                menu_list[i].transform.Find("action_name").GetComponent<TMPro.TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language];
                menu_list[i].transform.Find("Image").gameObject.SetActive(false);
            }
            tip_obj.transform.Find("tips_str").GetComponent<TMPro.TextMeshProUGUI>().text = tips_name[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// Ignored while listening. The change sound plays only when the pointer enters a different
        /// row; index must be a valid menu_list index.
        /// </summary>
        public void MouseOver(int index)
        {
            if (isListenToChangeKey)
            {
                return;
            }
            if (current_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
            }
            ShowSelected(false);
            current_index = index;
            ShowSelected(true);
        }

        /// <summary>
        /// Same dispatch as PickUp in HandleInput, acting on the row MouseOver last selected;
        /// ignored while listening, including while the same-key prompt is open.
        /// </summary>
        public void MouseClick()
        {
            if (isListenToChangeKey)
            {
                return;
            }
            if (current_index < action_count)
            {
                ChangeKey();
            }
            else if (current_index == 15)   //還原
            {
                ResetToDeafult();
            }
            else if (current_index == 16)
            {
                //保存
                Save();
            }
            else if (current_index == 17)
            {
                ReturnContrlToParent();
                Hide();
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
        }

        /// <summary>
        /// The body runs only on the first call, so later calls keep the first label tables and
        /// prompt strings. Labels are added in menu_list order: 15 action names, then reset, save
        /// and back, 18 in all. The prompt's three strings are stored already resolved for the
        /// language current at that first call. The labels stay per-language tables that
        /// ChangeLanguage reads on each Show.
        /// </summary>
        void InitTextStr()
        {
            if (isInitTextStr)
            {
                return;
            }
            isInitTextStr = true;
            if (menu_name_list == null)
            {
                menu_name_list = new List<DictionaryOfGameLanguageAndString>();
                menu_name_list.Add(UITextCtrl.Instance.up_str);
                menu_name_list.Add(UITextCtrl.Instance.down_str);
                menu_name_list.Add(UITextCtrl.Instance.left_str);
                menu_name_list.Add(UITextCtrl.Instance.right_str);
                menu_name_list.Add(UITextCtrl.Instance.attack_str);
                menu_name_list.Add(UITextCtrl.Instance.special_atk_str);
                menu_name_list.Add(UITextCtrl.Instance.jump_str);
                menu_name_list.Add(UITextCtrl.Instance.use_skill_str);
                menu_name_list.Add(UITextCtrl.Instance.use_item_str);
                menu_name_list.Add(UITextCtrl.Instance.discard_item_str);
                menu_name_list.Add(UITextCtrl.Instance.next_itemOrPage_str);
                menu_name_list.Add(UITextCtrl.Instance.prev_itemOrPage_str);
                menu_name_list.Add(UITextCtrl.Instance.interaction_str);
                menu_name_list.Add(UITextCtrl.Instance.view_status_str);
                menu_name_list.Add(UITextCtrl.Instance.show_dialog_str);
                menu_name_list.Add(UITextCtrl.Instance.reset_default_str);
                menu_name_list.Add(UITextCtrl.Instance.save_str);
                menu_name_list.Add(UITextCtrl.Instance.back_str);
            }
            if (tips_name == null)
            {
                tips_name = UITextCtrl.Instance.replace_key_str;
            }
            sameKeyTips.tips_string = UITextCtrl.Instance.same_key_str[GameSettingMgr.singleton.language];
            sameKeyTips.no_string = UITextCtrl.Instance.no_str[GameSettingMgr.singleton.language];
            sameKeyTips.yes_string = UITextCtrl.Instance.yes_str[GameSettingMgr.singleton.language];
        }
    }
}
