/*
 * Runs a settings menu panel: navigation keys or pointer events move a highlight over menu_list,
 * and confirming an entry opens one of four sub-panels (game settings, keyboard controls, gamepad
 * controls, staff credits) or closes the panel. While isOtherCtrl is true, HandleInput and
 * HanleInputIsPressed pass input to the open sub-panel chosen by current_index instead of moving
 * the highlight. StaffUI.ReturnContrlToParent, ResetMenu and Exit clear that flag. Each Show looks
 * up child components, builds the localized labels and moves the panel on screen. Exit reverses
 * this and restores the saved input layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class SettingUI : MonoBehaviour
    {
        DDSystem ddSystem;
        [NonSerialized] 
        public InputController.InputLayer lastInputLayer;
        int current_index;
        /// <summary>
        /// tarPos is the panel's on-screen local position. farPos parks the panel, or the menu
        /// column in HideMenu, out of view.
        /// </summary>
        Vector3 tarPos = new Vector3(0,70,0);
        Vector3 farPos = new Vector3(5000,5000,0);
        [NonSerialized]
        public bool isOtherCtrl;
        KeyboardInputCtrl keyboardInputCtrl;
        GameSettingUI gameSettingUI;
        JoystickInputCtrl joystickInputCtrl;
        StaffUI staffUI;

        private GameObject menu_obj;
        /// <summary>
        /// One highlight object per entry, in the order ComfirmItem numbers them (0 to 4). The
        /// parent of each one holds the TextMeshProUGUI label that ChangeLanguage fills.
        /// </summary>
        public List<GameObject> menu_list;
        private int menu_count;
        
        /// <summary>
        /// Localized names built once by InitTextStr, indexed in step with menu_list.
        /// </summary>
        private List<DictionaryOfGameLanguageAndString> menu_name_list;
        private bool isShow;
        void Start()
        {
            // menu_count is set before ResetMenu because ShowSelectItem loops over it.
            menu_count = menu_list.Count;
            Init();
            ResetMenu();
        }

        private void Init()
        {
            // Each reference is looked up only while it is still null, so Start and every Show can
            // call this repeatedly. The lookups depend on a scene object named system and on
            // children named keyboard_control, joystick_control, gameSetting, menu and Staff.
            if(ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if(keyboardInputCtrl == null)
            {
                keyboardInputCtrl = transform.Find("keyboard_control").GetComponent<KeyboardInputCtrl>();
            }
            if(joystickInputCtrl == null)
            {
                joystickInputCtrl = transform.Find("joystick_control").GetComponent<JoystickInputCtrl>();
            }
            if(gameSettingUI == null)
            {
                gameSettingUI = transform.Find("gameSetting").GetComponent<GameSettingUI>();
            }
            if(menu_obj == null)
            {
                menu_obj = transform.Find("menu").gameObject;
            }
            if(staffUI == null)
            {
                staffUI = transform.Find("Staff").GetComponent<StaffUI>();
            }
        }

        public void HanleInputIsPressed(InputController.KeyType input,float value)
        {
            // Only the game settings sub-panel (index 0) receives held-input values. Other indices
            // and the menu itself ignore them.
            if (isOtherCtrl)
            {
                if(current_index == 0)
                {
                    gameSettingUI.HandleInputIsPressed(input, value);
                }
            }
        }

        public void HandleInput(InputController.KeyType input)
        {
            if (isOtherCtrl)
            {
                // Indices 0 to 3 match the sub-panels opened by ComfirmItem. Index 4 never sets
                // isOtherCtrl, so it has no case here.
                switch (current_index)
                {
                    case 0:
                        gameSettingUI.HandleInput(input);
                        break;
                    case 1:
                        keyboardInputCtrl.HandleInput(input);
                        break;
                    case 2:
                        joystickInputCtrl.HandleInput(input);
                        break;
                    case 3:
                        staffUI.HandleInput(input);
                        break;
                }
            }
            else 
            {
                switch (input)
                {
                    case InputController.KeyType.Up:
                        {
                            // From the first entry, Up wraps to the last: with five entries, index
                            // 0 becomes 4. Otherwise it steps back by one, for example 3 to 2.
                            if (current_index == 0)
                            {
                                current_index = menu_count - 1;
                            }
                            else
                            {
                                current_index = (current_index - 1) % menu_count;
                            }
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            ShowSelectItem();
                        }
                        break;
                    case InputController.KeyType.Down:
                        {
                            // Wraps past the end: with five entries, index 4 becomes 0.
                            current_index = (current_index + 1) % menu_count;
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            ShowSelectItem();
                        }
                        break;
                    case InputController.KeyType.PickUp:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                            ComfirmItem();
                        }
                        break;
                    case InputController.KeyType.EXIT:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                            Exit();
                        }
                        break;
                }
            }
        }

        private void ShowSelectItem()
        {
            // Activates only the highlight at current_index and deactivates every other one.
            for (int i = 0; i < menu_count; i++)
            {
                if (i == current_index)
                {
                    menu_list[i].SetActive(true);
                }
                else
                {
                    menu_list[i].SetActive(false);
                }
            }
        }

        public void ComfirmItem()
        {
            // Opens the sub-panel for current_index and hands it input by setting isOtherCtrl. The
            // staff panel also moves the menu column off-screen, which StaffUI.Hide undoes through
            // ShowMenu. Index 4 closes the whole settings panel instead.
            switch (current_index)
            {
                case 0:
                    gameSettingUI.Show();
                    isOtherCtrl = true;
                    break;
                case 1:
                    keyboardInputCtrl.Show();
                    isOtherCtrl = true;
                    break;
                case 2:
                    joystickInputCtrl.Show();
                    isOtherCtrl = true;
                    break;
                case 3:
                    staffUI.Show();
                    HideMenu();
                    isOtherCtrl = true;
                    break;
                case 4:
                    Exit();
                    break;
            }
        }

        public void OnClickItem(int index)
        {
            // Selects the clicked entry first so ComfirmItem acts on it. The click sound is played
            // here because ComfirmItem plays none.
            current_index = index;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
            ComfirmItem();
        }

        public void OnOverItem(int index)
        {
            // Hovers are ignored while a sub-panel owns input. The change sound plays only when
            // the hovered entry differs from the current one, but the highlight is refreshed
            // either way.
            if (isOtherCtrl)
            {
                return;
            }
            if (current_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
            }
            current_index = index;
            ShowSelectItem();
        }

        public void Exit()
        {
            // isShow stops the close sequence from running twice, so a second Exit leaves the
            // input layer untouched.
            if (!isShow)
            {
                return;
            }
            isOtherCtrl = false;
            isShow = false;
            if (gameSettingUI != null)
            {
                gameSettingUI.Hide();
            }

            if (keyboardInputCtrl != null)
            {
                keyboardInputCtrl.Hide();
            }
            if(joystickInputCtrl != null)
            {
                joystickInputCtrl.Hide();
            }
            // Parks the panel off-screen before deactivating it, mirroring Show, which moves it
            // back to tarPos.
            transform.localPosition = farPos;
            gameObject.SetActive(false);
            if (ddSystem != null)
            {
                ddSystem.inputCtrl.inputLayer = lastInputLayer;
            }
        }

        public void HideMenu()
        {
            menu_obj.transform.localPosition = farPos;
        }

        public void ShowMenu()
        {
            menu_obj.transform.localPosition = Vector3.zero;
        }

        public void Show()
        {
            // Order matters here. menu_count and Init come first because InitTextStr,
            // ChangeLanguage and the Hide calls use menu_list and the looked-up components.
            // ChangeLanguage runs on every Show so the labels follow the current language setting.
            // The game settings, keyboard and joystick sub-panels are hidden and the selection is
            // reset, so the panel opens on entry 0 with the menu in control.
            isShow = true;
            menu_count = menu_list.Count;
            Init();
            InitTextStr();
            ChangeLanguage();
            gameObject.SetActive(true);
            menu_obj.SetActive(true);
            gameSettingUI.Hide();
            keyboardInputCtrl.Hide();
            joystickInputCtrl.Hide();
            transform.localPosition = tarPos;
            ResetMenu();
        }

        private void ResetMenu()
        {
            current_index = 0;
            isOtherCtrl = false;
            ShowSelectItem();
        }

        private void ChangeLanguage() 
        {
            // Reads menu_name_list[i] for each entry, so menu_list must not hold more entries than
            // the five names InitTextStr builds.
            for (int i = 0; i < menu_count; i++)
            {
                menu_list[i].transform.parent.GetComponent<TMPro.TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language];
            }
        }

        void InitTextStr() 
        {
            // Built only on the first call. The five names follow the same order as ComfirmItem's
            // cases 0 to 4.
            if (menu_name_list== null) 
            {
                menu_name_list = new List<DictionaryOfGameLanguageAndString>();
                menu_name_list.Add(UITextCtrl.Instance.game_setting_str);
                menu_name_list.Add(UITextCtrl.Instance.keyborad_ctrl_str);
                menu_name_list.Add(UITextCtrl.Instance.gamepad_ctrl_str);
                menu_name_list.Add(UITextCtrl.Instance.staff_str);
                menu_name_list.Add(UITextCtrl.Instance.back_str);
            }
        }

        /// <summary>
        /// 剧情时的staff的UI
        /// </summary>
        public StaffUI ShowStaffOnStroy()
        {
            // Shows the staff credits over a story scene without opening the menu. isShow and
            // isOtherCtrl are left unchanged, and the StaffUI is returned so the caller can work
            // with it directly.
            if (staffUI == null)
            {
                staffUI = transform.Find("Staff").GetComponent<StaffUI>();
                
            }
            gameObject.SetActive(true);
            transform.localPosition = tarPos;
            staffUI.ShowInStory();

            return staffUI;
        }

        /// <summary>
        /// Reverses ShowStaffOnStroy. StaffUI.HideInStroy also calls this object's ShowMenu and
        /// restores the canvas sorting order.
        /// </summary>
        public void HideStaffOnStroy()
        {
            gameObject.SetActive(false);
            transform.localPosition = farPos;
            staffUI.HideInStroy();
        }
    }
}
