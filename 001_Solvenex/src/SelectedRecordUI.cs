/*
 * Runs the three-button action bar for a chosen save record: index 0 asks to delete, 1 goes back
 * and 2 starts. Keyboard input comes through HandleInput, and mouse hover and clicks through
 * MouseOver and MouseClick. Both paths move current_index, highlight one button and confirm
 * through ConfirmItem, which reports to the parent by Unity messages. While the delete prompt is
 * open, input goes to sameKeyTips and the answer returns through ChoiceEnd. Show must run before
 * any input is handled, because it sets the button count and the texts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;

namespace Solvenex
{
    public class SelectedRecordUI : MonoBehaviour
    {
        /// <summary>
        /// The bar is shown at the parent's origin and hidden by moving it far off-screen.
        /// </summary>
        Vector3 tar_pos = Vector3.zero;
        Vector3 far_pos = new Vector3(-10000, -10000, 0);

        public SameKeyTips sameKeyTips;

        private bool deleteRecordInput = false;

        /// <summary>
        /// Highlight objects, one per button, in the same order as menu_name_list: delete, back,
        /// play.
        /// </summary>
        public List<GameObject> menu_list;

        private List<DictionaryOfGameLanguageAndString> menu_name_list;

        private TextMeshProUGUI tips_text;

        private DictionaryOfGameLanguageAndString tips_string;

        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            recordUI = transform.parent.GetComponent<RecordUI>();
        }

        private int menu_count;
        private int current_index;

        private DDSystem ddSystem;

        private RecordUI recordUI;

        private bool isCanInput = true;

        //处理输入的方法
        //  返回值
        //      0：选择了删除记录
        //      1：选择了返回
        //      2：选择了开始
        public int HandleInput(InputController.KeyType input)
        {
            // While the delete prompt is open, the return value is whatever
            // sameKeyTips.HandleInput returns, not a button index.
            if (deleteRecordInput)
            {
                return sameKeyTips.HandleInput(input);
            }
            
            switch(input)
            {
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                    // Left wraps from the first button to the last. Right wraps using the modulo,
                    // so with three buttons it goes from 2 back to 0.
                    if(current_index == 0)
                    {
                        current_index = (menu_count-1);
                    }
                    else
                    {
                        current_index--;
                    }
                    ShowSelected();
                break;
                case InputController.KeyType.Right:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                    current_index = (current_index + 1) % (menu_count);
                    ShowSelected();
                break;
                case InputController.KeyType.PickUp:
                    ConfirmItem();
                break;

                // EXIT ends the selection without starting, like Back, but plays no click sound.
                case InputController.KeyType.EXIT:
                    transform.parent.BroadcastMessage("SelectedEnd", false);
                break;
            }
            return current_index;
        }

        private void ShowSelected()
        {
            // Deactivates every highlight, then reactivates only the current one.
            for(int i = 0 ; i < menu_count ; i++)
            {
                menu_list[i].SetActive(false);
            }
            if(current_index < menu_count)
            {
                menu_list[current_index].SetActive(true);
            }
        }

        private void ConfirmItem()
        {
            switch(current_index)
            {
                // Delete does not close the bar; it opens the confirmation prompt and routes input
                // there.
                case 0:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString());
                    ShowDeleteTips(true);
                break;
                case 1:
                    transform.parent.BroadcastMessage("SelectedEnd", false);
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                break;
                case 2:
                    transform.parent.BroadcastMessage("SelectedEnd", true);
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                break;
            }
        }

        private void ShowDeleteTips(bool isShow)
        {
            //显示确认删除
            if(isShow)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString());
                sameKeyTips.Show(recordUI.IsCanInput);
                deleteRecordInput =  true;
            }
            else
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                sameKeyTips.gameObject.SetActive(false);
                deleteRecordInput =  false;
            }
        }

        public void Show(bool isCanInput = true)
        {
            menu_count = menu_list.Count;
            this.isCanInput = isCanInput;

            InitTextStr();

            deleteRecordInput = false;

            // Each time the bar opens, the cursor resets to Start, index 2.
            current_index = 2;

            ShowSelected();
            gameObject.SetActive(true);
            transform.localPosition = tar_pos;

            // The tips and button names are re-read in the current language on every Show.
            tips_text.text = tips_string[GameSettingMgr.singleton.language];

            for(int i = 0 ;i < menu_name_list.Count ; i++)
            {
                // Each label is the first text component under the highlight's parent.
                menu_list[i].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language];
            }
        }

        //SelectedRecordUI发送的【Choice End】信息的响应
        // 传入true则代表是选择了确定删除，传入false则代表是选择了取消删除
        private void ChoiceEnd(bool isConfirm)
        {
            // Invoked by name through Unity messaging. Confirming hides the bar and sends
            // SelectedEnd(false) to the parent before Delete. Cancelling only closes the prompt
            // and leaves the bar open.
            ShowDeleteTips(false);
            if(isConfirm == true)
            {
                transform.localPosition = far_pos;
                transform.parent.SendMessage("SelectedEnd",false);
                transform.parent.SendMessage("Delete");
            }
        }

        public void Hide()
        {
            transform.localPosition = far_pos;
        }

        //鼠标在哪个按钮上悬浮
        //传入keyboard代表在哪个按钮上悬浮，并把悬浮传入的下标传递给RecordUI(父类)，让其做出相应处理
        public void MouseOver(int index)
        {
            // Hover is ignored while the prompt is open or input is disabled. The change sound
            // plays only when the index actually changes.
            if (deleteRecordInput)
            {
                return;
            }

            if (!isCanInput)
            {
                return;
            }

            if (current_index != index) {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
            }
            current_index = index;
            ShowSelected();
            HandleMouseOverInputFromChild(index);
        }

        public void MouseClick()
        {
            if (deleteRecordInput)
            {
                return;
            }

            if (!isCanInput)
            {
                return;
            }
            // The parent is told the index before the action is confirmed.
            HandleMouseClickInputFromChild(current_index);
            ConfirmItem();
        }

        private void HandleMouseOverInputFromChild(int index)
        {
            // DontRequireReceiver stops Unity logging an error when no component on the parent
            // handles the message.
            transform.parent.SendMessage("HandleMouseOverInputFromChild",index,SendMessageOptions.DontRequireReceiver);
        }

        private void HandleMouseClickInputFromChild(int index)
        {
            transform.parent.SendMessage("HandleMouseClickInputFromChild",index,SendMessageOptions.DontRequireReceiver);
        }

        void InitTextStr(){
            // Runs only once. The delete prompt text is set only here, so it stays in the language
            // active at the first Show even if the setting changes later.
            if(isInitTextStr)
                return;
            isInitTextStr = true;
            if(tips_text == null)
                tips_text = transform.Find("tips_str").GetComponent<TextMeshProUGUI>();
            tips_string = UITextCtrl.Instance.record_ctrl_str;
            menu_name_list = new List<DictionaryOfGameLanguageAndString>();
            menu_name_list.Add(UITextCtrl.Instance.delete_str);
            menu_name_list.Add(UITextCtrl.Instance.back_str);
            menu_name_list.Add(UITextCtrl.Instance.play_str);
            sameKeyTips.tips_string = UITextCtrl.Instance.delete_record_str[GameSettingMgr.singleton.language];
        }

        private bool isInitTextStr = false;
    }
}
