/*
 * Runs a keyboard key-binding panel over one slice of the shared mapping list, where row i edits
 * entry startIndex + i. The 16 action rows are followed by reset, save and back buttons. Show
 * copies the saved mapping from DDSystem's inputMapping into a working list and draws each key.
 * Choosing an action row starts listening one frame later. Update then polls each mapped key
 * through InControl's keyboard provider and binds the first one pressed, cancels, or opens a
 * same-key prompt when another action in the slice already uses it. Nothing is stored until Save
 * hands the whole list to SaveKeyMapping.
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
    public class KeyboardInputCtrl : MonoBehaviour
    {
        /// <summary>
        /// Show sets the panel to this local position; Hide moves it to far_pos, well outside the
        /// view, before deactivating it.
        /// </summary>
        private Vector3 tar_pos = new Vector3(0, 0, 0);
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);
        /// <summary>
        /// The code fixes the row order. Indices 0..15 are actions, 16 is reset, 17 save and 18
        /// back. Action rows need a KeyInfoUI, button rows need a child named Image, and every row
        /// needs a child named action_name.
        /// </summary>
        public List<GameObject> menu_list;

        private int current_index;
        private int menu_count; //一共有几個按鈕
        private DDSystem ddSystem;
        /// <summary>
        /// True while waiting for a new key; while it is set, HandleInput ignores navigation and
        /// MouseOver and MouseClick return at once.
        /// </summary>
        private bool isListenToChangeKey;
        private GameObject tip_obj;
        /// <summary>
        /// Working copy of the whole mapping list; only entries startIndex..startIndex+15 and, for
        /// arrow keys, entries 0..3 are edited here.
        /// </summary>
        private List<BindingKey> key_mapping;
        /// <summary>
        /// Offset of the keyboard slots in key_mapping, set to 31 by Init: row 4 edits entry 35,
        /// and row 15 edits entry 46.
        /// </summary>
        private int startIndex;
        private List<DictionaryOfGameLanguageAndString> menu_name_list;
        private DictionaryOfGameLanguageAndString tips_name;
        private Key inputKey;
        /// <summary>
        /// Absolute list index of the entry that already held inputKey, not a row index.
        /// </summary>
        private int replace_index;
        private SameKeyTips sameKeyTips;
        /// <summary>
        /// Set one frame after the same-key prompt opens; while it is true, Update stops scanning
        /// and HandleInput forwards input to sameKeyTips.
        /// </summary>
        private bool isSameKeyInput;
        private int action_count;
        /// <summary>
        /// Counts down in Update while listening; DelayChange sets it to 0.3 each time listening
        /// begins.
        /// </summary>
        private float delayListenerTime = 0.5f;
        private IKeyboardProvider provider;
        private bool isInitTextStr;

        // Start is called before the first frame update
        void Start()
        {
            Init();
        }

        private void Init()
        {
            menu_count = menu_list.Count;
            startIndex = 31;
            action_count = 16;
            // Re-read on every Init from InControl's InputManager and used to poll single keys in
            // Update.
            provider = InputManager.KeyboardProvider;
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
            // Scanning pauses while the same-key prompt is open, so the keys used to answer it are
            // not taken as a new binding.
            if (isListenToChangeKey && !isSameKeyInput)
            {
                bool lisenToKeyword = false;
                // Only keys with an entry in keyBoardSprite_mapping can be bound; the first one
                // found pressed, in the dictionary's enumeration order, is used.
                foreach (var item in ddSystem.inputMapping.keyBoardSprite_mapping.Keys)
                {
                    if (provider.GetKeyIsPressed(item))
                    {
                        inputKey = item;
                        // Return and the Command keys are never bound; pressing one only ends this
                        // frame's scan and listening goes on. Escape hides the prompt and ends
                        // listening with the old binding kept.
                        if (inputKey != Key.Return
                            && inputKey != Key.Escape && inputKey != Key.Command && inputKey != Key.LeftCommand
                            && inputKey != Key.RightCommand)
                        {
                            CheckIsHadUse();
                        }
                        else
                        {
                            if (inputKey == Key.Escape)
                            {
                                tip_obj.SetActive(false);
                                StartCoroutine(DelayEndChangeKey());
                            }
                        }
                        // Marks the press as handled so the cancel check below does not also run.
                        lisenToKeyword = true;
                        break;
                    }
                }
                //有些按鍵InMHid侦测不到，会刚刚开始进监听时侦测到
                delayListenerTime -= Time.deltaTime;
                if (delayListenerTime < 0.5f)
                {
                    // When no mapped key matched, any key or mouse press seen by Unity's legacy
                    // Input cancels listening without changing the binding.
                    if (!lisenToKeyword)
                    {
                        //可能是搖桿或鍵盤按鍵
                        if (Input.anyKeyDown)
                        {
                            StartCoroutine(DelayHideTips());
                        }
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
        /// Scans entries startIndex to startIndex+action_count-1 (31..46) for another slot whose
        /// first binding equals inputKey, skipping the edited entry. Example: editing row 2 (entry
        /// 33) while entry 40 holds the key stores 40, opens the prompt and leaves both bindings
        /// unchanged. Otherwise the key is bound at once.
        /// </summary>
        void CheckIsHadUse()
        {
            for (int i = startIndex; i < (action_count + startIndex); i++)
            {
                if (key_mapping[i].bindings[0] == (int)inputKey && i != current_index + startIndex)
                {
                    replace_index = i;
                    sameKeyTips.Show(true);
                    StartCoroutine(DelaySameKeyInput());
                    return;
                }
            }
            // inputKey came from this dictionary's own keys, so the lookup finds its key info.
            EndChangeKey(ddSystem.inputMapping.keyBoardSprite_mapping[inputKey]);
        }

        //一個延遲是為了讓監聽用的Update先一步更新isSameKeyInput變數，再由HandleInput處理輸入
        IEnumerator DelaySameKeyInput()
        {
            yield return new WaitForEndOfFrame();
            isSameKeyInput = true;
        }

        /// <summary>
        /// Closes the same-key choice: both flags clear and the prompt hides whatever the answer.
        /// On confirm, the edited entry's first binding becomes inputKey in place, so any other
        /// bindings it has are kept. The replaced entry's first binding becomes 0, and its row,
        /// replace_index - startIndex (40 - 31 = 9 in the example above), is drawn from
        /// default(KeyBoardInfo).
        /// </summary>
        private void ChoiceEnd(bool isConform)
        {
            isListenToChangeKey = false;
            isSameKeyInput = false;
            tip_obj.SetActive(false);
            if (isConform)
            {
                key_mapping[startIndex + current_index].bindings[0] = (int)inputKey;
                key_mapping[replace_index].bindings[0] = 0;
                menu_list[current_index].GetComponent<KeyInfoUI>().SetInfo(ddSystem.inputMapping.keyBoardSprite_mapping[inputKey]);
                // Writes the replaced index and the offset to the Unity console as a warning on
                // every confirm.
                Debug.LogWarning(replace_index.ToString() + " " + startIndex.ToString());
                menu_list[replace_index - startIndex].GetComponent<KeyInfoUI>().SetInfo(default(KeyBoardInfo));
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
                    // Up: 0 wraps to 7 at the foot of the first column, reset (16) goes to 7 and
                    // back goes to 15. Any other row steps to the index before it, so 8 moves to 7
                    // and 17 to 16.
                    case InputController.KeyType.Up:

                        ShowSelected(false);
                        if (current_index == 0)
                        {
                            current_index += 7;
                        }
                        else if (current_index == 16)   //還原
                        {
                            current_index = 7;
                        }
                        else if (current_index == (menu_count - 1))     //退出
                        {
                            current_index = 15;
                        }
                        else
                        {
                            current_index--;
                        }
                        ShowSelected(true);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        break;
                    // Down: 7 goes to reset (16), 15 goes to back, and other rows add one modulo
                    // menu_count; with 19 rows, back (18) wraps to 0.
                    case InputController.KeyType.Down:
                        ShowSelected(false);
                        if (current_index == 7)
                        {
                            current_index = 16;
                        }
                        else if (current_index == 15)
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
                    // Left and Right swap columns for action rows: 0..6 go to 8..14 (2 goes to
                    // 10), 8..15 subtract 8, and 7 goes to 15, so 7 and 15 pair with each other.
                    // On the button row, Left steps to the previous index, with reset wrapping to
                    // back.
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
                                current_index = 15;
                            }
                            else
                            {
                                //第1列
                                current_index -= 8;
                            }
                        }
                        else if (current_index == 16)    //還原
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
                    // index, with back wrapping to reset (16).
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
                                current_index = 15;
                            }
                            else
                            {
                                //第1列
                                current_index -= 8;
                            }
                        }
                        else if (current_index == (menu_count - 1))     //退出
                        {
                            current_index = 16;
                        }
                        else
                        {
                            current_index++;
                        }
                        ShowSelected(true);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        break;
                    // Dispatch by index: actions start rebinding, 16 resets, 17 saves and 18
                    // leaves without saving; the click sound plays in every case.
                    case InputController.KeyType.PickUp:
                        if (current_index < action_count)
                        {
                            ChangeKey();
                        }
                        else if (current_index == 16)   //還原
                        {
                            ResetToDeafult();
                        }
                        else if (current_index == 17)
                        {
                            //保存
                            Save();
                        }
                        else if (current_index == 18)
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
        /// Resets every entry from startIndex to the end of the working list, so
        /// default_key_mapping needs at least as many entries. Only the 16 action rows are then
        /// redrawn, from entries 31..46, and nothing is stored until Save.
        /// </summary>
        private void ResetToDeafult()
        {
            //還原預設
            for (int i = startIndex; i < key_mapping.Count; i++)
            {
                var bindings = new BindingKey(ddSystem.inputMapping.default_key_mapping[i]);
                key_mapping[i] = bindings;
            }
            //更新圖案
            for (int i = 0; i < action_count; i++)
            {
                var keyInfo = ddSystem.inputMapping.GetKeyInfo(key_mapping[i + startIndex]);
                menu_list[i].GetComponent<KeyInfoUI>().SetInfo(keyInfo);
            }
        }

        private void ReturnContrlToParent()
        {
            transform.parent.GetComponent<SettingUI>().isOtherCtrl = false;
        }

        /// <summary>
        /// Passes the whole working list, not only the keyboard slice, to SaveKeyMapping, then
        /// closes the panel.
        /// </summary>
        private void Save()
        {
            //存檔，隱藏UI，將操按住存到kaydefine
            ddSystem.inputMapping.SaveKeyMapping(key_mapping);
            ReturnContrlToParent();
            Hide();
        }

        /// <summary>
        /// No device check is made here; the prompt shows at once and listening begins after
        /// DelayChange.
        /// </summary>
        private void ChangeKey()
        {
            StartCoroutine(DelayChange());
            tip_obj.SetActive(true);
        }

        /// <summary>
        /// One end-of-frame wait keeps the press that chose the row out of this frame's scan.
        /// Listening then starts and the delayListenerTime countdown restarts at 0.3 seconds.
        /// </summary>
        IEnumerator DelayChange()
        {
            yield return new WaitForEndOfFrame();
            isListenToChangeKey = true;
            delayListenerTime = 0.3f;
        }

        private void EndChangeKey(KeyBoardInfo keyInfo)
        {
            // Arrow keys also clear the second binding of list entries 0 to 3, for Up, Down, Left
            // and Right in that order, when that entry has more than one binding. Other keys skip
            // this step.
            if (inputKey == Key.UpArrow || inputKey == Key.DownArrow
                || inputKey == Key.LeftArrow || inputKey == Key.RightArrow)
            {
                if (inputKey == Key.UpArrow)
                {
                    if (key_mapping[0].bindings.Length > 1)
                    {
                        key_mapping[0].bindings[1] = 0;
                    }
                }
                if (inputKey == Key.DownArrow)
                {
                    if (key_mapping[1].bindings.Length > 1)
                    {
                        key_mapping[1].bindings[1] = 0;
                    }
                }
                if (inputKey == Key.LeftArrow)
                {
                    if (key_mapping[2].bindings.Length > 1)
                    {
                        key_mapping[2].bindings[1] = 0;
                    }
                }
                if (inputKey == Key.RightArrow)
                {
                    if (key_mapping[3].bindings.Length > 1)
                    {
                        key_mapping[3].bindings[1] = 0;
                    }
                }

                // Only the first binding of the edited entry is overwritten, so any further
                // bindings it has are kept.
                key_mapping[startIndex + current_index].bindings[0] = (int)inputKey;
                tip_obj.SetActive(false);
                menu_list[current_index].GetComponent<KeyInfoUI>().SetInfo(keyInfo);
                StartCoroutine(DelayEndChangeKey());
            }
            else
            {
                //換的不是搖桿鍵
                key_mapping[startIndex + current_index].bindings[0] = (int)inputKey;
                tip_obj.SetActive(false);
                menu_list[current_index].GetComponent<KeyInfoUI>().SetInfo(keyInfo);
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
            // The list object is reused across openings and refilled with every saved entry, so
            // unsaved edits from the last opening are discarded and Save can write the list back
            // whole.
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
                // Row i is drawn from the working copy's entry i + 31 through GetKeyInfo.
                var keyInfo = ddSystem.inputMapping.GetKeyInfo(key_mapping[i + startIndex]);
                menu_list[i].GetComponent<KeyInfoUI>().SetInfo(keyInfo);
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
        /// flags drops a rebind in progress, and the entry keeps its old binding.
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
            else if (current_index == 16)   //還原
            {
                ResetToDeafult();
            }
            else if (current_index == 17)
            {
                //保存
                Save();
            }
            else if (current_index == 18)
            {
                ReturnContrlToParent();
                Hide();
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
        }

        /// <summary>
        /// The body runs only on the first call, so later calls keep the first label tables and
        /// prompt strings. Labels are added in menu_list order: 16 action names ending with
        /// openMic_str, then reset, save and back, 19 in all. The prompt's three strings are stored
        /// already resolved for the language current at that first call.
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
                menu_name_list.Add(UITextCtrl.Instance.openMic_str);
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
