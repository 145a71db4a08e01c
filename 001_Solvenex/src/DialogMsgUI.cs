/*
 * Runs a radial quick-message menu for a hero. It offers up to eight preset phrases, picked by
 * number keys, by a stick direction or by mouse, and sent over the network. Phrases come from
 * saved JSON or from localized defaults and are pushed into the DialogMsgUnit slots on Awake.
 * ShowDialogUI arms input and starts a 0.3 s delay that Update counts down before Show moves the
 * menu onscreen. HandleInput and HandleInputKeyUp drive the selection, and SelectedEnd hides the
 * menu and, after checks on the owner and the input layer, issues the RpcSendDialog call.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace Solvenex
{
    public class DialogMsgUI : MonoBehaviour
    {
        public List<DialogMsgUnit> dialog_list;

        /// <summary>
        /// Slot index 0–7 currently highlighted. Show resets it to 0, and SelectedEnd sends only
        /// when it is above 0.
        /// </summary>
        int current_index;

        /// <summary>
        /// Phrases actually shown and sent, in slot order. SelectedEnd compares them against
        /// default_list to set the network flag.
        /// </summary>
        private List<string> dialog_str_list;

        private Vector3 tar_pos = Vector3.zero;
        private Vector3 far_pos = new Vector3(10000, 10000, 0);

        [System.NonSerialized]
        public Hero owner;
        DDSystem ddSystem;

        public List<KeySpriteUI> key_list;

        private List<string> default_list;

        /// <summary>
        /// Seconds since ShowDialogUI armed the delayed open. Show runs once this exceeds 0.3.
        /// </summary>
        float waitToShowTimer;

        bool isWaitToShow;

        /// <summary>
        /// Real-time stamp of the last accepted direction input. Direction repeats closer than 0.15
        /// s to it are dropped.
        /// </summary>
        float lastDirInputTimer;

        /// <summary>
        /// Set by Show and cleared by Hide. While it is set, ShowDialogUI does not restart the
        /// delay.
        /// </summary>
        bool isHadShow;

        /// <summary>
        /// Gate for every input handler. ShowDialogUI turns it on before the menu is actually
        /// visible, and Hide turns it off.
        /// </summary>
        bool isCanInput;

        // Use this for initialization
        void Awake()
        {
            // Init needs only saved data and localized text, not ddSystem, so it can run before
            // the system lookup.
            Init();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        void Init()
        {
            GetDialogList();

            // Slots beyond the phrase count keep whatever text they had, and phrases beyond the
            // slot count are not shown.
            for (int i = 0; i < dialog_list.Count; i++)
            {
                if (i < dialog_str_list.Count)
                {
                    dialog_list[i].SetTips(dialog_str_list[i]);
                }
            }

            // A separate default list is kept so SelectedEnd can tell whether a phrase is still
            // the stock one.
            default_list = GetDefaultDialog();
        }

        /// <summary>
        /// Refreshes the key prompt on each slot. On keyboard, every slot but the last shows the
        /// key bound to enum value 21 plus its index, unrotated. On joystick, those slots all show
        /// the DialogRight button rotated -45 + 45·i degrees, so slot 0 is at -45 and slot 2 at 45.
        /// The last slot shows the Dialog_show binding in both modes.
        /// </summary>
        private void UpdateTipsKey(bool isKeyBoard)
        {
            if (isKeyBoard)
            {
                for (int i = 0; i < key_list.Count; i++)
                {
                    if (i == key_list.Count - 1)
                    {
                        key_list[i].SetInfo(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.Dialog_show));
                    }
                    else
                    {
                        InputController.KeyType key_type = (InputController.KeyType)(21 + i);

                        key_list[i].SetInfo(ddSystem.inputMapping.GetKeyInfo(key_type));

                        Quaternion q = Quaternion.Euler(new Vector3(0, 0, 0));
                        key_list[i].transform.localRotation = q;
                    }
                }
            }
            else
            {
                for (int i = 0; i < key_list.Count; i++)
                {
                    if (i == key_list.Count - 1)
                    {
                        key_list[i].SetInfo(ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.Dialog_show));
                    }
                    else
                    {
                        key_list[i].SetInfo(ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.DialogRight));
                        Quaternion q = Quaternion.Euler(new Vector3(0, 0, -45 + i * 45));

                        key_list[i].transform.localRotation = q;
                    }
                }
            }
        }

        void GetDialogList()
        {
            // A saved list needs a top-level "DialogList" array. If that array is missing or is
            // not a list, the localized defaults are used instead. Entries are converted with
            // ToString.
            if (GameDataPersistance.IsHadSaveDialog())
            {
                string content = GameDataPersistance.GetDialogList();
                Dictionary<string, object> Json_dict = MiniJSON.Json.Deserialize(content) as Dictionary<string, object>;
                List<object> list = Json_dict["DialogList"] as List<object>;

                if (list != null)
                {
                    dialog_str_list = list.ConvertAll<string>(x => x.ToString());
                }
                else
                {
                    dialog_str_list = GetDefaultDialog();
                }
            }
            else
            {
                dialog_str_list = GetDefaultDialog();
            }
        }

        /// <summary>
        /// Builds eight phrases in the current language, one per slot, in slot order 0–7.
        /// </summary>
        private List<string> GetDefaultDialog()
        {
            List<string> list = new List<string>();

            list.Add(UITextCtrl.Instance.dialog_0_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_1_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_2_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_3_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_4_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_5_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_6_str[GameSettingMgr.singleton.language]);
            list.Add(UITextCtrl.Instance.dialog_7_str[GameSettingMgr.singleton.language]);

            return list;
        }
        
        /// <summary>
        /// Releasing a direction key confirms the current highlight, but only once the owner's
        /// direction value is back to zero. Releasing one of two held directions therefore sends
        /// nothing.
        /// </summary>
        public void HandleInputKeyUp(InputController.KeyType input)
        {
            if (isCanInput == false)
            {
                return;
            }

            switch (input)
            {
                case InputController.KeyType.DialogUp:
                case InputController.KeyType.DialogDown:
                case InputController.KeyType.DialogLeft:
                case InputController.KeyType.DialogRight:
                    if(owner.DialogInputDirValue.IsZero == false)
                    {
                        return;
                    }

                    SelectedEnd();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Activates the object at once but delays the visible open. Calling again while the menu
        /// is shown or waiting changes nothing.
        /// </summary>
        public void ShowDialogUI()
        {
            gameObject.SetActive(true);

            if (isHadShow == false && isWaitToShow == false)
            {
                isWaitToShow = true;
                waitToShowTimer = 0;

                isCanInput = true;
            }
        }

        /// <summary>
        /// Number keys Dialog_0–Dialog_7 pick a slot directly and confirm it. Direction keys only
        /// move the highlight. Dialog_show and EXIT close the menu while the owner reports it open.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            if(isCanInput == false)
            {
                return;
            }

            switch (input)
            {
                case InputController.KeyType.Dialog_0:
                    current_index = 0;
                    SelectedEnd();

                    // UpdateTipsKey runs after SelectedEnd has already hidden the menu, switching
                    // the prompts back to keyboard keys.
                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_1:
                    current_index = 1;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_2:
                    current_index = 2;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_3:
                    current_index = 3;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_4:
                    current_index = 4;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_5:
                    current_index = 5;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_6:
                    current_index = 6;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.Dialog_7:
                    current_index = 7;
                    SelectedEnd();

                    UpdateTipsKey(true);
                    break;
                case InputController.KeyType.DialogUp:
                case InputController.KeyType.DialogDown:
                case InputController.KeyType.DialogLeft:
                case InputController.KeyType.DialogRight:
                    // Throttles direction input. After a direction is accepted at 10.00 s, another
                    // at 10.10 s is ignored because less than 0.15 s has passed.
                    if ((Time.realtimeSinceStartup - lastDirInputTimer) < 0.15)
                    {
                        return;
                    }
                    lastDirInputTimer = Time.realtimeSinceStartup;

                    UpdateTipsKey(false);

                    CalShowSelected();
                    ShowSelected();
                    break;
                case InputController.KeyType.Dialog_show:
                case InputController.KeyType.EXIT:
                    if (owner != null && owner.isShowDialogListUI == true)
                    {
                        Hide();
                    }

                    break;
                default: break;
            }
        }

        public bool IsInput { get { return isCanInput; } }

        void Update()
        {
            // Opens once the delay passes 0.3 s. Show clears isWaitToShow, so this fires once per
            // ShowDialogUI.
            if (isWaitToShow == true)
            {
                waitToShowTimer += Time.deltaTime;

                if (waitToShowTimer > 0.3f)
                {
                    Show();
                }
            }
        }

        /// <summary>
        /// Marks the owner as showing the list and interrupts its current talk before displaying.
        /// Resetting lastDirInputTimer means any direction input in the first 0.15 s after opening
        /// is ignored.
        /// </summary>
        void Show()
        {
            if (owner != null)
            {
                owner.isShowDialogListUI = true;

                owner.InterruptTalking();
            }

            isHadShow = true;

            current_index = 0;

            this.gameObject.SetActive(true);

            transform.localPosition = tar_pos;

            isWaitToShow = false;

            lastDirInputTimer = Time.realtimeSinceStartup;

            ShowSelected();
        }

        /// <summary>
        /// Clears every state flag so the next ShowDialogUI starts from scratch, and both moves the
        /// object offscreen and deactivates it.
        /// </summary>
        public void Hide()
        {
            isHadShow = false;
            isCanInput = false;
            isWaitToShow = false;

            transform.localPosition = far_pos;
            gameObject.SetActive(false);

            if (owner != null)
            {
                owner.isShowDialogListUI = false;
            }
        }

        /// <summary>
        /// Turns the owner's direction input into a slot index. Each axis takes the larger of its
        /// two opposing values, with a sign, so left 0.8 and right 0.2 give x = -0.8. Pure axes map
        /// straight: up gives 4, right 2, left 6, and down or no input 1. Otherwise the angle picks
        /// a 45° sector. For example, (1,1) is 45° and selects 3, and (-1,-1) is -135° and selects
        /// 7. An angle exactly on a sector edge such as 22.5° matches no branch and keeps the
        /// previous index.
        /// </summary>
        void CalShowSelected()
        {
            if (owner == null)
            {
                return;
            }

            Vector3 dir = Vector3.zero;

            dir.x = owner.DialogInputDirValue.left > owner.DialogInputDirValue.right ? -owner.DialogInputDirValue.left : owner.DialogInputDirValue.right;
            dir.y = owner.DialogInputDirValue.up > owner.DialogInputDirValue.down ? owner.DialogInputDirValue.up : -owner.DialogInputDirValue.down;

            if (dir.x == 0)
            {
                if (dir.y > 0)
                {
                    current_index = 4;
                }
                else
                {
                    current_index = 1;
                }
            }
            else if (dir.y == 0)
            {
                if (dir.x > 0)
                {
                    current_index = 2;
                }
                else
                {
                    current_index = 6;
                }
            }
            else
            {
                float rad = Mathf.Atan2(dir.y, dir.x);

                if (rad > 67.5f * Mathf.Deg2Rad && rad < 112.5f * Mathf.Deg2Rad)
                {
                    current_index = 4;
                }
                else if (rad > 22.5f * Mathf.Deg2Rad && rad < 67.5f * Mathf.Deg2Rad)
                {
                    current_index = 3;
                }
                else if (rad > -22.5f * Mathf.Deg2Rad && rad < 22.5f * Mathf.Deg2Rad)
                {
                    current_index = 2;
                }
                else if (rad > -67.5f * Mathf.Deg2Rad && rad < -22.5f * Mathf.Deg2Rad)
                {
                    current_index = 1;
                }
                else if (rad > -112.5f * Mathf.Deg2Rad && rad < -67.5f * Mathf.Deg2Rad)
                {
                    if (rad > -60.0f * Mathf.Deg2Rad)
                    {
                        current_index = 1;

                    }
                    else
                    {
                        current_index = 7;
                    }
                    
                }
                else if (rad > -157.5f * Mathf.Deg2Rad && rad < -112.5f * Mathf.Deg2Rad)
                {
                    current_index = 7;
                }
                else if (rad > 112.5f * Mathf.Deg2Rad && rad < 157.5f * Mathf.Deg2Rad)
                {
                    current_index = 5;
                }
                else if (rad > 157.5f * Mathf.Deg2Rad || rad < -157.5f * Mathf.Deg2Rad)
                {
                    current_index = 6;
                }
            }
        }

        /// <summary>
        /// Highlights only the slot at current_index and clears every other slot. An index past the
        /// slot count clears them all.
        /// </summary>
        void ShowSelected()
        {
            for (int i = 0; i < dialog_list.Count; i++)
            {
                if (i == current_index)
                {
                    dialog_list[i].BeSelected();
                }
                else
                {
                    dialog_list[i].HideSelected();
                }
            }
        }

        /// <summary>
        /// used in editor
        /// </summary>
        public void SelectedEnd()
        {
            // The menu is hidden before any check, so confirming always closes it even when
            // nothing is sent.
            Hide();

            // Nothing is sent for a hero this client does not own, while the hero is already
            // talking, or while input is set to IGNORE.
            if (owner.IsOwner == false)
            {
                return;
            }

            if (owner.m_isTalking == true)
            {
                return;
            }

            if (ddSystem.inputCtrl.inputLayer == InputController.InputLayer.IGNORE)
            {
                return;
            }

            // Slot 0 is never sent; indexes 1–7 are.
            if (current_index > 0)
            {
                bool isCanNetSend = false;

                // isCanNetSend is true only when the chosen phrase, trimmed, still equals the
                // localized default for that slot. A custom saved phrase passes false.
                if (default_list[current_index].Trim().Equals(dialog_str_list[current_index].Trim()))
                {
                    isCanNetSend = true;
                }

                if(current_index < dialog_str_list.Count)
                {
                    // RpcTarget.All delivers the call to every client, this one included, with the
                    // phrase text, the flag and the slot index.
                    owner.photonView.RPC("RpcSendDialog", Photon.Pun.RpcTarget.All, dialog_str_list[current_index], isCanNetSend, current_index);
                }
            }
        }

        /// <summary>
        /// Hovering only moves the highlight. OnMouseClick selects and confirms, like a number key.
        /// </summary>
        public void OnMouseOver(int index)
        {
            if(isCanInput == false)
            {
                return;
            }
            
            current_index = index;
            ShowSelected();
        }

        public void OnMouseClick(int index)
        {
            if (isCanInput == false)
            {
                return;
            }

            current_index = index;

            SelectedEnd();
        }
    }
}
