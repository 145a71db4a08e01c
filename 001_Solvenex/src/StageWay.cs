/*
 * Runs a stage exit on the master client. Heroes whose tagged shadow collider touches it set their
 * focusStageWay to it, and once every hero focuses this way, RpcToNextStage asks DDSystem to
 * activate it on all clients. In online multiplayer, a majority holding the way starts a real-time
 * timer. The stay handler sends a scene-change tip when the wait reaches WaitChangeSceneInterval,
 * and exit resets the timer when the majority is lost. The destination scene fields are saved and
 * restored through the state-save interface while the object is registered.
 */
using UnityEngine;
using ND;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class StageWay : MonoBehaviour,IStateSaveable
    {
        public StageWayType wayType;
        public DIR inputToMove;
        public bool isToNextLayer = false;
        public bool isToDLCLayer = false;

        [System.NonSerialized]
        public bool isRoomWay = false;
        [System.NonSerialized]
        public string to_scene_name;
        [System.NonSerialized]
        public int to_scene_InstanceId;

        /// <summary>
        /// Static, so every StageWay shares it; each tip shortens it by 10 seconds down to 30, and
        /// the value carries over as long as the program runs.
        /// </summary>
        [System.NonSerialized]
        public static int WaitChangeSceneInterval = 180;

        private DDSystem ddSystem;
        /// <summary>
        /// Seconds during which the triggers ignore heroes after an activation; Update counts it
        /// down.
        /// </summary>
        private float re_active_timer;

        /// <summary>
        /// Real-time start of the majority wait, or -1 when no wait is running.
        /// </summary>
        private float WaitChangeSceneTimer;
        /// <summary>
        /// Set by RpcToNextStage and not cleared here, so afterwards this way never starts the
        /// majority wait again.
        /// </summary>
        private bool isStartWaitToChangeScene;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Without this, the default 0 would read as a wait started when the application
            // started.
            WaitChangeSceneTimer = -1.0F;
        }

        protected virtual void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }


        protected virtual void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        // Update is called once per frame
        void Update()
        {
            if (re_active_timer > 0.0F)
            {
                re_active_timer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Checks run in this order: only the master client decides, and nothing happens during the
        /// post-activation cool-down or while a stage change is under way.
        /// </summary>
        void OnTriggerEnter2D(Collider2D other)
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                return;
            }

            if (re_active_timer > 0.0F)
            {
                return;
            }

            if (ddSystem.stageCtrl.IsStageChanging == true)
            {
                return;
            }


            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero h = other.attachedRigidbody.GetComponent<Hero>();
                // An armed hero that may change stage claims the way; an unarmed hero does so only
                // if the SuperBomber daily task check passes.
                if (h.IsCanChangeStage() && h.Weapon != null)
                {
                    h.focusStageWay = this;
                }
                else if (h.Weapon == null && DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber))
                {
                    h.focusStageWay = this;
                }
                else
                {
                    // An unarmed hero without that task gets a line in the current language,
                    // broadcast through RpcTalking; an armed hero that may not change stage is
                    // turned away silently.
                    if (h.Weapon == null && DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber) == false)
                    {
                        h.photonView.RPC("RpcTalking", RpcTarget.All, NpcDialogCtrl.Instance.get_out_secret_room[0][GameSettingMgr.singleton.language]);
                    }
                    h.focusStageWay = null;
                }

                // Any hero not focused here, including heroes elsewhere in the stage, blocks the
                // immediate change.
                bool isAll = true;
                foreach (var it in ddSystem.heros)
                {
                    if (it.focusStageWay != this)
                    {
                        isAll = false;
                        break;
                    }
                }

                if (isAll)
                {
                    RpcToNextStage();
                }
                else if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && isStartWaitToChangeScene == false)
                {
                    int ccc = 0;
                    foreach (var it in ddSystem.heros)
                    {
                        if (it.focusStageWay == this)
                        {
                            ccc += 1;
                        }
                    }
                    // Majority means more than half: Count / 2 is integer division, so 3 heroes
                    // need 2 and 4 heroes need 3.
                    if (ccc >= Mathf.Floor(ddSystem.heros.Count / 2) + 1)
                    {
                        // Starts the timer only if none is running; the stay handler checks the
                        // elapsed time.
                        if (WaitChangeSceneTimer == -1.0F)
                        {
                            WaitChangeSceneTimer = Time.realtimeSinceStartup;
                        }
                    }
                    else
                    {
                        WaitChangeSceneTimer = -1.0F;
                    }
                }
            }
        }

        /// <summary>
        /// Public and run on the master. It starts the cool-down, blocks further majority waits and
        /// stops FPSChecker before broadcasting the way's name and direction to every client.
        /// </summary>
        public void RpcToNextStage()
        {
            re_active_timer = 0.5F;
            isStartWaitToChangeScene = true;
            FPSChecker.Instance.StopChecker();
            ddSystem.photonView.RPC("RpcStageWayActivate", RpcTarget.All, new object[] { this.transform.name, (int)inputToMove });
        }

        /// <summary>
        /// Repeats the enter checks every physics step, but it never clears a hero's focus and has
        /// no unarmed SuperBomber branch, so a hero admitted on enter keeps the focus.
        /// </summary>
        void OnTriggerStay2D(Collider2D other)
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                return;
            }

            if (re_active_timer > 0.0F)
            {
                return;
            }
            if (ddSystem.stageCtrl.IsStageChanging == true)
            {
                return;
            }

            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero h = other.attachedRigidbody.GetComponent<Hero>();
                if (h.IsCanChangeStage() && h.Weapon != null)
                {
                    if (inputToMove == DIR.RIGHT && h.getDir() == 1)
                    {
                        h.focusStageWay = this;
                    }
                    else if ((int)inputToMove == 0 && h.getDir() == -1)
                    {
                        h.focusStageWay = this;
                    }
                    else
                    {
                        h.focusStageWay = this;
                    }
                }


                bool isAll = true;
                foreach (var it in ddSystem.heros)
                {
                    if (it.focusStageWay != this)
                    {
                        isAll = false;
                        break;
                    }
                }

                if (isAll)
                {
                    RpcToNextStage();
                }
                else if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && isStartWaitToChangeScene == false)
                {
                    int ccc = 0;
                    foreach (var it in ddSystem.heros)
                    {
                        if (it.focusStageWay == this)
                        {
                            ccc += 1;
                        }
                    }

                    // Same majority rule as enter. With interval 180, a majority holding for 180
                    // real seconds sends the tip, the timer resets and the next wait is 170.
                    if (ccc >= Mathf.Floor(ddSystem.heros.Count / 2) + 1)
                    {
                        if (WaitChangeSceneTimer != -1.0F)
                        {
                            float passTimer = Time.realtimeSinceStartup - WaitChangeSceneTimer;
                            if (passTimer >= WaitChangeSceneInterval)
                            {
                                ddSystem.photonView.RPC("RpcShowSceneChangeTip", RpcTarget.All, new object[] {this.transform.name});
                                WaitChangeSceneTimer = -1.0F;

                                WaitChangeSceneInterval -= 10;
                                if (WaitChangeSceneInterval < 30)
                                {
                                    WaitChangeSceneInterval = 30;
                                }
                            }
                        }
                        else
                        {
                            // Starts the wait here when enter did not, as after a reset.
                            WaitChangeSceneTimer = Time.realtimeSinceStartup;
                        }
                    }
                    else
                    {
                        WaitChangeSceneTimer = -1.0F;
                    }
                }
            }
        }

        /// <summary>
        /// No cool-down or stage-change check runs here; a leaving hero shadow clears its focus,
        /// and the wait is dropped once fewer than a majority remain.
        /// </summary>
        void OnTriggerExit2D(Collider2D other)
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                return;
            }
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero h = other.attachedRigidbody.GetComponent<Hero>();
                h.focusStageWay = null;
            }

            // Counted for any collider that leaves, not just hero shadows.
            int ccc = 0;
            foreach (var it in ddSystem.heros)
            {
                if (it.focusStageWay == this)
                {
                    ccc += 1;
                }
            }

            if (ccc < Mathf.Floor(ddSystem.heros.Count / 2) + 1)
            {
                WaitChangeSceneTimer = -1.0F;
            }
        }

        /// <summary>
        /// Writes the object path and key plus both destination fields; string values go through
        /// Utility.ParseToLudeoNull.
        /// </summary>
        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));

            saveDict.SetAttribute("to_scene_name", Utility.ParseToLudeoNull(to_scene_name));
            saveDict.SetAttribute("to_scene_InstanceId", to_scene_InstanceId);
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {

        }

        /// <summary>
        /// Reads back only the destination fields; path and key are not applied here.
        /// </summary>
        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            string to_scene_name_str;
            saveDict.TryGetAttribute("to_scene_name", out to_scene_name_str);
            to_scene_name = Utility.ParseFromLudeoNull(to_scene_name_str);
            saveDict.TryGetAttribute("to_scene_InstanceId", out to_scene_InstanceId);
        }


        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
