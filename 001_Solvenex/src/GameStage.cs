/*
 * Holds one stage's layout data and decides when its monsters are all gone. Awake finds the entity
 * layer transforms, Start links to the DDSystem on the object named "system", and a coroutine
 * waits until every client has loaded the scene before Update may act. Update periodically removes
 * live non-boss monsters that strayed outside the stage bounds. Once no qualifying creature has
 * remained for over a second, it sets the all-killed flag and stops scanning; on the master client
 * that flag makes it report the clear to DDSystem every three seconds. SetEntryWay chooses which
 * entry way to show from an exit direction.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class GameStage : MonoBehaviour
    {
        public StageLevel level;
        public DictionaryOfGameLanguageAndString stage_name;
        [System.NonSerialized]
        public string stageName;

        /// <summary>
        /// Stage bounds used by IsInStageRegion and widened there by offSet_x and offSet_y;
        /// up_ground_y serves as the upper y bound.
        /// </summary>
        public float camera_min_x;
        public float camera_max_x;
        public float camera_min_y;

        public float up_ground_y;

        public StageWay entry_way;
        public List<StageWayObjects> entry_way_objects;
        public List<StageWay> exit_ways;
        [System.NonSerialized]
        public StageWay lasted_activated_stageWay;

        [System.NonSerialized]
        public Transform entity_layer;
        [System.NonSerialized]
        public Transform hero_layer;
        [System.NonSerialized]
        public Transform monster_layer;
        [System.NonSerialized]
        public Transform other_layer;
        [System.NonSerialized]
        public Transform item_layer;
        [System.NonSerialized]
        public Transform effect_layer;
        [System.NonSerialized]
        public Transform props_layer;
        [System.NonSerialized]
        public Transform temp_objs_layer;
        /// <summary>
        /// Set by Update's scan or by MasterConfirmStageClear; on the master it drives the repeated
        /// clear report.
        /// </summary>
        [System.NonSerialized]
        public bool isAllMonserKill = false;

        [System.NonSerialized]
        public Vector3 original_pos;

        DDSystem                ddSystem;
        /// <summary>
        /// Scene that was active at Awake; the master only reports a clear while that same scene is
        /// still active.
        /// </summary>
        string belongScene;

        /// <summary>
        /// Countdown between the master's clear reports.
        /// </summary>
        float rpcAllKill_timer = 3f;

        /// <summary>
        /// Stops the monster scan in Update; scenes whose name contains "chapter" start with it
        /// set.
        /// </summary>
        [System.NonSerialized]
        public bool stopUpdate = false;
        /// <summary>
        /// How long the scan has found no qualifying creature without a break.
        /// </summary>
        float stopUpdatetimer = 0;

        void Awake()
        {
            entity_layer = transform.Find("entity");
            // The layers are looked up by name under "entity"; monster_layer is walked every frame
            // once checks start.
            hero_layer = entity_layer.Find("hero");
            monster_layer = entity_layer.Find("monster");
            other_layer = entity_layer.Find("other");
            item_layer = entity_layer.Find("item");
            effect_layer = entity_layer.Find("effect");
            props_layer = entity_layer.Find("props");
            temp_objs_layer = entity_layer.Find("temp_objs");
            stageName = SceneManager.GetActiveScene().name;
            if (stageName.Contains("chapter"))
            {
                stopUpdate = true;
            }
            belongScene = SceneManager.GetActiveScene().name;
        }

        bool isStartCheck = false;
        void Start()
        {
            // Without a "system" object, ddSystem stays null and MonsterCheck begins checks after
            // three extra seconds.
            GameObject system = GameObject.Find("system");
            if (system != null)
            {
                ddSystem = system.GetComponent<DDSystem>();
                ddSystem.stageCtrl.DeleteRanStage(SceneManager.GetActiveScene().name);
            }

            StartCoroutine(MonsterCheck());
            original_pos = transform.position;
        }

        IEnumerator MonsterCheck()
        {
            // After an initial delay, this polls once a second until all clients report the scene
            // loaded. With no DDSystem or stage controller, it waits three more seconds and stops
            // waiting.
            yield return new WaitForSeconds(3f);
            while (true)
            {
                if (ddSystem == null || ddSystem.stageCtrl == null)
                {
                    yield return new WaitForSeconds(3f);
                    break;
                }
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            // Update does nothing until this is set.
            isStartCheck = true;
        }
        /// <summary>
        /// Lets outside code end the scan as if all monsters had died; resetting the timer puts the
        /// master's next report three seconds away.
        /// </summary>
        public void MasterConfirmStageClear()
        {
            stopUpdate = true;
            isAllMonserKill = true;
            rpcAllKill_timer = 3f;
        }

        /// <summary>
        /// Starts at the interval, so the first out-of-bounds sweep runs four seconds after checks
        /// begin.
        /// </summary>
        float checkMonsterTimer = 4f;
        const float checkMonsterInterval = 4f;
        public float offSet_x = 10f;
        public float offSet_y = 6f;
        void Update()
        {
            if (!isStartCheck)
                return;

            // This block runs before the stopUpdate check, so the master keeps reporting every
            // three seconds after the scan has stopped. It does so only on the object named
            // "stage" and while its original scene is active.
            if (PhotonNetwork.IsMasterClient)
            {
                if (isAllMonserKill)
                {
                    if (gameObject.transform.name == "stage")
                    {
                        if (belongScene == SceneManager.GetActiveScene().name)
                        {
                            rpcAllKill_timer -= Time.deltaTime;
                            if (rpcAllKill_timer < 0)
                            {
                                rpcAllKill_timer = 3f;
                                ddSystem.MasterConfirmStageClear();
                            }
                        }
                    }
                }
            }

            if (stopUpdate == true)
                return;

            bool allMonsterDied = true;
            // The countdown is reset to the interval in the same frame it expires, so it stays
            // positive and the sweep repeats every four seconds.
            if (checkMonsterTimer > 0)
            {
                checkMonsterTimer -= Time.deltaTime;
                if (checkMonsterTimer <= 0)
                {
                    checkMonsterTimer = checkMonsterInterval;
                    foreach (Transform child in monster_layer)
                    {
                        Monster c_monster = child.GetComponent<Monster>();

                        // Bosses are never removed by the bounds sweep.
                        if (c_monster != null && !c_monster.m_isBoss)
                        {
                            bool isAlive = c_monster.IsAlive;
                            bool inyn = IsInStageRegion(child.position);

                            if (isAlive && !inyn)
                            {
                                Debug.LogError(child + " is outside of the stage , cam min_x" + ddSystem.camCtrl.cam_min_x.ToString() + " , cam max_x : " + ddSystem.camCtrl.cam_max_x.ToString());
                                c_monster.transform.parent = ddSystem.stageCtrl.cur_stage.transform;
                                c_monster.DestorySelf();
                            }
                        }
                    }
                }
            }
            // A creature counts as remaining only if it has an active photon view, is alive, is
            // active in the hierarchy and is left of x = 49; bosses are included here. Children
            // without a Creature are ignored.
            foreach (Transform child in monster_layer)
            {
                Creature c_creature = child.GetComponent<Creature>();

                if (c_creature != null && c_creature.photonView != null && c_creature.photonView.isActived && c_creature.IsAlive && c_creature.gameObject.activeInHierarchy && c_creature.transform.position.x < 49)
                {
                    allMonsterDied = false;
                    break;
                }
            }
            if (allMonsterDied)
            {
                // The monster-free state must last over one continuous second, and any remaining
                // creature resets the count.
                stopUpdatetimer += Time.deltaTime;
                if (stopUpdatetimer > 1f)
                {
                    isAllMonserKill = true;
                    stopUpdate = true;
                    rpcAllKill_timer = 3f;
                    Debug.LogWarning("Master All Monster Killed  stopUpdate  " + SceneManager.GetActiveScene().name);
                }
            }
            else
            {
                stopUpdatetimer = 0;
            }
        }

        /// <summary>
        /// 只判断x  y
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        bool IsInStageRegion(Vector3 pos)
        {
            // For example, camera_min_x 0, camera_max_x 30 and offSet_x 10 accept x from -10 to
            // 40, edges included; y is accepted from camera_min_y − offSet_y to up_ground_y +
            // offSet_y.
            if (pos.x < camera_min_x - offSet_x || pos.x > camera_max_x + offSet_x || pos.y < camera_min_y - offSet_y || pos.y > up_ground_y + offSet_y)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据出口方向 , 设置入口
        /// </summary>
        /// <param name="exitDir"></param>
        public void SetEntryWay(DIR exitDir)
        {
            // A missing or empty list leaves entry_way and all ways unchanged.
            if (entry_way_objects == null || entry_way_objects.Count == 0)
                return;

            // Each exit direction maps to the opposite entry; any other DIR value is used
            // unchanged.
            DIR entryDir = exitDir;
            switch (exitDir)
            {
                case DIR.LEFT:
                    entryDir = DIR.RIGHT;
                    break;
                case DIR.RIGHT:
                    entryDir = DIR.LEFT;
                    break;
                case DIR.UP:
                    entryDir = DIR.DOWN;
                    break;
                case DIR.DOWN:
                    entryDir = DIR.UP;
                    break;
            }

            // Every way whose input direction matches is shown and the others are hidden. If
            // several match, entry_way ends as the last one; if none match, all are hidden and
            // entry_way keeps its previous value.
            for (int i = 0; i < entry_way_objects.Count; i++)
            {
                if (entry_way_objects[i].stageWay.inputToMove == entryDir)
                {
                    entry_way = entry_way_objects[i].stageWay;
                    entry_way_objects[i].ShowStageWay();
                    Debug.Log("StageCtrlDIR: Result: " + entry_way.name);
                }
                else
                {
                    entry_way_objects[i].HideStageWay();
                    Debug.Log("StageCtrlDIR: Hide: " + entry_way_objects[i].stageWay.name);
                }
            }
        }
    }
}
