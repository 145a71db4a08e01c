/*
 * Drives a boss each frame. Until the intro ends it does nothing. After that, on the master
 * client, it runs a state machine (Ready, Rest, MoveToTarget, MoveAwayTarget, RunToTarget) that
 * moves the boss relative to a hero and tries attacks, each gated by its own countdown timer.
 * Below 38% HP it turns angry: attack intervals shrink, movement speeds up, particles start and an
 * area attack unlocks. That area attack's coroutine sprays explosions around the boss and arms a
 * field of timed explosions near random heroes. The attack updaters share state: a successful
 * attack resets its own timer, delays the others, retargets move_target and often sends the boss
 * to Rest, while dash steering is sent to other clients by RPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using Photon.Pun;

namespace Solvenex
{
    // 甲虫黑帝 - 地狱形态
    public class AI_Boss_Beettarius_D : BossAI
    {
        /// <summary>
        /// Played when the boss becomes angry and stopped once when it dies. Either may be left
        /// unassigned, so every use is null-checked.
        /// </summary>
        public ParticleSystem anger_gas;
        public ParticleSystem anger_halo;

        // 开场动画
        bool m_isStart = false;
        // 是否发怒
        bool isAngry = false;
        // 是否已死亡
        bool m_isBossDIe = false;

        /// <summary>
        /// Cached in Start. Update returns at once while monster is still null.
        /// </summary>
        Monster monster;
        MonsterAnim monsterAnim;
        /// <summary>
        /// Found through the scene object named "system". Supplies the hero list, the current
        /// stage's hero layer and the effects manager.
        /// </summary>
        DDSystem ddSystem;

        [DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            // Update does nothing, not even death handling, until this flag is set.
            m_isStart = true;
        }

        public override void StartAnim()
        {
            base.StartAnim();
            monsterAnim.attack1();
        }

        /* 攻击间隔 */
        float normal_atk_interval = 3f;
        float sagittarius_atk_interval = 5f;
        float dash_atk_interval = 7f;
        /// <summary>
        /// Scaled by CD_Interval in Start like the other intervals, but the 0.9 anger multiplier is
        /// not applied to it.
        /// </summary>
        float demon_aoe_interval = 6f;

        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            // Base intervals are in seconds and all scale by the global cooldown factor. For
            // example, a factor of 0.5 turns the 3 s normal interval into 1.5 s and the 7 s dash
            // interval into 3.5 s.
            normal_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            sagittarius_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            dash_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            demon_aoe_interval *= GameSettingMgr.singleton.CD_Interval;

            // Random starting timers stagger the first attacks. The normal attack comes anywhere
            // within one interval, and the ranged and dash attacks between half and one and a half
            // intervals. demon_aoe_timer keeps its default 0 and is zeroed again on anger, so the
            // area attack is ready as soon as it unlocks.
            normal_atk_timer = Random.Range(0f, normal_atk_interval);
            sagittarius_atk_timer = Random.Range(0.5f, 1.5f) * sagittarius_atk_interval;
            dash_atk_timer = Random.Range(0.5f, 1.5f) * dash_atk_interval;

            // Ready holds the boss still until a hero comes near, it takes damage, or these 20 s
            // run out.
            m_state = BeettariusState.Ready;
            m_state_timer = 20f;
        }

        void Update()
        {
            if (monster == null)
            {
                return;
            }
            if (!m_isStart)
            {
                return;
            }
            if (m_isBossDIe)
            {
                return;
            }
            // Death is latched, so the particle systems are stopped once and every later frame
            // returns early.
            if (!monster.IsAlive)
            {
                m_isBossDIe = true;
                if (anger_gas != null)
                {
                    anger_gas.Stop();
                }
                if (anger_halo != null)
                {
                    anger_halo.Stop();
                }
                return;
            }
            
            // 进入发怒状态
            if (!isAngry && monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp * 0.38f)
            {
                // Runs once, since isAngry latches; with maxHp 1000 it triggers when CurrentHp
                // drops below 380. Only the stored intervals shrink, so timers already counting
                // keep their values until their next reset.
                isAngry = true;
                normal_atk_interval *= 0.9f;
                sagittarius_atk_interval *= 0.9f;
                dash_atk_interval *= 0.9f;
                monster.moveSpeed_factor = 1.1f;
                Debug.Log("boss is angry");
                demon_aoe_timer = 0f;
                if (anger_gas != null)
                {
                    anger_gas.Play();
                }
                if (anger_halo != null)
                {
                    anger_halo.Play();
                }
            }

            // Everything above runs on every client, so the anger particles show for all. The
            // state machine, attacks, retargeting and field explosions below run only on the
            // master client.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (m_state == BeettariusState.Ready)
            {    
                m_state_timer -= Time.deltaTime;
                //有角色靠近
                foreach (Hero hero in ddSystem.heros)
                {
                    if (hero == null)
                    {
                        continue;
                    }
                    // Only horizontal distance counts here, so a hero within 12 units on any row
                    // wakes the boss.
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12f)
                    {
                        m_state = BeettariusState.Rest;
                        m_state_timer = 1f;
                        break;
                    }
                }
                // boss被击
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    // Damage also leaves Ready but keeps the remaining time, so Rest waits that
                    // remainder out before choosing a move. When the 20 s have run out, the timer
                    // is already negative and Rest chooses on its next frame.
                    m_state = BeettariusState.Rest;
                }
                else if (m_state_timer < 0f)
                {
                    m_state = BeettariusState.Rest;
                }
            }
            else if (m_state == BeettariusState.Rest)
            {
                // Rest stands idle. Once its timer runs out it picks a move lasting 2 to 5 s: it
                // backs off when within 1 unit of move_target, or within 5 units while a dash
                // attack is pending; otherwise it approaches.
                monsterAnim.idle();

                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0f && move_target != null)
                {
                    float dis = MyMath.Distance(transform.position, move_target.position);
                    if (dis < 1f || (doDashAtk && dis < 5f))
                    {
                        m_state = BeettariusState.MoveAwayTarget;
                    }else
                    {
                        m_state = BeettariusState.MoveToTarget;
                    }
                    m_state_timer = Random.Range(2f, 5f);
                }

                // Checked on every Rest frame after the choice above, so it overrides that choice.
                // It also cuts the rest short whenever the target is this close.
                if (move_target != null && MyMath.DistanceYHalf(transform.position, move_target.position) < 2.2f)
                {
                    m_state = BeettariusState.MoveAwayTarget;
                    m_state_timer = Random.Range(0.5f, 2f);
                }

                //检查攻击条件
                // 普通攻击
                UpdateNormalAtk();
                // 远程物理攻击
                UpdateSagittariusAtk();
                // 瞬移冲刺攻击
                UpdateDashAtk();

                // The area attack is only tried in angry mode. RunToTarget below tries only the
                // dash, which is where a run turns into a dashAttack.
                if (isAngry)
                {
                    UpdateDemonAoe();
                }
            }
            else if (m_state == BeettariusState.MoveToTarget)
            {
                UpdateMoveToTarget();

                // 普通攻击
                UpdateNormalAtk();
                // 远程物理攻击
                UpdateSagittariusAtk();
                // 瞬移冲刺攻击
                UpdateDashAtk();

                if (isAngry)
                {
                    UpdateDemonAoe();
                }
            }
            else if (m_state == BeettariusState.MoveAwayTarget)
            {
                UpdateMoveAwayTarget();

                // 普通攻击
                UpdateNormalAtk();
                // 远程物理攻击
                UpdateSagittariusAtk();
                // 瞬移冲刺攻击
                UpdateDashAtk();

                if (isAngry)
                {
                    UpdateDemonAoe();
                }
            }
            else if (m_state == BeettariusState.RunToTarget)
            {
                UpdateRunToTarget();

                // 瞬移冲刺攻击
                UpdateDashAtk();
            }

            // 重新选择目标
            reset_move_target_timer -= Time.deltaTime;
            // Retargets to the nearest hero-layer transform once per second. A null result keeps
            // the old target, and there is no retargeting during a dash run.
            // reset_move_target_timer starts at 0, so the first master frame picks a target.
            if (reset_move_target_timer < 0f && m_state != BeettariusState.RunToTarget)
            {
                reset_move_target_timer = 1f;

                Transform target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                if (null != target)
                {
                    move_target = target;
                }
            }

            // Once armed, the field explodes on its own schedule whatever state the boss is in.
            if (is_demon_field)
            {
                UpdateDemonField();
            }
        }

        // 层级间移动状态
        BeettariusState m_state;
        /// <summary>
        /// Shared by every state; each transition writes a new duration into it.
        /// </summary>
        float m_state_timer = 0f;
        enum BeettariusState 
        { 
            Ready,      // 进场状态，此时处于可反击状态
            Rest,       // 静止休息状态
            MoveToTarget,   // 移动到目标附近
            MoveAwayTarget, // 远离当前目标
            RunToTarget // 冲到目标附近
        }
        // 移动目标
        Transform move_target;
        float reset_move_target_timer = 0f;
        // 移动粒子间隔
        float move_smoke_timer;
        /// <summary>
        /// Approach logic. When its timer runs out it switches to Rest but still moves this frame.
        /// It stops early within 2 units, and backs off when nearly straight above or below the
        /// target (under 1 unit apart in x and over 0.5 in y).
        /// </summary>
        void UpdateMoveToTarget()
        {
            if (move_target == null)
            {
                return;
            }
            m_state_timer -= Time.deltaTime;
            if (m_state_timer < 0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(0.5f, 1.5f);
            }

            float dis = MyMath.DistanceYHalf(transform.position, move_target.position);
            float dis_x = Mathf.Abs(move_target.position.x - transform.position.x);
            float dis_y = Mathf.Abs(move_target.position.y - transform.position.y);
            if (dis < 2f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(0.5f, 1f);
                return;
            }else if (dis_x < 1f && dis_y > 0.5f)
            {
                m_state = BeettariusState.MoveAwayTarget;
                m_state_timer = Random.Range(0.5f, 1f);
                isMoveAway_blockMove = false;
                return;
            }

            // Movement is applied only while monsterAnim.move() returns true.
            if (monsterAnim.move())
            {
                // Multiplying y by 5 gives vertical gaps more weight: a raw direction of (4, 0.4)
                // becomes (4, 2) before normalizing to MoveSpeed.
                Vector3 dir = move_target.position - transform.position;
                // 按照坐标屏幕表现比例调整y轴速度
                dir.y *= 5f;
                // 调整方向，尽量移动到同一层
                if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)
                {
                    // When either side is blocked, y is overridden to steer toward the band |y| <
                    // 1. Inside that band, between x 17 and 23, it is pushed away from y = 0 by
                    // its sign.
                    if (transform.position.y < -1f)
                    {
                        dir.y = 4f;
                    }else if (transform.position.y > 1f)
                    {
                        dir.y = -4f;
                    }
                    else if (transform.position.x < 23f && transform.position.x > 17
                        && Mathf.Abs(transform.position.y) < 1f)
                    {
                        if (transform.position.y > 0f)
                        {
                            dir.y = 4f;
                        }
                        else
                        {
                            dir.y = -4f;
                        }
                    }
                }
                dir = dir.normalized * monster.MoveSpeed;
                monster.moveHandler.offset_x = dir.x;
                monster.moveHandler.offset_y = dir.y;
                // Flags a turn when the horizontal motion is against the current facing, so the
                // boss faces the way it walks.
                if (dir.x * monster.getDir() < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }

                move_smoke_timer -= Time.deltaTime;
                if (move_smoke_timer < 0f)
                {
                    // A smoke puff every 0.1 to 0.2 s, jittered around the boss position and
                    // biased slightly downward.
                    move_smoke_timer = Random.Range(0.1f, 0.2f);
                    Vector3 smokePos = transform.position;
                    smokePos.x += Random.Range(-0.5f, 0.5f);
                    smokePos.y += Random.Range(-0.3f, 0.2f);
                    monster.BornSmoke(smokePos);
                }
            }
        }

        // 防止卡壳
        float moveAway_blockTimer;
        /// <summary>
        /// Escape mode for MoveAwayTarget. It is entered after moveHandler has reported a block for
        /// more than 0.5 s in a row.
        /// </summary>
        bool isMoveAway_blockMove = false;
        Vector3 moveAway_toPos;
        void UpdateMoveAwayTarget()
        {
            if (move_target == null)
            {
                return;
            }
            // 检测卡壳
            if (!isMoveAway_blockMove && monster.moveHandler.isBlock())
            {
                moveAway_blockTimer += Time.deltaTime;
                if (moveAway_blockTimer > 0.5f)
                {
                    isMoveAway_blockMove = true;
                    // Entering escape mode also grants a fresh 2 to 4 s of fleeing. The block
                    // timer resets whenever the boss is not blocked or escape mode is already on.
                    m_state_timer = Random.Range(2f, 4f);
                }
                    
            }
            else
            {
                moveAway_blockTimer = 0f;
            }

            m_state_timer -= Time.deltaTime;
            if (m_state_timer < 0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(0.5f, 1.5f);
                isMoveAway_blockMove = false;
                return;
            }
            
            // Fleeing stops once the boss is more than 5 units from the target. Every exit from
            // this state clears escape mode.
            if (MyMath.Distance(transform.position, move_target.position) > 5f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(0.5f, 1.5f);
                isMoveAway_blockMove = false;
                return;
            }

            if (monsterAnim.move())
            {
                // Escape mode shifts the reference point 5 units outward from x = 20, which makes
                // the boss flee toward x = 20. With the boss at 22 and the target at 20, dir.x is
                // -2 and the boss heads right; shifted to 25, dir.x becomes 3 and it heads left.
                Vector3 away_target_pos = move_target.position;
                //防卡壳
                if (isMoveAway_blockMove)
                {
                    if (transform.position.x > 20f)
                    {
                        away_target_pos.x += 5f;;
                    }
                    else
                    {
                        away_target_pos.x -= 5f;;
                    }
                }
                Vector3 dir = away_target_pos - transform.position;
                // Keeps the horizontal part at least as large as the vertical one. For example,
                // (0.5, -2) becomes (2, -2), then y is scaled by 1.5 to (2, -3) before normalizing
                // to 1.5 times MoveSpeed.
                if (Mathf.Abs(dir.x) < Mathf.Abs(dir.y))
                {
                    if (dir.x > 0f)
                    {
                        dir.x = Mathf.Abs(dir.y);
                    }
                    else
                    {
                        dir.x = -Mathf.Abs(dir.y);
                    }
                }
                dir.y *= 1.5f;
                dir = dir.normalized * monster.MoveSpeed * 1.5f;

                // Only x is negated, so the boss retreats horizontally while still closing the
                // vertical gap toward the target's row.
                monster.moveHandler.offset_x = -1 * dir.x;
                monster.moveHandler.offset_y = dir.y;

                // The turn check uses the un-negated x, so the boss keeps facing the target while
                // backing away from it.
                if (dir.x * monster.getDir() < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }

                move_smoke_timer -= Time.deltaTime;
                if (move_smoke_timer < 0f)
                {
                    move_smoke_timer = Random.Range(0.1f, 0.2f);
                    Vector3 smokePos = transform.position;
                    smokePos.x += Random.Range(-0.5f, 0.5f);
                    smokePos.y += Random.Range(-0.3f, 0.2f);
                    monster.BornSmoke(smokePos);
                }
            }
        }

        // 普通攻击
        float normal_atk_timer;
        bool doNormalAtk;
        Transform normal_atk_target; // 攻击目标
        /// <summary>
        /// The flag stays raised after the timer expires until the animator allows an attack and a
        /// random hero is in range. The range is 2 to 4.5 units horizontally and under 0.5
        /// vertically.
        /// </summary>
        void UpdateNormalAtk()
        {
            normal_atk_timer -= Time.deltaTime;
            if (normal_atk_timer < 0f)
            {
                doNormalAtk = true;
            }
            
            if (doNormalAtk && monsterAnim.isCanAtk())
            {
                Creature hero = getRandomHero();
                if (hero != null && hero.IsAlive)
                {
                    float dis_x = Mathf.Abs(transform.position.x - hero.transform.position.x);
                    float dis_y = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (dis_x < 4.5f && dis_x > 2f && dis_y < 0.5f)
                    {
                        doNormalAtk = false;
                        // A successful attack resets its own timer to 0.8 to 1.2 intervals. It
                        // also pushes every other attack timer back by 0.5 to 1 s, including the
                        // area attack's.
                        normal_atk_timer = Random.Range(0.8f, 1.2f) * normal_atk_interval;
                        sagittarius_atk_timer += Random.Range(0.5f, 1f);
                        dash_atk_timer += Random.Range(0.5f, 1f);
                        demon_aoe_timer += Random.Range(0.5f, 1f);

                        monsterAnim.attack0();
                        turnToTarget(hero.transform);

                        move_target = hero.transform; // 攻击后立即移动到当前目标

                        normal_atk_target = hero.transform;

                        // 大概率接下来调整位置
                        if (Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }

            // 1字段攻击新向目标
            if (normal_atk_target != null && monster.isDashFont && !monsterAnim.isNotInState("attack0"))
            {
                // While attack0 is in its forward-dash phase, the dash keeps the facing on x and
                // aims y at the target's height. The direction is sent to other clients, and the
                // dash speed is zeroed and synced once within 1.5 units.
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = normal_atk_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);

                if (MyMath.Distance(transform.position, normal_atk_target.transform.position) < 1.5f)
                {
                    monster.dashFront_speed = 0f;
                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                }
            }
        }

        //远程物理攻击
        float sagittarius_atk_timer;
        bool doSagittariusAtk;
        /// <summary>
        /// Ranged attack: 3 to 8 units horizontally and under 0.5 vertically. A success delays the
        /// other attacks by 1 to 2 s, longer than the other attacks' 0.5 to 1 s delays.
        /// </summary>
        void UpdateSagittariusAtk()
        {
            sagittarius_atk_timer -= Time.deltaTime;
            if (sagittarius_atk_timer < 0f)
            {
                doSagittariusAtk = true;
            }

            if (doSagittariusAtk && monsterAnim.isCanAtk())
            {
                Creature hero = getRandomHero();
                if (hero != null && hero.IsAlive)
                {
                    float dis_x = Mathf.Abs(transform.position.x - hero.transform.position.x);
                    float dis_y = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (dis_x < 8f && dis_x > 3f && dis_y < 0.5f)
                    {
                        doSagittariusAtk = false;
                        sagittarius_atk_timer = Random.Range(0.8f, 1.2f) * sagittarius_atk_interval;
                        normal_atk_timer += Random.Range(1f, 2f);
                        dash_atk_timer += Random.Range(1f, 2f);
                        demon_aoe_timer += Random.Range(1f, 2f);

                        monsterAnim.attack1();
                        turnToTarget(hero.transform);

                        move_target = hero.transform; // 攻击后立即移动到当前目标
                        // 大概率接下来调整位置
                        if (Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }
        }

        //瞬移冲刺攻击
        float dash_atk_timer;
        bool doDashAtk;
        Transform dashAtkTarget;
        /// <summary>
        /// Dash attack. A success starts the run animation and switches to RunToTarget for 4 to 6
        /// s, with dashAtkTarget fixed for the rest of the dash.
        /// </summary>
        void UpdateDashAtk()
        {
            dash_atk_timer -= Time.deltaTime;
            if (dash_atk_timer < 0f)
            {
                doDashAtk = true;
            }

            if (doDashAtk && monsterAnim.isCanAtk())
            {
                Creature hero = getRandomHero();
                if (hero != null && hero.IsAlive)
                {
                    float dis = MyMath.Distance(transform.position, hero.transform.position);
                    float dis_y = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    // Needs a hero more than 7 units away whose vertical gap is under a quarter of
                    // that distance. At 10 units, the gap must be under 2.5.
                    if (dis > 7f && dis / 4f > dis_y)
                    {
                        doDashAtk = false;
                        dash_atk_timer = Random.Range(0.8f, 1.2f) * dash_atk_interval;
                        normal_atk_timer += Random.Range(0.5f, 1f);
                        sagittarius_atk_timer += Random.Range(0.5f, 1f);
                        demon_aoe_timer += Random.Range(0.5f, 1f);

                        turnToTarget(hero.transform);

                        move_target = hero.transform; // 攻击后立即移动到当前目标
                        dashAtkTarget = hero.transform;
                        // 状态转换
                        m_state = BeettariusState.RunToTarget;
                        m_state_timer = Random.Range(4f, 6f);

                        monster.DoAttack("run", false);
                    }
                }
            }

            //冲刺和准备状态
            if (dashAtkTarget != null && !monsterAnim.isNotInState("run"))
            {
                // During the run animation, getting within 4.5 units, or within 3 horizontally,
                // turns the run into dashAttack and returns control to Rest for 1 to 2 s.
                float dis = MyMath.Distance(transform.position, dashAtkTarget.position);
                float dis_x = Mathf.Abs(transform.position.x - dashAtkTarget.position.x);
                //冲刺速度较快
                if (dis < 4.5f || dis_x < 3f)
                {
                    monsterAnim.dashAttack();
                    m_state = BeettariusState.Rest;
                    m_state_timer = Random.Range(1f, 2f);
                }
            }

            // 冲刺攻击新向目标
            if (dashAtkTarget != null && monster.isDashFont && !monsterAnim.isNotInState("dashAttack"))
            {
                // Same steering as for attack0, but the dash stops at 1.2 units.
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = dashAtkTarget.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);

                if (MyMath.Distance(transform.position, dashAtkTarget.transform.position) < 1.2f)
                {
                    monster.dashFront_speed = 0f;
                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                }
            }
        }

        /// <summary>
        /// Run phase of the dash. When the 4 to 6 s timer expires it falls back to Rest but still
        /// moves this frame. A target behind the current facing aborts the run at once.
        /// </summary>
        void UpdateRunToTarget()
        {
            if (dashAtkTarget == null)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = 1f;
                return;
            }

            m_state_timer -= Time.deltaTime;
            if (m_state_timer < 0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(1f, 2f);
            }

            //冲刺指向反了
            if ((dashAtkTarget.position.x - transform.position.x) * monster.getDir() < 0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(1f, 2f);
                return;
            }

            if (monsterAnim.run())
            {
                // Runs at 2.5 times MoveSpeed with y weighted by 3 instead of 5. The side-blocked
                // correction lacks the middle-band case used when walking.
                Vector3 dir = dashAtkTarget.position - transform.position;
                // 按照坐标屏幕表现比例调整y轴速度
                dir.y *= 3f;
                // 调整方向，尽量移动到同一层
                if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)
                {
                    if (transform.position.y < -1f)
                    {
                        dir.y = 4f;
                    }
                    else if (transform.position.y > 1f)
                    {
                        dir.y = -4f;
                    }
                }
                dir = dir.normalized * monster.MoveSpeed * 2.5f;
                monster.moveHandler.offset_x = dir.x;
                monster.moveHandler.offset_y = dir.y;
                if (dir.x * monster.getDir() < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }

                move_smoke_timer -= Time.deltaTime;
                if (move_smoke_timer < 0f)
                {
                    // Smoke is denser while running: a puff every 0.03 to 0.1 s.
                    move_smoke_timer = Random.Range(0.03f, 0.1f);
                    Vector3 smokePos = transform.position;
                    smokePos.x += Random.Range(-0.5f, 0.5f);
                    smokePos.y += Random.Range(-0.3f, 0.2f);
                    monster.BornSmoke(smokePos);
                }
            }

            // 被击退
            if (!monsterAnim.isNotInState("beAttackedA")
                || !monsterAnim.isNotInState("beAttackedB")
                || !monsterAnim.isNotInState("beKnockedDown"))
            {
                // Being hit or knocked down ends the run, even if the block above already moved
                // the boss this frame.
                m_state = BeettariusState.Rest;
                m_state_timer = Random.Range(1f, 2f);
            }
        }


        /* 地狱招 */
        float demon_aoe_timer;
        bool doDemonAoe;
        /// <summary>
        /// Area attack, called only in angry mode. Unlike the others it picks directly from
        /// ddSystem.heros and gates on isCanSkill. It needs a hero within 4 units overall and 1.5
        /// vertically.
        /// </summary>
        void UpdateDemonAoe()
        {
            demon_aoe_timer -= Time.deltaTime;
            if (demon_aoe_timer < 0f)
            {
                doDemonAoe = true;
            }

            if (doDemonAoe && monsterAnim.isCanSkill())
            {
                int index = Random.Range(0, ddSystem.heros.Count);
                Hero hero = ddSystem.heros[index];
                if (hero != null && hero.IsAlive)
                {
                    float dis = MyMath.Distance(hero.transform.position, transform.position);
                    float dis_y = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (dis < 4f && dis_y < 1.5f)
                    {
                        doDemonAoe = false;
                        demon_aoe_timer = Random.Range(0.8f, 1.2f) * demon_aoe_interval;
                        normal_atk_timer += Random.Range(0.5f, 1f);
                        sagittarius_atk_timer += Random.Range(0.5f, 1f);
                        dash_atk_timer += Random.Range(0.5f, 1f);

                        monsterAnim.skill();
                        turnToTarget(hero.transform);

                        move_target = hero.transform; // 攻击后立即移动到当前目标

                        // 大概率接下来调整位置
                        if (Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }
        }

        // 地狱招发动特效
        #region 地狱招
        [DoNotRename]
        void EvtBeginDemonAoe()
        {
            // Runs the explosion sweep as a coroutine, so its 0.1 s waits span frames.
            StartCoroutine(BeginDemonAoe());
        }

        IEnumerator BeginDemonAoe()
        {
            // Positions are fixed before the first wait, so moving during the sweep does not shift
            // them. Multiplying x by the facing mirrors the ring: index 0 is 2.5 units in front, 7
            // is 2.5 behind, and 3 and 4 are 1.3 above and below.
            int dir = monster.getDir();
            Vector3[] effect_pos = new Vector3[8];
            effect_pos[0] = new Vector3(2.5f * dir, 0f) + transform.position;
            effect_pos[1] = new Vector3(1.3f * dir, 0.7f) + transform.position;
            effect_pos[2] = new Vector3(1.3f * dir, -0.7f) + transform.position;
            effect_pos[3] = new Vector3(0 * dir, 1.3f) + transform.position;
            effect_pos[4] = new Vector3(0 * dir, -1.3f) + transform.position;
            effect_pos[5] = new Vector3(-1.3f * dir, 0.7f) + transform.position;
            effect_pos[6] = new Vector3(-1.3f * dir, -0.7f) + transform.position;
            effect_pos[7] = new Vector3(-2.5f * dir, 0f) + transform.position;

            yield return new WaitForSeconds(0.1f);

            for (int i = 0; i < 8; i++)
            {
                // Each explosion from the effects manager copies the boss's own damage value and
                // gets the eDamage_collider tag. The same value is saved for the field explosions.
                GameObject effect = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
                effect.transform.position = effect_pos[i];

                DamageInfo damageInfo = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                DamageInfo damageInfo_boss = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                damageInfo.damage = damageInfo_boss.damage;
                damageInfo.tag = "eDamage_collider";

                demon_power_explode_damage = damageInfo_boss.damage;

                // Pauses after indices 0, 2, 4, 6 and 7 group the eight bursts into five 0.1 s
                // waves sweeping front to back: {0}, {1,2}, {3,4}, {5,6}, {7}.
                if (i == 0 || i == 2 || i == 4 || i == 6 || i == 7)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // The first sweep arms the field with a 3 s delay. Later sweeps leave it alone, and
            // nothing in this class disarms it.
            if (!is_demon_field)
            {
                is_demon_field = true;
                demon_field_timer = 3f;
            }
        }

        /* 地狱力场定时爆炸 */
        bool is_demon_field = false;
        float demon_field_timer = 0f;
        int demon_power_explode_damage = 0;
        /// <summary>
        /// Each time the timer runs out it rearms for 0.5 to 2 s and, if a hero is found, drops an
        /// explosion within 2 units horizontally and 1 vertically of that hero. The damage is the
        /// value saved by the last sweep.
        /// </summary>
        void UpdateDemonField()
        {
            if (!is_demon_field)
            {
                return;
            }

            demon_field_timer -= Time.deltaTime;
            if (demon_field_timer < 0f)
            {
                demon_field_timer = Random.Range(0.5f, 2f);
                Creature hero = getRandomHero();
                if (hero != null)
                {
                    Vector3 explodePos = hero.transform.position;
                    explodePos.x += Random.Range(-2f, 2f);
                    explodePos.y += Random.Range(-1f, 1f);
                    monster.BornExplosion("demon_power_explode", explodePos, demon_power_explode_damage);
                }
            }
        }

        /// <summary>
        /// 从所有角色中随机一个
        /// </summary>
        /// <returns></returns>
        Creature getRandomHero()
        {
            // Makes six draws (count 0 through 5) of a random hero-layer child and keeps the first
            // live one. Returns null if the layer is empty or every draw hits a dead hero.
            Creature ret = null;
            int count = 0;
            do
            {
                int index = Random.Range(0, ddSystem.stageCtrl.cur_stage.hero_layer.childCount);
                if (ddSystem.stageCtrl.cur_stage.hero_layer.childCount > 0)
                {
                    Transform heroTransform = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(index);
                    if (heroTransform != null)
                    {
                        Creature hero = heroTransform.GetComponent<Creature>();
                        if (hero.IsAlive)
                        {
                            ret = hero;
                            break;
                        }
                    }
                }
                count += 1;
            }
            while (count <= 5);

            // 优先搜索友军
            Transform helpHero = GetHelpingHero();
            // Whenever GetHelpingHero returns a transform, its Creature replaces the random pick.
            if(helpHero != null)
            {
                ret = helpHero.GetComponent<Creature>();
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// 朝向目标
        /// </summary>
        /// <param name="target"></param>
        void turnToTarget(Transform target)
        {
            if (target != null)
            {
                // Compares local positions; a target on the side opposite the facing sets
                // needTurn.
                if ((target.localPosition.x - transform.localPosition.x) * monster.getDir() < 0f)
                {
                    monster.moveHandler.needTurn = true;
                }
            }
        }

        public override void BossDie()
        {
            base.BossDie();
            // Runs the base boss death handling first, then the monster's own die().
            monster.die();
        }
    }
}
