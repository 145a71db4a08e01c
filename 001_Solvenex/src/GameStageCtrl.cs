/*
 * Picks which scene each exit of the current stage leads to, moves the party through an exit when
 * it is used, and keeps visited stages alive so they can be entered again. After a stage loads,
 * SceneChangeCallBack calls ConfirmNextStage. That method seeds Unity's Random with a seed from
 * DDSystem, so the draws repeat for the same level and stage index, and the master client sends
 * its chosen names to the others by Photon RPC. beginStageChange reads the exit that
 * StageWayActive stored, so it must run after it; it then either reactivates a kept stage or parks
 * the old one and starts a handshake-gated Photon level load. Scene names come from two holders
 * filled from the same JSON list: one whose lists shrink as scenes are used, and one kept whole as
 * a fallback. The level, type and stageIndex fields are read by almost every selector, so they
 * must be current before exits are chosen.
 */
using MiniJSON;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using static System.DateTime;

namespace Solvenex
{
    public class GameStageCtrl : MonoBehaviour
    {

        /// <summary>
        /// Current level. Together with type and stageIndex it decides which candidate lists and
        /// boss pools are used. RpcChangeScene overwrites it with the value the master sent.
        /// </summary>
        [NonSerialized]
        public StageLevel level = StageLevel.level_1;
        /// <summary>
        /// Normal or DLC. It only changes the choice on levels 3 and 4, where DLC switches to the
        /// ice cave and ruin lists. SetNextLevel sets it from the exit's isToDLCLayer flag.
        /// </summary>
        [NonSerialized]
        public StageType type = StageType.Normal;
        /// <summary>
        /// Stage of the loaded scene, set by setCurrentStage. ConfirmNextStage rewrites the
        /// to_scene_name of its exit_ways, and beginStageChange parks its game object when the
        /// party leaves.
        /// </summary>
        [NonSerialized]
        public GameStage cur_stage;
        /// <summary>
        /// Count of stages passed within the current level. ChangeToNewStage increments it for an
        /// ordinary exit, and a new level resets it to 0. Boss selectors fire once it reaches their
        /// threshold, and it is part of the Random seed key.
        /// </summary>
        [NonSerialized]
        public int stageIndex = 0;
        /// <summary>
        /// Instantiated once per level change by beginNextLevelAnimation, which looks up seven
        /// TextMesh children under map_page by path; a missing child makes that lookup throw.
        /// </summary>
        public Animator ToNextLevel_prefab;
        private DDSystem ddSystem;
        /// <summary>
        /// Raised by StageWayActive and cleared by SceneChangeCallBack, SetProfileScene and
        /// RestartGame. While it is true, further exit activations are ignored, so a second exit
        /// touched during a transition does nothing.
        /// </summary>
        private bool isStageChanging = false;
        public bool IsStageChanging
        {
            get
            {
                return isStageChanging;
            }
            set
            {
                isStageChanging = value;
            }
        }
        /// <summary>
        /// Written by the stage-list destroy process: false while destruction is running, true once
        /// the PhotonView objects are gone. Nothing in this class reads it.
        /// </summary>
        private bool isReadyDestroyStages = false;
        /// <summary>
        /// Raised by EveryClientsLoadSceneOver once all clients report a finished load.
        /// ToNextNewStageAndDeleteOldStages waits on it before destroying old stages.
        /// beginStageChange and RestartGame clear it.
        /// </summary>
        [NonSerialized]
        public bool isEveryClientsLoadSceneOver = false;
        /// <summary>
        /// Number of distinct players that have reported in the current round. It is reset together
        /// with the list when the round completes.
        /// </summary>
        private int clients_loadSceneOver_counter = 0;
        /// <summary>
        /// Actor numbers of players that have reported a finished load. A repeated report from the
        /// same actor is not counted again.
        /// </summary>
        private List<int> player_loadSceneOver_list = new List<int>();
        /// <summary>
        /// Rises by one for each new report in OneClientLoadSceneOverCheckOnServer. This class
        /// never resets it.
        /// </summary>
        public int ClientLoadSceneOverCount { get; set; }

        /// <summary>
        /// Hands EveryClientsLoadSceneOver to DDSystem's handshake under a fixed key, so the
        /// load-over flag is raised through that handshake rather than through the local tally
        /// below.
        /// </summary>
        public void OneClientLoadSceneOver()
        {
            ddSystem.HandshakeAction(EveryClientsLoadSceneOver, "GameStageCtrl_EveryClientsLoadSceneOver", false);
        }
        /// <summary>
        /// Polls every 0.1 seconds until every entry in Photon's player list is in the reported
        /// list, then clears the list and raises the load-over flag. It stops early if the flag is
        /// already set.
        /// </summary>
        System.Collections.IEnumerator CheckOtherClientsLoadSceneOver_Process()
        {
            while (!isEveryClientsLoadSceneOver)
            {
                yield return new WaitForSeconds(0.1f);
                // The count is rebuilt from scratch on each tick, so a player who leaves the room
                // drops out of both the count and PlayerList.Length.
                int count = 0;
                for (int i = 0;i < PhotonNetwork.PlayerList.Length;i++)
                {
                    if (PhotonNetwork.PlayerList[i] != null)
                    {
                        int id = PhotonNetwork.PlayerList[i].ActorNumber;
                        if (player_loadSceneOver_list.Contains(id))
                        {
                            count++;
                        }
                    }
                }
                // Completion needs every entry to be matched; a null slot adds to Length but never
                // to count. Example: three players with actors 1 and 2 reported gives count 2 and
                // polling continues, and the report from actor 3 ends it.
                if (count == PhotonNetwork.PlayerList.Length)
                {
                    player_loadSceneOver_list.Clear();
                    EveryClientsLoadSceneOver();
                    break;
                }
            }
        }
        /// <summary>
        /// Master-side tally of finished loads. Each actor counts once, and the round completes
        /// when enough distinct actors have reported.
        /// </summary>
        public void OneClientLoadSceneOverCheckOnServer(int player_id)
        {
            Debug.LogWarning("OneClientLoadSceneOverCheckOnServer : " + player_loadSceneOver_list.Contains(player_id) + " " + player_loadSceneOver_list.Count);
            if (!player_loadSceneOver_list.Contains(player_id))
            {
                Debug.LogWarning("OneClientLoadSceneOverCheckOnServer : " + clients_loadSceneOver_counter + " " + GameSettingMgr.singleton.player_num);
                player_loadSceneOver_list.Add(player_id);
                clients_loadSceneOver_counter++;
                ClientLoadSceneOverCount++;
                // In online multiplayer the round completes when the distinct count reaches the
                // room's player count. Example: a room of 3 receiving reports from actors 1, 2, 1,
                // 3 ignores the repeated 1 and completes on actor 3.
                if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
                {
                    if (clients_loadSceneOver_counter >= PhotonNetwork.CurrentRoom.PlayerCount)
                    {
                        // Clearing both the list and the counter before signalling lets the next
                        // stage change start a fresh round.
                        player_loadSceneOver_list.Clear();
                        clients_loadSceneOver_counter = 0;
                        EveryClientsLoadSceneOver();
                    }
                }
                else
                {
                    // In any other game type the first new report completes the round at once.
                    player_loadSceneOver_list.Clear();
                    clients_loadSceneOver_counter = 0;
                    EveryClientsLoadSceneOver();
                }
            }
        }
        /// <summary>
        /// Handshake callback and end point of both tallies. It only raises the flag; waiters such
        /// as ToNextNewStageAndDeleteOldStages see the change on their next check.
        /// </summary>
        public void EveryClientsLoadSceneOver()
        {
            Debug.Log("EveryClientsLoadSceneOver   Handshake Over");
            isEveryClientsLoadSceneOver = true;
        }
        /// <summary>
        /// Called at the end of beginStageChange so that the old-stage deletion waits for a new
        /// all-loaded signal rather than the previous one.
        /// </summary>
        public void ResetEveryClientsLoadSceneOverTag()
        {
            isEveryClientsLoadSceneOver = false;
        }
        /// <summary>
        /// Raised only by the handshake callback in OneClientInitStageOver. ChangeToNewStage and
        /// ToNextLevelCallBack clear it before a new load.
        /// </summary>
        public bool IsEveryClientsInitStageOver { get; protected set; }
        public void OneClientInitStageOver()
        {
            // Cleared before the handshake starts, so readers see false until the callback runs,
            // even if it was true from the previous stage.
            IsEveryClientsInitStageOver = false;
            ddSystem.HandshakeAction(()=> {
                IsEveryClientsInitStageOver = true;
            }, "GameStageCtrl_OneClientInitStageOver", false);
        }
        

        /// <summary>
        /// Stage index from which boss exits are chosen on levels 1 to 5. The hidden level uses 2
        /// instead.
        /// </summary>
        const int LEVEL_STAGE_MAX_INDEX = 4;
        /// <summary>
        /// Level 1 threshold used when DailyTaskMgr.Instance.IsAgree is set, moving the level 1
        /// boss one stage later.
        /// </summary>
        const int LEVEL1_CHALLENGE_STAGE_MAX_INDEX = 5;

        /// <summary>
        /// Root objects of every stage still kept, added once each by setCurrentStage. The object
        /// named exactly "stage" is the one in play; parked ones are renamed and skipped by the
        /// sync and deletion coroutines.
        /// </summary>
        private List<GameObject> stageObj_list;
        /// <summary>
        /// Exit chosen by the last StageWayActive. beginStageChange, ChangeToNewStage,
        /// ToNextLevelCallBack and SceneChangeCallBack all read it.
        /// </summary>
        private StageWay active_stageWay;
        /// <summary>
        /// Stage object the party has just left. SceneChangeCallBack writes its instance ID into
        /// the new stage's entry way so that walking back reactivates it.
        /// </summary>
        private GameObject last_stage_obj;
        /// <summary>
        /// True when beginStageChange loads a new scene, false when it reactivates a kept stage.
        /// SceneChangeCallBack links IDs and picks exits only when it is true.
        /// </summary>
        private bool isNewSceneChange = false;
        /// <summary>
        /// Direction of the exit used last. setCurrentStage passes it to SetEntryWay on the next
        /// stage.
        /// </summary>
        private DIR last_stageWay_dir;
        /// <summary>
        /// Index into cur_stage.exit_ways of the exit that leads to a side room, or -1 when there
        /// is none.
        /// </summary>
        private int m_room_index = -1;
        /// <summary>
        /// Distinct player IDs that sent a ready event. The master clears it before sending
        /// RpcChangeScene.
        /// </summary>
        private List<int> readyForLoadScene_client_list = new List<int>();
        /// <summary>
        /// Incremented for every ready event, repeats included, so it can exceed the size of the
        /// list above.
        /// </summary>
        private float readyForLoadScene_client_num = 0;
        /// <summary>
        /// Gate for CheckLoadSceneProcessByHandshake. ChangeToNewStage raises it at once for an
        /// ordinary exit, while a layer change clears it and the stage-list destroy process raises
        /// it only after everything is destroyed.
        /// </summary>
        [NonSerialized]
        public bool isClientDestroyAllStage = false;
        /// <summary>
        /// Set by setTestScene. beginStageChange replaces the target scene with test_scene once and
        /// clears it.
        /// </summary>
        private bool isTestScene = false;
        private string test_scene;
        /// <summary>
        /// Scene to load while restoring a profile. Set by SetProfileScene and used once by
        /// beginStageChange, which then empties it.
        /// </summary>
        private string profileScene;
        /// <summary>
        /// Candidate lists that shrink as scenes are used, so the same scene is not offered twice
        /// while others remain.
        /// </summary>
        private GameScenesHolder gameScenesHolder;
        /// <summary>
        /// Same lists filled from the same JSON. They are used as a fallback when a consumable list
        /// is empty, and as fixed pools for some bosses.
        /// </summary>
        private GameScenesHolder gameScenesHolder_No_Remove;
        /// <summary>
        /// The list exists from construction, so IsEmptyStageList and setCurrentStage work even
        /// before Start runs.
        /// </summary>
        public GameStageCtrl()
        {
            this.stageObj_list = new List<GameObject>();
        }

        void Awake()
        {
        }
        // Use this for initialization
        void Start()
        {
            // DDSystem must sit on the parent object. ConfirmNextStage fetches it again if it is
            // still null, because it can run before Start.
            ddSystem = transform.parent.GetComponent<DDSystem>();
            // Both holders are built here, and every selector reads them, so exits cannot be
            // chosen before Start.
            setupGameScenesHolder();
        }
        /// <summary>
        /// Resets progress to level 1 stage 0 and clears the change and load flags. type, the scene
        /// holders and the kept stages that still exist are left as they are.
        /// </summary>
        public void RestartGame()
        {
            level = StageLevel.level_1;
            stageIndex = 0;
            isStageChanging = false;
            isEveryClientsLoadSceneOver = false;
            // Walks backward so removing a destroyed entry does not shift entries not yet visited.
            // Unity's null comparison also matches destroyed objects.
            for (int i = stageObj_list.Count - 1; i >= 0; i--)
            {
                GameObject stage_obj = stageObj_list[i];
                if (stage_obj == null)
                {
                    stageObj_list.Remove(stage_obj);
                }
            }
        }
        /// <summary>
        /// True inside a lunar-calendar window. Months 2 to 11 are out, month 12 counts only from
        /// day 29, and month 1 only up to day 15. Example: 12/28 gives false, 12/29 true, 1/15 true
        /// and 1/16 false.
        /// </summary>
        private bool IsSpringFestival()
        {
            bool isSpring = true;
            LunarDate lunarDate = new LunarDate(DateTime.Now);
            int day = lunarDate.Day;
            int month = lunarDate.Month;
            if (month > 1 && month < 12)
            {
                isSpring = false;
            }
            if (month == 12 && day < 29)
            {
                isSpring = false;
            }
            if (month == 1 && day > 15)
            {
                isSpring = false;
            }
            return isSpring;
        }
        /// <summary>
        /// True from 22 to 30 December inclusive. Both months are 12, so the else branch drops
        /// every other month and the two day checks trim December. Example: 21 December gives
        /// false, 22 true, 30 true, 31 false.
        /// </summary>
        private bool IsChristmas()
        {
            bool isChristmas = true;
            int start_month = 12;
            int start_day = 22;
            int end_month = 12;
            int end_day = 30;
            int day = System.DateTime.Now.Day;
            int month = System.DateTime.Now.Month;
            // start_month equals end_month here, so this branch is not taken; it only applies to a
            // window that wraps the year end.
            if (start_month > end_month)//When to December is chrsitmas time. and end month < start month
            {
                if (month > end_month && month < start_month)
                {
                    isChristmas = false;
                }
            }
            else//When to December is not chrsitmas time. and end month > start month
            {
                if (month < start_month || month > end_month)
                {
                    isChristmas = false;
                }
            }
            if (month == start_month && day < start_day)
            {
                isChristmas = false;
            }
            if (month == end_month && day > end_day)
            {
                isChristmas = false;
            }
            return isChristmas;
        }
        
        /// <summary>
        /// Waits three end-of-frame points before asking every client by RPC to switch music, so
        /// the request goes out after the current frame's work has settled.
        /// </summary>
        System.Collections.IEnumerator playBkgMusicDelay(string bkg_music )
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            ddSystem.photonView.RPC("RpcChangeBGM", RpcTarget.All, bkg_music);
        }

        /// <summary>
        /// Setting it on the master client also sends the value to every other client, so each call
        /// from ConfirmNextStage_GetRoomIndex costs one RPC.
        /// </summary>
        public int RoomIndex
        {
            set
            {
                m_room_index = value;
                if (PhotonNetwork.IsMasterClient)
                {
                    ddSystem.photonView.RPC("RpcSetRoomIndex", RpcTarget.Others, value);
                }
            }
            get
            {
                return m_room_index;
            }
        }
        /// <summary>
        /// Chooses the destination of every exit of cur_stage, then the master broadcasts it. The
        /// steps between InitState and the state restore run from a seed keyed on level and
        /// stageIndex, so the draws repeat for the same key; adding or removing a Random call in
        /// between changes every later draw.
        /// </summary>
        public void ConfirmNextStage()
        {
            string cur_scene_name = SceneManager.GetActiveScene().name;
            if (ddSystem == null)
            {
                ddSystem = transform.parent.GetComponent<DDSystem>();
            }
            // The game round is read before seeding. Several selectors only add scenes from round
            // 2 on, or switch scenes on rounds 1, 2 and 3 or later.
            int game_round = ddSystem.gameDataMgr.GetGameRound();
            // The current Random state is kept so that code outside this method goes on with its
            // own sequence after the seeded block.
            UnityEngine.Random.State old_seed = UnityEngine.Random.state;
            // Example key: level_2 at stageIndex 3 gives "level_2_3". The same key always gives
            // the same seed and draw sequence.
            UnityEngine.Random.InitState(ddSystem.GetSyncSeed(level.ToString() + "_" + stageIndex.ToString()));
            // Order matters: the room exit must be fixed first, because the scene selectors skip
            // it and the room step fills it last.
            ConfirmNextStage_GetRoomIndex();
            ConfirmNextStage_Audio();
            Debug.Log("StageCtrl: cur scene name : " + cur_scene_name + ", level: " + level);
            ConfirmNextStage_HideSceneCheck(cur_scene_name);
            ConfirmNextStage_Scene(cur_scene_name, game_round);
            ConfirmNextStage_Scene_Room();
            UnityEngine.Random.state = old_seed;
            //RPC
            string exit_scene = "";
            string room_scene = "";
            string result = "StageCtrl: result: ";
            for (int i = 0; i < cur_stage.exit_ways.Count; i++)
            {
                if (i == RoomIndex)
                {
                    room_scene = cur_stage.exit_ways[i].to_scene_name;
                    result += "Room: " + i + " :" + room_scene + "; ";
                }
                else
                {
                    exit_scene = cur_stage.exit_ways[i].to_scene_name;
                    result += "Scene: " + i + " :" + exit_scene + "; ";
                }
            }
            Debug.Log(result);
            // Only the master sends. Receivers apply exit_scene to every exit except room_index,
            // replacing their own draws.
            if (PhotonNetwork.IsMasterClient)
            {
                ddSystem.photonView.RPC("RpcComfirmNextScene", RpcTarget.Others, exit_scene, room_scene, RoomIndex);
            }
        }
        /// <summary>
        /// Turns one exit into a side room, but only when the stage has more than one exit and
        /// none of them leads to the next layer. When loading a profile, the saved index is reused
        /// instead of drawn. Even then no Random draw is made, so later draws fall on different
        /// values than in a fresh run.
        /// </summary>
        private void ConfirmNextStage_GetRoomIndex()
        {
            // Reset first, so a stage without a room leaves -1. On the master this assignment is
            // already broadcast by the RoomIndex setter.
            RoomIndex = -1;
            bool has_next_layer_exit = false;
            foreach (StageWay sw in cur_stage.exit_ways)
            {
                if (sw.isToNextLayer == true)
                {
                    has_next_layer_exit = true;
                    break;
                }
            }
            // Example: a stage with exits RIGHT and DOWN and no next-layer exit draws Range(0, 2),
            // giving 0 or 1. A single-exit stage never gets a room.
            if (cur_stage.exit_ways.Count > 1 && has_next_layer_exit == false)
            {
                if (GameSettingMgr.singleton.isLoadProfile == false)
                {

                    RoomIndex = UnityEngine.Random.Range(0, cur_stage.exit_ways.Count);
                    // Stored in the profile so that a later profile load reuses the same index
                    // instead of drawing it.
                    ddSystem.profileMgr.RoomIndex = RoomIndex;
                }
                else
                {
                    RoomIndex = ddSystem.profileMgr.RoomIndex;
                }
            }
            Debug.Log("StageCtrl: Room Index " + RoomIndex);
        }
        /// <summary>
        /// Starts music only at two points: the second stage of level 1 and the first stage of the
        /// hidden level. The other listed cases return without touching music.
        /// </summary>
        private void ConfirmNextStage_Audio()
        {
            if (level == StageLevel.level_1 && stageIndex == 1)
            {
                // Goes through playBkgMusicDelay, so the change reaches all clients by RPC after
                // three frames.
                StartCoroutine(playBkgMusicDelay(AudioCategory.sceneBGM_goblinTower.ToString()));
                return;
            }
            if (level == StageLevel.level_2 && stageIndex == 0)
            {
                return;
            }
            if (level == StageLevel.level_3 && stageIndex == 0)
            {
                return;
            }
            if (level == StageLevel.level_4 && stageIndex == 0)
            {
                return;
            }
            if (level == StageLevel.level_5 && stageIndex == 0)
            {
                return;
            }
            if (level == StageLevel.level_hidden && stageIndex == 0)
            {
                StartCoroutine(playBkgMusicDelay(AudioCategory.sceneBGM_skullDungeon.ToString()));
                return;
            }
        }
        /// <summary>
        /// Only after the third-round final secret room on level 5, the first non-null StageExit
        /// exit is sent into the hidden level's normal scenes. The later selectors still run
        /// afterwards and can overwrite this name.
        /// </summary>
        private void ConfirmNextStage_HideSceneCheck(string cur_scene_name)
        {
            if (cur_scene_name.Equals("chapterFinal_dukeSecretRoom_thirdRound") && level == StageLevel.level_5)
            {
                for (int i = 0; i < cur_stage.exit_ways.Count; i++)
                {
                    StageWay stageWay = cur_stage.exit_ways[i];
                    if (stageWay != null)
                    {
                        if (stageWay.wayType == StageWayType.StageExit)
                        {
                            List<string> hidden_list_archer = gameScenesHolder_No_Remove.level_hidden_normal;
                            List<string> hidden_list = gameScenesHolder.level_hidden_normal;
                            string scene = "";
                            Debug.Log("StageCtrl: " + hidden_list.Count);
                            // A name drawn from the consumable list is removed from it, so each
                            // hidden scene is used at most once while any remain.
                            if (hidden_list.Count > 0)
                            {
                                scene = hidden_list[UnityEngine.Random.Range(0, hidden_list.Count)];
                                hidden_list.Remove(scene);
                            }
                            else
                            {
                                // With the consumable list empty, the fixed list is drawn until a
                                // name differs from the active scene. After 10000 equal draws the
                                // last one is kept.
                                for (int j = 0; j < 10000; j++)
                                {
                                    scene = hidden_list_archer[UnityEngine.Random.Range(0, hidden_list_archer.Count)];
                                    if (scene != SceneManager.GetActiveScene().name)
                                    {
                                        break;
                                    }
                                }
                            }
                            stageWay.to_scene_name = scene;
                            Debug.Log("StageCtrl: ConfirmNextStage_HideSceneCheck: " + level + " " + stageIndex + ", next scene: " + scene);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills every StageExit exit except the room exit. The boss selectors are tried in order
        /// and the first whose conditions hold sets the name; if none applies, the normal-stage
        /// selector does.
        /// </summary>
        private void ConfirmNextStage_Scene(string cur_scene_name, int game_round)
        {
            for (int i = 0; i < cur_stage.exit_ways.Count; i++)
            {
                if (i != RoomIndex)
                {

                    StageWay exit_way = cur_stage.exit_ways[i];
                    if (exit_way != null)
                    {
                        if (exit_way.wayType == StageWayType.StageExit)
                        {
                            //Stage To Boss Scene
                            if (ConfirmNextStage_Scene_level_1_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_2_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_3_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_4_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_5_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_hidden_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_iceCave_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else if (ConfirmNextStage_Scene_level_ruin_To_Boss(cur_scene_name, game_round, exit_way))
                            {
                                Debug.Log("ConfirmNextScene: Boss: index: " + i + ", DIR: " + exit_way.inputToMove + ", scene:" + exit_way.to_scene_name);
                            }
                            else
                            {
                                //Stage To Normal Stage
                                ConfirmNextStage_Scene_Normal(cur_scene_name, game_round, exit_way);
                            }
                            
                            Debug.Log("StageCtrl: Exit Way: " + exit_way.to_scene_name);
                        }
                    }
               
                }
            }
        }
        /// <summary>
        /// Level 1 boss choice once stageIndex reaches 4, or 5 with IsAgree. DOWN, UP and RIGHT
        /// exits get fixed boss pools. Any other direction gets an ordinary level 1 scene.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_1_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            int maxIndex = LEVEL_STAGE_MAX_INDEX;
            if (DailyTaskMgr.Instance.IsAgree)
            {
                maxIndex = LEVEL1_CHALLENGE_STAGE_MAX_INDEX;
            }
            if (exit_way.isToNextLayer == false
                && level == StageLevel.level_1
                && stageIndex >= maxIndex)
            {
                if (exit_way.inputToMove == DIR.DOWN || exit_way.inputToMove == DIR.UP || exit_way.inputToMove == DIR.RIGHT)
                {
                    if (exit_way.inputToMove == DIR.DOWN)
                    {
                        List<string> boss_datas = new List<string>();
                        boss_datas.Add("boss_goblin_king");
                        boss_datas.Add("boss_goblin_fort");
                        // From round 2 a third candidate is added. The new-year fortress replaces
                        // the plain one only when the fixed pool lists it and IsSpringFestival is
                        // true.
                        if (game_round >= 2)
                        {
                            if (gameScenesHolder_No_Remove.level_1_boss.Contains("boss_goblin_fortress_newYear") && IsSpringFestival())
                            {
                                boss_datas.Add("boss_goblin_fortress_newYear");
                            }
                            else
                            {
                                boss_datas.Add("boss_goblin_fortress");
                            }
                        }
                        // Example: round 1 has 2 candidates, 1/2 chance each. Round 2 or later has
                        // 3 candidates, 1/3 chance each.
                        var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                        exit_way.to_scene_name = result_scene_name;
                    }
                    else if (exit_way.inputToMove == DIR.RIGHT)
                    {
                        // Picking this boss removes its level 2 counterpart from the consumable
                        // level 2 boss pool, so that pool cannot offer it later in the run.
                        exit_way.to_scene_name = "boss_the_puppy";
                        gameScenesHolder.level_2_boss.Remove("boss_the_puppy_level2");
                    }
                    else if (exit_way.inputToMove == DIR.UP)
                    {
                        List<string> boss_datas = new List<string>();
                        boss_datas.Add("boss_goblin_fort");
                        boss_datas.Add("boss_slime_king");
                        var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                        exit_way.to_scene_name = result_scene_name;
                        if (exit_way.to_scene_name == "boss_slime_king")
                        {
                            // Same pairing as above: the slime king's level 2 scene leaves the
                            // consumable level 2 pool once its level 1 scene is chosen.
                            gameScenesHolder.level_2_boss.Remove("boss_slime_king_level2");
                        }
                    }
                }
                else
                {
                    // Up to ten draws from the fixed level 1 DOWN list, stopping at the first name
                    // containing "Down" or "Right". After ten misses the tenth draw is used
                    // anyway.
                    string result_scene_name = "";
                    for (int j = 0; j < 10; j++)
                    {
                        List<string> list_temp;
                        list_temp = gameScenesHolder_No_Remove.level_1_scenes_DOWN;
                        result_scene_name = list_temp[UnityEngine.Random.Range(0, list_temp.Count)];
                        if (result_scene_name.Contains("Down") || result_scene_name.Contains("Right"))
                        {
                            break;
                        }
                    }
                    exit_way.to_scene_name = result_scene_name;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Level 2 boss choice, only for a RIGHT exit once stageIndex reaches 4, drawn from the
        /// consumable level 2 boss pool without removing the pick.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_2_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_2
                    && stageIndex >= LEVEL_STAGE_MAX_INDEX
                    && exit_way.inputToMove == DIR.RIGHT)
            {
                // Before round 2 both Yaksha scenes are removed from the pool. The removal lasts
                // for the rest of the run, because the consumable holder is only rebuilt by
                // setupGameScenesHolder.
                if (game_round < 2)
                {
                    gameScenesHolder.level_2_boss.Remove("boss_Bloody_Yaksha_level2");
                    gameScenesHolder.level_2_boss.Remove("boss_Crazy_Yaksha_level2");
                }
                var boss_datas = gameScenesHolder.level_2_boss;
                var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                exit_way.to_scene_name = result_scene_name;
                // A chosen level 2 boss removes its later-level counterpart, so the same boss is
                // not offered again on level 3 or 4.
                if (result_scene_name.Equals("boss_Bloody_Yaksha_level2"))
                {
                    gameScenesHolder.level_4_boss.Remove("boss_Bloody_Yaksha");
                }
                else if (result_scene_name.Equals("boss_Crazy_Yaksha_level2"))
                {
                    gameScenesHolder.level_4_boss.Remove("boss_Crazy_Yaksha");
                }
                else if (result_scene_name.Equals("boss_Rollingmon_level2"))
                {
                    gameScenesHolder.level_3_boss.Remove("boss_Rollingmon_level3");
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Boss choice for Normal-type level 3 once stageIndex reaches 4. Rollingmon is offered on
        /// every direction until level 2 has used it, since picking it there removes it from the
        /// level 3 pool.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_3_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_3
                    && type == StageType.Normal
                    && stageIndex >= LEVEL_STAGE_MAX_INDEX)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    List<string> boss_datas = new List<string>();
                    boss_datas.Add("boss_Great_Rock");
                    if (gameScenesHolder.level_3_boss.Contains("boss_Rollingmon_level3"))
                    {
                        boss_datas.Add("boss_Rollingmon_level3");
                    }
                    // FishGuard is only offered from round 2. Example: round 1 with Rollingmon
                    // still present gives 2 candidates, and round 2 gives 3.
                    if (game_round >= 2)
                    {
                        boss_datas.Add("boss_FishGuard");
                    }
                    var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                    exit_way.to_scene_name = result_scene_name;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    List<string> boss_datas = new List<string>();
                    // The Christmas variant replaces the plain Cyclops from 22 to 30 December.
                    if (IsChristmas())
                    {
                        boss_datas.Add("boss_Cyclops_ChristmasParty");
                    }
                    else
                    {
                        boss_datas.Add("boss_Cyclops");
                    }
                    if (gameScenesHolder.level_3_boss.Contains("boss_Rollingmon_level3"))
                    {
                        boss_datas.Add("boss_Rollingmon_level3");
                    }
                    var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                    exit_way.to_scene_name = result_scene_name;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    List<string> boss_datas = new List<string>();
                    boss_datas.Add("boss_MoleShark");
                    boss_datas.Add("boss_GBA_level3");
                    if (gameScenesHolder.level_3_boss.Contains("boss_Rollingmon_level3"))
                    {
                        boss_datas.Add("boss_Rollingmon_level3");
                    }
                    var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                    exit_way.to_scene_name = result_scene_name;
                    // Picking the level 3 GBA scene removes the level 4 GBA scene from the
                    // consumable pool, so the level 4 UP exit will not offer it.
                    if (exit_way.to_scene_name.Equals("boss_GBA_level3"))
                    {
                        gameScenesHolder.level_4_boss.Remove("boss_GBA_level4");
                    }
                }
                // An exit facing any other direction still counts as handled here, so it keeps
                // whatever scene name it already had and the normal selector is not tried.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Boss choice for Normal-type level 4 once stageIndex reaches 4. Yaksha candidates need
        /// round 2 or later and must still be in the consumable pool.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_4_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_4
                    && type == StageType.Normal
                    && stageIndex >= LEVEL_STAGE_MAX_INDEX)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    List<string> boss_datas = new List<string>();
                    boss_datas.Add("boss_death_lord");
                    boss_datas.Add("boss_madKing");
                    if (gameScenesHolder.level_4_boss.Contains("boss_Bloody_Yaksha") && game_round >= 2)
                    {
                        boss_datas.Add("boss_Bloody_Yaksha");
                    }
                    var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                    exit_way.to_scene_name = result_scene_name;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    List<string> boss_datas = new List<string>();
                    boss_datas.Add("boss_Ghost_General");
                    if (gameScenesHolder.level_4_boss.Contains("boss_Crazy_Yaksha") && game_round >= 2)
                    {
                        boss_datas.Add("boss_Crazy_Yaksha");
                    }
                    // GBA is only offered if level 3 did not take it first.
                    if (gameScenesHolder.level_4_boss.Contains("boss_GBA_level4"))
                    {
                        boss_datas.Add("boss_GBA_level4");
                    }
                    var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                    exit_way.to_scene_name = result_scene_name;
                }
                else
                {
                    List<string> boss_datas = new List<string>();
                    boss_datas.Add("boss_death_lord_II");
                    if (game_round >= 2)
                    {
                        boss_datas.Add("boss_Death_Dragon");
                    }
                    var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                    exit_way.to_scene_name = result_scene_name;
                    Debug.LogWarning(boss_datas.Count + " " + exit_way.to_scene_name);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Level 5 from stageIndex 4 on. A RIGHT exit walks a fixed boss chain ending in the
        /// round's secret room. UP and other exits pick an ordinary level 5 scene, retrying up to
        /// ten times for a name containing "Right".
        /// </summary>
        private bool ConfirmNextStage_Scene_level_5_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_5
                    && stageIndex >= LEVEL_STAGE_MAX_INDEX)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    // The named bosses are checked before the generic "boss" test because their
                    // names also contain "boss". Reordering would send them back to the first
                    // guard.
                    if (cur_scene_name.Equals("boss_demon_lord") || cur_scene_name.Equals("boss_Evil_Earl") || cur_scene_name.Equals("boss_Evil_Hunter"))//final round 3
                    {
                        // Round 1 and round 2 have their own secret rooms. Round 3 and later share
                        // the third-round room.
                        if (game_round == 1)
                        {
                            exit_way.to_scene_name = "chapterFinal_dukeSecretRoom_firstRound";
                        }
                        else if (game_round == 2)
                        {
                            exit_way.to_scene_name = "chapterFinal_dukeSecretRoom_secondRound";
                        }
                        else
                        {
                            exit_way.to_scene_name = "chapterFinal_dukeSecretRoom_thirdRound";
                        }
                    }
                    else if (cur_scene_name.Equals("boss_demon_after_guard_1"))//final round 2 or 1
                    {
                        if (game_round == 1)
                        {
                            exit_way.to_scene_name = "boss_demon_lord";
                        }
                        else if (game_round == 2)
                        {
                            exit_way.to_scene_name = "boss_Evil_Earl";
                        }
                        else
                        {
                            exit_way.to_scene_name = "boss_Evil_Hunter";
                        }
                    }
                    else if (cur_scene_name.Contains("boss"))//final round 1
                    {
                        exit_way.to_scene_name = "boss_demon_after_guard_1";
                    }
                    else
                    {
                        // From a non-boss scene the next boss comes from the consumable level 5
                        // pool, with the chain bosses left out and further filters depending on
                        // difficulty and hero count.
                        string result_scene_name = "";
                        List<string> boss_datas = new List<string>();
                        GameDifficultyMode.DifficultyMode mode = GameDifficultyMode.getSingleton().Mode;
                        if (mode == GameDifficultyMode.DifficultyMode.Easy)
                        {
                            foreach (string str in gameScenesHolder.level_5_boss)
                            {
                                if (!str.Equals("boss_demon_lord") && !str.Equals("boss_Evil_Earl") && !str.Equals("boss_Evil_Hunter") && !str.Equals("boss_demon_after_guard_1"))
                                {
                                    // && binds tighter than ||. With more than one hero every name
                                    // passes; with exactly one hero, names containing "CD" and the
                                    // red dragon are dropped.
                                    if (ddSystem.heros.Count != 1 || !str.Contains("CD") && !str.Equals("boss_red_dragon"))
                                    {
                                        boss_datas.Add(str);
                                    }
                                }
                            }
                        }
                        else if (mode == GameDifficultyMode.DifficultyMode.Normal)
                        {
                            foreach (string str in gameScenesHolder.level_5_boss)
                            {
                                if (!str.Equals("boss_demon_lord") && !str.Equals("boss_Evil_Earl") && !str.Equals("boss_Evil_Hunter") && !str.Equals("boss_demon_after_guard_1"))
                                {
                                    // Normal difficulty only drops names containing "CD", and only
                                    // for a single hero.
                                    if (ddSystem.heros.Count != 1 || !str.Contains("CD"))
                                    {
                                        boss_datas.Add(str);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (string str in gameScenesHolder.level_5_boss)
                            {
                                // Other difficulties ignore hero count and drop the C and D
                                // Beettarius scenes, leaving the combined CD scene eligible.
                                if (!str.Equals("boss_demon_lord") && !str.Equals("boss_Evil_Earl") && !str.Equals("boss_Evil_Hunter") && !str.Equals("boss_demon_after_guard_1") && !str.Equals("boss_demon_Beettarius_C") && !str.Equals("boss_demon_Beettarius_D"))
                                {
                                    boss_datas.Add(str);
                                }
                            }
                        }
                        result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                        // An empty drawn name falls back to a fixed Beettarius scene. A single
                        // hero below Nightmare gets C or D with an extra Random draw, and any
                        // other case gets CD.
                        if (!string.IsNullOrEmpty(result_scene_name))
                        {
                            exit_way.to_scene_name = result_scene_name;
                        }
                        else
                        {
                            if (ddSystem.heros.Count == 1)
                            {
                                if (GameDifficultyMode.DifficultyMode.Nightmare != GameDifficultyMode.getSingleton().Mode)
                                {
                                    if (UnityEngine.Random.Range(0, 2) == 0)
                                    {
                                        exit_way.to_scene_name = "boss_demon_Beettarius_C";
                                    }
                                    else
                                    {
                                        exit_way.to_scene_name = "boss_demon_Beettarius_D";
                                    }
                                }
                                else if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
                                {
                                    exit_way.to_scene_name = "boss_demon_Beettarius_CD";
                                }
                            }
                            else
                            {
                                exit_way.to_scene_name = "boss_demon_Beettarius_CD";
                            }
                        }
                    }
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    string result_scene_name = "";
                    // UP exits retry up to ten times on the fixed level 5 DOWN list for a name
                    // containing "Right". After ten misses the tenth draw is used.
                    for (int j = 0; j < 10; j++)
                    {
                        List<string> list_temp;
                        list_temp = gameScenesHolder_No_Remove.level_5_scenes_DOWN;
                        result_scene_name = list_temp[UnityEngine.Random.Range(0, list_temp.Count)];
                        if (result_scene_name.Contains("Right"))
                        {
                            break;
                        }
                    }
                    exit_way.to_scene_name = result_scene_name;
                }
                else
                {
                    string result_scene_name = "";
                    // Every other direction does the same on the fixed level 5 UP list.
                    for (int j = 0; j < 10; j++)
                    {
                        List<string> list_temp;
                        list_temp = gameScenesHolder_No_Remove.level_5_scenes_UP;
                        result_scene_name = list_temp[UnityEngine.Random.Range(0, list_temp.Count)];
                        if (result_scene_name.Contains("Right"))
                        {
                            break;
                        }
                    }
                    exit_way.to_scene_name = result_scene_name;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Hidden-level boss for a RIGHT exit once stageIndex reaches 2, drawn from the consumable
        /// hidden boss pool without removing the pick.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_hidden_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_hidden
                    && stageIndex >= 2
                    && exit_way.inputToMove == DIR.RIGHT)
            {
                List<string> boss_datas = null;
                boss_datas = gameScenesHolder.level_hidden_boss;
                var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                exit_way.to_scene_name = result_scene_name;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Boss for DLC-type level 3 on any exit direction once stageIndex reaches 4, drawn from
        /// the consumable ice cave boss pool.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_iceCave_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_3
                    && type == StageType.DLC
                    && stageIndex >= LEVEL_STAGE_MAX_INDEX)
            {
                List<string> boss_datas = null;
                boss_datas = gameScenesHolder.level_iceCave_boss;
                var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                exit_way.to_scene_name = result_scene_name;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Boss for DLC-type level 4 on any exit direction once stageIndex reaches 4, drawn from
        /// the consumable ruin boss pool.
        /// </summary>
        private bool ConfirmNextStage_Scene_level_ruin_To_Boss(string cur_scene_name, int game_round, StageWay exit_way)
        {
            if (exit_way.isToNextLayer == false
                    && level == StageLevel.level_4
                    && type == StageType.DLC
                    && stageIndex >= LEVEL_STAGE_MAX_INDEX)
            {
                List<string> boss_datas = null;
                boss_datas = gameScenesHolder.level_ruin_boss;
                var result_scene_name = boss_datas[UnityEngine.Random.Range(0, boss_datas.Count)];
                exit_way.to_scene_name = result_scene_name;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fills two new lists with the candidates of the first matching selector, then draws from
        /// the consumable copy, or from the fixed copy when that is empty.
        /// </summary>
        private void ConfirmNextStage_Scene_Normal(string cur_scene_name, int game_round, StageWay exit_way)
        {

            // AddRange copies the names into these local lists. Removing a pick from them does not
            // shrink the holder's lists.
            List<string> scenes_list = new List<string>();
            List<string> scenes_list_no_remove = new List<string>();
            if (ConfirmNextStage_Scene_Normal_level_1(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_1");
            }
            else if (ConfirmNextStage_Scene_Normal_level_2(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_2");
            }
            else if (ConfirmNextStage_Scene_Normal_level_2_To_Next(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_2_To_Next");
            }
            else if (ConfirmNextStage_Scene_Normal_level_3(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_3");
            }
            else if (ConfirmNextStage_Scene_Normal_level_iceCave(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_iceCave");
            }
            else if (ConfirmNextStage_Scene_Normal_level_3_To_Next(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_3_To_Next");
            }
            else if (ConfirmNextStage_Scene_Normal_level_4(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_4");
            }
            else if (ConfirmNextStage_Scene_Normal_level_ruin(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_ruin");
            }
            else if (ConfirmNextStage_Scene_Normal_level_5(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_5");
            }
            else if (ConfirmNextStage_Scene_Normal_level_hidden(cur_scene_name, game_round, exit_way, scenes_list, scenes_list_no_remove))
            {
                Debug.Log("StageCtrl: Normal: level_hidden");
            }
            string result_scene_name = "";
            if (scenes_list != null && scenes_list.Count > 0)
            {
                //select scene to move
                result_scene_name = scenes_list[UnityEngine.Random.Range(0, scenes_list.Count)];
                // This removal only affects the local copy, which is dropped when the method
                // returns.
                scenes_list.Remove(result_scene_name);
            }
            else if (scenes_list_no_remove != null && scenes_list_no_remove.Count > 0)
            {
                // Fallback: up to 10000 draws from the fixed list until a name differs from the
                // active scene. If every draw matches, the last one is kept.
                for (int j = 0; j < 10000; j++)
                {
                    result_scene_name = scenes_list_no_remove[UnityEngine.Random.Range(0, scenes_list_no_remove.Count)];
                    if (result_scene_name != SceneManager.GetActiveScene().name)
                    {
                        break;
                    }
                }
            }
            // An empty result leaves the exit's existing scene name in place.
            if (!string.IsNullOrEmpty(result_scene_name))
            {
                exit_way.to_scene_name = result_scene_name;
            }
        }
        /// <summary>
        /// Ordinary level 1 exits. The list is named for the side the next scene is entered from: a
        /// RIGHT exit draws from LEFT scenes, DOWN from UP, and UP from DOWN.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_1(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_1
                    && exit_way.isToNextLayer == false)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_1_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_1_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_1_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_1_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_1_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_1_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary level 2 exits, plus the level 1 exit into level 2, which always draws level 2
        /// LEFT scenes whatever its direction.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_2(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if ((level == StageLevel.level_2
                     && exit_way.isToNextLayer == false)
                     || (level == StageLevel.level_1 && exit_way.isToNextLayer == true))
            {
                if (level == StageLevel.level_1 && exit_way.isToNextLayer == true)
                {
                    scenes_list.AddRange(gameScenesHolder.level_2_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_2_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_2_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_2_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_2_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_2_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_2_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_2_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Level 2 exits into the next layer go to level 3 or to the ice cave depending on
        /// isToDLCLayer, with the same opposite-side mapping. It sits after the ordinary level 2
        /// selector so that level 2 ordinary exits never reach it.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_2_To_Next(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_2
                     && exit_way.isToNextLayer == true)
            {
                if (exit_way.isToDLCLayer == false)
                {
                    Debug.Log("StageCtrl: level_2 to not dlc");
                    if (exit_way.inputToMove == DIR.RIGHT)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_3_scenes_LEFT);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_3_scenes_LEFT);
                    }
                    else if (exit_way.inputToMove == DIR.DOWN)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_3_scenes_UP);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_3_scenes_UP);
                    }
                    else if (exit_way.inputToMove == DIR.UP)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_3_scenes_DOWN);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_3_scenes_DOWN);
                    }
                }
                else
                {
                    Debug.Log("StageCtrl: level_2 to in dlc");
                    if (exit_way.inputToMove == DIR.RIGHT)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_iceCave_scenes_LEFT);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_iceCave_scenes_LEFT);
                    }
                    else if (exit_way.inputToMove == DIR.DOWN)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_iceCave_scenes_UP);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_iceCave_scenes_UP);
                    }
                    else if (exit_way.inputToMove == DIR.UP)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_iceCave_scenes_DOWN);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_iceCave_scenes_DOWN);
                    }
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary exits of Normal-type level 3, using the opposite-side level 3 lists.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_3(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            //Stage To Next Scene
            if (level == StageLevel.level_3
                     && exit_way.isToNextLayer == false
                     && type == StageType.Normal)
            {
                Debug.Log("StageCtrl: level_3");
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_3_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_3_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_3_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_3_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_3_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_3_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary exits of DLC-type level 3, using the ice cave lists.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_iceCave(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_3
                     && exit_way.isToNextLayer == false
                     && type == StageType.DLC)
            {
                Debug.Log("StageCtrl: level_iceCave");
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_iceCave_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_iceCave_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_iceCave_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_iceCave_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_iceCave_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_iceCave_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Level 3 exits into the next layer go to level 4 or to the ruin lists depending on
        /// isToDLCLayer, whatever level 3's own type is.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_3_To_Next(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_3
                     && exit_way.isToNextLayer == true)
            {
                if (exit_way.isToDLCLayer == false)
                {
                    if (exit_way.inputToMove == DIR.RIGHT)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_4_scenes_LEFT);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_4_scenes_LEFT);
                    }
                    else if (exit_way.inputToMove == DIR.DOWN)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_4_scenes_UP);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_4_scenes_UP);
                    }
                    else if (exit_way.inputToMove == DIR.UP)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_4_scenes_DOWN);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_4_scenes_DOWN);
                    }
                }
                else
                {
                    if (exit_way.inputToMove == DIR.RIGHT)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_ruin_scenes_LEFT);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_ruin_scenes_LEFT);
                    }
                    else if (exit_way.inputToMove == DIR.DOWN)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_ruin_scenes_UP);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_ruin_scenes_UP);
                    }
                    else if (exit_way.inputToMove == DIR.UP)
                    {
                        scenes_list.AddRange(gameScenesHolder.level_ruin_scenes_DOWN);
                        scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_ruin_scenes_DOWN);
                    }
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary exits of Normal-type level 4.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_4(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_4
                     && exit_way.isToNextLayer == false
                     && type == StageType.Normal)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_4_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_4_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_4_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_4_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_4_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_4_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary exits of DLC-type level 4, using the ruin lists.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_ruin(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_4
                     && exit_way.isToNextLayer == false
                     && type == StageType.DLC)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_ruin_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_ruin_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_ruin_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_ruin_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_ruin_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_ruin_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary level 5 exits, plus any level 4 exit into the next layer, so both level 4
        /// variants lead into level 5.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_5(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if ((level == StageLevel.level_5
                     && exit_way.isToNextLayer == false)
                     || (level == StageLevel.level_4 && exit_way.isToNextLayer == true))
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list.AddRange(gameScenesHolder.level_5_scenes_LEFT);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_5_scenes_LEFT);
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list.AddRange(gameScenesHolder.level_5_scenes_UP);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_5_scenes_UP);
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list.AddRange(gameScenesHolder.level_5_scenes_DOWN);
                    scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_5_scenes_DOWN);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Ordinary hidden-level exits draw from the whole hidden normal list, whatever the
        /// direction.
        /// </summary>
        private bool ConfirmNextStage_Scene_Normal_level_hidden(string cur_scene_name, int game_round, StageWay exit_way, List<string> scenes_list, List<string> scenes_list_no_remove)
        {
            if (level == StageLevel.level_hidden
                     && exit_way.isToNextLayer == false)
            {
                scenes_list.AddRange(gameScenesHolder.level_hidden_normal);
                scenes_list_no_remove.AddRange(gameScenesHolder_No_Remove.level_hidden_normal);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fills the room exit from the room lists of the current level and type, using the same
        /// opposite-side mapping. It only acts when RoomIndex points at a StageExit exit.
        /// </summary>
        private void ConfirmNextStage_Scene_Room()
        {
            if (RoomIndex != -1 && RoomIndex < cur_stage.exit_ways.Count)
            {
                StageWay stageWay = cur_stage.exit_ways[RoomIndex];
                if (stageWay.wayType == StageWayType.StageExit)
                {
                    // Unlike the normal selector, these variables refer to the holder's own lists,
                    // so removing the pick below takes it out of the consumable room pool for the
                    // rest of the run.
                    List<string> scenes_list = null;
                    List<string> scenes_list_back = null;
                    if (level == StageLevel.level_1)
                    {
                        if (stageWay.inputToMove == DIR.RIGHT)
                        {

                            scenes_list = gameScenesHolder.level_1_rooms_LEFT;
                            scenes_list_back = gameScenesHolder_No_Remove.level_1_rooms_LEFT;
                        }
                        else if (stageWay.inputToMove == DIR.DOWN)
                        {
                            scenes_list = gameScenesHolder.level_1_rooms_UP;
                            scenes_list_back = gameScenesHolder_No_Remove.level_1_rooms_UP;
                        }
                        else if (stageWay.inputToMove == DIR.UP)
                        {
                            scenes_list = gameScenesHolder.level_1_rooms_DOWN;
                            scenes_list_back = gameScenesHolder_No_Remove.level_1_rooms_DOWN;
                        }
                    }
                    else if (level == StageLevel.level_2)
                    {
                        if (stageWay.inputToMove == DIR.RIGHT)
                        {
                            scenes_list = gameScenesHolder.level_2_rooms_LEFT;
                            scenes_list_back = gameScenesHolder_No_Remove.level_2_rooms_LEFT;
                        }
                        else if (stageWay.inputToMove == DIR.DOWN)
                        {
                            scenes_list = gameScenesHolder.level_2_rooms_UP;
                            scenes_list_back = gameScenesHolder_No_Remove.level_2_rooms_UP;
                        }
                        else if (stageWay.inputToMove == DIR.UP)
                        {
                            scenes_list = gameScenesHolder.level_2_rooms_DOWN;
                            scenes_list_back = gameScenesHolder_No_Remove.level_2_rooms_DOWN;
                        }
                    }
                    else if (level == StageLevel.level_3)
                    {
                        if (type == StageType.Normal)
                        {
                            if (stageWay.inputToMove == DIR.RIGHT)
                            {
                                scenes_list = gameScenesHolder.level_3_rooms_LEFT;
                                scenes_list_back = gameScenesHolder_No_Remove.level_3_rooms_LEFT;
                            }
                            else if (stageWay.inputToMove == DIR.DOWN)
                            {
                                scenes_list = gameScenesHolder.level_3_rooms_UP;
                                scenes_list_back = gameScenesHolder_No_Remove.level_3_rooms_UP;
                            }
                            else if (stageWay.inputToMove == DIR.UP)
                            {
                                scenes_list = gameScenesHolder.level_3_rooms_DOWN;
                                scenes_list_back = gameScenesHolder_No_Remove.level_3_rooms_DOWN;
                            }
                        }
                        else if (type == StageType.DLC)
                        {
                            if (stageWay.inputToMove == DIR.RIGHT)
                            {
                                scenes_list = gameScenesHolder.level_iceCave_rooms_LEFT;
                                scenes_list_back = gameScenesHolder_No_Remove.level_iceCave_rooms_LEFT;
                            }
                            else if (stageWay.inputToMove == DIR.DOWN)
                            {
                                scenes_list = gameScenesHolder.level_iceCave_rooms_UP;
                                scenes_list_back = gameScenesHolder_No_Remove.level_iceCave_rooms_UP;
                            }
                            else if (stageWay.inputToMove == DIR.UP)
                            {
                                scenes_list = gameScenesHolder.level_iceCave_rooms_DOWN;
                                scenes_list_back = gameScenesHolder_No_Remove.level_iceCave_rooms_DOWN;
                            }
                        }
                    }
                    else if (level == StageLevel.level_4)
                    {
                        if (type == StageType.Normal)
                        {
                            if (stageWay.inputToMove == DIR.RIGHT)
                            {
                                scenes_list = gameScenesHolder.level_4_rooms_LEFT;
                                scenes_list_back = gameScenesHolder_No_Remove.level_4_rooms_LEFT;
                            }
                            else if (stageWay.inputToMove == DIR.DOWN)
                            {
                                scenes_list = gameScenesHolder.level_4_rooms_UP;
                                scenes_list_back = gameScenesHolder_No_Remove.level_4_rooms_UP;
                            }
                            else if (stageWay.inputToMove == DIR.UP)
                            {
                                scenes_list = gameScenesHolder.level_4_rooms_DOWN;
                                scenes_list_back = gameScenesHolder_No_Remove.level_4_rooms_DOWN;
                            }
                        }
                        else if (type == StageType.DLC)
                        {
                            if (stageWay.inputToMove == DIR.RIGHT)
                            {
                                scenes_list = gameScenesHolder.level_ruin_rooms_LEFT;
                                scenes_list_back = gameScenesHolder_No_Remove.level_ruin_rooms_LEFT;
                            }
                            else if (stageWay.inputToMove == DIR.DOWN)
                            {
                                scenes_list = gameScenesHolder.level_ruin_rooms_UP;
                                scenes_list_back = gameScenesHolder_No_Remove.level_ruin_rooms_UP;
                            }
                            else if (stageWay.inputToMove == DIR.UP)
                            {
                                scenes_list = gameScenesHolder.level_ruin_rooms_DOWN;
                                scenes_list_back = gameScenesHolder_No_Remove.level_ruin_rooms_DOWN;
                            }
                        }
                    }
                    else if (level == StageLevel.level_5)
                    {
                        if (stageWay.inputToMove == DIR.RIGHT)
                        {
                            scenes_list = gameScenesHolder.level_5_rooms_LEFT;
                            scenes_list_back = gameScenesHolder_No_Remove.level_5_rooms_LEFT;
                        }
                        else if (stageWay.inputToMove == DIR.DOWN)
                        {
                            scenes_list = gameScenesHolder.level_5_rooms_UP;
                            scenes_list_back = gameScenesHolder_No_Remove.level_5_rooms_UP;
                        }
                        else if (stageWay.inputToMove == DIR.UP)
                        {
                            scenes_list = gameScenesHolder.level_5_rooms_DOWN;
                            scenes_list_back = gameScenesHolder_No_Remove.level_5_rooms_DOWN;
                        }
                    }
                    string result_scene_name = "";
                    // Example: with rooms A and B left in the consumable list, drawing A leaves
                    // only B, and once both are gone the fixed list is drawn without removal.
                    if (scenes_list != null && scenes_list.Count > 0)
                    {
                        result_scene_name = scenes_list[UnityEngine.Random.Range(0, scenes_list.Count)];
                        scenes_list.Remove(result_scene_name);
                    }
                    else
                    {
                        result_scene_name = scenes_list_back[UnityEngine.Random.Range(0, scenes_list_back.Count)];
                    }
                    stageWay.to_scene_name = result_scene_name;
                    // Marks the exit as a room exit. beginStageChange then keeps the old stages
                    // instead of deleting them.
                    stageWay.isRoomWay = true;
                    Debug.Log("StageCtrl: room_way: " + result_scene_name);
                }
            }
        }
        /// <summary>
        /// A null list counts as empty as well.
        /// </summary>
        public bool IsEmptyStageList()
        {
            if (stageObj_list == null)
                return true;
            return stageObj_list.Count == 0;
        }
        public StageWay ActiveStageWay
        {
            get
            {
                return active_stageWay;
            }
        }
        public GameObject LastStageObj
        {
            get
            {
                return last_stage_obj;
            }
        }

        /// <summary>
        /// First step of using an exit: it locks out further activations, stores the exit, blocks
        /// input, starts the camera transition, clears each hero's focus targets and makes heroes
        /// unattackable. Nothing here resets the lock; it stays set until the scene change
        /// completes.
        /// </summary>
        public void StageWayActive(StageWay stageWay)
        {
            Debug.Log("StageWayActive " + stageWay.isRoomWay);
            if (isStageChanging)
                return;
            isStageChanging = true;
            active_stageWay = stageWay;
            ddSystem.inputCtrl.IgnoreInput(true);
            // The pause report goes to the manager only when it exists, has no profile string, and
            // the profile's stage name contains neither "StartStage" nor "test_all".
            if (ND.LudeoManager.Instance && ND.LudeoManager.Instance.ProfileString == null && !ddSystem.profileMgr.StageName.Contains("StartStage") && !ddSystem.profileMgr.StageName.Contains("test_all"))
            {
                ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PauseLudeoEvent);
            }
            DDSystem.MainCamera.GetComponent<CameraCtrl>().beginStageTransition(stageWay.inputToMove);
            foreach (Hero controlled_hero in ddSystem.heros)
            {
                // Null slots in the hero list are skipped here. The hero loop in beginStageChange
                // has no such check.
                if (controlled_hero == null)
                {
                    continue;
                }
                if (controlled_hero.FocusSceneItem != null)
                {
                    controlled_hero.FocusSceneItem = null;
                }
                if (controlled_hero.FocusItemOnGround != null)
                {
                    controlled_hero.FocusItemOnGround = null;
                }
                if (controlled_hero.FocusNpc != null)
                {
                    controlled_hero.FocusNpc = null;
                }
                controlled_hero.SetIsCanBeAttacked(false);
            }
        }
        /// <summary>
        /// Second step of using an exit. It parks the party and the current stage, then either
        /// reactivates a kept stage by instance ID or starts a new scene load. Exceptions from
        /// subscribers and the bag step are logged so they cannot stop the change.
        /// </summary>
        public void beginStageChange()
        {
            // A test scene replaces the chosen destination once, and its name is also removed from
            // the matching consumable list.
            if (isTestScene)
            {
                isTestScene = false;
                Debug.LogWarning("beginStageChange");
                active_stageWay.to_scene_name = test_scene;
                DeleteLoadProfileScene(active_stageWay, active_stageWay.to_scene_name);
            }
            // While restoring a profile, the saved scene replaces the destination once. It is
            // removed from the pool as well, so later draws do not repeat it.
            if (GameSettingMgr.singleton.isLoadProfile && profileScene != "")
            {
                active_stageWay.to_scene_name = profileScene;
                DeleteLoadProfileScene(active_stageWay, active_stageWay.to_scene_name);
                profileScene = "";
            }
            try
            {
                BeforeStageChangeSub.getInstance().BeforeStageChange(active_stageWay);
            }
            catch (Exception e)
            {
                Debug.LogError("exception : " + e.Message);
            }
            // Heroes are moved under DDSystem's transform before the stage is parked, so moving
            // the stage does not carry them along. They wait at (-100, 0) with shadow collision
            // and position sync off.
            foreach (Hero hero in ddSystem.heros)
            {
                hero.transform.parent = ddSystem.transform;
                hero.transform.position = new Vector3(-100, 0);
                hero.ShadowCollider.enabled = false;
                hero.IsSyncPos = false;
            }
            try
            {
                ddSystem.bagMgr.ElfPropsToNextScenePre();
            }
            catch (Exception e)
            {
                Debug.LogError("exception : " + e.Message);
            }
            // Without a current stage the party is parked but no stage change happens.
            if (!cur_stage)
                return;
            Entity[] ents = cur_stage.GetComponentsInChildren<Entity>(true);
            for (int i = 0; i < ents.Length; i++)
            {
                Entity entity = ents[i];
                if (null != entity)
                {
                    // Every entity of the old stage, inactive ones included, gets a sync timer of
                    // 5. Its meaning is defined on Entity.
                    entity.ResetSyncPosTimer = 5;
                }
            }
            // Keeps the old stage alive across the coming scene load so it can be reactivated or
            // deleted later.
            GameObject.DontDestroyOnLoad(cur_stage.gameObject);
            // Moving it to y = 150 and renaming it "stage" plus its instance ID takes it out of
            // view and out of the "stage" name check that marks the active stage.
            cur_stage.transform.position = new Vector3(0, 150, 0);
            cur_stage.transform.name = "stage" + cur_stage.GetInstanceID();
            // The stage's own active lights named "sunlight" are switched off while it is parked.
            // ChangeToExistingStage switches them back on.
            var lights = cur_stage.transform.GetComponentsInChildren<Light>();
            foreach (Light l in lights)
            {
                if(l.name.Equals("sunlight"))
                {
                    l.gameObject.SetActive(false);
                }
            }
            cur_stage.lasted_activated_stageWay = active_stageWay;
            last_stage_obj = cur_stage.gameObject;

            // Saved here because setCurrentStage uses it to orient the entry of whichever stage
            // comes next.
            last_stageWay_dir = cur_stage.lasted_activated_stageWay.inputToMove;
            Debug.Log("StageCtrl: DIR: Set:" + cur_stage.lasted_activated_stageWay.inputToMove + ", lastObj: " + last_stage_obj.name);
            // Destroy takes effect at the end of the frame, so child indices stay valid during
            // this loop. Temporary objects with a PhotonView are kept.
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount; i++)
            {
                if (ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild(i).GetComponent<PhotonView>() == null)
                {
                    GameObject.Destroy(ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild(i).gameObject);
                }
            }
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Animator anim = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Animator>();
                if (anim != null)
                {
                    Monster mon = anim.GetComponent<Monster>();
                    // Living monsters are reset to the start of their idle state, so a stage that
                    // is re-entered later does not resume mid-animation.
                    if (mon != null && mon.IsAlive) {
                        anim.Play("idle", 0, 0);
                    }
                }
            }
            // A nonzero ID means this exit was already linked by SceneChangeCallBack to a stage
            // that still exists, so that stage is reactivated instead of a scene being loaded.
            if (active_stageWay.to_scene_InstanceId != 0)
            {
                isNewSceneChange = false;
                for (int i = 0; i < stageObj_list.Count; i++)
                {
                    if (stageObj_list[i] != null && stageObj_list[i].GetInstanceID() == active_stageWay.to_scene_InstanceId)
                    {
                        ChangeToExistingStage(stageObj_list[i]);
                        StartCoroutine(ToRoomOrToOldStageSetEntitySyncPos(false));
                        Debug.LogWarning("ChangeToExistingStage   " + active_stageWay.to_scene_InstanceId);
                        // The early return skips ResetEveryClientsLoadSceneOverTag. If no stored
                        // stage matches the ID, the error is logged and the method goes on to that
                        // reset without any stage change.
                        return;
                    }
                }
                Debug.LogError("can't find existing game stage obj" + active_stageWay.to_scene_InstanceId);
            }
            else
            {
                isNewSceneChange = true;
                Debug.LogWarning("active_stageWay.isRoomWay  " + active_stageWay.isRoomWay + "        active_stageWay.isToNextLayer   " + active_stageWay.isToNextLayer);
                // A layer exit destroys every kept stage. An ordinary exit parks the old stages
                // until all clients have loaded, then deletes them. A room exit keeps all of them
                // so the party can walk back.
                if (!active_stageWay.isRoomWay)
                {
                    if (active_stageWay.isToNextLayer)
                    {
                        DestroyStageListObj();
                    }
                    else
                    {
                        StartCoroutine(ToNextNewStageAndDeleteOldStages());
                    }
                }
                else
                {
                    StartCoroutine(ToRoomOrToOldStageSetEntitySyncPos(false));
                }
                ChangeToNewStage();
            }
            // Cleared after the deletion coroutine has started, so that its wait needs a new
            // all-clients-loaded signal.
            ResetEveryClientsLoadSceneOverTag();
        }


        /// <summary>
        /// Reactivates a parked stage: it restores the "stage" name and original position and turns
        /// its lights back on. Entities on activated views get a sync timer of 3.
        /// </summary>
        private void ChangeToExistingStage(GameObject toStage)
        {
            toStage.transform.name = "stage";
            toStage.transform.position = toStage.GetComponent<GameStage>().original_pos;
            var lights = toStage.transform.GetComponentsInChildren<Light>(true);
            foreach (Light l in lights)
            {
                if(l.name.Equals("sunlight"))
                {
                    l.gameObject.SetActive(true);
                }
            }
            ddSystem.gameSceneChange.StageChange();
            PhotonView[] boltEnts = toStage.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < boltEnts.Length; i++)
            {
                if (boltEnts[i].isActived)
                {
                    Entity entity = boltEnts[i].GetComponent<Entity>();
                    if (entity != null)
                    {
                        entity.ResetSyncPosTimer = 3;
                    }
                }
            }
        }
        /// <summary>
        /// Advances progress for a new scene. A layer exit moves to a new level, and an ordinary
        /// exit increments stageIndex and starts the load handshake at once.
        /// </summary>
        private void ChangeToNewStage()
        {
            if (active_stageWay.isToNextLayer)
            {
                // Level 5's layer exit goes straight to the hidden level without the map
                // animation. It saves progress to the profile and starts the load handshake here.
                if (level == StageLevel.level_5)
                {
                    level = StageLevel.level_hidden;
                    stageIndex = 0;
                    ddSystem.profileMgr.profileHolder.stageIndex = stageIndex;
                    ddSystem.profileMgr.profileHolder.stageLevel = level;
                    ddSystem.profileMgr.profileHolder.stageType = type;
                    ddSystem.profileMgr.StageName = active_stageWay.to_scene_name;
                    ddSystem.audioMgr.StopBkgMusic();
                    LoadBGM(true);
                    foreach (Hero hero_temp in ddSystem.heros)
                    {
                        hero_temp.changeDir(1);
                    }
                    ToNextLevelCallBack();
                    return;
                }
                // Other layer exits play the level change animation. The load handshake is started
                // later by ToNextLevelCallBack.
                StartCoroutine(beginNextLevelAnimation(active_stageWay.isToDLCLayer));
            }
            else
            {
                // Example: at level 2 stage 3 an ordinary exit makes stageIndex 4, which turns on
                // the level 2 boss selector for the RIGHT exit of the next stage.
                stageIndex++;
                Debug.LogWarning("stageIndex : " + stageIndex);
                if (GameSettingMgr.singleton.isLoadProfile == false)
                {
                    IsEveryClientsInitStageOver = false;
                }
                // Raised here because no stages are destroyed on this path, so
                // CheckLoadSceneProcessByHandshake can go straight to the handshake.
                isClientDestroyAllStage = true;
                StartCoroutine(CheckLoadSceneProcessByHandshake(active_stageWay.to_scene_name));
            }
        }
        /// <summary>
        /// Casts the raw level number to StageLevel without checking, so the caller must pass a
        /// valid level value.
        /// </summary>
        public void UpdateStageLevelAndIndex(int stage_level,int stage_index)
        {
            level = (StageLevel)stage_level;
            stageIndex = stage_index;
        }
        /// <summary>
        /// Records a ready event. The counter counts every event and the list keeps each player
        /// once; both are cleared by the master before it sends RpcChangeScene.
        /// </summary>
        public void OnEventGetReadyForLoadScene(int playerId)
        {
            Debug.LogWarning("OnEventGetReadyForLoadScene");
            readyForLoadScene_client_num++;
            if (!readyForLoadScene_client_list.Contains(playerId))
            {
                readyForLoadScene_client_list.Add(playerId);
            }
        }

        /// <summary>
        /// Waits until isClientDestroyAllStage is set, then waits for DDSystem's handshake under
        /// the hashed name. After that only the master client sends the scene change.
        /// </summary>
        System.Collections.IEnumerator CheckLoadSceneProcessByHandshake(string to_scene)
        {
            Debug.Log("CheckLoadSceneProcessByHandshake   Before Handshake");
            yield return new WaitUntil(() => { return isClientDestroyAllStage; });
            yield return ddSystem.HandshakeIEnumerator(Animator.StringToHash("CheckLoadSceneProcessByHandshake"));
            Debug.Log("CheckLoadSceneProcessByHandshake   Handshake Over");
            if (PhotonNetwork.IsMasterClient)
            {
                LoadSceneProcessOnMasterAfterHandshake(to_scene);
            }
        }
        /// <summary>
        /// Clears the ready tally, tells every client including itself to load to_scene with the
        /// master's level and stageIndex, and flushes Photon's outgoing queue so the RPC leaves
        /// before the load begins.
        /// </summary>
        void LoadSceneProcessOnMasterAfterHandshake(string to_scene)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                readyForLoadScene_client_list.Clear();
                readyForLoadScene_client_num = 0;
                ddSystem.photonView.RPC("RpcChangeScene", RpcTarget.All, to_scene, level, stageIndex);
                PhotonNetwork.SendAllOutgoingCommands();
            }
        }
        /// <summary>
        /// Runs on every client. It flushes pending Photon commands, takes on the master's level
        /// and stage index, and starts Photon's level load. Both branches of the profile check make
        /// the same call.
        /// </summary>
        public void RpcChangeScene(string scene_name, StageLevel stageLevel, int stage_index)
        {
            PhotonNetwork.SendAllOutgoingCommands();
            level = stageLevel;
            stageIndex = stage_index;
            Debug.LogWarning("RpcChangeScene " + scene_name);
            if (GameSettingMgr.singleton.isLoadProfile == false)
            {
                PhotonNetwork.LoadLevel(scene_name);
            }
            else
            {
                PhotonNetwork.LoadLevel(scene_name);
            }
        }
        /// <summary>
        /// A client without a stage yet only stores the room index. Otherwise the room exit gets
        /// room_name and every other exit gets scene_name. The received room_index decides which
        /// exit is the room exit.
        /// </summary>
        public void RpcComfirmNextScene(string scene_name, string room_name, int room_index)
        {
            if (cur_stage == null)
            {
                m_room_index = room_index;
                return;
            }
            for (int i = 0; i < cur_stage.exit_ways.Count; i++)
            {
                StageWay sw = cur_stage.exit_ways[i];
                if (i == room_index)
                {
                    sw.to_scene_name = room_name;
                }
                else
                {
                    sw.to_scene_name = scene_name;
                }
            }
            m_room_index = room_index;
        }

        /// <summary>
        /// Runs after a stage change. It releases the lock set by StageWayActive and notifies
        /// stage-change subscribers. For a newly loaded stage it also links the two stages' ways by
        /// instance ID and picks exits for the new stage.
        /// </summary>
        public void SceneChangeCallBack()
        {
            isStageChanging = false;
            try
            {
                StageChangedSub.getSingleton().StageChanged(active_stageWay);
            }
            catch (Exception e)
            {
                Debug.LogError("exception : " + e.Message);
            }
            // A reactivated stage keeps the exits chosen on its first visit, so nothing below runs
            // for it.
            if (!isNewSceneChange)
            {
                return;
            }
            try
            {
                // Profile restores skip both notifications. Scenes whose name contains "chapter"
                // skip the effective-stage notification, and rooms skip the new-stage one, which
                // receives the first exit.
                if (!GameSettingMgr.singleton.isLoadProfile)
                {
                    if (!UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("chapter"))
                    {
                        EffectiveStageChangeSub.GetInstance().NewEffetiveStage();
                    }
                    if (!IsInRoom())
                    {
                        NewStageChangeSub.GetInstance().NewStageChanged(cur_stage.exit_ways[0]);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("exception : " + e.Message);
            }
            // Linking both ways lets a later beginStageChange reactivate either stage by ID.
            // Example: leaving A by exit e into B stores B's ID on e, and B's entry way gets A's
            // ID.
            if(active_stageWay!=null)
            {
                active_stageWay.to_scene_InstanceId = cur_stage.gameObject.GetInstanceID();
            }
            if(cur_stage.entry_way!=null && last_stage_obj!=null)
            {
                cur_stage.entry_way.to_scene_InstanceId = last_stage_obj.gameObject.GetInstanceID();
            }
            // Runs last, so the new stage's exits are drawn only after the lock is released and
            // the links are set.
            ConfirmNextStage();
        }

        /// <summary>
        /// Waits for the end of the frame so the renaming done in the same frame is in place, then
        /// changes sync on activated entities of every parked stage. true sets the sync timers;
        /// false, the only value passed in this class, turns sync off.
        /// </summary>
        private IEnumerator ToRoomOrToOldStageSetEntitySyncPos(bool isSyncPos)
        {
            yield return new WaitForEndOfFrame();
            for (int i = 0; i < stageObj_list.Count; i++)
            {
                if (null != stageObj_list[i])
                {
                    if (!stageObj_list[i].transform.name.Equals("stage"))
                    {
                        PhotonView[] bolt_ent_list = stageObj_list[i].GetComponentsInChildren<PhotonView>(true);
                        Debug.LogWarning("ToRoomOrToOldStageSetEntitySyncPos    bolt_ent_list.length  " + bolt_ent_list.Length);
                        for (int j = 0; j < bolt_ent_list.Length; j++)
                        {
                            if (bolt_ent_list[j].isActived)
                            {
                                Entity entity = bolt_ent_list[j].GetComponent<Entity>();
                                if (entity != null)
                                {
                                    if (isSyncPos)
                                    {
                                        entity.ResetSyncPosUsingLerpTimer = 4;
                                        entity.ResetSyncPosTimer = 3;
                                    }
                                    else
                                    {
                                        entity.IsSyncPos = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes every parked stage in three phases. It first hides and silences their networked
        /// entities, then waits until all clients have loaded the new scene. It then destroys the
        /// view objects one per frame, and finally the stage roots.
        /// </summary>
        IEnumerator ToNextNewStageAndDeleteOldStages()
        {
            Debug.LogWarning("ToNextNewStageAndDeleteOldStages   " + isEveryClientsLoadSceneOver);
            for (int i = 0; i < stageObj_list.Count; i++)
            {
                if (stageObj_list[i] != null)
                {
                    if (!stageObj_list[i].transform.name.Equals("stage"))
                    {
                        stageObj_list[i].GetComponent<GameStage>().stopUpdate = true;
                        PhotonView[] bolt_ent_list = stageObj_list[i].GetComponentsInChildren<PhotonView>(true);
                        for (int j = 0; j < bolt_ent_list.Length; j++)
                        {
                            if (bolt_ent_list[j].isActived)
                            {
                                bolt_ent_list[j].gameObject.SetActive(false);
                                Entity entity = bolt_ent_list[j].GetComponent<Entity>();
                                if (entity != null)
                                {
                                    entity.ResetSyncPosTimer = 30;
                                    entity.IsSyncPos = false;
                                    // Besides being deactivated, each entity is moved by (1000,
                                    // 1000) and its body and shadow transforms are hidden, so
                                    // nothing of it shows while the load is pending.
                                    entity.gameObject.transform.localPosition += new Vector3(1000, 1000);
                                    if (entity.NoumenonTransform != null)
                                    {
                                        entity.NoumenonTransform.gameObject.SetActive(false);
                                    }
                                    if (entity.ShadowTransform != null)
                                    {
                                        entity.ShadowTransform.gameObject.SetActive(false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Destruction waits for every client to finish loading, so networked objects are not
            // removed while another client may still need them.
            yield return new WaitUntil(() => { return isEveryClientsLoadSceneOver; });
            Debug.LogWarning("isEveryClientsLoadSceneOver   " + isEveryClientsLoadSceneOver);
            for (int i = 0; i < stageObj_list.Count; i++)
            {
                if (stageObj_list[i] != null)
                {
                    if (!stageObj_list[i].transform.name.Equals("stage"))
                    {
                        PhotonView[] bolt_ent_list = stageObj_list[i].GetComponentsInChildren<PhotonView>(true);
                        for (int j = 0; j < bolt_ent_list.Length; j++)
                        {
                            if (null != bolt_ent_list[j])
                            {
                                // The view ID is set to 0 before each object is destroyed, and the
                                // loop waits a frame after every destroy, spreading the cost over
                                // several frames.
                                bolt_ent_list[j].ViewID = 0;
                                GameObject.Destroy(bolt_ent_list[j].gameObject);
                                yield return new WaitForEndOfFrame();
                            }
                        }
                    }
                }
            }
            yield return new WaitForEndOfFrame();
            // Stage roots are destroyed last, walking backward. The active stage, named "stage",
            // is kept.
            for (int i = stageObj_list.Count - 1; i >= 0; i--)
            {
                GameObject stage_obj = stageObj_list[i];
                if (stage_obj != null)
                {
                    if (!stage_obj.transform.name.Equals("stage"))
                    {

                        GameObject.Destroy(stage_obj);
                    }
                }
            }
            stageObj_list.Remove(null);
        }
        /// <summary>
        /// Public entry point that starts the parked-stage deletion coroutine.
        /// </summary>
        public void DestroyOldStageObj()
        {
            StartCoroutine(ToNextNewStageAndDeleteOldStages());
        }
        /// <summary>
        /// Clears both flags before the coroutine starts, so CheckLoadSceneProcessByHandshake waits
        /// until every stage is gone.
        /// </summary>
        public void DestroyStageListObj()
        {
            isReadyDestroyStages = false;
            isClientDestroyAllStage = false;
            Debug.LogWarning("DestroyStageListObj");
            StartCoroutine(DestroyStageListObjProcess());
        }
        /// <summary>
        /// Unlike the parked-stage deletion, this removes every kept stage, the active one
        /// included, and does not wait for other clients. It is used when the party moves to a new
        /// layer.
        /// </summary>
        IEnumerator DestroyStageListObjProcess()
        {
            isReadyDestroyStages = false;
            isClientDestroyAllStage = false;
            for (int i = 0; i < stageObj_list.Count; i++)
            {
                if (stageObj_list[i] != null)
                {
                    stageObj_list[i].GetComponent<GameStage>().stopUpdate = true;
                    var pvs = stageObj_list[i].GetComponentsInChildren<PhotonView>(true);
                    for (int j = 0; j < pvs.Length; j++)
                    {
                        if (pvs[j].isActived)
                        {
                            pvs[j].gameObject.SetActive(false);
                            Entity entity = pvs[j].GetComponent<Entity>();
                            if (entity != null)
                            {
                                entity.ResetSyncPosTimer = 30;
                            }
                        }
                    }
                }
            }

            // The half-second pause comes between deactivating the views and destroying them. Each
            // view is then detached from its parent and its ID set to 0.
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < stageObj_list.Count; i++)
            {
                if (stageObj_list[i] != null)
                {
                    var pvs = stageObj_list[i].GetComponentsInChildren<PhotonView>(true);
                    for (int j = 0; j < pvs.Length; j++)
                    {
                        pvs[j].transform.parent = null;
                        pvs[j].ViewID = 0;
                        Destroy(pvs[j].gameObject);
                    }
                }
            }
            // Only after all stage roots are destroyed and the list is cleared is
            // isClientDestroyAllStage raised, which releases the handshake coroutine waiting on
            // it.
            isReadyDestroyStages = true;
            isClientDestroyAllStage = false;
            foreach (GameObject go in stageObj_list)
            {
                if (go != null)
                {
                    Destroy(go);
                }
            }
            stageObj_list.Clear();
            Debug.LogWarning("OnEventDestroyAllStageProcess");
            isClientDestroyAllStage = true;
        }
        /// <summary>
        /// Plays the level change map. It hides gameplay UI, fills the map labels in the current
        /// language, moves to the next level, picks the clip from the old and new level and type,
        /// saves progress, and restarts music. ToNextLevelCallBack is called from here only when
        /// the manager has a profile string.
        /// </summary>
        IEnumerator beginNextLevelAnimation(bool isToDLCLayer)
        {
            yield return new WaitForEndOfFrame();
            // UI hiding and the camera fade are wrapped together, so one failure logs and skips
            // the remaining calls in that block but not the animation.
            try
            {
                UIMgr.Instance.gameUI.Hide();
                UIMgr.Instance.potionTipMgr.HideAll();
                UIMgr.Instance.tipBoxMgr.HideAll();
                UIMgr.Instance.bloodEdg.Hide();
                UIMgr.Instance.bossUICtrl.HideBossStatus();
                ddSystem.camCtrl.GetComponent<CameraEffectCtrl>().FadeInCamera(0.5f);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            Animator tonext = GameObject.Instantiate(ToNextLevel_prefab);
            var text_goblin = tonext.gameObject.transform.Find("map_page/text_goblin").GetComponent<TextMesh>();
            var text_courtyard = tonext.gameObject.transform.Find("map_page/text_courtyard").GetComponent<TextMesh>();
            var text_cave = tonext.gameObject.transform.Find("map_page/text_cave").GetComponent<TextMesh>();
            var text_skull = tonext.gameObject.transform.Find("map_page/text_skull").GetComponent<TextMesh>();
            var text_demon = tonext.gameObject.transform.Find("map_page/text_demon").GetComponent<TextMesh>();
            var text_iceCave = tonext.gameObject.transform.Find("map_page/text_iceCave").GetComponent<TextMesh>();
            var text_ruins = tonext.gameObject.transform.Find("map_page/text_ruins").GetComponent<TextMesh>();
            text_goblin.text = UITextCtrl.Instance.goblin_tower_str[GameSettingMgr.singleton.language];
            text_courtyard.text = UITextCtrl.Instance.bramble_courtyard_str[GameSettingMgr.singleton.language];
            text_skull.text = UITextCtrl.Instance.secret_path_str[GameSettingMgr.singleton.language];
            text_demon.text = UITextCtrl.Instance.skull_dungeon_str[GameSettingMgr.singleton.language];
            text_cave.text = UITextCtrl.Instance.main_tower_str[GameSettingMgr.singleton.language];
            text_iceCave.text = UITextCtrl.Instance.iceCave_str[GameSettingMgr.singleton.language];
            text_ruins.text = UITextCtrl.Instance.ruin_str[GameSettingMgr.singleton.language];
            // The previous level and type are kept because the clip choice below depends on both
            // the old and the new values.
            StageLevel last_level = level;
            StageType last_type = type;
            stageIndex = 0;
            if (isTestScene)
            {
                level = level - 1;
            }
            else
            {
                SetNextLevel(isToDLCLayer);
            }
            // Example: leaving Normal-type level 3 through a DLC exit sets type to DLC and plays
            // "stageChange3-4B". A level 5 exit never reaches this method, since ChangeToNewStage
            // handles it separately.
            if (last_level == StageLevel.level_1)
            {
                tonext.Play("stageChange1");
            }
            else if (last_level == StageLevel.level_2)
            {
                if (type == StageType.DLC)
                {
                    tonext.Play("stageChange2-3B");
                }
                else
                {
                    tonext.Play("stageChange2");
                }
            }
            else if (last_level == StageLevel.level_3)
            {
                if (last_type == StageType.Normal)
                {
                    if (type == StageType.Normal)
                    {
                        tonext.Play("stageChange3");
                    }
                    else if (type == StageType.DLC)
                    {
                        tonext.Play("stageChange3-4B");
                    }
                }
                else if (last_type == StageType.DLC)
                {
                    if (type == StageType.DLC)
                    {
                        tonext.Play("stageChange3B-4B");
                    }
                    else if (type == StageType.Normal)
                    {
                        tonext.Play("stageChange3B-4");
                    }
                }
            }
            else if (last_level == StageLevel.level_4)
            {
                if (last_type == StageType.Normal)
                {
                    tonext.Play("stageChange4");
                }
                else if (last_type == StageType.DLC)
                {
                    tonext.Play("stageChange4B-5");
                }
            }
            // The profile is updated after the level change, so a save made now restores the first
            // stage of the new level.
            ddSystem.profileMgr.profileHolder.stageIndex = stageIndex;
            ddSystem.profileMgr.profileHolder.stageLevel = level;
            ddSystem.profileMgr.profileHolder.stageType = type;
            ddSystem.profileMgr.StageName = active_stageWay.to_scene_name;
            ddSystem.audioMgr.StopBkgMusic();
            // With a profile string present the load handshake starts at once. Without one,
            // nothing in this class starts it from here.
            if (ND.LudeoManager.Instance && ND.LudeoManager.Instance.ProfileString != null)
            {
                ddSystem.stageCtrl.ToNextLevelCallBack();
            }
            LoadBGM(true);
            foreach (Hero hero_temp in ddSystem.heros)
            {
                hero_temp.changeDir(1);
            }
            // Unused assets are unloaded and garbage collected after the map has started, while
            // the party is between levels.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
        /// <summary>
        /// Moves to the next StageLevel value, so the enum must list levels in play order, and sets
        /// type from the exit's DLC flag.
        /// </summary>
        private void SetNextLevel(bool isToDLCLayer)
        {
            level = level + 1;
            if (isToDLCLayer == true)
            {
                type = StageType.DLC;
            }
            else
            {
                type = StageType.Normal;
            }
        }
        /// <summary>
        /// Makes sure the level's music is loaded before playing it. If its clip slot is empty, a
        /// resource named from level and type is loaded and instantiated; for example DLC-type
        /// level 3 loads "Audio/AudioSyncLoad_level_3_DLC".
        /// </summary>
        System.Collections.IEnumerator SyncLoadAuido(bool playSceneBMG)
        {
            Debug.LogWarning(level.ToString());
            AudioCategory audio_category = AudioCategory.sceneBGM_goblinTower;
            switch (level)
            {
                case StageLevel.level_1:
                    audio_category = AudioCategory.sceneBGM_goblinTower;
                    break;
                case StageLevel.level_2:
                    audio_category = AudioCategory.sceneBGM_courtyard;
                    break;
                case StageLevel.level_3:
                    if (type == StageType.Normal)
                    {
                        audio_category = AudioCategory.sceneBGM_cave;
                    }
                    else if (type == StageType.DLC)
                    {
                        audio_category = AudioCategory.sceneBGM_icecave;
                    }
                    break;
                case StageLevel.level_4:
                    if (type == StageType.Normal)
                    {
                        audio_category = AudioCategory.sceneBGM_skullDungeon;
                    }
                    else if (type == StageType.DLC)
                    {
                        audio_category = AudioCategory.sceneBGM_ruin;
                    }
                    break;
                case StageLevel.level_5:
                    audio_category = AudioCategory.sceneBGM_demonCastle;
                    break;
                case StageLevel.level_hidden:
                    audio_category = AudioCategory.bossBGM_hidden;
                    break;
            }

            // Only the slot of the chosen category is checked. The hidden level checks the hidden
            // boss track's slot even though PlaySceneBGM plays the skull dungeon track there.
            if (ddSystem.audioMgr.clip_dict_values[(int)audio_category] == null)
            {
                ResourceRequest request = Resources.LoadAsync("Audio/AudioSyncLoad_" + level + "_" + type);
                // The loop polls once per frame until the asynchronous request is done. A missing
                // resource gives a null asset and nothing is instantiated.
                while (!request.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }
                if (request.asset != null)
                {
                    GameObject.Instantiate(request.asset);
                }
            }
            // Two more end-of-frame waits give the instantiated object time to register its clips
            // before playback is requested.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (playSceneBMG)
            {
                PlaySceneBGM();
            }
        }
        /// <summary>
        /// Starts the load handshake for the active exit's scene and clears the init-stage flag
        /// first. Because it reads active_stageWay, it must follow a stage change.
        /// </summary>
        public void ToNextLevelCallBack()
        {
            IsEveryClientsInitStageOver = false;
            StartCoroutine(CheckLoadSceneProcessByHandshake(active_stageWay.to_scene_name));
        }
        /// <summary>
        /// Starts the load coroutine; true also plays the level's scene music afterwards.
        /// </summary>
        public void LoadBGM(bool isPlaySceneBGM)
        {
            StartCoroutine(SyncLoadAuido(isPlaySceneBGM));
        }
        /// <summary>
        /// Plays the scene track of the current level and type. The hidden level plays the skull
        /// dungeon track.
        /// </summary>
        public void PlaySceneBGM()
        {
            switch (level)
            {
                case StageLevel.level_1:
                    ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_goblinTower.ToString());
                    break;
                case StageLevel.level_2:
                    ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_courtyard.ToString());
                    break;
                case StageLevel.level_3:
                    if (type == StageType.Normal)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_cave.ToString());
                    }
                    else if (type == StageType.DLC)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_icecave.ToString());
                    }
                    break;
                case StageLevel.level_4:
                    if (type == StageType.Normal)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_skullDungeon.ToString());
                    }
                    else if (type == StageType.DLC)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_ruin.ToString());
                    }
                    break;
                case StageLevel.level_5:
                    ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_demonCastle.ToString());
                    break;
                case StageLevel.level_hidden:
                    ddSystem.audioMgr.playBkgMusic(AudioCategory.sceneBGM_skullDungeon.ToString());
                    break;
            }
        }
        /// <summary>
        /// Stops the current track, then plays a boss track chosen by level and type, and for
        /// levels 2 and 5 also by the active scene name.
        /// </summary>
        public void PlayBossBGM()
        {
            Debug.LogWarning("PlayBossBGM " + level);
            string active_scene_name = SceneManager.GetActiveScene().name;
            ddSystem.audioMgr.StopBkgMusic();
            switch (level)
            {
                case StageLevel.level_1:
                    ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_goblinKing.ToString());
                    break;
                case StageLevel.level_2:
                    // The two level 2 puppy scenes reuse the level 1 boss track instead of the
                    // level 2 one.
                    if (active_scene_name.Equals("boss_the_puppy_level2") || active_scene_name.Equals("boss_the_puppy_level2_XMAS"))
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_goblinKing.ToString());
                    }
                    else
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_demonSpider.ToString());
                    }
                    break;
                case StageLevel.level_3:
                    if (type == StageType.Normal)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_greatGolem.ToString());
                    }
                    else if (type == StageType.DLC)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_icecave.ToString());
                    }
                    break;
                case StageLevel.level_4:
                    if (type == StageType.Normal)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_deathLord.ToString());
                    }
                    else if (type == StageType.DLC)
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_ruin.ToString());
                    }
                    break;
                case StageLevel.level_5:
                    // These five level 5 scenes get the nightmare guard track; every other level 5
                    // boss scene gets the demon lord track.
                    if (active_scene_name.Equals("boss_demon_Beettarius_C") || active_scene_name.Equals("boss_demon_Beettarius_D") || active_scene_name.Equals("boss_demon_Beettarius_CD") || active_scene_name.Equals("boss_red_dragon") || active_scene_name.Equals("boss_Bull"))
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_nightmareGuard.ToString());
                    }
                    else
                    {
                        ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_demonLord.ToString());
                    }
                    break;
                case StageLevel.level_hidden:
                    ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_hidden.ToString());
                    break;
            }
        }
        /// <summary>
        /// Sets up a jump to a test scene on the next beginStageChange. Level, type and stage index
        /// are set directly, and music is loaded but only played when the scene name, lowercased,
        /// does not contain "boss".
        /// </summary>
        public void setTestScene(string test_scene, StageLevel gameLevel, StageType gameType, int stageindex)
        {
            Debug.LogWarning("setTestScene");
            isTestScene = true;
            this.test_scene = test_scene;
            level = gameLevel;
            type = gameType;
            if (test_scene.ToLower().Contains("boss"))
            {
                LoadBGM(false);
            }
            else
            {
                LoadBGM(true);
            }
            stageIndex = stageindex;
        }
        /// <summary>
        /// Makes a loaded stage the current one. It orients its entry from the last exit used,
        /// activates it, copies its camera limits, and adds it to the kept list once.
        /// </summary>
        public void setCurrentStage(GameStage stage)
        {
            cur_stage = stage;
            Debug.Log("StageCtrlDIR: " + last_stageWay_dir);
            stage.SetEntryWay(last_stageWay_dir);
            stage.gameObject.SetActive(true);
            CameraCtrl camCtrl = DDSystem.MainCamera.GetComponent<CameraCtrl>();
            camCtrl.cam_min_y = stage.camera_min_y;
            // The upper camera limit comes from the stage's up_ground_y, not from a separate
            // camera maximum.
            camCtrl.cam_max_y = stage.up_ground_y;
            camCtrl.cam_min_x = stage.camera_min_x;
            camCtrl.cam_max_x = stage.camera_max_x;
            if (!stageObj_list.Contains(stage.gameObject))
            {
                stageObj_list.Add(stage.gameObject);
            }
        }
        /// <summary>
        /// A stage counts as a room when its entry way is of the StageToRoom type. A missing stage
        /// or entry way gives false.
        /// </summary>
        public bool IsInRoom()
        {
            if (cur_stage == null)
                return false;
            if (cur_stage.entry_way != null)
            {
                if (cur_stage.entry_way.wayType == StageWayType.StageToRoom)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Restores a saved position. It stores the scene for beginStageChange and sets level, type
        /// and index, clears the change lock so StageWayActive is not ignored, then activates the
        /// chosen exit.
        /// </summary>
        public void SetProfileScene(string scene, StageLevel gameLevel, StageType type, int stageindex, int exitIndex = 0)
        {
            profileScene = scene;
            level = gameLevel;
            this.type = type;
            isStageChanging = false;
            stageIndex = stageindex;
            // A negative exit index is treated as 0. If the exit at that index is null, the entry
            // way is used instead.
            if (exitIndex < 0)
            {
                exitIndex = 0;
            }
            if (ddSystem.stageCtrl.cur_stage.exit_ways[exitIndex] != null)
            {
                ddSystem.stageCtrl.StageWayActive(ddSystem.stageCtrl.cur_stage.exit_ways[exitIndex]);
            }
            else
            {
                ddSystem.stageCtrl.StageWayActive(ddSystem.stageCtrl.cur_stage.entry_way);
            }
        }
        /// <summary>
        /// Sends the party back through the current stage's entry way, if a current stage exists.
        /// </summary>
        public void SceneChangeToLast()
        {
            if (ddSystem.stageCtrl.cur_stage != null)
            {
                ddSystem.stageCtrl.StageWayActive(ddSystem.stageCtrl.cur_stage.entry_way);
            }
        }

        /// <summary>
        /// Removes a forced scene name from the consumable list it would have come from. It mirrors
        /// the selector mapping, including the layer transitions, so that later draws do not offer
        /// the same scene again.
        /// </summary>
        private void DeleteLoadProfileScene(StageWay exit_way, string scene_name)
        {
            List<string> scenes_list = null;
            if (level == StageLevel.level_1
                && exit_way.isToNextLayer == false)
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_1_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_1_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_1_scenes_DOWN;
                }
            }
            else if ((level == StageLevel.level_2
                        && exit_way.isToNextLayer == false)
                        || (level == StageLevel.level_1 && exit_way.isToNextLayer == true))
            {
                if (level == StageLevel.level_1 && exit_way.isToNextLayer == true)
                {
                    scenes_list = gameScenesHolder.level_2_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_2_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_2_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_2_scenes_DOWN;
                }
            }
            else if ((level == StageLevel.level_3
                        && exit_way.isToNextLayer == false
                        && type == StageType.Normal)
                        || (level == StageLevel.level_2 && exit_way.isToNextLayer == true && exit_way.isToDLCLayer == false))
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_3_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_3_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_3_scenes_DOWN;
                }
            }
            else if ((level == StageLevel.level_3
                        && exit_way.isToNextLayer == false
                        && type == StageType.DLC)
                        || (level == StageLevel.level_2 && exit_way.isToNextLayer == true && exit_way.isToDLCLayer == true))
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_iceCave_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_iceCave_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_iceCave_scenes_DOWN;
                }
            }
            else if ((level == StageLevel.level_4
                        && exit_way.isToNextLayer == false
                        && type == StageType.Normal)
                        || (level == StageLevel.level_3 && exit_way.isToNextLayer == true && exit_way.isToDLCLayer == false))
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_4_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_4_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_4_scenes_DOWN;
                }
            }
            else if ((level == StageLevel.level_4
                        && exit_way.isToNextLayer == false
                        && type == StageType.DLC)
                        || (level == StageLevel.level_3 && exit_way.isToNextLayer == true && exit_way.isToDLCLayer == true))
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_ruin_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_ruin_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_ruin_scenes_DOWN;
                }
            }
            else if ((level == StageLevel.level_5
                        && exit_way.isToNextLayer == false)
                        || (level == StageLevel.level_4 && exit_way.isToNextLayer == true))
            {
                if (exit_way.inputToMove == DIR.RIGHT)
                {
                    scenes_list = gameScenesHolder.level_5_scenes_LEFT;
                }
                else if (exit_way.inputToMove == DIR.DOWN)
                {
                    scenes_list = gameScenesHolder.level_5_scenes_UP;
                }
                else if (exit_way.inputToMove == DIR.UP)
                {
                    scenes_list = gameScenesHolder.level_5_scenes_DOWN;
                }
            }
            else if (level == StageLevel.level_hidden
                     && exit_way.isToNextLayer == false)
            {
                scenes_list = gameScenesHolder.level_hidden_normal;
            }
            // Combinations without a list, such as a next-layer exit on level 5, remove nothing.
            if (scenes_list != null)
            {
                scenes_list.Remove(scene_name);
            }
        }
        /// <summary>
        /// Builds both holders from the "Stages_List" JSON. The consumable holder and the fixed
        /// holder get the same keys, so they start with the same names.
        /// </summary>
        public void setupGameScenesHolder()
        {
            gameScenesHolder = new GameScenesHolder();
            gameScenesHolder_No_Remove = new GameScenesHolder();
            var scenedict = Json.Deserialize(SolvenexTextReader.readTxt("Stages_List")) as Dictionary<string, object>;
            // A null dictionary is only logged. The key lookups that follow need it.
            if (scenedict == null)
            {
                Debug.LogError("scenedict is null");
            }
            setHolderScenes( gameScenesHolder.level_1_boss, scenedict["level_1_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_1_scenes_LEFT, scenedict["level_1_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_1_scenes_UP, scenedict["level_1_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_1_scenes_DOWN, scenedict["level_1_scenes_DOWN"] as List<object>);
            setHolderScenes(gameScenesHolder.level_2_boss, scenedict["level_2_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_2_scenes_LEFT, scenedict["level_2_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_2_scenes_UP, scenedict["level_2_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_2_scenes_DOWN, scenedict["level_2_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_boss, scenedict["level_3_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_scenes_LEFT, scenedict["level_3_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_scenes_UP, scenedict["level_3_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_scenes_DOWN, scenedict["level_3_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_boss, scenedict["level_4_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_scenes_LEFT, scenedict["level_4_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_scenes_UP, scenedict["level_4_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_scenes_DOWN, scenedict["level_4_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_boss, scenedict["level_5_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_scenes_LEFT, scenedict["level_5_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_scenes_UP, scenedict["level_5_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_scenes_DOWN, scenedict["level_5_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_boss, scenedict["level_iceCave_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_scenes_LEFT, scenedict["level_iceCave_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_scenes_UP, scenedict["level_iceCave_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_scenes_DOWN, scenedict["level_iceCave_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_boss, scenedict["level_ruin_boss"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_scenes_LEFT, scenedict["level_ruin_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_scenes_UP, scenedict["level_ruin_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_scenes_DOWN, scenedict["level_ruin_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_1_rooms_LEFT, scenedict["level_1_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_1_rooms_UP, scenedict["level_1_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_1_rooms_DOWN, scenedict["level_1_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_2_rooms_LEFT, scenedict["level_2_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_2_rooms_UP, scenedict["level_2_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_2_rooms_DOWN, scenedict["level_2_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_rooms_LEFT, scenedict["level_3_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_rooms_UP, scenedict["level_3_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_3_rooms_DOWN, scenedict["level_3_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_rooms_LEFT, scenedict["level_4_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_rooms_UP, scenedict["level_4_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_4_rooms_DOWN, scenedict["level_4_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_rooms_LEFT, scenedict["level_5_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_rooms_UP, scenedict["level_5_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_5_rooms_DOWN, scenedict["level_5_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_rooms_LEFT, scenedict["level_iceCave_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_rooms_UP, scenedict["level_iceCave_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_iceCave_rooms_DOWN, scenedict["level_iceCave_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_rooms_LEFT, scenedict["level_ruin_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_rooms_UP, scenedict["level_ruin_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder.level_ruin_rooms_DOWN, scenedict["level_ruin_rooms_DOWN"] as List<object>);


            setHolderScenes( gameScenesHolder_No_Remove.level_1_boss, scenedict["level_1_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_1_scenes_LEFT, scenedict["level_1_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_1_scenes_UP, scenedict["level_1_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_1_scenes_DOWN, scenedict["level_1_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_boss, scenedict["level_2_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_scenes_LEFT, scenedict["level_2_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_scenes_UP, scenedict["level_2_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_scenes_DOWN, scenedict["level_2_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_boss, scenedict["level_3_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_scenes_LEFT, scenedict["level_3_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_scenes_UP, scenedict["level_3_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_scenes_DOWN, scenedict["level_3_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_boss, scenedict["level_4_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_scenes_LEFT, scenedict["level_4_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_scenes_UP, scenedict["level_4_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_scenes_DOWN, scenedict["level_4_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_boss, scenedict["level_5_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_scenes_LEFT, scenedict["level_5_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_scenes_UP, scenedict["level_5_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_scenes_DOWN, scenedict["level_5_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_boss, scenedict["level_iceCave_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_scenes_LEFT, scenedict["level_iceCave_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_scenes_UP, scenedict["level_iceCave_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_scenes_DOWN, scenedict["level_iceCave_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_boss, scenedict["level_ruin_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_scenes_LEFT, scenedict["level_ruin_scenes_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_scenes_UP, scenedict["level_ruin_scenes_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_scenes_DOWN, scenedict["level_ruin_scenes_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_1_rooms_LEFT, scenedict["level_1_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_1_rooms_UP, scenedict["level_1_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_1_rooms_DOWN, scenedict["level_1_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_rooms_LEFT, scenedict["level_2_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_rooms_UP, scenedict["level_2_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_2_rooms_DOWN, scenedict["level_2_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_rooms_LEFT, scenedict["level_3_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_rooms_UP, scenedict["level_3_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_3_rooms_DOWN, scenedict["level_3_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_rooms_LEFT, scenedict["level_4_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_rooms_UP, scenedict["level_4_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_4_rooms_DOWN, scenedict["level_4_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_rooms_LEFT, scenedict["level_5_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_rooms_UP, scenedict["level_5_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_5_rooms_DOWN, scenedict["level_5_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_rooms_LEFT, scenedict["level_iceCave_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_rooms_UP, scenedict["level_iceCave_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_iceCave_rooms_DOWN, scenedict["level_iceCave_rooms_DOWN"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_rooms_LEFT, scenedict["level_ruin_rooms_LEFT"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_rooms_UP, scenedict["level_ruin_rooms_UP"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_ruin_rooms_DOWN, scenedict["level_ruin_rooms_DOWN"] as List<object>);


            // The hidden-level normal and boss lists fill both holders after the others.
            setHolderScenes( gameScenesHolder.level_hidden_normal, scenedict["level_hidden_normal"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_hidden_normal, scenedict["level_hidden_normal"] as List<object>);
            setHolderScenes( gameScenesHolder.level_hidden_boss, scenedict["level_hidden_boss"] as List<object>);
            setHolderScenes( gameScenesHolder_No_Remove.level_hidden_boss, scenedict["level_hidden_boss"] as List<object>);
        }
        /// <summary>
        /// Copies names from the JSON list, skipping duplicates and the name of the scene active at
        /// load time. Every element must be a string.
        /// </summary>
        private void setHolderScenes(List<string> scenes_list_to, List<object> scenes_list_source)
        {
            foreach (string scene_name in scenes_list_source)
            {
                if (scenes_list_to.Contains(scene_name) == false)
                {
                    if (SceneManager.GetActiveScene().name != scene_name)
                    {
                        scenes_list_to.Add(scene_name);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a name from every consumable normal and room list. Boss and hidden lists are
        /// left alone, and the fixed holder still holds the name for fallback draws.
        /// </summary>
        public void DeleteRanStage(string ran_stage)
        {
            if(gameScenesHolder!= null)
            {
                gameScenesHolder.level_1_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_1_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_1_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_2_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_2_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_2_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_3_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_3_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_3_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_4_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_4_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_4_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_5_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_5_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_5_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_iceCave_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_iceCave_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_iceCave_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_ruin_scenes_DOWN.Remove(ran_stage);
                gameScenesHolder.level_ruin_scenes_LEFT.Remove(ran_stage);
                gameScenesHolder.level_ruin_scenes_UP.Remove(ran_stage);
                gameScenesHolder.level_1_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_1_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_1_rooms_UP.Remove(ran_stage);
                gameScenesHolder.level_2_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_2_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_2_rooms_UP.Remove(ran_stage);
                gameScenesHolder.level_3_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_3_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_3_rooms_UP.Remove(ran_stage);
                gameScenesHolder.level_4_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_4_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_4_rooms_UP.Remove(ran_stage);
                gameScenesHolder.level_5_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_5_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_5_rooms_UP.Remove(ran_stage);
                gameScenesHolder.level_iceCave_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_iceCave_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_iceCave_rooms_UP.Remove(ran_stage);
                gameScenesHolder.level_ruin_rooms_DOWN.Remove(ran_stage);
                gameScenesHolder.level_ruin_rooms_LEFT.Remove(ran_stage);
                gameScenesHolder.level_ruin_rooms_UP.Remove(ran_stage);
            }
        }
    }
}
