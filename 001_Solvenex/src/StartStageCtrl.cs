/*
 * Drives the opening stage of a run. Awake and Start register the scene's stage with the shared
 * DDSystem, turn input off and report that the scene has loaded. DelayRecoverInput then places
 * every hero at a spawn point, or waits and reloads data if heroes are still missing, resets the
 * bag, UI and game state, plays the heroes' fall-down intro, and only then returns input and opens
 * the doors and gate colliders. Update moves the camera once a local hero exists. TranslateToHall
 * moves heroes through a gate exit into the hall, and OnDestroy has the master client drop its
 * buffered RPCs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class StartStageCtrl : MonoBehaviour
    {
        /// <summary>
        /// Door animators. Each is null-checked before OpenDoor plays it. room1_gate_exit and
        /// room2_gate_exit also mark where setupToHall drops heroes, and setupToHall reads them
        /// without a null check.
        /// </summary>
        public Animator room1_gate;
        public Animator room1_gate_exit;
        public Animator room2_gate;
        public Animator room2_gate_exit;
        /// <summary>
        /// Gate trigger colliders. They are enabled at the end of DelayRecoverInput, after input
        /// returns to the game layer, and a null entry is skipped.
        /// </summary>
        public BoxCollider2D gate_way_1;
        public BoxCollider2D gate_way_2;

        /// <summary>
        /// Shared system reference, set in Awake from the "system" object and set again in Start
        /// from DDSystem.Instance.
        /// </summary>
        DDSystem ddSystem;

        /// <summary>
        /// Becomes true once begin() has placed the camera, so Update never runs begin() again.
        /// </summary>
        bool isBegin;

        /// <summary>
        /// Guards RestartGame so it runs at most once for this component.
        /// </summary>
        bool isHadReStartGame;

        CameraCtrl cam_ctrl;

        private void Awake()
        {
            GameObject ddSystemObj = GameObject.Find("system");
            ddSystem = ddSystemObj.GetComponent<DDSystem>();
            GameStage gameStage = GameObject.Find("stage").GetComponent<GameStage>();
            ddSystem.stageCtrl.setCurrentStage(gameStage);

            // Setup time is initialised here only in test mode or single player.
            if (GameSettingMgr.singleton.isTest || GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
            {
                ddSystem.InitSetupTime();
            }

            UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIInGameObj();
            // Counts entries into this stage. GetInt returns 0 when the key is absent, so the
            // first visit stores 1.
            int l_n = PlayerPrefs.GetInt("PlayUpdateGameTime");
            PlayerPrefs.SetInt("PlayUpdateGameTime", ++l_n);
        }

        // Start is called before the first frame update
        void Start()
        {
            this.ddSystem = DDSystem.Instance;

            //播放过场场景的淡入
            UIMgr.Instance.sceneChange.Default();
            // The layer is set to GAME before IgnoreInput and to IGNORE after it, so the stage
            // starts with input off. DelayRecoverInput sets it back to GAME just before the doors
            // open.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            ddSystem.inputCtrl.IgnoreInput();

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            ddSystem.profileMgr.SaveProfile(false);

            ddSystem.profileMgr.StageName = SceneManager.GetActiveScene().name;

            ddSystem.stageCtrl.ConfirmNextStage();

            ddSystem.gameDataMgr.SetFirstTime();

            // Both coroutines run alongside the rest of Start. DelayRecoverInput lets two frames
            // pass before it reads the hero list.
            StartCoroutine(DelayRecoverInput());

            StartCoroutine(SyncLoadAuido());

            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);

            // Offline, this client reports load completion for everyone after half a second.
            // Online, it reports only its own completion through OneClientLoadSceneOver.
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                StartCoroutine(DelayLoadSceneOverOnLocalPlay());
            }
            else
            {
                ddSystem.stageCtrl.OneClientLoadSceneOver();
            }

            ddSystem.CheckDLCContent(ContentUnlockCtrl.Instance.isCanPlayDLC);
        }

        /// <summary>
        /// 本地单机的话，延迟加载场景完毕通知
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayLoadSceneOverOnLocalPlay()
        {
            yield return new WaitForSeconds(0.5f);
            ddSystem.stageCtrl.EveryClientsLoadSceneOver();
        }

        IEnumerator SyncLoadAuido()
        {
            // Polls the async load once per frame and instantiates the loaded asset when it is
            // done.
            ResourceRequest request = Resources.LoadAsync("Audio/AudioSyncLoad_level_1_Normal");
            while (!request.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            Instantiate(request.asset);
        }

        /// <summary>
        /// 延时恢复输入
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayRecoverInput()
        {
            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();


            //如果英雄数量够了，走完场景后正式开始游戏
            if (ddSystem.heros.Count >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                Transform spawn_pos_obj = GameObject.Find("PlayerSpawnPosition").transform;

                // Maps each owning user id to its hero indices in ddSystem.heros, in list order,
                // so a user with several heroes gets consecutive spawn slots.
                Dictionary<string, List<int>> player_index_dict = new Dictionary<string, List<int>>();

                Debug.LogError("heros number : " + ddSystem.heros.Count);

                for (int p = 0; p < ddSystem.heros.Count; p++)
                {
                    Hero cur_hero = ddSystem.heros[p];

                    Debug.LogError("hero unique id : " + cur_hero.UserUniqueID + "     ");

                    UIMgr.Instance.gameUI.AddCharacterStatus(cur_hero);

                    cur_hero.InstantiateDialogList();

                    // Two frames pass between InstantiateDialogList and the portrait message, so
                    // the loop spans at least two frames per hero.
                    yield return new WaitForEndOfFrame();

                    yield return new WaitForEndOfFrame();

                    cur_hero.SendMessage("ChangeheadPortrait");

                    cur_hero.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;

                    cur_hero.SetIsCanBeAttacked(true);

                    if (player_index_dict.ContainsKey(cur_hero.UserUniqueID))
                    {
                        player_index_dict[cur_hero.UserUniqueID].Add(p);
                    }
                    else
                    {
                        List<int> hero_index_list = new List<int>();
                        hero_index_list.Add(p);
                        player_index_dict.Add(cur_hero.UserUniqueID, hero_index_list);
                    }
                }

                Debug.LogError("room player number : " + PhotonNetwork.CountOfPlayersInRooms + "    " + PhotonNetwork.PlayerList.Length);

                int player_count = PhotonNetwork.PlayerList.Length;

                foreach (string user_id in player_index_dict.Keys)
                {
                    List<int> cur_id_hero_index = player_index_dict[user_id];

                    // A user's first hero index picks the first spawn child: 0 gives slot 0; 1
                    // gives slot 2 with four players or slot 4 otherwise; 2 gives slot 6; 3 gives
                    // slot 7; any larger index falls back to slot 0. Example with two players and
                    // heroes [A, B, A, B]: A starts at index 0 and fills slots 0 and 1, while B
                    // starts at index 1 with player_count 2 and fills slots 4 and 5.
                    int cur_player_start_index = cur_id_hero_index[0];

                    int cur_start_pos_index = 0;

                    if (cur_player_start_index == 0)
                    {
                        cur_start_pos_index = 0;
                    }
                    else if (cur_player_start_index == 1)
                    {
                        if (player_count == 4)
                        {
                            cur_start_pos_index = 2;
                        }
                        else
                        {
                            cur_start_pos_index = 4;
                        }
                    }
                    else if (cur_player_start_index == 2)
                    {
                        cur_start_pos_index = 6;
                    }
                    else if (cur_player_start_index == 3)
                    {
                        cur_start_pos_index = 7;
                    }

                    // Heroes of the same user take consecutive children of PlayerSpawnPosition, so
                    // the starting slot plus that user's hero count must stay within its child
                    // count.
                    for (int j = 0; j < cur_id_hero_index.Count; j++)
                    {
                        ddSystem.heros[cur_id_hero_index[j]].transform.position = spawn_pos_obj.GetChild(cur_start_pos_index).position;
                        cur_start_pos_index++;
                    }
                }

                // The camera jumps to the local player with z fixed at -30, the same placement
                // begin() uses.
                Vector3 temp_cam_pos = ddSystem.GetLocalPlayer().transform.position;
                temp_cam_pos.z = -30;
                Camera.main.transform.position = temp_cam_pos;
            }
            else
            {
                // Loops until the hero count reaches the room's player count and DDSystem's
                // photonView reports isActived. Only then is ReloadData called, once, before
                // leaving the loop.
                while (true)
                {
                    bool is_can_reload_data = true;

                    if (ddSystem.heros.Count < PhotonNetwork.CurrentRoom.PlayerCount)
                    {
                        is_can_reload_data = false;
                    }
                    if (ddSystem.photonView.isActived && is_can_reload_data)
                    {
                        Debug.LogWarning("ReloadData");
                        ddSystem.gameDataMgr.ReloadData();
                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }
            }

            UIMgr.Instance.sceneChange.Default();

            ddSystem.SetDifficultyModeBeforeGame();

            OffLineDataMgr.singleton.SaveData();

            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.8f);
            //清理背包
            ddSystem.bagMgr.ClearAllBag(false);

            UIMgr.Instance.gameUI.Show();

            UIMgr.Instance.bossUICtrl.HideBossStatus();

            yield return new WaitForSeconds(0.8f);

            if (!this.isHadReStartGame)
            {
                this.isHadReStartGame = true;
                ddSystem.gameDataMgr.RestartGame();
            }
            // The scene is uncovered only after the bag has been cleared, the game UI shown, the
            // boss bar hidden and the one-time restart done.
            UIMgr.Instance.sceneChange.UnCover();

            if (GameSettingMgr.singleton.isTest)
            {
                UIMgr.Instance.sceneChange.SetTipsStr("", Color.yellow);
            }


            // Heroes play fall-down from a quarter of the way in. One second later each gets
            // isDead set to 1, ResetSyncPosTimer set to 0.5 and its shadow collider enabled.
            foreach (Hero hero in ddSystem.heros)
            {
                hero.GetComponent<Animator>().Play("fellDown", 0, 0.25f);
            }

            yield return new WaitForSeconds(1f);

            foreach (Hero hero in ddSystem.heros)
            {
                hero.ResetSyncPosTimer = 0.5f;
                hero.GetComponent<HeroAnim>().SetIntParament("isDead", 1);
                hero.ShadowCollider.enabled = true;
            }

            yield return new WaitForSeconds(0.7f);
            // The local player speaks the first start-dialog line in the current language.
            ddSystem.GetLocalPlayer().Talking(NpcDialogCtrl.Instance.start_player_dialog[0][GameSettingMgr.singleton.language]);

            yield return new WaitForSeconds(0.6f);
            // Input is returned only here, just before the doors open. The gate colliders follow
            // half a second later.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            OpenDoor();
            yield return new WaitForSeconds(0.5f);
            if(this.gate_way_1 != null)
            {
                this.gate_way_1.enabled = true;
            }
            if (this.gate_way_2 != null)
            {
                this.gate_way_2.enabled = true;
            }
            //打开外挂检查
            if (CheatChecker.Instance)
            {
                CheatChecker.Instance.StartCheatCheck();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Runs begin() once, on the first frame in which DDSystem reports a local hero.
            if (!isBegin)
            {
                if (ddSystem.IsHadLocalHero())
                {
                    isBegin = true;
                    begin();
                }
            }
        }
        /// <summary>
        /// 开门!
        /// </summary>
        void OpenDoor()
        {
            if (this.room1_gate != null)
            {
                this.room1_gate.Play("open", 0, 0);
            }
            if (this.room1_gate_exit != null)
            {
                this.room1_gate_exit.Play("open", 0, 0);
            }
            // Room 1 doors open whenever they are assigned. Room 2 doors open online, or in single
            // player when the first hero's PlayerIndex is 1 or more, and stay shut in local
            // multiplayer.
            bool is_open_yagoudao_gate = false;
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                is_open_yagoudao_gate = true;
            }
            else if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer && this.ddSystem.heros[0] != null && this.ddSystem.heros[0].PlayerIndex >= 1)
            {
                is_open_yagoudao_gate = true;
            }
            if (is_open_yagoudao_gate)
            {
                if (this.room2_gate != null)
                {
                    this.room2_gate.Play("open", 0, 0);
                }
                if (this.room2_gate_exit != null)
                {
                    this.room2_gate_exit.Play("open", 0, 0);
                }
            }
            
        }
        
        void begin()
        {
            // Centres the camera on the local player at z = -30, then sets CameraCtrl's bounds for
            // this stage: minimum y of -24 and an x range of ±1000.
            Vector3 temp_cam_pos = ddSystem.GetLocalPlayer().transform.position;
            temp_cam_pos.z = -30;
            Camera.main.transform.position = temp_cam_pos;
            cam_ctrl = Camera.main.GetComponent<CameraCtrl>();

            cam_ctrl.cam_min_y = -24f;
            cam_ctrl.cam_min_x = -1000;
            cam_ctrl.cam_max_x = 1000;
        }

        /// <summary>
        /// Plays fall-down after 0.5 s and sets isDead to 1 after another 1.5 s. These are the same
        /// steps DelayRecoverInput performs with its own timing.
        /// </summary>
        IEnumerator setHeroDown()
        {
            yield return new WaitForSeconds(0.5f);
            foreach (Hero hero in ddSystem.heros)
            {
                hero.GetComponent<Animator>().Play("fellDown", 0, 0.25f);
            }
            yield return new WaitForSeconds(1.5f);

            Debug.LogWarning("setHeroDown");
            foreach (Hero hero in ddSystem.heros)
            {
                hero.GetComponent<HeroAnim>().SetIntParament("isDead", 1);                                                                               
            }
        }

        /// <summary>
        /// room_index selects the gate exit to land at. hero_id is matched against PhotonView ids
        /// and the local hero's NetId.
        /// </summary>
        public void TranslateToHall(int room_index, int hero_id)
        {
            StartCoroutine(setupToHall(room_index, hero_id));
        }

        IEnumerator setupToHall(int room_index, int hero_id)
        {
            // Outside online play, all heroes move together and room_index is ignored: every hero
            // lands one unit below room1_gate_exit.
            if(GameSettingMgr.singleton.gameType!=GameType.OnlineMutilPlayer) {
                ddSystem.inputCtrl.IgnoreInput();
                Camera.main.GetComponent<CameraCtrl>().beginCamAct(DIR.UP, 100f, 0.5f);
                foreach (Hero hero in ddSystem.heros)
                {
                    hero.ResetSyncPosUsingLerpTimer = 1.0f;
                }
                yield return new WaitForSeconds(0.5f);
                foreach (Hero hero in ddSystem.heros)
                {
                    hero.toNextStage();
                    hero.setToNextStageParam(1f, new Vector3(0, 2, 0), true);
                    Vector3 temp = this.room1_gate_exit.transform.position;
                    temp.y = temp.y - 1;
                    hero.transform.position = temp;
                }
                // The camera is placed 15 units below the gate exit, and beginCamAct then pans it
                // upward.
                Vector3 temp_cam = Camera.main.transform.position;
                temp_cam.x = this.room1_gate_exit.transform.position.x;
                temp_cam.y = this.room1_gate_exit.transform.position.y - 15;
                Camera.main.transform.position = temp_cam;
                Camera.main.GetComponent<CameraCtrl>().beginCamAct(DIR.UP, 100f, 0.135f);
                yield return new WaitForSeconds(1f);
                UIMgr.Instance.stageName.UpdateStageName(UITextCtrl.Instance.prison_str[GameSettingMgr.singleton.language]);
            } else {

                // Online, every client sets the lerp timer on the moving hero's view, but only the
                // client whose local hero matches hero_id moves that hero and its camera. A
                // room_index other than 1 or 2 moves nothing but still pans the camera and shows
                // the stage name.
                PhotonView targetView = PhotonView.Find(hero_id);
                if (targetView != null)
                {
                    targetView.GetComponent<Hero>().ResetSyncPosUsingLerpTimer = 1.0f;
                }
                Hero local_hero = ddSystem.GetLocalPlayer();
                if (local_hero.NetId == hero_id)
                {
                    ddSystem.inputCtrl.IgnoreInput();
                    Camera.main.GetComponent<CameraCtrl>().beginCamAct(DIR.UP, 100f, 0.5f);
                    local_hero.ResetSyncPosUsingLerpTimer = 1.0f;
                    yield return new WaitForSeconds(0.5f);
                        if (room_index == 1)
                        {
                            local_hero.toNextStage();
                            local_hero.setToNextStageParam(1f, new Vector3(0, 2, 0), true);
                            Vector3 temp = this.room1_gate_exit.transform.position;
                            temp.y = temp.y - 1;
                            local_hero.transform.position = temp;
                            Vector3 temp_cam = Camera.main.transform.position;
                            temp_cam.x = this.room1_gate_exit.transform.position.x;
                            temp_cam.y = this.room1_gate_exit.transform.position.y - 15;
                            Camera.main.transform.position = temp_cam;
                       }
                        else if (room_index == 2)
                        {
                            local_hero.toNextStage();
                            local_hero.setToNextStageParam(1f, new Vector3(0, 2, 0), true);
                            Vector3 temp = this.room2_gate_exit.transform.position;
                            temp.y = temp.y - 1;
                            local_hero.transform.position = temp;
                            Vector3 temp_cam = Camera.main.transform.position;
                            temp_cam.x = this.room2_gate_exit.transform.position.x;
                            temp_cam.y = this.room2_gate_exit.transform.position.y - 15;
                            Camera.main.transform.position = temp_cam;
                        }
                    Camera.main.GetComponent<CameraCtrl>().beginCamAct(DIR.UP, 100f, 0.135f);
                    yield return new WaitForSeconds(1f);
                    UIMgr.Instance.stageName.UpdateStageName(UITextCtrl.Instance.prison_str[GameSettingMgr.singleton.language]);
                }
            }
        }

        private void OnDestroy()
        {
            // When this stage object is destroyed, only the master client, while connected and
            // ready, removes the buffered RPCs it sent.
            if (PhotonNetwork.IsConnectedAndReady && PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.RemoveRPCs(PhotonNetwork.MasterClient);
            }
        }
    }
}
