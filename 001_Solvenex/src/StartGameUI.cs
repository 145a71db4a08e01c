/*
 * Runs the multiplayer start menu: four entries (local co-op, local arena, online co-op, back)
 * chosen by keys through HandleInput or by mouse through OnMouseOver and OnMouseClick. Show resets
 * the menu and fills the labels in the current language, and the selection is shown by activating
 * only the menuList object at cur_index. ConfirmMenu locks input and dispatches on the index. The
 * local entries set the GameSettingMgr type and mode and open the local co-op UI after a short
 * delay, online co-op covers the screen through SceneChange toward GameLobby, and back returns to
 * the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using N;
using Photon.Pun;
using TMPro;
using Photon.Realtime;

namespace Solvenex
{

    public class StartGameUI : MonoBehaviour
    {
        /// <summary>
        /// Selection markers in menu order. Each marker's parent carries the entry's label (see
        /// ChangeLanguage), and the order must match the cases in ConfirmMenu.
        /// </summary>
        public List<GameObject> menuList;
        int cur_index;
        /// <summary>
        /// Set from menuList.Count only in Show, and used by the wrapping navigation, so Show has
        /// to run before keys are handled.
        /// </summary>
        int menu_count;
        DDSystem ddSystem;
        /// <summary>
        /// Input gate. ConfirmMenu, Exit and StartOnlineCoop clear it; Show, and ShowLocalCoopUI
        /// after its delay, set it again.
        /// </summary>
        bool isCanInput = true;
        bool isOtherInput;
        GameModeUI gameModeUI;
        /// <summary>
        /// Hide and HideMenu move panels here instead of deactivating them. The object therefore
        /// stays active, so coroutines started right after hiding, as in StartOnlineCoop, still
        /// run.
        /// </summary>
        Vector3 far_pos = new Vector3(-10000, -10000, 0);
        Vector3 tar_pos = new Vector3(0, 0, 0);
        Transform menuListParent;
        // Start is called before the first frame update
        void Start()
        {
            // References are looked up once, by the object name "system" and by child names.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            gameModeUI = transform.Find("GameModeUI").GetComponent<GameModeUI>();
            menuListParent = transform.Find("menu_list");
        }

        /// <summary>
        /// Every key is ignored while isCanInput is false.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            if (!isCanInput)
            {
                return;
            }
            switch (input)
            {
                case  InputController.KeyType.Down:
                    // Wraps forward: with four entries, index 3 becomes (3+1)%4 = 0.
                    cur_index = (cur_index + 1) % menu_count;
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    ShowSelected();
                    break;
                case InputController.KeyType.Up:
                    // Up from 0 wraps to the last entry (3 of 4). Otherwise cur_index-1 is already
                    // in range, so the modulo leaves it unchanged.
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
                case InputController.KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false, false, true);
                    Exit();
                    break;
            }
        }

        /// <summary>
        /// Activates and centers the panel and its list, re-enables input, refreshes the labels and
        /// selects the first entry.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            transform.localPosition = tar_pos;
            if (menuListParent == null)
            {
                menuListParent = transform.Find("menu_list");
            }
            menuListParent.localPosition = tar_pos;
            isCanInput = true;
            isOtherInput = false;
            menu_count = menuList.Count;
            ChangeLanguage();
            cur_index = 0;
            ShowSelected();
        }

        /// <summary>
        /// Expects at least four menuList entries and writes into the TextMeshPro on each marker's
        /// parent.
        /// </summary>
        private void ChangeLanguage()
        {
            menuList[0].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.local_coop_str[GameSettingMgr.singleton.language];
            menuList[1].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.local_arena_str[GameSettingMgr.singleton.language];
            menuList[2].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.online_coop_str[GameSettingMgr.singleton.language];
            menuList[3].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
        }

        public void Hide()
        {
            transform.localPosition = far_pos;
        }

        /// <summary>
        /// Moves only the list away and leaves the panel in place while a local mode's own UI is
        /// open.
        /// </summary>
        public void HideMenu()
        {
            menuListParent.localPosition = far_pos;
        }

        /// <summary>
        /// Centers the list again and then runs the full Show reset.
        /// </summary>
        public void ShowMenu()
        {
            menuListParent.localPosition = tar_pos;
            Show();
        }

        /// <summary>
        /// Selects and confirms the clicked entry. The click sound plays after ConfirmMenu, whose
        /// input lock does not block it.
        /// </summary>
        public void OnMouseClick(int index)
        {
            if (!isCanInput)
            {
                return;
            }
            cur_index = index;
            ShowSelected();
            ConfirmMenu();
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
        }

        /// <summary>
        /// Plays the change sound only when the pointer moves onto a different entry.
        /// </summary>
        public void OnMouseOver(int index)
        {
            if (!isCanInput)
            {
                return;
            }
            if (cur_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            }
            cur_index = index;
            ShowSelected();
        }

        /// <summary>
        /// Only the marker at cur_index stays active, and all others are turned off.
        /// </summary>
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

        /// <summary>
        /// Locks input before dispatching. An index outside 0–3 leaves input locked with nothing
        /// started.
        /// </summary>
        public void ConfirmMenu()
        {
            isCanInput = false;
            switch (cur_index)
            {
                case 0:
                    StartLocalCoop();
                    break;
                case 1:
                    StartLocalArena();
                    break;
                case 2:
                    StartOnlineCoop();
                    break;
                case 3:
                    Exit();
                    break;
            }
        }

        /// <summary>
        /// Moves this panel off-screen and shows the main menu's list again.
        /// </summary>
        void Exit()
        {
            isCanInput = false;
            Hide();
            UIMgr.Instance.mainMenu.ShowMenu();
        }


        void StartOnlineCoop()
        {
            isCanInput = false;
            Hide();
            StartCoroutine(ShowOnlineCoopUI());
        }

        /// <summary>
        /// After 0.2 s it sets the input layer to IGNORE, the game type to online, and the lobby
        /// controller's command to EnterLobby, then covers toward GameLobby.
        /// </summary>
        private IEnumerator ShowOnlineCoopUI()
        {
            yield return new WaitForSeconds(0.2f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            GameSettingMgr.singleton.gameType = GameType.OnlineMutilPlayer;
            NetworkMgr.punGameLobbyCtrl.gameRoomCommon = PunGameLobbyCtrl.GameRoomCommon.EnterLobby;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.GameLobby);
        }

        void StartLanCoop()
        {
            isCanInput = false;
            Hide();
            StartCoroutine(ShowOnlineCoopUI());
        }

        /// <summary>
        /// Same steps as ShowOnlineCoopUI, but the lobby command is CreateRoom and the game type is
        /// left unchanged.
        /// </summary>
        private IEnumerator ShowLanCoopUI()
        {
            yield return new WaitForSeconds(0.2f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            NetworkMgr.punGameLobbyCtrl.gameRoomCommon = PunGameLobbyCtrl.GameRoomCommon.CreateRoom;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.GameLobby);
        }

        /// <summary>
        /// Local multiplayer in PVE mode. StartLocalArena follows the same path with PVP_Butcher.
        /// </summary>
        void StartLocalCoop()
        {
            HideMenu();
            GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
            GameSettingMgr.singleton.gameMode = GameMode.PVE;
            StartCoroutine(ShowLocalCoopUI(GameSettingMgr.singleton.MaxPlayerNum));
        }

        /// <summary>
        /// Input is locked during the 0.2 s delay and enabled again before the local co-op UI is
        /// shown with player_num.
        /// </summary>
        private IEnumerator ShowLocalCoopUI(int player_num)
        {
            isCanInput = false;
            yield return new WaitForSeconds(0.2f);
            isCanInput = true;
            GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
            UIMgr.Instance.localCoopUI.Show(player_num);
        }

        void StartLocalArena()
        {
            HideMenu();
            GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
            GameSettingMgr.singleton.gameMode = GameMode.PVP_Butcher;
            StartCoroutine(ShowLocalCoopUI(GameSettingMgr.singleton.MaxPlayerNum));
        }
    }
}
