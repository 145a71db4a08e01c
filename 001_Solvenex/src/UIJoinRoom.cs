/*
 * Runs the join-room dialog, which has three entries in menu_list: index 0 is the room-name input
 * field, 1 is Back and 2 is Join. UILobbyRoomList opens it through Show with the selected room's
 * name and forwards keys to HandleInput while the dialog is open. Mouse hover and click events
 * come in through MouseOver and MouseClick. Keys and mouse both move current_index with a
 * HideSelected then ShowSelected pair, so the old highlight is cleared before the new one is
 * drawn. Confirm either puts focus in the input field or hides the dialog and reports the outcome
 * through uiLobbyRoomList.JoinRoomConfirmEnd.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

namespace Solvenex{
    public class UIJoinRoom : MonoBehaviour
    {
        public TMP_InputField room_name_inputField;
        /// <summary>
        /// Entry 0 needs a TextMeshProUGUI and a TextColorTransition, because Start and Confirm use
        /// both. Entries 1 and 2 take their label text from a sibling under the same parent. An
        /// entry without a TextColorTransition is highlighted by switching it active or inactive.
        /// </summary>
        public List<GameObject> menu_list;
        /// <summary>
        /// Holds 0 for the input field, 1 for Back and 2 for Join. HandleInput returns it to its
        /// caller.
        /// </summary>
        private int current_index;

        /// <summary>
        /// Found lazily in Start or Show, whichever runs first. Show activates the object, so on
        /// the first opening Show runs before Start.
        /// </summary>
        DDSystem ddSystem = null;
        public UILobbyRoomList uiLobbyRoomList;
        bool isCanInput = true;

        // Start is called before the first frame update
        void Start()
        {
            
            if(ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            // Each label is chosen from the localized string arrays by the language index in
            // GameSettingMgr.
            menu_list[0].GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.room_name_str[GameSettingMgr.singleton.language];
            menu_list[1].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
            menu_list[2].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.join_str[GameSettingMgr.singleton.language];

        }

        /// <summary>
        /// Returns current_index as it stands after the key has been handled.
        /// </summary>
        public  int HandleInput(InputController.KeyType input)
        { 
            switch (input)
            {
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    HideSelected();
                    // Left and Right both swap the two buttons (1 becomes 2, 2 becomes 1). On the
                    // input row the index stays at 0, but the sound still plays and the highlight
                    // is redrawn.
                    if (current_index == 1)
                    {
                        current_index = 2;
                    }
                    else if (current_index == 2)
                    {
                        current_index = 1;
                    }
                    ShowSelected();

                    break;

                case InputController.KeyType.Right:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    HideSelected();
                    if (current_index == 1)
                    {
                        current_index = 2;
                    }
                    else if (current_index == 2)
                    {
                        current_index = 1;
                    }
                    ShowSelected();

                    break;

                case InputController.KeyType.Up:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    // Up jumps from either button straight to the input row.
                    if (current_index != 0)
                    {
                        HideSelected();
                        current_index = 0;
                        ShowSelected();
                    }
                    
                    break;
                    
                case InputController.KeyType.Down:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    // Down acts only from the input row and always lands on Back (1).
                    if(current_index == 0)
                    {
                        HideSelected();
                        current_index = 1;
                        ShowSelected();
                    }
                    
                    break;

                case InputController.KeyType.PickUp:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    Confirm();

                    break;

                // EXIT behaves like choosing Back: the index is forced to 1 before Confirm, so the
                // dialog closes as a cancel.
                case InputController.KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    HideSelected();
                    current_index = 1;
                    Confirm();

                    break;
            }
            return current_index;
        }

        void HideSelected()
        {
            // Clears the highlight of whichever entry current_index points to, so it must run
            // before the index changes.
            TextColorTransition textColorTransition = menu_list[current_index].GetComponent<TextColorTransition>();
            if(textColorTransition!=null)
            {
                textColorTransition.HideSelected();
            }
            else
            {
                menu_list[current_index].SetActive(false);
            }
            // Leaving the input row also takes keyboard focus away from the field, so keys for
            // navigation no longer type into it. The caret is placed at the end without a
            // selection.
            if(current_index==0)
            {
                room_name_inputField.MoveTextEnd(false);
                room_name_inputField.DeactivateInputField();

            }
        }
        void ShowSelected()
        {

            TextColorTransition textColorTransition = menu_list[current_index].GetComponent<TextColorTransition>();
            if (textColorTransition != null)
            {
                textColorTransition.BeSelected();
            }
            else
            {
                menu_list[current_index].SetActive(true);
            }
        }

        /// <summary>
        /// Index 0 starts editing, index 1 cancels, and any other index joins.
        /// </summary>
        void Confirm()
        {
            
            if(current_index==0)
            {
                // Keeps the input row highlighted while it is being edited.
                menu_list[current_index].GetComponent<TextColorTransition>().BeSelected();
                room_name_inputField.ActivateInputField();
                room_name_inputField.MoveTextEnd(true);
            }
            else
            {
                bool isConfirm = false;
                
                if(current_index==1)
                {
                    isConfirm = false;
                }
                else
                {
                    isConfirm = true;
                }
                
                string room_name = room_name_inputField.text;
                if(isConfirm)
                {
                    // An empty name on Join shows a red tip and returns early, so the dialog stays
                    // open with the same selection.
                    if(room_name=="")//房間名稱為空檢查
                    {
                        UIMgr.Instance.gameLobbyUI.ShowTipsAndHide(UITextCtrl.Instance.enter_room_str[GameSettingMgr.singleton.language], Color.red);
                        return;
                    }
                    // The dialog hides before reporting back. JoinRoomConfirmEnd then clears the
                    // list's flag that was routing keys here.
                    this.Hide();
                    uiLobbyRoomList.JoinRoomConfirmEnd(isConfirm, room_name);
                }
                else
                {
                    this.Hide();
                    // Cancelling still passes the typed name, with isConfirm set to false.
                    uiLobbyRoomList.JoinRoomConfirmEnd(isConfirm, room_name);
                }

            }

        }

        /// <summary>
        /// Opens the dialog prefilled with the room name. Show("") puts the selection on the input
        /// row (0). Show("Room1") puts it on Join (2), so a single confirm joins at once.
        /// </summary>
        public void Show(string room_name)
        {
            gameObject.SetActive(true);
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            room_name_inputField.text = room_name;
            room_name_inputField.ActivateInputField();

            // Clears the highlight left over at the index from the previous opening before the new
            // index is set.
            HideSelected();
            if(room_name=="")
            {
                current_index = 0;
            }
            else
            {
                current_index = 2;
            }
            ShowSelected();

            
        }

        public void Hide()
        {
            gameObject.SetActive(false);

        }

        /// <summary>
        /// The index comes from the hovered entry. The sound plays only when the hover moves to a
        /// different entry.
        /// </summary>
        public void MouseOver(int index)
        {
            if (!isCanInput)//太早输入不合格
            {
                return;
            }
            if (current_index != index)//避免重复播放
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);

            }
            HideSelected();
            current_index = index;
            ShowSelected();
        }

        /// <summary>
        /// Selects the clicked entry and confirms it at once, so clicking the input row starts
        /// editing and clicking a button acts straight away.
        /// </summary>
        public void MouseClick(int index)
        {
            if (!isCanInput)//太早输入不合格
            {
                return;
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
            ShowSelected();

            current_index = index;
            ShowSelected();
            Confirm();
        }


    }

}
