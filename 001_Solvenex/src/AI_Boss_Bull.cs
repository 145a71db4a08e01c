/*
 * Drives a bull boss on the Photon master client as a timed Ready, Battle and Rest cycle, where
 * battle time moves the bull around a rectangular arena and the four skills share a
 * once-per-second list of live hero targets. Skill checks only start animations; animation events
 * named Evt… then spawn stones, chests, fire balls and coins, or begin the charge. Random spawns
 * go through an RPC that carries a seed, so every client builds the same layout. The charge is a
 * loop of slow approach and fast dash phases held in chargeState. Most timers and phases are
 * written to a save object and read back in the same keys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DrareRix;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// Boss AI that also listens to the character-death subject so it can stop a charge once no
    /// hero is alive.
    /// </summary>
    public class AI_Boss_Bull : BossAI, Observer
    {
        /// <summary>
        /// Top-level cycle: Ready waits for a hero or for damage, Battle moves and attacks for 3–10
        /// s, Rest stands idle for a short random time but can still attack.
        /// </summary>
        private enum BullState
        {
            Ready,
            Rest,
            Battle,
        }

        /// <summary>
        /// Charge phase: None when not charging, Slow while lining up beside the target, Fast
        /// during the dash.
        /// </summary>
        private enum ChargeState
        {
            None,
            Slow,
            Fast
        }

        /// <summary>
        /// How UpdateBattleMove steers: straight at the target, straight away from it, or toward a
        /// picked arena point; None means choose again on the next frame.
        /// </summary>
        private enum MoveType
        {
            None,
            Direct,
            Away,
            SelectPos,
        }

        //春节牌头牛
        public bool isChineseSpringFestivalBull;
        
        /// <summary>
        /// Lower-left and upper-right arena corners. They bound the move-point grid, the arena
        /// centre used as a fallback, the charge target clamp and the fast-dash stop edges.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        /// <summary>
        /// Side offset from the charge target where the slow phase lines up before the dash; also
        /// half the circling radius.
        /// </summary>
        public float aroundDist;
        public float slowChargeInterval;
        public float fastChargeInterval;
        /// <summary>
        /// Slow-phase speed range: x is the start speed, and the speed lerps toward y over the
        /// first 65% of slowChargeInterval.
        /// </summary>
        public Vector2 slowChargeSpeed;
        /// <summary>
        /// Dash speed range: each dash starts at y and eases down toward x over fastChargeInterval.
        /// </summary>
        public Vector2 fastChargeSpeed;

        public GameObject stonePrefab;
        public GameObject bullChestPrefab;
        public GameObject fireBallPrefab;
        public GameObject ignitionFirePrefab;
        /// <summary>
        /// Cap on bull chests spawned by tread events; chestCount counts up toward it.
        /// </summary>
        public int maxChestCount;
        public int dropCoinCount;
        /// <summary>
        /// Subtracted from dropCoinRate after each coin drop event, so later drops give fewer
        /// coins.
        /// </summary>
        public float coinRateDecrease;
        /// <summary>
        /// Chance in 0–1 that a fire ball leaves an ignition fire when it explodes.
        /// </summary>
        public float ignitionFireRate;
        public float ignitionFireTime;

        private DDSystem _ddSystem;
        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private DamageInfo _damageInfo;

        private BullState _state;
        private float _stateTimer;
        private bool _isBossDied;

        /// <summary>
        /// Every integer grid point inside the arena, built once in Start; getSuitMoveP samples
        /// from it.
        /// </summary>
        private List<Vector2> _movePoints;
        /// <summary>
        /// Live hero creatures, rebuilt once per second by UpdateAttackTargetList, so entries can
        /// be up to a second stale.
        /// </summary>
        private List<Creature> attackTargets;
        
        /// <summary>
        /// Chance for each coin to drop at the next coin event; starts at 1 and only goes down.
        /// </summary>
        private float dropCoinRate = 1;

        /// <summary>
        /// Set once StartAnim has played, so StopPainting does not cross-fade to attack1 a second
        /// time.
        /// </summary>
        private bool isHadStartAnim;

        //****************移动相关****************
        //攻击目标(每隔一段时间重新选择目标)
        private Transform move_target;
        /// <summary>
        /// Counts down to the next target re-pick; UpdateBattleMove resets it to 1 s.
        /// </summary>
        private float reset_move_target_timer;
        //清晰移动(朝向目标，持续一段时间)
        //模糊移动(随机选择点)
        //后退(持续一段时间)
        public float move_dis = 5;
        /// <summary>
        /// Current steering mode; its own timer move_type_timer ends it.
        /// </summary>
        private MoveType move_type;
        private float move_type_timer;
        //随机选择的点
        private Vector2 move_2_p;
        //移动受到区域限制
        private float move_block_timer;
        //同一个地点的次数记录
        private Vector3 last_move_pos;
        /// <summary>
        /// Frames in SelectPos mode where the bull moved less than 0.05 since the last frame;
        /// getSuitMoveP resets it.
        /// </summary>
        private int same_pos_count;

        //头攻击
        private float castHeadAtkTimer;
        private float castHeadAtkInterval;
        //脚攻击
        private float castLegAtkTimer;
        private float castLegAtkInterval;
        //踏地技能
        private float castTreadTimer;
        private float castTreadInterval;
        /// <summary>
        /// Chests spawned so far; checked against maxChestCount in EvtTreadBronObj.
        /// </summary>
        private int chestCount;

        //冲锋技能
        private float castChargeTimer;
        private float castChargeInterval;
        /// <summary>
        /// Time spent in the current charge phase; reset to 0 on entering the slow or the fast
        /// phase.
        /// </summary>
        private float chargeTimer;
        private ChargeState chargeState;
        /// <summary>
        /// Dashes finished in the current charge; the second one ends the charge.
        /// </summary>
        private int chargeCount;
        /// <summary>
        /// Unit dash direction, flattened to x only so the dash runs along a row.
        /// </summary>
        private Vector3 fastChargeDir;
        private Vector3 targetOffset;
        private Transform chargeTarget;
        /// <summary>
        /// Time of the last turn during the slow phase; turns are held back to one per 0.08 s.
        /// </summary>
        private float turnTime;
        private Vector2 lastChargeDir;
        /// <summary>
        /// Charge time at which the next fire-ball volley is due; it moves on by 0.1 s after each
        /// volley.
        /// </summary>
        private float fireBallTimer;

        bool is_iaido_need_choice;
        private bool _sync_dash_info_flag;

        /// <summary>
        /// Caches components, builds the move grid and sets the skill cooldowns. Each base interval
        /// (4, 6, 9, 12 s) is scaled by the game-setting CD multiplier. Each first timer is random
        /// in [0, interval) so the skills do not fire together. Nightmare then shortens the
        /// intervals by 0.8, but only after the first timers are drawn. Example: with a multiplier
        /// of 1, the head attack first fires within 4 s and later every 3.2 × 0.8–1.2 s on
        /// Nightmare.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Starts in the inactive animation state; StartAnim or StopPainting later switches it
            // to attack1.
            _monsterAnim.unactivated();
            
            //使用WaitTime不允许调用Anim的方法
            _monster.IsCanRun = false;

            // Subscribes to character-death events for onNotify; ClearSelfFromSub is the matching
            // removal.
            CharacterDeadSub.GetInstance().addObserver(this);

            _movePoints = new List<Vector2>();
            // Inclusive integer steps on both axes. Example: corners (0,0) and (3,2) give 4 × 3 =
            // 12 points. getSuitMoveP needs the list to be non-empty, so LB_corner must not be
            // above RT_corner on either axis.
            for (float i = LB_corner.x; i <= RT_corner.x; ++i)
            {
                for (float j = LB_corner.y; j <= RT_corner.y; ++j)
                {
                    _movePoints.Add(new Vector2(i, j));
                }
            }

            attackTargets = new List<Creature>();

            castHeadAtkInterval = 4;
            castLegAtkInterval = 6;
            castTreadInterval = 9;
            castChargeInterval = 12;

            castHeadAtkInterval *= GameSettingMgr.singleton.CD_Interval;
            castLegAtkInterval *= GameSettingMgr.singleton.CD_Interval;
            castTreadInterval *= GameSettingMgr.singleton.CD_Interval;
            castChargeInterval *= GameSettingMgr.singleton.CD_Interval;

            castHeadAtkTimer = UnityEngine.Random.Range(0f, castHeadAtkInterval);
            castLegAtkTimer = UnityEngine.Random.Range(0f, castLegAtkInterval);
            castTreadTimer = UnityEngine.Random.Range(0f, castTreadInterval);
            castChargeTimer = UnityEngine.Random.Range(0f, castChargeInterval);

            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                castHeadAtkInterval *= 0.8f;
                castLegAtkInterval *= 0.8f;
                castTreadInterval *= 0.8f;
                castChargeInterval *= 0.8f;
            }
        }

        /// <summary>
        /// Marks that the intro animation has played and cross-fades to attack1.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            isHadStartAnim = true;
            _monsterAnim.animator.CrossFade("attack1", 0.1f);
        }

        /// <summary>
        /// When painting stops before the intro animation has played, the bull still cross-fades to
        /// attack1.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            if (!isHadStartAnim)
            {
                _monsterAnim.animator.CrossFade("attack1", 0.1f);
            }
        }

        /// <summary>
        /// Runs the base boss death first, then kills the Monster itself.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            _monster.die();
        }

        /// <summary>
        /// Each frame the AI runs only on the master client for an active view. It waits out the
        /// base delay timer, then stops once the boss has died or all heroes are dead. After that
        /// it advances the state machine. The attack-target list is refreshed at the end, so skill
        /// checks in this frame use the previous list.
        /// </summary>
        private void Update()
        {
            if (!photonView.isActived)
            {
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // When the AI delay runs out, the move handler is asked to reset its direction so the
            // bull does not keep a stale facing.
            if (delay_ai_timer > 0)
            {
                delay_ai_timer -= Time.deltaTime;
                if (delay_ai_timer <= 0)
                {
                    _monster.moveHandler.needResetDir = true;
                }
                return;
            }

            if (_isBossDied)
            {
                return;
            }

            // Latches death so later frames return early without asking the Monster again.
            if (!_monster.IsAlive)
            {
                _isBossDied = true;
                return;
            }

            if (_ddSystem.isHerosDie())
            {
                return;
            }

            // Battle starts when any hero is within 11 units horizontally, or when the boss has
            // taken any damage, even from out of range.
            if (_state == BullState.Ready)
            {
                foreach (Hero hero in _ddSystem.heros)
                {
                    if (hero != null && Mathf.Abs(hero.transform.position.x - transform.position.x) < 11)
                    {
                        _state = BullState.Battle;
                        _stateTimer = UnityEngine.Random.Range(3f, 10f);
                        return;
                    }
                }
                
                if (_monster.propertiesInspector.CurrentHp < _monster.propertiesInspector.maxHp)
                {
                    _state = BullState.Battle;
                    _stateTimer = UnityEngine.Random.Range(3f, 10f);
                    return;
                }
            }
            else if (_state == BullState.Rest)
            {
                _monsterAnim.idle();

                UpdateCastHeadAtk();
                UpdateCastLegAtk();
                UpdateCastTread();
                UpdateCastCharge();

                UpdateCharge();

                // Rest ends into a 3–10 s Battle.
                _stateTimer -= Time.deltaTime;
                if (_stateTimer < 0)
                {
                    _state = BullState.Battle;
                    _stateTimer = UnityEngine.Random.Range(3f, 10f);
                }
            }
            else if (_state == BullState.Battle)
            {
                UpdateBattleMove();

                UpdateCastHeadAtk();
                UpdateCastLegAtk();
                UpdateCastTread();
                UpdateCastCharge();

                UpdateCharge();

                _stateTimer -= Time.deltaTime;
                if (_stateTimer < 0)
                {
                    // A Battle stretch ends in a short 0.5–1 s Rest.
                    _state = BullState.Rest;
                    _stateTimer = UnityEngine.Random.Range(0.5f, 1f);
                }
            }

            UpdateAttackTargetList();
            UpdateAttackingMove();
        }

        /// <summary>
        /// Steering has three parts. It keeps a move target, picking the nearest hero when none is
        /// set and re-rolling once a second among heroes found within 6. It switches to a far point
        /// after 2 s of being blocked. Then it writes a velocity into the move handler for the
        /// current MoveType. Each branch returns early while the move animation cannot play, so no
        /// velocity is written in that frame.
        /// </summary>
        private void UpdateBattleMove()
        {
            #region 选择目标
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {
                // Dead creatures are dropped only when the re-pick timer runs out; a null target
                // re-picks at once.
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    var creature = move_target.GetComponent<Creature>();
                    if (creature != null && !creature.IsAlive)
                    {
                        move_target = null;
                    }
                }

                reset_move_target_timer = 1;
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(_ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    var t = MyAI.getRandomTransformDiscovered(_ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6);
                    if (t != null)
                    {
                        move_target = t;
                    }
                }
            }

            if (move_target == null)
            {
                return;
            }
            #endregion

            #region 检查被限制
            // Blocked time adds up and decays when free, so short pauses do not trigger a detour.
            // After 2 s net blocked, the bull heads for a point up to 10 from the target for 3–4
            // s.
            if (_monster.moveHandler.isBlock())
            {
                move_block_timer += Time.deltaTime;
                if (move_block_timer > 2)
                {
                    move_block_timer = 0;
                    move_type = MoveType.SelectPos;
                    move_type_timer = UnityEngine.Random.Range(3f, 4f);
                    move_2_p = getSuitMoveP(move_target, 10, 4);
                }
            }
            else
            {
                if (move_block_timer > 0)
                {
                    move_block_timer -= Time.deltaTime;
                }
            }            
            #endregion

            // distX and dist_Y are plain axis gaps; distY uses MyMath.DistanceYHalf and drives the
            // mode choice and the stop tests.
            float distY = MyMath.DistanceYHalf(move_target.position, transform.position);
            float distX = Mathf.Abs(move_target.position.x - transform.position.x);
            float dist_Y = Mathf.Abs(move_target.position.y - transform.position.y);

            if (move_type == MoveType.None)
            {
                // Mainly horizontal and still farther than 2.5 gives Direct. Otherwise a far
                // target (over 4) or a coin flip gives SelectPos, and the rest back off with Away.
                if (distX > dist_Y * 0.8f && distY > 2.5f)
                {
                    move_type = MoveType.Direct;
                    //清晰移动的时长太长也会导致有明显的活动惯性
                    move_type_timer = UnityEngine.Random.Range(2f, 3f);
                }
                else if (distY > 4 || UnityEngine.Random.Range(0, 10) < 5)
                {
                    move_type = MoveType.SelectPos;
                    move_2_p = getSuitMoveP(move_target, 6, 4);
                    move_type_timer = UnityEngine.Random.Range(2f, 3f);
                }
                else
                {
                    move_type = MoveType.Away;
                    move_type_timer = UnityEngine.Random.Range(0.8f, 1.5f);
                }
            }

            if (move_type == MoveType.Direct)
            {
                if (!_monsterAnim.move())
                {
                    return;
                }
                // The vertical gap is weighted ×4 before normalising, so the bull fixes its row
                // faster than it closes in. Example: offset (4, 0.5) becomes (4, 2), giving about
                // (0.89, 0.45) × MoveSpeed.
                var off = (Vector2)(move_target.position - transform.position);
                off.y *= 4;
                off = off.normalized * _monster.MoveSpeed;
                _monster.moveHandler.offset_x = off.x;
                _monster.moveHandler.offset_y = off.y;
                if ((move_target.position.x - transform.position.x) * _monster.getDir() < 0)
                {
                    _monster.moveHandler.needTurn = true;
                }

                // Direct stops once within 1, or when its 2–3 s timer runs out.
                if (distY < 1)
                {
                    move_type = MoveType.None;
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if (move_type_timer < 0)
                {
                    move_type = MoveType.None;
                    return;
                }
            }

            if (move_type == MoveType.Away)
            {
                if (!_monsterAnim.move())
                {
                    return;
                }
                // Same ×4 row weighting as Direct, but pointed away from the target.
                var off = (Vector2)(transform.position - move_target.position);
                off.y *= 4;
                off = off.normalized * _monster.MoveSpeed;
                _monster.moveHandler.offset_x = off.x;
                _monster.moveHandler.offset_y = off.y;
                if ((transform.position.x - move_target.position.x) * _monster.getDir() < 0)
                {
                    _monster.moveHandler.needTurn = true;
                }

                move_type_timer -= Time.deltaTime;
                if (move_type_timer < 0)
                {
                    // When backing off ends, the bull goes to Rest for 0.3–1 s 80% of the time;
                    // otherwise it picks a new mode at once.
                    if (UnityEngine.Random.Range(0, 10) < 8)
                    {
                        _state = BullState.Rest;
                        _stateTimer = UnityEngine.Random.Range(0.3f, 1f);
                    }
                    move_type = MoveType.None;
                    return;
                }
            }

            if (move_type == MoveType.SelectPos)
            {
                if (!_monsterAnim.move())
                {
                    return;
                }
                // Heads for the picked arena point with the same ×4 vertical weighting; the facing
                // follows the sign of the x offset.
                var off = (Vector2)move_2_p - (Vector2)transform.position;
                off.y *= 4;
                off = off.normalized * _monster.MoveSpeed;
                _monster.moveHandler.offset_x = off.x;
                _monster.moveHandler.offset_y = off.y;
                if ((off.x) * _monster.getDir() < 0)
                {
                    _monster.moveHandler.needTurn = true;
                }

                if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                {
                    move_type = MoveType.None;
                    return;
                }
                else
                {
                    move_type_timer -= Time.deltaTime;
                    if (move_type_timer < 0)
                    {
                        move_type = MoveType.None;
                        return;
                    }
                    else
                    {
                        //避免抽风:如果在这个点移动了很久：变换移动点
                        if (Vector3.Distance(last_move_pos, transform.position) < 0.05f)
                        {
                            same_pos_count++;
                            if (same_pos_count > 3)
                            {
                                move_2_p = getSuitMoveP(move_target, 10, 4);
                            }
                        }
                    }
                }
            }
            // Only reached when no branch returned early, so the stuck check compares against the
            // last frame that got this far.
            last_move_pos = transform.position; 
        }

        /// <summary>
        /// Draws up to 10 random grid points and returns the first that is between 3 and
        /// away_2_target_max from the target, farther than away_2_self_min from the bull, and at
        /// least twice as far from the target in x as in y, so the bull lines up beside it. If no
        /// draw fits, it returns the arena centre. Example: with corners (0,0) and (10,4) the
        /// fallback is (5,2). Starting a new destination also clears the stuck counter.
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            same_pos_count = 0;
            Vector2 def = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                int rnd = UnityEngine.Random.Range(0, _movePoints.Count);
                var p = _movePoints[rnd];
                float distY_2_target = MyMath.DistanceYHalf(target.position, p);
                float distY_2_self = MyMath.DistanceYHalf(transform.position, p);
                float dist_x = Mathf.Abs(target.position.x - p.x);
                float dist_y = Mathf.Abs(target.position.y - p.y);

                if (distY_2_target < away_2_target_max 
                    && distY_2_target > 3 
                    && distY_2_self > away_2_self_min
                    && dist_x > dist_y * 2)
                {
                    return p;
                }
            }
            return def;
        }

        /// <summary>
        /// Head attack: once the cooldown is over and the animation allows an attack, the bull
        /// tries a close target in its row (x gap 0.5–2, y gap under 0.3). It turns toward it and
        /// plays attack0, and the cooldown re-arms at 0.8–1.2 × the interval. With no match the
        /// timer stays at zero, so the check repeats every frame.
        /// </summary>
        private void UpdateCastHeadAtk()
        {
            if (castHeadAtkTimer > 0)
            {
                castHeadAtkTimer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            // Draws Count random indices with replacement, so a target can be tried twice and
            // another not at all in one frame; stale or dead entries are skipped.
            for (int i = 0; i < attackTargets.Count; ++i)
            {
                int rnd = UnityEngine.Random.Range(0, attackTargets.Count);
                var enemy = attackTargets[rnd];

                if (enemy != null && enemy.IsAlive)
                {
                    float distX = Mathf.Abs(enemy.transform.position.x - transform.position.x);
                    float distY = Mathf.Abs(enemy.transform.position.y - transform.position.y);
                    if (distX > 0.5f && distX < 2f && distY < 0.3f)
                    {
                        castHeadAtkTimer = castHeadAtkInterval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(enemy.transform);
                        // Resets the hit direction to Both, since an animation event can set it to
                        // Back during an attack.
                        _damageInfo.atk_dir = ActionInfo.AttackDir.Both;
                        _monsterAnim.attack0();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every client with the same seed, so each spawns the same 5–9 fire balls (the
        /// integer range excludes 10). They start around the bull and fly in random directions. The
        /// cosine is stretched ×4 before normalising, so most directions lean horizontal.
        /// </summary>
        private void RpcBornHeadAtkFireBall(int seed)
        {
            UnityEngine.Random.InitState(seed);
            int count = UnityEngine.Random.Range(5, 10);
            for (int i = 0; i < count; ++i)
            {
                var pos = transform.position;
                pos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
                pos.y += UnityEngine.Random.Range(-0.2f, 0.2f);
                // Random.Range with an int 0 and a float upper bound picks a float angle in
                // radians from 0 to 2π.
                float angle = UnityEngine.Random.Range(0, Mathf.Deg2Rad * 360);
                var dir = new Vector3(4 * Mathf.Cos(angle), Mathf.Sin(angle));

                BornFireBall(pos, dir.normalized, UnityEngine.Random.Range(0.8f, 2.8f), 5.25f, UnityEngine.Random.Range(15f, 30f), UnityEngine.Random.value < ignitionFireRate);
            }
        }

        /// <summary>
        /// Leg attack follows the same pattern as the head attack with a longer reach (x gap 0.5–3,
        /// y gap under 0.4) and plays attack1.
        /// </summary>
        private void UpdateCastLegAtk()
        {
            if (castLegAtkTimer > 0)
            {
                castLegAtkTimer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            for (int i = 0; i < attackTargets.Count; ++i)
            {
                int rnd = UnityEngine.Random.Range(0, attackTargets.Count);
                var enemy = attackTargets[rnd];

                if (enemy != null && enemy.IsAlive)
                {
                    float distX = Mathf.Abs(enemy.transform.position.x - transform.position.x);
                    float distY = Mathf.Abs(enemy.transform.position.y - transform.position.y);
                    if (distX > 0.5f && distX < 3f && distY < 0.4f)
                    {
                        castLegAtkTimer = castLegAtkInterval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(enemy.transform);
                        _damageInfo.atk_dir = ActionInfo.AttackDir.Both;
                        _monsterAnim.attack1();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Tread fires for any live target within 8 in x and 5 in y and plays attack2; the stones
        /// and chest come later from EvtTreadBronObj.
        /// </summary>
        private void UpdateCastTread()
        {
            if (castTreadTimer > 0)
            {
                castTreadTimer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk())
            {
                return;
            }

            for (int i = 0; i < attackTargets.Count; ++i)
            {
                int rnd = UnityEngine.Random.Range(0, attackTargets.Count);
                var enemy = attackTargets[rnd];

                if (enemy != null && enemy.IsAlive)
                {
                    float distY = Mathf.Abs(enemy.transform.position.y - transform.position.y);
                    float distX = Mathf.Abs(enemy.transform.position.x - transform.position.x);
                    if (distX < 8 && distY < 5)
                    {
                        castTreadTimer = castTreadInterval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(enemy.transform);
                        _damageInfo.atk_dir = ActionInfo.AttackDir.Both;
                        _monsterAnim.attack2();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Seeded on every client so all build the same stone list. Each live hero within 7 gets
        /// one stone near it, plus a second with 50% chance. Then up to two stones land near the
        /// bull. Stones near a hero keep at least 1.2 apart and stones near the bull at least 1
        /// apart. Random filler points are then added without spacing until there are at least 8.
        /// </summary>
        private void RpcBornStone(int seed)
        {
            UnityEngine.Random.InitState(seed);
            List<Vector3> posList = new List<Vector3>();

            foreach (Hero hero in _ddSystem.heros)
            {
                if (hero == null || !hero.IsAlive)
                {
                    continue;
                }
                
                if (MyMath.Distance(transform.position, hero.transform.position) > 7)
                {
                    continue;
                }
                for (int i = 0; i < 2; ++i)
                {
                    if (i == 0 || UnityEngine.Random.value < 0.5f)
                    {
                        Vector3 range = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-1f, 1f));
                        var pos = hero.transform.position;
                        AddStonePos(posList, pos + range, 1.2f);
                    }
                }
            }
            for (int i = 0; i < 2; ++i)
            {
                Vector3 range = new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-1.5f, 1.5f));
                AddStonePos(posList, transform.position + range, 1f);
            }
            //保证至少8个落石
            int count2 = 0;
            while (posList.Count < 8 && count2 < 100)
            {
                // The integer Range excludes its upper bound, so filler offsets run from −8 to 7
                // in x and −3 to 2 in y.
                int x = UnityEngine.Random.Range(-8, 8);
                int y = UnityEngine.Random.Range(-3, 3);
                var pos = transform.position + new Vector3(x, y);
                posList.Add(pos);
            }

            // The stones are spawned as a coroutine to spread them over frames.
            StartCoroutine(BornStoneProcess(posList));
        }

       

        /// <summary>
        /// Spawns one stone per frame in list order.
        /// </summary>
        private System.Collections.IEnumerator BornStoneProcess(List<Vector3> posList)
        {
            foreach (var pos in posList)
            {
                BornStone(pos);
                yield return null;
            }
        }

        /// <summary>
        /// Adds pos only if it is at least minDist from every stone already in the list; otherwise
        /// it is silently dropped.
        /// </summary>
        private void AddStonePos(List<Vector3> posList, Vector3 pos, float minDist)
        {
            foreach (var item in posList)
            {
                if (Vector3.Distance(item, pos) < minDist)
                {
                    return;
                }
            }
            posList.Add(pos);
        }

        /// <summary>
        /// A stone is a local HugeAxeTrap instance under the stage's temp layer. It deals half the
        /// bull's hit damage, rounded up (25 becomes 13), and is triggered at once.
        /// </summary>
        private void BornStone(Vector3 pos)
        {
            GameObject stone = Instantiate(stonePrefab);
            stone.transform.position = pos;
            stone.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            DamageInfo damageInfo = stone.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.tag = "eDamage_collider";
            damageInfo.damage = Mathf.CeilToInt(_damageInfo.damage * 0.5f);
            stone.GetComponent<HugeAxeTrap>().triggerTrap();
        }

        /// <summary>
        /// Counts the chest and creates it as a master-owned network object far off-stage at
        /// (−1000, −1000). It then tells the chest to fall to a point 2–5 units from the bull
        /// toward the arena centre. MoveTowards stops at the centre rather than passing it.
        /// </summary>
        private void BornBullChest()
        {
            if (bullChestPrefab == null)
            {
                return;
            }
            chestCount++;
            var bullChest = PunGameLobbyCtrl.InstantiateMasterObject(bullChestPrefab.name, new Vector3(-1000, -1000, 0), Quaternion.identity, 0);
            var t1 = Vector2.MoveTowards(transform.position, (LB_corner + RT_corner) / 2, UnityEngine.Random.Range(2f, 5f));
            bullChest.BroadcastMessage("RpcFallToGround", (Vector3)t1);
        }

        /// <summary>
        /// Starts a charge only when the cooldown is over, an attack is allowed and no charge is
        /// running. The target must be 2–10 away horizontally and within 1.5 vertically. This only
        /// plays the skill wind-up; EvtChargeStartEnd then enters the slow phase, and the cooldown
        /// is re-armed in EndCharge rather than here.
        /// </summary>
        private void UpdateCastCharge()
        {
            if (castChargeTimer > 0)
            {
                castChargeTimer -= Time.deltaTime;
                return;
            }

            if (!_monsterAnim.isCanAtk() || chargeState != ChargeState.None)
            {
                return;
            }

            for (int i = 0; i < attackTargets.Count; ++i)
            {
                int rnd = UnityEngine.Random.Range(0, attackTargets.Count);
                var enemy = attackTargets[rnd];

                if (enemy != null && enemy.IsAlive)
                {
                    float distX = Mathf.Abs(enemy.transform.position.x - transform.position.x);
                    float distY = Mathf.Abs(enemy.transform.position.y - transform.position.y);
                    if (distX > 2 && distX < 10f && distY < 1.5f)
                    {
                        chargeCount = 0;
                        _damageInfo.atk_dir = ActionInfo.AttackDir.Both;
                        _monsterAnim.skill();
                        turnTime = Time.time;
                        lastChargeDir = Vector2.zero;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Enters or re-enters the slow phase. After two dashes the charge ends with attack3. With
        /// no live target it ends with idle if no dash has happened yet, or attack3 if one has.
        /// </summary>
        private void TransitionToSlowCharge()
        {
            if (chargeCount >= 2)
            {
                EndCharge("attack3");
                return;
            }
            chargeTarget = FindChargeTarget();
            if (chargeTarget == null)
            {
                EndCharge(chargeCount == 0 ? "idle" : "attack3");
                return;
            }
            _monsterAnim.ForceTransition("skillA", 0.1f, false);
            chargeTimer = 0;
            chargeState = ChargeState.Slow;
        }

        /// <summary>
        /// Starts a dash toward the charge target along x only and schedules the first fire-ball
        /// volley 0.1 s in. chargeTarget must be set here, which the slow phase makes sure of.
        /// </summary>
        private void TransitionToFastCharge()
        {
            _monsterAnim.ForceTransition("skillB", 0.1f, true);
            fireBallTimer = 0.1f;
            chargeTimer = 0;
            chargeState = ChargeState.Fast;
            fastChargeDir = chargeTarget.position - transform.position;
            fastChargeDir.y = 0;
            fastChargeDir.z = 0;
            fastChargeDir = fastChargeDir.normalized;

            if (fastChargeDir.x * _monster.getDir() < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Prefers a live target inside the same 2–10 x and under 1.5 y window as the charge start,
        /// sampling with replacement. If no sample fits, any live target is chosen, and null comes
        /// back only when none is alive.
        /// </summary>
        private Transform FindChargeTarget()
        {
            var validTargets = attackTargets.Where(t => t != null && t.IsAlive).ToArray();
            if (validTargets.Length == 0)
            {
                return null;
            }
            for (int i = 0; i < validTargets.Length; ++i)
            {
                int rnd = UnityEngine.Random.Range(0, validTargets.Length);
                var enemy = validTargets[rnd];

                if (enemy != null && enemy.IsAlive)
                {
                    float distX = Mathf.Abs(enemy.transform.position.x - transform.position.x);
                    float distY = Mathf.Abs(enemy.transform.position.y - transform.position.y);
                    if (distX > 2 && distX < 10f && distY < 1.5f)
                    {
                        return enemy.transform;
                    }
                }
            }
            return validTargets[UnityEngine.Random.Range(0, validTargets.Length)].transform;
        }

        /// <summary>
        /// Runs the active charge phase, if any; it is called every frame in both Rest and Battle.
        /// </summary>
        private void UpdateCharge()
        {
            if (chargeState == ChargeState.Fast)
            {
                UpdateFastCharge();
            }
            else if (chargeState == ChargeState.Slow)
            {
                UpdateSlowCharge();
            }
        }

        /// <summary>
        /// Slow phase: the bull homes on a point aroundDist to one side of the target, with x
        /// clamped into the arena. Speed lerps from slowChargeSpeed.x to .y over the first 65% of
        /// slowChargeInterval; Lerp clamps, so it stays at .y after that. A null chargeTarget (for
        /// example after a restore) is looked up again, and the frame is skipped while none is
        /// alive.
        /// </summary>
        private void UpdateSlowCharge()
        {
            if (chargeState != ChargeState.Slow)
            {
                return;
            }

            if (chargeTarget == null)
            {
                chargeTarget = FindChargeTarget();
                if (chargeTarget == null)
                {
                    return;
                }
                UpdateChargeOffst();
            }

            var pos = chargeTarget.position + targetOffset;
            pos.x = Mathf.Clamp(pos.x, LB_corner.x, RT_corner.x);
            float distX = Mathf.Abs(pos.x - transform.position.x);
            float distY = Mathf.Abs(pos.y - transform.position.y);

            chargeTimer += Time.deltaTime;
            float per = chargeTimer / slowChargeInterval;

            Vector2 speed = Vector2.zero;

            float speedPer = per / 0.65f;
            float speedV = Mathf.Lerp(slowChargeSpeed.x, slowChargeSpeed.y, speedPer);

            // The dash starts when slowChargeInterval runs out, or earlier, after 65% of it, once
            // the bull is in the target's row (y gap under 0.15) and 0.5–1.5 × aroundDist away in
            // x. Example: aroundDist 3 allows an x gap between 1.5 and 4.5.
            if (chargeTimer > slowChargeInterval ||
                per > 0.65f && distY < 0.15f && distX < aroundDist * 1.5f && distX > aroundDist * 0.5f)
            {
                TransitionToFastCharge();
            }
            else
            {
                // Early in the phase and near the row, the bull circles the target at radius 2 ×
                // aroundDist and re-picks the nearer side. Otherwise it heads straight for the
                // side point at the start speed, with y weighted ×3.
                if (per < 0.65f && distY < 0.8f)
                {
                    speed = MyAI.moveToAround(chargeTarget, transform, speedV, aroundDist*2, 1);
                    UpdateChargeOffst();
                }
                else
                {
                    speed = pos - transform.position;
                    speed.y *= 3;
                    speed = speed.normalized * slowChargeSpeed.x; 
                }
            }

            // Near-zero speeds write nothing, so the move handler keeps the last offsets.
            if (speed.magnitude < 0.2f)
            {
                return;
            }

            // Facing may flip only once every 0.08 s. Between flips the bull keeps its last
            // direction at the smaller of slowChargeSpeed.y and the current speed, which stops it
            // jittering back and forth across the target.
            if (speed.x * _monster.getDir() < 0)
            {
                if (Time.time - turnTime > 0.08f)
                {
                    _monster.moveHandler.needTurn = true;
                    turnTime = Time.time;
                }
                else
                {
                    speed = lastChargeDir * Mathf.Min(slowChargeSpeed.y, speedV);
                }
            }

            _monster.moveHandler.offset_x = speed.x;
            _monster.moveHandler.offset_y = speed.y;
            lastChargeDir = speed.normalized;
        }
        /// <summary>
        /// Dash phase. It ends with skillC on reaching either arena x edge while still moving
        /// toward it. After fastChargeInterval, it counts the dash and goes back to the slow phase.
        /// </summary>
        private void UpdateFastCharge()
        {

            if (chargeState != ChargeState.Fast)
            {
                return;
            }

            if (transform.position.x <= LB_corner.x && fastChargeDir.x < 0 ||
                transform.position.x >= RT_corner.x && fastChargeDir.x > 0)
            {
                EndCharge("skillC");
                return;
            }

            chargeTimer += Time.deltaTime;
            if (chargeTimer > fastChargeInterval)
            {
                chargeCount++;
                TransitionToSlowCharge();
                return;
            }

            // per runs from 1 to 0 along a quarter cosine, so speed starts at fastChargeSpeed.y
            // and eases to .x. Example: halfway through, per is about 0.71.
            var per = Mathf.Cos(chargeTimer / fastChargeInterval * Mathf.PI / 2);
            var speed = (Vector2)(Mathf.Lerp(fastChargeSpeed.x, fastChargeSpeed.y, per) * fastChargeDir);

            if (speed.magnitude < 0.2f)
            {
                return;
            }

            _monster.moveHandler.offset_x = speed.x;
            _monster.moveHandler.offset_y = speed.y;

            // One volley is due per 0.1 s of dash time, sent with a seed so all clients spawn the
            // same balls. If a frame is longer than 0.1 s, only one volley goes out that frame and
            // the rest catch up over the next frames.
            if (fireBallPrefab != null && chargeTimer >= fireBallTimer)
            {
                DDSystem.FuncRpcInt v = RpcBornChargeFireBall;
                _ddSystem.CallRpcByViewID(RpcTarget.All, v, photonView.ViewID, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
                fireBallTimer += 0.1f;
            }
        }

        /// <summary>
        /// Picks which side of the target to line up on. Within aroundDist of the left edge it uses
        /// the right side, and near the right edge the left side. Otherwise it takes the side
        /// nearer the bull. Example: target x 5, aroundDist 2, bull x 9 gives side points 3 and 7,
        /// so it picks the right.
        /// </summary>
        private void UpdateChargeOffst()
        {
            Vector3 left = Vector3.left * aroundDist;
            Vector3 right = Vector3.right * aroundDist;
            if (Mathf.Abs(chargeTarget.position.x - LB_corner.x) < aroundDist)
            {
                targetOffset = right;
                return;
            }
            else if (Mathf.Abs(chargeTarget.position.x - RT_corner.x) < aroundDist)
            {
                targetOffset = left;
                return;
            }

            var targetPos1 = chargeTarget.position + left;
            var targetPos2 = chargeTarget.position + right;
            var len1 = Vector3.Distance(targetPos1, transform.position);
            var len2 = Vector3.Distance(targetPos2, transform.position);
            targetOffset = len1 > len2 ? right : left;
        }

        /// <summary>
        /// Leaves the charge through the given animation and re-arms the charge cooldown at 0.8–1.2
        /// × its interval. Every other skill cooldown is raised to at least 3 s, so no attack
        /// follows right after the charge.
        /// </summary>
        private void EndCharge(string endState)
        {
            _monsterAnim.ForceTransition(endState, 0.1f, false);
            chargeState = ChargeState.None;
            castChargeTimer = castChargeInterval * UnityEngine.Random.Range(0.8f, 1.2f);
            if (castHeadAtkTimer < 3)
            {
                castHeadAtkTimer = 3;
            }
            if (castLegAtkTimer < 3)
            {
                castLegAtkTimer = 3;
            }
            if (castTreadTimer < 3)
            {
                castTreadTimer = 3;
            }
        }

        /// <summary>
        /// True only during the dash phase, not during the slow approach.
        /// </summary>
        public bool IsFashCharge()
        {
            return chargeState == ChargeState.Fast;
        }

        /// <summary>
        /// Seeded per volley so every client spawns the same three balls. Their x direction is
        /// forced opposite to the bull's facing, which sprays them behind the dash.
        /// </summary>
        private void RpcBornChargeFireBall(int seed)
        {
            UnityEngine.Random.InitState(seed);
            for (int i = 0; i < 3; ++i)
            {
                float angle = UnityEngine.Random.Range(0, Mathf.Deg2Rad * 360);
                var dir = new Vector3(4 * Mathf.Cos(angle), Mathf.Sin(angle));
                dir.x = -Mathf.Abs(dir.x) * _monster.getDir();

                BornFireBall(transform.position, dir.normalized, UnityEngine.Random.Range(0.5f, 3f), 5.25f, UnityEngine.Random.Range(15f, 30f), UnityEngine.Random.value < ignitionFireRate);
            }
        }

        /// <summary>
        /// Requests a turn only when the transform lies on the side opposite the current facing.
        /// </summary>
        private void turnToTransform(Transform t)
        {
            if (_monster.getDir() * (t.position.x - transform.position.x) < 0)
            {
                _monster.moveHandler.needTurn = true;
            }
        }

        private void UpdateAttackingMove()
        {
            
        }

        private float reset_target_list_timer;

        /// <summary>
        /// Rebuilds the target list from the stage's hero layer once per second, keeping only
        /// children that have a living Creature.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (reset_target_list_timer > 0)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }

            reset_target_list_timer = 1;

            attackTargets.Clear();
            for (int i = 0; i < _ddSystem.stageCtrl.cur_stage.hero_layer.childCount; ++i)
            {
                Creature enemy = _ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (enemy != null && enemy.IsAlive)
                {
                    attackTargets.Add(enemy);
                }
            }
        }

        /// <summary>
        /// Animation event at the end of the charge wind-up; only the master enters the slow phase.
        /// </summary>
        private void EvtChargeStartEnd()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            TransitionToSlowCharge();
        }

        /// <summary>
        /// Animation event of the tread. Once HP is below 70%, it spawns a chest until
        /// maxChestCount is reached, then asks all clients to drop stones from one shared seed. The
        /// float cast keeps the HP ratio from being cut to 0 by integer division.
        /// </summary>
        private void EvtTreadBronObj()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (chestCount < maxChestCount && (float)_monster.propertiesInspector.CurrentHp/_monster.propertiesInspector.maxHp < 0.7f)
            {
                BornBullChest();
            }

            DDSystem.FuncRpcInt v = RpcBornStone;
            _ddSystem.CallRpcByViewID(RpcTarget.All, v, photonView.ViewID, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        /// <summary>
        /// Animation event that limits the current hit to the Back direction; the next attack start
        /// sets it back to Both.
        /// </summary>
        private void EvtChangeBackDist()
        {
            _damageInfo.atk_dir = ActionInfo.AttackDir.Back;
        }

        /// <summary>
        /// Animation event that drops up to dropCoinCount coins, each with chance dropCoinRate,
        /// behind the bull, then lowers the chance. Example: rate 1 and decrease 0.25 give chances
        /// of 1, 0.75, 0.5, 0.25 and then none.
        /// </summary>
        private void EvtDropCoins()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            for (int i = 0; i < dropCoinCount; ++i)
            {
                if (UnityEngine.Random.value < dropCoinRate)
                {
                    // Offsets from −1.5 to 0.5 are flipped by facing, so most coins land behind
                    // the bull.
                    Vector3 pot = new Vector3(UnityEngine.Random.Range(-1.5f, 0.5f), 0);
                    pot.x *= _monster.getDir();
                    _ddSystem.itemDropSys.coin_dropSys.GetCoin(transform.position + pot);
                }
            }
            dropCoinRate -= coinRateDecrease;
        }

        /// <summary>
        /// Animation event that turns the Monster's hardness calculation on for positive values and
        /// off otherwise.
        /// </summary>
        private void EvtSetIsCalculeHardVal(int val)
        {
            _monster.m_isCalculHardValue = val > 0;
        }

        /// <summary>
        /// Animation event of the head attack; the master sends one seed to all clients so the
        /// fire-ball burst matches everywhere.
        /// </summary>
        private void EvtBornFireBall()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            DDSystem.FuncRpcInt v = RpcBornHeadAtkFireBall;
            _ddSystem.CallRpcByViewID(RpcTarget.All, v, photonView.ViewID, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        /// <summary>
        /// Spawns one local fire ball under the temp layer. It deals 0.85 × attack, truncated, and
        /// its throwing animation gets direction, speed, start height and gravity. Only the
        /// master's copy is flagged as the server object. With isIgnition set, the explosion also
        /// leaves a fire that deals 0.2 × attack with no hardness or knockback, and its delayed
        /// transition uses ignitionFireTime.
        /// </summary>
        private void BornFireBall(Vector3 pos, Vector2 dir, float speed, float height, float g, bool isIgnition)
        {
            if (fireBallPrefab == null)
            {
                return;
            }

            GameObject ball = Instantiate(fireBallPrefab);
            ball.transform.position = pos;
            ball.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;

            // The sign of speed sets which way the ball entity faces.
            if (speed > 0)
            {
                ball.GetComponent<Entity>().changeDir(1);
            }
            else
            {
                ball.GetComponent<Entity>().changeDir(-1);
            }

            DamageInfo damageInfo = ball.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.tag = "eDamage_collider";
            damageInfo.damage = (int)(_monster.propertiesInspector.attack * 0.85f);
            Anim_Throwing_Bullet bullet_anim = ball.GetComponent<Anim_Throwing_Bullet>();
            bullet_anim.move_dir = dir;
            bullet_anim.speed = speed;
            bullet_anim.init_height = height;
            bullet_anim.gravity_a = g;
            bullet_anim.isServerObj = PhotonNetwork.IsMasterClient;

            ball.AddComponent<FadeInObj>();
            ball.GetComponent<FadeInObj>().fade_time = 0.3f;

            if (!isIgnition)
            {
                return;
            }
            // The closure reads the ball's position when it explodes, not where it was spawned.
            bullet_anim.onExplode += () =>
            {
                GameObject ignitionFire = Instantiate(ignitionFirePrefab);
                ignitionFire.transform.position = bullet_anim.transform.position;
                ignitionFire.transform.parent = _ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                DamageInfo damageInfo2 = ignitionFire.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                damageInfo2.tag = "eDamage_collider";
                damageInfo2.damage = (int)(_monster.propertiesInspector.attack * 0.2f);
                damageInfo2.hard_value = 0;
                damageInfo2.back_dis = 0;
                var transition = ignitionFire.GetComponent<DelayAnimationTransition>();
                if (transition != null)
                {
                    transition.delayTime = ignitionFireTime;
                }
            };
        }

        /// <summary>
        /// Reacts only while charging. A character-death event ends the charge only when no hero is
        /// alive. Any other event ends it right away, through idle if no dash has happened yet and
        /// attack3 otherwise.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (chargeState == ChargeState.None)
            {
                return;
            }
            if (obEvent.type == ObEventType.CharacterDead)
            {
                foreach (Hero hero in _ddSystem.heros)
                {
                    if (hero.IsAlive)
                    {
                        return;
                    }
                }
            }
            EndCharge(chargeCount == 0 ? "idle" : "attack3");
        }

        /// <summary>
        /// Removes the death-event subscription made in Start.
        /// </summary>
        public void ClearSelfFromSub()
        {
            CharacterDeadSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Writes the state machine, steering, cooldown, charge and coin state under fixed keys.
        /// RestoreState must read the same keys. Enums are stored as ints and Vector2 fields as
        /// Vector3. Target references and intervals are not stored; Start and the update methods
        /// rebuild them.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            //bossai
            saveDict.SetAttribute("_state", (int)_state);
            saveDict.SetAttribute("_stateTimer", _stateTimer);
            saveDict.SetAttribute("_isBossDied", _isBossDied);

            saveDict.SetAttribute("isHadStartAnim", isHadStartAnim);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            
            saveDict.SetAttribute("move_type", (int)move_type);
            saveDict.SetAttribute("move_type_timer", move_type_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);

            saveDict.SetAttribute("move_block_timer", move_block_timer);
            saveDict.SetAttribute("last_move_pos", last_move_pos);
            saveDict.SetAttribute("same_pos_count", same_pos_count);

            saveDict.SetAttribute("castHeadAtkTimer", castHeadAtkTimer);
            saveDict.SetAttribute("castLegAtkTimer", castLegAtkTimer);
            saveDict.SetAttribute("castTreadTimer", castTreadTimer);
            saveDict.SetAttribute("chestCount", chestCount);

            saveDict.SetAttribute("castChargeTimer", castChargeTimer);
            saveDict.SetAttribute("chargeTimer", chargeTimer);
            saveDict.SetAttribute("chargeState", (int)chargeState);
            saveDict.SetAttribute("chargeCount", chargeCount);

            saveDict.SetAttribute("fastChargeDir", fastChargeDir);
            saveDict.SetAttribute("targetOffset", targetOffset);
            saveDict.SetAttribute("turnTime", turnTime);
            saveDict.SetAttribute("lastChargeDir", (Vector3)lastChargeDir);
            saveDict.SetAttribute("fireBallTimer", fireBallTimer);

            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
            saveDict.SetAttribute("dropCoinRate", dropCoinRate);
        }

        /// <summary>
        /// Reads back the keys written by SetSaveState, casting ints back to enums and Vector3
        /// values to Vector2. Targets start empty, so steering re-picks a target and the slow
        /// charge phase looks up chargeTarget again.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            //bossai
            int tempState;
            saveDict.TryGetAttribute("_state", out tempState);
            _state = (BullState)tempState;
            saveDict.TryGetAttribute("_stateTimer", out _stateTimer);
            saveDict.TryGetAttribute("_isBossDied", out _isBossDied);

            saveDict.TryGetAttribute("isHadStartAnim", out isHadStartAnim);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            
            int tempMoveType;
            saveDict.TryGetAttribute("move_type", out tempMoveType);
            move_type = (MoveType)tempMoveType;
            saveDict.TryGetAttribute("move_type_timer", out move_type_timer);
            Vector3 v_mv2p = new Vector3();
            saveDict.TryGetAttribute("move_2_p", ref v_mv2p);
            move_2_p = v_mv2p;

            saveDict.TryGetAttribute("move_block_timer", out move_block_timer);
            saveDict.TryGetAttribute("last_move_pos", ref last_move_pos);
            saveDict.TryGetAttribute("same_pos_count", out same_pos_count);

            saveDict.TryGetAttribute("castHeadAtkTimer", out castHeadAtkTimer);
            saveDict.TryGetAttribute("castLegAtkTimer", out castLegAtkTimer);
            saveDict.TryGetAttribute("castTreadTimer", out castTreadTimer);
            saveDict.TryGetAttribute("chestCount", out chestCount);

            saveDict.TryGetAttribute("castChargeTimer", out castChargeTimer);
            saveDict.TryGetAttribute("chargeTimer", out chargeTimer);
            int tempChargeState;
            saveDict.TryGetAttribute("chargeState", out tempChargeState);
            chargeState = (ChargeState)tempChargeState;
            saveDict.TryGetAttribute("chargeCount", out chargeCount);

            saveDict.TryGetAttribute("fastChargeDir", ref fastChargeDir);
            saveDict.TryGetAttribute("targetOffset", ref targetOffset);
            saveDict.TryGetAttribute("turnTime", out turnTime);
            Vector3 temp_last = new Vector3();
            saveDict.TryGetAttribute("lastChargeDir", ref temp_last);
            lastChargeDir = temp_last;
            saveDict.TryGetAttribute("fireBallTimer", out fireBallTimer);

            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
            saveDict.TryGetAttribute("dropCoinRate", out dropCoinRate);
        }
    }
}
