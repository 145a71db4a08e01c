/*
 * Runs the title screen: a press-any-key prompt, then a vertical menu whose entries are, in the
 * order InitTextStr fills their labels, continue, single player, multiplayer, manual, an entry
 * handled by LudeoManager, options and exit. Update calls Init every frame until it finishes; Init
 * reads the saved profile and the profile version to decide whether continuing is possible, then
 * picks the starting entry. Keyboard input through HandleInput and mouse events through MenuClick
 * and MenuOver move m_index and skip unavailable entries. A confirm ends in ComfirmItem, which
 * switches the input layer and opens the matching screen or scene load. While the multiplayer
 * submenu is open, isOtherInput forwards input to it until ShowMenu clears the flag.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;
using MiniJSON;
using ND;
using static Solvenex.InputController;

namespace Solvenex
{
    public class MainMenu : MonoBehaviour
    {
        public List<GameObject> menuList;
        /// <summary>
        /// Only this transform moves between tarPos (shown) and farPos (hidden); the rest of the
        /// object stays where it is.
        /// </summary>
        public Transform move_transform;
        public VersionData versionData;

        Vector3 tarPos = new Vector3(0, 50, 0);
        Vector3 farPos = new Vector3(0, -800f, 0);

        /// <summary>
        /// m_index is the highlighted entry and indexes menuList and menu_name_list by the same
        /// position.
        /// </summary>
        int m_index,menu_count;
        /// <summary>
        /// Decides whether entry 0 (continue) is shown, reachable and usable; Init and ReInit set
        /// it from the saved profile.
        /// </summary>
        bool isCanLoadProfile = true;
        DDSystem ddSystem;
        /// <summary>
        /// While this is true, the first key press opens the menu instead of acting on an entry.
        /// </summary>
        bool isWaitToStart = true;
        /// <summary>
        /// Blocks the key check in Update for the first 1.5 s; once reset to 0.05 s it briefly
        /// blocks HandleInput after the menu opens.
        /// </summary>
        float isCanInputStartTimer = 1.5f;

        Color continues_color = new Color(1f, 0.6f, 0f); //255 153 0
        List<DictionaryOfGameLanguageAndString> menu_name_list;

        DictionaryOfGameLanguageAndString pressedStartTips;
        TextMeshProUGUI pressedStartText;

        DMR_AD dmr_ad;
        /// <summary>
        /// Set while the multiplayer submenu is open: mouse events are ignored and keys are
        /// forwarded to that submenu.
        /// </summary>
        bool isOtherInput;

        private void Awake()
        {
            GameSettingMgr.singleton.isTest = false;
        }

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.IsSceneCover = false;
            menu_count = menuList.Count;
            InitTextStr();
            ddSystem.stageCtrl.ResetEveryClientsLoadSceneOverTag();

            AudioListener.volume = 1;
            // Coming back to the menu resets volume and time scale to their normal values.
            Time.timeScale = 1;
            GameSettingMgr.singleton.ResetSeed();
        }

        bool isInit;
        void Init()
        {
            // While LudeoManager holds a profile string, Init returns before setting isInit, so
            // Update calls it again each frame until the string is null.
            if (LudeoManager.Instance.ProfileString != null)
            {
                return;
            }
            isInit = true;

            // isReadCommand is static, so command-line arguments are read once per process even
            // when the menu scene loads again.
            if (!isReadCommand)
            {
                isReadCommand = true;
                string[] args = Environment.GetCommandLineArgs();
                
                string invite_info = "";

                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].Equals("+invite_info"))
                    {
                        // All arguments after +invite_info are joined with no separator; for
                        // example "+invite_info a b" gives "ab".
                        for (int j = i + 1; j < args.Length; j++)
                        {
                            invite_info += args[j];
                        }
                    }
                }

                // A non-empty invite goes to the lobby controller, and the cast throws if that
                // controller is not a SteamGameLobbyCtrl.
                if (invite_info != "")
                {
                    ((SteamGameLobbyCtrl)NetworkMgr.gameLobbyCtrl).OnJoinRequestedLobby(invite_info);
                }
            }
            transform.Find("versionText").GetComponent<TextMeshProUGUI>().text = versionData.version;
            //photon version
            string photonVersion = versionData.pun_version;

            GameSettingMgr.singleton.isLoadProfile = false;

            OffLineDataMgr.singleton.clearData();
            UIMgr.Instance.sceneChange.Empty();

            ddSystem.menuInputCtrl.SetMenuButtom();

            // Photon matchmaking only puts clients with an equal GameVersion together.
            PhotonNetwork.GameVersion = GameSettingMgr.singleton.version;

            string str = GameDataPersistance.GetProfile();
            // An empty saved profile disables continue, and JSON that fails to parse disables it
            // too.
            if (!(str.Equals("")))
            {
                object obj = Json.Deserialize(str);
                if (obj == null)
                {
                    isCanLoadProfile = false;
                }
                else
                {
                    // The root must hold a "profile" object; continue needs isCanLoadProfile to be
                    // true and, when curStage is present, a non-empty stage.
                    var str_profile = (obj as Dictionary<string, object>)["profile"] as Dictionary<string, object>;
                    if (str_profile.ContainsKey("isCanLoadProfile"))
                    {
                        bool isLoad = Convert.ToBoolean(str_profile["isCanLoadProfile"]);
                        isCanLoadProfile = isLoad;

                        if (str_profile.ContainsKey("curStage"))
                        {
                            string curStage = Convert.ToString(str_profile["curStage"]);
                            if (curStage == "" || curStage == null)
                            {
                                isCanLoadProfile = false;
                            }
                        }
                    }
                    else
                    {
                        isCanLoadProfile = false;
                    }

                    // Any profile that carries a version key disables continue, whatever the flags
                    // above said.
                    if (str_profile.ContainsKey("version"))
                    {
                        //旧版本存档
                        isCanLoadProfile = false;
                    }
                }
            }
            else
            {
                isCanLoadProfile = false;
            }

            string profile_version = GameDataPersistance.GetProfileVersionInfo();
            // A missing stored profile version is filled with the current one, so a first launch
            // never counts as a mismatch.
            if (profile_version.Equals(""))
            {
                profile_version = versionData.profile_version;
                GameDataPersistance.SaveProfileVersionInfo(versionData.profile_version);
            }
            // A different stored version disables continue and is overwritten, so the next launch
            // sees the two versions as equal.
            if (versionData.profile_version != profile_version)
            {
                isCanLoadProfile = false;
                GameDataPersistance.SaveProfileVersionInfo(versionData.profile_version);
            }

            // The first highlight is continue when it is available, otherwise single player.
            if (isCanLoadProfile)
            {
                m_index = 0;
            }
            else
            {
                m_index = 1;
            }

            ShowSelectItem();

            if (!LudeoManager.Instance.IsInit)
            {
                // Runs from the top down so each entry reads its neighbour's position before that
                // neighbour moves; with seven entries, 6 takes 5's place and 5 takes 4's, closing
                // the gap left by hiding entry 4.
                for (int i = menu_count - 1; i > 3; i--)
                {
                    menuList[i].transform.parent.position = menuList[i - 1].transform.parent.position;
                }
                menuList[4].transform.parent.gameObject.SetActive(false);
            }
        }

        public void ReInit()
        {
            // Brings the menu back without the press-key prompt; unlike Init it reads no command
            // line, saves no profile version and ignores curStage and version keys, then shows the
            // menu at once.
            isInit = true;
            isWaitToStart = false;
            menu_count = menuList.Count;

            InitTextStr();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            transform.Find("versionText").GetComponent<TextMeshProUGUI>().text = versionData.version;

            GameSettingMgr.singleton.isLoadProfile = false;
            UIMgr.Instance.sceneChange.Empty();

            string str = GameDataPersistance.GetProfile();
            if (!(str.Equals("")))
            {
                object obj = Json.Deserialize(str);
                if (obj == null)
                {
                    isCanLoadProfile = false;
                }
                else
                {
                    var str_profile = (obj as Dictionary<string, object>)["profile"] as Dictionary<string, object>;
                    if (str_profile.ContainsKey("isCanLoadProfile"))
                    {
                        bool isLoad = Convert.ToBoolean(str_profile["isCanLoadProfile"]);
                        isCanLoadProfile = isLoad;
                    }
                    else
                    {
                        isCanLoadProfile = false;
                    }
                }
            }
            else
            {
                isCanLoadProfile = false;
            }

            string profile_version = GameDataPersistance.GetProfileVersionInfo();
            if (profile_version.Equals(""))
            {
                profile_version = versionData.profile_version;
            }
            if (versionData.profile_version != profile_version)
            {
                isCanLoadProfile = false;
            }

            if (isCanLoadProfile)
            {
                m_index = 0;
            }
            else
            {
                m_index = 1;
            }

            ShowSelectItem();
            ShowMenu();
            HidePressedTips();
        }

        public void ShowPressedTips()
        {
            // Hands input to the main-menu layer so the first key press reaches HandleInput.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.MainMenu;
            if(pressedStartText == null)
            {
                // Found once by child name and cached for later calls.
                pressedStartText = transform.Find("press_key_tips").GetComponent<TextMeshProUGUI>();
            }
            pressedStartText.text = pressedStartTips[GameSettingMgr.singleton.language];
            pressedStartText.GetComponent<TextColorTransition>().BeSelected();

            ShowDMRAD();
        }

        private void HidePressedTips()
        {
            if(pressedStartText == null)
            {
                pressedStartText = transform.Find("press_key_tips").GetComponent<TextMeshProUGUI>();
            }
            pressedStartText.gameObject.SetActive(false);
        }

        void ShowDMRAD()
        {
            // Loaded from Resources on each call and made the first child, so it draws behind the
            // menu's other children.
            dmr_ad = Instantiate(Resources.Load<DMR_AD>("UI/DMR/DMR_AD"));
            dmr_ad.transform.SetParent(transform);
            dmr_ad.transform.SetAsFirstSibling();
        }

        private void Update()
        {
            if (!isInit)
            {
                Init();
            }

            // The timer runs down every frame; after 1.5 s any key opens the menu, and the 0.05 s
            // reset keeps HandleInput from acting on that same press.
            isCanInputStartTimer -= Time.deltaTime;
            if (isCanInputStartTimer < 0 && isWaitToStart)
            {
                if (Input.anyKeyDown)
                {
                    isWaitToStart = false;
                    isCanInputStartTimer = 0.05f;
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    ShowMenu();
                    HidePressedTips();
                }
                return;
            }
        }

        public void HandleInput(InputController.KeyType input)
        {
            // All menu input is dropped while the ad's browser is open.
            if(dmr_ad != null && dmr_ad.IsBrowserOpen())
            {
                return;
            }

            // Unlike the check in Update, this path has no 1.5 s wait: any mapped key opens the
            // menu at once.
            if (isWaitToStart)
            {
                isWaitToStart = false;
                isCanInputStartTimer = 0.05f;
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                ShowMenu();
                HidePressedTips();
                return;
            }

            if (isCanInputStartTimer > 0)
            {
                return;
            }

            if (isOtherInput)
            {
                // Keys are forwarded only when the highlighted entry is multiplayer (2), the entry
                // that set isOtherInput.
                if (m_index == 2)
                {
                    UIMgr.Instance.starGameUI.HandleInput(input);
                }

                return;
            }
            switch (input)
            {
                case KeyType.Left:
                    break;
                case KeyType.Right:
                    break;
                case KeyType.Down:
                    // Down wraps and skips unavailable entries: with seven entries and
                    // LudeoManager not initialised, 3 goes to 4 and then 5; without a profile, 6
                    // wraps to 0 and then 1.
                    m_index = (m_index + 1) % (menu_count);
                    if (m_index == 4 && !LudeoManager.Instance.IsInit)
                    {
                        m_index = 5;
                    }
                    if (!isCanLoadProfile)
                    {
                        if (m_index == 0)
                        {
                            m_index = 1;
                        }
                    }
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    ShowSelectItem();
                    break;
                case KeyType.Up:
                    // Up from 0 goes to the last entry; from 5 without LudeoManager initialised it
                    // skips 4 and lands on 3, and from 1 without a profile it wraps to the last
                    // entry instead of 0.
                    if (m_index == 0)
                    {
                        m_index = (menu_count - 1);
                    }
                    else
                    {
                        m_index = (m_index - 1) % (menu_count);
                        if (m_index == 4 && !LudeoManager.Instance.IsInit)
                        {
                            m_index = 3;
                        }
                        if (!isCanLoadProfile)
                        {
                            if (m_index == 0)
                            {
                                m_index = (menu_count - 1);
                            }
                        }
                    }
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    ShowSelectItem();
                    break;
                case KeyType.PickUp:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    ComfirmItem();
                    break;
                case KeyType.PreItem:
                case KeyType.NextItem:
                    break;
                case KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false, false, true);
                    // Exit only highlights the last entry (exit game), so a separate confirm is
                    // needed to quit.
                    m_index = (menu_count - 1);
                    ShowSelectItem();
                    break;
                default:
                    break;
            }
        }

        public void ContiunesGame()
        {
            Debug.LogWarning("ContiunesGame");
            if (isCanLoadProfile)
            {
                // The flag tells the scene load to restore the saved profile, and the cover is
                // moved on screen before the load starts.
                GameSettingMgr.singleton.isLoadProfile = true;
                UIMgr.Instance.sceneChange.transform.localPosition = new Vector3(0, 0, 0);
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LoadProfile);
                return;
            }
            // When continuing is not possible, input goes back to the main-menu layer that
            // ComfirmItem switched away from.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.MainMenu;
        }

        void SinglePlayer()
        {
            Debug.LogWarning("StartGame");
            HideMenu();
            UIMgr.Instance.sceneChange.transform.localPosition = new Vector3(0, 0, 0);
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LoadDataOnLocal);
            // Single player runs as one player on the first controller in PVE mode.
            GameSettingMgr.singleton.player_num = 1;
            GameSettingMgr.singleton.gameMode = GameMode.PVE;
            GameSettingMgr.singleton.type_list = new List<ControllerType>();
            GameSettingMgr.singleton.type_list.Add(ControllerType.Controller_1);

            GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
        }

        IEnumerator DelayDestroySystem()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Destroy(ddSystem.gameObject);
        }

        void StartGame()
        {
            // Keys go to the start-game UI from here until ShowMenu clears isOtherInput.
            isOtherInput = true;
            HideMenu();
            UIMgr.Instance.starGameUI.Show();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.MainMenu; 
        }
        void Setting()
        {
            // lastInputLayer tells the opened screen which layer to return to when it closes.
            UIMgr.Instance.settingUI.lastInputLayer = InputController.InputLayer.MainMenu;
            UIMgr.Instance.settingUI.Show();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Setting;
        }
        void ShowManualUI()
        {
            UIMgr.Instance.manualUI.lastInputLayer = InputController.InputLayer.MainMenu;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.ManualUI;
            UIMgr.Instance.manualUI.Show();
        }

        IEnumerator ShowManualUITimer()
        {
            yield return new WaitForSeconds(1.5f);
            UIMgr.Instance.manualUI.lastInputLayer = InputController.InputLayer.MainMenu;
            UIMgr.Instance.manualUI.Show();
        }

        void ExitGame()
        {
            Application.Quit();
        }

        public void HideMenu()
        {
            move_transform.transform.localPosition = farPos;
        }

        public void ShowMenu()
        {
            // Turns menu input back on and refreshes the labels, so the continue entry's
            // visibility follows isCanLoadProfile.
            isOtherInput = false;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.MainMenu;
            ChangeLanguage();
            move_transform.localPosition = tarPos;
        }

        IEnumerator DelaySetInputLayer()
        {
            yield return new WaitForSeconds(1);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.MainMenu;
        }

        void ResetMenu()
        {
            m_index = 1;
            ShowSelectItem();
        }

        void ShowSelectItem()
        {
            // Only the highlighted entry's object is active; the labels sit on the parents and
            // stay visible.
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
            StopAllCoroutines();

            // Entry 4 opens the gallery without switching the input layer, so the menu keeps
            // receiving input.
            if (m_index == 4)
            {
                LudeoManager.Instance.LudeoOpenGallery();
                return;
            }

            // Input is ignored until the chosen handler sets its own layer; SinglePlayer leaves it
            // at IGNORE while the scene cover loads.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            switch (m_index)
            {
                case 0:
                    ContiunesGame();
                    break;
                case 1:
                    SinglePlayer();
                    break;
                case 2:
                    StartGame();
                    break;
                case 3:
                    ShowManualUI();
                    break;
                case 4:
                    break;
                case 5:
                    Setting();
                    break;
                case 6:
                    ExitGame();
                    break;
            }
        }

        public void MenuClick(int index)
        {
            if (isOtherInput)
            {
                return;
            }
            // Mouse actions count only while the main-menu layer is active, which also shuts them
            // out after a confirm has set IGNORE.
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.MainMenu) { return; }
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.IGNORE)
            {
                m_index = index;
                ShowSelectItem();
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                ComfirmItem();
            }
        }

        public void MenuOver(int index)
        {
            if (isOtherInput)
            {
                return;
            }
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.MainMenu) { return; }
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.IGNORE)
            {
                // The change sound plays only when the hover moves to a different entry.
                if (m_index != index)
                {
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                }
                m_index = index;
                ShowSelectItem();
            }
        }

        void ChangeLanguage()
        {
            for (int i = 0; i < menu_count; i++)
            {
                // Labels are matched by position, so menuList must follow the same order as
                // menu_name_list and hold no more than its seven entries.
                menuList[i].transform.parent.GetComponent<TextMeshProUGUI>().text = menu_name_list[i][GameSettingMgr.singleton.language];
            }

            if (isCanLoadProfile)
            {
                menuList[0].transform.parent.gameObject.SetActive(true);
                menuList[0].transform.parent.GetComponent<TextMeshProUGUI>().color = continues_color;
            }
            else
            {
                // Hiding the parent removes the continue entry entirely when no profile can be
                // loaded.
                menuList[0].transform.parent.gameObject.SetActive(false);
            }
        }

        void InitTextStr()
        {
            pressedStartTips = UITextCtrl.Instance.press_start_str;
            // This order sets what each menuList index means, and ComfirmItem's cases rely on it.
            menu_name_list = new List<DictionaryOfGameLanguageAndString>();
            menu_name_list.Add(UITextCtrl.Instance.continues_str);
            menu_name_list.Add(UITextCtrl.Instance.single_play_str);
            menu_name_list.Add(UITextCtrl.Instance.multi_play_str);
            menu_name_list.Add(UITextCtrl.Instance.manual_str);
            menu_name_list.Add(UITextCtrl.Instance.ludeo_str);
            menu_name_list.Add(UITextCtrl.Instance.options_str);
            menu_name_list.Add(UITextCtrl.Instance.exit_game_str);
        }

        static bool isReadCommand;
    }

}
