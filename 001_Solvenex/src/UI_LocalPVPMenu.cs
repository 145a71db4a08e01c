/*
 * Mode-selection menu for local play. Show resets the selection and, half a second later,
 * subscribes to InputListeningSub, so button presses arrive through onNotify with their device and
 * reach HandleInput. Up and Down cycle the entries, and the name and intro texts follow the
 * highlighted one. Confirming entry 0 starts PVE, either by handing input to the local co-op
 * screen or by switching to single-controller game buttons. The last entry covers the screen to
 * load the main menu. Mouse hover and click go through OnMenuOver and OnMenuClick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using InControl;
namespace Solvenex
{
    public class UI_LocalPVPMenu : MonoBehaviour,Observer
    {
        public TextMeshProUGUI mode_name_text, mode_intro_text;
        public List<GameObject> menu_list;
        /// <summary>
        /// Blocks only mouse hover and click; key input through HandleInput is not checked against
        /// it.
        /// </summary>
        private bool isCanInput = true;
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);
        private Vector3 tar_pos = new Vector3(0, 0, 0);
        private int current_index;
        private int menu_count;

        private DDSystem ddSystem;
        [SerializeField] List<string> mode_intro_str_list;
        [SerializeField] List<string> mode_name_str_list;
        /// <summary>
        /// Once set, every key press is passed to the local co-op UI instead of this menu.
        /// </summary>
        bool isOtherInput;

        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            Show();
            // The menu button mode is set one frame after Show.
            StartCoroutine(DelaySetButtom());
        }
        IEnumerator DelaySetButtom()
        {
            yield return new WaitForEndOfFrame();
            SetMenuButtom();
        }
        void SetMenuButtom()
        {
            // Lets the keyboard and four controllers drive the menu.
            GameSettingMgr.singleton.type_list.Clear();
            List<ControllerType> list = new List<ControllerType>();
            list.Add(ControllerType.KeyBoard);
            list.Add(ControllerType.Controller_1);
            list.Add(ControllerType.Controller_2);
            list.Add(ControllerType.Controller_3);
            list.Add(ControllerType.Controller_4);
            GameSettingMgr.singleton.type_list= list;
            ddSystem.menuInputCtrl.SetMenuButtom();
        }
        void SetGameInput()
        {
            // For single-player PVE only the first controller is kept before switching to game
            // buttons.
            GameSettingMgr.singleton.type_list.Clear();
            List<ControllerType> list = new List<ControllerType>();
            list.Add(ControllerType.Controller_1);
            GameSettingMgr.singleton.type_list = list;
            ddSystem.menuInputCtrl.SetGameButtom();
        }
        IEnumerator DelaySetInput()
        {
            // The input layer switches to Listener half a second after Show, and only then is this
            // object subscribed for button notifications.
            yield return new WaitForSeconds(0.5f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            InputListeningSub.GetInstance().addObserver(this);
        }
        public void onNotify(ObEvent obEvent)
        {
            if(obEvent.type == ObEventType.ButtomWasPressed)
            {
                // The payload is cast to InputListeningData, which carries the key and the device
                // that pressed it.
                InputListeningData data = (InputListeningData)obEvent.obj;
                HandleInput(data.input_key,data.controller);
            }
        }
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }
        private void HandleInput(InputController.KeyType input, InputDevice device)
        {
            if(isOtherInput)
            {
                UIMgr.Instance.localCoopUI.HandleInput(input, device);
                return;
            }
            switch (input)
            {
                case InputController.KeyType.Down:
                    current_index = (current_index + 1) % menu_count;
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false);
                    ShowSelected();
                    break;
                case InputController.KeyType.Up:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false);
                    // Up wraps from the first entry to the last: with three entries, 0 becomes 2.
                    // Down wraps from 2 back to 0.
                    if (current_index == 0)
                    {
                        current_index = menu_count - 1;
                    }
                    else
                    {
                        current_index -= 1;
                    }
                    ShowSelected();
                    break;
                case InputController.KeyType.PickUp:
                    Confirm();
                    break;
            }
        }
        private void ShowSelected()
        {
            for (int i = 0; i < menu_count;i++)
            {
                if (i == current_index)
                {
                    menu_list[current_index].gameObject.SetActive(true);
                    // The last entry, back to main menu, has no mode description, so both texts
                    // are cleared.
                    if(current_index != menu_count - 1)
                    {
                        mode_name_text.text = mode_name_str_list[current_index];
                        mode_intro_text.text = mode_intro_str_list[current_index];
                    }
                    else
                    {
                        mode_name_text.text = "";
                        mode_intro_text.text = "";
                    }

                }
                else
                {
                    menu_list[i].gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Index 0, local PVE, and the last entry, back to main menu, act on confirm; the other indices do nothing here.
        /// </summary>
        private void Confirm()
        {
            if (current_index == 0)
            {
                isCanInput = false;
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false);

                StartLocalPVE();
            }
            else if (current_index == menu_count - 1)
            {
                BackToMainMenu();
            }
        }
        private void StartLocalPVE()
        {
            GameSettingMgr.singleton.gameMode = GameMode.PVE;
            // Local multiplayer moves on to the co-op player screen; any other game type switches
            // to game buttons for one controller.
            if(GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                ShowLocalCoopUI();
            }
            else
            {
                SetGameInput();
            }
        }
        private void BackToMainMenu()
        {
            isCanInput = false;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }
        private void ShowLocalCoopUI()
        {
            Hide();
            StartCoroutine(DelayShowLocalCoopUI());
        }
        IEnumerator DelayShowLocalCoopUI()
        {
            // After 0.2 seconds the input layer becomes Listener, the co-op screen opens with 4 as
            // its argument, and isOtherInput starts forwarding keys to it.
            yield return new WaitForSeconds(0.2f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            UIMgr.Instance.localCoopUI.Show(4);
            isOtherInput = true;
        }
        private void Hide()
        {
            // The menu is hidden by moving it off-screen, so the object stays active and the
            // coroutine started right after Hide still runs.
            transform.localPosition = far_pos;
        }
        public void Show()
        {
            gameObject.SetActive(true);
            transform.localPosition = tar_pos;
            isCanInput = true;
            isOtherInput = false;
            menu_count = menu_list.Count;
            ChangeLanguage();
            current_index = 0;
            ShowSelected();
            StartCoroutine(DelaySetInput());
        }
        private void ChangeLanguage()
        {
            // Labels the first three entries: two mode names from the serialized list and the
            // localized back-to-menu text. The menu therefore needs at least three entries.
            menu_list[0].transform.parent.GetComponent<TextMeshProUGUI>().text = mode_name_str_list[0];
            menu_list[1].transform.parent.GetComponent<TextMeshProUGUI>().text = mode_name_str_list[1];
            menu_list[2].transform.parent.GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.back_to_menu_str[GameSettingMgr.singleton.language];
        }
        public void OnMenuOver(int index)
        {
            if (isCanInput == false)
            {
                return;
            }
            // The change sound plays only when the hovered entry differs from the current one.
            if (current_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false);
            }
            current_index = index;
            ShowSelected();
        }
        public void OnMenuClick(int index)
        {
            if (isCanInput == false)
            {
                return;
            }
            // A click selects and confirms in one step, and plays the click sound for any entry.
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false);
            current_index = index;
            ShowSelected();
            Confirm();
        }
    }
}
