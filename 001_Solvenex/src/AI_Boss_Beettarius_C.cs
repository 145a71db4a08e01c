/*
 * Drives a boss monster's behaviour every frame. Once PaintingEnd has run, it moves between
 * resting, approaching and backing away from a chosen hero, while four cooldown timers decide when
 * to launch a melee attack, a ranged attack, a jump attack and, below 38% HP, an area attack.
 * Death cleanup and the switch to angry mode run on every client. The state machine and attack
 * choice run only on the Photon master client, which pushes dash direction and speed to the other
 * clients by RPC. The area attack, started from an animation event, spawns a ring of explosions
 * and then turns on a field that keeps dropping explosions near random heroes on all clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    // 甲蟲
    public class AI_Boss_Beettarius_C : BossAI
    {
        /// <summary>
        /// Particle effects played when angry mode starts and stopped when the boss dies. Either
        /// one may be left unassigned, because both uses check for null.
        /// </summary>
        public ParticleSystem anger_gas;
        public ParticleSystem anger_halo;

        /// <summary>
        /// Set by PaintingEnd. Update does nothing until this is true.
        /// </summary>
        bool m_isStart;
        /// <summary>
        /// Latched once HP falls below 38% of max and never cleared, so the angry changes are
        /// applied only once.
        /// </summary>
        bool isAngry = false;
        /// <summary>
        /// Latched when the monster is first seen dead, so the particle cleanup in Update runs a
        /// single time and later frames return at once.
        /// </summary>
        bool m_isBossDIe = false;
        Monster monster;
        MonsterAnim monsterAnim;

        DDSystem ddSystem;

        /// <summary>
        /// Movement states handled by Update on the master client. Attacks are evaluated in every
        /// state except Ready.
        /// </summary>
        enum BeettariusState
        {
            Ready,
            Rest,
            MoveToTarget,
            MoveAwayTarget,
        };

        BeettariusState m_state;
        /// <summary>
        /// Base cooldowns in seconds. Start scales them by the global CD factor, and angry mode
        /// cuts the first three by 10%. The area interval is not cut.
        /// </summary>
        float normal_atk_interval = 3.0f;
        float sagittarius_atk_interval = 5.0f;
        float jump_atk_interval = 5.0f;
        float demon_aoe_interval = 6.0f;

        /// <summary>
        /// Countdown shared by all states. Ready uses it as the longest wait, Rest as the pause
        /// before moving, and the two move states as their time limit.
        /// </summary>
        float m_state_timer;

        /// <summary>
        /// Hero the boss moves toward or away from. Update refreshes it every second, and every
        /// launched attack overwrites it with that attack's hero.
        /// </summary>
        Transform move_target;
        /// <summary>
        /// Counts down to the next retarget, so the nearest hero is looked up about once per
        /// second.
        /// </summary>
        float reset_move_target_timer;
        float move_smoke_timer = 0.0f;

        /// <summary>
        /// Time spent blocked while retreating. After more than 0.5 s blocked, the flag below
        /// switches the retreat to a sidestep reference point.
        /// </summary>
        float moveAway_blockTimer;
        bool isMoveAway_blockMove;
        Vector3 moveAway_toPos;

        /// <summary>
        /// Each attack has a countdown and a pending flag. The flag is set when the countdown goes
        /// negative and stays set until a hero is inside that attack's range window, so an attack
        /// waits for a valid target instead of being skipped.
        /// </summary>
        float normal_atk_timer = 0.0f;
        bool doNormalAtk = false;
        /// <summary>
        /// Hero of the last melee attack, used to steer that attack's dash.
        /// </summary>
        Transform normal_atk_target;
        float sagittarius_atk_timer = 0.0f;
        bool doSagittariusAtk = false;
        float jump_atk_timer = 0.0f;
        bool doJumpAtk = false;
        /// <summary>
        /// Hero of the last jump attack, used to steer that attack's dash.
        /// </summary>
        Transform jumpAtkTarget;
        float demon_aoe_timer = 0.0f;
        bool doDemonAoe = false;

        /// <summary>
        /// Turned on after the first ring of the area attack and never turned off, so field
        /// explosions continue for the rest of the fight.
        /// </summary>
        bool is_demon_field = false;
        float demon_field_timer = 0.0f;

        /// <summary>
        /// Damage copied from the boss's own damage object while the ring spawns, then reused for
        /// the field explosions on this client.
        /// </summary>
        int demon_power_explode_damage;

        /// <summary>
        /// Lets Update begin running after the base handling.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            m_isStart = true;
        }

        /// <summary>
        /// Plays the ranged attack animation as the intro animation.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            monsterAnim.attack1();
        }

        /// <summary>
        /// Caches components, scales every base interval by the global CD factor and randomises the
        /// first cooldowns. At a factor of 1.0, the first melee becomes ready within 0–3 s and the
        /// ranged and jump attacks within 2.5–7.5 s. The area timer starts at 0, and the angry
        /// switch zeroes it again. Ready lasts at most 20 s.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            normal_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            sagittarius_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            jump_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            demon_aoe_interval *= GameSettingMgr.singleton.CD_Interval;

            normal_atk_timer = UnityEngine.Random.Range(0.0f, normal_atk_interval);
            sagittarius_atk_timer = UnityEngine.Random.Range(0.5f, 1.5f) * sagittarius_atk_interval;
            jump_atk_timer = UnityEngine.Random.Range(0.5f, 1.5f) * jump_atk_interval;

            m_state = BeettariusState.Ready;

            m_state_timer = 20.0f;
        }

        /// <summary>
        /// Runs every frame on every client. The early returns keep it idle before the start, after
        /// death and without a Monster component.
        /// </summary>
        void Update()
        {
            if (!m_isStart)
            {
                return;
            }

            if (m_isBossDIe)
            {
                return;
            }

            if (monster == null)
            {
                return;
            }

            // Runs before the master check, so each client stops its own particles when the boss
            // dies.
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

            // 生氣模式
            if (!isAngry && monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp * 0.38f)
            {
                // Example: with maxHp 1000, the switch happens once CurrentHp is below 380. At CD
                // 1.0 the melee interval drops from 3.0 to 2.7 s, movement speed factor becomes
                // 1.1, and the area attack is ready at once because its timer is zeroed. Like the
                // death check, this runs on every client.
                isAngry = true;

                normal_atk_interval *= 0.9f;
                sagittarius_atk_interval *= 0.9f;
                jump_atk_interval *= 0.9f;
                monster.moveSpeed_factor = 1.1f;

                Debug.Log(transform.name + "is angry");

                demon_aoe_timer = 0.0f;

                if (anger_gas != null)
                {
                    anger_gas.Play();
                } 
                if (anger_halo != null)
                {
                    anger_halo.Play();
                }
            }

            // Everything below, including state changes, attacks, retargeting and field
            // explosions, runs only on the master client.
            if (!PhotonNetwork.IsMasterClient)
                return;
                
            // The boss wakes when any hero is within 12 units horizontally (Rest for 1 s), when
            // its HP is below max, or when the 20 s timer runs out. The last two cases keep
            // whatever time is left on the timer.
            if (m_state == BeettariusState.Ready)
            {
                m_state_timer -= Time.deltaTime; 
                foreach (var hero in ddSystem.heros)
                {
                    if (hero == null)
                    {
                        continue;
                    }
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12.0f)
                    {
                        m_state = BeettariusState.Rest;
                        m_state_timer = 1.0f;
                        break;
                    }
                }
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    m_state = BeettariusState.Rest;
                }
                else if (m_state_timer < 0.0f)
                {
                    m_state = BeettariusState.Rest;
                }
            }
            else if (m_state == BeettariusState.Rest)
            {
                // When the timer expires with a target set, the boss picks a move direction for
                // 2–5 s. A target closer than 2.2 by DistanceYHalf forces a retreat for 0.5–1.5 s,
                // and this check runs after the timer check, so it wins.
                monsterAnim.idle();
                m_state_timer -= Time.deltaTime;

                if (m_state_timer < 0.0f && move_target != null)
                {
                    float dis = MyMath.Distance(transform.position, move_target.position);
                    // A pending jump attack widens the retreat radius to 3, because the jump only
                    // fires from 4 to 7 units. Example: jump pending at distance 2.5 gives
                    // MoveAwayTarget, but without a pending jump it gives MoveToTarget.
                    if (dis < 1.0f || (doJumpAtk && dis < 3.0f))
                    {
                        m_state = BeettariusState.MoveAwayTarget;
                    }
                    else
                    {
                        m_state = BeettariusState.MoveToTarget;
                    }
                    m_state_timer = UnityEngine.Random.Range(2.0f, 5.0f);
                }
                if (move_target != null && MyMath.DistanceYHalf(transform.position, move_target.position) < 2.2f)
                {
                    m_state = BeettariusState.MoveAwayTarget;
                    m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                }

                // Attacks are checked in Rest as well as while moving. The area attack is checked
                // only once angry.
                UpdateNormalAtk();
                UpdateSagittariusAtk();
                UpdateJumpAtk();
                if (isAngry)
                {
                    UpdateDemonAoe();
                }
            }
            else if (m_state == BeettariusState.MoveToTarget)
            {
                UpdateMoveToTarget();
                UpdateNormalAtk();
                UpdateSagittariusAtk();
                UpdateJumpAtk();
                if (isAngry)
                {
                    UpdateDemonAoe();
                }
            }
            else if (m_state == BeettariusState.MoveAwayTarget)
            {
                UpdateMoveAwayTarget();
                UpdateNormalAtk();
                UpdateSagittariusAtk();
                UpdateJumpAtk();
                if (isAngry)
                {
                    UpdateDemonAoe();
                }
            }

            // Runs in every state, including Ready. A helping hero overrides the nearest hero, and
            // a null result keeps the previous target.
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0.0f)
            {
                reset_move_target_timer = 1.0f;
                Transform nearest = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                Transform help_hero = GetHelpingHero();
                if (help_hero != null)
                {
                    nearest = help_hero;
                }
                if (null != nearest)
                {
                    move_target = nearest;
                }
            }

            // Field explosions continue in every movement state.
            if (is_demon_field)
            {
                UpdateDemonField();
            }
        }

        /// <summary>
        /// Approaches the target and returns to Rest when the timer runs out or when closer than 2
        /// by DistanceYHalf. When almost directly above or below the target (x within 1, y more
        /// than 0.5), it switches to retreat so it is not stuck stacked on the target. Otherwise it
        /// moves whenever the animation allows.
        /// </summary>
        void UpdateMoveToTarget()
        {
            if (move_target == null)
            {
                return;
            }
            // An expired timer only changes the state. If neither distance branch fires, the boss
            // still moves on this frame.
            m_state_timer -= Time.deltaTime;
            if (m_state_timer < 0.0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
            }
            float dis = MyMath.DistanceYHalf(transform.position, move_target.position);
            float dis_x = Mathf.Abs(move_target.position.x - transform.position.x);
            float dis_y = Mathf.Abs(move_target.position.y - transform.position.y);
            if (dis < 2.0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = UnityEngine.Random.Range(0.5f, 1.0f);
            }
            else if (dis_x < 1.0f && dis_y > 0.5f)
            {
                m_state = BeettariusState.MoveAwayTarget;
                m_state_timer = UnityEngine.Random.Range(0.5f, 1.0f);
                isMoveAway_blockMove = false;
            }
            else
            {
                if (monsterAnim.move())
                {
                    Vector3 v = move_target.position - transform.position;
                    // Weights the vertical part five times, so the boss lines up on the hero's row
                    // before closing in. Example: offset (4, 1) becomes (4, 5) before normalising.
                    v.y *= 5.0f;

                    // When blocked on either side, the vertical push is forced. Below y -1 it goes
                    // up, above y 1 it goes down, and between x 17 and 23 near y 0 it keeps to the
                    // side it is already on. Only the sign matters, because the vector is
                    // normalised next.
                    if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)
                    {
                        if (transform.position.y < -1.0f)
                        {
                            v.y = 4.0f;
                        }
                        else if (transform.position.y > 1.0f)
                        {
                            v.y = -4.0f;
                        }
                        else if (transform.position.x < 23.0f && transform.position.x > 17.0f && Mathf.Abs(transform.position.y) < 1.0f)
                        {
                            if (transform.position.y > 0.0f)
                            {
                                v.y = 4.0f;
                            }
                            else
                            {
                                v.y = -4.0f;
                            }
                        }
                    }

                    // Normalising makes speed equal MoveSpeed at any distance.
                    v = v.normalized * monster.MoveSpeed;

                    monster.moveHandler.offset_x = v.x;
                    monster.moveHandler.offset_y = v.y;
                    // Requests a turn when the movement direction is opposite to the facing sign
                    // from getDir.
                    if (v.x * monster.getDir() < 0.0f)
                    {
                        monster.moveHandler.needTurn = true;
                    }

                    // Drops a smoke puff every 0.1–0.2 s while moving, jittered around the boss's
                    // position.
                    move_smoke_timer -= Time.deltaTime;
                    if (move_smoke_timer < 0.0f)
                    {
                        move_smoke_timer = UnityEngine.Random.Range(0.1f, 0.2f);
                        Vector3 smoke_pos = transform.position;
                        smoke_pos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
                        smoke_pos.y += UnityEngine.Random.Range(-0.3f, 0.2f);
                        monster.BornSmoke(smoke_pos);
                    }
                }
            }
        }

        /// <summary>
        /// Retreats from the target at 1.5 times MoveSpeed. The retreat ends after the timer runs
        /// out or once farther than 5 units. Being blocked for over 0.5 s without a break switches
        /// to sidestep mode and resets the time limit to 2–4 s.
        /// </summary>
        void UpdateMoveAwayTarget()
        {
            if (move_target == null)
            {
                return;
            }

            // Once sidestep mode is on, this branch no longer runs, so the block timer stays at
            // zero until the mode is cleared.
            if (!isMoveAway_blockMove && monster.moveHandler.isBlock())
            {
                moveAway_blockTimer += Time.deltaTime;
                if (moveAway_blockTimer > 0.5f)
                {
                    isMoveAway_blockMove = true;
                    m_state_timer = UnityEngine.Random.Range(2.0f, 4.0f);
                }
            }
            else
            {
                moveAway_blockTimer = 0.0f;
            }

            m_state_timer -= Time.deltaTime;
            if (m_state_timer < 0.0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                isMoveAway_blockMove = false;
            }
            else if (MyMath.Distance(transform.position, move_target.position) > 5.0f)
            {
                m_state = BeettariusState.Rest;
                m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                isMoveAway_blockMove = false;
            }
            else
            {
                if (monsterAnim.move())
                {
                    // Sidestep mode moves the reference point 5 units away from the target along
                    // x. Example: boss at x 22 and hero at x 21 gives a reference of 26, v.x of 4,
                    // and a negated offset of -4, so the boss moves left. Without sidestep, v.x is
                    // -1 and it moves right.
                    Vector3 to = move_target.position;
                    if (isMoveAway_blockMove)
                    {
                        if (transform.position.x > 20.0f)
                        {
                            to.x += 5.0f;
                        }
                        else
                        {
                            to.x -= 5.0f;
                        }
                    }
                    Vector3 v = to - transform.position;
                    // When the offset is more vertical than horizontal, the horizontal size is
                    // raised to match it. Example: (0.5, -2) becomes (2, -2), then (2, -3) after
                    // the 1.5 scale below.
                    if (Mathf.Abs(v.x) < Mathf.Abs(v.y))
                    {
                        if (v.x > 0.0f)
                        {
                            v.x = Mathf.Abs(v.y);
                        }
                        else
                        {
                            v.x = -Mathf.Abs(v.y);
                        }
                    }
                    v.y *= 1.5f;
                    v = v.normalized * monster.MoveSpeed * 1.5f;

                    // Only x is negated. The boss backs away horizontally while still moving
                    // toward the reference point vertically. The turn check uses the un-negated x,
                    // so the boss faces what it is backing away from.
                    monster.moveHandler.offset_x = -1.0f * v.x;
                    monster.moveHandler.offset_y = v.y;
                    if (v.x * monster.getDir() < 0.0f)
                    {
                        monster.moveHandler.needTurn = true;
                    }

                    // Same smoke puffs as when approaching.
                    move_smoke_timer -= Time.deltaTime;
                    if (move_smoke_timer < 0.0f)
                    {
                        move_smoke_timer = UnityEngine.Random.Range(0.1f, 0.2f);
                        Vector3 smoke_pos = transform.position;
                        smoke_pos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
                        smoke_pos.y += UnityEngine.Random.Range(-0.3f, 0.2f);
                        monster.BornSmoke(smoke_pos);
                    }
                }
            }
        }

        /// <summary>
        /// Melee attack. It fires once the animation allows and a random hero is 1.7–3.2 units away
        /// horizontally and within 0.5 vertically. It resets its own cooldown to 80–120% of the
        /// interval and delays the other attacks by 0.5–1 s. Half the time it also drops into Rest
        /// for 0.5–1.5 s.
        /// </summary>
        void UpdateNormalAtk()
        {
            normal_atk_timer -= Time.deltaTime;
            if (normal_atk_timer < 0.0f)
            {
                doNormalAtk = true;
            }
            if (doNormalAtk && monsterAnim.isCanAtk())
            {
                // A new random hero is drawn each frame, so with several heroes the attack may
                // wait a few frames until a draw lands in range.
                Creature hero = getRandomHero();
                if (hero != null && hero.IsAlive)
                {
                    float a = Mathf.Abs(transform.position.x - hero.transform.position.x);
                    float b = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (a < 3.2f && a > 1.7f && b < 0.5f)
                    {
                        doNormalAtk = false;
                        // Example: interval 3 s at CD 1.0 gives a next melee in 2.4–3.6 s.
                        normal_atk_timer = UnityEngine.Random.Range(0.8f, 1.2f) * normal_atk_interval;
                        sagittarius_atk_timer += UnityEngine.Random.Range(0.5f, 1.0f);
                        jump_atk_timer += UnityEngine.Random.Range(0.5f, 1.0f);
                        demon_aoe_timer += UnityEngine.Random.Range(0.5f, 1.0f);

                        monsterAnim.attack0();
                        turnToTarget(hero.transform);
                        move_target = hero.transform;
                        normal_atk_target = hero.transform;

                        // The integer Range(0, 10) yields 0–9, so this branch runs half the time.
                        if (UnityEngine.Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }
            // While the animator is in attack0 with a front dash active, this steers the dash. x
            // follows the facing and y is the raw vertical offset to the target. The result is
            // sent to other clients every frame. Within 1.5 units the dash speed is zeroed so the
            // boss stops at the target.
            if (normal_atk_target != null && monster.isDashFont && !monsterAnim.isNotInState("attack0"))
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = normal_atk_target.position.y - transform.position.y;

                monster.dash_dir = dir;
                base.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                if (MyMath.Distance(transform.position, normal_atk_target.transform.position) < 1.5f)
                {
                    monster.dashFront_speed = 0.0f;
                    base.photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                }
            }
        }

        /// <summary>
        /// Ranged attack. It needs a hero 2–5 units away horizontally and within 0.5 vertically. It
        /// delays the other attacks by 1–2 s and has no dash steering.
        /// </summary>
        void UpdateSagittariusAtk()
        {
            sagittarius_atk_timer -= Time.deltaTime;
            if (sagittarius_atk_timer < 0.0f)
            {
                doSagittariusAtk = true;
            }
            if (doSagittariusAtk && monsterAnim.isCanAtk())
            {
                Creature hero = getRandomHero();
                if (hero != null && hero.IsAlive)
                {
                    float a = Mathf.Abs(transform.position.x - hero.transform.position.x);
                    float b = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (a < 5.0f && a > 2.0f && b < 0.5f)
                    {
                        doSagittariusAtk = false;
                        sagittarius_atk_timer = UnityEngine.Random.Range(0.8f, 1.2f) * sagittarius_atk_interval;
                        normal_atk_timer += UnityEngine.Random.Range(1.0f, 2.0f);
                        jump_atk_timer += UnityEngine.Random.Range(1.0f, 2.0f);
                        demon_aoe_timer += UnityEngine.Random.Range(1.0f, 2.0f);

                        monsterAnim.attack1();
                        turnToTarget(hero.transform);
                        move_target = hero.transform;

                        if (UnityEngine.Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Jump attack. It uses straight-line distance 4–7 with a vertical gap under 2 and delays
        /// the other attacks by 1–1.5 s. Its dash is steered like the melee dash but stops within
        /// 1.2 units.
        /// </summary>
        void UpdateJumpAtk()
        {
            jump_atk_timer -= Time.deltaTime;
            if (jump_atk_timer < 0.0f)
            {
                doJumpAtk = true;
            }
            if (doJumpAtk && monsterAnim.isCanAtk())
            {
                Creature hero = getRandomHero();
                if (hero != null && hero.IsAlive)
                {
                    float a = MyMath.Distance(transform.position, hero.transform.position);
                    float b = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (a > 4.0f && a < 7.0f && b < 2.0f)
                    {
                        doJumpAtk = false;
                        jump_atk_timer = UnityEngine.Random.Range(0.8f, 1.2f) * jump_atk_interval;
                        normal_atk_timer += UnityEngine.Random.Range(1.0f, 1.5f);
                        sagittarius_atk_timer += UnityEngine.Random.Range(1.0f, 1.5f);
                        demon_aoe_timer += UnityEngine.Random.Range(1.0f, 1.5f);

                        monsterAnim.attack2();
                        turnToTarget(hero.transform);
                        move_target = hero.transform;
                        jumpAtkTarget = hero.transform;

                        if (UnityEngine.Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }
            if (jumpAtkTarget != null && monster.isDashFont && !monsterAnim.isNotInState("attack2"))
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = jumpAtkTarget.position.y - transform.position.y;

                monster.dash_dir = dir;
                base.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                if (MyMath.Distance(transform.position, jumpAtkTarget.transform.position) < 1.2f)
                {
                    monster.dashFront_speed = 0.0f;
                    base.photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                }
            }
        }

        /// <summary>
        /// Area attack, checked only when angry. It uses isCanSkill and draws from the
        /// ddSystem.heros list rather than getRandomHero, so a helping hero does not override the
        /// pick. It only plays the skill animation; the explosions come from EvtBeginDemonAoe.
        /// </summary>
        void UpdateDemonAoe()
        {
            demon_aoe_timer -= Time.deltaTime;
            if (demon_aoe_timer < 0.0f)
            {
                doDemonAoe = true;
            }
            if (doDemonAoe && monsterAnim.isCanSkill())
            {
                Hero hero = ddSystem.heros[UnityEngine.Random.Range(0, ddSystem.heros.Count)];
                if (hero != null && hero.IsAlive)
                {
                    float a = MyMath.Distance(hero.transform.position, transform.position);
                    float b = Mathf.Abs(transform.position.y - hero.transform.position.y);
                    if (a < 4.0f && b < 1.5f)
                    {
                        doDemonAoe = false;
                        // Example: interval 6 s at CD 1.0 gives 4.8–7.2 s until the next area
                        // attack.
                        demon_aoe_timer = UnityEngine.Random.Range(0.8f, 1.2f) * demon_aoe_interval;
                        normal_atk_timer += UnityEngine.Random.Range(0.5f, 1.0f);
                        sagittarius_atk_timer += UnityEngine.Random.Range(0.5f, 1.0f);
                        jump_atk_timer += UnityEngine.Random.Range(0.5f, 1.0f);

                        monsterAnim.skill();
                        turnToTarget(hero.transform);
                        move_target = hero.transform;

                        if (UnityEngine.Random.Range(0, 10) < 5)
                        {
                            m_state = BeettariusState.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Animation event entry point that starts the explosion ring as a coroutine.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        void EvtBeginDemonAoe()
        {
            StartCoroutine(BeginDemonAoe());
        }

        /// <summary>
        /// Computes eight points around the boss, mirrored by its facing: 2.5 units ahead and
        /// behind, four diagonals at 1.3 with ±0.7 vertical, and two at ±1.3 straight up and down.
        /// The points are fixed before the first wait, so later boss movement does not shift the
        /// ring.
        /// </summary>
        IEnumerator BeginDemonAoe()
        {
            int dir = monster.getDir();
            Vector3[] effect_pos = new Vector3[8];
            effect_pos[0] = new Vector3(2.5f * dir, 0.0f) + transform.position;
            effect_pos[1] = new Vector3(1.3f * dir, 0.7f) + transform.position;
            effect_pos[2] = new Vector3(1.3f * dir, -0.7f) + transform.position;
            effect_pos[3] = new Vector3(0.0f, 1.3f) + transform.position;
            effect_pos[4] = new Vector3(0.0f, -1.3f) + transform.position;
            effect_pos[5] = new Vector3(-1.3f * dir, 0.7f) + transform.position;
            effect_pos[6] = new Vector3(-1.3f * dir, -0.7f) + transform.position;
            effect_pos[7] = new Vector3(-2.5f * dir, 0.0f) + transform.position;

            yield return new WaitForSeconds(0.1f);

            for (int i = 0; i < 8; i++)
            {
                var o = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
                o.transform.position = effect_pos[i];
                // Each explosion's damage object copies the boss's own damage and receives the
                // enemy damage tag.
                DamageInfo o_debug = o.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                DamageInfo boss_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                o_debug.damage = boss_info.damage;
                o_debug.tag = "eDamage_collider";
                demon_power_explode_damage = boss_info.damage;

                // Spawns the ring in five waves 0.1 s apart, from front to back: {0}, {1,2},
                // {3,4}, {5,6}, {7}.
                if (i == 0 || i == 2 || i == 4 || i == 6 || i == 7)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // The first ring starts the field with a 3 s delay. Later rings leave the running
            // field timer alone.
            if (!is_demon_field)
            {
                is_demon_field = true;
                demon_field_timer = 3.0f;
            }
        }

        /// <summary>
        /// Every 0.5–2 s, picks a random hero, offsets the point by up to ±2 in x and ±1 in y, and
        /// broadcasts an explosion there.
        /// </summary>
        void UpdateDemonField()
        {
            if (!is_demon_field)
                return;
            
            demon_field_timer -= Time.deltaTime;
            if (demon_field_timer < 0.0f)
            {
                demon_field_timer = UnityEngine.Random.Range(0.5f, 2.0f);

                Creature hero = getRandomHero();
                if (hero != null)
                {
                    Vector3 v = hero.transform.position;
                    v.x += UnityEngine.Random.Range(-2.0f, 2.0f);
                    v.y += UnityEngine.Random.Range(-1.0f, 1.0f);
                    // RpcTarget.All makes the master client run the handler as well.
                    base.photonView.RPC("OnEventCastDemonExplode", RpcTarget.All, v);
                }
            }
        }

        /// <summary>
        /// Runs on each client. It places an explosion 0.1 below the given point, using the damage
        /// value held on that client.
        /// </summary>
        [PunRPC]
        protected void OnEventCastDemonExplode(Vector3 explode_pos)
        {
            var o = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            Vector3 v = explode_pos;
            v.y -= 0.1f;
            o.transform.position = v;
            DamageInfo o_debug = o.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            o_debug.damage = demon_power_explode_damage;
            o_debug.tag = "eDamage_collider";
        }

        /// <summary>
        /// Makes up to six random picks from the hero layer and keeps the first Creature that is
        /// alive. A helping hero, when present, then replaces the pick regardless. Returns null
        /// when no draw lands on a living hero and there is no helper.
        /// </summary>
        Creature getRandomHero()
        {
            Creature hero_cs = null;

            int count = 0;
            do 
            {
                ++count;

                // With no children, Range(0, 0) returns 0, and the childCount check skips
                // GetChild.
                int randomI = UnityEngine.Random.Range(0, ddSystem.stageCtrl.cur_stage.hero_layer.childCount);
                if (ddSystem.stageCtrl.cur_stage.hero_layer.childCount > 0)
                {
                    var hero = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(randomI);
                    if (hero != null)
                    {
                        var cs = hero.GetComponent<Creature>();
                        if (cs.IsAlive)
                        {
                            hero_cs = cs;
                            break;
                        }
                    }
                }

            } while (count <= 5);

            Transform help_hero = GetHelpingHero();
            if (help_hero != null)
            {
                hero_cs = help_hero.GetComponent<Creature>();
            }

            return hero_cs;
        }

        /// <summary>
        /// Runs the base death handling, then makes the monster die.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();

            monster.die();
        }

        /// <summary>
        /// Compares local positions and asks for a turn when the target is on the side opposite the
        /// facing. A null target is ignored.
        /// </summary>
        void turnToTarget(Transform target)
        {
            if (target != null)
            {
                if ((target.localPosition.x - transform.localPosition.x) * monster.getDir() < 0.0f)
                {
                    monster.moveHandler.needTurn = true;
                }
            }
        }
    }
}
