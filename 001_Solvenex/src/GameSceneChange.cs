/*
 * Drives the hand-off into a newly loaded stage scene. Awake records the stage position and scene
 * name into the profile for fresh runs. Start binds the scene's stage, saves progress and reports
 * the load as finished, and Update waits for the every-clients-loaded flag before running init
 * once. init moves the heroes into the new stage and starts the camera and stage callbacks. During
 * the lunar new-year window, on the master client, a coroutine may also spawn "mouseman" objects
 * near monsters or near an NPC.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using Photon.Pun;

namespace Solvenex {
    public class GameSceneChange : MonoBehaviour {
        private bool isInit = false;
        private DDSystem ddSystem;
        // Use this for initialization
        void Awake() {
            DDSystem ddSystem_temp = GameObject.Find("system").GetComponent<DDSystem>();
            // Only a fresh run records its position here; when a profile is being loaded, the
            // saved stage values stay as they are and no loading icon is shown.
            if (GameSettingMgr.singleton.isLoadProfile == false) {
                ddSystem_temp.profileMgr.profileHolder.stageIndex = ddSystem_temp.stageCtrl.stageIndex;
                ddSystem_temp.profileMgr.profileHolder.stageLevel = ddSystem_temp.stageCtrl.level;
                ddSystem_temp.profileMgr.profileHolder.stageType = ddSystem_temp.stageCtrl.type;
                ddSystem_temp.profileMgr.StageName = SceneManager.GetActiveScene().name;
                UIMgr.Instance.SetLoadingIcon(true);
            }
            UnityEngine.Debug.Log("GameSceneChange Awake");
        }

        private void Start() {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.gameSceneChange = this;
            StageChange();
            if (!GameSettingMgr.singleton.isLoadProfile) {
                // Scene names containing "chapter" call SaveProfile(false), the save reset for a
                // new chapter; other scenes first clear IsKillMonster and then call
                // SaveProfile(true).
                if (ddSystem.profileMgr.StageName.Contains("chapter")) {
                    //新开一节章节 重置存档
                    ddSystem.profileMgr.SaveProfile(false);
                } else {
                    ddSystem.profileMgr.IsKillMonster = false;
                    ddSystem.profileMgr.SaveProfile(true);
                }
                //do save data
                OffLineDataMgr.singleton.SaveData();
            }


            // Online play reports just this client's load to the stage controller. Local play has
            // no other clients, so after 0.5 seconds it declares every client loaded itself.
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer) {
                ddSystem.stageCtrl.OneClientLoadSceneOver();
            } else {
                StartCoroutine(DelayLoadSceneOverOnLocalPlay());
            }

            EffectiveStageLoadedSub.GetInstance().EffectiveStageLoaded();
        }

        private IEnumerator DelayLoadSceneOverOnLocalPlay() {
            yield return new WaitForSeconds(0.5f);
            ddSystem.stageCtrl.EveryClientsLoadSceneOver();
        }

        /// <summary>
        /// isInit makes init run once per StageChange. Until all clients have loaded, the main
        /// camera is moved to y = -100 every frame, away from the scene being set up.
        /// </summary>
        void Update() {
            if (isInit == false) {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver) {
                    //do init
                    UIMgr.Instance.SetLoadingIcon(false);
                    ChineseSpringFestival();
                    isInit = true;
                    init();
                } else {
                    Camera.main.transform.position = new Vector3(0f, -100f, 0f);
                }
                return;
            }
        }

        private IEnumerator DelayLoadChestState() {
            yield return new WaitForSeconds(0.5f);
            if (GameSettingMgr.singleton.isLoadProfile == true) {
            }
        }

        private void ChineseSpringFestival() {
            if (PhotonNetwork.IsMasterClient == false) return;
            bool isSpringFestival = true;
            LunarDate ld = new LunarDate(System.DateTime.Now);
            int day = ld.Day;
            int month = ld.Month;
            // The window is lunar month 12 from day 29, plus month 1 up to day 15. For example,
            // month 12 day 30 passes, while month 1 day 16 and month 6 day 1 are rejected.
            if (month > 1 && month < 12) {
                isSpringFestival = false;
            }
            if (month == 12 && day < 29) {
                isSpringFestival = false;
            }
            if (month == 1 && day > 15) {
                isSpringFestival = false;
            }
            if (!isSpringFestival) return;
            StartCoroutine(ChineseSpringFestival_Process());
        }

        private IEnumerator ChineseSpringFestival_Process() {
            PossibleChoiceObject possibleObj = ddSystem.stageCtrl.cur_stage.GetComponentInChildren<PossibleChoiceObject>();
            // Waits frame by frame while a PossibleChoiceObject in the stage is not yet complete,
            // then waits 0.5 seconds more before counting monsters.
            while ((possibleObj != null) && (possibleObj.IsComplete == false)) {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.5f);
            int monster_count = ddSystem.stageCtrl.cur_stage.monster_layer.childCount;
            UnityEngine.Debug.Log("ChineseSpringFestival_Process " + monster_count.ToString());

            string scene_name = SceneManager.GetActiveScene().name;
            if (scene_name.Contains("boss_demon_after_guard_1")) {
                yield break;
            }
            if (scene_name.Contains("boss")) {
                yield break;
            }
            if (scene_name.Contains("chapter")) {
                yield break;
            }
            if (scene_name.Contains("Challenge")) {
                yield break;
            }

            // With monsters present the spawn chance is 50 in 100, or 8 in 100 in "room" scenes,
            // and a spawn brings a 30 in 100 chance of a second one at a different monster. With
            // no monsters, an 8 in 100 roll places one near the first Npc under other_layer, if
            // there is one.
            if (monster_count > 0) {
                int prop = _showDigManProp;
                if (scene_name.Contains("room")) {
                    prop = _showDigManInRoomProp;
                }
                if (UnityEngine.Random.Range(0, 100) < prop) {
                    int ignore_child_index = BornMouseMan(-1);
                    if (UnityEngine.Random.Range(0, 100) < _showTwoDigManProp) {
                        BornMouseMan(ignore_child_index);
                    }
                }
            } else {
                int prop = _showDigManInRoomProp;
                if (UnityEngine.Random.Range(0, 100) < prop) {
                    Npc npc = ddSystem.stageCtrl.cur_stage.other_layer.GetComponentInChildren<Npc>();
                    if (npc != null) {
                        Vector3 pos = npc.transform.position;
                        Vector3 offset = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(0.3f, 0.8f);
                        pos = pos + offset;
                        PunGameLobbyCtrl.InstantiateMasterObject("mouseman", pos, Quaternion.identity, 0, null);
                    }
                }
            }
        }

        private int _showDigManProp = 50;

        private int _showDigManInRoomProp = 8;

        private int _showTwoDigManProp = 30;

        /// <summary>
        /// Spawns a mouseman 0.3 to 0.8 units in a random direction from a random monster_layer
        /// child and returns that child's index so a second call can avoid it. A clash moves to the
        /// next index with wrap-around: with 3 monsters and except 2, a roll of 2 becomes 0; with
        /// one monster it stays 0. Called only when monster_layer has children.
        /// </summary>
        private int BornMouseMan(int except_child_index) {
            int monster_count = ddSystem.stageCtrl.cur_stage.monster_layer.childCount;
            int del = UnityEngine.Random.Range(0, monster_count);
            if (del == except_child_index) {
                del = (except_child_index + 1) % monster_count;
            }
            Vector3 pos = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(del).transform.position;
            Vector3 offset = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(0.3f, 0.8f);
            pos = pos + offset;
            PunGameLobbyCtrl.InstantiateMasterObject("mouseman", pos, Quaternion.identity, 0, null);
            return del;
        }

        private void init() {
            DDSystem ddSystem_temp = GameObject.Find("system").GetComponent<DDSystem>();
            string scene_name = SceneManager.GetActiveScene().name;
            // Heroes arrive in their transport pose unless a BossStageCtrl in the scene requires
            // boss-enter input control.
            bool isTransportPose = true;
            BossStageCtrl ctrl = UnityEngine.Object.FindObjectOfType<BossStageCtrl>();
            if (ctrl != null) {
                if (ctrl.isNeed_boss_enter_InputCtrl) {
                    isTransportPose = false;
                }
            }
            foreach (Hero tempH in ddSystem_temp.heros) {
                if (tempH != null) {
                    // Each non-null hero is moved under the new stage's hero_layer, interrupted
                    // mid-talk, sent to the next stage and made attackable again.
                    tempH.transform.parent = ddSystem_temp.stageCtrl.cur_stage.hero_layer;//defaluts
                    tempH.InterruptTalking();
                    tempH.toNextStage(isTransportPose);
                    tempH.ResetSyncPosTimer = 1.0f;// reset position to new scene
                    tempH.SetIsCanBeAttacked(true);
                }
            }

            // A failure while moving elf props is logged and swallowed, so the camera transition
            // and the stage callback below still run.
            try {
                ddSystem_temp.bagMgr.ElfPropsToNextSceneAfter();
            } catch (Exception e) {
                UnityEngine.Debug.LogError(e);
            }
            
            Camera.main.GetComponent<CameraCtrl>().beginToNextStage();
            ddSystem_temp.stageCtrl.SceneChangeCallBack();
            FPSChecker.Instance.StartChecker();
        }

        /// <summary>
        /// Clearing isInit makes Update run init again once every client has loaded; the stage must
        /// sit on a GameObject named "stage".
        /// </summary>
        public void StageChange() {
            DDSystem ddSystem_temp = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem_temp.camCtrl = Camera.main.GetComponent<CameraCtrl>();

            GameStage stage = GameObject.Find("stage").GetComponent<GameStage>();
            ddSystem_temp.stageCtrl.setCurrentStage(stage);
            isInit = false;
        }
    }
}
