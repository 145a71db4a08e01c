/*
 * Runs a multiplayer boss fight as a state machine: the boss waits, fights from a platform, then
 * switches between flying and walking phases, and after death hands off to a second-phase body.
 * Update drives the AI on the master client only. State changes, bullets and explosions go out as
 * Photon RPCs so every client plays them. A transition starts with a "discover" animation and sets
 * m_isStateChanging; an Evt method then swaps the animator override controller through
 * ChangeAnimTimer, which clears the flag a second later. The Update* methods share the target,
 * timers and flags, and SetSaveState/RestoreState write and read most of that state under matching
 * keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using Photon;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    /// <summary>
    /// Boss AI component; Start expects Monster, MonsterAnim and a "noumenon/damageObject" child on
    /// the same object, plus scene objects named "system" and "BossStageCtrl".
    /// </summary>
    public class AI_Boss_DemonLord : BossAI
    {
        /// <summary>
        /// Top-level behaviour phase read by Update; None lasts until every hero has come close,
        /// and RestoreState stores it as its int value.
        /// </summary>
        public enum BossState
        {
            None,
            On_Platform,
            Fly,
            Walk,
        }

        public AnimationClip idle;
        public AnimationClip idle_On_Platform;
        public AnimationClip fly_idle;
        public AnimationClip flying;
        public AnimationClip landing;
        public AnimationClip changePhase_1;
        public AnimationClip phase_1_atk;
        public AnimationClip charge_shoot;
        public AnimationClip combo_shoot;
        public AnimationClip evil_explosion;
        public AnimationClip flying_atk_charge;
        public AnimationClip flying_atk_bullet;
        public GameObject demon_soldier;
        public GameObject demon_mage;
        public GameObject demon_imp;
        public GameObject demon_dog;
        public BoxCollider2D summon_area;
        public Transform join_pos;
        public BoxCollider2D air_wall;
        /// <summary>
        /// Camera x clamp applied when the fight starts: x is written to cam_min_x and y to
        /// cam_max_x.
        /// </summary>
        public Vector2 cam_limit;

        /// <summary>
        /// Stays false until PaintingEnd, so Update does nothing during the intro.
        /// </summary>
        private bool m_isStart = false;
        /// <summary>
        /// Latched once monster.IsAlive turns false; after that Update returns at once on every
        /// client.
        /// </summary>
        private bool m_isBossDIe = false;
        private BossState m_state = BossState.None;
        /// <summary>
        /// True from the "discover" animation until ChangeAnimTimer finishes; while set, the fly
        /// and walk updates skip all AI and the platform update only handles the exit slide.
        /// </summary>
        private bool m_isStateChanging = false;
        private Monster monster;
        private MonsterAnim monsterAnim;
        private DDSystem ddSystem;
        private DamageInfo m_damageInfo;
        /// <summary>
        /// Nearest hero, picked again every second by the fly and walk updates through
        /// reset_target_timer.
        /// </summary>
        private Transform atk_target = null;
        private float reset_target_timer = 0f;
        /// <summary>
        /// Boss position cached at the start of each master Update, before the state update runs;
        /// the limit checks and walk distances read this copy.
        /// </summary>
        private Vector3 m_boss_pos;

        public BossState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// Intro lines, one dictionary per line keyed by the current game language.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> m_startDialog;
        private int m_currentStartDialogIndex;

        /// <summary>
        /// Returns the current intro line in the active language and then moves the index on; call
        /// IsEndStartDialog first, because reading past the end goes out of range.
        /// </summary>
        string NextStartDialog()
        {
            return m_startDialog[m_currentStartDialogIndex++][GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// True once every intro line has been returned, and also when the list is empty.
        /// </summary>
        bool IsEndStartDialog()
        {
            if (m_currentStartDialogIndex >= m_startDialog.Count)
                return true;
            return false;
        }

        public List<DictionaryOfGameLanguageAndString> m_deadDialog;
        private int m_currentDeadDialogIndex;

        /// <summary>
        /// Same scheme as NextStartDialog for the lines spoken after the boss dies; BeginP2Talking
        /// loops on it until IsEndDeadDialog.
        /// </summary>
        string NextDeadDialog()
        {
            return m_deadDialog[m_currentDeadDialogIndex++][GameSettingMgr.singleton.language];
        }

        bool IsEndDeadDialog()
        {
            if (m_currentDeadDialogIndex >= m_deadDialog.Count)
                return true;
            return false;
        }


        /// <summary>
        /// Sets up references and then the tuning values; the intervals depend on whether one hero
        /// or several are present and are then scaled by CD_Interval.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // The hero count is read once here, so later joins or leaves do not change the
            // intervals.
            int hero_num = ddSystem.heros.Count;

            if(hero_num == 1)
            {
                join_demon_interval = 8f;
                platform_atk_interval = 4f;
                fly_bullet_interval = 2.5f;
                fly_charge_interval = 3.5f;
                walk_bullet_interval = 3.5f;
                walk_charge_interval = 6f;
            }
            else
            {
                join_demon_interval = 5f;
                platform_atk_interval = 3f;
                fly_bullet_interval = 2.5f;
                fly_charge_interval = 3.3f;
                walk_bullet_interval = 3.3f;
                walk_charge_interval = 5.5f;
            }

            // Each interval is multiplied by the same setting; for example, with a single hero and
            // CD_Interval 0.5, platform_atk_interval becomes 4 × 0.5 = 2 seconds.
            join_demon_interval *= GameSettingMgr.singleton.CD_Interval;
            platform_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            fly_bullet_interval *= GameSettingMgr.singleton.CD_Interval;
            fly_charge_interval *= GameSettingMgr.singleton.CD_Interval;
            walk_bullet_interval *= GameSettingMgr.singleton.CD_Interval;
            walk_charge_interval *= GameSettingMgr.singleton.CD_Interval;

            phase_1_atk_damage_factor = 1.2f;
            fly_bullet_damage_factor = 1f;
            // These are the first countdown values, so the first phase actions come sooner than
            // the intervals would give; the first fly bullet is ready after 0.3 seconds.
            join_demon_timer = 1f;
            fly_bullet_timer = 0.3f;
            fly_charge_timer = 5f;
            walk_bullet_timer = 0.5f;
            walk_charge_timer = 3f;
            walk_bullet_damage_factor = 0.9f;
            fly_speed = 4f;
            walk_speed = 4f;

            // Two fixed points the "another fly" pattern dashes to before each shot; one is picked
            // at random.
            corner_list = new List<Vector2>();
            corner_list.Add(new Vector2(17f, 0f));
            corner_list.Add(new Vector2(-1f, 0f));

            // Moves the phase-two body and hands far off-screen; EvtTurnToP2 later puts them at
            // their configured positions.
            Vector3 h_pos = new Vector3(60f, 60f, 0f);
            p2_body.transform.position = h_pos;
            p2_lHand.transform.position = h_pos;
            p2_rHand.transform.position = h_pos;

            // Sums the character count of every intro line in the current language to size the
            // painting timer; for example, 100 characters give 100 × 0.04 + 2.3 = 6.3 seconds.
            int temp_len = 0;
            for (int i = 0; i < m_startDialog.Count; i++)
            {
                temp_len += m_startDialog[i][GameSettingMgr.singleton.language].Length;
            }
            GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>().can_show_boss_painting_timer = temp_len * 0.04f + 2.3f;
        }

        /// <summary>
        /// Plays the intro dialog after the base start animation.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            // Started by name on purpose: StopPainting stops it with
            // StopCoroutine("BeforeBossPainting"), and a string stop only matches a coroutine
            // started by string.
            StartCoroutine("BeforeBossPainting");
        }

        /// <summary>
        /// Shows each intro line for 0.04 seconds per character plus 1 second, then goes idle and
        /// moves into "attack1" 0.8 seconds later. For example, a 50-character line stays on screen
        /// for 3 seconds.
        /// </summary>
        IEnumerator BeforeBossPainting()
        {
            while (!IsEndStartDialog())
            {
                monsterAnim.Talking();
                // The length is read before NextStartDialog moves the index, so the wait matches
                // the line that is shown.
                int len = m_startDialog[m_currentStartDialogIndex][GameSettingMgr.singleton.language].Length;
                monster.Talking(NextStartDialog());
                yield return new WaitForSeconds(len * 0.04f + 1f);
            }
            monsterAnim.animator.CrossFade("idle", 0.1f);
            monster.EndTalking();
            yield return new WaitForSeconds(0.8f);
            monsterAnim.animator.CrossFade("attack1", 0.1f);
        }

        /// <summary>
        /// Marks the intro as finished; Update starts running the AI from the next frame.
        /// </summary>
        [DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            m_isStart = true;
        }

        /// <summary>
        /// Skips the rest of the intro: stops the dialog coroutine, hides the speech and jumps to
        /// "attack1", just as the normal end of BeforeBossPainting does.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("BeforeBossPainting");
            Debug.Log("stop");
            monster.EndTalking();
            monsterAnim.animator.CrossFade("attack1", 0.1f);
        }

        /// <summary>
        /// Runs on every client (the master included, through RpcTarget.All) and turns on the arena
        /// wall and the camera x limits.
        /// </summary>
        [PunRPC]
        protected void OnEventSetupCameraLimit()
        {
            air_wall.enabled = true;
            ddSystem.camCtrl.cam_min_x = cam_limit.x;
            ddSystem.camCtrl.cam_max_x = cam_limit.y;
        }

        /// <summary>
        /// The order of the checks matters: the death latch is set on every client, while the AI
        /// below the master check runs on the master only, and its results reach the others by RPC.
        /// </summary>
        void Update()
        {
            if (!photonView.isActived)
                return;
            
            if (!m_isStart)
                return;

            if (m_isBossDIe)
                return;

            if (!monster.IsAlive)
                m_isBossDIe = true;
            
            if(!PhotonNetwork.IsMasterClient)
                return;

            // The fight starts only once no hero is farther than 14 units; null entries are
            // skipped, and an empty hero list starts it at once.
            if (m_state == BossState.None)
            {
                bool must_start = true;
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if(ddSystem.heros[i] != null)
                    {
                        if (MyMath.Distance(ddSystem.heros[i].transform.position, transform.position) > 14f) {
                            must_start = false;
                        }
                    }
                }
                if (must_start)
                {
                    m_state = BossState.On_Platform;
                    // The master applies the limits directly and then broadcasts the same setup,
                    // so every client, the master included, ends up with the wall and camera
                    // limits.
                    air_wall.enabled = true;
                    ddSystem.camCtrl.cam_min_x = cam_limit.x;
                    ddSystem.camCtrl.cam_max_x = cam_limit.y;
                    photonView.RPC("OnEventSetupCameraLimit", RpcTarget.All);
                }
            }
            m_boss_pos = transform.position;

            if (m_state == BossState.On_Platform)
            {
                UpdateOnPlatform();
            }
            else if (m_state == BossState.Fly)
            {
                // Inside the Fly state, isAnother_fly picks between the roaming pattern and the
                // corner-dash pattern each frame.
                if (!isAnother_fly)
                    UpdateFly();
                else
                    UpdateAnotherFly();
            }
            else if (m_state == BossState.Walk)
            {
                UpdateWalk();
            }
        }

        /// <summary>
        /// Master-only entry point that moves every client back to the platform override
        /// controller.
        /// </summary>
        void OvrtToOnPlatform()
        {
            if(!PhotonNetwork.IsMasterClient)
                return;
            photonView.RPC("OnEventOvrdToOnPlatform", RpcTarget.All);
        }

        [PunRPC]
        protected void OnEventOvrdToOnPlatform()
        {
            StartCoroutine(ChangeAnimTimer(OnPlatform_ovrd));
            m_state = BossState.On_Platform;
        }

        /// <summary>
        /// Master-only trigger for the fly phase; it restores the sorting locally and then
        /// broadcasts, and the RPC restores it again on every client.
        /// </summary>
        [DoNotRename]
        void EvtOvrdToFlyAnim()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;
            GetComponent<BossDemonLord_sortingFront>().RecoverSortingEntity();
            photonView.RPC("OnEventOvrdToFlyAnim", RpcTarget.All);
        }

        [PunRPC]
        protected void OnEventOvrdToFlyAnim()
        {
            GetComponent<BossDemonLord_sortingFront>().RecoverSortingEntity();
            StartCoroutine(ChangeAnimTimer(fly_ovrd));
            m_state = BossState.Fly;
            monster.MaxEstimatespeed = monster.MaxEstimatespeed * 2;

            // The flying phase lasts 3 to 5 seconds before UpdateFly starts the next "discover"
            // transition.
            fly_timer = Random.Range(3f, 5f);

            monster.m_isCalculHardValue = false;

            // Random.Range(0, 2) returns 0 or 1, so half of the fly phases open with the
            // corner-dash pattern.
            if (Random.Range(0, 2) == 0)
                isAnother_fly = true;
            else
                isAnother_fly = false;
            ready_to_normal = false;

            // Both patterns get a corner target; only UpdateAnotherFly reads it.
            isToCorner = true;
            to_corner_p = corner_list[Random.Range(0, corner_list.Count)];
        }

        [DoNotRename]
        void EvtOvrdToWalkAnim()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;
            photonView.RPC("OnEventOvrdToWalkAnim", RpcTarget.All);
        }

        [PunRPC]
        protected void OnEventOvrdToWalkAnim()
        {
            StartCoroutine(ChangeAnimTimer(walk_ovrd));
            m_state = BossState.Walk;
            monster.ResetMaxEstimatespeed();

            walk_timer = Random.Range(8f, 13f);
            monster.m_isCalculHardValue = true;
        }

        /// <summary>
        /// Swaps in a copy of the given override controller, restarts "idle" at time 0 and rebinds,
        /// so the new clips apply at once.
        /// </summary>
        IEnumerator ChangeAnimTimer(AnimatorOverrideController anim_controller)
        {
            Debug.LogWarning(anim_controller.name);
            AnimatorOverrideController changed_ani = Object.Instantiate(anim_controller);
            monsterAnim.animator.runtimeAnimatorController = changed_ani;
            // MonsterAnim is disabled across two end-of-frame waits so it cannot drive the
            // animator while the new controller settles.
            monsterAnim.enabled = false;
            monsterAnim.animator.Play("idle", 0, 0f);
            monsterAnim.animator.Update(0f);
            monsterAnim.animator.Rebind();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            monsterAnim.enabled = true;
            // The extra second keeps m_isStateChanging set, and with it all phase AI paused, while
            // the new phase settles.
            yield return new WaitForSeconds(1f);
            m_isStateChanging = false;

        }

        public AnimatorOverrideController OnPlatform_ovrd;
        public AnimatorOverrideController fly_ovrd;
        public AnimatorOverrideController walk_ovrd;

        float join_demon_interval = 0f;
        float join_demon_timer = 0f;

        /// <summary>
        /// Platform phase: casts attack0 on a randomized timer and starts the "discover" transition
        /// when the monster layer holds exactly 4 children while the boss is idle.
        /// </summary>
        void UpdateOnPlatform()
        {
            if (m_isStateChanging)
            {
                // While "discover" plays, once it is past 55% of the clip, the boss is pushed left
                // at offset_x -8.
                if (!monsterAnim.isNotInState("discover"))
                {
                    if (monsterAnim.cur_stateInfo.normalizedTime > 0.55f)
                    {
                        monster.moveHandler.offset_x = -8f;
                    }
                }

                return;
            }

            platform_atk_timer -= Time.deltaTime;
            if (platform_atk_timer < 0f)
            {
                // The next attack comes after 80% to 120% of the interval; with a single hero (4
                // seconds) that is 3.2 to 4.8 seconds.
                platform_atk_timer = Random.Range(0.8f, 1.2f) * platform_atk_interval;
                monsterAnim.attack0();
            }
            if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount == 4 && !monsterAnim.isNotInState("idle"))
            {
                monsterAnim.animator.Play("discover", 0, 0f);
                m_isStateChanging = true;
            }
        }

        /// <summary>
        /// Master-side spawn of an add: faces the nearest hero, disables drops, halves hp and
        /// scales attack by 0.8. For example, attack 25 becomes (int)20.0 = 20.
        /// </summary>
        void SpawnDemon(GameObject demon_prefab, Vector3 pos)
        {
            GameObject temp_demon = PunGameLobbyCtrl.InstantiateMasterObject(demon_prefab.name, pos, Quaternion.identity, 0);
            temp_demon.transform.position = pos;
            Transform target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, temp_demon.transform);
            temp_demon.GetComponent<MonsterAI>().setAttackTarget(target);
            Monster monster = temp_demon.GetComponent<Monster>();
            monster.m_isDropThings = false;
            // With no hero found, target is null and the add faces left.
            if (target != null && target.position.x > pos.x)
                monster.changeDir(1);
            else
                monster.changeDir(-1);

            MonsterData md = temp_demon.GetComponent<MonsterData>();
            md.hp = md.hp / 2;
            md.attack = (int)(md.attack * 0.8f);
        }

        /// <summary>
        /// Spawns an add after a delay in seconds.
        /// </summary>
        IEnumerator SummonDemonDelay(Vector3 summon_pos, float delay, GameObject demon_prefab)
        {
            yield return new WaitForSeconds(delay);
            SpawnDemon(demon_prefab, summon_pos);
        }

        float platform_atk_interval = 0f;
        float platform_atk_timer = 0f;
        float phase_1_atk_damage_factor;

        /// <summary>
        /// Master-only: drops one explosion 0.03 units below a random hero. The damage is attack ×
        /// 1.2 truncated, so attack 50 deals 60.
        /// </summary>
        [DoNotRename]
        void EvtPhase1AtkCastExplosion()
        {
            if (PhotonNetwork.IsMasterClient && ddSystem.heros.Count > 0)
            {
                int rnd = Random.Range(0, ddSystem.heros.Count);
                Vector3 atk_p = ddSystem.heros[rnd].transform.position;
                atk_p.y -= 0.03f;
                monster.BornExplosion("demon_power_explode", atk_p, (int)(monster.propertiesInspector.attack * phase_1_atk_damage_factor));
            }
        }

        float fly_timer;
        float fly_bullet_interval;
        float fly_bullet_timer;
        float fly_bullet_height = 3.5f;
        float fly_charge_interval;
        float fly_charge_timer;
        public GameObject fly_bullet_prefab;
        float fly_bullet_damage_factor;
        float fly_speed;
        public Vector2 fly_limit_x;
        public Vector2 fly_limit_y;
        bool is_fly_to_p = false;
        Vector3 fly_to_p;
        bool is_fly_rest = false;
        float fly_rest_timer;
        bool is_fly_to_t = false;
        bool is_fly_away_t = false;
        List<Vector3> suit_bullet_pos_list;
        public bool isAnother_fly;
        bool ready_to_normal = false;
        bool isToCorner = false;
        List<Vector2> corner_list;
        Vector2 to_corner_p;

        bool fly_do_bullet;
        bool fly_do_charge;
        Vector2 fly_charge_dir;

        /// <summary>
        /// Roaming flight: picks a target, may call adds, steers through one movement sub-state at
        /// a time while idle, keeps within the fly limits, and fires bullet and charge attacks on
        /// their own timers.
        /// </summary>
        void UpdateFly()
        {
            if (m_isStateChanging)
            {
                return;
            }
            //计算最近的玩家
            if (null == atk_target)
            {
                atk_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
            }
            else
            {
                reset_target_timer -= Time.deltaTime;
                if (reset_target_timer < 0f)
                {
                    reset_target_timer = 1f;
                    atk_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
            }
            // Nothing happens in this phase while no hero is found in the hero layer.
            if (null == atk_target) return;
            //拉人加入的部分
            if (ddSystem.heros.Count > 1)
            {
                join_demon_timer -= Time.deltaTime;
                if (join_demon_timer < 0f)
                {
                    join_demon_timer = Random.Range(1.2f, 2f) * join_demon_interval;
                    int rnd = Random.Range(0, 100);
                    GameObject temp_go = null;
                    if (rnd < 20)
                    {
                        temp_go = demon_soldier;
                    }
                    else if (rnd < 40)
                    {
                        temp_go = demon_mage;
                    }
                    else if (rnd < 70)
                    {
                        temp_go = demon_imp;
                    }
                    else
                    {
                        temp_go = demon_dog;
                    }
                    SpawnDemon(temp_go, join_pos.position);
                }
            }
            // Full distance from MyMath.Distance, despite the name; it drives the approach and
            // retreat thresholds below.
            float distanceX = MyMath.Distance(transform.position, atk_target.position);
            // Steering runs only in the idle animation, so attacks play out without movement input
            // from here.
            if (!monsterAnim.isNotInState("idle"))
            {
                if (monster.getDir() * (atk_target.position.x - transform.position.x) < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }
                // Sub-states are checked in order (to point, rest, to target, away from target),
                // and only one of them runs per frame. With none set, the distance picks approach
                // (over 7.5 units, or more than 1.5 units of height difference) or retreat (under
                // 2 units).
                if (is_fly_to_p)
                {
                    // Reaching the point switches to a 1 to 2 second rest, but the move below
                    // still runs for this frame.
                    if (MyMath.Distance(transform.position, fly_to_p) < 0.5f)
                    {
                        is_fly_to_p = false;
                        is_fly_rest = true;
                        fly_rest_timer = Random.Range(1f, 2f);
                    }
                    Vector2 effect_p = (Vector2)MyAI.moveToTargetYPreferred(fly_to_p, transform.position, fly_speed * 1.5f, 1);
                    monster.moveHandler.offset_x = effect_p.x;
                    monster.moveHandler.offset_y = effect_p.y;
                }
                else if (is_fly_rest)
                {
                    fly_rest_timer -= Time.deltaTime;
                    if (fly_rest_timer < 0f)
                    {
                        // When a rest ends there is a 50% chance (rnd 0 to 4 of 0 to 9) to switch
                        // to the corner-dash pattern, which Update picks up on the next frame.
                        is_fly_rest = false;
                        int rnd = Random.Range(0, 10);
                        if (rnd < 5)
                        {
                            isAnother_fly = true;
                            ready_to_normal = false;

                            isToCorner = true;
                            to_corner_p = corner_list[Random.Range(0, corner_list.Count)];
                        }
                    }
                }
                else if (is_fly_to_t)
                {
                    Vector2 effect_p = (Vector2)MyAI.moveToTargetYPreferred(atk_target, transform, fly_speed, 3);
                    monster.moveHandler.offset_x = effect_p.x;
                    monster.moveHandler.offset_y = effect_p.y;
                    // The approach ends within 4 units and the retreat ends beyond 6.5 units, each
                    // followed by a 0.5 to 2 second rest. The gap between 4 and 6.5 keeps the boss
                    // from bouncing between the two states.
                    if (distanceX < 4f)
                    {
                        is_fly_to_t = false;
                        is_fly_to_p = false;
                        is_fly_away_t = false;
                        is_fly_rest = true;
                        fly_rest_timer = Random.Range(0.5f, 2f);
                    }
                }
                else if (is_fly_away_t)
                {
                    Vector2 effect_p = (Vector2)MyAI.moveAwayTarget(atk_target, transform, fly_speed * 2f);
                    monster.moveHandler.offset_x = effect_p.x;
                    monster.moveHandler.offset_y = effect_p.y;
                    if (distanceX > 6.5f)
                    {
                        is_fly_away_t = false;
                        is_fly_to_p = false;
                        is_fly_to_t = false;
                        is_fly_rest = true;
                        fly_rest_timer = Random.Range(0.5f, 2f);
                    }
                }
                else if (distanceX > 7.5f
                    || Mathf.Abs(m_boss_pos.y - atk_target.position.y) > 1.5f)
                {
                    is_fly_to_t = true;
                }
                else if (distanceX < 2f)
                {
                    is_fly_away_t = true;
                }

                // Past either x limit, the boss picks a point 4 to 10 units back inside, with y
                // jittered by ±1 and clamped to fly_limit_y. For example, at x below fly_limit_x.x
                // it heads to x + 4 to x + 10.
                if (!is_fly_to_p)
                {
                    if (m_boss_pos.x < fly_limit_x.x)
                    {
                        is_fly_to_p = true;
                        fly_to_p = transform.position;
                        fly_to_p.x += Random.Range(4f, 10f);
                        fly_to_p.y += Random.Range(-1f, 1f);
                        if (fly_to_p.y > fly_limit_y.y)
                        {
                            fly_to_p.y = fly_limit_y.y;
                        }
                        else if (fly_to_p.y < fly_limit_y.x)
                        {
                            fly_to_p.y = fly_limit_y.x;
                        }
                    }
                    else if (m_boss_pos.x > fly_limit_x.y)
                    {
                        is_fly_to_p = true;
                        fly_to_p = transform.position;
                        fly_to_p.x += Random.Range(-4f, -10f);
                        fly_to_p.y += Random.Range(-1f, 1f);
                        if (fly_to_p.y > fly_limit_y.y)
                        {
                            fly_to_p.y = fly_limit_y.y;
                        }
                        else if (fly_to_p.y < fly_limit_y.x)
                        {
                            fly_to_p.y = fly_limit_y.x;
                        }
                    }
                }

                // Outside the vertical limits, only the movement that would go further out is
                // cancelled, so the boss can still drift back.
                if (m_boss_pos.y < fly_limit_y.x)
                {
                    if (monster.moveHandler.offset_y < 0f)
                    {
                        monster.moveHandler.offset_y = 0f;
                    }
                }
                else if (m_boss_pos.y > fly_limit_y.y)
                {
                    if (monster.moveHandler.offset_y > 0f)
                    {
                        monster.moveHandler.offset_y = 0f;
                    }
                }
            }
            // During the attack1 dash, forward speed is zeroed when the boss reaches the left
            // limit while facing left, or comes within 1 unit of the right limit while facing
            // right. Other clients get the new speed by RPC.
            if (!monsterAnim.isNotInState("attack1") && monster.isDashFont)
            {
                if (m_boss_pos.x < fly_limit_x.x)
                {
                    if (monster.getDir() < 0)
                    {
                        monster.dashFront_speed = 0f;
                        photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                    }
                }
                else if (m_boss_pos.x > fly_limit_x.y - 1f)
                {
                    if (monster.getDir() > 0)
                    {
                        monster.dashFront_speed = 0f;
                        photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                    }
                }
            }

            fly_bullet_timer -= Time.deltaTime;
            // If a hero stands in front, 1 to 6 units away horizontally and less than 1.5
            // vertically, the boss uses attack0; otherwise it uses attack2. Both branches reset
            // the timer.
            if (fly_bullet_timer < 0f && !monsterAnim.isNotInState("idle"))
            {
                bool can_shoot_bullet = false;
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (ddSystem.heros[i] != null)
                    {
                        Vector3 temp_p = ddSystem.heros[i].transform.position;
                        float x_dis = temp_p.x - transform.position.x;
                        float y_dis = temp_p.y - transform.position.y;
                        float temp_xda = Mathf.Abs(x_dis);
                        float temp_yda = Mathf.Abs(y_dis);
                        if (x_dis * monster.getDir() > 0f
                            && temp_xda > 1f && temp_xda < 6f
                            && temp_yda < 1.5f)
                        {
                            can_shoot_bullet = true;
                            break;
                        }
                    }
                }
                if (can_shoot_bullet)
                {
                    fly_bullet_timer = Random.Range(0.8f, 1.2f) * fly_bullet_interval;
                    monsterAnim.attack0();
                }
                else
                {
                    fly_bullet_timer = Random.Range(0.8f, 1.2f) * fly_bullet_interval;
                    monsterAnim.attack2();
                }
            }

            fly_charge_timer -= Time.deltaTime;
            // The charge needs a hero in front more than 6 units away and less than 1 unit off
            // vertically. Without one the timer stays expired, and the check repeats on every idle
            // frame.
            if (fly_charge_timer < 0f && !monsterAnim.isNotInState("idle"))
            {
                bool can_charge_attack = false;
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (ddSystem.heros[i] != null)
                    {
                        Vector3 temp_p = ddSystem.heros[i].transform.position;
                        float x_dis = temp_p.x - transform.position.x;
                        float y_dis = temp_p.y - transform.position.y;
                        float temp_xda = Mathf.Abs(x_dis);
                        float temp_yda = Mathf.Abs(y_dis);
                        if (x_dis * monster.getDir() > 0f
                            && temp_xda > 6f && temp_yda < 1f)
                        {
                            can_charge_attack = true;
                            break;
                        }
                    }
                }
                if (can_charge_attack)
                {
                    fly_charge_timer = Random.Range(0.8f, 1.2f) * fly_charge_interval;
                    monsterAnim.attack1();
                }
            }

            // When the phase time runs out, the "discover" transition starts at the next idle
            // frame.
            fly_timer -= Time.deltaTime;
            if (fly_timer < 0f)
            {
                if (!monsterAnim.isNotInState("idle"))
                {
                    monsterAnim.animator.CrossFade("discover", 0.1f);
                    m_isStateChanging = true;
                }
            }

        }

        /// <summary>
        /// Master-only bullet aim. In roaming mode it aims at a hero in front, 2 to 7 units away,
        /// within a vertical band that widens with distance (at 5 units the limit is 1.2 + 0.5 =
        /// 1.7), jittered; with none, it aims at a point 2 to 9 units ahead.
        /// </summary>
        [DoNotRename]
        void EvtFlyBulletAtk()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;

            // The list is reused between calls and cleared each time, so old candidates never
            // carry over.
            if (suit_bullet_pos_list == null)
                suit_bullet_pos_list = new List<Vector3>();
            suit_bullet_pos_list.Clear();
            if (!isAnother_fly)
            {
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (ddSystem.heros[i] != null)
                    {
                        Vector3 temp_p = ddSystem.heros[i].transform.position;
                        float x_dis = temp_p.x - transform.position.x;
                        float y_dis = temp_p.y - transform.position.y;
                        float temp_xda = Mathf.Abs(x_dis);
                        float temp_yda = Mathf.Abs(y_dis);
                        if (monster.getDir() * x_dis > 0f
                            && temp_xda > 2f && temp_xda < 7f
                            && temp_yda < 1.2f + temp_xda * 0.1f)
                        {
                            temp_p.x += Random.Range(-2.5f, 2.5f);
                            temp_p.y += Random.Range(-0.6f, 0.6f);
                            suit_bullet_pos_list.Add(temp_p);
                        }
                    }
                }

                Vector3 bullet_p = Vector3.zero;
                if (suit_bullet_pos_list.Count > 0)
                {
                    bullet_p = suit_bullet_pos_list[Random.Range(0, suit_bullet_pos_list.Count)];
                }
                else
                {
                    bullet_p = transform.position;
                    bullet_p.x += Random.Range(2f, 9f) * monster.getDir();
                    bullet_p.y += Random.Range(-1f, 1f);
                }
                photonView.RPC("OnEventBornFlyBullet", RpcTarget.All, bullet_p);
            }
            else
            {
                // In corner-dash mode a random hero slot is aimed at; if that slot is null,
                // bullet_p stays at Vector3.zero.
                Vector3 bullet_p = Vector3.zero;
                int hero_netId = Random.Range(0, ddSystem.heros.Count);
                if (ddSystem.heros[hero_netId] != null)
                {
                    bullet_p = ddSystem.heros[hero_netId].transform.position;
                    bullet_p.x += Random.Range(-2.5f, 2.5f);
                    bullet_p.y += Random.Range(-0.5f, 0.5f);
                }
                photonView.RPC("OnEventBornFlyBullet", RpcTarget.All, bullet_p);
            }
        }

        /// <summary>
        /// Runs on every client: the bullet spawns 1.6 units in front of the boss, faces the aim
        /// point and flies at speed 10 from height 3.5. Damage is attack ×
        /// fly_bullet_damage_factor, truncated.
        /// </summary>
        [PunRPC]
        protected void OnEventBornFlyBullet(Vector3 t_pos)
        {
            GameObject temp_fb = Instantiate(fly_bullet_prefab);
            temp_fb.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            Vector3 temp_p = transform.position;
            temp_p.x += 1.6f * monster.getDir();
            temp_fb.transform.position = temp_p;
            Entity temp_e = temp_fb.GetComponent<Entity>();
            if (t_pos.x > temp_fb.transform.position.x)
                temp_e.changeDir(1);
            else
                temp_e.changeDir(-1);
            Anim_MagicCrystal_Bullet pb = temp_fb.GetComponent<Anim_MagicCrystal_Bullet>();
            pb.SendMessage("MsgSetupAttackPos", t_pos);
            pb.born_height = fly_bullet_height;
            pb.speed = 10f;
            DamageInfo di = temp_fb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            di.tag = "eDamage_collider";
            di.damage = (int)(monster.propertiesInspector.attack * fly_bullet_damage_factor);
        }

        /// <summary>
        /// Shares the cast path of EvtCastPlayerEvilExplosion.
        /// </summary>
        [DoNotRename]
        void EvtNearExplosion()
        {
            EvtCastPlayerEvilExplosion();
        }

        /// <summary>
        /// Master-only; it needs a current target and sends that target's position with a random
        /// seed.
        /// </summary>
        [DoNotRename]
        void EvtCastPlayerEvilExplosion()
        {
            if (atk_target == null) return;
            if (!PhotonNetwork.IsMasterClient)
                return;
            photonView.RPC("OnEventCastPlayerEvilExplosion", RpcTarget.All, atk_target.position, Random.Range(int.MinValue + 1, int.MaxValue - 1));
        }

        /// <summary>
        /// Every client seeds Unity's Random with the same value, so the random explosion pattern
        /// comes out the same everywhere.
        /// </summary>
        [PunRPC]
        protected void OnEventCastPlayerEvilExplosion(Vector3 atk_pos, int seed)
        {
            Random.InitState(seed);
            // Scans a grid of 21 × 7 = 147 cells (x from -2 to 18, y from -3.5 to 2.5). Each cell
            // gets a 50% roll and must lie within DistanceYHalf 7 of the target. Nightmare uses a
            // 66% roll and a reach of 8; other modes spawn nothing.
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Normal)
            {
                for (int i = -2; i < 19; i++)
                {
                    for (int j = -3; j < 4; j++)
                    {
                        if (Random.Range(0, 100) < 50)
                        {
                            Vector3 born_p = new Vector3(i, j - 0.5f, 0f);
                            if (MyMath.DistanceYHalf(atk_pos, born_p) < 7f)
                            {
                                BornDemonExplosion(born_p, monster.propertiesInspector.attack);
                            }
                        }
                    }
                }
            }
            else if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                for (int i = -2; i < 19; i++)
                {
                    for (int j = -3; j < 4; j++)
                    {
                        if (Random.Range(0, 100) < 66)
                        {
                            Vector3 born_p = new Vector3(i, j - 0.5f, 0f);
                            if (MyMath.DistanceYHalf(atk_pos, born_p) < 8f)
                            {
                                BornDemonExplosion(born_p, monster.propertiesInspector.attack);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a "demon_power_explode" effect from the effects manager, places it and sets its
        /// damage and tag.
        /// </summary>
        void BornDemonExplosion(Vector3 born_p, int damage)
        {
            GameObject temp_ex = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            temp_ex.transform.position = born_p;
            DamageInfo temp_di = temp_ex.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            temp_di.damage = damage;
            temp_di.tag = "eDamage_collider";
        }

        /// <summary>
        /// Corner-dash pattern: flies to a corner, fires attack0, then dashes at the target with
        /// attack1, and then hands control back to UpdateFly.
        /// </summary>
        void UpdateAnotherFly()
        {
            if (m_isStateChanging)
            {
                return;
            }
            //计算最近的玩家
            if (null == atk_target)
            {
                atk_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
            }
            else
            {
                reset_target_timer -= Time.deltaTime;
                if (reset_target_timer < 0f)
                {
                    reset_target_timer = 1f;
                    atk_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
            }
            if (null == atk_target) return;
            if (!monsterAnim.isNotInState("idle"))
            {
                if (monster.getDir() * (atk_target.position.x - transform.position.x) < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }

                // The boss moves at 2.5 times fly speed and has arrived within 0.2 units; arriving
                // queues one bullet attack.
                if (isToCorner)
                {
                    Vector2 effect_p = (Vector2)MyAI.moveToTargetYPreferred(to_corner_p, transform.position, fly_speed * 2.5f, 1);
                    monster.moveHandler.offset_x = effect_p.x;
                    monster.moveHandler.offset_y = effect_p.y;
                    if (MyMath.Distance(transform.position, to_corner_p) < 0.2f)
                    {
                        isToCorner = false;
                        fly_do_bullet = true;
                    }
                }
                if (fly_do_bullet)
                {
                    fly_do_bullet = false;
                    monsterAnim.attack0();
                }
                else if (fly_do_charge)
                {
                    fly_do_charge = false;
                    fly_charge_dir = atk_target.position - transform.position;
                    // Tripling the vertical part makes the dash climb or drop more steeply; for
                    // example, a target offset of (4, 1) gives a dash direction of (4, 3).
                    fly_charge_dir.y *= 3f;
                    monsterAnim.attack1();
                }

                // After the dash, the first idle frame clears isAnother_fly, and Update runs
                // UpdateFly from the next frame.
                if (ready_to_normal)
                {
                    isAnother_fly = false;
                    return;
                }
            }
            else
            {
                if (!monsterAnim.isNotInState("attack0"))
                {
                    fly_do_charge = true;
                }
                else if (!monsterAnim.isNotInState("attack1"))
                {
                    // While attack1 plays, the return to roaming is queued and a new corner is
                    // picked for the next run.
                    ready_to_normal = true;

                    to_corner_p = corner_list[Random.Range(0, corner_list.Count)];

                    // The dash speed of 20 and its direction are set on the master and pushed to
                    // the other clients by RPC.
                    if (monster.isDashFont)
                    {
                        monster.dash_dir = fly_charge_dir;
                        monster.dashFront_speed = 20f;
                        photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                        photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                    }
                }
            }
        }

        float walk_timer;
        float walk_bullet_interval;
        float walk_bullet_timer;
        float walk_charge_interval;
        float walk_charge_timer;
        float walk_bullet_damage_factor;
        public GameObject walk_bullet_prefab;
        bool is_walk_rest = false;
        float walk_rest_timer;
        bool is_walk_to_p = false;
        bool is_walk_to_t = false;
        bool is_walk_away_t = false;
        Vector2 walk_to_p;
        float walk_speed;
        float walk_beginAtk_timer;

        /// <summary>
        /// Ground phase: like UpdateFly, it keeps a target, calls adds and steers through rest,
        /// to-point, approach and retreat sub-states. Here the steering also runs in the move
        /// animation, and bullet, charge and phase-end checks accept idle or move.
        /// </summary>
        void UpdateWalk()
        {
            if (m_isStateChanging)
            {
                return;
            }
            //计算最近的玩家
            if (null == atk_target)
            {
                atk_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
            }
            else
            {
                reset_target_timer -= Time.deltaTime;
                if (reset_target_timer < 0f)
                {
                    reset_target_timer = 1f;
                    atk_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
            }
            if (null == atk_target) return;
            // Same add weights as in UpdateFly, but the next call comes after 1 to 2 times
            // join_demon_interval.
            if (ddSystem.heros.Count > 1)
            {
                join_demon_timer -= Time.deltaTime;
                if (join_demon_timer < 0f)
                {
                    join_demon_timer = Random.Range(1f, 2f) * join_demon_interval;
                    int rnd = Random.Range(0, 100);
                    GameObject temp_go = null;
                    if (rnd < 20)
                    {
                        temp_go = demon_soldier;
                    }
                    else if (rnd < 40)
                    {
                        temp_go = demon_mage;
                    }
                    else if (rnd < 70)
                    {
                        temp_go = demon_imp;
                    }
                    else
                    {
                        temp_go = demon_dog;
                    }
                    SpawnDemon(temp_go, join_pos.position);
                }
            }
            // These distances come from the cached m_boss_pos, while the attack checks below use
            // the live transform.
            float distance = MyMath.Distance(atk_target.position, m_boss_pos);
            float x_dis = atk_target.position.x - m_boss_pos.x;
            float y_dis = atk_target.position.y - m_boss_pos.y;
            float temp_xda = Mathf.Abs(x_dis);
            float temp_yda = Mathf.Abs(y_dis);

            // Starting an attack sets this timer to 0.2 seconds, and steering during "move" waits
            // for it to run out, so steering does not cut into an attack that is just starting.
            walk_beginAtk_timer -= Time.deltaTime;
            if (!monsterAnim.isNotInState("idle") || (!monsterAnim.isNotInState("move") && walk_beginAtk_timer < 0f))
            {
                if (x_dis * monster.getDir() < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }

                if (is_walk_rest)
                {
                    // The rest forces the idle animation; when it ends all flags are cleared, so
                    // the next frame chooses again from the distance.
                    monsterAnim.idle();
                    walk_rest_timer -= Time.deltaTime;
                    if (walk_rest_timer < 0f)
                    {
                        is_walk_rest = false;
                        is_walk_to_p = false;
                        is_walk_away_t = false;
                        is_walk_to_t = false;
                    }
                }
                else if (is_walk_to_p)
                {
                    // monsterAnim.move() must succeed before any movement is applied in the moving
                    // sub-states.
                    if (monsterAnim.move())
                    {
                        if (MyMath.Distance(transform.position, walk_to_p) < 0.5f)
                        {
                            is_walk_to_p = false;
                            is_walk_away_t = false;
                            is_walk_to_t = false;
                            is_walk_rest = true;
                            walk_rest_timer = Random.Range(0.5f, 1f);
                        }
                        Vector2 effect_p = (Vector2)MyAI.moveToTargetYPreferred(walk_to_p, transform.position, walk_speed * 1.3f, 1);
                        monster.moveHandler.offset_x = effect_p.x;
                        monster.moveHandler.offset_y = effect_p.y;
                    }
                }
                else if (is_walk_to_t)
                {
                    if (monsterAnim.move())
                    {
                        Vector2 effect_p = (Vector2)MyAI.moveToTargetYPreferred(atk_target, transform, walk_speed, 5);
                        monster.moveHandler.offset_x = effect_p.x;
                        monster.moveHandler.offset_y = effect_p.y;
                        // The walk approach ends within 3 units and the retreat beyond 6 units.
                        // With no sub-state active, the boss retreats under 2.5 units and
                        // approaches over 8 units, or when the target is more than 2.5 units off
                        // vertically or more than 7 units off horizontally.
                        if (distance < 3f)
                        {
                            is_walk_to_t = false;
                            is_walk_away_t = false;
                            is_walk_to_p = false;
                            is_walk_rest = true;
                            walk_rest_timer = Random.Range(0.5f, 1f);
                        }
                    }
                }
                else if (is_walk_away_t)
                {
                    if (monsterAnim.move())
                    {
                        Vector2 effect_p = (Vector2)MyAI.moveAwayTarget(atk_target, transform, walk_speed * 1.1f);
                        monster.moveHandler.offset_x = effect_p.x;
                        monster.moveHandler.offset_y = effect_p.y;
                        if (distance > 6f)
                        {
                            is_walk_away_t = false;
                            is_walk_to_p = false;
                            is_walk_to_t = false;
                            is_walk_rest = true;
                            walk_rest_timer = Random.Range(0.5f, 1f);
                        }
                    }
                }
                else if (distance < 2.5f)
                {
                    is_walk_away_t = true;
                }
                else if (distance > 8f
                    || temp_yda > 2.5f
                    || temp_xda > 7f)
                {
                    is_walk_to_t = true;
                }

                // Walking reuses the fly x and y limits. The return point is 4 to 10 units back
                // inside, at the target's height ±0.5, clamped to fly_limit_y.
                if (!is_walk_to_p)
                {
                    if (m_boss_pos.x < fly_limit_x.x)
                    {
                        is_walk_to_p = true;
                        walk_to_p = transform.position;
                        walk_to_p.x += Random.Range(4f, 10f);
                        walk_to_p.y = atk_target.position.y;
                        walk_to_p.y += Random.Range(-0.5f, 0.5f);
                        if (walk_to_p.y > fly_limit_y.y)
                        {
                            walk_to_p.y = fly_limit_y.y;
                        }
                        else if (walk_to_p.y < fly_limit_y.x)
                        {
                            walk_to_p.y = fly_limit_y.x;
                        }
                    }
                    else if (m_boss_pos.x > fly_limit_x.y)
                    {
                        is_walk_to_p = true;
                        walk_to_p = transform.position;
                        walk_to_p.x += Random.Range(-4f, -10f);
                        walk_to_p.y = atk_target.position.y;
                        walk_to_p.y += Random.Range(-0.5f, 0.5f);
                        if (walk_to_p.y > fly_limit_y.y)
                        {
                            walk_to_p.y = fly_limit_y.y;
                        }
                        else if (walk_to_p.y < fly_limit_y.x)
                        {
                            walk_to_p.y = fly_limit_y.x;
                        }
                    }
                }
            }
            // Bullets need a hero in front within 7 units horizontally and 2 vertically; otherwise
            // the timer stays expired and is checked again each frame.
            walk_bullet_timer -= Time.deltaTime;
            if (walk_bullet_timer < 0f)
            {
                if (!monsterAnim.isNotInState("idle") || !monsterAnim.isNotInState("move"))
                {
                    bool can_shoot_bullet = false;
                    for (int i = 0; i < ddSystem.heros.Count; i++)
                    {
                        if (ddSystem.heros[i] != null)
                        {
                            Vector3 temp_p = ddSystem.heros[i].transform.position;
                            float t_x_dis = temp_p.x - transform.position.x;
                            float t_y_dis = temp_p.y - transform.position.y;
                            float t_temp_xda = Mathf.Abs(t_x_dis);
                            float t_temp_yda = Mathf.Abs(t_y_dis);
                            if (t_x_dis * monster.getDir() > 0f
                            && t_temp_xda < 7f
                            && t_temp_yda < 2f)
                            {
                                can_shoot_bullet = true;
                                break;
                            }
                        }
                    }
                    if (can_shoot_bullet)
                    {
                        walk_bullet_timer = Random.Range(0.8f, 1.2f) * walk_bullet_interval;
                        monsterAnim.attack0();
                        walk_beginAtk_timer = 0.2f;
                    }
                }
            }
            // The boss may still turn toward the target during the first 25% of attack0, so a shot
            // started just before the target crosses over still faces it.
            if (!monsterAnim.isNotInState("attack0"))
            {
                if (monsterAnim.cur_stateInfo.normalizedTime < 0.25f)
                {
                    if (x_dis * monster.getDir() < 0f)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }

            walk_charge_timer -= Time.deltaTime;
            if (walk_charge_timer < 0f)
            {
                if (!monsterAnim.isNotInState("idle") || !monsterAnim.isNotInState("move"))
                {
                    bool can_charge_attack = false;
                    for (int i = 0; i < ddSystem.heros.Count; i++)
                    {
                        if (ddSystem.heros[i] != null)
                        {
                            Vector3 temp_p = ddSystem.heros[i].transform.position;
                            float t_x_dis = temp_p.x - transform.position.x;
                            float t_y_dis = temp_p.y - transform.position.y;
                            float t_temp_xda = Mathf.Abs(t_x_dis);
                            float t_temp_yda = Mathf.Abs(t_y_dis);
                            // The charge needs a hero in front more than 1 unit away horizontally
                            // and less than 1 unit off vertically.
                            if (t_x_dis * monster.getDir() > 0f
                            && t_temp_xda > 1f && t_temp_yda < 1f)
                            {
                                can_charge_attack = true;
                                break;
                            }
                        }
                    }
                    if (can_charge_attack)
                    {
                        walk_charge_timer = Random.Range(0.8f, 1.2f) * walk_charge_interval;
                        walk_beginAtk_timer = 0.2f;
                        monsterAnim.attack1();
                    }
                }
            }

            // When the walk time runs out, the next "discover" transition starts and hard-value
            // calculation is turned off.
            walk_timer -= Time.deltaTime;
            if (walk_timer < 0f)
            {
                if (!monsterAnim.isNotInState("idle") || !monsterAnim.isNotInState("move"))
                {
                    monsterAnim.animator.CrossFade("discover", 0.1f);
                    m_isStateChanging = true;
                    monster.m_isCalculHardValue = false;
                }
            }
        }

        /// <summary>
        /// Master-only: sends a randomly chosen hero's NetId and the boss's damage-object position
        /// to all clients.
        /// </summary>
        [DoNotRename]
        void EvtWalkCastBullet()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Hero temp_h = ddSystem.heros[Random.Range(0, ddSystem.heros.Count)];
                if (null != temp_h)
                {
                    int atk_id = ddSystem.heros[Random.Range(0, ddSystem.heros.Count)].NetId;
                    photonView.RPC("OnEventBornWalkbullet", RpcTarget.All, atk_id, m_damageInfo.transform.position);
                }
            }
        }

        /// <summary>
        /// Runs on every client: spawns the walking bullet at born_p facing the boss's direction
        /// and hands it the target NetId. Damage is attack × 0.9 truncated, so attack 50 deals 45.
        /// </summary>
        [PunRPC]
        protected void OnEventBornWalkbullet(int atk_id, Vector3 born_p)
        {
            GameObject temp_go = Instantiate(walk_bullet_prefab);
            temp_go.transform.position = born_p;
            temp_go.GetComponent<Entity>().changeDir(monster.getDir());
            temp_go.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            DamageInfo temp_dI = temp_go.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            temp_dI.tag = "eDamage_collider";
            temp_dI.damage = (int)(monster.propertiesInspector.attack * walk_bullet_damage_factor);
            temp_go.BroadcastMessage("MsgSetupAttackTarget", atk_id);
        }

        public Transform phase_3_pos;
        public Vector3 p2_body_pos;
        public Vector3 p2_lHand_pos;
        public Vector3 p2_rHand_pos;
        public GameObject p2_body;
        public GameObject p2_lHand;
        public GameObject p2_rHand;
        public GameObject p2_environment;

        /// <summary>
        /// Phase-three switch: knocks out every non-boss monster, pushing it away from the boss,
        /// makes living heroes attackable again, returns dead heroes to the origin with a summon
        /// effect, and restores input after 2.5 seconds.
        /// </summary>
        [DoNotRename]
        void EvtChangePhase3()
        {
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Transform temp_t = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                if (null != temp_t)
                {
                    Monster temp_m = temp_t.GetComponent<Monster>();
                    if (null != temp_m)
                    {
                        if (!temp_m.m_isBoss)
                        {
                            temp_m.IsAlive = false;
                            Vector3 dir = Vector3.zero;
                            // Each add is pushed on the side away from the boss: x -1 when the
                            // boss is to its right, otherwise +1.
                            if (transform.localPosition.x > temp_m.transform.localPosition.x)
                            {
                                dir.x = -1;
                            }
                            else
                            {
                                dir.x = 1;
                            }
                            temp_m.HardValueHandle(2, 0f, dir, 0.5f, 10, 0.8f);
                        }
                    }
                }
            }

            StartCoroutine(RecoverInputDelay());

            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (ddSystem.heros[i].IsAlive)
                {
                    ddSystem.heros[i].SetIsCanBeAttacked(true);
                }
            }

            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (!ddSystem.heros[i].IsAlive)
                {
                    ddSystem.heros[i].transform.position = new Vector3(0f, 0f, 0f);
                    ddSystem.effectsMgr.getEffectByName("summon_effect").transform.position = new Vector3(0f, -0.02f, 0f);
                }
            }
        }

        /// <summary>
        /// Gives input back after 2.5 seconds, to the game-over menu if the game has ended,
        /// otherwise to normal play.
        /// </summary>
        IEnumerator RecoverInputDelay()
        {
            yield return new WaitForSeconds(2.5f);
            if (GameSettingMgr.singleton.isGameOver)
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
            }
            else
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }
        }

        /// <summary>
        /// Master-only death handling: runs the base death, starts the move to the phase-three spot
        /// and freezes every non-boss monster's AI in idle.
        /// </summary>
        public override void BossDie()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;
            base.BossDie();

            StartCoroutine(BossDieDelay());
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Transform temp_t = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                if (null != temp_t)
                {
                    Monster temp_m = temp_t.GetComponent<Monster>();
                    if (null != temp_m)
                    {
                        if (!temp_m.m_isBoss)
                        {
                            temp_m.GetComponent<MonsterAI>().enabled = false;
                            temp_m.GetComponent<MonsterAnim>().idle();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One second after death, unless the game is over, the boss plays "discover" if it died
        /// walking and then moves to the phase-three position.
        /// </summary>
        IEnumerator BossDieDelay()
        {
            yield return new WaitForSeconds(1f);
            if (!GameSettingMgr.singleton.isGameOver)
            {
                if (m_state == BossState.Walk)
                {
                    monsterAnim.animator.CrossFade("discover", 0.1f);
                }
                StartCoroutine(BossToPhase3Pos());
            }
        }

        /// <summary>
        /// Moves the boss straight toward phase_3_pos at a fixed offset of 5, turning to face the
        /// way it goes, until it is within 0.1 units.
        /// </summary>
        IEnumerator BossToPhase3Pos()
        {
            yield return new WaitForSeconds(0.6f);
            while (true)
            {
                Vector3 to_dir = phase_3_pos.position - transform.position;
                to_dir.z = 0f;
                to_dir = to_dir.normalized * 5f;
                monster.moveHandler.offset_x = to_dir.x;
                monster.moveHandler.offset_y = to_dir.y;
                if (monster.getDir() * to_dir.x < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }
                if (MyMath.Distance(phase_3_pos.position, transform.position) < 0.1f)
                    break;
                yield return new WaitForEndOfFrame();
            }
            // After arriving the boss faces left, freezes again any adds that appeared during the
            // move, and then asks every client to move its heroes.
            monster.changeDir(-1);
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Transform temp_t = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                if (null != temp_t)
                {
                    Monster temp_m = temp_t.GetComponent<Monster>();
                    if (null != temp_m)
                    {
                        if (!temp_m.m_isBoss)
                        {
                            temp_m.GetComponent<MonsterAI>().enabled = false;
                            temp_m.GetComponent<MonsterAnim>().idle();
                        }
                    }
                }
            }
            Debug.Log("rpc hero to boss");
            photonView.RPC("OnEventHeroRunToP2", RpcTarget.All);
        }

        /// <summary>
        /// Runs on every client: blocks input and makes living heroes face right and unhittable.
        /// Each client then moves its own living hero, or reports at once for a dead one.
        /// </summary>
        [PunRPC]
        protected void OnEventHeroRunToP2()
        {
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (ddSystem.heros[i].IsAlive)
                {
                    ddSystem.heros[i].changeDir(1);
                    ddSystem.heros[i].SetIsCanBeAttacked(false);
                }
            }
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (ddSystem.heros[i].IsOwner)
                {
                    if (ddSystem.heros[i].IsAlive)
                    {
                        // Gathering point for living heroes: x between 9 and 11, y between -0.3
                        // and 0.5, with a fixed z of -2.5.
                        Vector3 temp_p = new Vector3(10f, 0f, -2.5f);
                        temp_p.x += Random.Range(-1f, 1f);
                        temp_p.y += Random.Range(-0.3f, 0.5f);
                        StartCoroutine(heroToP2pos(ddSystem.heros[i].NetId, temp_p));
                    }
                    else
                    {
                        photonView.RPC("RpcHeroMoveOverAndReadyToTalking", RpcTarget.MasterClient);
                    }
                }
            }
        }

        /// <summary>
        /// Walks one hero toward its spot at speed 4 and doubles the vertical part before
        /// normalizing, so the hero lines up in height sooner. It stops within 0.1 units or after 5
        /// seconds of movement, then reports to the master.
        /// </summary>
        IEnumerator heroToP2pos(int h_netId, Vector3 h_to_pos)
        {
            {
                Hero local_h = PhotonView.Find(h_netId).GetComponent<Hero>();
                HeroAnim local_h_anim = PhotonView.Find(h_netId).GetComponent<HeroAnim>();
                float timer = 0f;
                while (timer < 5f)
                {
                    local_h_anim.move();

                    if (local_h_anim.isMoving())
                    {
                        // Turns the hero whenever the target lies behind it.
                        if ((h_to_pos.x - local_h.transform.position.x) * local_h.getDir() < 0f)
                        {
                            local_h.moveHandler.needTurn = true;
                        }
                        Vector3 to_dir = h_to_pos - local_h.transform.position;
                        to_dir.y *= 2f;
                        to_dir.z = 0f;
                        to_dir = to_dir.normalized * 4f;
                        local_h.moveHandler.offset_x = to_dir.x;
                        local_h.moveHandler.offset_y = to_dir.y;
                    }

                    if (MyMath.Distance(h_to_pos, local_h.transform.position) < 0.1f)
                        break;

                    timer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                local_h_anim.idle();
                local_h.changeDir(1);
            }
            yield return new WaitForSeconds(0.5f);
            photonView.RPC("RpcHeroMoveOverAndReadyToTalking", RpcTarget.MasterClient);
        }

        /// <summary>
        /// Count of clients that have reported their hero in place; compared against player_num and
        /// saved with the state.
        /// </summary>
        int heroMoveOverAndReadyToTalkingNum = 0;

        /// <summary>
        /// Master-only: plays "discover" if the boss is flying, waits 0.5 seconds, then picks a
        /// random living hero and a random reply line and starts the talk on every client.
        /// </summary>
        IEnumerator RpcHeroMoveOverAndReadyToTalkingIEnumerator()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                if (m_state == BossState.Fly)
                {
                    monsterAnim.animator.CrossFade("discover", 0.1f);
                }
                yield return new WaitForSeconds(0.5f);
                List<Hero> temp_hero_list = new List<Hero>();
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (ddSystem.heros[i] != null && ddSystem.heros[i].IsAlive)
                    {
                        temp_hero_list.Add(ddSystem.heros[i]);
                    }
                }
                int rnd = Random.Range(0, temp_hero_list.Count);
                int temp_h_netId = temp_hero_list[rnd].NetId;
                rnd = Random.Range(0, player_dialog.Count);
                photonView.RPC("OnEventBeginP2Talking", RpcTarget.All, temp_h_netId, rnd);
            }
        }

        /// <summary>
        /// Each report increases the count; once it reaches the configured player count, the talk
        /// sequence starts.
        /// </summary>
        [PunRPC]
        protected void RpcHeroMoveOverAndReadyToTalking()
        {
            heroMoveOverAndReadyToTalkingNum++;
            if (heroMoveOverAndReadyToTalkingNum >= GameSettingMgr.singleton.player_num)
            {
                StartCoroutine(RpcHeroMoveOverAndReadyToTalkingIEnumerator());
            }
        }

        public List<DictionaryOfGameLanguageAndString> player_dialog;

        [PunRPC]
        protected void OnEventBeginP2Talking(int player_id, int player_dialog_index)
        {
            StartCoroutine(BeginP2Talking(player_id, player_dialog_index));
        }

        /// <summary>
        /// The chosen hero speaks for 2 seconds, then the boss shows each death line for 2 seconds,
        /// and half a second after the last line the death animation plays.
        /// </summary>
        IEnumerator BeginP2Talking(int player_id, int player_dialog_index)
        {
            yield return new WaitForSeconds(0.3f);
            Hero talk_hero = PhotonView.Find(player_id).GetComponent<Hero>();
            talk_hero.Talking(player_dialog[player_dialog_index][GameSettingMgr.singleton.language]);
            yield return new WaitForSeconds(2f);
            talk_hero.EndTalking();
            monsterAnim.Talking();
            while (!IsEndDeadDialog())
            {
                monster.Talking(NextDeadDialog());
                yield return new WaitForSeconds(2f);
            }
            monster.EndTalking();
            yield return new WaitForSeconds(0.5f);
            monsterAnim.die();
        }

        /// <summary>
        /// Places the three phase-two parts at their configured positions (Start parked them far
        /// away), restarts each "born" animation, turns on the phase-two environment and starts its
        /// AI.
        /// </summary>
        [DoNotRename]
        void EvtTurnToP2()
        {
            p2_body.transform.position = p2_body_pos;
            p2_lHand.transform.position = p2_lHand_pos;
            p2_rHand.transform.position = p2_rHand_pos;
            p2_body.GetComponent<Animator>().Play("born", 0, 0f);
            p2_lHand.GetComponent<Animator>().Play("born", 0, 0f);
            p2_rHand.GetComponent<Animator>().Play("born", 0, 0f);
            p2_environment.gameObject.SetActive(true);
            p2_body.GetComponent<AI_Boss_DemonLord_Final>().isBegin = true;
        }

        //--------------Ludeo存档相关----------------

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            // Each key must match the one read in RestoreState. The state is stored as its int
            // value, and Vector2 fields are widened to Vector3.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_isStart", m_isStart);
            saveDict.SetAttribute("m_isBossDIe", m_isBossDIe);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_isStateChanging", m_isStateChanging);
            saveDict.SetAttribute("reset_target_timer", reset_target_timer);
            saveDict.SetAttribute("m_currentStartDialogIndex", m_currentStartDialogIndex);
            saveDict.SetAttribute("m_currentDeadDialogIndex", m_currentDeadDialogIndex);
            saveDict.SetAttribute("join_demon_timer", join_demon_timer);
            saveDict.SetAttribute("platform_atk_timer", platform_atk_timer);
            saveDict.SetAttribute("fly_timer", fly_timer);
            saveDict.SetAttribute("fly_bullet_timer", fly_bullet_timer);
            saveDict.SetAttribute("fly_charge_timer", fly_charge_timer);
            saveDict.SetAttribute("is_fly_to_p", is_fly_to_p);
            saveDict.SetAttribute("fly_to_p", fly_to_p);
            saveDict.SetAttribute("is_fly_rest", is_fly_rest);
            saveDict.SetAttribute("fly_rest_timer", fly_rest_timer);
            saveDict.SetAttribute("is_fly_to_t", is_fly_to_t);
            saveDict.SetAttribute("is_fly_away_t", is_fly_away_t);
            saveDict.SetAttribute("isAnother_fly", isAnother_fly);
            saveDict.SetAttribute("ready_to_normal", ready_to_normal);
            saveDict.SetAttribute("isToCorner", isToCorner);
            saveDict.SetAttribute("to_corner_p", (Vector3)to_corner_p);
            saveDict.SetAttribute("fly_do_bullet", fly_do_bullet);
            saveDict.SetAttribute("fly_do_charge", fly_do_charge);
            saveDict.SetAttribute("fly_charge_dir", (Vector3)fly_charge_dir);
            saveDict.SetAttribute("walk_timer", walk_timer);
            saveDict.SetAttribute("walk_bullet_timer", walk_bullet_timer);
            saveDict.SetAttribute("walk_charge_timer", walk_charge_timer);
            saveDict.SetAttribute("is_walk_rest", is_walk_rest);
            saveDict.SetAttribute("walk_rest_timer", walk_rest_timer);
            saveDict.SetAttribute("is_walk_to_p", is_walk_to_p);
            saveDict.SetAttribute("is_walk_to_t", is_walk_to_t);
            saveDict.SetAttribute("is_walk_away_t", is_walk_away_t);
            saveDict.SetAttribute("walk_to_p", (Vector3)walk_to_p);
            saveDict.SetAttribute("walk_beginAtk_timer", walk_beginAtk_timer);
            saveDict.SetAttribute("heroMoveOverAndReadyToTalkingNum", heroMoveOverAndReadyToTalkingNum);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // Reads the same keys SetSaveState writes. The int is cast back to BossState, and the
            // stored Vector3 values are read into temporaries and narrowed back to Vector2, which
            // drops z.
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("m_isStart", out m_isStart);
            saveDict.TryGetAttribute("m_isBossDIe", out m_isBossDIe);
            int temp_state = 0;
            saveDict.TryGetAttribute("m_state", out temp_state);
            m_state = (BossState)temp_state;
            saveDict.TryGetAttribute("m_isStateChanging", out m_isStateChanging);
            saveDict.TryGetAttribute("reset_target_timer", out reset_target_timer);
            saveDict.TryGetAttribute("m_currentStartDialogIndex", out m_currentStartDialogIndex);
            saveDict.TryGetAttribute("m_currentDeadDialogIndex", out m_currentDeadDialogIndex);

            saveDict.TryGetAttribute("join_demon_timer", out join_demon_timer);
            saveDict.TryGetAttribute("platform_atk_timer", out platform_atk_timer);
            saveDict.TryGetAttribute("fly_timer", out fly_timer);
            saveDict.TryGetAttribute("fly_bullet_timer", out fly_bullet_timer);
            saveDict.TryGetAttribute("fly_charge_timer", out fly_charge_timer);
            saveDict.TryGetAttribute("is_fly_to_p", out is_fly_to_p);
            saveDict.TryGetAttribute("fly_to_p", ref fly_to_p);
            saveDict.TryGetAttribute("is_fly_rest", out is_fly_rest);
            saveDict.TryGetAttribute("fly_rest_timer", out fly_rest_timer);
            saveDict.TryGetAttribute("is_fly_to_t", out is_fly_to_t);
            saveDict.TryGetAttribute("is_fly_away_t", out is_fly_away_t);
            saveDict.TryGetAttribute("isAnother_fly", out isAnother_fly);
            saveDict.TryGetAttribute("ready_to_normal", out ready_to_normal);
            saveDict.TryGetAttribute("isToCorner", out isToCorner);
            Vector3 temp_corner_p = default(Vector3);
            saveDict.TryGetAttribute("to_corner_p", ref temp_corner_p);
            to_corner_p = temp_corner_p;
            saveDict.TryGetAttribute("fly_do_bullet", out fly_do_bullet);
            saveDict.TryGetAttribute("fly_do_charge", out fly_do_charge);
            Vector3 temp_charge_dir = default(Vector3);
            saveDict.TryGetAttribute("fly_charge_dir", ref temp_charge_dir);
            fly_charge_dir = temp_charge_dir;
            saveDict.TryGetAttribute("walk_timer", out walk_timer);
            saveDict.TryGetAttribute("walk_bullet_timer", out walk_bullet_timer);
            saveDict.TryGetAttribute("walk_charge_timer", out walk_charge_timer);
            saveDict.TryGetAttribute("is_walk_rest", out is_walk_rest);
            saveDict.TryGetAttribute("walk_rest_timer", out walk_rest_timer);
            saveDict.TryGetAttribute("is_walk_to_p", out is_walk_to_p);
            saveDict.TryGetAttribute("is_walk_to_t", out is_walk_to_t);
            saveDict.TryGetAttribute("is_walk_away_t", out is_walk_away_t);
            Vector3 temp_walk_to_p = default(Vector3);
            saveDict.TryGetAttribute("walk_to_p", ref temp_walk_to_p);
            walk_to_p = temp_walk_to_p;
            saveDict.TryGetAttribute("walk_beginAtk_timer", out walk_beginAtk_timer);
            saveDict.TryGetAttribute("heroMoveOverAndReadyToTalkingNum", out heroMoveOverAndReadyToTalkingNum);
        }
    }
}
