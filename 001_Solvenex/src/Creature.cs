/*
 * Implements the shared behaviour of a networked creature: hit points and damage, stagger
 * thresholds, knock-back and launch arcs, smoothing for copies owned by other clients, forward
 * dashes, speech bubbles, debuffs and save/restore of its runtime state. BeAttacked computes
 * damage, runs the hero or monster hooks, and applies HP loss only when isCalculDamage is set;
 * HardValueCalculate turns accumulated stagger into a push, a flinch or a FellDown launch.
 * FellDown only prepares the flight, and UpdateMove then advances it every frame through Flying
 * and FlyEndInertia until LieOnGround or DieOnGround runs. Every method that reads network state
 * casts entity_state to CreatureStatePun, so Awake must have wrapped it before Start, Update or
 * any hit arrives. Update mirrors PropertiesInspector values into that state on the owner and
 * sends each change by RPC, copying them back on other clients, while OnPhotonSerializeView queues
 * the received positions that SyncPos reads.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;
using System;
using System.Collections.Generic;
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Solvenex
{
    public class Creature : Entity
    {
        /// <summary>
        /// Creates both attribute holders and an empty frame-to-stagger table, so
        /// HardValueCalculate and the save code never meet a null dictionary or holder;
        /// PreRestoreState replaces both holders again before a restore.
        /// </summary>
        public Creature()
            : base()
        {
            basicAttribute = new BasicAttribute();
            propertiesInspector = new PropertiesInspector();
            m_isFellDown = false;
            frame_hardValuePair = new Dictionary<int, int>();
        }
        //构造特性（通常在实体对象创建时调用）
        //用于初始化实体状态

        [SerializeField]
        protected Transform _rightFootTransform; //右脚节点transform
        /// <summary>
        /// Looks the right-foot node up lazily under "noumenon/Rfoot" on first use and caches it;
        /// if the node is absent the getter returns null and searches again on every later call.
        /// </summary>
        public Transform RightFootTransform
        {
            get
            {
                if (_rightFootTransform == null)
                {
                    _rightFootTransform = transform.Find("noumenon/Rfoot");
                }
                return _rightFootTransform;
            }
        }

        /// <summary>
        /// Baseline local x of the noumenon node, read once in Start; Shaking swings x around this
        /// value and writes it back when the shake ends, so any other sideways offset of that node
        /// is undone by the next shake.
        /// </summary>
        protected float m_body_startX; //主体本地x坐标

        //摆脱怪的AI查找
        private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool _canFindByMonsterAI = true;

        /// <summary>
        /// Update calls born() on the first frame the photon view is active while this is false;
        /// IsAlive reports true for an inactive view only until this becomes true.
        /// </summary>
        [System.NonSerialized]
        public bool isBorn = false; //实体对象是否已出生的标记

        /// <summary>
        /// Gates the owner's half of the property mirroring in Update: while false,
        /// PropertiesInspector changes are neither copied into the network state nor sent by RPC,
        /// so other clients keep the last values they received.
        /// </summary>
        [System.NonSerialized]
        public bool isUpdateCanSendRpc = true;

        //SyncPos
        private Queue<Vector3> m_NetFramePos = new Queue<Vector3>(); //缓存服务器最近的位置数据 //设为缓存五个数据就够了，没有发挥太大效果
        /// <summary>
        /// Seconds since the last received serialization packet; Update adds each frame's delta,
        /// OnPhotonSerializeView resets it to zero, and GetPredictPosition pushes its target
        /// further ahead the longer no packet arrives.
        /// </summary>
        private float deltaTimeFromLatestNetFrame = 0f;
        /// <summary>
        /// Counts consecutive SyncPos calls in which the received speed is exactly zero; once it
        /// exceeds 5, SyncPos falls back to SyncPos_Obsolete, and any nonzero speed resets it to 0.
        /// </summary>
        private float entSpdZero_frameCounter = 0f;

        //私有变量
        private float tugAtTime; //强制拉扯的时间计时器
        /// <summary>
        /// Scales how far GetPredictPosition extrapolates past the last received position: 0.5 adds
        /// only half of speed times elapsed time to the target control points.
        /// </summary>
        private float mineNextFrameFactor = 0.5f;

        /// <summary>
        /// Backing field of IsNeedChangeAnimWhenSyncPos; when true, both sync paths may switch to
        /// move or idle animation and turn the creature, otherwise they only move it and call
        /// SyncDir.
        /// </summary>
        private bool _isNeedChangeAnimWhenSyncPos;
        //硬直
        protected const int hardValueFrameLimit = 300; //硬值结算帧数限制  正常是8FPS
        /// <summary>
        /// Stagger values keyed by the Time.frameCount of the hit; HardValueCalculate sums only
        /// entries at most hardValueFrameLimit frames old, merges hits that land on the same frame
        /// into one entry, and clears the whole table after a launch or a triggered multi-hit
        /// reaction.
        /// </summary>
        protected Dictionary<int, int> frame_hardValuePair; //key:帧数 value:硬值
        [System.NonSerialized]
        public bool m_isCalculHardValue = true; //是否计算硬值
        /// <summary>
        /// Read by GetIsCanBeAttacked together with the body collider; when false, BeAttacked shows
        /// a zero and returns 0 unless the attack sets isIgnoreProtect, BeAttackedByDebuff returns
        /// 0, and wall impacts deal nothing.
        /// </summary>
        protected ObscuredBool m_isCanBeAttacked = true; //是否可以被攻击

        //受伤害时硬值达到特定大小时会触发的行为依赖的参数
        public int m_beAttackedHardValueBase = 1; //受伤害时硬值基准 待机等自发行为3，普通攻击或技能4（硬值判定在受伤执行完之后，自发行为被判定在前）（蹲伏5，被弹开也是5） （一些东西设的不是真的硬值，比如道具捡起来5，播放未知技能3，翻牌等）
        /// <summary>
        /// Copied into m_FellDownHardValue by born(); in add-up mode HardValueCalculate compares
        /// its running total against this field directly and requires the total to exceed it, not
        /// merely reach it.
        /// </summary>
        public int m_fellDownHadValueBase = 3; //受到硬值直接击飞(5以下才会被击飞)，如荆棘毒扎伤 击飞基准 5（击飞会吃掉受伤时的硬值）

        /// <summary>
        /// Selects between two stagger models in HardValueCalculate: false sums recent hits inside
        /// the frame window, true keeps running totals that reset only when a reaction fires.
        /// </summary>
        public bool m_isHardValueAddUp = false; //硬值是否会观察其他硬值来判定是否进入攻击或击飞动作
        /// <summary>
        /// Flinch threshold of the frame-window model; born() overwrites it with
        /// m_beAttackedHardValueBase, so the default 2 holds only until the first born().
        /// </summary>
        protected int m_beAttackedHardValue = 2; //受伤害时硬值
        /// <summary>
        /// Launch threshold of the frame-window model; born() overwrites it with
        /// m_fellDownHadValueBase, and a window total at or above it launches the creature through
        /// FellDown.
        /// </summary>
        protected int m_FellDownHardValue = 4; //击飞硬值
        /// <summary>
        /// Add-up model's flinch total; zeroed when it exceeds m_beAttackedHardValueBase and the
        /// flinch fires, or when a launch fires.
        /// </summary>
        protected int m_hardValueAddUp_beAttacked = 0; //硬值累计值
        /// <summary>
        /// When true, the second counted flinch in the frame-window model clears the stagger table
        /// and schedules the BeAttackedManyTimes message.
        /// </summary>
        public bool m_isClearHardValueWhenBeAttacked = false; //受伤害时硬值计算后是否摧毁硬值缓存
        /// <summary>
        /// Add-up model's launch total, also reachable through HardValueAddupFellDown; zeroed
        /// together with the flinch total when a launch fires.
        /// </summary>
        protected int m_hardValueAddUp_fellDown = 0; //硬直累计值
        /// <summary>
        /// Counts reactions; the frame-window model checks it against 2 and the add-up model
        /// against 4, and both reset it when their multi-hit reaction fires, as does a frame-window
        /// launch.
        /// </summary>
        protected int beAttackedTimes = 0; //受攻击次数

        //被击飞
        public int HardValueAddupFellDown
        {
            get
            {
                return m_hardValueAddUp_fellDown;
            }
            set
            {
                m_hardValueAddUp_fellDown = value;
            }
        }
        /// <summary>
        /// Base flight duration in seconds; FellDown scales it by distance and height, and
        /// FellDownTransion lengthens the landing bounce in proportion to how far flyTime exceeds
        /// it.
        /// </summary>
        protected float flyTimeBase = 0.45f; //飞行时间 0.5f 
                                             //flyTime越大 落地多次等效于击飞距离变远  参考猪妖弹道
        protected float flyTimeMax = 0.55f;
        /// <summary>
        /// FellDown multiplies this by (1 + distance / mass), so a 2-unit launch at mass 1 starts
        /// at 4 × 3 = 12.
        /// </summary>
        protected float flySpeedBase = 4f; //4.5f
                                           //击飞基础速度 水平最大速度 vertical修正（vertical时间更短速度更大（p=FΔt））
                                           //此系数越小预期击飞越低 越大则击飞越高 速度甚至影响到人物动画受击角度
        private enum FlyType
        {
            Vertical,
            Horizontal,
            None,
        }
        private FlyType flyType; //水平击飞和垂直击飞
        /// <summary>
        /// Direction handed to FellDown; Flying and FlyEndInertia multiply it by the current speed
        /// and add the result to moveHandler's offsets, and IsCanFly checks each of its signs
        /// against the blocked sides.
        /// </summary>
        protected Vector3 flyDir;
        protected float flyTime; //飞行时间
                                 //上升时间 参考猪妖弹道 目标距离与击飞时间
        protected float m_flyDis; //飞行距离
        /// <summary>
        /// Seconds since the launch began; Flying advances it, ends the flight when it reaches
        /// flyTime, and jumps it to 60% of flyTime on the first wall contact so the descent starts
        /// at once.
        /// </summary>
        protected float flyTimer; //飞行过程计时器
        /// <summary>
        /// Launch speed computed by FellDown; temp_flySpeed starts from it and during flight never
        /// drops below 65% of it.
        /// </summary>
        protected float flySpeed; //击飞速度
        /// <summary>
        /// Peak height above the starting noumenon height for Flying's sine arc; FellDown clamps it
        /// to 0–5.
        /// </summary>
        protected float flyHeight; //飞行高度 0.7
        protected float flyHeightBase = 0.8f;
        protected float flyHeightMax = 1f;
        /// <summary>
        /// Deceleration per second applied to temp_flySpeed during flight and the landing bounce;
        /// at 7, a speed of 12 loses 0.7 every 0.1 s.
        /// </summary>
        protected float fly_a = 7f; //击飞减速度
        [HideInInspector]
        public bool touchWall; //是否撞击墙壁
        //击飞之前 冲到身体前的位移 会导致 不按照不该穿过的方向运动而穿墙或把角色弹开
        protected float startFellDownDeltaY; //雪人因为看上去高度持续改变所以需要此项记录，计算高度，但需要放到Monster中 
        //参考 沙海里石头怪砸向自己的石头下落的高度曲线 为一条曲线 沙海石头小怪 雪人大怪Boss的击飞高度曲线都有不同做法
        protected float temp_flySpeed;

        //飞行末端惯性
        protected float floatHeight = 0.25f; //飞行结束后下落高度 0.25f  
        /// <summary>
        /// Landing bounce duration; FellDownTransion recomputes it from flyTime on every landing,
        /// starting from FloatDefautTime.
        /// </summary>
        protected float floatTime = 0.3f; //飞行结束后下落时间      
        protected const float FloatDefautTime = 0.3f; //飞行结束后下落默认时间
        /// <summary>
        /// True while FlyEndInertia rather than Flying drives the creature; set by FellDownTransion
        /// and cleared when the final slide ends or by StopFlyEndInertia.
        /// </summary>
        protected bool isFlyEndInertia = false;
        protected float floatTimer; //飞行结束后下落计时器
        /// <summary>
        /// Marks the final slide after the bounce: FlyEndInertia keeps adding constant-speed
        /// offsets for LastFlyEndInertia_time seconds, then ends the launch.
        /// </summary>
        protected bool isLastFlyEndInertia; //最后的惯性
        protected float LastFlyEndInertia_timer; //飞行结束后惯性的计时器
        /// <summary>
        /// Length of the final slide; the sync code also compares distances and speeds against this
        /// same 0.1 constant.
        /// </summary>
        protected const float LastFlyEndInertia_time = 0.1f; //飞行结束后惯性默认时间
        //参考 sci4 boss士兵 蓝色刺客 白色刺客的 飞行结束惯性差别
        //引入一个基础飞行结束惯性时间 修正 倍率等系数进行实际惯性时间结算
        //sci1 敌人没必要有飞行结束惯性

        //撞墙伤害
        public int AttackByWallDamge
        {
            get
            {
                return attackByWallDamge;
            }
        }
        /// <summary>
        /// Damage basis for a wall impact; HardValueCalculate overwrites it with the launch's
        /// fellDownDamage before calling FellDown, so the default 50 applies only to launches
        /// started elsewhere.
        /// </summary>
        protected int attackByWallDamge = 50; //撞墙伤害
        /// <summary>
        /// Percentage of attackByWallDamge dealt by BeAttackedByWall in integer maths: 70 × 10 /
        /// 100 = 7, and 70 × 50 / 100 = 35.
        /// </summary>
        protected int attackByWallDamgePercent = 70; //撞墙伤害参数 70
        /// <summary>
        /// Limits wall damage to once per launch; BeAttackedByWall sets it and FlyEndInertia clears
        /// it when the landing bounce ends.
        /// </summary>
        protected bool isAttackWall = false; //是否撞过墙

        protected bool m_isBeAttacked = false; //是否处于受攻击状态

        //实体受击退
        protected IEnumerator KnockBackUpdateIEnumerator;
        /// <summary>
        /// Length of one knock-back; KnockBackUpdate divides backDis by it to get the per-frame
        /// push, and KnockBack sets the base sync timers to the same value.
        /// </summary>
        private float knockTime = 0.1f; //击退时间
        private float jump_height = 0.12f; //击飞跳动高度
        /// <summary>
        /// Together with jump_height, defines the single half-sine hop that ShakingOfJump plays
        /// above bodyHeight.
        /// </summary>
        private float jump_time = 0.18f; //击飞跳动时间

        //实体受击震动效果
        private float start_height;
        /// <summary>
        /// Number of side flips before Shaking stops; with shakingTime 0.04 a shake lasts about 4 ×
        /// 0.04 = 0.16 s.
        /// </summary>
        private const int MaxShakingTime = 4; //震动最大次数
        private float shakingTime = 0.04f; //震荡时间参数(perhaps震幅)
        /// <summary>
        /// Horizontal amplitude of each shake pulse around m_body_startX.
        /// </summary>
        private float shakingOffsetX = 0.1f; //震荡时间参数2(perhaps震幅)

        /// <summary>
        /// Countdown set by SetBodyColliderHideTime; Update re-enables the noumenon BoxCollider2D
        /// when it reaches zero.
        /// </summary>
        private float boxCollider_hideTimer = 0f;

        /// <summary>
        /// FellDown divides the clamped launch distance by this, so mass 2 halves the distance that
        /// feeds flight speed and time.
        /// </summary>
        public float mass_base = 1f; //生物质量系数

        //攻击
        [System.NonSerialized]
        public float attack_damage_factor = 1f; //此生物的攻击伤害系数 增益攻击时使用 类似damage_factor

        //受击效果系数
        [System.NonSerialized]
        public float beAttacked_hardValue_factor = 1f;
        [System.NonSerialized]
        public float fellDown_hardValue_factor = 1f;

        [System.NonSerialized]
        public float attack_hardValue_factor = 1f;

        /// <summary>
        /// Found in Start under noumenon/damageObject; setDamageEffect writes the hit effect name
        /// into its DamageInfo and does nothing if the node or component is absent.
        /// </summary>
        protected Transform damageObject; //攻击判定节点 包含伤害组件等
        //动作
        private bool m_isCanRunLock = false;
        /// <summary>
        /// Backing field of IsCanRun, whose setter ignores writes while LockIsCanRun holds
        /// m_isCanRunLock.
        /// </summary>
        protected bool m_isCanRun = true;   //是否可以跑动    1连击受过命中时 也计入连击       
                                            //奔跑状态图 可以脱离奔跑状态即出奔跑状态 奔跑→tapDash，tapDash→入奔跑

        //移动速度
        protected CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat m_baseMoveSpeed_secret = 5f;
        /// <summary>
        /// MoveSpeed multiplies the base speed by this factor but never by more than 1.4.
        /// </summary>
        [System.NonSerialized]
        public float moveSpeed_factor = 1f;

        //动画播放速度
        protected float m_animatorSpeed_factor = 1f;
        [System.NonSerialized]
        public float baseAnimatorSpeedFactor = 1f;

        //攻击伤害系数
        [System.NonSerialized]
        public float damage_factor = 1f;

        //属性
        protected BasicAttribute basicAttribute;
        /// <summary>
        /// Cached in Start; Update pushes AnimatorSpeed into it whenever they differ, and
        /// UpdateDashFront and save/restore read its layer-0 state.
        /// </summary>
        protected Animator m_Animator;
        protected float m_attackDis;
        protected CreatureType m_creatureType;
        protected TeamType m_teamType;

        /// <summary>
        /// While set, UpdateMove calls Flying every frame; FlyEndInertia clears it when the final
        /// slide ends, and UpdateDashFront ends any dash while IsFellDown reports it.
        /// </summary>
        protected bool m_isFellDown; //是否被击飞

        //被击飞，被落石击中，被石头直接砸到，被撞墙，头部实际高度位置
        protected float bodyHeight;

        /// <summary>
        /// Resolved by getLastAttacker, so a projectile hit records the projectile's owner;
        /// doDamageStatistics credits the hero found on this transform.
        /// </summary>
        protected Transform lastAttacker = null; //最后攻击自身的的对象

        protected string last_beAttackedAction_name = null; //最后受攻击的动作类型
        protected string last_attack_prop = null; //最后受攻击的道具类型

        protected bool isFlyingObj = false; //是否是飞行物体，即受飞行物件攻击

        //计算实体属性：攻击 防御 暴击等
        public PropertiesInspector propertiesInspector;

        //前冲
        [System.NonSerialized]
        public bool isDashFont = false;
        [System.NonSerialized]
        public float dashFront_speed = 0f; //矢量
        [System.NonSerialized]
        public float dashFront_duration = 0f;
        /// <summary>
        /// Time into the current dash; UpdateDashFront ends the dash once it exceeds
        /// dashFront_duration and passes timer / duration to the MyAI curve.
        /// </summary>
        private float dashFront_timer = 0f;
        /// <summary>
        /// Zero means the dash moves along the facing on x only; a nonzero value moves on both axes
        /// along it. Owners clear it in DashFront, and other clients receive it through
        /// RpcSetDashDirInDashFront.
        /// </summary>
        [System.NonSerialized]
        public Vector2 dash_dir = Vector2.zero; //非isOwner的dashFront的实体 一定要知道isOwner实体 miniCtrl时运动的dir      

        //对话气泡
        [HideInInspector]
        public DialogBox dialogBox;
        /// <summary>
        /// Anchor passed to DialogBox.ShowContent, found in Start under noumenon/dialogBox.
        /// </summary>
        [HideInInspector]
        public Transform tip; //气泡出现的节点的位置信息
        [System.NonSerialized]
        public bool m_isTalking = false;

        //Debuff Resistance   Misc Emp Ice instant, Bleeding not affected, 冰冻抗性根据抗性多层叠加
        [SerializeField, EnumFlags(EnumFlagsAttribute.EnumValueType.Int32)]
        protected Debuff.DebuffTypeFlag _resistanceDebuff;

        /// <summary>
        /// Replaces the base state with a CreatureStatePun built from it; every cast of
        /// entity_state in this class depends on this having run first.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            //初始化实体状态
            entity_state = new CreatureStatePun(entity_state);
        }

        protected override void Start()
        {
            base.Start();
            // Lets both sync paths change animation and facing from the start.
            IsNeedChangeAnimWhenSyncPos = true;  //解决一个动画改变方向和位置问题

            // Throws if the creature has no "noumenon" child, since the second Find is called on
            // the first result.
            damageObject = transform.Find("noumenon").Find("damageObject");

            tip = transform.Find("noumenon/dialogBox");

            // Records the shake baseline before any hit can move the node sideways.
            m_body_startX = m_NoumenonTransform.transform.localPosition.x;

            m_Animator = GetComponent<Animator>();
            // Goes through the property setter, so an owner also sends the animator's starting
            // speed to the other clients.
            AnimatorSpeedFactor = m_Animator.speed;

            IsAlive = true;
        }
        /// <summary>
        /// Called by Update on the first active frame and callable again; resets both stagger
        /// thresholds from their base fields and records the resting noumenon height that flights,
        /// knock-backs and hops return to.
        /// </summary>
        public virtual void born()
        { //实体出生方法，在受击后可能会被再次调用
            isBorn = true;
            IsAlive = true;
            bodyHeight = m_NoumenonTransform.localPosition.y;
            //与受击方向、施加者、硬直实现创建等价
            //初始化硬直值，有些情况需要倍增硬直值
            m_beAttackedHardValue = m_beAttackedHardValueBase;
            m_FellDownHardValue = m_fellDownHadValueBase;
        }
        /// <summary>
        /// Marks death, then ends, detaches and deactivates each noumenon child whose name starts
        /// with "Debuff", so those objects outlive the creature; finally stops stagger handling and
        /// disables the noumenon collider so no further hits register.
        /// </summary>
        public virtual void die()
        { //实体死亡
            IsAlive = false;
            // Without the noumenon node there is nothing to clean up, so only IsAlive changes.
            if (m_NoumenonTransform == null)
            {
                return;
            }

            // 清除当前实体上的 debuff
            for (int i = m_NoumenonTransform.childCount - 1; i >= 0; i--)
            {
                // The loop runs from the last child down because detaching a child shifts the
                // indices of those after it.
                Transform child = m_NoumenonTransform.GetChild(i);
                if (child == null || !child.name.StartsWith("Debuff"))
                {
                    continue;
                }

                Debuff debuff = child.GetComponent<Debuff>();
                if (debuff != null)
                {
                    debuff.debuffOver();
                    debuff.transform.parent = null;
                    // Parks the detached debuff far away before hiding it, so a reused instance
                    // does not appear at the old spot.
                    debuff.transform.localPosition = new Vector3(100, 100, 0);
                    debuff.gameObject.SetActive(false); //将此debuff隐藏掉，再次生成时，如果池子中有前面一个消除的debuff，会直接再次使用
                }
            }
            m_isCalculHardValue = false;
            // The collider is disabled only if the noumenon has a Collider2D.
            if (m_NoumenonTransform.GetComponent<Collider2D>())
            {
                m_NoumenonTransform.GetComponent<Collider2D>().enabled = false;
            }
            //理应关闭Collider防止死亡实体可以接受攻击
        }

        /// <summary>
        /// Per-frame order: add to the time since the last packet, store the position from before
        /// base.Update moves the creature, and stop when there is no active photon view. With an
        /// active view it runs born() once, counts down the collider hide timer, syncs the noumenon
        /// height, mirrors PropertiesInspector in the direction that fits ownership, and applies
        /// AnimatorSpeed.
        /// </summary>
        protected override void Update()
        {
            deltaTimeFromLatestNetFrame += Time.deltaTime;

            // Written before base.Update so lastFrame_pos holds the position from before this
            // frame's movement.
            moveHandler.lastFrame_pos = transform.localPosition;

            base.Update();

            if (photonView == null || (!photonView.isActived))
            {
                return;
            }
            else
            {
                if (!isBorn) //若是实体的出生判定还未发生
                {
                    born(); //进行实体的出生函数调用
                }

                // The collider comes back only when the timer crosses zero this frame;
                // ReShowBodyCollider does it at once.
                if (boxCollider_hideTimer > 0f)
                {
                    boxCollider_hideTimer -= Time.deltaTime;
                    if (boxCollider_hideTimer <= 0f)
                    {
                        (m_NoumenonTransform.GetComponent<BoxCollider2D>()).enabled = true;
                    }
                }


                CreatureStatePun cur_state = (CreatureStatePun)entity_state;

                // Noumenon height sync is skipped without Pun or for chapter entities.
                if (isHasPun && photonView.isActived && !IsChapterEntity)
                {
                    if (IsOwner)
                    {
                        // The owner publishes its local noumenon height only when it changed.
                        if (isSyncNoumenon_y && m_NoumenonTransform != null && entity_state.noumenon_y != m_NoumenonTransform.localPosition.y)
                        {
                            entity_state.noumenon_y = m_NoumenonTransform.localPosition.y;
                        }
                    }
                    else
                    {
                        if (m_NoumenonTransform != null)
                        {
                            if (isSyncNoumenon_y)
                            {
                                Vector3 noumenon_localPow = m_NoumenonTransform.localPosition;

                                if (IsSyncPosUsingLerp)
                                {
                                    // The lerp rate grows with the last received height jump but
                                    // is held between 1.3 and 2.4 times syncNoumenonPosLerpFactor:
                                    // a 0.1 jump gives 0.5× and is raised to 1.3×, a 1.0 jump
                                    // gives 5× and is cut to 2.4×.
                                    float noumenon_lerp_factor = Mathf.Clamp(Mathf.Abs(entity_state.noumenon_y - entity_state.last_noumenon_y) / 0.2f * syncNoumenonPosLerpFactor, syncNoumenonPosLerpFactor * 1.3f, syncNoumenonPosLerpFactor * 2.4f);
                                    float noumenon_inter_lerp = Mathf.Lerp(noumenon_localPow.y, entity_state.noumenon_y, Time.deltaTime * noumenon_lerp_factor);
                                    noumenon_localPow.y = noumenon_inter_lerp;
                                }
                                else
                                {
                                    // Without lerp the received height is applied at once.
                                    noumenon_localPow.y = entity_state.noumenon_y;
                                }

                                m_NoumenonTransform.localPosition = noumenon_localPow;
                            }
                        }
                    }
                }

                // Other clients copy every property from the network state, so local writes to
                // PropertiesInspector on a non-owner are overwritten on the next frame.
                if (!IsOwner)
                {
                    //Not owner
                    if (propertiesInspector.maxHp != cur_state.creatureProperty.MaxHP)
                    {
                        propertiesInspector.maxHp = cur_state.creatureProperty.MaxHP;
                    }
                    if (propertiesInspector.attack != cur_state.creatureProperty.Attack)
                    {
                        propertiesInspector.attack = cur_state.creatureProperty.Attack;
                    }
                    if (propertiesInspector.defence != cur_state.creatureProperty.Defence)
                    {
                        propertiesInspector.defence = cur_state.creatureProperty.Defence;
                    }
                    if (propertiesInspector.critical != cur_state.creatureProperty.Critical)
                    {
                        propertiesInspector.critical = cur_state.creatureProperty.Critical;
                    }
                    if (propertiesInspector.WhiteHp != cur_state.creatureProperty.WhiteHp)
                    {
                        propertiesInspector.WhiteHp = cur_state.creatureProperty.WhiteHp;
                    }
                    if (propertiesInspector.CurrentHp != cur_state.currentHp)
                    {
                        propertiesInspector.CurrentHp = cur_state.currentHp;
                    }
                }
                else
                {
                    //is owner
                    if (isUpdateCanSendRpc)
                    {
                        // Each field is compared on its own, and only a changed one is written to
                        // the state and sent to the other clients as an attribute index plus
                        // value; a Hero's maximum and current HP changes also run the daily
                        // sacrifice check.
                        if (propertiesInspector.maxHp != cur_state.creatureProperty.MaxHP)
                        {
                            cur_state.creatureProperty.MaxHP = propertiesInspector.maxHp;
                            photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("creatureProperty.MaxHP"), propertiesInspector.maxHp });

                            if (this is Hero)
                            {
                                DailyTaskSacrifice();
                            }
                        }
                        if (propertiesInspector.attack != cur_state.creatureProperty.Attack)
                        {
                            cur_state.creatureProperty.Attack = propertiesInspector.attack;
                            photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("creatureProperty.Attack"), propertiesInspector.attack });
                        }
                        if (propertiesInspector.defence != cur_state.creatureProperty.Defence)
                        {
                            cur_state.creatureProperty.Defence = propertiesInspector.defence;
                            photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("creatureProperty.Defence"), propertiesInspector.defence });
                        }
                        if (propertiesInspector.critical != cur_state.creatureProperty.Critical)
                        {
                            cur_state.creatureProperty.Critical = propertiesInspector.critical;
                            photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("creatureProperty.Critical"), propertiesInspector.critical });
                        }
                        if (propertiesInspector.WhiteHp != cur_state.creatureProperty.WhiteHp)
                        {
                            cur_state.creatureProperty.WhiteHp = propertiesInspector.WhiteHp;
                            photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("creatureProperty.WhiteHp"), propertiesInspector.WhiteHp });
                        }
                        if (propertiesInspector.CurrentHp != cur_state.currentHp)
                        {
                            cur_state.currentHp = propertiesInspector.CurrentHp;
                            photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("currentHp"), propertiesInspector.CurrentHp });
                            if (this is Hero)
                            {
                                DailyTaskSacrifice();
                            }
                        }
                    }
                }

                // The animator speed follows AnimatorSpeed every frame, so changes must go through
                // AnimatorSpeedFactor rather than the Animator itself.
                if (m_Animator != null)
                {
                    if (m_Animator.speed != AnimatorSpeed)
                    {
                        m_Animator.speed = AnimatorSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// Runs rectifyPropertiesInspector when the daily Sacrifice task check passes; non-hero
        /// creatures return at once.
        /// </summary>
        private void DailyTaskSacrifice()
        {
            if (!(this is Hero))
            {
                return;
            }

            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Sacrifice))
            {
                rectifyPropertiesInspector();
            }
        }

        /// <summary>
        /// Writes six values in a fixed order and reads them back in that same order, so adding or
        /// moving a field must change both halves together. Reading keeps the previous noumenon
        /// height and animator state as the "last" values, records the new position in two queues,
        /// and resets the time since the last packet; an exception from a cast or the stream is
        /// logged, not thrown.
        /// </summary>
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Looks up the DDSystem on the "system" object if it is not set yet; it stays null
            // when no such object exists.
            if (ddSystem == null)
            {
                GameObject system = GameObject.Find("system");
                if (system != null)
                {
                    ddSystem = system.GetComponent<DDSystem>();
                }
            }

            try
            {
                CreatureStatePun cur_state = (CreatureStatePun)entity_state;

                if (stream.IsWriting)
                {
                    stream.SendNext(entity_state.rootDir);
                    stream.SendNext(entity_state.ent_speed);
                    // The position travels as a Vector2, so the receiver's ent_pos has z = 0.
                    stream.SendNext((Vector2)entity_state.ent_pos);
                    stream.SendNext(entity_state.noumenon_y);
                    stream.SendNext(cur_state.animator_cur_state);
                    stream.SendNext(cur_state.isAlive);
                }
                else
                {
                    entity_state.rootDir = (int)stream.ReceiveNext();
                    double timestamp = info.timestamp; //Has no effect
                    Vector2 speed = (Vector2)stream.ReceiveNext();
                    Vector3 remoteEntPos = (Vector2)stream.ReceiveNext();

                    entity_state.last_noumenon_y = entity_state.noumenon_y;

                    cur_state.animator_last_state = cur_state.animator_cur_state;
                    entity_state.noumenon_y = (float)stream.ReceiveNext();
                    cur_state.animator_cur_state = (int)stream.ReceiveNext();


                    cur_state.isAlive = (bool)stream.ReceiveNext();

                    // On the first packet the state is seeded with the received values, so the
                    // first queued sample is current rather than a default; afterwards each queued
                    // sample holds the previous packet's values.
                    if (m_OldNetworkPositions.Count == 0)
                    {
                        entity_state.ent_pos = remoteEntPos;
                        entity_state.time = timestamp;
                        entity_state.ent_speed = speed;
                    }
                    EstimateSpeedData latest = new EstimateSpeedData(entity_state.ent_pos, entity_state.time, entity_state.ent_speed);

                    m_OldNetworkPositions.Enqueue(latest);

                    //可移动实体
                    entity_state.ent_pos = remoteEntPos;
                    entity_state.time = timestamp; //Has no effect
                    entity_state.ent_speed = speed;

                    m_LastSerializeTime = PhotonNetwork.Time; //Has no effect


                    // Trims the speed-estimate history to m_OldNetworkPositions_size, dropping the
                    // oldest samples.
                    while (m_OldNetworkPositions.Count > m_OldNetworkPositions_size)
                    {
                        m_OldNetworkPositions.Dequeue();
                    }

                    //同步performance
                    isGetNewData = 0; //每收到1次服务器同步数据 计数器清 0

                    //SyncPos
                    deltaTimeFromLatestNetFrame = 0f; //从最近一次获取服务器变更数据到此时之间的时间差

                    // Keeps at most the 5 latest received positions; GetPredictPosition and
                    // SyncPos_Obsolete read its last two entries.
                    m_NetFramePos.Enqueue(entity_state.ent_pos);
                    if (m_NetFramePos.Count > 5)
                    {
                        m_NetFramePos.Dequeue();
                    }
                }
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogError(exc);
            }
        }

        //加入前冲效果
        protected override void UpdateMove()
        {
            //强制击飞并确保依赖的参数均已经初始化
            if (m_isFellDown)
            {
                // Flight runs first, so its offsets are added before UpdateDashFront and
                // base.UpdateMove run this frame.
                Flying(Time.deltaTime);
            }

            UpdateDashFront();

            //实体运动情况下确保相机跟随 唯一地方 还不是很够 因为有的时候一些action 就需要松开一段时间的运动
            if (ddSystem != null && ddSystem.camCtrl == null && DDSystem.MainCamera != null)
            {
                // Re-acquires the camera controller from the main camera whenever it is missing.
                ddSystem.camCtrl = DDSystem.MainCamera.GetComponent<CameraCtrl>();
            }

            if (ddSystem != null && ddSystem.camCtrl != null)
            {
                ddSystem.camCtrl.AvoidOutOfCamera();
            }

            // A dash must move even when movement is otherwise blocked, so m_isCanMove is forced
            // true only for the base call and restored right after it.
            bool tempIsCanMove = m_isCanMove;

            if (isDashFont)
            {
                m_isCanMove = true;
            }

            base.UpdateMove();

            m_isCanMove = tempIsCanMove;
        }

        /// <summary>
        /// Moves a copy owned by another client toward a predicted position. It falls back to
        /// SyncPos_Obsolete in PVE, after more than 5 zero-speed calls in a row, or when no
        /// recorder exists for the owner; otherwise it snaps straight to the GetPredictPosition
        /// result.
        /// </summary>
        protected override void SyncPos()
        {
            //统计持续速度为0的帧数
            if (entity_state.ent_speed == Vector2.zero)
            {
                // Counted per call, so the fallback threshold depends on how often SyncPos runs.
                entSpdZero_frameCounter++;
            }
            else
            {
                entSpdZero_frameCounter = 0f;
            }

            if (GameSettingMgr.singleton.gameMode == GameMode.PVE || entSpdZero_frameCounter > 5 || ddSystem.GetSpecificRecorder(photonView.OwnerActorNr) == null)
            {
                SyncPos_Obsolete();
            }
            else
            {
                Creature creature = this;

                Vector3 predictPos = GetPredictPosition(transform.position);
                predictPos.z = transform.position.z;

                // Steps under 0.01 do not move the creature; only the facing is synced.
                float distance = Vector2.Distance(predictPos, transform.position);
                if (distance >= 0.01f)
                {
                    if (IsNeedChangeAnimWhenSyncPos)
                    {
                        // Only states that allow sync, or idle, move; any other state switches to
                        // idle and stays where it is.
                        if (creature.IsCanSyncPos() || creature.IsInIdle())
                        {
                            if (creature.IsInIdle())
                            {
                                creature.ToMoveAnim();
                            }

                            // Turns only for a horizontal step of at least 0.28; smaller steps
                            // keep the synced facing, so jitter around zero does not flip the
                            // sprite.
                            if (predictPos.x != transform.position.x && Mathf.Abs(predictPos.x - transform.position.x) >= 0.28f)
                            {
                                changeDir(predictPos.x > transform.position.x ? 1 : -1);
                            }

                            else
                            {
                                SyncDir();
                            }

                            // A step longer than 0.1 forces the move animation even outside idle.
                            if (distance > LastFlyEndInertia_time)
                            { //0.1f
                                creature.ToMoveAnim();
                            }
                            transform.position = predictPos;
                        }
                        else
                        {
                            creature.ToIdleAnim();

                            SyncDir();
                        }
                    }
                    else
                    {
                        transform.position = predictPos;

                        SyncDir();
                    }
                }
                else
                {
                    SyncDir();
                }
            }
        }

        /// <summary>
        /// Older smoothing path: aims at the last received position plus the base extrapolation
        /// offset and walks toward it at a speed derived from received speeds. Without lerp it
        /// snaps to ent_pos; with lerp but an empty m_OldNetworkPositions it does nothing this
        /// frame.
        /// </summary>
        private void SyncPos_Obsolete()
        {
            if (IsSyncPosUsingLerp)
            {
                Vector3 extrapolatedPos = entity_state.ent_pos + GetExtrapolatedPositionOffset();

                Creature creature = this;

                if (m_OldNetworkPositions.Count != 0)
                {
                    //考察方向是否需要改变
                    Vector2 averageSpeed = GetAverageNetworkSpeed();
                    //对averageSpeed进行干扰
                    float delta_speed = averageSpeed.magnitude;

                    // Starts from the larger of the average and the latest speed and adds 10% when
                    // the latest is at least 1.1 times the average: average 3 and latest 4 give 4,
                    // then 4.4.
                    if (averageSpeed.magnitude < entity_state.ent_speed.magnitude)
                    {
                        delta_speed = entity_state.ent_speed.magnitude;
                    }
                    if (entity_state.ent_speed.magnitude >= averageSpeed.magnitude * 1.1f)
                    {
                        delta_speed *= 1.1f;
                    }


                    float distance = Vector2.Distance(transform.position, extrapolatedPos);

                    float Estimatespeed = 0;

                    // A stopped sender with a remaining gap still has to close it, so MoveSpeed,
                    // capped at m_max_Estimatespeed, becomes the floor.
                    if (delta_speed == 0 && distance > 0)
                    {
                        Estimatespeed = creature.MoveSpeed;
                    }

                    if (Estimatespeed > m_max_Estimatespeed)
                    {
                        Estimatespeed = m_max_Estimatespeed;
                    }

                    if (delta_speed < Estimatespeed)
                    {
                        delta_speed = Estimatespeed; //监视时会取m_OldNetworkPositions平均速度，导致怪物自动追击插值速度下去 跟不上
                    }
                    //控制移动速度不超出限制
                    if (delta_speed > m_max_Estimatespeed)
                    {
                        delta_speed = m_max_Estimatespeed;
                    }

                    // The capped speed is scaled by the base lerp factor before use.
                    delta_speed *= syncPosLerpFactor;

                    // When the two newest positions are within 0.02 and the latest speed is under
                    // 0.1, the sender counts as stopped and the copy does not move.
                    Vector3[] collections = m_NetFramePos.ToArray();
                    if (collections.Length > 2)
                    {
                        float dis = Vector2.Distance(collections[collections.Length - 1], collections[collections.Length - 2]);
                        if (dis < 0.02f && entity_state.ent_speed.magnitude < LastFlyEndInertia_time)
                        {
                            delta_speed = 0f; //否则飞行结束位于 拖拽过程中的上一帧和目标位置时 会四处乱跑
                        }
                    }

                    // More than 6 units from either the target or the current position, the copy
                    // teleports to ent_pos and keeps its own z.
                    if (Vector2.Distance(entity_state.ent_pos, extrapolatedPos) > 6f ||
                        Vector2.Distance(entity_state.ent_pos, transform.position) > 6f)

                    {
                        Vector3 now = entity_state.ent_pos;
                        now.z = transform.position.z;
                        transform.position = now;


                        return;
                    }

                    // Moves at most speed × deltaTime toward the target, never past it.
                    Vector3 _result = Vector2.MoveTowards(transform.position, extrapolatedPos, Time.deltaTime * delta_speed);
                    _result.z = transform.position.z;

                    float lenA = Vector2.Distance(_result, transform.position);
                    if (lenA >= 0.01f)
                    {
                        // The animation and turning rules match SyncPos, applied to this step
                        // instead of the predicted point.
                        if (IsNeedChangeAnimWhenSyncPos)
                        {
                            if (creature.IsCanSyncPos() || creature.IsInIdle())
                            {
                                if (creature.IsInIdle())
                                {
                                    creature.ToMoveAnim();
                                }

                                if (_result.x != transform.position.x && Mathf.Abs(_result.x - transform.position.x) >= 0.28f)
                                {
                                    changeDir(_result.x > transform.position.x ? 1 : -1);
                                }
                                else
                                {
                                    SyncDir();
                                }

                                if (lenA > LastFlyEndInertia_time) //0.1f
                                {
                                    creature.ToMoveAnim(); //必须,否则不转身会无限吃同步时间
                                }


                                //展示performance
                                transform.position = _result;
                            }
                            else
                            {
                                creature.ToIdleAnim();

                                SyncDir();
                            }
                        }
                        else
                        {
                            transform.position = _result;

                            SyncDir();
                        }
                    }
                    else
                    {
                        SyncDir();
                    }
                }
            }
            else
            {
                // Without lerp the copy takes the received position directly every frame.
                transform.position = entity_state.ent_pos;

                SyncDir();
            }
        }

        /// <summary>
        /// Builds four control points from the current position, the last received position and the
        /// received speed, and returns a point on their cubic Bezier curve. It falls back to
        /// ent_pos plus the base extrapolation when there is no recorder or fewer than 3 stored
        /// positions or net frame times.
        /// </summary>
        private Vector3 GetPredictPosition(Vector2 currentPosition)
        {
            //预测位置一定得是实时待插值目标点就对了 不能夹杂历史的

            if (tugAtTime > 0)
            {
                // Counts down the 0.1 s after a forced pull during which no further pull is made.
                tugAtTime -= Time.deltaTime;
            }

            Vector3[] collections = m_NetFramePos.ToArray();

            // The recorder belongs to the creature's owning client and supplies packet arrival
            // times.
            MyPhotonNetRecorder recorder = ddSystem.GetSpecificRecorder(photonView.OwnerActorNr); //客户端获取 其他客户端的链接 从而获取特定信息
            if (recorder == null)
            {
                return entity_state.ent_pos + GetExtrapolatedPositionOffset();
            }
            double[] netFrameTime = recorder.m_NetFrameTime.ToArray();


            if (collections.Length < 3 || netFrameTime.Length < 3)
            {
                return entity_state.ent_pos + GetExtrapolatedPositionOffset();
            }

            //强行拉扯目标 如异步 导致先受硬直 相匹配的只有方向 且应当由servers计算 client仅做同步表现 出现延迟导致干扰 阈值需要调整到足够大
            if (Vector2.Distance(currentPosition, entity_state.ent_pos) > 4f && IsAlive && tugAtTime <= 0)
            {
                // More than 4 units off while alive and outside the cooldown, the copy is pulled
                // straight to ent_pos, a warning is logged, and the cooldown starts.
                UnityEngine.Debug.LogWarning("强制拉扯  " + currentPosition.ToString() + "   " + entity_state.ent_pos.ToString());
                tugAtTime = LastFlyEndInertia_time;
                return entity_state.ent_pos;
            }

            //SyncVelocity 要根据实际的速度算通过网络传过来的数据可能异步 速度要跟上目标点
            Vector2 delta_speed = entity_state.ent_speed;

            // Vertical speed is boosted by 30% before extrapolation.
            delta_speed.y *= 1.3f;

            // Average time between received packets, taken from the owner's recorder.
            float netInterval = recorder.GetAverageNetInterval();

            Vector2 pos_0 = currentPosition;
            Vector2 pos_1 = currentPosition + delta_speed * Time.deltaTime;

            // pos_0 and pos_1 are the current position and one frame ahead; pos_2 projects the
            // last received position by speed × (average interval + time since the last packet) ×
            // 0.5, and pos_3 adds half a frame more. Example: speed (4, 0), interval 0.1 and 0.05
            // s since the packet give pos_2 = last + (0.3, 0).
            Vector2 pos_2 = collections[collections.Length - 1] + delta_speed * ((netInterval) + deltaTimeFromLatestNetFrame) * mineNextFrameFactor;

            Vector2 pos_3 = pos_2 + delta_speed * Time.deltaTime * mineNextFrameFactor;

            // At t = 0.25 the control points weigh about 0.42, 0.42, 0.14 and 0.016, so each frame
            // the copy moves only part of the way toward the projected target.
            float generalfactor = 0.25f; //0.25 //内在目标的平衡系数
            // When the sender has nearly stopped, t drops to 0.01, which leaves about 97% of the
            // weight on the current position and stops the drift.
            if (Vector2.Distance(collections[collections.Length - 1], collections[collections.Length - 2]) < 0.02f && delta_speed.magnitude < LastFlyEndInertia_time)
            {
                generalfactor = 0.01f;
            }

            return SmoothMove(pos_0, pos_1, pos_2, pos_3, generalfactor);
        }

        /// <summary>
        /// Evaluates the cubic Bezier curve through pos_0..pos_3 in expanded polynomial form at
        /// parameter dt; dt 0 returns pos_0 and dt 1 returns pos_3, and the A terms are the
        /// Bernstein coefficients regrouped by power of dt.
        /// </summary>
        private Vector2 SmoothMove(Vector2 pos_0, Vector2 pos_1, Vector2 pos_2, Vector2 pos_3, float dt)
        {
            //我们是3阶贝塞尔曲线，即3次曲线，次方越高的曲线越平滑
            Vector2 predictPos = Vector2.zero;
            float A2_x = pos_3.x - 3 * pos_2.x + 3 * pos_1.x - pos_0.x;
            float A1_x = 3 * pos_2.x - 6 * pos_1.x + 3 * pos_0.x;
            float A0_x = 3 * pos_1.x - 3 * pos_0.x;
            float D_x = pos_0.x;
            float A2_y = pos_3.y - 3 * pos_2.y + 3 * pos_1.y - pos_0.y;
            float A1_y = 3 * pos_2.y - 6 * pos_1.y + 3 * pos_0.y;
            float A0_y = 3 * pos_1.y - 3 * pos_0.y;
            float D_y = pos_0.y;

            predictPos.x = A2_x * Mathf.Pow(dt, 3) + A1_x * dt * dt + A0_x * dt + D_x;
            predictPos.y = A2_y * Mathf.Pow(dt, 3) + A1_y * dt * dt + A0_y * dt + D_y;

            return predictPos;
        }

        public bool IsNeedChangeAnimWhenSyncPos
        {
            get
            {
                return _isNeedChangeAnimWhenSyncPos;
            }
            set
            {
                _isNeedChangeAnimWhenSyncPos = value;
            }
        }

        /// <summary>
        /// The base class always allows sync movement; subclasses override it to hold a copy in
        /// place.
        /// </summary>
        public virtual bool IsCanSyncPos()
        {
            return true;
        }
        /// <summary>
        /// Empty in this class; both sync paths call it before moving an idle copy or after a step
        /// longer than 0.1.
        /// </summary>
        public virtual void ToMoveAnim()
        {
            //若是Monster，且处于攻击状态中，则强制跳出
        }
        /// <summary>
        /// Empty in this class; both sync paths call it when IsCanSyncPos and IsInIdle are both
        /// false.
        /// </summary>
        public virtual void ToIdleAnim()
        {
            //在Monster内运行，切入Idle动作
        }
        /// <summary>
        /// Returns false here, so without an override only IsCanSyncPos decides whether a copy may
        /// move.
        /// </summary>
        public virtual bool IsInIdle()
        {
            return false;
        }

        public virtual void DebuffTrigger(Debuff debuff)
        {
            //常驻更新debuff状态的函数（包括硬直等的实现）
        }

        public virtual void SetIsCanBeAttacked(bool isCan)
        {
            //是否可以被攻击调控
            m_isCanBeAttacked = isCan;
        }

        /// <summary>
        /// Both the flag and BodyCollider must be on, so disabling BodyCollider also makes this
        /// report false.
        /// </summary>
        public bool GetIsCanBeAttacked()
        {
            //获取是否可以被攻击的状态调控参数（如开关碰撞箱）
            return (bool)m_isCanBeAttacked && BodyCollider.enabled;
        }

        //BeAttacked
        public virtual int BeAttackedByDebuff(int damage, Debuff.DebuffType debuffType, Transform attacker = null)
        {
            //此项是debuff击中的伤害方法函数
            if (!IsAlive)
            {
                return 0;
            }

            // damage_factor scales debuff damage before the protection check: 20 at factor 1.5
            // gives 30.
            int realDamage = damage;
            realDamage = (int)(damage_factor * realDamage);  //伤害的体现

            if (!(bool)m_isCanBeAttacked)
            {
                return 0;
            }

            // The number is shown at the scaled amount, before the clamp below reduces it.
            DamageValueShow(-realDamage, false, debuffType); //进行伤害飘字效果 最先进行 免得出事后看不见了

            // Debuff damage never kills: it is capped at CurrentHp − 1, so a creature at 1 HP
            // takes 0 and one at 30 HP takes 29 from a 50 hit.
            if (propertiesInspector.CurrentHp <= realDamage)
            {
                realDamage = propertiesInspector.CurrentHp - 1;
                if (realDamage < 0)
                {
                    realDamage = 0;
                }
            }

            if (realDamage > 0)
            {
                // Goes through the owner-only HP path, so on other clients HP changes only through
                // the synced state.
                DamageCalculateByDebuff(realDamage); //进行受伤处理
            }

            if (attacker != null)
            {
                if (this is Hero)
                {
                    Hero my_hero = this as Hero;
                    // Received damage is recorded as the smaller of the damage and the HP left
                    // after it was applied.
                    StatisticsData.Instance.GetStatisticsPersonalData(my_hero.GetStatID()).received_damage += (realDamage <= my_hero.propertiesInspector.CurrentHp) ? realDamage : my_hero.propertiesInspector.CurrentHp;
                }
                else if (this is Monster)
                {
                    Hero heroObj = attacker.GetComponent<Hero>();
                    if (heroObj != null)
                    {
                        StatisticsData.Instance.GetStatisticsPersonalData(heroObj.GetStatID()).total_damage += realDamage;
                    }
                }
            }

            // Listeners receive the negated facing as the hit direction.
            gameObject.BroadcastMessage("CreatureBeAttacked", -getDir(), SendMessageOptions.DontRequireReceiver);
            return realDamage;
        }

        //服务器客户端都会调用他 一个计算 一个纯调用
        public virtual int BeAttacked(AttackInfo atk_info, float back_dis, bool isCalculDamage)
        {
            // Dead creatures take nothing and return 0 before any field or AttackInfo value is
            // touched.
            if (!IsAlive)
            {
                return 0;
            }

            int origin_damage = atk_info.origin_damage;
            bool isCritial = atk_info.isCritial;
            int hard_value = atk_info.hard_value;
            Transform attacker = atk_info.attacker;

            last_beAttackedAction_name = atk_info.action_name;
            isFlyingObj = atk_info.isFlyingObj;

            // A projectile hit is credited to the projectile's owner.
            lastAttacker = getLastAttacker(attacker);

            last_attack_prop = atk_info.prop_name;

            //伤害计算
            //被暴击的伤害以1.5倍在此之上 给个伤害下限为原本的1/7+2点伤害
            int pureDamage = calPureDamange(origin_damage, propertiesInspector.defence, damage_factor, isCritial, 1.5f);

            // The AttackInfo is filled before the hooks run, so they see the computed real_damage,
            // the knock direction (LEFT for positive back_dis) and this creature as injurer;
            // isCanBeAttacked carries isCalculDamage.
            atk_info.origin_damage = origin_damage;
            atk_info.real_damage = pureDamage;
            atk_info.hard_value = hard_value;
            atk_info.isCritial = isCritial;
            atk_info.attack_dir = (back_dis > 0 ? DIR.LEFT : DIR.RIGHT);
            atk_info.injurer = transform;
            atk_info.attacker = attacker; //确认重新写入信息
            atk_info.isCanBeAttacked = isCalculDamage;

            //伤害必要性加工
            int realDamage = doBeforeBeAttacked(ref atk_info, back_dis, isCalculDamage);

            Vector3 damage_pos = getDamageValuePosition(back_dis, attacker);

            // Protection is checked after the hooks, so shield, counter and chain effects still
            // run on a protected creature, which then only shows a 0.
            if (!(atk_info.isIgnoreProtect) && !(bool)m_isCanBeAttacked)
            {
                DamageValueShow(0, back_dis > 0 ? 1 : -1, isCritial, damage_pos);
                return 0;
            }

            // Only the computing side shows the number and removes HP; both sides still record
            // statistics and run the after-hooks with the same realDamage.
            if (isCalculDamage)
            {
                DamageValueShow(-realDamage, back_dis > 0 ? 1 : -1, isCritial, damage_pos); //进行伤害飘字效果 最先进行 免得出事后看不见了
                DamageCalculate(realDamage);
            }

            doDamageStatistics(attacker, realDamage); //伤害统计

            doAfterBeAttacked(atk_info);

            // The sign of back_dis becomes the direction sent to listeners.
            gameObject.BroadcastMessage("CreatureBeAttacked", back_dis > 0 ? 1 : -1, SendMessageOptions.DontRequireReceiver);

            return realDamage;
        }

        /// <summary>
        /// Returns the attacker itself, or the owner of a FlyingObj when it has one; a null
        /// attacker gives null.
        /// </summary>
        private Transform getLastAttacker(Transform attacker)
        {
            Transform lastAttacker = null;
            if (attacker != null)
            {
                lastAttacker = attacker;
                if (attacker.GetComponent<FlyingObj>() != null)
                {
                    if (attacker.GetComponent<FlyingObj>().GetOwner())
                    {
                        lastAttacker = attacker.GetComponent<FlyingObj>().GetOwner();
                    }
                }
            }

            return lastAttacker;
        }

        /// <summary>
        /// Defence divides damage by 1 + defence / 35, a crit multiplies by criticalFactor, then a
        /// floor of attackerDamage / 7 + 2 (integer division) applies before the creature's own
        /// factor. Example: 100 damage, defence 35, crit 1.5 gives 50, then 75, above the floor of
        /// 16; without a crit, defence 700 gives 4, raised to 16. The floor comes before
        /// myDamageFactor, so a factor below 1 can push the result under it.
        /// </summary>
        private int calPureDamange(int attackerDamage, int myDefence, float myDamageFactor, bool isCritical, float criticalFactor)
        {
            int pureDamage = (int)(attackerDamage / (1f + myDefence / 35f));

            if (isCritical)
            {
                pureDamage = (int)(pureDamage * criticalFactor);
            }
            int minDamage = attackerDamage / 7 + 2;
            if (pureDamage < minDamage)
            {
                pureDamage = minDamage;
            }
            pureDamage = (int)(myDamageFactor * pureDamage);

            return pureDamage;
        }

        /// <summary>
        /// Runs the hero-side reductions in a fixed order: subscriber hook (Hero only), counter
        /// stance, shield parry, then spirit chain; each takes the previous result, and the final
        /// value is written back to attackInfo.real_damage.
        /// </summary>
        private int heroBaseDamageBefore(ref AttackInfo attackInfo, float backDistance, bool isCalculDamage)
        {
            HeroBase heroBase = (HeroBase)this;
            int realDamage = attackInfo.real_damage;
            if (this is Hero)
            {
                // The hook may change attackInfo.real_damage, so the value is read again
                // afterwards.
                heroDamageBeforeHandle(ref attackInfo);
                realDamage = attackInfo.real_damage;
            }
            if (heroBase.isCanCounterAttack)
            {
                realDamage = shieldCounter(realDamage, 0, backDistance);
            }
            if (heroBase.isDefenseByShield)
            {
                realDamage = shieldParrying(realDamage, attackInfo.hard_value, backDistance, attackInfo.attacker);
            }

            if (heroBase.isChainOfSpirit)
            {
                realDamage = doChainOfSpirit(realDamage, isCalculDamage, heroBase);
            }


            attackInfo.real_damage = realDamage;
            return realDamage;
        }

        private int doChainOfSpirit(int damage, bool isCalculDamage, HeroBase temp_heroBase)
        {
            int realDamage = damage;
            // The chain needs the creature to be attackable, at least 5 damage, and the computing
            // side.
            if (m_isCanBeAttacked && (damage >= 5) && isCalculDamage)
            {
                HeroBase otherHeroBase = null;
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    HeroBase heroBase = ddSystem.heros[i];
                    // Picks the first other hero in ddSystem.heros within 8 units as measured by
                    // MyMath.DistanceYHalf.
                    if (heroBase != null && heroBase != temp_heroBase && MyMath.DistanceYHalf(heroBase.transform.position, transform.position) < 8f)
                    {
                        otherHeroBase = heroBase;
                        break;
                    }
                }
                if (otherHeroBase != null)
                {
                    // Example: 100 damage becomes 90 − 30 = 60 for this hero, and the other hero
                    // takes 30 as Confused debuff damage only if it has more than 30 HP.
                    realDamage = (int)(damage * 0.9f);
                    int debuffDamage = (int)(damage * 0.3f);
                    realDamage -= debuffDamage;
                    if (otherHeroBase.propertiesInspector.CurrentHp > debuffDamage)
                    {
                        otherHeroBase.BeAttackedByDebuff(debuffDamage, Debuff.DebuffType.Confused);
                    }
                }
            }
            return realDamage;
        }

        /// <summary>
        /// Applies only when backDistance and facing have opposite signs. Strength up to 20 keeps
        /// 30% + 1 and makes a non-boss monster attacker with a flinch threshold under 100 recoil
        /// through AntiInjuryByShield; 21–49 keeps 50% + 1; 50 or more is not reduced. Example: 40
        /// damage gives 13 at strength 10 and 21 at strength 30.
        /// </summary>
        private int shieldParrying(int damage, int attackStrength, float backDistance, Transform attacker, float damageFactor = 0.3f)
        {
            int realDamage = damage;
            if (backDistance * getDir() < 0)
            {
                if (attackStrength <= 20)
                {
                    if (this is Hero)
                    {
                        Hero temp_hero = this as Hero;
                        // A Hero's controller shakes with a strength equal to the attack's stagger
                        // value.
                        ddSystem.joystickCtrl.ShakeJoystick(temp_hero.GetInputDevice(), 0.3f, attackStrength);
                    }
                    realDamage = (int)(damage * damageFactor) + 1;
                    if (attacker != null)
                    {
                        Monster temp_monster = attacker.GetComponent<Monster>();
                        if ((temp_monster != null) && !temp_monster.m_isBoss && (temp_monster.m_beAttackedHardValue < 100))
                        {
                            temp_monster.AntiInjuryByShield();
                        }
                    }
                }
                else if (attackStrength < 50)
                {
                    if (this is Hero)
                    {
                        Hero temp_hero = this as Hero;
                        ddSystem.joystickCtrl.ShakeJoystick(temp_hero.GetInputDevice(), 0.3f, attackStrength);
                    }
                    realDamage = (int)(damage * 0.5f) + 1;
                }
            }
            return realDamage;
        }

        /// <summary>
        /// With the factor 0 passed by heroBaseDamageBefore, a hit from that side deals nothing and
        /// triggers CounterAttack through DoCounterAttack.
        /// </summary>
        private int shieldCounter(int damage, float damageFactor, float backDistance)
        {
            int realDamage = damage;
            if (backDistance * getDir() < 0)
            {
                realDamage = (int)(realDamage * damageFactor);
                DoCounterAttack();
            }
            return realDamage;
        }

        private void heroDamageBeforeHandle(ref AttackInfo attackInfo)
        {
            CharacterBeAttackedSub.GetInstance().CharacterBeAttacked(attackInfo);
        }

        /// <summary>
        /// The subscriber may rewrite real_damage on the AttackInfo, and that value is returned.
        /// </summary>
        private int monsterDamageBefore(ref AttackInfo attackInfo)
        {
            MonsterBeAttackedSub.Instance.beAttackedBefore(attackInfo);
            return attackInfo.real_damage;
        }

        /// <summary>
        /// Returns the damage number offset relative to the creature. For a boss with a known
        /// attacker it is the midpoint between the attacker's weapon collider and the body
        /// collider, made relative with localPosition; otherwise the body collider centre moved 0.3
        /// toward the knock-back side.
        /// </summary>
        private Vector3 getDamageValuePosition(float back_dis, Transform attacker)
        {
            Vector3 damage_pos = Vector3.zero;
            if ((this is Monster) && (GetComponent<Monster>() as Monster).m_isBoss && attacker != null)
            {
                BoxCollider2D wpBoxCol = attacker.Find("noumenon/damageObject").GetComponent<BoxCollider2D>();
                if (wpBoxCol != null)
                {
                    BoxCollider2D bodyBoxCol = m_NoumenonTransform.GetComponent<BoxCollider2D>();
                    Vector3 wpCenter = wpBoxCol.bounds.center;
                    Vector3 bodyCenter = bodyBoxCol.bounds.center;

                    damage_pos = new Vector3((wpCenter.x + bodyCenter.x) / 2, (wpCenter.y + bodyCenter.y) / 2, 0f);
                    damage_pos -= transform.localPosition;
                }
                else
                {
                    damage_pos = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.center - transform.position;
                    damage_pos.x += back_dis > 0 ? 0.3f : -0.3f;
                }
            }
            else
            {
                damage_pos = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.center - transform.position;
                damage_pos.x += back_dis > 0 ? 0.3f : -0.3f;
            }

            return damage_pos;
        }

        /// <summary>
        /// After their hooks, heroes are scaled by ddSystem.MonsterDamageFactor and monsters by
        /// HeroDamageFactor; any other creature keeps real_damage unchanged.
        /// </summary>
        private int doBeforeBeAttacked(ref AttackInfo attackInfo, float backDistance, bool isCalculDamage)
        {
            int realDamage = attackInfo.real_damage;
            if (this is HeroBase)
            {
                realDamage = heroBaseDamageBefore(ref attackInfo, backDistance, isCalculDamage);
                realDamage = (int)(realDamage * ddSystem.MonsterDamageFactor);
            }
            else if (this is Monster)
            {
                realDamage = monsterDamageBefore(ref attackInfo);
                realDamage = (int)(realDamage * ddSystem.HeroDamageFactor);
            }
            return realDamage;
        }

        /// <summary>
        /// For a hero victim, damage received is capped at the HP left and a hero attacker gets
        /// credit; for a monster victim, credit goes to a hero attacker or, failing that, to the
        /// OwnerHero of an ExtraObjInNet. It reads the lastAttacker field that BeAttacked resolved,
        /// not the raw attacker.
        /// </summary>
        private void doDamageStatistics(Transform attacker, int realDamage)
        {
            if (this is Hero)
            {
                Hero my_hero = this as Hero;
                StatisticsData.Instance.GetStatisticsPersonalData(my_hero.GetStatID()).received_damage += (realDamage <= my_hero.propertiesInspector.CurrentHp) ? realDamage : my_hero.propertiesInspector.CurrentHp;
                if (attacker != null)
                {
                    Hero lastHeroAttacker = lastAttacker.GetComponent<Hero>();
                    if (lastHeroAttacker != null)
                    {
                        StatisticsData.Instance.GetStatisticsPersonalData(lastHeroAttacker.GetStatID()).total_damage += realDamage;
                    }
                }
            }
            else if (this is Monster)
            {
                if (attacker != null)
                {
                    Hero lastHeroAttacker = lastAttacker.GetComponent<Hero>();
                    if (lastHeroAttacker == null)
                    {
                        ExtraObjInNet lastObj = lastAttacker.GetComponent<ExtraObjInNet>();
                        if (lastObj != null)
                        {
                            lastHeroAttacker = lastObj.OwnerHero;
                        }
                    }
                    if (lastHeroAttacker != null)
                    {
                        StatisticsData.Instance.GetStatisticsPersonalData(lastHeroAttacker.GetStatID()).total_damage += realDamage;
                    }
                }
            }
        }

        private void doAfterBeAttacked(AttackInfo attackInfo)
        {
            // The hooks get a clone, so their changes do not reach the caller's AttackInfo; only
            // HeroBase creatures run them.
            AttackInfo attackInfoClone = attackInfo.Clone();
            if (this is HeroBase)
            {
                CharacterBeAttackedAfterSub.GetInstance().CharacterBeAttackedAfter(attackInfoClone);
            }
        }

        /// <summary>
        /// Shows a damage number computed with the same formula as calPureDamange (crit factor 1.5)
        /// without changing HP, stagger or statistics; a protected creature shows 0.
        /// </summary>
        public void BeAttackedLie(AttackInfo atk_info, float back_dis)
        {
            //只显示伤害 没有硬直 没有击飞
            if (!IsAlive)
            {
                return;
            }

            int origin_damage = atk_info.origin_damage;
            bool isCritial = atk_info.isCritial;
            Transform attacker = atk_info.attacker;
            //伤害计算
            int realDamage = (int)(origin_damage / (1f + propertiesInspector.defence / 35f));

            if (isCritial)
            {
                realDamage = (int)(realDamage * 1.5f);
            }
            int _minDamage = origin_damage / 7 + 2;
            if (realDamage < _minDamage)
            {
                realDamage = _minDamage;
            }
            realDamage = (int)(damage_factor * realDamage);

            // Uses the same offset rules as getDamageValuePosition.
            Vector3 damage_pos = Vector3.zero;
            if ((this is Monster) && (GetComponent<Monster>() as Monster).m_isBoss && attacker != null)
            {
                BoxCollider2D wpBoxCol = attacker.Find("noumenon/damageObject").GetComponent<BoxCollider2D>();
                if (wpBoxCol != null)
                {
                    BoxCollider2D bodyBoxCol = m_NoumenonTransform.GetComponent<BoxCollider2D>();
                    Vector3 wpCenter = wpBoxCol.bounds.center;
                    Vector3 bodyCenter = bodyBoxCol.bounds.center;

                    damage_pos = new Vector3((wpCenter.x + bodyCenter.x) / 2, (wpCenter.y + bodyCenter.y) / 2, 0f);
                    damage_pos -= transform.localPosition;
                }
                else
                {
                    damage_pos = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.center - transform.position;
                    damage_pos.x += back_dis > 0 ? 0.3f : -0.3f;
                }
            }
            else
            {
                damage_pos = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.center - transform.position;
                damage_pos.x += back_dis > 0 ? 0.3f : -0.3f;
            }

            if (!(bool)m_isCanBeAttacked)
            {
                DamageValueShow(0, back_dis > 0 ? 1 : -1, isCritial, damage_pos);
                return;
            }
            else
            {
                DamageValueShow(-realDamage, back_dis > 0 ? 1 : -1, isCritial, damage_pos); //进行伤害飘字效果 最先进行 免得出事后看不见了
            }
        }
        /// <summary>
        /// Applies a hit computed elsewhere and received as a JSON string: the damage goes straight
        /// to DamageCalculate without defence, then either RpcBeAttackDie runs or a knock-back
        /// plays, with a flinch when b_a is set. A missing key throws from the dictionary lookup.
        /// </summary>
        [PunRPC]
        protected void RpcBeAttacked(string attackInfoStr)  //hotFix
        {
            Dictionary<string, object> attackInfoData = Json.Deserialize(attackInfoStr) as Dictionary<string, object>;

            int realDamage = Convert.ToInt32(attackInfoData["a_d"]);
            bool isCritial = Convert.ToBoolean(attackInfoData["a_c"]);
            int hardvalue = Convert.ToInt32(attackInfoData["a_h"]);
            float back_dis = Convert.ToSingle(attackInfoData["a_b"]);

            float fellDownDis = Convert.ToSingle(attackInfoData["a_f_d"]);
            float fellDownHeight = Convert.ToSingle(attackInfoData["a_f_h"]);
            float fellDownDirx = Convert.ToSingle(attackInfoData["a_f_x"]);
            float fellDownDiry = Convert.ToSingle(attackInfoData["a_f_y"]);
            Vector3 fellDownDir = new Vector3(fellDownDirx, fellDownDiry, 0);

            string beAttackEffect = Convert.ToString(attackInfoData["a_e"]);
            string beAttackEffectDetail = Convert.ToString(attackInfoData["a_e_d"]);

            bool isSelfAnimStop = Convert.ToBoolean(attackInfoData["b_a"]);
            bool IsAliveExpect = Convert.ToBoolean(attackInfoData["i_a"]);

            DamageCalculate(realDamage);

            // Dies when HP ran out here or when the sender already expected death, even if the
            // local HP is still above zero.
            if (!IsAlive || !IsAliveExpect)
            {
                RpcBeAttackDie(fellDownDir, fellDownDis, hardvalue, fellDownHeight);

            }
            else
            {
                if (isSelfAnimStop)
                {
                    BeAttacked();
                    KnockBack(back_dis);
                }
                else
                {
                    KnockBack(back_dis);
                }

            }

            // Messages, hit effects and the colour flash are skipped while a hit animation is
            // already playing; empty effect names are skipped too.
            if (!IsInBeAttackedAnim())
            {
                SendMessage("CreatureBeAttacked", back_dis > 0 ? 1 : -1, SendMessageOptions.DontRequireReceiver);
                SendMessage("CreatureBeAttackedHardValue", hardvalue, SendMessageOptions.DontRequireReceiver);

                if (!beAttackEffect.Equals(""))
                {
                    ShowEffect(beAttackEffect, back_dis > 0 ? 1 : -1);
                }
                if (!beAttackEffectDetail.Equals(""))
                {
                    ShowEffect(beAttackEffectDetail, back_dis > 0 ? 1 : -1);
                }

                // Enemies and players flash with the same colour settings; neutral creatures do
                // not flash.
                if (this.MyCreateureType == CreatureType.Enemy)
                {
                    ddSystem.beAttackedColorSys.ctrlBeAttackedColor(transform, ddSystem.beAttackedColorSys.beAttackedColor, ddSystem.beAttackedColorSys.beAttackedColor_duration);
                }
                else if (this.MyCreateureType == CreatureType.Player)
                {
                    ddSystem.beAttackedColorSys.ctrlBeAttackedColor(transform, ddSystem.beAttackedColorSys.beAttackedColor, ddSystem.beAttackedColorSys.beAttackedColor_duration);
                }
            }

            if (m_NoumenonTransform != null)
            {
                if (m_bodyCollider != null)
                {
                    Vector3 damage_pos = Vector3.zero;
                    damage_pos = m_bodyCollider.bounds.center - transform.position;
                    damage_pos.x += back_dis > 0 ? 0.3f : -0.3f;

                    // The number is shown only when the body collider exists, offset 0.3 toward
                    // the knock-back side.
                    DamageValueShow(-realDamage, back_dis > 0 ? 1 : -1, isCritial, damage_pos); //进行伤害飘字效果 最先进行 免得出事后看不见了
                }
            }

            if (this is HeroBase)
            {
                HeroBase tempHeroBase = (HeroBase)this;
                // Passes damage of 3 or more on to the spirit chain while the hero is attackable.
                if (m_isCanBeAttacked && tempHeroBase.isChainOfSpirit && realDamage >= 3)
                {
                    tempHeroBase.OtherTriggerChainOfSpirit(realDamage);
                }
            }
        }

        protected virtual void RpcBeAttackDie(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {

        }

        //效果表现 击飞效果
        private void ShowEffect(string effect_name, int dir)
        {
            // Takes an effect from the manager, places it 0.15 behind the hit direction and 0.1
            // lower, raises every child except "shadow" to a tenth of the body height above the
            // collider centre, and mirrors it for dir −1 by negative z scale and a 180° y
            // rotation.
            GameObject effect = ddSystem.effectsMgr.getEffectByName(effect_name);
            if (effect == null)
            {
                return;
            }

            Vector3 offset = Vector3.zero;
            offset.x = transform.position.x;
            offset.x -= dir * 0.15f;
            offset.y = transform.position.y;
            offset.y -= 0.1f;

            effect.transform.position = offset;
            Vector3 _offset_1 = offset;
            _offset_1.y = m_bodyCollider.bounds.center.y + m_bodyCollider.bounds.size.y / 10f;

            for (int i = 0; i < effect.transform.childCount; i++)
            {
                Transform child = effect.transform.GetChild(i);
                if (!child.name.Equals("shadow"))
                {
                    child.position = _offset_1;
                }
            }

            if (dir == 1)
            {
                Vector3 localScale = effect.transform.localScale;
                localScale.z = 1;
                effect.transform.localScale = localScale;
                effect.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                if (effect.GetComponent<Entity>())
                {
                    effect.GetComponent<Entity>().changeDir(1);
                }

            }
            else
            {
                Vector3 localScale = effect.transform.localScale;
                localScale.z = -1;
                effect.transform.localScale = localScale;
                effect.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));

                if (effect.GetComponent<Entity>())
                {
                    effect.GetComponent<Entity>().changeDir(-1);
                }
            }
        }


        /// <summary>
        /// Turns an incoming stagger value into a push, a flinch or a launch. A hero shielding
        /// toward the attack only recoils (strength up to 20) or recoils and flinches (21–49) and
        /// skips accumulation; a hero with a two-handed melee weapon in a common attack or special
        /// action, or praying, still accumulates but cannot flinch.
        /// </summary>
        protected void HardValueCalculate(int hardValue, float backDis, Vector3 fellDownDir, float fellDownDis, int fellDownDamage, float fellDownHeight = 0.8f)
        {
            if (!IsAlive)
            {
                return;
            }
            bool isAbleToResponseAttackReponse = true;
            if (this is Hero)
            {
                if (backDis * getDir() < 0 && GetComponent<Hero>().isDefenseByShield)
                {
                    //盾挡反馈 盾挡只看 攻击来的方向
                    if (hardValue <= 20)
                    {
                        KnockBack(backDis);
                        return;
                    }
                    else if (hardValue < 50)
                    {
                        KnockBack(backDis);
                        BeAttacked();
                        beAttackedTimes++;
                        return;
                    }
                }

                HeroAnim heroAnim = GetComponent<HeroAnim>();
                if (((Hero)this).Weapon && ((Hero)this).Weapon.category == Equipment.EquipCategory.TWO_HANDED_MELEE)
                {
                    if (heroAnim.isCommonAttack() || heroAnim.isSpecialAction())
                    {
                        isAbleToResponseAttackReponse = false;
                    }
                }
                if (heroAnim.IsPraying())
                {
                    isAbleToResponseAttackReponse = false;
                }
            }
            // Frame-window model: total = this hit + every stored hit at most 300 frames old. With
            // thresholds 1 and 3, a hit of 2 gives 2, flinches and is stored; another 2 within 300
            // frames gives 4, launches and clears the table.
            if (!m_isHardValueAddUp)
            {
                int curFrameCound = Time.frameCount;
                int totals = hardValue;
                List<int> remove_keys = new List<int>();
                bool isOperated = false;
                foreach (int key in frame_hardValuePair.Keys)
                {
                    if (curFrameCound - key <= hardValueFrameLimit)
                    {
                        totals += frame_hardValuePair[key];
                    }
                    else
                    {
                        remove_keys.Add(key);
                    }
                }

                // A launch takes priority over a flinch, and attackByWallDamge takes the launch
                // damage so a later wall impact uses it.
                if (totals >= m_FellDownHardValue)
                {
                    isOperated = true;
                    attackByWallDamge = fellDownDamage;
                    FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
                }
                else if (totals >= m_beAttackedHardValue && isAbleToResponseAttackReponse)
                {
                    BeAttacked();
                    KnockBack(backDis);
                    beAttackedTimes++;
                    // A second flinch only triggers the delayed multi-hit reaction when
                    // m_isClearHardValueWhenBeAttacked is set.
                    if (beAttackedTimes >= 2 && m_isClearHardValueWhenBeAttacked)
                    {
                        isOperated = true;
                        StartCoroutine(BeAttackedManyTimesDelay());
                    }
                }
                else
                {
                    // Below both thresholds, or when the hero cannot flinch, the hit still pushes.
                    KnockBack(backDis);
                }

                // After a reaction the table and the counter reset and this hit is not stored.
                if (isOperated)
                {
                    beAttackedTimes = 0;
                    frame_hardValuePair.Clear();
                    return;
                }
                else
                {
                    // Hits on the same frame share one entry, so their values add up.
                    if (frame_hardValuePair.ContainsKey(curFrameCound))
                    {
                        frame_hardValuePair[curFrameCound] += hardValue;
                    }
                    else
                    {
                        frame_hardValuePair.Add(curFrameCound, hardValue);
                    }
                    // Expired keys are removed after the loop, since a Dictionary cannot change
                    // while it is enumerated.
                    foreach (int key in remove_keys)
                    {
                        frame_hardValuePair.Remove(key);
                    }
                }
            }
            else
            {
                // Add-up model: ignored while IsBeAttackedOrFellDown reports a reaction; otherwise
                // both totals grow and must exceed the base values. With bases 1 and 3, hits of 1
                // go: total 1 push, 2 flinch (flinch total reset), 3 push, 4 launch (both reset),
                // and that fourth hit also schedules BeAttackedManyTimes.
                if (IsBeAttackedOrFellDown())
                {
                    return;
                }
                m_hardValueAddUp_beAttacked += hardValue;
                m_hardValueAddUp_fellDown += hardValue;
                if (m_hardValueAddUp_fellDown > m_fellDownHadValueBase)
                {
                    m_hardValueAddUp_fellDown = 0;
                    m_hardValueAddUp_beAttacked = 0;
                    attackByWallDamge = fellDownDamage;
                    FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
                }
                else if (m_hardValueAddUp_beAttacked > m_beAttackedHardValueBase)
                {
                    m_hardValueAddUp_beAttacked = 0;
                    BeAttacked();
                    KnockBack(backDis);
                }
                else
                {
                    KnockBack(backDis);
                }
                // Every hit in this model counts, whatever reaction it caused.
                beAttackedTimes++;
                if (beAttackedTimes >= 4)
                {
                    beAttackedTimes = 0;
                    StartCoroutine(BeAttackedManyTimesDelay());
                }
            }
        }

        /// <summary>
        /// Returns false here, so without an override the add-up model never skips a hit.
        /// </summary>
        protected virtual bool IsBeAttackedOrFellDown()
        {
            return false;
        }

        /// <summary>
        /// Waits 0.6 s, then sends BeAttackedManyTimes to this object's components; a missing
        /// receiver is not an error.
        /// </summary>
        private IEnumerator BeAttackedManyTimesDelay()
        {
            yield return new WaitForSeconds(0.6f);
            SendMessage("BeAttackedManyTimes", SendMessageOptions.DontRequireReceiver);
        }

        public void DoCounterAttack()
        {
            CounterAttack();
        }

        /// <summary>
        /// Flinch plus a zero-distance knock-back, which still plays the hop and the shake; it also
        /// counts toward beAttackedTimes.
        /// </summary>
        public void AntiInjuryByShield()
        { //怪物盾挡到了此英雄的攻击后应收到 的行为
          //如 盾挡到了自身英雄的攻击 应触发被击动作 和击退
            beAttackedTimes++;
            BeAttacked();
            KnockBack(0f);
        }

        public virtual void HardValueHandle(int hardValue, float backDis, Vector3 fellDownDir, float fellDownDis, int fellDownDamage = 10, float fellDownHeight = 0.8f)
        {
            //子类决定
        }

        /// <summary>
        /// Sends the value to a DamageValue obtained from ddSystem.damageValueMgr with the given
        /// offset and direction; callers pass negative values for damage and 0 for a blocked hit.
        /// </summary>
        public virtual void DamageValueShow(int damage, int dir, bool isCritical, Vector3 pos, Debuff.DebuffType debuffType = Debuff.DebuffType.None)
        {
            DamageValue.DamageValueInfo attacker_info = new DamageValue.DamageValueInfo();
            attacker_info.offset = pos;
            attacker_info.dir = dir;
            attacker_info.isCritial = isCritical;
            attacker_info.debuffType = debuffType;
            ddSystem.damageValueMgr.GetDamageValue().Init(damage, transform, attacker_info, 0, -1);
        }
        public virtual void DamageValueShow(int damage, bool isCritical = false, Debuff.DebuffType debuffType = Debuff.DebuffType.None)
        {
            // Places the number 0.3 behind the facing and takes the direction from the sign of the
            // z scale.
            Vector3 damage_pos = BodyCollider.bounds.center - transform.position;
            damage_pos.x += getDir() > 0 ? -0.3f : 0.3f;
            int dir = transform.localScale.z > 0 ? -1 : 1;
            DamageValue.DamageValueInfo attacker_info = new DamageValue.DamageValueInfo();
            attacker_info.offset = damage_pos;
            attacker_info.dir = dir;
            attacker_info.isCritial = isCritical;
            attacker_info.debuffType = debuffType;
            ddSystem.damageValueMgr.GetDamageValue().Init(damage, transform, attacker_info, 0, -1);
        }
        /// <summary>
        /// Shows the number first, then applies the same damage through DamageCalculate.
        /// </summary>
        public virtual void DamageCalculate(int damage, int dir, bool isCritical, Vector3 damage_pos)
        {
            DamageValueShow(-damage, dir, isCritical, damage_pos);
            DamageCalculate(damage);
        }
        public virtual void DamageCalculateByDebuff(int damage, AttackInfo attackInfo = null)
        {
            // Only the photon view's owner changes HP here; other clients receive the result
            // through the synced state.
            if (photonView.IsMine)
            {
                int realHpDamage = damage - propertiesInspector.WhiteHp;
                if (realHpDamage > 0)
                {
                    propertiesInspector.CurrentHp -= realHpDamage;
                    propertiesInspector.WhiteHp = 0;
                }
                else
                {
                    propertiesInspector.WhiteHp -= damage;
                }

                if (propertiesInspector.CurrentHp <= 0)
                {
                    IsAlive = false;
                }
            }
        }
        public virtual void DamageCalculate(int damage)
        {
            // White HP absorbs damage first and only the excess reaches CurrentHp: with 20 white,
            // 50 damage takes 30 from HP and empties the white pool, while 10 damage leaves 10
            // white.
            int realHpDamage = damage - propertiesInspector.WhiteHp;
            if (realHpDamage > 0)
            {
                propertiesInspector.CurrentHp -= realHpDamage;
                propertiesInspector.WhiteHp = 0;
            }
            else
            {
                propertiesInspector.WhiteHp -= damage;
            }

            // HP at or below 0 sets IsAlive false, and a dead Monster cannot be set back through
            // that setter.
            if (propertiesInspector.CurrentHp <= 0)
            {
                IsAlive = false;
            }
        }

        //击飞
        protected virtual void FellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {
            // Inputs are clamped first (distance 0–3, height 0–5), so the mass divides the clamped
            // distance.
            fellDownDis = Mathf.Clamp(fellDownDis, 0f, 3f);
            fellDownHeight = Mathf.Clamp(fellDownHeight, 0f, 5f);
            if (m_NoumenonTransform == null)
            {
                m_NoumenonTransform = transform.Find("noumenon");
            }
            flyDir = fellDownDir;

            m_flyDis = fellDownDis;
            // A launch along the facing direction sets moveHandler.needTurn.
            if (getDir() * flyDir.x > 0)
            {
                moveHandler.needTurn = true;
            }
            // The arc starts at the current noumenon height, not bodyHeight, and still ends at
            // bodyHeight.
            startFellDownDeltaY = m_NoumenonTransform.localPosition.y;
            flyHeight = fellDownHeight;
            fellDownDis /= mass_base;
            // Example: distance 2 at mass 1 gives speed 4 × 3 = 12 and time 0.45 × 1.25 = 0.5625;
            // below 1 unit the time shrinks linearly, so 0.5 gives 0.225.
            flySpeed = flySpeedBase * (1 + fellDownDis / 1f);

            if (fellDownDis < 1f)
            {
                flyTime = flyTimeBase * fellDownDis;
            }
            else
            {
                flyTime = flyTimeBase * (1 + (fellDownDis - 1) / 4f);
            }

            flyType = FlyType.Horizontal; //默认
            // Higher launches need a longer minimum time, growing more slowly per unit as height
            // rises: height 0.8 gives 0.36, 1.5 gives 0.5625, 2.5 gives 0.75 and 4 about 0.94.
            float minFlyTime = 0;
            if (flyHeight < 1f)
            {
                minFlyTime = flyTimeBase * flyHeight;
            }
            else if (flyHeight < 2f)
            {
                minFlyTime = flyTimeBase * (1 + (flyHeight - 1) / 2f);
            }
            else if (flyHeight < 3f)
            {
                minFlyTime = flyTimeBase * (1.5f + (flyHeight - 2) / 3f);
            }
            else
            {
                minFlyTime = flyTimeBase * (1.83f + (flyHeight - 3) / 4f);
            }

            // Example: distance 0.5 (time 0.225) at height 0.8 (minimum 0.36) becomes a Vertical
            // launch lasting 0.36, while distance 2 keeps 0.5625 and stays Horizontal.
            if (flyTime < minFlyTime)
            {
                flyTime = minFlyTime;
                flyType = FlyType.Vertical;
            }

            temp_flySpeed = flySpeed;

            // Sets the base class's sync timers from the flight: reset timer 0.2, lerp boost for
            // 80% and extrapolation for 40% of flyTime.
            ResetSyncPosTimer = 0.2f;
            SyncPosLerpFactor_Increasing_Duration = flyTime * 0.8f;
            ExtrapolatedPosition_Duration = flyTime * 0.4f;
        }

        /// <summary>
        /// Drives the launch each frame until flyTimer reaches flyTime, then hands over to
        /// FellDownTransion, after which later calls go to FlyEndInertia.
        /// </summary>
        protected virtual void Flying(float deltaTime)
        {
            if (!isFlyEndInertia)
            {
                flyTimer += deltaTime;

                Vector3 _noumLocalPos = m_NoumenonTransform.localPosition;
                //飞行真正完成
                if (flyTimer >= flyTime)
                {
                    // Landing shows dust, starts the bounce and, for heroes, shakes the camera and
                    // a Hero's controller before snapping to bodyHeight.
                    ShowFog(10, transform.localPosition);
                    FellDownTransion();

                    if (this is HeroBase)
                    {
                        ddSystem.camCtrl.Shake();
                        if (this is Hero)
                        {
                            (this as Hero).ShakeJoystick(0.3f);
                        }
                    }

                    _noumLocalPos.y = bodyHeight;
                    m_NoumenonTransform.localPosition = _noumLocalPos;
                    return;
                }

                // Movement continues while the flight direction is open, and in PVP modes with
                // destroyItemAtFlying even when it is blocked.
                if (IsCanFly() || (ddSystem.pvpMgr.getIsPVPMode && ddSystem.pvpMgr.pvpMode.destroyItemAtFlying))
                {
                    float _zoomY = 0f;
                    // Height follows sin(π · t / flyTime), rising to flyHeight above the start
                    // height at mid-flight; the second half is rescaled so the arc ends at
                    // bodyHeight, and both formulas give flyHeight + start at the midpoint, so
                    // there is no jump.
                    if (flyTimer <= flyTime * 0.5f)
                    {
                        _zoomY = Mathf.Sin(flyTimer / flyTime * Mathf.PI) * flyHeight + startFellDownDeltaY;
                    }
                    else
                    {
                        _zoomY = Mathf.Sin(flyTimer / flyTime * Mathf.PI) * (flyHeight + startFellDownDeltaY - bodyHeight) + bodyHeight;
                    }
                    _noumLocalPos.y = _zoomY;

                    m_NoumenonTransform.localPosition = _noumLocalPos;

                    // Speed decays by fly_a per second but not below 65% of the launch speed; from
                    // 12 it stops at 7.8.
                    temp_flySpeed -= fly_a * deltaTime;
                    if (temp_flySpeed < flySpeed * 0.65f)
                    {
                        temp_flySpeed = flySpeed * 0.65f;
                    }

                    // Speed times direction is added to the offsets without a deltaTime factor
                    // here.
                    Vector3 offset = flyDir * temp_flySpeed;

                    moveHandler.offset_x += offset.x;
                    moveHandler.offset_y += offset.y;
                }
                else
                {
                    // On the first blocked frame only, the wall deals its damage and the timer
                    // jumps to 60% of flyTime so the fall begins at once.
                    if (!touchWall)
                    {
                        touchWall = true;
                        Vector3 damage_pos = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.center - transform.position;
                        //撞墙数据
                        BeAttackedByWall(flyDir.x > 0 ? 1 : -1, damage_pos);
                        if (flyTimer <= flyTime * 0.6f)
                        {
                            flyTimer = flyTime * 0.6f;
                        }
                    }
                }
            }
            else
            {
                FlyEndInertia();
            }
        }
        /// <summary>
        /// Reports false when any axis the flight moves along is blocked on that side in
        /// moveHandler; a zero component is never blocked.
        /// </summary>
        private bool IsCanFly()
        {
            if (!moveHandler.canLeft && flyDir.x < 0)
            {
                return false;
            }
            if (!moveHandler.canRight && flyDir.x > 0)
            {
                return false;
            }
            if (!moveHandler.canUp && flyDir.y > 0)
            {
                return false;
            }
            if (!moveHandler.canDown && flyDir.y < 0)
            {
                return false;
            }
            return true;
        }
        protected void FellDownTransion()
        {
            //击飞结束计时器进入结束阶段
            isFlyEndInertia = true;
            floatTimer = 0f;
            isLastFlyEndInertia = false;
            // The bounce keeps 60% of the flight speed, held between 1 and 10.
            temp_flySpeed = UnityEngine.Mathf.Clamp(temp_flySpeed * 0.6f, 1f, 10f);
            floatTime = FloatDefautTime;
            // Longer flights give longer, higher bounces. Example: flyTime 0.5625 gives floatTime
            // 0.3 × 1.25 = 0.375 and floatHeight 0.25 + 0.7 × 0.25 = 0.425; flights of 0.45 or
            // less keep 0.3 and 0.25.
            if (flyTime > flyTimeBase)
            {
                floatTime = FloatDefautTime * (1 + (flyTime - flyTimeBase) / flyTimeBase);
            }
            floatHeight = 0.25f + 0.7f * (floatTime - FloatDefautTime) / FloatDefautTime;

            // Both base sync timers cover the whole bounce.
            ResetSyncPosTimer = floatTime;
            SyncPosLerpFactor_Increasing_Duration = floatTime;
        }

        public void StopFlyEndInertia()
        {
            isFlyEndInertia = false;
        }

        protected virtual void LieOnGround()
        {

        }

        protected virtual void DieOnGround()
        {

        }

        /// <summary>
        /// Two phases: a sine bounce of floatHeight over floatTime with a decaying slide (floor
        /// 0.5), then a 0.1 s slide at the remaining constant speed, after which the launch ends
        /// and LieOnGround or DieOnGround runs according to IsAlive.
        /// </summary>
        protected void FlyEndInertia()
        {
            if (!isLastFlyEndInertia)
            {
                floatTimer += Time.deltaTime;
                Vector3 _noumLocalPos = m_NoumenonTransform.localPosition;
                //飞行结束动作完成
                if (floatTimer >= floatTime)
                {
                    // The bounce ends at bodyHeight with dust, and wall damage is re-armed for the
                    // next launch.
                    _noumLocalPos.y = bodyHeight;
                    m_NoumenonTransform.localPosition = _noumLocalPos;
                    ShowFog(10, transform.localPosition);
                    isAttackWall = false;
                    isLastFlyEndInertia = true;

                    LastFlyEndInertia_timer = 0;
                    return;
                }
                float _zoomY = Mathf.Sin(floatTimer / floatTime * Mathf.PI) * floatHeight + bodyHeight;
                _noumLocalPos.y = _zoomY;
                m_NoumenonTransform.localPosition = _noumLocalPos;

                if (IsCanFly())
                {
                    temp_flySpeed -= fly_a * Time.deltaTime;

                    if (temp_flySpeed <= 0.5f)
                    {
                        temp_flySpeed = 0.5f;
                    }
                    Vector3 offset = temp_flySpeed * flyDir;

                    moveHandler.offset_x += offset.x;
                    moveHandler.offset_y += offset.y;
                }
            }
            else
            {
                LastFlyEndInertia_timer += Time.deltaTime;

                // Ending clears all launch flags before the ground hook runs, so that hook can
                // start a new launch cleanly.
                if (LastFlyEndInertia_timer >= LastFlyEndInertia_time)
                {
                    m_isFellDown = false;
                    isFlyEndInertia = false;

                    isLastFlyEndInertia = false;

                    LastFlyEndInertia_timer = 0;
                    if (IsAlive)
                    {
                        LieOnGround();
                    }
                    else
                    {
                        DieOnGround();
                    }
                }
                else
                {
                    //惯性
                    if (IsCanFly())
                    {
                        Vector3 offset = temp_flySpeed * flyDir;

                        moveHandler.offset_x += offset.x;
                        moveHandler.offset_y += offset.y;
                    }
                }
            }
        }

        //撞墙受伤害
        protected virtual void BeAttackedByWall(int dir, Vector3 damage_pos)
        {
            // No wall damage for a dead creature, a second impact in the same launch, or a
            // protected creature.
            if (!IsAlive)
            {
                return;
            }

            if (isAttackWall)
            {
                return;
            }

            if (!(bool)m_isCanBeAttacked)
            {
                return;
            }

            isAttackWall = true;
            // Deals a percentage of the launch damage, then shows the number through
            // DamageCalculate.
            int realDamage = attackByWallDamgePercent * attackByWallDamge / 100;

            DamageCalculate(realDamage, dir, false, damage_pos);

            //撞击表现
            Vector3 hitPos = m_NoumenonTransform.position - new Vector3(dir * 0.2f, 0f, 0f);
            // Dust appears 0.2 back from the wall side, and the camera shakes for every creature
            // type.
            ShowFog(10, hitPos);
            ddSystem.camCtrl.Shake();

            if (this is Hero)
            {
                Hero npcCore = this as Hero;
                ddSystem.joystickCtrl.ShakeJoystick(npcCore.GetInputDevice(), 0.3f);
            }
        }

        //被攻击表示
        public bool IsBeAttacked
        {
            get
            {
                return m_isBeAttacked;
            }
        }
        /// <summary>
        /// Only sets the flag in this class; subclasses may add the hit animation.
        /// </summary>
        public virtual void BeAttacked()
        {
            m_isBeAttacked = true;
        }
        public virtual bool IsInBeAttackedAnim()
        {
            return false;
        }

        public virtual void CounterAttack()
        {
        }

        //实体受到攻击的击退
        protected virtual void KnockBack(float backDis)
        {
            // A new knock-back replaces a running one, so pushes never stack; the shake always
            // starts, even at zero distance.
            if (KnockBackUpdateIEnumerator != null)
            {
                StopCoroutine(KnockBackUpdateIEnumerator);
            }
            KnockBackUpdateIEnumerator = KnockBackUpdate(backDis);
            ResetSyncPosTimer = knockTime;
            ExtrapolatedPosition_Duration = knockTime;
            StartCoroutine(KnockBackUpdateIEnumerator);

            ToShaking();
        }

        private IEnumerator KnockBackUpdate(float backDis)
        {
            float knockTimer = 0f;
            // Example: backDis 0.3 adds 3 to moveHandler.offset_x on each frame of the roughly 0.1
            // s push.
            float speed = backDis / knockTime;
            // Waits for the end of the first frame before moving.
            yield return new WaitForEndOfFrame();
            while (true)
            {
                knockTimer += Time.deltaTime;
                if (knockTimer >= knockTime)
                {

                    Vector3 _noumLocalPos = m_NoumenonTransform.localPosition;
                    _noumLocalPos.y = bodyHeight;
                    m_NoumenonTransform.localPosition = _noumLocalPos;
                    break;
                }


                // A hop of 0.14 at the midpoint, ending at bodyHeight.
                float _zoomY = Mathf.Sin(knockTimer / knockTime * Mathf.PI) * 0.14f;

                Vector3 noumLocalPos = m_NoumenonTransform.localPosition;
                noumLocalPos.y = _zoomY + bodyHeight;

                m_NoumenonTransform.localPosition = noumLocalPos;

                // The sideways push applies only while the side it moves toward is open; the hop
                // plays regardless.
                if (backDis > 0 && moveHandler.canRight || backDis < 0 && moveHandler.canLeft)
                {

                    moveHandler.offset_x += speed;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        protected virtual void ToShaking()
        {
            StartCoroutine(Shaking());
        }
        protected virtual void ToJumping()
        {
            StartCoroutine(ShakingOfJump());
        }

        /// <summary>
        /// Clamping the timer on the last step makes sin(π) place the node at bodyHeight before the
        /// loop ends.
        /// </summary>
        private IEnumerator ShakingOfJump()
        {
            float jump_timer = 0f;
            while (true)
            {
                jump_timer += Time.deltaTime;

                if (jump_timer >= jump_time)
                {
                    jump_timer = jump_time;
                }
                float _noumLocalPosY = jump_height * Mathf.Sin(jump_timer / jump_time * Mathf.PI);

                Vector3 noumLocalPos = m_NoumenonTransform.localPosition;
                noumLocalPos.y = _noumLocalPosY + bodyHeight;
                m_NoumenonTransform.localPosition = noumLocalPos;
                //保底
                if (jump_timer >= jump_time)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Swings the noumenon x in half-sine pulses of shakingOffsetX, switching side every
        /// shakingTime, and restores m_body_startX after MaxShakingTime switches; each step also
        /// sets the node's z to 0.
        /// </summary>
        private IEnumerator Shaking()
        {
            float shakingTimer = 0f;
            int times = 0;
            int dir = 1;

            while (true)
            {
                shakingTimer += Time.deltaTime;
                if (shakingTimer >= shakingTime)
                {
                    shakingTimer = 0f;
                    times++;
                    dir *= -1;
                }

                //震动的频率
                float _localX_pos = dir * Mathf.Sin(shakingTimer / shakingTime * Mathf.PI) * shakingOffsetX + m_body_startX;
                //水平方向
                m_NoumenonTransform.localPosition = new Vector3(_localX_pos, m_NoumenonTransform.localPosition.y, 0f);
                if (times >= MaxShakingTime)
                {
                    Vector3 noumLocalPos = m_NoumenonTransform.localPosition;
                    noumLocalPos.x = m_body_startX;
                    m_NoumenonTransform.localPosition = noumLocalPos;
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        protected void ShowFog(int count, Vector3 pos)
        {
            for (int i = 0; i < count; i++)
            {
                // Each puff is scattered up to 0.8 sideways and between 0.3 below and 0.2 above
                // the given point.
                float offsetX = UnityEngine.Random.Range(-0.8f, 0.8f);
                float offsetY = UnityEngine.Random.Range(-0.3f, 0.2f);
                Vector3 effectPos = pos;
                effectPos.x += offsetX;
                effectPos.y += offsetY;
                GameObject effect = ddSystem.effectsMgr.getEffectByName("JumpOnGroundEffect", effectPos, 5);
                effect.transform.localPosition = effectPos;
            }
        }

        /// <summary>
        /// Disables the collider now and keeps the longer of the pending and requested hide times:
        /// hiding for 1 s and then 0.5 s still waits the full 1 s.
        /// </summary>
        public void SetBodyColliderHideTime(float time)
        {
            (m_NoumenonTransform.GetComponent<BoxCollider2D>()).enabled = false;
            if (time > boxCollider_hideTimer)
            {
                boxCollider_hideTimer = time;
            }
        }

        /// <summary>
        /// Shows the collider at once and cancels any pending countdown.
        /// </summary>
        public void ReShowBodyCollider()
        {
            (m_NoumenonTransform.GetComponent<BoxCollider2D>()).enabled = true;
            boxCollider_hideTimer = 0f;
        }

        public bool IsCanRun
        {
            get
            {
                return m_isCanRun;
            }
            set
            {
                if (!m_isCanRunLock)
                {
                    m_isCanRun = value;
                }
            }
        }

        /// <summary>
        /// Returns true only to the caller that took the lock; while locked, IsCanRun writes are
        /// ignored until UnLockIsCanRun, which any caller can invoke.
        /// </summary>
        public bool LockIsCanRun()
        {
            if (!m_isCanRunLock)
            {
                m_isCanRunLock = true;
                return true;
            }
            return false;
        }

        public void UnLockIsCanRun()
        {
            m_isCanRunLock = false;
        }

        public BasicAttribute Attribute
        {
            get
            {
                return basicAttribute;
            }
        }
        /// <summary>
        /// No view gives false; an inactive view gives true until born and false afterwards;
        /// otherwise the isAlive flag in the network state decides.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (photonView == null)
                {
                    return false;
                }

                if (!photonView.isActived)
                {
                    if (!isBorn)
                    {
                        return true;
                    }
                    return false;
                }

                CreatureStatePun pun = (CreatureStatePun)entity_state;
                return pun.isAlive;
            }
            set
            {
                CreatureStatePun pun = (CreatureStatePun)entity_state;
                // A dead Monster cannot be revived through this setter, because only a living one
                // accepts a new value; SetIsAlive writes without that rule.
                if (this is Monster)
                {
                    if (pun.isAlive)
                    {
                        pun.isAlive = value;
                    }
                }
                else
                {
                    pun.isAlive = value;
                }
            }
        }

        public void SetIsAlive(bool isAlive)
        {
            CreatureStatePun pun = (CreatureStatePun)entity_state;
            pun.isAlive = isAlive;
        }

        public float MoveSpeed
        {
            get
            {
                // The factor is capped at 1.4: base 5 with factor 2 gives 7, with factor 1.2 gives
                // 6.
                if (moveSpeed_factor > 1.4f)
                {
                    return m_baseMoveSpeed * 1.4f;
                }
                return m_baseMoveSpeed * moveSpeed_factor;
            }
            set
            {
                m_baseMoveSpeed = value;
            }
        }

        /// <summary>
        /// Reads and writes the obscured backing value as a plain float.
        /// </summary>
        protected float m_baseMoveSpeed
        {
            get
            {
                return m_baseMoveSpeed_secret;
            }
            set
            {
                m_baseMoveSpeed_secret = value;
            }
        }

        //专门提供给pun的读写
        public float AnimatorSpeed
        {
            get
            {
                CreatureStatePun pun = (CreatureStatePun)entity_state;
                // Player creatures play at most 1.25 times speed, whatever factor was set; other
                // types use the factor as it is.
                if (pun.anim_speed_factor > 1.25f && MyCreateureType == CreatureType.Player)
                {
                    return 1.25f;
                }
                return pun.anim_speed_factor;
            }
        }
        public float AnimatorSpeedFactor
        {
            get
            {
                CreatureStatePun pun = (CreatureStatePun)entity_state;
                return pun.anim_speed_factor;
            }
            // Writes the factor into the network state and, on the owner, sends it to the other
            // clients.
            set
            {
                CreatureStatePun pun = (CreatureStatePun)entity_state;
                pun.anim_speed_factor = value;

                if (IsOwner && photonView != null)
                {
                    photonView.RPC("RpcSetEntityState", RpcTarget.Others, new object[] { entity_state.GetAttributeIndex("anim_speed_factor"), value });
                }
            }
        }

        public void changeAnimSpeedFactor(float anim_speed)
        {
            if (!IsOwner)
            {
                return;
            }
            CreatureStatePun pun = (CreatureStatePun)entity_state;

            // Skips the write, and with it the RPC, when the value is unchanged.
            if (anim_speed != pun.anim_speed_factor)
            {
                AnimatorSpeedFactor = anim_speed;
            }
        }

        /// <summary>
        /// Owner only; the result goes through the setter, so it is also sent to the other clients.
        /// </summary>
        public void multiplyAnimSpeedFactor(float multiply)
        {
            if (!IsOwner)
            {
                return;
            }
            AnimatorSpeedFactor = AnimatorSpeedFactor * multiply;
        }
        public void divideByAnimSpeedFactor(float divisor)
        {
            if (!IsOwner)
            {
                return;
            }
            AnimatorSpeedFactor = AnimatorSpeedFactor / divisor;
        }

        public float AttackDis
        {
            get
            {
                return m_attackDis;
            }
            set
            {
                m_attackDis = value;
            }
        }
        public CreatureType MyCreateureType
        {
            get
            {
                return m_creatureType;
            }
            set
            {
                m_creatureType = value;
            }
        }
        public TeamType MyTeamType
        {
            get
            {
                return m_teamType;
            }
            set
            {
                m_teamType = value;
            }
        }

        public bool IsFellDown
        {
            get
            {
                return m_isFellDown;
            }
        }

        public float BodyHeight
        {
            get
            {
                return bodyHeight;
            }
        }

        protected virtual void initPropertiesInspector()
        {
        }

        protected virtual void rectifyPropertiesInspector()
        {
        }

        //前冲 参数格式: 速度_持续时间
        public void DashFront(string speed_duration)
        {
            // The format is "speed_duration" in invariant culture, so "6_0.3" dashes at 6 for 0.3
            // s; a string without '_' throws when the duration is read, and malformed numbers
            // throw from float.Parse.
            string[] speedAndDuration = speed_duration.Split('_');
            isDashFont = true;
            dashFront_timer = 0f;
            dashFront_speed = float.Parse(speedAndDuration[0], System.Globalization.CultureInfo.InvariantCulture);
            dashFront_duration = float.Parse(speedAndDuration[1], System.Globalization.CultureInfo.InvariantCulture);
            // The owner clears the direction before SetDashDirInDashFront may set a new one.
            if (IsOwner)
            {
                dash_dir = Vector2.zero;
            }
            SetDashDirInDashFront();
            // Triples the base class's estimate-speed cap; UpdateDashFront restores it through
            // ResetMaxEstimatespeed when the timer runs out.
            MaxEstimatespeed *= 3f;
            // On other clients the base sync timers cover half the dash duration.
            if (!IsOwner)
            {
                ResetSyncPosTimer = dashFront_duration / 2f;
                SyncPosLerpFactor_Increasing_Duration = dashFront_duration / 2f;
            }
        }

        public virtual void SetDashDirInDashFront()
        {
        }

        [PunRPC]
        protected void RpcSetDashDirInDashFront(Vector2 dir)
        {
            dash_dir = dir;
        }

        [PunRPC]
        protected void RpcSetDashFrontSpeed(float speed)
        {
            dashFront_speed = speed;
        }

        /// <summary>
        /// While dashing: ends after dashFront_duration, skips the frame without ending in the
        /// listed hit states, and otherwise sets moveHandler offsets from a MyAI curve at progress
        /// timer / duration. A dead or launched creature ends the dash at once.
        /// </summary>
        protected virtual void UpdateDashFront()
        {
            if (!isDashFont)
            {
                return;
            }

            dashFront_timer += Time.deltaTime;
            if (dashFront_timer > dashFront_duration)
            {
                isDashFont = false;
                dash_dir = Vector2.zero;
                ResetMaxEstimatespeed();
                return;
            }

            //受击动作中不前冲
            if (m_Animator != null)
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA")
                    || stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB")
                    || stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beKnockedDown")
                    || stateInfo.fullPathHash == Animator.StringToHash("Base Layer.fellDown"))
                {
                    UnityEngine.Debug.Log("Stop Dash");
                    return;
                }
            }

            if (IsAlive && !IsFellDown)
            {
                if (dash_dir == Vector2.zero)
                {
                    // Assigns rather than adds, so an offset set earlier this frame on that axis
                    // is replaced.
                    Vector3 offset = MyAI.dashX_sin_0_pi(getDir(), dashFront_speed, dashFront_timer / dashFront_duration);
                    moveHandler.offset_x = offset.x;
                }
                else
                {
                    Vector3 offset = MyAI.dashDir_sin_0_pi((Vector3)dash_dir, dashFront_speed, dashFront_timer / dashFront_duration);
                    moveHandler.offset_x = offset.x;
                    moveHandler.offset_y = offset.y;
                }
                return;
            }

            dash_dir = Vector2.zero;
            isDashFont = false;
        }

        /// <summary>
        /// Shows received speech on other clients with hiding on, no controller input and no
        /// turning.
        /// </summary>
        [PunRPC]
        public virtual void RpcTalking(string content)
        {
            Talking(content, true, false, false);
        }

        /// <summary>
        /// Creates the dialog box from a language-specific prefab once, parents it to the UI dialog
        /// layer and reuses it afterwards; its sort order follows the first SpriteRenderer found
        /// among the children. Null or empty content does nothing.
        /// </summary>
        public virtual void Talking(string content, bool isNeedHide = true, bool isUseJoystick = false, bool isNeedTurn = false)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (dialogBox == null)
            {
                string language = GameSettingMgr.singleton.language.ToString();
                // The prefab path uses the language enum's name, so each language needs its own
                // UI/DialogBox_ prefab under Resources.
                GameObject dialogObj = Instantiate<GameObject>((GameObject)Resources.Load("UI/DialogBox_" + language));
                dialogObj.transform.SetParent(UIMgr.Instance.dialog_layer);
                dialogObj.transform.name = dialogObj.transform.name.Replace("(Clone)", "");
                dialogObj.transform.localScale = Vector3.one;
                dialogBox = dialogObj.GetComponent<DialogBox>();
            }

            SpriteRenderer spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                dialogBox.index = spriteRenderer.sortingOrder;
            }
            dialogBox.ShowContent(tip, content, isNeedHide, isUseJoystick, isNeedTurn);
        }

        public virtual void EndTalking()
        {
            if (dialogBox != null)
            {
                dialogBox.HideDialog();
            }
        }

        private void setDamageEffect(string effect)
        {
            if (damageObject != null)
            {
                DamageInfo damageInfo = damageObject.GetComponent<DamageInfo>();
                if (damageInfo != null)
                {
                    damageInfo.attack_effect = effect;
                }
            }
        }

        public bool CanFindByMonsterAI
        {
            get
            {
                return _canFindByMonsterAI;
            }
            set
            {
                _canFindByMonsterAI = value;
            }
        }

        /// <summary>
        /// The dialog box is parented to the UI layer rather than to this creature, so it is
        /// destroyed here explicitly.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (dialogBox != null)
            {
                UnityEngine.Object.Destroy(dialogBox.gameObject);
            }
        }

        public enum CreatureType { Player, Enemy, Neutral }
        public enum TeamType { Team_1, Team_2, Team_3, Team_4, Enemy }

        /// <summary>
        /// Stores four values in ObscuredInt fields; each setter raises values of 1 or below to 1,
        /// so restoring a missing or zero value yields 1. Its values load in RestoreState, not
        /// PreRestoreState.
        /// </summary>
        public class BasicAttribute : ND.IStateSaveable
        {
            public int HP
            {
                get
                {
                    return hp;
                }
                set
                {
                    if (value <= 1)
                    {
                        hp = 1;
                    }
                    else
                    {
                        hp = value;
                    }
                }
            }

            public int Attack
            {
                get
                {
                    return attack;
                }
                set
                {
                    if (value <= 1)
                    {
                        attack = 1;
                    }
                    else
                    {
                        attack = value;
                    }
                }
            }

            public int Defence
            {
                get
                {
                    return defence;
                }
                set
                {
                    if (value <= 1)
                    {
                        defence = 1;
                    }
                    else
                    {
                        defence = value;
                    }
                }
            }

            public int Critical
            {
                get
                {
                    return critical;
                }
                set
                {
                    if (value <= 1)
                    {
                        critical = 1;
                    }
                    else
                    {
                        critical = value;
                    }
                }
            }

            private ObscuredInt hp;//生命值

            private ObscuredInt attack;//攻击力

            private ObscuredInt defence;//防御力

            private ObscuredInt critical; // 暴击 废弃

            /// <summary>
            /// Converts the obscured values to plain ints under "basicAttribute."-prefixed keys
            /// that RestoreState reads back.
            /// </summary>
            public void SetSaveState(DrareRix.TorritroStateObject saveDict)
            {
                saveDict.SetAttribute("basicAttribute.hp", (int)hp);
                saveDict.SetAttribute("basicAttribute.attack", (int)attack);
                saveDict.SetAttribute("basicAttribute.defence", (int)defence);
                saveDict.SetAttribute("basicAttribute.critical", (int)critical);
            }

            public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict)
            {

            }

            /// <summary>
            /// Goes through the clamping setters, so a saved 0 comes back as 1.
            /// </summary>
            public void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
            {
                int hp = default(int);
                saveDict.TryGetAttribute("basicAttribute.hp", out hp);
                this.HP = hp;

                int attack = default(int);
                saveDict.TryGetAttribute("basicAttribute.attack", out attack);
                this.Attack = attack;

                int defence = default(int);
                saveDict.TryGetAttribute("basicAttribute.defence", out defence);
                this.Defence = defence;

                int critical = default(int);
                saveDict.TryGetAttribute("basicAttribute.critical", out critical);
                this.Critical = critical;
            }

            public GameObject GetRootObject()
            {
                return null;
            }


            public string GetKey()
            {
                return null;
            }
        }

        /// <summary>
        /// Holds live combat values in ObscuredInt fields. CurrentHp and WhiteHp are clamped to
        /// 0..maxHp when set through their public properties, so maxHp must be set first; the
        /// restore methods write the private fields directly and skip that clamp.
        /// </summary>
        public class PropertiesInspector : ND.IStateSaveable
        {
            private ObscuredInt maxHp_secrect;
            private ObscuredInt currentHp_secrect;
            private ObscuredInt attack_secret;
            private ObscuredInt defence_secret;
            private ObscuredInt critical_secret;
            private ObscuredInt whiteHp_secret;

            public int maxHp  // 最大hp
            {
                get
                {
                    return maxHp_secrect;
                }
                set
                {
                    maxHp_secrect = value;
                }
            }

            private int currentHp  // 当前hp
            {
                get
                {
                    return currentHp_secrect;
                }
                set
                {
                    currentHp_secrect = value;
                }
            }

            /// <summary>
            /// With maxHp 100, setting 120 gives 100 and −5 gives 0.
            /// </summary>
            public int CurrentHp
            {
                get
                {
                    return currentHp;
                }
                set
                {
                    if (value <= 0)
                    {
                        currentHp = 0;
                    }
                    else if (value > maxHp)
                    {
                        currentHp = maxHp;
                    }
                    else
                    {
                        currentHp = value;
                    }
                }
            }

            public int attack  // 攻击
            {
                get
                {
                    return attack_secret;
                }
                set
                {
                    attack_secret = value;
                }
            }

            public int defence  // 防御
            {
                get
                {
                    return defence_secret;
                }
                set
                {
                    defence_secret = value;
                }
            }

            public int critical  // 暴击  废弃
            {

                get
                {
                    return critical_secret;
                }
                set
                {
                    critical_secret = value;
                }
            }

            private int whiteHp  // 虚假血量
            {
                get
                {
                    return whiteHp_secret;
                }
                set
                {
                    whiteHp_secret = value;
                }
            }

            /// <summary>
            /// White HP is clamped the same way, so it can never exceed maxHp.
            /// </summary>
            public int WhiteHp
            {
                get
                {
                    return whiteHp;
                }
                set
                {


                    if (value <= 0)
                    {
                        whiteHp = 0;
                    }
                    else if (value > maxHp)
                    {
                        whiteHp = maxHp;
                    }
                    else
                    {
                        whiteHp = value;
                    }
                }
            }

            /// <summary>
            /// Copies maxHp first so the clamped setters that follow use the new maximum.
            /// </summary>
            public void SetProperties(PropertiesInspector proper)
            {
                maxHp = proper.maxHp;
                CurrentHp = proper.CurrentHp;
                attack = proper.attack;
                defence = proper.defence;
                critical = proper.critical;
                WhiteHp = proper.WhiteHp;
            }

            /// <summary>
            /// Both save overloads write the same keys, which must match the restore keys.
            /// </summary>
            public void SetSaveState(DrareRix.TorritroStateObject saveDict)
            {
                saveDict.SetAttribute("propertiesInspector.maxHp", this.maxHp);
                saveDict.SetAttribute("propertiesInspector.currentHp", this.CurrentHp);
                saveDict.SetAttribute("propertiesInspector.attack", this.attack);
                saveDict.SetAttribute("propertiesInspector.defence", this.defence);
                saveDict.SetAttribute("propertiesInspector.critical", this.critical);
                saveDict.SetAttribute("propertiesInspector.whiteHp", this.WhiteHp);
            }

            public void SetSaveState(DrareRix.TorritroStateComponent saveDict)
            {
                saveDict.SetAttribute("propertiesInspector.maxHp", this.maxHp);
                saveDict.SetAttribute("propertiesInspector.currentHp", this.CurrentHp);
                saveDict.SetAttribute("propertiesInspector.attack", this.attack);
                saveDict.SetAttribute("propertiesInspector.defence", this.defence);
                saveDict.SetAttribute("propertiesInspector.critical", this.critical);
                saveDict.SetAttribute("propertiesInspector.whiteHp", this.WhiteHp);
            }

            /// <summary>
            /// The object-restore path loads its values here; its RestoreState overload is empty,
            /// so the later call from Creature.RestoreState leaves them as they are.
            /// </summary>
            public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict)
            {
                int maxHp = default(int);
                saveDict.TryGetAttribute("propertiesInspector.maxHp", out maxHp);
                this.maxHp = maxHp;

                int currentHp = default(int);
                saveDict.TryGetAttribute("propertiesInspector.currentHp", out currentHp);
                this.currentHp = currentHp;

                int attack = default(int);
                saveDict.TryGetAttribute("propertiesInspector.attack", out attack);
                this.attack = attack;

                int defence = default(int);
                saveDict.TryGetAttribute("propertiesInspector.defence", out defence);
                this.defence = defence;

                int critical = default(int);
                saveDict.TryGetAttribute("propertiesInspector.critical", out critical);
                this.critical = critical;

                int whiteHp = default(int);
                saveDict.TryGetAttribute("propertiesInspector.whiteHp", out whiteHp);
                this.whiteHp = whiteHp;
            }

            public void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
            {

            }

            /// <summary>
            /// Component variant of the same load, reading through ref parameters into the private
            /// fields.
            /// </summary>
            public void RestoreState(DrareRix.TorritroStateComponentRestore saveDict)
            {
                int maxHp = default(int);
                saveDict.TryGetAttribute("propertiesInspector.maxHp", ref maxHp);
                this.maxHp = maxHp;

                int currentHp = default(int);
                saveDict.TryGetAttribute("propertiesInspector.currentHp", ref currentHp);
                this.currentHp = currentHp;

                int attack = default(int);
                saveDict.TryGetAttribute("propertiesInspector.attack", ref attack);
                this.attack = attack;

                int defence = default(int);
                saveDict.TryGetAttribute("propertiesInspector.defence", ref defence);
                this.defence = defence;

                int critical = default(int);
                saveDict.TryGetAttribute("propertiesInspector.critical", ref critical);
                this.critical = critical;

                int whiteHp = default(int);
                saveDict.TryGetAttribute("propertiesInspector.whiteHp", ref whiteHp);
                this.whiteHp = whiteHp;

            }

            public GameObject GetRootObject()
            {
                return null;
            }


            public string GetKey()
            {
                return null;
            }
        }

        /// <summary>
        /// Saves each runtime field after the base entity's values; the keys must match
        /// RestoreState exactly. Obscured values are saved as plain types, the animator as its
        /// layer-0 path hash, normalized time and loop flag, and lastAttacker as a GameObject path,
        /// written only when set.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

#region Creature

            saveDict.SetAttribute("isBorn", isBorn);
            saveDict.SetAttribute("deltaTimeFromLatestNetFrame", deltaTimeFromLatestNetFrame);
            saveDict.SetAttribute("entSpdZero_frameCounter", entSpdZero_frameCounter);
            saveDict.SetAttribute("tugAtTime", tugAtTime);
            saveDict.SetAttribute("_isNeedChangeAnimWhenSyncPos", _isNeedChangeAnimWhenSyncPos);
            saveDict.SetAttribute("m_isCalculHardValue", m_isCalculHardValue);
            // ObscuredBool is cast to bool before saving.
            saveDict.SetAttribute("m_isCanBeAttacked", (bool)m_isCanBeAttacked);
            saveDict.SetAttribute("m_beAttackedHardValueBase", m_beAttackedHardValueBase);
            saveDict.SetAttribute("m_fellDownHadValueBase", m_fellDownHadValueBase);
            saveDict.SetAttribute("m_beAttackedHardValue", m_beAttackedHardValue);
            saveDict.SetAttribute("m_FellDownHardValue", m_FellDownHardValue);
            saveDict.SetAttribute("m_hardValueAddUp_beAttacked", m_hardValueAddUp_beAttacked);
            saveDict.SetAttribute("m_hardValueAddUp_fellDown", m_hardValueAddUp_fellDown);
            saveDict.SetAttribute("beAttackedTimes", beAttackedTimes);
            saveDict.SetAttribute("flyType", (int)flyType);
            saveDict.SetAttribute("flyDir", this.flyDir);
            saveDict.SetAttribute("flyTime", flyTime);
            saveDict.SetAttribute("m_flyDis", m_flyDis);
            saveDict.SetAttribute("flyTimer", flyTimer);
            saveDict.SetAttribute("flySpeed", flySpeed);
            saveDict.SetAttribute("flyHeight", flyHeight);
            saveDict.SetAttribute("startFellDownDeltaY", startFellDownDeltaY);
            saveDict.SetAttribute("temp_flySpeed", temp_flySpeed);
            saveDict.SetAttribute("touchWall", touchWall);
            saveDict.SetAttribute("isFlyEndInertia", isFlyEndInertia);
            saveDict.SetAttribute("floatHeight", floatHeight);
            saveDict.SetAttribute("floatTime", floatTime);
            saveDict.SetAttribute("floatTimer", floatTimer);
            saveDict.SetAttribute("isLastFlyEndInertia", isLastFlyEndInertia);
            saveDict.SetAttribute("LastFlyEndInertia_timer", LastFlyEndInertia_timer);
            saveDict.SetAttribute("attackByWallDamge", attackByWallDamge);
            saveDict.SetAttribute("isAttackWall", isAttackWall);
            saveDict.SetAttribute("m_isBeAttacked", m_isBeAttacked);
            saveDict.SetAttribute("boxCollider_hideTimer", boxCollider_hideTimer);
            saveDict.SetAttribute("attack_damage_factor", attack_damage_factor);
            saveDict.SetAttribute("beAttacked_hardValue_factor", beAttacked_hardValue_factor);
            saveDict.SetAttribute("fellDown_hardValue_factor", fellDown_hardValue_factor);
            saveDict.SetAttribute("attack_hardValue_factor", attack_hardValue_factor);
            saveDict.SetAttribute("m_isCanRunLock", m_isCanRunLock);
            saveDict.SetAttribute("m_isCanRun", m_isCanRun);
            if (basicAttribute != null)
            {
                basicAttribute.SetSaveState(saveDict);
            }

            saveDict.SetAttribute("m_baseMoveSpeed_secret", (float)this.m_baseMoveSpeed_secret);
            saveDict.SetAttribute("moveSpeed_factor", moveSpeed_factor);

            if (m_Animator)
            {
                saveDict.SetAttribute("m_Animator.speed", m_Animator.speed);
                saveDict.SetAttribute("m_Animator.animFullPathHash", m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("m_Animator.normalizedTime", m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("m_Animator.loop", m_Animator.GetCurrentAnimatorStateInfo(0).loop);
            }

            saveDict.SetAttribute("m_attackDis", m_attackDis);
            saveDict.SetAttribute("m_creatureType", (int)m_creatureType);
            saveDict.SetAttribute("m_teamType", (int)m_teamType);
            saveDict.SetAttribute("m_isFellDown", m_isFellDown);
            saveDict.SetAttribute("damage_factor", damage_factor);
            saveDict.SetAttribute("bodyHeight", bodyHeight);
            if (lastAttacker)
            {
                // The attacker is saved by scene path so RestoreState can find it again with
                // GameObject.Find.
                saveDict.SetAttribute("lastAttacker", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(lastAttacker.gameObject, true, false)));
            }
            saveDict.SetAttribute("last_beAttackedAction_name", ND.Utility.ParseToLudeoNull(last_beAttackedAction_name));
            saveDict.SetAttribute("last_attack_prop", ND.Utility.ParseToLudeoNull(last_attack_prop));
            saveDict.SetAttribute("isFlyingObj", isFlyingObj);
            if (propertiesInspector != null)
            {
                propertiesInspector.SetSaveState(saveDict);
            }

            saveDict.SetAttribute("isDashFont", isDashFont);
            saveDict.SetAttribute("dashFront_speed", dashFront_speed);
            saveDict.SetAttribute("dashFront_duration", dashFront_duration);
            saveDict.SetAttribute("dashFront_timer", dashFront_timer);
            saveDict.SetAttribute("dash_dir", (Vector3)dash_dir);

            saveDict.SetAttribute("m_isTalking", m_isTalking);
            saveDict.SetAttribute("_resistanceDebuff", (int)_resistanceDebuff);

            // Facing is saved last and reapplied through changeDir when restoring.
            saveDict.SetAttribute("direction", getDir());
#endregion

        }

        public override void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.PreRestoreState(saveDict);

            // New holders are created before either reads, so no values from before the restore
            // survive; PropertiesInspector loads here and BasicAttribute waits for RestoreState.
            basicAttribute = new BasicAttribute();
            propertiesInspector = new PropertiesInspector();

            basicAttribute.PreRestoreState(saveDict);
            propertiesInspector.PreRestoreState(saveDict);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            #region Creature

            // Fields are read with the same keys SetSaveState wrote.
            saveDict.TryGetAttribute("isBorn", out isBorn);
            saveDict.TryGetAttribute("deltaTimeFromLatestNetFrame", out deltaTimeFromLatestNetFrame);
            saveDict.TryGetAttribute("entSpdZero_frameCounter", out entSpdZero_frameCounter);
            saveDict.TryGetAttribute("tugAtTime", out tugAtTime);
            saveDict.TryGetAttribute("_isNeedChangeAnimWhenSyncPos", out _isNeedChangeAnimWhenSyncPos);
            saveDict.TryGetAttribute("m_isCalculHardValue", out m_isCalculHardValue);
            {
                // out cannot target an ObscuredBool field, so a plain bool carries the value,
                // starting from the current one.
                bool value = m_isCanBeAttacked;
                saveDict.TryGetAttribute("m_isCanBeAttacked", out value);
                m_isCanBeAttacked = value;
            }
            saveDict.TryGetAttribute("m_beAttackedHardValueBase", out m_beAttackedHardValueBase);
            saveDict.TryGetAttribute("m_fellDownHadValueBase", out m_fellDownHadValueBase);
            saveDict.TryGetAttribute("m_beAttackedHardValue", out m_beAttackedHardValue);
            saveDict.TryGetAttribute("m_FellDownHardValue", out m_FellDownHardValue);
            saveDict.TryGetAttribute("m_hardValueAddUp_beAttacked", out m_hardValueAddUp_beAttacked);
            saveDict.TryGetAttribute("m_hardValueAddUp_fellDown", out m_hardValueAddUp_fellDown);
            saveDict.TryGetAttribute("beAttackedTimes", out beAttackedTimes);
            {
                // Enums travel as ints and are cast back.
                int valueInt;
                saveDict.TryGetAttribute("flyType", out valueInt);
                flyType = (FlyType)valueInt;
            }
            saveDict.TryGetAttribute("flyDir", ref this.flyDir);
            saveDict.TryGetAttribute("flyTime", out flyTime);
            saveDict.TryGetAttribute("m_flyDis", out m_flyDis);
            saveDict.TryGetAttribute("flyTimer", out flyTimer);
            saveDict.TryGetAttribute("flySpeed", out flySpeed);
            saveDict.TryGetAttribute("flyHeight", out flyHeight);
            saveDict.TryGetAttribute("startFellDownDeltaY", out startFellDownDeltaY);
            saveDict.TryGetAttribute("temp_flySpeed", out temp_flySpeed);
            saveDict.TryGetAttribute("touchWall", out touchWall);
            saveDict.TryGetAttribute("isFlyEndInertia", out isFlyEndInertia);
            saveDict.TryGetAttribute("floatHeight", out floatHeight);
            saveDict.TryGetAttribute("floatTime", out floatTime);
            saveDict.TryGetAttribute("floatTimer", out floatTimer);
            saveDict.TryGetAttribute("isLastFlyEndInertia", out isLastFlyEndInertia);
            saveDict.TryGetAttribute("LastFlyEndInertia_timer", out LastFlyEndInertia_timer);
            saveDict.TryGetAttribute("attackByWallDamge", out attackByWallDamge);
            saveDict.TryGetAttribute("isAttackWall", out isAttackWall);
            saveDict.TryGetAttribute("m_isBeAttacked", out m_isBeAttacked);
            saveDict.TryGetAttribute("boxCollider_hideTimer", out boxCollider_hideTimer);
            saveDict.TryGetAttribute("attack_damage_factor", out attack_damage_factor);
            saveDict.TryGetAttribute("beAttacked_hardValue_factor", out beAttacked_hardValue_factor);
            saveDict.TryGetAttribute("fellDown_hardValue_factor", out fellDown_hardValue_factor);
            saveDict.TryGetAttribute("attack_hardValue_factor", out attack_hardValue_factor);
            saveDict.TryGetAttribute("m_isCanRunLock", out m_isCanRunLock);
            saveDict.TryGetAttribute("m_isCanRun", out m_isCanRun);

            basicAttribute.RestoreState(saveDict);

            {
                // The obscured move speed is restored through a plain float for the same reason as
                // m_isCanBeAttacked.
                float valueFloat = m_baseMoveSpeed_secret;
                saveDict.TryGetAttribute("m_baseMoveSpeed_secret", out valueFloat);
                m_baseMoveSpeed_secret = valueFloat;
            }

            if (m_Animator)
            {
                float speed = m_Animator.speed;
                saveDict.TryGetAttribute("m_Animator.speed", out speed);
                m_Animator.speed = speed;

                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;

                saveDict.TryGetAttribute("m_Animator.animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("m_Animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("m_Animator.loop", out loop);

                // A saved time above 1 is replayed at the end of the state; otherwise looping
                // states wrap with % 1, so exactly 1 becomes 0, and the state resumes where it was
                // saved.
                if (normalizedTime > 1)
                {
                    m_Animator.Play(animFullPathHash, 0, 1);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1;
                    }
                    m_Animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }

            saveDict.TryGetAttribute("moveSpeed_factor", out moveSpeed_factor);
            saveDict.TryGetAttribute("m_attackDis", out m_attackDis);
            {
                int valueInt;
                saveDict.TryGetAttribute("m_creatureType", out valueInt);
                m_creatureType = (CreatureType)valueInt;
            }
            {
                int valueInt;
                saveDict.TryGetAttribute("m_teamType", out valueInt);
                m_teamType = (TeamType)valueInt;
            }
            saveDict.TryGetAttribute("m_isFellDown", out m_isFellDown);
            saveDict.TryGetAttribute("damage_factor", out damage_factor);
            saveDict.TryGetAttribute("bodyHeight", out bodyHeight);
            string valueStr = "";
            saveDict.TryGetAttribute("lastAttacker", out valueStr);
            // Finds the attacker again by its saved path; it becomes null if no object with that
            // path exists now.
            this.lastAttacker = GameObject.Find(ND.Utility.ParseFromLudeoNull(valueStr))?.transform;
            saveDict.TryGetAttribute("last_beAttackedAction_name", out valueStr);
            last_beAttackedAction_name = ND.Utility.ParseFromLudeoNull(valueStr);
            saveDict.TryGetAttribute("last_attack_prop", out valueStr);
            last_attack_prop = ND.Utility.ParseFromLudeoNull(valueStr);
            saveDict.TryGetAttribute("isFlyingObj", out isFlyingObj);

            // For object restores this overload is empty; the inspector values were already loaded
            // in PreRestoreState.
            propertiesInspector.RestoreState(saveDict);

            saveDict.TryGetAttribute("isDashFont", out isDashFont);
            saveDict.TryGetAttribute("dashFront_speed", out dashFront_speed);
            saveDict.TryGetAttribute("dashFront_duration", out dashFront_duration);
            saveDict.TryGetAttribute("dashFront_timer", out dashFront_timer);
            {
                // The dash direction was saved as a Vector3 and keeps only x and y.
                Vector3 v = Vector3.zero;
                saveDict.TryGetAttribute("dash_dir", ref v);
                dash_dir = new Vector2(v.x, v.y);
            }

            saveDict.TryGetAttribute("m_isTalking", out m_isTalking);
            {
                int valueInt = 0;
                saveDict.TryGetAttribute("_resistanceDebuff", out valueInt);
                _resistanceDebuff = (Debuff.DebuffTypeFlag)valueInt;
            }

            {
                // changeDir applies the saved facing after every other field is in place.
                int direction = 0;
                saveDict.TryGetAttribute("direction", out direction);
                this.changeDir(direction);
            }
#endregion
        }

        /// <summary>
        /// Looks for a noumenon child named as debuffMgr names that type, so detection relies on
        /// the object name rather than the component.
        /// </summary>
        public bool IsHadDebuff(Debuff.DebuffType debuffType)
        {
            //查看是否存在前面有该debuff 包括扣血印记
            if (NoumenonTransform.Find(ddSystem.debuffMgr.GetDebuffName(debuffType)) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a new debuff from the manager attached to the noumenon, or the existing one of
        /// the same type with its duration reset and counter raised, in which case the fresh
        /// instance is destroyed. Slippery applies only to HeroBase creatures and returns null
        /// otherwise.
        /// </summary>
        public Debuff GetDebuff(Debuff.DebuffType debuffType, int damage, float duration, float interval = 1f, Transform attacker = null)
        {
            if (debuffType == Debuff.DebuffType.Slippery && GetComponent<HeroBase>() == null)
            {
                return null;
            }
            // A fresh instance is taken and configured before it is known whether it will be used.
            Debuff debuff = ddSystem.debuffMgr.GetDebuffByType(debuffType);
            debuff.damage_value = damage;
            debuff.duration_time = duration;
            debuff.takeEffect_interval = interval;

            if (!IsHadDebuff(debuffType))
            {

                debuff.transform.parent = NoumenonTransform.transform;
                debuff.transform.position = transform.position;
                debuff.gameObject.SetActive(true);
            }
            else
            {
                Debuff existDebuff = NoumenonTransform.Find(debuff.transform.name).GetComponent<Debuff>();
                if (existDebuff != null && existDebuff.debuff_type == debuffType)
                {
                    existDebuff.ResetDuration(duration);
                    existDebuff.DebuffCounter += 1;     //引燃计数加1

                    //流血机制
                    if (existDebuff.debuff_type == Debuff.DebuffType.Bleeding)
                    {
                        // Second bleed stack: a non-boss monster's bleed becomes 1.5 times the new
                        // hit and lasts 80, so damage 10 sets 15; any other creature instead takes
                        // 50 HP through the owner-only debuff path, shows it, receives stagger 10,
                        // and the bleed ends.
                        if (existDebuff.DebuffCounter >= 2)
                        {
                            if (NoumenonTransform.parent.GetComponent<Monster>() != null && !(NoumenonTransform.parent.GetComponent<Monster>() as Monster).m_isBoss)
                            {
                                existDebuff.damage_value = (int)(damage * 1.5f);

                                existDebuff.ResetDuration(80);
                            }
                            else
                            {
                                DamageCalculateByDebuff(50, null);
                                DamageValueShow(-50);
                                HardValueHandle(10, 0, Vector3.zero, 0, 10);
                                existDebuff.debuffOver();

                            }
                        }
                    }

                    UnityEngine.Object.Destroy(debuff.gameObject);
                    return existDebuff;
                }

            }

            // Places the debuff at the feet: the noumenon's world position minus its original
            // local offset, 0.05 lower and 0.1 nearer in z, with the x offset mirrored by facing.
            Vector3 pos = NoumenonTransform.position;
            pos.y = pos.y - M_noumenon_originLocalPos.y - 0.05f;
            pos.z = pos.z - 0.1f;
            if (getDir() > 0)
            {
                pos.x -= M_noumenon_originLocalPos.x;
            }
            else
            {
                pos.x += M_noumenon_originLocalPos.x;
            }

            debuff.transform.position = pos;
            debuff.transform.localRotation = Quaternion.identity;
            debuff.transform.localScale = Vector3.one;
            // On copies owned by another client outside PVE, a Slippery debuff's local x is
            // mirrored by the sign of the root's x scale.
            if (debuffType == Debuff.DebuffType.Slippery && !IsOwner && !GameSettingMgr.singleton.IsPVE)
            {
                Vector3 localScale = transform.localScale;
                Vector3 v = debuff.transform.localPosition;
                v.x = v.x * (localScale.x > 0 ? 1 : -1);
                debuff.transform.localPosition = v;
            }

            debuff.attacker = attacker;
            // The attacker is set before PreInit so the debuff can use it from the start.
            debuff.PreInit();
            return debuff;
        }

        /// <summary>
        /// Returns true when the facing sign matches the given side: LEFT with facing below 0,
        /// RIGHT with facing above 0; any other value returns false.
        /// </summary>
        public bool isTargetOpposite(DIR targetPosition)
        {
            switch (targetPosition)
            {
                case DIR.LEFT:
                    return getDir() < 0;
                case DIR.RIGHT:
                    return getDir() > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Resistance is a bit mask: the debuff takes effect only when its flag bit is not set in
        /// _resistanceDebuff.
        /// </summary>
        public bool IsDebuffTakeEffect(Debuff.DebuffType debuffType)
        {
            Debuff.DebuffTypeFlag converted = Debuff.ParseFlag(debuffType);
            return (_resistanceDebuff & converted) == 0;
        }

        /// <summary>
        /// Ten empty virtual hooks that take a JSON string, for subclasses to override.
        /// </summary>
        protected virtual void HotFix_Mehtod_1(string jsonData) { }
        protected virtual void HotFix_Mehtod_2(string jsonData) { }
        protected virtual void HotFix_Mehtod_3(string jsonData) { }
        protected virtual void HotFix_Mehtod_4(string jsonData) { }
        protected virtual void HotFix_Mehtod_5(string jsonData) { }
        protected virtual void HotFix_Mehtod_6(string jsonData) { }
        protected virtual void HotFix_Mehtod_7(string jsonData) { }
        protected virtual void HotFix_Mehtod_8(string jsonData) { }
        protected virtual void HotFix_Mehtod_9(string jsonData) { }
        protected virtual void HotFix_Mehtod_10(string jsonData) { }
    }
}
