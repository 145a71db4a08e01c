/*
 * Runs the in-game pause menu. PauseGame shows it, saves and zeroes MyTime.timeScale outside
 * online multiplayer, and a few frames later gives it the PauseMenu input layer; ResumeGame
 * reverses these steps. Keys reach HandleInput and mouse events reach MenuOver and MenuClick; each
 * moves m_index, ShowSelectItem highlights that entry and ComfirmItem acts on it. Entries 1 and 4
 * first open the sameKeyTips prompt, and ChoiceEnd runs the action only if confirmed. Online,
 * leaving or quitting messages the other players, naming OtherBackToMainMenuCallBack or
 * OtherExitGameCallBack, and a stage-change notification closes the menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Photon.Pun;
using InControl;
namespace Solvenex
{
    public class PauseMenu : MonoBehaviour,Observer
    {
        /// <summary>
        /// Highlight objects, one per entry, in the order ComfirmItem expects: 0 resume, 1 back to
        /// main menu, 2 manual, 3 settings, 4 exit. The parent of each one carries that entry's
        /// TextMeshProUGUI label.
        /// </summary>
        public List<GameObject> menuList;
        private DDSystem ddSystem;
        /// <summary>
        /// Selected entry. ChoiceEnd reads it after confirmation, so it must not change while the
        /// prompt is open; the exitGameInput checks in HandleInput, MenuClick and MenuOver keep it
        /// fixed.
        /// </summary>
        private int m_index;
        private int menu_count;
        /// <summary>
        /// The menu is hidden by moving it to farPos rather than deactivating it, and shown by
        /// moving it back to tarPos.
        /// </summary>
        private Vector3 farPos = new Vector3(-5000, -5000, 0);
        private Vector3 tarPos = new Vector3(0f, 58f, 0f);
        public List<DictionaryOfGameLanguageAndString> menu_name_list;
        public SameKeyTips sameKeyTips;
        /// <summary>
        /// True while the sameKeyTips confirmation is open; keys then go to the prompt instead of
        /// the menu.
        /// </summary>
        private bool exitGameInput;
        public DictionaryOfGameLanguageAndString backToMainMenuTips,exitGameTips;
        /// <summary>
        /// MyTime.timeScale from before the pause, restored on resume. It is never stored as 0, so
        /// resuming cannot leave the game frozen.
        /// </summary>
        private float old_time_scale = 1.0f;
        /// <summary>
        /// Sent to the other players as the receiver path of UI method-call messages, so it has to
        /// match this menu's object path in their scene.
        /// </summary>
        private const string obj_path = "UI_Root/Menu_Canvas/PauseMenu";


        // Start is called before the first frame update
        void Start()
        {   
            menu_count = menuList.Count;
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            // Subscribes so that onNotify can close an open menu before a stage change; OnDestroy
            // removes the subscription.
            BeforeStageChangeSub.getInstance().addObserver(this);
        }
        public void HandleInput(InputController.KeyType input)
        {
            if(isShow == false)
            {
                return;
            }
            if(exitGameInput)
            {
                sameKeyTips.HandleInput(input);
                return;
            }
            switch (input)
            {
                case InputController.KeyType.Down:
                    {
                        m_index = (m_index + 1) % menu_count;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(),false);
                        ShowSelectItem();
                        break;
                    }
                case InputController.KeyType.Up:
                    {
                        // Up wraps from the first entry to the last: with 5 entries, Up from 0
                        // gives 4, and Down from 4 gives (4 + 1) % 5 = 0.
                        if (m_index == 0)
                        {
                            m_index = menu_count - 1;
                        }
                        else
                        {
                            m_index = (m_index - 1) % menu_count;
                        }
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false);
                        ShowSelectItem();
                        break;
                    }
                case InputController.KeyType.PickUp:
                    {
                        ComfirmItem();
                        break;
                    }
                case InputController.KeyType.EXIT:
                    {
                        // The EXIT key closes the menu the same way as the resume entry, but plays
                        // the back sound instead of the click sound.
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false);
                        ResumeGame();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Set by RpcPauseGame and ReShow, cleared on resume or by a stage-change notification; it
        /// stops PauseGame from running twice and ResumeGame from running when nothing is paused.
        /// </summary>
        bool isShow = false;

        /// <summary>
        /// Exposes the saved time scale; ReShow accepts such a value as its argument.
        /// </summary>
        public float OldTimeScale
        {
            get
            {
                return old_time_scale;
            }
        }
        public void PauseGame()
        {
            if(isShow)
            {
                return;
            }
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PauseLudeoEvent);
            // The object has to be active for the StartCoroutine call in RpcPauseGame to run.
            gameObject.SetActive(true);
            RpcPauseGame();
        }
        private void RpcPauseGame()
        {
            if(ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false);
            ddSystem.menuInputCtrl.SetMenuButtom();
            isShow = true;
            ShowMenu();
            // Online multiplayer keeps the clock running, while other modes freeze it. Example: a
            // timeScale of 0.5 is saved and later restored, and a timeScale already at 0 is saved
            // as 1.
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                old_time_scale = MyTime.timeScale;
                if (old_time_scale == 0)
                {
                    old_time_scale = 1.0f;
                }
                MyTime.timeScale = 0;
            }
            ddSystem.joystickCtrl.StopShakeJoystick();
            // The input layer changes only after four end-of-frame waits. Until then MenuClick and
            // MenuOver still see a layer other than PauseMenu and do nothing. HandleInput works at
            // once because it checks isShow.
            StartCoroutine(DalaySetPauseGame());
        }

        /// <summary>
        /// 热显示UI
        /// </summary>
        /// <param name="old_time_scale"></param>
        public void ReShow(float old_time_scale)
        {
            // Redisplays the menu using a time scale supplied by the caller instead of reading
            // MyTime, for example an earlier OldTimeScale. It leaves the sound, the button mode
            // and the input layer unchanged.
            isShow = true;
            ShowMenu();
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                this.old_time_scale = old_time_scale;
                if (this.old_time_scale == 0)
                {
                    this.old_time_scale = 1.0f;
                }
                MyTime.timeScale = 0;
            }
        }
        IEnumerator DalaySetPauseGame()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.PauseMenu;
        }
        public void ResumeGame()
        {
            if(isShow == false)
            {
                return;
            }
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.ResumeLudeoEvent);
            RpcResumeGame();
        }
        private void RpcResumeGame()
        {
            // Clearing isShow first makes HandleInput ignore keys during the four frames before
            // the layer returns to GAME.
            isShow = false;
            // Turns the input method editor off. A failure is only logged and does not stop the
            // resume.
            try
            {
                Win32Help.SetImeEnable(false);
            }
            catch (Exception e)
            {
                Debug.LogError("Set IME Error , " + e);
            }
            Input.imeCompositionMode = IMECompositionMode.Off;
            ddSystem.menuInputCtrl.SetGameButtom();
            HideMenu();
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                // Restores the scale saved at pause time; online play never changed it.
                MyTime.timeScale = old_time_scale;
            }
            StartCoroutine(DalaySetGame());
        }
        IEnumerator DalaySetGame()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
        }
        public void BackToMainMenu(bool ludeoEndgameplay = true)
        {
            // Input is ignored from here on, so no menu action can run during the scene
            // transition.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            HideMenu();
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                // The ludeoEndgameplay flag only matters offline; online, the other players are
                // told instead.
                if (ludeoEndgameplay)
                {
                    ND.LudeoManager.Instance?.EndGameplay();
                }
            }
            else
            {
                // The message names OtherBackToMainMenuCallBack and this menu's path, with the
                // local nickname as its text argument, and is sent to every other player in the
                // room.
                UICallMethodEventMessage icm = new UICallMethodEventMessage();
                icm.method_name = "OtherBackToMainMenuCallBack";
                icm.string_para = NetworkMgr.gameLobbyCtrl.NickName;
                icm.receiver_name = obj_path;
                UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.Others, icm);
            }
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }
        IEnumerator DelayBackToMainMenu()
        {
            // Covers the screen with no scene, waits two seconds, then loads the main menu
            // directly.
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);
            yield return new WaitForSeconds(2.0f);
            UIMgr.Instance.sceneChange.LoadMainMenu();
        }
        /// <summary>
        /// Runs for a player whose peer has left. It saves the profile and game data, flags the
        /// exit for PunGameLobbyCtrl, and shows a yellow tip with the leaver's name for two
        /// seconds. Its name must match the method_name that BackToMainMenu sends.
        /// </summary>
        void OtherBackToMainMenuCallBack(UICallMethodEventMessage evet)
        {
            string name = evet.string_para;
            ddSystem.profileMgr.SaveProfile();
            ddSystem.gameDataMgr.SaveData();
            GameDataPersistance.SaveData();
            PunGameLobbyCtrl.isOtherExitGame = true;
            string exit_str = string.Format(UITextCtrl.Instance.sb_exit_game_str[GameSettingMgr.singleton.language], name);
            // Rooms that are not PVE and hold more than two players use the PvP wording; both
            // branches show the tip the same way.
            if(GameSettingMgr.singleton.gameMode != GameMode.PVE && PhotonNetwork.CurrentRoom.PlayerCount > 2)
            {
                exit_str = string.Format(UITextCtrl.Instance.sb_exit_game_pvp_str[GameSettingMgr.singleton.language], name);
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(exit_str,Color.yellow,2.0f);
            }
            else
            {
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(exit_str, Color.yellow, 2.0f);
                
            }
        }
        IEnumerator DelayChangeScene(SceneChange.LoadScene scene)
        {
            // Waits three seconds, clears the tip text, then covers the screen with the given
            // scene.
            yield return new WaitForSeconds(3);
            UIMgr.Instance.sceneChange.SetTipsStr("",Color.white);
            UIMgr.Instance.sceneChange.Cover(scene);
        }

        private void Setting()
        {
            // Setting and ShowManualUI hand input to the opened screen and record PauseMenu as the
            // layer to return to when it closes.
            UIMgr.Instance.settingUI.lastInputLayer = InputController.InputLayer.PauseMenu;
            UIMgr.Instance.settingUI.Show();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Setting;
        }
        private void ShowManualUI()
        {
            UIMgr.Instance.manualUI.lastInputLayer = InputController.InputLayer.PauseMenu;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.ManualUI;
            UIMgr.Instance.manualUI.Show();
        }
        private void ExitGame()
        {
            // The time scale is reset before quitting. Offline, the profile is saved with the true
            // flag. Online, the other players are first sent the OtherExitGameCallBack message and
            // then the profile is saved.
            MyTime.timeScale = 1.0f;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            Debug.Log("exit game");
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                ddSystem.profileMgr.SaveProfile(true);
            }
            else
            {
                UICallMethodEventMessage icm = new UICallMethodEventMessage();
                icm.method_name = "OtherExitGameCallBack";
                icm.string_para = NetworkMgr.gameLobbyCtrl.NickName;
                icm.receiver_name = obj_path;
                UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.Others, icm);
                ddSystem.profileMgr.SaveProfile();
            }
            Application.Quit();
        }
        /// <summary>
        /// Same as OtherBackToMainMenuCallBack, except that outside PvP rooms of more than two
        /// players it also moves this player to the OffLine scene after three seconds.
        /// </summary>
        void OtherExitGameCallBack(UICallMethodEventMessage evet)
        {
            string name = evet.string_para;
            ddSystem.profileMgr.SaveProfile();
            ddSystem.gameDataMgr.SaveData();
            GameDataPersistance.SaveData();
            PunGameLobbyCtrl.isOtherExitGame = true;
            string exit_str = string.Format(UITextCtrl.Instance.sb_exit_game_str[GameSettingMgr.singleton.language], name);
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE && PhotonNetwork.CurrentRoom.PlayerCount > 2)
            {
                exit_str = string.Format(UITextCtrl.Instance.sb_exit_game_pvp_str[GameSettingMgr.singleton.language], name);
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(exit_str, Color.yellow, 2.0f);
            }
            else
            {
                UIMgr.Instance.sceneChange.SetTipsStrAndDisappear(exit_str, Color.yellow, 2.0f);
                StartCoroutine(DelayChangeScene(SceneChange.LoadScene.OffLine));
            }
        }
        /// <summary>
        /// Closes the confirmation prompt. On confirm, entry 1 returns to the main menu and entry 4
        /// quits; any other index only leaves input ignored. On cancel the menu stays open with the
        /// same selection and input layer.
        /// </summary>
        private void ChoiceEnd(bool isConform)
        {
            sameKeyTips.gameObject.SetActive(false);
            exitGameInput = false;
            if (isConform)
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                if(m_index == 1)
                {
                    BackToMainMenu();
                    return;
                }
                if(m_index == 4)
                {
                    ExitGame();
                    return;
                }
            }
        }
        public void MenuClick(int index)
        {
            // Mouse selection is accepted only while the application has focus, the input layer is
            // already PauseMenu and no confirmation is open.
            if(UIMgr.Instance.isFocuse == false)
            {
                return;
            }
            if(ddSystem.inputCtrl.inputLayer != InputController.InputLayer.PauseMenu)
            {
                return;
            }
            if(exitGameInput)
            {
                return;
            }
            m_index = index;
            ShowSelectItem();
            ComfirmItem();
        }
        public void MenuOver(int index)
        {
            if(UIMgr.Instance.isFocuse == false)
            {
                return;
            }
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.PauseMenu)
            {
                return;
            }
            if (exitGameInput)
            {
                return;
            }
            // A hover moves the highlight and plays the change sound, even when the index is
            // unchanged.
            m_index = index;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false);
            ShowSelectItem();
        }
        private void ShowMenu()
        {
            // ddSystem is fetched here as well, in case Start has not run yet.
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            transform.localPosition = tarPos;
            InitTextStr();
            ResetMenu();
            
        }
        public void HideMenu()
        {
            // Also closes the settings and manual screens and any open confirmation, so hiding
            // from a sub-screen leaves nothing behind.
            UIMgr.Instance.settingUI.Exit();
            UIMgr.Instance.manualUI.Hide();
            exitGameInput = false;
            if (sameKeyTips != null)
            {
                sameKeyTips.Hide();
            }
            transform.localPosition = farPos;
        }
        private void ShowSelectItem()
        {
            // Only the entry at m_index is active; all the others are switched off.
            for (int i = 0; i < menu_count; i++)
            {
                if (i == m_index)
                {
                    menuList[i].SetActive(true);
                }
                else
                {
                    menuList[i].SetActive(false);
                }
            }
        }
        private void ComfirmItem()
        {
            // Cases follow the entry order set in InitTextStr; indices outside 0 to 4 do nothing.
            switch (m_index)
            {
                case 0:
                    {
                        ResumeGame();
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false);

                        break;
                    }
                case 1:
                    {
                        // Entries 1 and 4 only open a confirmation; the action runs later in
                        // ChoiceEnd, using the same m_index.
                        sameKeyTips.tips_string = backToMainMenuTips[GameSettingMgr.singleton.language];
                        sameKeyTips.Show();
                        exitGameInput = true;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString(), false);

                        break;
                    }
                case 3:
                    {
                        Setting();
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false);
                        break;
                    }
                case 2:
                    {
                        ShowManualUI();
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false);
                        break;
                    }
                case 4:
                    {
                        sameKeyTips.tips_string = exitGameTips[GameSettingMgr.singleton.language];
                        sameKeyTips.Show();
                        exitGameInput = true;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString(), false);


                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        private void ResetMenu()
        {
            // Each time the menu is shown it starts on entry 0, resume, and relabels the entries
            // in the current language.
            m_index = 0;
            menu_count = menuList.Count;
            ShowSelectItem();
            ChangeLanguage();
        }
        public void onNotify(ObEvent obEvent)
        {
            // Unity's == reports a destroyed component as null, so a notification that arrives
            // after destruction is dropped.
            if(this == null)
            {
                return;
            }
            if(this.transform == null)
            {
                return;
            }
            if (this.gameObject == null)
            {
                return;
            }
            if (obEvent.type == ObEventType.BeforeStageChange)
            {
                // Closes an open menu like RpcResumeGame, but sets the GAME layer at once instead
                // of after four frames, and then calls IgnoreInput.
                if (isShow == false)
                {
                    return;
                }
                isShow = false;
                Input.imeCompositionMode = IMECompositionMode.Off;
                ddSystem.menuInputCtrl.SetGameButtom();
                Input.imeCompositionMode = IMECompositionMode.Off;
                HideMenu();
                if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
                {
                    MyTime.timeScale = old_time_scale;
                }
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
                ddSystem.inputCtrl.IgnoreInput();
            }
        }
        public void ClearSelfFromSub()
        {
            BeforeStageChangeSub.getInstance().removeObserver(this);
        }
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        private void ChangeLanguage()
        {
            for (int i = 0; i < menu_count; i++)
            {
                // Each label sits on the parent of its highlight object; menu_name_list needs at
                // least menu_count entries.
                menuList[i].transform.parent.GetComponent<TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language];
            }
        }
        private void OnApplicationFocus(bool focusStatus)
        {
            // Focus changes are ignored in the Windows editor.
            if(Application.platform == RuntimePlatform.WindowsEditor)
            {
                return;
            }
            if(focusStatus == false)
            {
                // Losing focus pauses the game only during gameplay, not while another menu or
                // input layer is active.
                if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.GAME)
                {
                    return;
                }
                PauseGame();
            }
            else
            {
                // Regaining focus resumes only in online multiplayer, where the clock was never
                // stopped, and hides the local hero's dialog; offline the menu stays open.
                if(GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
                {
                    ResumeGame();
                    Hero hero = ddSystem.GetLocalPlayer();
                    if(hero!= null)
                    {
                        hero.HideDialogMsgUI();
                    }
                }
            }
        }

        private bool isInitTextStr = false;
        /// <summary>
        /// Runs once. It replaces the inspector values of menu_name_list and the two tip strings
        /// with UITextCtrl's, in the order ComfirmItem uses.
        /// </summary>
        private void InitTextStr()
        {
            if (isInitTextStr)
            {
                return;
            }
            isInitTextStr = true;
            menu_name_list = new List<DictionaryOfGameLanguageAndString>();
            menu_name_list.Add(UITextCtrl.Instance.resume_str);
            menu_name_list.Add(UITextCtrl.Instance.back_to_menu_str);
            menu_name_list.Add(UITextCtrl.Instance.manual_str);
            menu_name_list.Add(UITextCtrl.Instance.options_str);
            menu_name_list.Add(UITextCtrl.Instance.exit_game_str);
            backToMainMenuTips = UITextCtrl.Instance.back_to_menu_confitm_str;
            exitGameTips = UITextCtrl.Instance.left_game_str;

        }
    }
} 
