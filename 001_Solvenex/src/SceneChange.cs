/*
 * Drives a full-screen transition overlay that covers the screen, switches to a target scene
 * chosen from the LoadScene enum, and then uncovers. Cover records the target in loadScene and
 * either calls LoadStage at once, when the animator already sits in its default state, or plays
 * the cover animation first; LoadStage then runs the teardown and load steps for that target. A
 * tips label under the overlay shows localized messages taken from UITextCtrl tables, and a
 * 30-second realtime timeout, started only for the Null target, falls back to the main menu unless
 * Empty, UnCover or another LoadStage stops it. For restarts while connected, two coroutines
 * cooperate through isReadyStartStage_clients_num: one broadcasts a ready RPC to all clients, the
 * other waits for enough of them before loading the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using UnityEngine.SceneManagement;
using ND;
using TMPro;

namespace Solvenex
{
    public class SceneChange : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Start and fetched again on demand in Cover, Default, Empty and UnCover, so
        /// those methods still work if they run before Start.
        /// </summary>
        Animator animator;
        /// <summary>
        /// NonSerialized keeps these public fields out of the Inspector and out of saved data, so
        /// the initializer values are the ones used. startStageName is loaded by LoadStartStage and
        /// by the StartStage target; mainMenuSceneName is loaded on both MainMenu routes.
        /// </summary>
        [NonSerialized] public string startStageName = "StartStage";
        [NonSerialized] public string mainMenuSceneName = "MainMenu";
        /// <summary>
        /// Sent as receiver_name in the ready RPC built by CheckIsReadyStartStage, so it must match
        /// this overlay's place in the hierarchy.
        /// </summary>
        string obj_path = "UI_Root/Forward_Canvas/SceneChangeAnim";
        /// <summary>
        /// Text most recently requested for the tips label. OnCover copies it onto the label again,
        /// and Empty and UnCover reset it to empty.
        /// </summary>
        [NonSerialized] public string tipsStr = "";

        /// <summary>
        /// Target of the pending transition. Cover, ChangeSceneOnServer and LoadMainMenu write it,
        /// and LoadStage reads it.
        /// </summary>
        LoadScene loadScene;
        /// <summary>
        /// Targets handled by LoadStage. Every value except WaitForSkip has its own case there;
        /// WaitForSkip only reaches the CheckIsPlayingGame call at the end.
        /// </summary>
        public enum LoadScene
        {
            StartStage,
            LoadDataOnLocal,
            LoadDataOnline,
            LoadProfile,
            MainMenu,
            GeniusUI,
            Tutor,
            Story_1,
            FirstRoundOver,
            StatisticsUI,
            GameLobby,
            InvitedGameRoom,
            CG_End,
            OffLine,
            ReconnectScene,
            StartPVPMode,
            LoadPVPScene,
            LocalPVPStaticsUI,
            /// <summary>
            /// Loads nothing and instead starts the timeout that falls back to the main menu.
            /// </summary>
            Null,
            WaitForSkip,
        }

        /// <summary>
        /// Localized string tables indexed by GameSettingMgr.singleton.language, copied once from
        /// UITextCtrl by InitTextStr.
        /// </summary>
        DictionaryOfGameLanguageAndString loadDataStr;
        DictionaryOfGameLanguageAndString loadProfileStr;
        DictionaryOfGameLanguageAndString firstRoundOverStr;
        DictionaryOfGameLanguageAndString loadProfileErrorStr;
        TMPro.TextMeshProUGUI loadingTipsText;
        /// <summary>
        /// Seconds of real time LoadSceneTimeout waits before showing the connection error.
        /// </summary>
        const float sceneChangeTimeout = 30f;
        /// <summary>
        /// Handle of the running LoadSceneTimeout, kept so StopLoadTimeout can cancel it; null when
        /// none is running.
        /// </summary>
        Coroutine sceneChangeTimeoutRoutine;

        private void Start()
        {
            animator = GetComponent<Animator>();

            // The label is the child named "TipsText"; Empty, OnCover, UnCover and SetTipsStr
            // repeat this null check and lookup.
            if (loadingTipsText == null)
            {
                loadingTipsText = transform.Find("TipsText").GetComponent<TextMeshProUGUI>();
            }
            InitTextStr();
        }
        bool isInitTextStr;
        private void InitTextStr()
        {
            // The flag turns any repeated call into a no-op, so the tables are read from
            // UITextCtrl only once.
            if (isInitTextStr) return;
            isInitTextStr = true;

            loadDataStr = UITextCtrl.Instance.record_load_str;
            loadProfileStr = UITextCtrl.Instance.profile_load_str;
            firstRoundOverStr = UITextCtrl.Instance.first_round_over_str;
            loadProfileErrorStr = UITextCtrl.Instance.load_profile_error_str;
        }




        /// <summary>
        /// Waits one scaled second, then uncovers the overlay.
        /// </summary>
        private IEnumerator Delay()
        {
            yield return new WaitForSeconds(1f);
            UnCover();
        }

        /// <summary>
        /// Starts a transition to load_scene. IsSceneCover is set here and stays true until UnCover
        /// clears it.
        /// </summary>
        public void Cover(LoadScene load_scene)
        {

            DDSystem.Instance.IsSceneCover = true;
            // Entering GeniusUI always resets the difficulty to Normal before anything else
            // happens.
            if (load_scene == LoadScene.GeniusUI)
            {
                GameDifficultyMode.getSingleton().ChangeModeInGame(GameDifficultyMode.DifficultyMode.Normal, DDSystem.Instance);
            }
            if (animator == null) animator = GetComponent<Animator>();
            Debug.LogWarning("SceneCover " + load_scene);
            loadScene = load_scene;
            transform.localPosition = Vector3.zero;
            // When the animator is already in the default state, for example after Default, no
            // cover animation is needed and the target loads immediately. Otherwise the loading
            // icon appears and the cover animation plays, and this method does not call LoadStage
            // itself.
            if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == (Animator.StringToHash("Base Layer.default")))
            {
                LoadStage();
            }
            else
            {
                UIMgr.Instance.SetLoadingIcon(true);
                animator.Play("cover");
            }
        }



        /// <summary>
        /// Restarts the default state from its first frame with the loading icon on. Because of the
        /// state check in Cover, a Cover call made afterwards loads its target straight away.
        /// </summary>
        public void Default()
        {
            if (animator == null) animator = GetComponent<Animator>();
            UIMgr.Instance.SetLoadingIcon(true);
            animator.Play("default", 0, 0.0f);
        }

        /// <summary>
        /// Clears the overlay without the change animation: it cancels any pending timeout, hides
        /// the loading icon, blanks the tips and plays "empty". Unlike UnCover, it leaves
        /// IsSceneCover and the text color as they are.
        /// </summary>
        public void Empty()
        {
            StopLoadTimeout();
            if (animator == null) animator = GetComponent<Animator>();
            if (loadingTipsText == null)
            {
                loadingTipsText = transform.Find("TipsText").GetComponent<TextMeshProUGUI>();
            }
            UIMgr.Instance.SetLoadingIcon(false);
            tipsStr = "";
            loadingTipsText.text = tipsStr;

            animator.Play("empty");
        }

        /// <summary>
        /// Copies the current tipsStr onto the label, looking the label up first if it is not
        /// cached yet.
        /// </summary>
        [DoNotRename]
        private void OnCover()
        {
            if (loadingTipsText == null)
            {
                loadingTipsText = transform.Find("TipsText").GetComponent<TextMeshProUGUI>();
            }
            loadingTipsText.text = tipsStr;
        }

        /// <summary>
        /// Ends a transition: it cancels the timeout, hides the loading icon, resets the tips to
        /// empty white text, plays the change animation and clears IsSceneCover.
        /// </summary>
        public void UnCover()
        {
            StopLoadTimeout();
            if (animator == null) animator = GetComponent<Animator>();
            if (loadingTipsText == null)
            {
                loadingTipsText = transform.Find("TipsText").GetComponent<TextMeshProUGUI>();
            }
            UIMgr.Instance.SetLoadingIcon(false);
            tipsStr = "";
            loadingTipsText.text = tipsStr;
            loadingTipsText.color = Color.white;
            // When a LudeoManager instance exists and its ProfileString is set, "change" starts at
            // normalized time 1, its last frame; otherwise it plays from the beginning.
            if (ND.LudeoManager.Instance && ND.LudeoManager.Instance.ProfileString != null)
            {
                animator.Play("change", 0, 1.0f);
            }
            else
            {
                animator.Play("change");
            }
            DDSystem.Instance.IsSceneCover = false;
        }

        /// <summary>
        /// Shows str in color c. An empty string or a single space also deactivates the label's
        /// GameObject, and any other text reactivates it. str must not be null, because Equals is
        /// called on it.
        /// </summary>
        public void SetTipsStr(string str, Color c)
        {
            if (loadingTipsText == null)
            {
                loadingTipsText = transform.Find("TipsText").GetComponent<TextMeshProUGUI>();
            }
            if (str.Equals("") || str.Equals(" "))
            {
                loadingTipsText.gameObject.SetActive(false);
            }
            else
            {
                loadingTipsText.gameObject.SetActive(true);
            }
            tipsStr = str;
            loadingTipsText.color = c;
            loadingTipsText.text = tipsStr;
        }

        /// <summary>
        /// Shows a tip and blanks it after disAppearTime real seconds. The named coroutine is
        /// stopped first, so a second call restarts the countdown: with 3 seconds, calls at t=0 and
        /// t=1 clear the text at t=4, not at t=3.
        /// </summary>
        public void SetTipsStrAndDisappear(string str, Color c, float disAppearTime)
        {
            Debug.Log("SetTipsStrAndDisappear " + str);
            SetTipsStr(str, c);
            StopCoroutine("DelayDisappear");
            StartCoroutine("DelayDisappear", disAppearTime);
        }

        /// <summary>
        /// WaitForSecondsRealtime ignores Unity's time scale, so the tip still clears while the
        /// game is paused.
        /// </summary>
        private IEnumerator DelayDisappear(float disAppearTime)
        {
            yield return new WaitForSecondsRealtime(disAppearTime);
            // The empty string also makes SetTipsStr deactivate the label.
            SetTipsStr("", Color.white);
        }

        /// <summary>
        /// Carries out the switch for loadScene. The pending timeout is cancelled first, so a new
        /// Null target replaces the previous timer instead of adding a second one.
        /// </summary>
        [DoNotRename]
        private void LoadStage()
        {
            StopLoadTimeout();
            switch (loadScene)
            {
                // Restores MyTime.timeScale, ends the game and destroys every GameStage, and
                // leaves the lobby before choosing a route by Photon state.
                case LoadScene.MainMenu:
                    Debug.Log("MainMenu");
                    MyTime.timeScale = 1f;
                    EndGameDeleteSystem();

                    NetworkMgr.gameLobbyCtrl.LeaveLobby();
                    NetworkMgr.punGameLobbyCtrl.StopLeaveChangeSceneCoroutine();
                    {
                        Debug.LogWarning(PhotonNetwork.IsConnectedAndReady + " " + PhotonNetwork.NetworkingClient.State);
                        Debug.LogWarning(PhotonNetwork.NetworkingClient.State);
                        // While connected, or still connecting to the game server, Photon is
                        // stopped and DalayBackToMainMenu waits for the disconnect before loading.
                        // Otherwise the main menu loads right away after an offline reset.
                        if (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.NetworkingClient.State == ClientState.ConnectingToGameServer)
                        {
                            PunGameLobbyCtrl.StopPhoton();
                            StartCoroutine(DalayBackToMainMenu());
                        }
                        else
                        {
                            NetworkMgr.gameLobbyCtrl.LeaveLobby();
                            PunGameLobbyCtrl.OffLineReset();
                            SceneManager.LoadScene(mainMenuSceneName);
                        }


                    }
                    UIMgr.Instance.SetLoadingIcon(true);
                    break;
                // Shows the load-data tip, restarts the game on the "system" object, then hands
                // off to DelayStartGameOnLocal with scene "LoadData".
                case LoadScene.LoadDataOnLocal:
                    Debug.Log("LoadData");
                    tipsStr = loadDataStr[GameSettingMgr.singleton.language];
                    loadingTipsText.text = tipsStr;
                    GameObject.Find("system").GetComponent<DDSystem>().RestartGame();

                    StartCoroutine(DelayStartGameOnLocal("LoadData"));
                    UIMgr.Instance.SetLoadingIcon(true);
                    break;

                // Restarts the game and asks gameDataMgr to sync; this case loads no scene itself.
                case LoadScene.LoadDataOnline:
                    tipsStr = loadDataStr[GameSettingMgr.singleton.language];
                    loadingTipsText.text = tipsStr;
                    DDSystem dde = GameObject.Find("system").GetComponent<DDSystem>();

                    dde.RestartGame();
                    dde.gameDataMgr.SyncData();
                    UIMgr.Instance.SetLoadingIcon(true);
                    break;
                // RestartGameDeleteSystem waits for all clients when connected and loads directly
                // otherwise.
                case LoadScene.StartStage:
                    SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);
                    RestartGameDeleteSystem(startStageName);
                    break;

                // These targets load through PhotonNetwork.LoadLevel, while GameLobby,
                // InvitedGameRoom and the MainMenu routes use SceneManager directly.
                case LoadScene.GeniusUI:
                    PhotonNetwork.LoadLevel("GeniusUI");
                    break;
                case LoadScene.Tutor:
                    PhotonNetwork.LoadLevel("chapter2_scene1_tutor");
                    break;
                case LoadScene.Story_1:
                    PhotonNetwork.LoadLevel("chapter0_scene1_dukeSecretRoom");
                    break;
                // Unlike LoadDataOnLocal, this case does not restart the game before handing off
                // to DelayStartGameOnLocal.
                case LoadScene.LoadProfile:
                    tipsStr = loadProfileStr[GameSettingMgr.singleton.language];
                    loadingTipsText.text = tipsStr;

                    StartCoroutine(DelayStartGameOnLocal("LoadProfile"));
                    break;
                case LoadScene.FirstRoundOver:
                    PhotonNetwork.LoadLevel("chapter3_scene1_imperialWar");
                    break;
                case LoadScene.StatisticsUI:
                    PhotonNetwork.LoadLevel("StatisticUI");
                    break;
                case LoadScene.GameLobby:
                    SceneManager.LoadScene("GameLobby");
                    break;
                case LoadScene.InvitedGameRoom:
                    SceneManager.LoadScene("GameLobbyInvited");
                    break;
                case LoadScene.CG_End:
                    PhotonNetwork.LoadLevel("chapterFinal_thirdRound_cgEnd");
                    break;
                case LoadScene.OffLine:
                    StartCoroutine(DelayLoadOfflineScene());
                    break;
                // Only updates the tip text; no scene is loaded here.
                case LoadScene.ReconnectScene:
                    tipsStr = UITextCtrl.Instance.reload_scene_str[GameSettingMgr.singleton.language];
                    loadingTipsText.text = tipsStr;

                    break;
                // Restarts the game and sends the scene "LoadPVPScene" through
                // RestartGameDeleteSystem, so it waits for clients the same way StartStage does.
                case LoadScene.StartPVPMode:
                    {
                        SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);
                        GameObject.Find("system").GetComponent<DDSystem>().RestartGame();
                        RestartGameDeleteSystem("LoadPVPScene");
                        break;
                    }
                // Restarts the game and lets pvpMgr pick and load the next match scene.
                case LoadScene.LoadPVPScene:
                    {
                        SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);
                        DDSystem dds = GameObject.Find("system").GetComponent<DDSystem>();
                        dds.RestartGame();
                        dds.pvpMgr.ChangeToNextMatchScene();
                        break;
                    }
                // The current "stage" object survives the load through DontDestroyOnLoad. It is
                // renamed "stage_toDelete", lifted 200 units and has its sunlight child turned off
                // before stageCtrl removes the old stage objects and the statistics scene loads.
                case LoadScene.LocalPVPStaticsUI:
                    {
                        GameObject stage = GameObject.Find("stage");
                        if (stage != null)
                        {
                            DontDestroyOnLoad(stage);
                            stage.transform.name = "stage_toDelete";
                            stage.transform.position = new Vector3(0, 200f, 0);
                            Transform sunlight = stage.transform.Find("sunlight");
                            if (sunlight != null)
                            {
                                sunlight.gameObject.SetActive(false);
                            }
                        }
                        GameObject.Find("system").GetComponent<DDSystem>().stageCtrl.DestroyOldStageObj();
                        PhotonNetwork.LoadLevel("LocalPVPStatisticUI");
                        break;
                    }
                case LoadScene.Null:
                    {
                        sceneChangeTimeoutRoutine = StartCoroutine(LoadSceneTimeout());
                        break;
                    }
            }
            // Runs for every target, including those whose load is still pending in a coroutine.
            DDSystem.Instance.CheckIsPlayingGame(loadScene);
        }

        /// <summary>
        /// Shuts Photon down, then polls every 0.1 s until Photon reports neither a connection nor
        /// a room. It then turns on offline mode, creates a room named "LocalRoom" plus a number
        /// from 0 to 9999, and loads scene_name.
        /// </summary>
        private IEnumerator DelayStartGameOnLocal(string scene_name)
        {
            PunGameLobbyCtrl.StopPhoton();
            yield return new WaitForSeconds(0.1f);
            PhotonNetwork.OfflineMode = false;
            while (PhotonNetwork.IsConnected || PhotonNetwork.InRoom)
            {
                yield return new WaitForSeconds(0.1f);
            }
            PhotonNetwork.OfflineMode = true;

            //创建房间（离线模式相当于进了房间）
            PhotonNetwork.CreateRoom("LocalRoom" + UnityEngine.Random.Range(0, 10000), null, null, null);
            //重新开始游戏
            PhotonNetwork.LoadLevel(scene_name);

        }

        /// <summary>
        /// Does nothing when no timeout is running.
        /// </summary>
        private void StopLoadTimeout()
        {
            if (sceneChangeTimeoutRoutine != null)
            {
                StopCoroutine(sceneChangeTimeoutRoutine);
                sceneChangeTimeoutRoutine = null;
            }

        }

        /// <summary>
        /// After 30 real seconds it shows the connection error in red, then returns to the main
        /// menu half a second later.
        /// </summary>
        private IEnumerator LoadSceneTimeout()
        {
            yield return new WaitForSecondsRealtime(sceneChangeTimeout);
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language], Color.red);
            yield return new WaitForSecondsRealtime(0.5f);
            LoadMainMenu();
        }

        /// <summary>
        /// Loads the start stage directly, without the overlay animation or the wait for clients.
        /// </summary>
        public void LoadStartStage()
        {
            PhotonNetwork.LoadLevel(startStageName);
        }

        /// <summary>
        /// Sets the target and loads it at once, without the cover animation, the IsSceneCover flag
        /// or the GeniusUI difficulty reset that Cover applies.
        /// </summary>
        public void ChangeSceneOnServer(LoadScene loadScene)
        {
            this.loadScene = loadScene;
            LoadStage();
        }


        /// <summary>
        /// Goes to the main menu immediately through the MainMenu case, skipping the cover
        /// animation.
        /// </summary>
        public void LoadMainMenu()
        {
            loadScene = LoadScene.MainMenu;
            LoadStage();
        }

        /// <summary>
        /// Shows the reconnecting tip, ends the game and removes the GameStages, waits one scaled
        /// second, then resets the offline state and loads "OffLineScene".
        /// </summary>
        private IEnumerator DelayLoadOfflineScene()
        {
            SetTipsStr(UITextCtrl.Instance.reconnecting_str[GameSettingMgr.singleton.language], Color.yellow);
            EndGameDeleteSystem();
            yield return new WaitForSeconds(1f);
            PunGameLobbyCtrl.OffLineReset();
            SceneManager.LoadScene("OffLineScene");

        }

        /// <summary>
        /// After an initial 0.1 s, it polls every 0.1 s until Photon stops reporting
        /// connected-and-ready or about 5 s pass; the timer drops by 0.1 per pass, so roughly 50
        /// passes. It then destroys any remaining GameStage objects, resets the offline state,
        /// loads the main menu and leaves the lobby.
        /// </summary>
        private IEnumerator DalayBackToMainMenu()
        {
            yield return new WaitForSeconds(0.1f);
            float timer = 5f;
            while (true)
            {
                timer -= 0.1f;
                if (timer <= 0f || !PhotonNetwork.IsConnectedAndReady)
                {
                    break;
                }
                else
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            foreach (GameStage g in GameObject.FindObjectsOfType<GameStage>())
            {
                if (g != null)
                {
                    Destroy(g.gameObject);
                }
            }
            PunGameLobbyCtrl.OffLineReset();
            SceneManager.LoadScene(mainMenuSceneName);
            NetworkMgr.gameLobbyCtrl.LeaveLobby();
        }

        /// <summary>
        /// Ends the game on the "system" object and destroys every GameStage GameObject. Unity's
        /// Destroy takes effect at the end of the frame, so those objects still exist for the rest
        /// of this one.
        /// </summary>
        private void EndGameDeleteSystem()
        {
            GameObject.Find("system").GetComponent<DDSystem>().EndGame();
            foreach (GameStage g in GameObject.FindObjectsOfType<GameStage>())
            {
                if (g != null)
                {
                    Destroy(g.gameObject);
                }
            }
        }

        /// <summary>
        /// When connected, both coroutines start together: ChangeToStartStageProcess waits on the
        /// counter that the RPC sent by CheckIsReadyStartStage raises. Offline, the scene loads
        /// directly, and in local multiplayer an offline room is created first.
        /// </summary>
        private void RestartGameDeleteSystem(string scene_name)
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                StartCoroutine(CheckIsReadyStartStage());
                StartCoroutine(ChangeToStartStageProcess(scene_name));
            }
            else
            {
                if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
                {
                    PhotonNetwork.OfflineMode = true;

                    //创建房间（离线模式相当于进了房间）
                    PhotonNetwork.CreateRoom("LocalRoom" + UnityEngine.Random.Range(0, 10000), null, null, null);
                }
                //重新开始游戏
                PhotonNetwork.LoadLevel(scene_name);
            }
        }

        /// <summary>
        /// Waits until no GameStage remains, then 0.1 s more, then sends the ready RPC to all
        /// clients, the sender included. SendAllOutgoingCommands sends it out now instead of on the
        /// next network update.
        /// </summary>
        private IEnumerator CheckIsReadyStartStage()
        {
            while (true)
            {
                if (GameObject.FindObjectOfType<GameStage>() == null)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.1f);
            UICallMethodEventMessage msg = new UICallMethodEventMessage();
            msg.method_name = "OnEventReadyStartStageOneClient";
            msg.receiver_name = obj_path;
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, msg);
            PhotonNetwork.SendAllOutgoingCommands();
        }
        /// <summary>
        /// The master client first destroys every networked object. The loop then polls every 0.1 s
        /// until the ready count reaches the room's player count, or 1 in local multiplayer, or
        /// until about 10 s pass. For example, with three players and only two ready, the scene
        /// still loads after about 10 s.
        /// </summary>
        private IEnumerator ChangeToStartStageProcess(string scene_name)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.DestroyAll();
            }
            //保险
            float insurance_timer = 0f;
            do
            {
                if ((GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer && isReadyStartStage_clients_num == 1) || isReadyStartStage_clients_num >= PhotonNetwork.CurrentRoom.PlayerCount)
                {
                    break;
                }
                else
                {
                    yield return new WaitForSeconds(0.1f);
                    insurance_timer += 0.1f;
                }
            }
            while (insurance_timer <= 10f);


            // Resets the counter so the next restart counts from zero.
            isReadyStartStage_clients_num = 0;

            // PhotonNetwork.Instantiate takes a prefab name, so the Resources prefab is loaded
            // only to read its name.
            PhotonNetwork.Instantiate(Resources.Load<GameObject>("VoiceGameObject").name, Vector3.zero, Quaternion.identity, 0);

            //重新开始游戏
            PhotonNetwork.LoadLevel(scene_name);
        }

        /// <summary>
        /// Number of ready RPCs received since the last reset. The RPC from CheckIsReadyStartStage
        /// names OnEventReadyStartStageOneClient and obj_path, and that method raises this count.
        /// </summary>
        int isReadyStartStage_clients_num = 0;
        private void OnEventReadyStartStageOneClient()
        {
            isReadyStartStage_clients_num++;
            Debug.LogWarning("OnEventReadyStartStageOneClient " + isReadyStartStage_clients_num);
        }

        /// <summary>
        /// Destroys the whole overlay GameObject, not just this component.
        /// </summary>
        [DoNotRename]
        private void DestorySelf()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Clears the observers of each listed subject singleton, so the listeners registered there
        /// get no further notifications.
        /// </summary>
        private void cleanSubject()
        {
            BeforeStageChangeSub.getInstance().clearObserver();
            BossKilledSub.GetInstance().clearObserver();
            CharacterAttackSub.GetInstance().clearObserver();
            CharacterBeAttackedAfterSub.GetInstance().clearObserver();
            CharacterBeAttackedSub.GetInstance().clearObserver();
            CharacterDeadSub.GetInstance().clearObserver();
            CharacterDoActionEndSub.GetInstance().clearObserver();
            EffectiveStageChangeSub.GetInstance().clearObserver();
            EnemyKilledSub.getSingleton().clearObserver();
            GameRoundUpSub.GetInstance().clearObserver();
            InputListeningSub.GetInstance().clearObserver();
            PassivePropsTriggerSub.GetInstance().clearObserver();
            PickUpMoneySub.GetInstance().clearObserver();
            StageChangedSub.getSingleton().clearObserver();
        }
    }
}
