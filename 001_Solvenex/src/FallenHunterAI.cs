/*
 * Drives an enemy fighter on the Photon master client. Each frame Update keeps or picks a target
 * from the stage's hero layer and measures the offset to it. It then runs Move while the hunter is
 * not attacking, and runs Attack every frame. Move is a state machine keyed by m_moveType: a
 * begin* method sets the state and its timer, the matching Update* method adds offsets to
 * fallenHunter.moveHandler and sets the state back to None, and Move then rolls a new state.
 * Attack runs three randomized cooldowns (normal, skill, special) that arm flags, and special
 * attacks can switch movement into defense or follow-up states. Init must run once before StartAI
 * unlocks the AI, and SetSaveState and RestoreState persist the scalar state under matching keys.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Relies on sibling HeroAnim and FallenHunter components on the same GameObject, fetched in
    /// Start and lazily again in StartAI and StopAI.
    /// </summary>
    public class FallenHunterAI : MonoBehaviourPun, ND.IStateSaveable
    {
        protected HeroAnim     anim;
        protected FallenHunter fallenHunter;
        /// <summary>
        /// Gate checked by Update: nothing past setup and the Init check runs until StartAI sets
        /// it. StopAI and Die clear it.
        /// </summary>
        protected bool         m_isStartAI = false;
        /// <summary>
        /// Found by the GameObject name "system". Its stageCtrl supplies the current stage and its
        /// layers, the camera bounds and the level that Init scales rates by.
        /// </summary>
        protected DDSystem     ddSystem;
        protected GameStage    stage;

        #region  parameters
        /// <summary>
        /// Refreshed from the current stage on every Update. hero_layer is searched for targets and
        /// counted in Move, while monster_layer is counted by the staff and two-handed special
        /// attacks.
        /// </summary>
        protected Transform monster_layer;
        protected Transform hero_layer;

        /// <summary>
        /// attack_size comes from the first AttackInfoList entry and gates normal attacks: x is the
        /// reach and y the full height band, halved in the check. dashAttack_size comes from a key
        /// containing "dashAttack", and only its x is used.
        /// </summary>
        protected Vector2 attack_size;
        protected Vector2 dashAttack_size;

        /// <summary>
        /// Set once by Init so the weapon setup, the doubling of HP and attack, and the StartAI
        /// call are not repeated.
        /// </summary>
        protected bool isInit       = false;
        protected bool isMeelWeapon = true;
        /// <summary>
        /// Latched the first time fallenHunter is seen dead, so Die runs once; on later frames
        /// Update returns at this check.
        /// </summary>
        protected bool isHadDead    = false;

        /// <summary>
        /// Seconds between target re-evaluations. reset_target_timer counts down from this value in
        /// Update.
        /// </summary>
        [SerializeField, Tooltip("重选target的时间")]
        protected float reset_target_time = 1f;
        protected Transform attack_target;
        protected Creature  attack_target_creature;
        protected float     reset_target_timer;

        /// <summary>
        /// Start at int.MaxValue so any range check made before the first measurement reads as far
        /// away. Update rewrites all five on every frame that has a target, and diff_x is target x
        /// minus own x, so a positive value means the target has the larger x.
        /// </summary>
        protected float dist_2_target = int.MaxValue; // 与target的距离
        protected float diff_y        = int.MaxValue;
        protected float diff_y_abs    = int.MaxValue;
        protected float diff_x        = int.MaxValue;
        protected float diff_x_abs    = int.MaxValue;

        //行动参数
        protected enum MonsterMoveType
        {
            /// <summary>
            /// None means no movement state is active; Move picks a new state in the same call that
            /// sees it.
            /// </summary>
            None = 0,
            Rest, //休息
            BlockMove,
            MoveToTargetYPrefered,      //向目标位移 y较近
            MoveAwayTargetXAwayYNear,   //远离目标 在x方向远离 y较近
            MoveAwayForTarget,          //在目标周围四处瞎逛
            MoveToTargetThreeWay,       //面向一路进攻
            MoveAroundForTargetOneSideAnotherWay, //以一个方向位移
            RunToTargetYPrefered, //奔向目标 y向较近
            MoveInDefense,        // 防守
            MoveInTHWSpAction,    // 一路攻击时的特殊动作

            MoveAwayTargetYAwayXNear,   //远离目标 在x方向远离 y较近
        }
        /// <summary>
        /// Current movement state. Each begin* method returns early if this is already its own
        /// state, so repeated calls do not restart a running state's timer or parameters.
        /// </summary>
        protected MonsterMoveType m_moveType;
        #endregion

        #region trod_params 行动参数
        // 休息
        float rest_timer;
        // 向目标位移 y较近
        float moveToTargetYPrefered_timer;
        /// <summary>
        /// Passed to MyAI.moveToTargetYPreferred. UpdateMoveInTHWSpAction also reads this field, so
        /// it uses whatever value beginMoveToTargetYPrefered last stored, which is 0 before the
        /// first call.
        /// </summary>
        int   moveToTargetYPrefered_camber;
        float moveToTargetYPrefered_stopDist;
        // 阻挡行动
        float   blockMove_timer;
        /// <summary>
        /// Cached step, already scaled to MoveSpeed. It is recomputed only when
        /// blockMove_moveDiffTimer drops below zero, at most every 0.5 s, and reused between those
        /// updates.
        /// </summary>
        Vector2 blockMove_moveDiff;
        /// <summary>
        /// The side of the hunter the target was on when block movement began. It stays fixed for
        /// the rest of that state.
        /// </summary>
        DIR     blockMove_target_dir_in_y;
        DIR     blockMove_target_dir_in_x;
        float   blockMove_moveDiffTimer;
        // 远离目标 x较近
        float MoveAwayTargetXAwayYNear_timer;
        // 远离目标 y较近
        float MoveAwayTargetYAwayXNear_timer;
        float MoveAwayTargetYAwayXNear_x_offset;
        // 远离目标 在目标的一定范围内
        float   moveAway_timer;
        /// <summary>
        /// World point chosen once in beginMoveAwayForTarget. UpdateMoveAwayForTarget walks
        /// straight toward it even if the target moves.
        /// </summary>
        Vector3 moveAway_to_pos;
        // MoveToTargetThreeWay
        float         moveToTargetThreeWay_timer;
        /// <summary>
        /// Waypoints from MyAI.moveToTargetThreeWay, used front first. The list is cleared and
        /// refilled for each run rather than reallocated.
        /// </summary>
        List<Vector3> moveToTargetThreeWay_path;
        /// <summary>
        /// Abort distance: the walk ends when the final waypoint lies farther than this from the
        /// target's current position.
        /// </summary>
        float         moveToTargetThreeWay_EndPoint2Target_MaxDist;

        //以一个方向位移
        float   MoveAroundForTargetOneSideAnotherWay_timer;
        Vector3 MoveAroundForTargetOneSideAnotherWay_toPos;

        //奔向目标 y向较近
        float runToTargetYPrefered_timer;
        int   runToTargetYPrefered_camber;
        /// <summary>
        /// Countdown to the next smoke puff while running, reloaded with a random 0.15–0.3 s.
        /// </summary>
        float runToTargetYPrefered_smokeTimer;
        /// <summary>
        /// Multiplies MoveSpeed while running. Move passes 1.3, so a melee hunter with MoveSpeed 4
        /// runs at 5.2.
        /// </summary>
        float runToTargetYPrefered_runSpeedFactor;

        // 防御中的行动
        float moveInDefense_timer;
        /// <summary>
        /// When false, the defense state holds position. It becomes true once the hunter has to
        /// turn toward the target.
        /// </summary>
        bool  moveInDefense_isCanMove;

        // 进行一路时的动作时的行动
        protected float moveInTHWSpAction_timer;

        #endregion

        # region 战斗逻辑参数
        // 普攻时间间隔
        protected bool doAttack    = false;
        /// <summary>
        /// Base seconds between normal attacks. Init replaces it with 2 - level * 0.2; for example
        /// level 3 gives 1.4, which becomes 1.26 for single-handed melee and 1.19 for staff.
        /// </summary>
        protected float attack_rate = 1.7f;
        protected float attack_timer;
        // 连击概率
        protected int comboRate = 50;
        // 最大连击次数
        protected int max_comboTime = 3;
        // 连击次数
        protected int comboTime = 0;

        //怒气技能时间间隔
        protected bool doSkill         = false;
        /// <summary>
        /// Base skill cooldown. Init overwrites it from the skill's MaxChargeValue, or with 10 when
        /// the skill is missing or uses another charge type.
        /// </summary>
        protected float skill_rate      = 4f;
        protected float skill_timer;
        /// <summary>
        /// Set to 0.5 after a skill fires, and IsCanMove is false while it is positive. It counts
        /// down on every Attack call and may go negative.
        /// </summary>
        protected float doSkillPrepared_Timer;

        //特殊攻击时间间隔
        protected bool doSpAttack     = false;
        /// <summary>
        /// Base special-attack cooldown. Init sets it to 5 for single-handed melee and staff and to
        /// 3 for two-handed melee.
        /// </summary>
        protected float spAttack_rate  = 0.5f;
        protected float spAttack_timer;
        /// <summary>
        /// Lockout after a special attack. While it is above zero, Attack returns before any
        /// attack, skill or special is tried, and IsCanMove is false. The special attacks set it to
        /// 0.1, 0.5 or 1.45 s.
        /// </summary>
        protected float doSpAttackPreparedTimer;

        #endregion

        #region Aijo
        /// <summary>
        /// Registers this component as a state saveable only when the manager instance exists; the
        /// null-conditional call skips registration otherwise. OnDisable removes it the same way.
        /// </summary>
        private void OnEnable() {
            ND.LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable() {
            ND.LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        /// <summary>
        /// Looks up the sibling components and the scene objects named "system" and "stage". Init
        /// and StopAI read the stage through ddSystem rather than through this stage field.
        /// </summary>
        public virtual void Start() {
            anim          = GetComponent<HeroAnim>();
            fallenHunter  = GetComponent<FallenHunter>();
            ddSystem      = GameObject.Find("system").GetComponent<DDSystem>();
            stage         = GameObject.Find("stage").GetComponent<GameStage>();
        }


        /// <summary>
        /// One-time setup that Update calls once the weapon and armor exist. It sets the melee flag
        /// and combo cap by weapon, reads the attack boxes, derives cooldowns from the stage level,
        /// doubles max HP and attack, refills HP, and sets MoveSpeed. For a Time- or Battle-charged
        /// skill, skill_rate becomes MaxChargeValue * (1.2 - level * 0.1); for example 10 at level
        /// 2 gives 10. Categories missing from the first switch keep the current melee flag and
        /// combo cap.
        /// </summary>
        protected virtual void Init() {
            isInit = true;
            // 近战设定
            switch (fallenHunter.Weapon.category) {
                case Equipment.EquipCategory.Bow:
                    isMeelWeapon   = false;
                    max_comboTime = 3;
                    break;
                case Equipment.EquipCategory.Dual_Sword:
                    isMeelWeapon   = true;
                    max_comboTime = 4;
                    break;
                case Equipment.EquipCategory.GUN:
                    isMeelWeapon   = true;
                    max_comboTime = 3;
                    break;
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                    isMeelWeapon   = true;
                    spAttack_rate = 5f;
                    max_comboTime = 4;
                    break;
                case Equipment.EquipCategory.SPEAR:
                    isMeelWeapon   = true;
                    max_comboTime = 3;
                    break;
                case Equipment.EquipCategory.STAFF:
                    isMeelWeapon   = false;
                    spAttack_rate = 5f;
                    max_comboTime = 3;
                    break;
                case Equipment.EquipCategory.TWO_HANDED_MELEE:
                    isMeelWeapon   = true;
                    max_comboTime = 4;
                    break;
            }
            // 取得dash距离
            int id = 0;
            // Only the first key in the dictionary's enumeration order sets attack_size. Every key
            // containing "dashAttack" overwrites dashAttack_size, so the last match wins. With no
            // such key dashAttack_size stays zero, and the dash check in Attack, which needs
            // dist_2_target below 0, cannot pass.
            foreach (string item in fallenHunter.AttackInfoList.Keys) {
                if (id == 0) {
                    attack_size = fallenHunter.AttackInfoList[item].damage_size;
                }

                if (item.Contains("dashAttack")) {
                    dashAttack_size = fallenHunter.AttackInfoList[item].damage_size;
                }
                id++;
            }
            // 根据不同的武器类型设置不同的攻击、技能间隔时间
            attack_rate = (2f - (int)ddSystem.stageCtrl.level * 0.2f);
            switch (fallenHunter.Weapon.category) {
                case Equipment.EquipCategory.Dual_Sword:
                    break;
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                    attack_rate *= 0.9f;
                    spAttack_rate = 5f;
                    break;
                case Equipment.EquipCategory.STAFF:
                    attack_rate *= 0.85f;
                    spAttack_rate = 5f;
                    // On top of attack_rate * 0.85 and spAttack_rate 5, staff adds 20 to
                    // CD_Reduction, and only once because Init is guarded by isInit.
                    fallenHunter.CD_Reduction           += 20;
                    break;
                case Equipment.EquipCategory.TWO_HANDED_MELEE:
                    spAttack_rate = 3f;
                    break;
                case Equipment.EquipCategory.LIGHT:
                    break;
                case Equipment.EquipCategory.NORMAL:
                    break;
                case Equipment.EquipCategory.HEAVY:
                    break;
                case Equipment.EquipCategory.GUN:
                    break;
                case Equipment.EquipCategory.SPEAR:
                    break;
                case Equipment.EquipCategory.Bow:
                    break;
            }

            // Max HP and attack are each doubled once, and current HP is set to the new maximum so
            // the hunter starts at full health.
            fallenHunter.propertiesInspector.maxHp *= 2;
            fallenHunter.propertiesInspector.CurrentHp = fallenHunter.propertiesInspector.maxHp;
            fallenHunter.propertiesInspector.attack    *= 2;
            // 设定移动速度
            if (isMeelWeapon)
                fallenHunter.MoveSpeed = 4;
            else
                fallenHunter.MoveSpeed = 3;

            // 设定怒气技能使用间隔
            if (     fallenHunter.Skill != null && (fallenHunter.Skill.chargeType == ActionInfo.ChargeType.Time
                  || fallenHunter.Skill.chargeType == ActionInfo.ChargeType.Battle))
                skill_rate = fallenHunter.Skill.MaxChargeValue * (1.2f - (int)ddSystem.stageCtrl.level * 0.1f);
            else
                skill_rate = 10;

            // Called last, after every rate and the move speed have been set, so the AI starts
            // with its final values.
            StartAI();
        }

        /// <summary>
        /// Runs only on the Photon master client and only while the hunter's photonView is active.
        /// Death is latched first, Init waits for a current stage plus weapon and armor, and
        /// nothing more runs until StartAI has set m_isStartAI. After that it drops an inactive or
        /// dead target, refreshes the layers, re-picks the target on a timer, measures the offset
        /// to it, moves only when not attacking, and always calls Attack.
        /// </summary>
        public virtual void Update() {
            //非master控制输入端 直接返回
            if (!PhotonNetwork.IsMasterClient) {
                return;
            }

            if (!fallenHunter.photonView.isActived) {
                return;
            }

            if (isHadDead)
                return;

            // Die runs once here. On later frames Update returns at the isHadDead check above.
            if (!fallenHunter.IsAlive) {
                isHadDead = true;
                Die();
            }

            if (null == ddSystem.stageCtrl.cur_stage)
                return;

            if (
                !this.isInit &&
                 fallenHunter.Armor  != null &&
                 fallenHunter.Weapon != null
            ) {
                Init();
            }
            if (!this.m_isStartAI)
                return;

            //----------------------------------update, 当前人AI----------------------------------

            //清楚重复挂载trap bug
            if (null != attack_target && !attack_target.gameObject.activeInHierarchy)
                attack_target = null;

            // A dead target is dropped and reset_target_timer is set to 0. The next frame then
            // calls ResetTarget, which picks the nearest hero because attack_target is now null.
            if (attack_target_creature != null && !attack_target_creature.IsAlive) {
                attack_target            = null;
                attack_target_creature   = null;
                reset_target_timer = 0;
                return;
            }

            monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer.transform;
            hero_layer    = ddSystem.stageCtrl.cur_stage.hero_layer.transform;
            // 设置标靶
            reset_target_timer -= Time.deltaTime;
            // With reset_target_time at 1, the target is re-evaluated about once per second.
            // attack_target_creature is refreshed only here, from whichever transform ResetTarget
            // chose.
            if (reset_target_timer <= 0) {
                reset_target_timer   = reset_target_time;
                ResetTarget();
                if (null != attack_target) {
                    attack_target_creature = attack_target.GetComponent<Creature>();
                }
            }

            if (null == attack_target) {
                return;
            }

            if (null != attack_target) {
                diff_y      = attack_target.transform.position.y - transform.position.y;
                diff_y_abs  = Mathf.Abs(diff_y);
                diff_x      = attack_target.transform.position.x - transform.position.x;
                diff_x_abs  = Mathf.Abs(diff_x);
            }
            // World-space distance, used by the range checks in Move and the special attacks. The
            // diff values above feed the attack box and the facing checks.
            dist_2_target = MyMath.Distance(attack_target.position, transform.position);

            // Movement is skipped during an attack, so movement-state timers do not tick then.
            // Attack still runs every frame.
            if (!anim.isAttacking()) {
                Move();
            }

            Attack();
        }
        #endregion

        #region Core

        #region 开启和关闭AI
        /// <summary>
        /// Enables the component, sets the run flag, and fetches fallenHunter and ddSystem if Start
        /// has not yet set them. It then resets moveHandler, re-enables the body collider and
        /// parents the hunter under the current stage's monster layer.
        /// </summary>
        public virtual void StartAI() {
            enabled = true;
            m_isStartAI = true;

            if (fallenHunter == null) {
                fallenHunter = GetComponent<FallenHunter>();
            }
            if (ddSystem == null) {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            fallenHunter.moveHandler.reset();
            fallenHunter.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            fallenHunter.BodyCollider.enabled = true;
            StartCoroutine(DelaySetToMonsterLayer());
        }

        /// <summary>
        /// Repeats the reparenting under the monster layer after 2 s, using the stage that is
        /// current at that moment.
        /// </summary>
        private IEnumerator DelaySetToMonsterLayer() {
            yield return new WaitForSeconds(2f);
            fallenHunter.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
        }

        /// <summary>
        /// Clears the run flag, disables the body collider, plays idle and moves the object under
        /// temp_objs_layer. The component stays enabled, so Update keeps running its early checks.
        /// </summary>
        public virtual void StopAI() {
            m_isStartAI = false;

            if (fallenHunter == null) {
                fallenHunter = GetComponent<FallenHunter>();
            }
            if (ddSystem == null) {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (anim == null) {
                anim = GetComponent<HeroAnim>();
            }

            fallenHunter.BodyCollider.enabled = false;
            anim.idle();
            transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
        }
        #endregion

        #region  目标的设置
        /// <summary>
        /// Disables the collider, reparents the object and stops the AI. StopAI repeats the
        /// collider and parent steps and also plays idle.
        /// </summary>
        private void Die()
        {
            fallenHunter.BodyCollider.enabled = false;
            
            transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            m_isStartAI       = false;
            StopAI();
        }

        /// <summary>
        /// 寻找下一个目标
        /// </summary>
        public virtual void ResetTarget() {
            // 如果当前为空 直接找个目标
            if (null == attack_target) {
                // With no target, takes the nearest transform under hero_layer from MyAI with the
                // argument 9. Otherwise it may switch to a transform from
                // MyAI.getRandomTransformDiscovered with 5, and keeps the current target when that
                // returns null.
                attack_target =  MyAI.getNearestTransform(hero_layer, transform,9);
                return;
            }
            // 查看自己的攻击范围内是否存在其他目标
            Transform near_target = MyAI.getRandomTransformDiscovered(hero_layer, transform, 5);
            if (near_target != null)
                attack_target = near_target;

            return;
        }
        #endregion

        #region 与目标的通用行动

        /// <summary>
        /// 移动逻辑
        /// 通过以当前的目标为参考 选择行动的方式
        /// </summary>
        public virtual void Move() {
            // Runs the active state's update. Rest, MoveInDefense and MoveInTHWSpAction run
            // whatever IsCanMove says; the other states run only when IsCanMove is true, so their
            // timers pause while animation or a lockout holds the hunter. A state that ends sets
            // None, and the block below picks the next state in the same call.
            if (m_moveType == MonsterMoveType.Rest) {
                UpdateRest();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.MoveToTargetYPrefered) {
                UpdateMoveToTargetYPrefered();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.BlockMove) {
                UpdateBlockMove();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.MoveAwayTargetXAwayYNear) {
                UpdateMoveAwayTargetXAwayYNear();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.MoveAwayForTarget) {
                UpdateMoveAwayForTarget();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.MoveToTargetThreeWay) {
                UpdateMoveToTargetThreeWay();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay) {
                UpdateMoveAroundForTargetOneSideAnotherWay();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.RunToTargetYPrefered) {
                UpdateRunToTargetYPrefered();
            }
            else if (IsCanMove() && m_moveType == MonsterMoveType.MoveAwayTargetYAwayXNear) {
                UpdateMoveAwayTargetYAwayXNear();
            }
            else if (m_moveType == MonsterMoveType.MoveInDefense) {
                UpdateMoveInDefense();
            }
            else if (m_moveType == MonsterMoveType.MoveInTHWSpAction) {
                UpdateMoveInTHWSpAction();
            }

            if (m_moveType == MonsterMoveType.None) {
                // rate runs from 0 to 99. After the crowd check, 0–14 (15%) rests for 0.5–1 s,
                // 15–79 (65%) chooses by distance, and 80–99 (20%) starts the three-way approach
                // with 3 s and a 2.5 end distance.
                int rate = Random.Range(0, 100);
                // 统计周围3m内的敌方数量 不少于2时四处逛荡
                if (AroundEnemyNum(hero_layer, 3) >= 2) {
                    Debug.Log("away ");
                    // 重选标靶
                    GetNearestTarget();
                    
                    // 看一下 对方是否出了屏幕
                    float diff_in_min_x = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_min_x;
                    float diff_in_max_x = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_max_x;
                    float diff_in_x     = transform.position.x - attack_target.transform.position.x;

                    // diff_in_min_x < 0 means the hunter is left of camera_min_x, and diff_in_x <
                    // 0 means the target's x is larger. That pair, or the mirror case past
                    // camera_max_x with the target's x smaller, picks the point with
                    // getAroundForTargetAnotherSide instead of getAroundForTargetOneSide.
                    if (diff_in_min_x < 0 && diff_in_x < 0) {
                        beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), true);
                    }
                    else if (diff_in_max_x > 0 && diff_in_x > 0) {
                        beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), true);
                    }
                    else {
                        beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f),false);
                    }
                }
                else if (rate < 15) {
                    beginRest(Random.Range(0.5f, 1));
                }
                else if (rate < 80) {
                    // Below 0.5 the hunter backs off along x for 0.5–2 s. Below 3.5, melee closes
                    // in (3 s, camber 5, stop at 1.3) only while a normal attack is armed and
                    // otherwise backs off. Beyond 3.5, melee runs in at 1.3x speed for 3 s, while
                    // ranged circles toward a point 4.5–7 away.
                    if (dist_2_target < 0.5f) {
                        if (rate < 5) {
                            beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(3f, 5f), Random.Range(0f, 0.15f), false);
                        }
                        else {
                            beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 2f));
                        }
                    }
                    else if (dist_2_target < 3.5f) {
                        if (isMeelWeapon) {
                            if (doAttack) {
                                beginMoveToTargetYPrefered(3, 5, 1.3f);
                            }
                            else {
                                beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 1f));
                            }
                        }
                        else {
                            beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 2f));
                        }
                    }
                    else {
                        if (isMeelWeapon) {
                            beginRunToTargetYPrefered(3, 1.3f, 5);
                        }
                        else {
                            beginMoveAroundForTargetOneSideAnotherWay(2f, Random.Range(4.5f, 7f), Random.Range(0f, 0.15f));
                        }
                    }
                }
                else {
                    beginMoveToTargetThreeWay(3, 2.5f);
                }
            }

		// Checked after the state choice on every call. While moveHandler reports a block,
		// BlockMove replaces any other state; a BlockMove already running is left as it is.
		if (fallenHunter.moveHandler.isBlock()) {
                beginBlockMove(2);
            }
        }

        /// <summary>
        /// Replaces only attack_target. attack_target_creature keeps the previous creature until
        /// the next timed target refresh in Update.
        /// </summary>
        public void GetNearestTarget() {
            attack_target = MyAI.getNearestTransform(hero_layer, transform);
        }
        #endregion

        #region 休息

        /// <summary>
        /// 开始休息
        /// 
        /// 进入该状态时 需要做的事情
        /// 1. 发呆
        /// 
        /// </summary>
        /// <param name="time">休息时间</param>
        protected void beginRest(float time) {
            // Calling this again during Rest does not extend rest_timer.
            if (m_moveType == MonsterMoveType.Rest)
                return;

            Debug.Log("beginRest");
            m_moveType = MonsterMoveType.Rest;
            rest_timer = time;
        }

        /// <summary>
        /// 更新休息
        /// </summary>
        void UpdateRest() {
            // The state ends on the frame the timer passes zero, but idle still plays on that
            // frame.
            rest_timer -= Time.deltaTime;
            if (rest_timer < 0) {
                //取消休息
                m_moveType = MonsterMoveType.None;
            }

            // 发呆
            anim.idle();
        }
        #endregion

        #region 移动到目标的正面

        /// <summary>
        /// 开始向目标的正面移动直到与目标仅有一定距离
        /// 
        /// </summary>
        /// <param name="time"></param>
        /// <param name="camber"> 向目标弯曲的余数 比如10  大概是10份中的一份朝向目标 另外9份按照原来的方向 再按offset轨迹靠近</param>
        /// <param name="stop_dist"> 与目标之间的距离 </param>
        protected void beginMoveToTargetYPrefered(float time, int camber, float stop_dist) {
            if (m_moveType == MonsterMoveType.MoveToTargetYPrefered)
                return;

            m_moveType = MonsterMoveType.MoveToTargetYPrefered;

            Debug.Log("beginMoveToTargetYPrefered");

            moveToTargetYPrefered_timer = time;
            moveToTargetYPrefered_camber = camber;
            moveToTargetYPrefered_stopDist = stop_dist;
        }

        /// <summary>
        /// 对目标默认2m攻击范围的偏移攻击
        /// </summary>
        void UpdateMoveToTargetYPrefered() {
            // When the timer expires it sets None, but the step below still runs this frame.
            // Reaching stop_dist returns before moving. The MyAI offset is added to moveHandler's
            // accumulated offsets.
            moveToTargetYPrefered_timer -= Time.deltaTime;

            // 判断是否该停止移动
            if (moveToTargetYPrefered_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            //2. 判断自己与目标的距离 
            if (MyMath.Distance(attack_target.position, transform.position) < moveToTargetYPrefered_stopDist) {
                // 如果距离很近 停止追逐
                m_moveType = MonsterMoveType.None;
                return;
            }

            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示跑步动画
                anim.move();

                // 计算offset 向量
                Vector2 offset = (Vector2)MyAI.moveToTargetYPreferred(attack_target, transform, fallenHunter.MoveSpeed, moveToTargetYPrefered_camber);
                fallenHunter.moveHandler.offset_x +=  offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                // A negative product means the step's x sign differs from the facing sign returned
                // by getDir, so a turn is requested.
                if (offset.x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }
            }
        }
        #endregion

        #region 阻挡行动

        /// <summary>
        /// 开始让自己离开阻挡方向
        /// </summary>
        /// <param name="time"></param>
        protected void beginBlockMove(float time) {
            // Records which side of the hunter the target lies on in y and in x. An equal
            // coordinate counts as DOWN or LEFT.
            if (m_moveType == MonsterMoveType.BlockMove)
                return;
            m_moveType = MonsterMoveType.BlockMove;
            Debug.Log("beginBlockMove");

            blockMove_timer = time;

            // 决定目标的方向
            if (attack_target.position.y > transform.position.y) {
                blockMove_target_dir_in_y = DIR.UP;
            }
            else {
                blockMove_target_dir_in_y = DIR.DOWN;
            }

            if (attack_target.position.x > transform.position.x) {
                blockMove_target_dir_in_x = DIR.RIGHT;

            }
            else {
                blockMove_target_dir_in_x = DIR.LEFT;
            }
        }

        /// <summary>
        /// 让自己离开阻挡方向
        /// </summary>
        void UpdateBlockMove() {
            // When the timer expires it sets None without returning, so the last step still
            // applies.
            blockMove_timer -= Time.deltaTime;

            // 判断是否该停止移动
            if (blockMove_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            //---------如果能移动
            if (anim.IsCanMove()) {
                anim.move();

                // 间隔计算移动方向
                blockMove_moveDiffTimer -= Time.deltaTime;
                // The direction is recomputed when this countdown goes negative and then every 0.5
                // s; the cached vector is reused in between.
                if (blockMove_moveDiffTimer < 0) {
                    blockMove_moveDiffTimer = 0.5f;
                    blockMove_moveDiff      = Vector2.zero;

                    // 判断是否被阻挡在左右两侧 向目标方向 直行
                    if (!fallenHunter.moveHandler.canLeft && fallenHunter.getDir() > 0 ||
                        !fallenHunter.moveHandler.canRight && fallenHunter.getDir() < 0) {
                        // When the left side is blocked while getDir() > 0, or the right side
                        // while getDir() < 0, the hunter heads straight at the target.
                        blockMove_moveDiff.x = attack_target.position.x - transform.position.x;
                        blockMove_moveDiff.y = attack_target.position.y - transform.position.y;
                    }
                    // 判断是否被阻挡在上下两侧 向横向移动
                    else if (!fallenHunter.moveHandler.canLeft || !fallenHunter.moveHandler.canRight) {
                        // Otherwise, if one horizontal side is blocked, it moves only vertically,
                        // toward the recorded y side of the target (+1 or -1).
                        if (blockMove_target_dir_in_y == DIR.UP) {
                            blockMove_moveDiff.y = 1;
                        }
                        else {
                            blockMove_moveDiff.y = -1;
                        }
                    }
                    // 判断是否被阻挡在上下两侧 向纵向移动
                    else if (!fallenHunter.moveHandler.canUp || !fallenHunter.moveHandler.canDown) {
                        // If both horizontal sides are open but up or down is blocked, it steps ±1
                        // in x toward the recorded side, with a 0.1 nudge toward each open
                        // vertical side. When both vertical sides are open the nudges cancel to 0.
                        if (blockMove_target_dir_in_x == DIR.RIGHT) {
                            blockMove_moveDiff.x = 1;
                        }
                        else {
                            blockMove_moveDiff.x = -1;
                        }

                        if (fallenHunter.moveHandler.canUp) {
                            blockMove_moveDiff.y += 0.1f;
                        }

                        if (fallenHunter.moveHandler.canDown) {
                            blockMove_moveDiff.y -= 0.1f;
                        }

                    }
                    else {
                        // When nothing is blocked it heads for the target, and the state ends once
                        // the target is within 0.8.
                        blockMove_moveDiff.x = attack_target.position.x - transform.position.x;
                        blockMove_moveDiff.y = attack_target.position.y - transform.position.y;
                        if (dist_2_target < 0.8) {
                            m_moveType = MonsterMoveType.None;
                        }
                    }
                    // y is tripled before normalising, which weights the vertical part. For
                    // example (4, 1) becomes (4, 3), normalises to (0.8, 0.6), and with MoveSpeed
                    // 4 gives (3.2, 2.4).
                    blockMove_moveDiff.y  *= 3;
                    blockMove_moveDiff =  blockMove_moveDiff.normalized * fallenHunter.MoveSpeed;
                }

                fallenHunter.moveHandler.offset_x += blockMove_moveDiff.x;
                fallenHunter.moveHandler.offset_y += blockMove_moveDiff.y;

                // Facing uses diff_x from Update, so the hunter keeps facing the target even when
                // the step points elsewhere.
                if (diff_x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }
            }
        }
        #endregion

        #region 远离目标 x较近

        /// <summary>
        /// 开始逃跑
        /// </summary>
        /// <param name="time"></param>
        protected void beginMoveAwayTargetXAwayYNear(float time) {
            if (m_moveType == MonsterMoveType.MoveAwayTargetXAwayYNear)
                return;

            m_moveType = MonsterMoveType.MoveAwayTargetXAwayYNear;
            Debug.Log("beginMoveAwayTargetXAwayYNear");

            MoveAwayTargetXAwayYNear_timer = time;
        }

        /// <summary>
        /// 远离目标
        /// </summary>
        void UpdateMoveAwayTargetXAwayYNear() {
            // Backs away using MyAI.moveAwayTarget at MoveSpeed and keeps facing the target
            // through diff_x. When the timer expires it sets None but still steps on that frame.
            MoveAwayTargetXAwayYNear_timer -= Time.deltaTime;

            // 判断是否该停止移动
            if (MoveAwayTargetXAwayYNear_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示移动动画
                anim.move();

                Vector2 offset = (Vector2)MyAI.moveAwayTarget(attack_target, transform, fallenHunter.MoveSpeed);
                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                if (diff_x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }
            }
        }
        #endregion

        #region 远离目标 在x方向远离 y较近

        /// <summary>
        /// 开始逃跑
        /// </summary>
        /// <param name="time"></param>
        protected void beginMoveAwayTargetYAwayXNear(float time, float x_offset_dist) {
            // Stores the duration and an x offset that UpdateMoveAwayTargetYAwayXNear passes to
            // MyAI.moveAwayTargetYPreferred on each frame.
            if (m_moveType == MonsterMoveType.MoveAwayTargetYAwayXNear)
                return;

            m_moveType = MonsterMoveType.MoveAwayTargetYAwayXNear;
            Debug.Log("beginMoveAwayTargetYAwayXNear");

            MoveAwayTargetYAwayXNear_timer = time;
            MoveAwayTargetYAwayXNear_x_offset = x_offset_dist;
        }

        void UpdateMoveAwayTargetYAwayXNear() {
            MoveAwayTargetYAwayXNear_timer -= Time.deltaTime;

            // 判断是否该停止移动
            if (MoveAwayTargetYAwayXNear_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示移动动画
                anim.move();

                Vector2 offset = (Vector2)MyAI.moveAwayTargetYPreferred(attack_target, transform, fallenHunter.MoveSpeed, MoveAwayTargetYAwayXNear_x_offset);
                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                if (diff_x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }

            }
        }
        #endregion

        #region 远离目标 在目标的一定范围内

        /// <summary>
        /// 开始在目标附近随机选择一个位点进行移动
        /// </summary>
        /// <param name="time"></param>
        /// <param name="away_pos"> 离目标多远 </param>
        /// <param name="angle"> 从正方向 左右多少角度上 </param>
        protected void beginMoveAwayForTarget(float time, float away_pos, float angle,bool isOtherSide = false) {
            // The destination is fixed here from the target's position at this moment; isOtherSide
            // selects which MyAI helper computes it.
            if (m_moveType == MonsterMoveType.MoveAwayForTarget)
                return;

            m_moveType = MonsterMoveType.MoveAwayForTarget;

            Debug.Log("beginMoveAwayForTarget");
            // 设置 计时器
            moveAway_timer = time;
            // 决定到达的点
            if (isOtherSide) {
                moveAway_to_pos = MyAI.getAroundForTargetAnotherSide(attack_target, transform, away_pos, angle);
            }
            else {
                moveAway_to_pos = MyAI.getAroundForTargetOneSide(attack_target, transform, away_pos, angle);
            }


        }

        /// <summary>
        /// 向位点逼近
        /// </summary>
        void UpdateMoveAwayForTarget() {
            // Walks straight toward moveAway_to_pos at MoveSpeed while facing the target, not the
            // destination.
            moveAway_timer -= Time.deltaTime;
            // 判断是否该停止移动
            if (moveAway_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示跑步动画
                anim.move();
                // 计算offset 向量
                Vector2 offset = Vector2.zero;
                offset.x = moveAway_to_pos.x - transform.position.x;
                offset.y = moveAway_to_pos.y - transform.position.y;
                offset   = offset.normalized * fallenHunter.MoveSpeed;
                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                // 判断方向 
                if (diff_x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }

                // Within 0.2 of the point the timer is set to 0. The next call subtracts
                // deltaTime, goes negative and sets None, so a fresh state is chosen one frame
                // later.
                if (MyMath.Distance(transform.position, moveAway_to_pos) < 0.2f) {
                    // 已经停止移动，提前返回 下次update的时候 再randomnext
                    moveAway_timer = 0;
                }
            }
        }
        #endregion

        #region 面向一路进攻
        /// <summary>
        /// 开始 面向目标 三路进攻
        /// </summary>
        /// <param name="time"></param>
        /// <param name="endPoint_2_target_MaxDist"> 末位点 与目标间最大的距离 </param>
        protected void beginMoveToTargetThreeWay(float time, float endPoint_2_target_MaxDist) {
            if (m_moveType == MonsterMoveType.MoveToTargetThreeWay)
                return;
            
            m_moveType = MonsterMoveType.MoveToTargetThreeWay;
            Debug.Log("beginMoveToTargetThreeWay");
            moveToTargetThreeWay_timer = time;
            moveToTargetThreeWay_EndPoint2Target_MaxDist = endPoint_2_target_MaxDist;

            // The list is reused, so the previous run's leftover waypoints are cleared before the
            // new path is copied in.
            if (moveToTargetThreeWay_path == null) {
                moveToTargetThreeWay_path = new List<Vector3>();
            }
            else {
                moveToTargetThreeWay_path.Clear();
            }
            // The path is built once from the target's position now and is not rebuilt while
            // walking.
            Vector3[] tempPos = MyAI.moveToTargetThreeWay(attack_target, transform);
            for (int i = 0; i < tempPos.Length; i++) {
                moveToTargetThreeWay_path.Add(tempPos[i]);
            }
        }

        /// <summary>
        /// 移动路线 一路到底
        /// </summary>
        void UpdateMoveToTargetThreeWay() {
            moveToTargetThreeWay_timer -= Time.deltaTime;
            // 判断是否该停止移动
            if (moveToTargetThreeWay_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示跑步动画
                anim.move();

                // 路线上的点很久不动，说明末尾点距离target太远了
                if(moveToTargetThreeWay_path.Count !=0 && MyMath.Distance(moveToTargetThreeWay_path[moveToTargetThreeWay_path.Count - 1],
                    attack_target.position) > moveToTargetThreeWay_EndPoint2Target_MaxDist) {
                    // If the target has moved so that the last waypoint is more than the max
                    // distance away (2.5 from Move), the approach is abandoned before any step.
                    m_moveType = MonsterMoveType.None;
                    return;
                }

                Vector3 to_pos = Vector3.zero;
                if (moveToTargetThreeWay_path.Count != 0) {
                    to_pos = moveToTargetThreeWay_path[0];
                }
                else {
                    // An empty path means every waypoint has been reached.
                    m_moveType = MonsterMoveType.None;
                    return;
                }

                // 计算offset 向量
                Vector2 offset = Vector2.zero;
                offset.x       = to_pos.x - transform.position.x;
                offset.y       = to_pos.y - transform.position.y;
                offset         = offset.normalized * fallenHunter.MoveSpeed;

                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                // 判断方向 
                if (diff_x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }

                // 到达一个waypoint
                if (MyMath.Distance(to_pos, transform.position) < 0.2f) {
                    // Waypoints are used in order: the front one is removed once the hunter is
                    // within 0.2 of it, and the next frame heads for the new front.
                    moveToTargetThreeWay_path.Remove(to_pos);
                }
            }
        }
        #endregion

        #region 以一个方向位移(不管目标的距离 且只沿着一定圆周行进 不进入目标正面)

        /// <summary>
        /// 无论靠近还是远离目标 都向一个方向
        /// </summary>
        /// <param name="time"></param>
        /// <param name="away_dist"></param>
        /// <param name="angle"></param>
        protected void beginMoveAroundForTargetOneSideAnotherWay(float time, float away_dist, float angle) {
            if (m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay)
                return;

            m_moveType = MonsterMoveType.MoveAroundForTargetOneSideAnotherWay;

            Debug.Log("beginMoveAroundForTargetOneSideAnotherWay");
            MoveAroundForTargetOneSideAnotherWay_timer = time;
            // The point is computed once from the target and the hunter's current positions with
            // the given distance and angle.
            MoveAroundForTargetOneSideAnotherWay_toPos = MyAI.getAroundForTargetOneSideAnotherWay(attack_target, transform, away_dist, angle);
        }

        void UpdateMoveAroundForTargetOneSideAnotherWay() {
            MoveAroundForTargetOneSideAnotherWay_timer -= Time.deltaTime;
            // 判断是否该停止移动
            if (MoveAroundForTargetOneSideAnotherWay_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示跑步动画
                anim.move();

                // 计算offset 向量
                Vector2 offset = Vector2.zero;
                offset.x       =  MoveAroundForTargetOneSideAnotherWay_toPos.x - transform.position.x;
                offset.y       =  MoveAroundForTargetOneSideAnotherWay_toPos.y - transform.position.y;
                offset         =  offset.normalized * fallenHunter.MoveSpeed;

                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                // 判断方向 
                if (diff_x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }

                // 到达位点
                if (MyMath.Distance(MoveAroundForTargetOneSideAnotherWay_toPos,transform.position) < 0.2f) {
                    // Reaching within 0.2 of the point ends the state at once, while
                    // MoveAwayForTarget waits one frame through its timer.
                    m_moveType = MonsterMoveType.None;
                }
            }
        }
        #endregion

        #region 奔向目标(y向靠近)
        /// <summary>
        /// 开始向目标的正面移动直到与目标的距离刚好可以攻击
        /// </summary>
        /// <param name="time"></param>
        /// <param name="run_speed_factor"> 奔跑速度倍率 </param>
        /// <param name="camber"> 向目标弯曲的余数 比如10  大概是10份中的一份朝向目标 另外9份按照原来的方向 再按offset轨迹靠近</param>
        protected void beginRunToTargetYPrefered(float time, float run_speed_factor, int  camber) {
            if (m_moveType == MonsterMoveType.RunToTargetYPrefered)
                return;

            m_moveType = MonsterMoveType.RunToTargetYPrefered;

            Debug.LogWarning("beginRunToTargetYPrefered");

            runToTargetYPrefered_timer  = time;
            runToTargetYPrefered_camber = camber;
            runToTargetYPrefered_runSpeedFactor = run_speed_factor;
        }

        /// <summary>
        /// 对目标默认2m攻击范围的偏移攻击
        /// </summary>
        void UpdateRunToTargetYPrefered() {
            // Uses dist_2_target from Update instead of measuring again. Both end conditions set
            // None without returning, so the run step still applies on that frame.
            runToTargetYPrefered_timer -= Time.deltaTime;


            // 判断是否该停止移动
            if (runToTargetYPrefered_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            //2. 判断自己与目标的距离 
            if (dist_2_target < 0.5f) {
                // 如果距离很近 停止奔跑
                m_moveType = MonsterMoveType.None;
            }


            // ---------如果能移动
            if (anim.IsCanMove()) {
                // 显示跑步动画
                if (anim.isMoving()) {
                    // Starts with the move animation and switches to run once isMoving reports
                    // true.
                    anim.run();
                }else {
                    anim.move();
                }

                // 计算offset 向量
                Vector2 offset = (Vector2)MyAI.moveToTargetYPreferred(attack_target, transform, fallenHunter.MoveSpeed * runToTargetYPrefered_runSpeedFactor, runToTargetYPrefered_camber);
                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                if (offset.x * fallenHunter.getDir() < 0) {
                    fallenHunter.moveHandler.needTurn = true;
                }


                // 生成烟雾
                runToTargetYPrefered_smokeTimer -= Time.deltaTime;
                // A smoke puff spawns at the hunter's position every 0.15–0.3 s of running.
                if (runToTargetYPrefered_smokeTimer < 0) {
                    runToTargetYPrefered_smokeTimer = Random.Range(0.15f, 0.3f);
                    fallenHunter.BornSmoke(transform.position);
                }
            }
        }

        #endregion

        #region 防守动作
        /// <summary>
        /// Started from the single-handed melee special attack. isCanMove chooses between holding
        /// position and backing off at half speed.
        /// </summary>
        protected void BeginMoveInDefense(float time ,bool isCanMove) {
            if(m_moveType == MonsterMoveType.MoveInDefense) return;
            m_moveType = MonsterMoveType.MoveInDefense;
            
            Debug.Log("begionMoveInDefense");
            moveInDefense_timer    = time;
            moveInDefense_isCanMove = isCanMove;
        }

        //防守中的状态机 主要控制是否给慢速移动
        protected void UpdateMoveInDefense() {
            // Ends on timer, when the animator's sp_over bool is true, or when the current state
            // is neither specialAction nor specialAction2. Ending sets sp_over true and returns,
            // so the pose is released on the same frame.
            moveInDefense_timer -= Time.deltaTime;
            // 判断是否该停止移动
            if (moveInDefense_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }

            // 防守动作跳出
            if (anim.animator.GetBool("sp_over")) {
                m_moveType = MonsterMoveType.None;
            }
            // 统一保证 动作在应该进行的时候执行
            if (anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.specialAction") &&
                anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.specialAction2")) {
                m_moveType = MonsterMoveType.None;
            }

            if (m_moveType == MonsterMoveType.None) {
                anim.SetBoolParament("sp_over",true);
                return;
            }

            // ---------如果能移动
            if (moveInDefense_isCanMove) {
                // 计算offset 向量
                Vector2 offset = (Vector2)MyAI.moveAwayTarget(attack_target, transform, fallenHunter.MoveSpeed/2);
                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;

                // && binds tighter than ||, so specialAction2 restarts from its start when
                // specialAction is past 70% or specialAction2 is past 80%. This loops the defense
                // pose for as long as the state lasts.
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction") &&
                    anim.cur_stateInfo.normalizedTime > 0.7f ||
                    anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2") 
                    && anim.cur_stateInfo.normalizedTime > 0.8f) {
                    anim.animator.Play("specialAction2", 0, 0f);
                }

                // Set to 3 on every frame that the defense moves.
                fallenHunter.back2defenceIdle_times = 3;
            }

            // 判断方向 
            if (diff_x * fallenHunter.getDir() < 0) {
                // Having to turn toward the target also lets a stationary defense start backing
                // off from the next frame.
                fallenHunter.moveHandler.needTurn   = true;
                moveInDefense_isCanMove = true;
            }
        }

        /// <summary>
        /// Started by the two-handed follow-up coroutine for 1.2 s.
        /// </summary>
        protected void BeginMoveInTHWSpAction(float time) {
            if(m_moveType == MonsterMoveType.MoveInTHWSpAction)
                return;
            m_moveType = MonsterMoveType.MoveInTHWSpAction;
            Debug.Log("BeginMoveInTHWSpAction");

            moveInTHWSpAction_timer = time;
        }
        // 一路情况下的特殊攻击期间 进行特定的位移
        protected void UpdateMoveInTHWSpAction() {
            // Ends on timer or when the hunter is knocked down, without returning. The hunter
            // moves toward the target only while specialAction2 plays.
            moveInTHWSpAction_timer -= Time.deltaTime;
            // 判断是否该停止移动
            if (moveInTHWSpAction_timer < 0) {
                m_moveType = MonsterMoveType.None;
            }
            
            // 主动不让移动 被打倒的时候也不允许移动
            if (fallenHunter.IsFellDown) {
                m_moveType = MonsterMoveType.None;
            }

            if (anim.cur_stateInfo.fullPathHash ==
                Animator.StringToHash("Base Layer.specialAction2")) {
                // 计算offset 向量
                Vector2 offset = (Vector2)MyAI.moveToTargetYPreferred(attack_target, transform, fallenHunter.MoveSpeed, moveToTargetYPrefered_camber);
                fallenHunter.moveHandler.offset_x += offset.x;
                fallenHunter.moveHandler.offset_y += offset.y;
            }
        }
        #endregion

        /// <summary>
        /// Movement needs the animation to allow it and both the special and the skill lockouts to
        /// have run out (at or below 0). Subclasses can override this.
        /// </summary>
        protected virtual bool IsCanMove()
        {
            return anim.IsCanMove()               &&     
                   doSpAttackPreparedTimer <= 0   &&  
                     doSkillPrepared_Timer <= 0;
        }
        #endregion

        #region 转向
        /// <summary>
        /// Requests a turn when the target's local x lies against the facing sign; it does nothing
        /// without a target.
        /// </summary>
        public void TurnToTarget() {
            if (attack_target != null &&
                (attack_target.localPosition.x - transform.localPosition.x) * fallenHunter.getDir() < 0) {
                fallenHunter.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Requests a turn when dir's sign opposes the facing. It needs a target to exist even
        /// though the target's position is not used.
        /// </summary>
        public void TurnToDir(int dir) {
            if (attack_target != null &&
                dir * fallenHunter.getDir() < 0) {
                fallenHunter.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// The reverse of TurnToTarget: turns so that the target ends up behind the hunter.
        /// </summary>
        public void TurnBackToTarget() {
            if (attack_target != null &&
                (attack_target.localPosition.x - transform.localPosition.x) * fallenHunter.getDir() > 0) {
                fallenHunter.moveHandler.needTurn = true;
            }
        }
        #endregion

        #region Attack
        /// <summary>
        /// 攻击逻辑
        /// </summary>
        public virtual void Attack() {
            // shoot 
            if (!doAttack) {
                // The normal cooldown runs only while no attack is armed. When it expires and
                // comboTime is below max_comboTime with rate < comboRate (50%), the next attack is
                // queued 0.1 s later as a combo. Otherwise the combo resets and the wait is
                // Random.Range(8, 12), an integer from 8 to 11, * attack_rate / 10; for example
                // 1.12–1.54 s at attack_rate 1.4.
                attack_timer -= Time.deltaTime;
                if (attack_timer < 0) {
                    int rate = Random.Range(0, 100);
                    if (comboTime < max_comboTime && rate < comboRate) {
                        comboTime++;
                        attack_timer = 0.1f;
                    }
                    else {
                        comboTime    = 0;
                        attack_timer = Random.Range(8, 12) * attack_rate / 10;
                    }
                    doAttack = true;
                }
            }

            if (!doSkill) {
                skill_timer -= Time.deltaTime;
                if (skill_timer < 0) {
                    // Skill and special cooldowns use the same 0.8–1.1 × rate spread; for example
                    // skill_rate 10 gives 8, 9, 10 or 11 s.
                    skill_timer = Random.Range(8, 12) * skill_rate / 10;
                    doSkill     = true;
                }
            }

            if (!doSpAttack) {
                spAttack_timer -= Time.deltaTime;
                if (spAttack_timer < 0) {
                    spAttack_timer = Random.Range(8, 12) * spAttack_rate / 10;
                    doSpAttack     = true;
                }
            }

            // Both lockouts count down on every call and may go negative; being knocked down
            // resets them to 0.
            doSpAttackPreparedTimer -= Time.deltaTime;
            doSkillPrepared_Timer -= Time.deltaTime;

            if (fallenHunter.IsFellDown) {
                doSpAttackPreparedTimer = 0;
                doSkillPrepared_Timer         = 0;
            }

            // While a special-attack lockout is active, no dash, normal attack, special attack or
            // skill is tried.
            if (doSpAttackPreparedTimer > 0) {
                return;
            }

            // anim.attackA() is called inside the condition, so a dash attack fires whenever the
            // hunter is running within dashAttack_size.x. It needs no armed flag and clears none.
            if (anim.isRuning() &&
                     dist_2_target < dashAttack_size.x &&
                     anim.attackA()
              ) {
                Debug.Log("dash atk");
            }

            // For example, attack_size (2, 1) needs |dy| < 0.5 and |dx| < 2. Special attacks are
            // tried only on frames with no normal attack armed, and Skill is tried on every call
            // that gets this far.
            if (doAttack && diff_y_abs < attack_size.y / 2 &&
                diff_x_abs < attack_size.x &&
                anim.attackA()) {
                doAttack         = false;
                TurnToTarget();
            }
            else if(!doAttack){
                SpecialAttack();
            }

            Skill();
        }

        /// <summary>
        /// These reload the cooldowns with the same randomized formula that Attack uses.
        /// </summary>
        protected void ResetAttackTimer() {
            attack_timer = Random.Range(8, 12) * attack_rate / 10;
        }
        protected void ResetSkillTimer() {
            skill_timer = Random.Range(8, 12) * skill_rate / 10;
        }

        /// <summary>
        /// 怒气技能
        /// </summary>
        protected virtual void Skill() {
            // Needs the special lockout strictly below zero, an armed skill, a skill that would
            // hit the target's body, and UseSkill to succeed. On success it disarms the flag and
            // blocks movement for 0.5 s.
            if (doSpAttackPreparedTimer < 0 &&
                doSkill &&
                fallenHunter.Skill != null &&
                fallenHunter.Skill.IsHitPerson(transform.position, attack_target.position, attack_target_creature.BodySize, fallenHunter.getDir()) &&
                fallenHunter.UseSkill()) {
                doSkill         = false;
                doSkillPrepared_Timer = 0.5f;
            }
        }

        /// <summary>
        /// 特殊攻击
        /// </summary>
        protected virtual void SpecialAttack() {
            if (!doSpAttack) 
                return;
            // Null when the target has no MonsterAnim; the dual sword and gun branches check for
            // this before using it.
            MonsterAnim targetAnim =       attack_target.GetComponent<MonsterAnim>();
            switch (fallenHunter.Weapon.category) {
                case Equipment.EquipCategory.Dual_Sword:
                    // The dual sword counters when the target is mid-attack within its own
                    // AttackDis in x and within 1 in y. It turns, plays SP_Attack, cross-fades to
                    // specialAction unless the common attack is at attackAAAA, and sets sp_over
                    // true.
                    if (targetAnim != null &&
                             diff_x_abs < attack_target_creature.AttackDis &&
                             diff_y_abs < 1 &&
                             targetAnim.isAttacking()) {
                        // 目标进入攻击之后 攻击停止
                        doSpAttackPreparedTimer = 0.1f;
                        doSpAttack                    = false;
                        TurnToTarget();

                        anim.SP_Attack();
                        
                        if (anim.isCommonAttack()) {
                            if (anim.cur_stateInfo.fullPathHash !=
                                Animator.StringToHash("Base Layer.attack.attackAAAA")) {
                                anim.animator.CrossFade("specialAction", 0.1f);
                            }
                        }

                        anim.SetBoolParament("sp_over",true);

                    }
                    break;
                case Equipment.EquipCategory.Bow:
                    // The bow plays the special whenever it is armed. It does not disarm
                    // doSpAttack or set a lockout.
                    anim.SP_Attack();
                    anim.SetBoolParament("sp_over",true);
                    break;
                case Equipment.EquipCategory.GUN:
                    // The gun uses the same counter condition as the dual sword, without the
                    // cross-fade.
                    if (targetAnim != null &&
                             diff_x_abs < attack_target_creature.AttackDis &&
                             diff_y_abs < 1 &&
                             targetAnim.isAttacking()) {
                        // 目标进入攻击之后 攻击停止
                        doSpAttackPreparedTimer = 0.1f;
                        doSpAttack                    = false;
                        TurnToTarget();

                        anim.SP_Attack();
                        anim.SetBoolParament("sp_over",true);
                    }
                    break;
                case Equipment.EquipCategory.SINGLE_HANDED_MELEE:
                    // If SP_Attack starts, single-handed melee disarms, locks for 0.1 s and enters
                    // defense for 1–2.5 s, moving in 40% of cases. sp_over is set false so that
                    // UpdateMoveInDefense, not this method, ends the pose.
                    if (anim.SP_Attack()) {
                        doSpAttack            = false;
                        doSpAttackPreparedTimer = 0.1f;
                        if (Random.Range(0, 100) < 40) {
                            BeginMoveInDefense(Random.Range(1f, 2.5f),true);
                        }
                        else {
                            BeginMoveInDefense(Random.Range(1f, 2.5f),false);
                        }

                        TurnToTarget();

                        // During a common attack, the special cross-fades in unless the current
                        // state is attackAAA.
                        if (anim.isCommonAttack()) {
                            if (anim.cur_stateInfo.fullPathHash !=
                                Animator.StringToHash("Base Layer.attack.attackAAA")) {
                                anim.animator.CrossFade("specialAction", 0.1f);
                            }
                        }
                        
                        anim.SetBoolParament("sp_over",false);
                    }

                    break;
                case Equipment.EquipCategory.STAFF:
                    // The staff fires when the target is within 1.5 or when three or more objects
                    // under monster_layer are within 3, and it locks for 0.5 s.
                    if (dist_2_target < 1.5f || AroundEnemyNum(monster_layer, 3) >= 3) {
                        doSpAttack         = false;
                        doSpAttackPreparedTimer = 0.5f;

                        // 一定要和背后的对象对抗 减少遭受攻击的机会
                        float diff_in_min_x = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_min_x;
                        float diff_in_max_x = transform.position.x - ddSystem.stageCtrl.cur_stage.camera_max_x;
                        
                        // Left of camera_min_x or blocked on the right, it faces direction +1.
                        // Right of camera_max_x or blocked on the left, it faces -1. Otherwise it
                        // turns its back to the target.
                        if (diff_in_min_x < 0 ||
                            !fallenHunter.moveHandler.canRight) {
                            TurnToDir(1);
                            Debug.Log("change 1");
                        }
                        else if (diff_in_max_x > 0 ||
                                 !fallenHunter.moveHandler.canLeft) {
                            TurnToDir(-1);
                            Debug.Log("change -1");
                        }
                        else {
                            TurnBackToTarget();
                            Debug.Log("TurnBackToTarget");
                        }

                        anim.SP_Attack();
                        anim.SetBoolParament("sp_over",true);
                    }

                    break;
                case Equipment.EquipCategory.TWO_HANDED_MELEE:
                    // Two-handed fires when the target is farther than 2 and at most two objects
                    // under monster_layer are within 3. The 1.45 s lockout outlasts the
                    // follow-up's 1.4 s wait by 0.05 s.
                    if (dist_2_target > 2 && AroundEnemyNum(monster_layer, 3) <= 2) {
                        doSpAttack         = false;
                        doSpAttackPreparedTimer = 1.45f;

                        if (!anim.isSpecialAction()) {
                            Debug.Log("SP_Attack");
                            anim.SP_Attack();
                            anim.SetBoolParament("sp_over",false);
                            // Any pending follow-up is stopped before a new one starts, so at most
                            // one runs at a time.
                            if (THW_SPActionCoroutine != null) {
                                StopCoroutine(THW_SPActionCoroutine);
                            }

                            THW_SPActionCoroutine = THW_SpActionTimer();
                            StartCoroutine(THW_SPActionCoroutine);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Handle to the pending two-handed follow-up, kept so it can be stopped.
        /// </summary>
        private IEnumerator THW_SPActionCoroutine = null;
        /// <summary>
        /// After 1.4 s, if sp_over is still false it is set true. If the special action is then
        /// past 75%, it cross-fades into specialAction2, sets sp_over false again and moves toward
        /// the target for 1.2 s through MoveInTHWSpAction.
        /// </summary>
        private IEnumerator THW_SpActionTimer() {
            yield return new WaitForSeconds(1.4f);
            if (!anim.animator.GetBool("sp_over")) {
                anim.SetBoolParament("sp_over", true);
                if (anim.isSpecialAction() && anim.cur_stateInfo.normalizedTime > 0.75f) {
                    anim.animator.CrossFade("specialAction2", 0.05f);
                    anim.SetBoolParament("sp_over", false);
                    BeginMoveInTHWSpAction(1.2f);
                }
            }
        }

        /// <summary>
        /// Counts through MyAI.GetObjectNumNearby and can be overridden. Move passes hero_layer,
        /// and the special attacks pass monster_layer.
        /// </summary>
        protected virtual int AroundEnemyNum(Transform layer,float dis) {
            return MyAI.GetObjectNumNearby(layer, transform, dis);
        }
        #endregion

        #region 保存读取

        #region ISaveable

        /// <summary>
        /// Writes the AI state under string keys that RestoreState reads back, so a key renamed on
        /// one side no longer restores. Vector2 values are widened to Vector3 and enums are stored
        /// as int. The object's path and key are stored through ND.Utility helpers.
        /// </summary>
        public void SetSaveState(DrareRix.TorritroStateObject saveDict) {
            saveDict.SetAttribute("m_isStartAI", m_isStartAI);
            saveDict.SetAttribute("attack_size", (Vector3)attack_size);
            saveDict.SetAttribute("dashAttack_size", (Vector3)dashAttack_size);
            saveDict.SetAttribute("isInit", isInit);
            saveDict.SetAttribute("isMeelWeapon", isMeelWeapon);
            saveDict.SetAttribute("isHadDead", isHadDead);
            saveDict.SetAttribute("reset_target_time", reset_target_time);
            saveDict.SetAttribute("reset_target_timer", reset_target_timer);
            saveDict.SetAttribute("dist_2_target", dist_2_target);
            saveDict.SetAttribute("diff_y", diff_y);
            saveDict.SetAttribute("diff_y_abs", diff_y_abs);
            saveDict.SetAttribute("diff_x", diff_x);
            saveDict.SetAttribute("diff_x_abs", diff_x_abs);

            // 行动参数
            saveDict.SetAttribute("m_moveType", (int)m_moveType);
            saveDict.SetAttribute("rest_timer", rest_timer);
            saveDict.SetAttribute("moveToTargetYPrefered_timer", moveToTargetYPrefered_timer);
            saveDict.SetAttribute("moveToTargetYPrefered_camber", moveToTargetYPrefered_camber);
            saveDict.SetAttribute("moveToTargetYPrefered_stopDist", moveToTargetYPrefered_stopDist);
            saveDict.SetAttribute("blockMove_timer", blockMove_timer);
            saveDict.SetAttribute("blockMove_moveDiff", (Vector3)blockMove_moveDiff);
            saveDict.SetAttribute("blockMove_target_dir_in_y", (int)blockMove_target_dir_in_y);
            saveDict.SetAttribute("blockMove_target_dir_in_x", (int)blockMove_target_dir_in_x);
            saveDict.SetAttribute("blockMove_moveDiffTimer", blockMove_moveDiffTimer);
            saveDict.SetAttribute("MoveAwayTargetXAwayYNear_timer", MoveAwayTargetXAwayYNear_timer);
            saveDict.SetAttribute("MoveAwayTargetYAwayXNear_timer", MoveAwayTargetYAwayXNear_timer);
            saveDict.SetAttribute("MoveAwayTargetYAwayXNear_x_offset", MoveAwayTargetYAwayXNear_x_offset);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
            saveDict.SetAttribute("moveAway_to_pos", moveAway_to_pos);

            saveDict.SetAttribute("moveToTargetThreeWay_timer", moveToTargetThreeWay_timer);
            saveDict.SetAttribute("moveToTargetThreeWay_EndPoint2Target_MaxDist", moveToTargetThreeWay_EndPoint2Target_MaxDist);


            saveDict.SetAttribute("MoveAroundForTargetOneSideAnotherWay_timer", MoveAroundForTargetOneSideAnotherWay_timer);
            saveDict.SetAttribute("MoveAroundForTargetOneSideAnotherWay_toPos", MoveAroundForTargetOneSideAnotherWay_toPos);

            saveDict.SetAttribute("runToTargetYPrefered_timer", runToTargetYPrefered_timer);
            saveDict.SetAttribute("runToTargetYPrefered_camber", runToTargetYPrefered_camber);
            saveDict.SetAttribute("runToTargetYPrefered_smokeTimer", runToTargetYPrefered_smokeTimer);
            saveDict.SetAttribute("runToTargetYPrefered_runSpeedFactor", runToTargetYPrefered_runSpeedFactor);

            saveDict.SetAttribute("moveInDefense_timer", moveInDefense_timer);
            saveDict.SetAttribute("moveInDefense_isCanMove", moveInDefense_isCanMove);

            saveDict.SetAttribute("moveInTHWSpAction_timer", moveInTHWSpAction_timer);
            
            // 攻击参数
            saveDict.SetAttribute("doAttack", doAttack);
            saveDict.SetAttribute("attack_timer", attack_timer);
            saveDict.SetAttribute("attack_rate", attack_rate);
            saveDict.SetAttribute("max_comboTime", max_comboTime);
            saveDict.SetAttribute("comboTime", comboTime);

            saveDict.SetAttribute("doSkill", doSkill);
            saveDict.SetAttribute("skill_timer", skill_timer);
            saveDict.SetAttribute("skill_rate", skill_rate);
            saveDict.SetAttribute("doSkillPrepared_Timer", doSkillPrepared_Timer);

            saveDict.SetAttribute("doSpAttack", doSpAttack);
            saveDict.SetAttribute("spAttack_timer", spAttack_timer);
            saveDict.SetAttribute("spAttack_rate", spAttack_rate);
            saveDict.SetAttribute("doSpAttackPreparedTimer", doSpAttackPreparedTimer);

            saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(GetRootObject(), true)));
            saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(GetKey()));

        }

        /// <summary>
        /// Nothing needs preparing before restore.
        /// </summary>
        public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict) {

        }

        /// <summary>
        /// Reads back the keys written by SetSaveState. Vector3 values are read by ref into
        /// defaults and narrowed to Vector2, and enums are cast back from int.
        /// </summary>
        public void RestoreState(DrareRix.TorritroStateObjectRestore saveDict) {
            saveDict.TryGetAttribute("m_isStartAI", out m_isStartAI);
            Vector3 _attack_size = default;
            saveDict.TryGetAttribute("attack_size", ref _attack_size);
            attack_size = (Vector2)_attack_size;
            Vector3 _dashAttack_size = default;
            saveDict.TryGetAttribute("dashAttack_size", ref _dashAttack_size);
            dashAttack_size = (Vector2)_dashAttack_size;
            saveDict.TryGetAttribute("isInit", out isInit);
            saveDict.TryGetAttribute("isMeelWeapon", out isMeelWeapon);
            saveDict.TryGetAttribute("isHadDead", out isHadDead);
            saveDict.TryGetAttribute("reset_target_time", out reset_target_time);
            saveDict.TryGetAttribute("reset_target_timer", out reset_target_timer);
            saveDict.TryGetAttribute("dist_2_target", out dist_2_target);
            saveDict.TryGetAttribute("diff_y", out diff_y);
            saveDict.TryGetAttribute("diff_y_abs", out diff_y_abs);
            saveDict.TryGetAttribute("diff_x", out diff_x);
            saveDict.TryGetAttribute("diff_x_abs", out diff_x_abs);

            // 行动参数
            int _m_moveType;
            saveDict.TryGetAttribute("m_moveType", out _m_moveType);
            m_moveType = (MonsterMoveType)_m_moveType;
            // The waypoint list is created empty if it does not exist yet, so
            // UpdateMoveToTargetThreeWay can read its Count after a restore.
            if (moveToTargetThreeWay_path == null)
                moveToTargetThreeWay_path = new List<Vector3>();
            saveDict.TryGetAttribute("rest_timer", out rest_timer);
            saveDict.TryGetAttribute("moveToTargetYPrefered_timer", out moveToTargetYPrefered_timer);
            saveDict.TryGetAttribute("moveToTargetYPrefered_camber", out moveToTargetYPrefered_camber);
            saveDict.TryGetAttribute("moveToTargetYPrefered_stopDist", out moveToTargetYPrefered_stopDist);
            saveDict.TryGetAttribute("blockMove_timer", out blockMove_timer);
            Vector3 _blockMove_moveDiff = default;
            saveDict.TryGetAttribute("blockMove_moveDiff", ref _blockMove_moveDiff);
            blockMove_moveDiff = (Vector2)_blockMove_moveDiff;
            int _blockMove_target_dir_in_y;
            saveDict.TryGetAttribute("blockMove_target_dir_in_y", out _blockMove_target_dir_in_y);
            blockMove_target_dir_in_y = (DIR)_blockMove_target_dir_in_y;
            int _blockMove_target_dir_in_x;
            saveDict.TryGetAttribute("blockMove_target_dir_in_x", out _blockMove_target_dir_in_x);
            blockMove_target_dir_in_x = (DIR)_blockMove_target_dir_in_x;
            saveDict.TryGetAttribute("blockMove_moveDiffTimer", out blockMove_moveDiffTimer);
            saveDict.TryGetAttribute("MoveAwayTargetXAwayYNear_timer", out MoveAwayTargetXAwayYNear_timer);
            saveDict.TryGetAttribute("MoveAwayTargetYAwayXNear_timer", out MoveAwayTargetYAwayXNear_timer);
            saveDict.TryGetAttribute("MoveAwayTargetYAwayXNear_x_offset", out MoveAwayTargetYAwayXNear_x_offset);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
            saveDict.TryGetAttribute("moveAway_to_pos", ref moveAway_to_pos);

            saveDict.TryGetAttribute("moveToTargetThreeWay_timer", out moveToTargetThreeWay_timer);
            saveDict.TryGetAttribute("moveToTargetThreeWay_EndPoint2Target_MaxDist", out moveToTargetThreeWay_EndPoint2Target_MaxDist);
            saveDict.TryGetAttribute("moveToTargetThreeWay_EndPoint2Target_MaxDist", out moveToTargetThreeWay_EndPoint2Target_MaxDist);

            saveDict.TryGetAttribute("MoveAroundForTargetOneSideAnotherWay_timer", out MoveAroundForTargetOneSideAnotherWay_timer);
            saveDict.TryGetAttribute("MoveAroundForTargetOneSideAnotherWay_toPos", ref MoveAroundForTargetOneSideAnotherWay_toPos);
            saveDict.TryGetAttribute("runToTargetYPrefered_timer", out runToTargetYPrefered_timer);
            saveDict.TryGetAttribute("runToTargetYPrefered_camber", out runToTargetYPrefered_camber);
            saveDict.TryGetAttribute("runToTargetYPrefered_smokeTimer", out runToTargetYPrefered_smokeTimer);
            saveDict.TryGetAttribute("runToTargetYPrefered_runSpeedFactor", out runToTargetYPrefered_runSpeedFactor);

            saveDict.TryGetAttribute("moveInDefense_timer", out moveInDefense_timer);
            saveDict.TryGetAttribute("moveInDefense_isCanMove", out moveInDefense_isCanMove);

            saveDict.TryGetAttribute("moveInTHWSpAction_timer", out moveInTHWSpAction_timer);
            
            // 攻击参数
            saveDict.TryGetAttribute("doAttack", out doAttack);
            saveDict.TryGetAttribute("attack_timer", out attack_timer);
            saveDict.TryGetAttribute("attack_rate", out attack_rate);
            saveDict.TryGetAttribute("max_comboTime", out max_comboTime);
            saveDict.TryGetAttribute("comboTime", out comboTime);

            saveDict.TryGetAttribute("doSkill", out doSkill);
            saveDict.TryGetAttribute("skill_timer", out skill_timer);
            saveDict.TryGetAttribute("skill_rate", out skill_rate);
            saveDict.TryGetAttribute("doSkillPrepared_Timer", out doSkillPrepared_Timer);

            saveDict.TryGetAttribute("doSpAttack", out doSpAttack);
            saveDict.TryGetAttribute("spAttack_timer", out spAttack_timer);
            saveDict.TryGetAttribute("spAttack_timer", out spAttack_timer);
            saveDict.TryGetAttribute("spAttack_rate", out spAttack_rate);
            saveDict.TryGetAttribute("doSpAttackPreparedTimer", out doSpAttackPreparedTimer);
        }

        /// <summary>
        /// The object saved and located by path is this component's own GameObject.
        /// </summary>
        public GameObject GetRootObject() {
            return gameObject;
        }

        /// <summary>
        /// The key is the GameObject's path from ND.Utility.GetGameObjectPath with both flags true,
        /// and SetSaveState stores it under "key".
        /// </summary>
        public string GetKey() {
            return ND.Utility.GetGameObjectPath(gameObject, true, true);
        }

        #endregion
        #endregion
    }
}
