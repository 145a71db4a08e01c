/*
 * Drives the game-mode submenu that chooses between a cooperative mode and a party mode for local
 * multiplayer. Show puts the panel on screen, fills the two labels for the current language and
 * highlights the first entry. Keyboard input through HandleInput and mouse events through
 * OnMouseOver and OnMouseClick move cur_index, and a confirm ends in ConfirmMenu. Confirming
 * writes the chosen GameMode into GameSettingMgr and hides both this panel and the start-game UI.
 * After a short delay it opens the local co-op UI with the maximum player count, while Exit only
 * hides the panel and hands control back to the start-game UI's menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Solvenex
{

    public class GameModeUI : MonoBehaviour
    {
        /// <summary>
        /// Looked up on the object named "system" in Start, and its audio manager plays every
        /// navigation sound in this class.
        /// </summary>
        DDSystem ddSystem;
        public List<GameObject> menuList;
        /// <summary>
        /// Cleared by ConfirmMenu and set again by Show, so mouse hover and click are ignored from
        /// a confirm until the next Show.
        /// </summary>
        bool isCanInput = true;
        /// <summary>
        /// menu_count is copied from menuList only in Show, so Up and Down navigation relies on
        /// Show having run first.
        /// </summary>
        int cur_index, menu_count;

        /// <summary>
        /// The hidden state parks the panel far off-screen instead of deactivating it, so
        /// coroutines started on this component keep running after Hide.
        /// </summary>
        Vector3 far_pos = new Vector3(-10000, -10000, 0);
        Vector3 tar_pos = new Vector3(0, 0, 0);

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Left:
                    break;
                case InputController.KeyType.Right:
                    break;
                case InputController.KeyType.Down:
                    // Wraps past the last entry: with two entries, index 1 goes back to 0.
                    cur_index = (cur_index + 1) % menu_count;
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    ShowSelected();
                    break;
                case InputController.KeyType.Up:
                    // Up from the first entry wraps to the last one; from any other entry the
                    // index just drops by one.
                    if (cur_index == 0)
                    {
                        cur_index = menu_count - 1;
                    }
                    else
                    {
                        cur_index = (cur_index - 1) % menu_count;
                    }
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    ShowSelected();
                    break;
                case InputController.KeyType.PickUp:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    ConfirmMenu();
                    break;
                case InputController.KeyType.PreItem:
                    break;
                case InputController.KeyType.NextItem:
                    break;
                case InputController.KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false, false, true);
                    Exit();
                    break;
                default:
                    break;
            }
        }

        public void Show()
        {
            isCanInput = true;
            this.transform.localPosition = tar_pos;
            ChangeLanguage();
            menu_count = menuList.Count;
            cur_index = 0;
            ShowSelected();
        }

        public void Hide()
        {
            this.transform.localPosition = far_pos;
            // Every Hide also shows the start-game UI's menu, which is why both start functions
            // hide that UI again right after calling Hide.
            UIMgr.Instance.starGameUI.ShowMenu();
        }

        void ChangeLanguage()
        {
            // Only the first two entries get labels; each label is the parent's text, while the
            // entry object itself is the highlight that ShowSelected toggles.
            menuList[0].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.adventure_mode_str[GameSettingMgr.singleton.language];
            menuList[1].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.party_mode_str[GameSettingMgr.singleton.language];
        }

        public void ShowSelected()
        {
            for (int i = 0; i < menu_count; i++)
            {
                if (i == cur_index)
                {
                    menuList[i].SetActive(true);
                }
                else
                {
                    menuList[i].SetActive(false);
                }
            }
        }

        public void ConfirmMenu()
        {
            Debug.LogWarning("ConfirmMenu");
            isCanInput = false;
            // Index 0 starts cooperative PVE, 1 starts PVP_Butcher party mode and 2 leaves; any
            // other value does nothing.
            switch (cur_index)
            {
                case 0:
                    StartLocalCoop();
                    break;
                case 1:
                    StartPartyMode();
                    break;
                case 2:
                    Exit();
                    break;
                default:
                    break;
            }
        }
        void StartLocalCoop()
        {
            Hide();
            UIMgr.Instance.starGameUI.Hide();
            GameSettingMgr.singleton.gameMode = GameMode.PVE;
            StartCoroutine(ShowLocalCoopUI(GameSettingMgr.singleton.MaxPlayerNum));
        }

        void StartPartyMode()
        {
            Hide();
            UIMgr.Instance.starGameUI.Hide();
            GameSettingMgr.singleton.gameMode = GameMode.PVP_Butcher;
            StartCoroutine(ShowLocalCoopUI(GameSettingMgr.singleton.MaxPlayerNum));
        }

        IEnumerator ShowLocalCoopUI(int player_num)
        {
            // The co-op UI opens 0.2 s after the menus are hidden, and gameType is set to local
            // multiplayer just before it appears.
            yield return new WaitForSeconds(0.2f);
            GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
            UIMgr.Instance.localCoopUI.Show(player_num);
        }

        void Exit()
        {
            Hide();
        }

        public void OnMouseClick(int index)
        {
            // Once a confirm has cleared isCanInput, further clicks do nothing until Show runs
            // again.
            if (!isCanInput) { return; }
            cur_index = index;
            ShowSelected();
            ConfirmMenu();
        }
        public void OnMouseOver(int index)
        {
            if (!isCanInput) { return; }
            cur_index = index;
            ShowSelected();
        }
    }
}
