/*
 * Runs the second-phase boss for an arena fight in a Photon game: a master-client state machine
 * swaps between resting and chasing, picks a movement style and casts five attacks, each on its
 * own cooldown and range window. Start caches components, builds a grid of move points from the
 * two corner fields and scales every cooldown by the game's CD setting; StartAI (or testStart)
 * must then run before Update does any AI work. Animation events call the Evt methods, which send
 * RPCs so that every client spawns the same bullets and explosions. On death, souls drop on the
 * master, items unlock and the exit is shown. SetSaveState and RestoreState carry the timers and
 * state flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
    /// <summary>
    /// Only the master client steers and picks attacks; other clients run Update only for
    /// UpdateExtraDamageObj and the death flag, and get effects through the PunRPC handlers.
    /// </summary>
    public class AI_Boss_EvilHunter_P2 : BossAI
    {
        /// <summary>
        /// Only Rest and Battle do work in Update; Ready and Rampage break at once, though the
        /// shared per-frame steps after the switch still run in them.
        /// </summary>
        private enum EvilHunter_P2_State
        {
            Ready,
            Rest,
            Battle,
            Rampage,
        }

        /// <summary>
        /// Lower-left and upper-right corners of the arena. Start, getSuitMoveP and
        /// UpdateNearbyExplosion treat both as inclusive bounds, so LB_corner must not exceed
        /// RT_corner on either axis.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        /// <summary>
        /// Runs once when the object starts. The boss sits in the unactivated animation with
        /// isStartAI false, so Update only refreshes the extra damage object until StartAI or
        /// testStart runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            monsterAnim.unactivated();

            extra_damageObj = GetComponent<Extra_DamageObject>();

            // Fills the grid at whole-unit steps from LB_corner, both ends included. For example,
            // LB (0,-2) and RT (2,0) give x 0,1,2 and y -2,-1,0, so 9 points. getSuitMoveP indexes
            // this list, so it needs at least one point.
            move_points_list = new List<Vector2>();
            for (float x = LB_corner.x; x <= RT_corner.x; x += 1f)
            {
                for (float y = LB_corner.y; y <= RT_corner.y; y += 1f)
                {
                    move_points_list.Add(new Vector2(x, y));
                }
            }

            attack_target_list = new List<Creature>();

            cast_attack0_interval = 5f;
            cast_attack1_interval = 5f;
            cast_attack2_interval = 6f;
            cast_attack3_interval = 7f;
            cast_skill_interval = 8f;
            cast_nearby_explosion_interval = 1f;

            // The global CD_Interval scales every cooldown. With CD_Interval 0.5, attack0 goes
            // from 5 to 2.5 seconds and the skill from 8 to 4.
            cast_attack0_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack1_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack2_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack3_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_nearby_explosion_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_skill_interval *= GameSettingMgr.singleton.CD_Interval;
            // Each first cooldown is drawn from zero up to its interval, so the attacks do not all
            // become ready on the same frame. The nearby explosions instead wait a fixed 3 seconds
            // that CD_Interval does not scale.
            cast_attack0_timer = UnityEngine.Random.Range(0f, cast_attack0_interval);
            cast_attack1_timer = UnityEngine.Random.Range(0f, cast_attack1_interval);
            cast_attack2_timer = UnityEngine.Random.Range(0f, cast_attack2_interval);
            cast_attack3_timer = UnityEngine.Random.Range(0f, cast_attack3_interval);
            cast_skill_timer = UnityEngine.Random.Range(0f, cast_skill_interval);
            cast_nearby_explosion_timer = 3f;

            GetComponent<Animator>().Play("unactivated", 0, 0f);
        }

        /// <summary>
        /// Starts the fight after a one-second wait: it enables the AI, puts the boss at (15,0,0),
        /// the same x that Update clamps to, sets Rest for one second and plays the born animation.
        /// </summary>
        private IEnumerator testStart()
        {
            yield return new WaitForSeconds(1f);

            isStartAI = true;
            transform.position = new Vector3(15f, 0, 0);

            m_state = EvilHunter_P2_State.Rest;
            m_state_timer = 1f;

            monsterAnim.born();
        }

        /// <summary>
        /// Public entry that starts the AI. The first Rest lasts one second, and then Update moves
        /// to Battle.
        /// </summary>
        public void StartAI()
        {
            isStartAI = true;

            m_state = EvilHunter_P2_State.Rest;
            m_state_timer = 1f;
        }

        /// <summary>
        /// Runs the base death handling and the death animation, then starts the timed drop
        /// sequence on every client. Only the master spawns drops inside it.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();

            monsterAnim.die();

            StartCoroutine(dropSoulDelay());
        }

        /// <summary>
        /// Timed sequence: wait 2 seconds, drop souls on the master, wait 1 second, unlock items,
        /// wait 1 second more, then open the exit through EvilHunterDieOver.
        /// </summary>
        private IEnumerator dropSoulDelay()
        {
            yield return new WaitForSeconds(2f);

            Vector3 pp = transform.position;
            pp.x -= 0.5f;
            pp.y += 0.3f;

            //主机掉落
            if (PhotonNetwork.IsMasterClient)
            {
                // Each of the m_dropSoulNum souls is rolled on its own. Random.Range(0,100) gives
                // 0 to 99, so an m_dropSoulProb of 30 lets 30 of those 100 values through, a 30%
                // chance per soul.
                if (monster.m_dropSoulNum != 0)
                {
                    
                    for (int i = 0; i < monster.m_dropSoulNum; i++)
                    {
                        if (UnityEngine.Random.Range(0, 100) < monster.m_dropSoulProb)
                        {
                            //生成掉落物
                            Component item = (Component)ddSystem.soulMgr.GetSoul();

                            // Each drop lands within ±1 on x and ±0.5 on y around the point offset
                            // (-0.5, +0.3) from the boss, then gets a random launch speed of up to
                            // ±6 on x and ±3 on y.
                            Vector3 pos = pp;
                            pos.x += UnityEngine.Random.Range(-1f, 1f);
                            pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
                            item.transform.position = pos;
                            item.gameObject.SetActive(true);

                            DropEntity DE = item.GetComponent<DropEntity>();
                            float speed_x = UnityEngine.Random.Range(-6f, 6f);
                            float speed_y = UnityEngine.Random.Range(-3f, 3f);
                            DE.Drop(speed_x, speed_y, pos);
                        }
                    }
                }
            }

            //主机掉落大量魂元
            if (PhotonNetwork.IsMasterClient)
            {
                // Big souls are not rolled: all m_dropBigSoulNum of them spawn, but only when
                // m_dropSoulNum is nonzero.
                if (monster.m_dropSoulNum != 0)
                {
                    
                    for (int i = 0; i < monster.m_dropBigSoulNum; i++)
                    {
                        //生成掉落物
                        Component item = (Component)ddSystem.soulMgr.GetBigSoul();

                        Vector3 pos = pp;
                        pos.x += UnityEngine.Random.Range(-1f, 1f);
                        pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
                        item.transform.position = pos;
                        item.gameObject.SetActive(true);

                        DropEntity DE = item.GetComponent<DropEntity>();
                        float speed_x = UnityEngine.Random.Range(-6f, 6f);
                        float speed_y = UnityEngine.Random.Range(-3f, 3f);
                        DE.Drop(speed_x, speed_y, pos);
                    }
                }
            }

            yield return new WaitForSeconds(1f);
            monster.ItemUnLock();

            yield return new WaitForSeconds(1f);
            EvilHunterDieOver();
        }

        /// <summary>
        /// Sets the guard flag first, so OnDestroy will not repeat this work. It then gives input
        /// back to the over menu or the game, depending on isGameOver, when a UI_Root object
        /// exists, shows the exit hint effect and moves the first exit of the current stage to
        /// (18,0,0).
        /// </summary>
        private void EvilHunterDieOver()
        {
            isEvilHunterDieOver = true;

            if (GameObject.Find("UI_Root") != null)
            {
                if (GameSettingMgr.singleton.isGameOver)
                {
                    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
                }
                else
                {
                    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
                }
            }

            way_tip_effect_obj.gameObject.SetActive(true);
            ddSystem.stageCtrl.cur_stage.exit_ways[0].transform.transform.position = new Vector3(18f, 0f, 0f);
        }

        /// <summary>
        /// If the object is destroyed before dropSoulDelay finishes, the exit setup still runs
        /// here, and runs only once because of isEvilHunterDieOver.
        /// </summary>
        private void OnDestroy()
        {
            if (isEvilHunterDieOver)
                return;

            EvilHunterDieOver();
        }

        /// <summary>
        /// Local death handling also marks the profile as having killed the monster and saves the
        /// profile right away.
        /// </summary>
        protected override void OnEventBossDieOnLocal()
        {
            base.OnEventBossDieOnLocal();

            ddSystem.profileMgr.IsKillMonster = true;
            ddSystem.profileMgr.SaveProfile(true);
        }

        /// <summary>
        /// The order of the guards matters. UpdateExtraDamageObj runs on every client while
        /// photonView.isActived is set, even after death. The death flag is set on any client once
        /// the monster stops being alive. Everything after the master check runs only on the master
        /// and stops while ddSystem.isHerosDie() reports true.
        /// </summary>
        private void Update()
        {
            if (!photonView.isActived)
                return;

            UpdateExtraDamageObj();

            if (isBossDied)
                return;

            if (!isStartAI)
                return;

            if (!monster.IsAlive)
            {
                isBossDied = true;
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
                return;

            if (ddSystem.isHerosDie())
                return;

            // Rest and Battle take turns. Rest lasts 1 second at first and then 0.5 to 1.3 seconds
            // (0.3 to 1 second when UpdateBattleMove ends a move), Battle lasts 3 to 10 seconds,
            // and UpdateBattleMove can also switch to Rest early.
            switch (m_state)
            {
                case EvilHunter_P2_State.Ready: break;
                case EvilHunter_P2_State.Rest:
                    {
                        monsterAnim.idle();

                        UpdateAttack0();
                        UpdateAttack1();
                        UpdateAttack2();
                        UpdateAttack3();
                        UpdateSkill();

                        // While resting, the boss turns toward its move target only when the idle
                        // animation is playing, so an attack in progress is not made to turn
                        // around.
                        if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle"))
                        {
                            if (move_target != null && (move_target.position.x - transform.position.x) * monster.getDir() < 0)
                            {
                                monster.moveHandler.needTurn = true;
                            }
                        }

                        //跳转状态
                        m_state_timer -= Time.deltaTime;
                        // Going into Battle clears move_type, so UpdateBattleMove picks a fresh
                        // movement on its first frame instead of carrying on the one that ended
                        // Rest.
                        if (m_state_timer < 0)
                        {
                            m_state = EvilHunter_P2_State.Battle;
                            m_state_timer = UnityEngine.Random.Range(3f, 10f);
                            move_type = MoveType.None;
                        }
                        break;
                    }
                case EvilHunter_P2_State.Battle:
                    {
                        UpdateBattleMove();

                        UpdateAttack0();
                        UpdateAttack1();
                        UpdateAttack2();
                        UpdateAttack3();
                        UpdateSkill();

                        //跳转状态
                        m_state_timer -= Time.deltaTime;
                        if (m_state_timer < 0)
                        {
                            m_state = EvilHunter_P2_State.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.5f, 1.3f);
                        }
                        break;
                    }
                case EvilHunter_P2_State.Rampage: break;
                default: break;
            }

            // These run in every state once the AI has started. The target list is refreshed
            // before UpdateAttackingMove and the explosions use it, though the attack methods in
            // the switch above read the list as it was before this refresh.
            UpdateAttackTargetList();

            UpdateAttackingMove();

            UpdateNearbyExplosion();

            // Keeps the boss at x ≤ 15 on the master after all movement has been applied. Nothing
            // clamps the other sides.
            Vector3 p = transform.position;
            if(p.x > 15f)
            {
                p.x = 15f;
            }
            transform.position = p;
        }

        /// <summary>
        /// Runs each Battle frame. It re-picks the move target about once a second, tracks how long
        /// movement has been blocked, chooses a movement style when none is active and then steers
        /// by writing moveHandler offsets.
        /// </summary>
        private void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target==null)
            {
                // A target whose Creature has died is dropped only when the one-second timer runs
                // out, so a dead target can still be chased for up to a second.
                if(reset_move_target_timer < 0 && move_target!=null)
                {
                    Creature t = move_target.GetComponent<Creature>();
                    if(t!=null && !t.IsAlive)
                    {
                        move_target = null;
                    }
                }

                reset_move_target_timer = 1f;
                // With no target, the nearest transform in the hero layer is taken. Otherwise
                // MyAI.getRandomTransformDiscovered with 6f may swap the target, and a null result
                // keeps the current one.
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    Transform t = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6f);
                    if(t!=null)
                    {
                        move_target = t;
                    }
                }
                
            }

            if (move_target == null)
                return;

            //卡住计时
            if (monster.moveHandler.isBlock())
            {
                // After being blocked for more than 2 seconds in total, the boss changes course to
                // a chosen grid point. While it moves freely, the count decays at the same rate
                // instead of resetting, so short bumps close together still add up.
                move_block_timer += Time.deltaTime;
                if (move_block_timer > 2f)
                {
                    move_block_timer = 0f;

                    move_type = MoveType.SelectPos;
                    move_type_timer = UnityEngine.Random.Range(2f, 4f);
                    move_2_p = getSuitMoveP(move_target, 10f, 4f);
                }
            }
            else
            {
                if (move_block_timer > 0f)
                {
                    move_block_timer -= Time.deltaTime;
                }
            }

            float m_distance = MyMath.DistanceYHalf(move_target.position, transform.position);
            float d_x = Mathf.Abs(move_target.position.x - transform.position.x);
            float d_y = Mathf.Abs(move_target.position.y - transform.position.y);

            // A new movement style is chosen only while move_type is None, which happens after
            // Rest or after Direct and SelectPos end.
            if (move_type == MoveType.None)
            {
                // A horizontal gap of 5 to 7 units on nearly the same row is the spot the boss
                // wants, so it stops and rests for 0.3 to 1 second.
                if (d_x > 5f && d_x < 7f && d_y < 0.35f)
                {
                    m_state = EvilHunter_P2_State.Rest;
                    m_state_timer = UnityEngine.Random.Range(0.3f, 1f);
                    return;
                }

                // Close range: the roll gives 0 to 9, so values 0–2 (30%) back away, 3–5 (30%) go
                // to a flanking point and 6–9 (40%) go to a grid point. Any gap over 5 units means
                // a direct chase.
                if (d_x <= 5f)
                {
                    int index = UnityEngine.Random.Range(0, 10);
                    if(index < 3)
                    {
                        move_type = MoveType.Away;
                        move_type_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                    }
                    else if (index < 6)
                    {
                        move_type = MoveType.Level;
                        move_type_timer = UnityEngine.Random.Range(1f, 2f);
                    }
                    else
                    {
                        move_type = MoveType.SelectPos;
                        move_type_timer = UnityEngine.Random.Range(2f, 4f);
                        move_2_p = getSuitMoveP(move_target, 10f, 4f);
                    }
                }
                else
                {
                    move_type = MoveType.Direct;
                    move_type_timer = UnityEngine.Random.Range(2f, 3f);

                }
            }

            switch (move_type)
            {
                case MoveType.Direct:
                    {
                        // If the move animation cannot play, the frame is skipped without writing
                        // offsets or counting down move_type_timer.
                        if (!monsterAnim.move())
                            return;

                        // The vertical part is multiplied by 4 before normalising, so lining up on
                        // the row comes first. Example: a gap of (8,1) becomes (8,4), which
                        // normalises to about (0.89,0.45) times MoveSpeed.
                        Vector2 chase_dir = new Vector2(move_target.position.x - transform.position.x, move_target.position.y - transform.position.y);
                        chase_dir.y *= 4f;
                        chase_dir = chase_dir.normalized * monster.MoveSpeed;

                        monster.moveHandler.offset_x = chase_dir.x;
                        monster.moveHandler.offset_y = chase_dir.y;

                        // A negative product of the x gap and the facing means the target is
                        // behind, so a turn is requested. getDir() is treated as a sign here.
                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn = true;
                        }

                        // A direct chase ends when the boss is within 5 units
                        // (MyMath.DistanceYHalf) and within 0.5 vertically, or when its 2–3 second
                        // timer runs out. Either way move_type goes back to None.
                        if (m_distance < 5f && d_y < 0.5f)
                        {
                            move_type = MoveType.None;
                            break;
                        }

                        move_type_timer -= Time.deltaTime;
                        if (move_type_timer < 0f)
                        {
                            move_type = MoveType.None;
                            break;
                        }

                        break;
                    }

                case MoveType.Away:
                    {
                        if (!monsterAnim.move())
                            return;

                        // Only x is flipped, so the boss backs away horizontally while still
                        // closing in vertically, at 1.4 times MoveSpeed.
                        Vector2 chase_dir = new Vector2(move_target.position.x - transform.position.x, move_target.position.y - transform.position.y);
                        chase_dir.x *= -1;
                        chase_dir.y *= 1;
                        chase_dir = chase_dir.normalized * monster.MoveSpeed * 1.4f;

                        monster.moveHandler.offset_x = chase_dir.x;
                        monster.moveHandler.offset_y = chase_dir.y;

                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn = true;
                        }

                        // Away and Level end the Battle move by going to Rest, and move_type stays
                        // set until Rest clears it when Battle starts again.
                        move_type_timer -= Time.deltaTime;
                        if (move_type_timer < 0f)
                        {
                            m_state = EvilHunter_P2_State.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.3f, 1f);
                            break;
                        }

                        break;
                    }

                case MoveType.Level:
                    {
                        if (!monsterAnim.move())
                            return;

                        // The aim point is 8 units from the target on the boss's own side and on
                        // the target's row. Example: target x 10 and boss x 4 give an aim x of 2.
                        Vector3 level_p = move_target.position;

                        if (move_target.position.x > transform.position.x)
                        {
                            level_p.x -= 8f;
                        }
                        else
                        {
                            level_p.x += 8f;
                        }

                        // Vertical is weighted 3 and speed is 1.3 times MoveSpeed. Reaching within
                        // 0.3 of the point, or the 1–2 second timer running out, gives way to
                        // Rest.
                        Vector2 chase_dir = new Vector2(level_p.x - transform.position.x, level_p.y - transform.position.y);
                        chase_dir.y *= 3f;
                        chase_dir = chase_dir.normalized * monster.MoveSpeed * 1.3f;

                        monster.moveHandler.offset_x = chase_dir.x;
                        monster.moveHandler.offset_y = chase_dir.y;

                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn = true;
                        }

                        if (MyMath.DistanceYHalf(level_p, transform.position) < 0.3f)
                        {
                            m_state = EvilHunter_P2_State.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.3f, 1f);
                            break;
                        }

                        move_type_timer -= Time.deltaTime;
                        if (move_type_timer < 0f)
                        {
                            m_state = EvilHunter_P2_State.Rest;
                            m_state_timer = UnityEngine.Random.Range(0.3f, 1f);
                            break;
                        }

                        break;
                    }

                case MoveType.SelectPos:
                    {
                        if (!monsterAnim.move())
                            return;

                        // Steers toward move_2_p with vertical weight 4 at 1.2 times MoveSpeed,
                        // but keeps facing move_target instead of the destination. Arriving within
                        // 0.2, or the 2–4 second timer running out, clears move_type so a new
                        // style is picked next frame.
                        Vector2 chase_dir = new Vector2(move_2_p.x - transform.position.x, move_2_p.y - transform.position.y);
                        chase_dir.y *= 4f;
                        chase_dir = chase_dir.normalized * monster.MoveSpeed * 1.2f;

                        monster.moveHandler.offset_x = chase_dir.x;
                        monster.moveHandler.offset_y = chase_dir.y;

                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn = true;
                        }

                        if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                        {
                            move_type = MoveType.None;
                            break;
                        }

                        move_type_timer -= Time.deltaTime;
                        if (move_type_timer < 0f)
                        {
                            move_type = MoveType.None;
                            break;
                        }

                        break;
                    }



                default: break;
            }

        }

        /// <summary>
        /// Tries at most 10 random grid points with replacement. It returns the first one that is
        /// more than 5 and less than away_2_target_max from the target, more than away_2_self_min
        /// from the boss, and at least twice as far from the target horizontally as vertically. If
        /// none passes, it returns the centre of the arena.
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 def_p = new Vector2((LB_corner.x + RT_corner.x) / 2f, (LB_corner.y + RT_corner.y) / 2f);

            for (int i = 0; i < 10; i++)
            {
                int move_p_index = UnityEngine.Random.Range(0, move_points_list.Count);

                Vector2 m_p = move_points_list[move_p_index];

                float away_2_t = MyMath.DistanceYHalf(target.position, m_p);
                float away_2_s = MyMath.DistanceYHalf(transform.position, m_p);

                float m_x = Mathf.Abs(target.position.x - m_p.x);
                float m_y = Mathf.Abs(target.position.y - m_p.y);

                // Example for the last test: with the target at (0,0), the point (6,2) passes
                // because 6 > 4, but (3,2) fails because 3 < 4.
                if (away_2_t < away_2_target_max && away_2_t > 5f && away_2_s > away_2_self_min && m_x > m_y * 2)
                {
                    return m_p;
                }
            }

            // Example: corners (-10,-3) and (10,1) give the fallback point (0,-1).
            return def_p;
        }

        /// <summary>
        /// The cooldown counts down only while it is positive. Once it is at zero or below, it
        /// stays ready until a cast resets it, and nothing is checked on the frame it runs out.
        /// </summary>
        private void UpdateAttack0()
        {
            if (cast_attack0_timer > 0)
            {
                cast_attack0_timer -= Time.deltaTime;
                return;
            }

            // monsterAnim.isCanAtk() gates every cast, so attacks wait for the animation to allow
            // one.
            if (!monsterAnim.isCanAtk())
                return;

            // Draws Count random indices with replacement instead of walking the list, so one
            // target may be tried twice and another never in the same frame. Entries can be up to
            // a second old, hence the null and IsAlive checks.
            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int n = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature c = attack_target_list[n];

                if (c != null && c.IsAlive)
                {
                    float distance = Mathf.Abs(c.transform.position.x - transform.position.x);
                    float d_y = Mathf.Abs(c.transform.position.y - transform.position.y);

                    // Attack0 fires at a horizontal gap of 3.5 to 6.5 and a vertical gap under
                    // 0.4.
                    if (distance > 3.5f && distance < 6.5f && d_y < 0.4f)
                    {
                        // The next cooldown is the interval times 0.8 to 1.2. With a 5-second
                        // interval that is 4 to 6 seconds.
                        cast_attack0_timer = cast_attack0_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(c.transform);
                        cast_attack0_target = c.transform;
                        monsterAnim.attack0();

                        // Every other cooldown gets 0.3 seconds added, so a second attack cannot
                        // start in the frames right after this one.
                        cast_attack1_timer += 0.3f;
                        cast_attack2_timer += 0.3f;
                        cast_attack3_timer += 0.3f;
                        cast_skill_timer += 0.3f;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as UpdateAttack0, for the long-range volley: a gap of 6 to 12 and a
        /// vertical gap under 1. Its target is kept for EvtBulletCast and UpdateAttackingMove.
        /// </summary>
        private void UpdateAttack1()
        {
            if (cast_attack1_timer > 0)
            {
                cast_attack1_timer -= Time.deltaTime;
                return;
            }

            if (!monsterAnim.isCanAtk())
                return;

            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int n = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature c = attack_target_list[n];

                if (c != null && c.IsAlive)
                {
                    float distance = Mathf.Abs(c.transform.position.x - transform.position.x);
                    float d_y = Mathf.Abs(c.transform.position.y - transform.position.y);

                    if (distance > 6f && distance < 12f && d_y < 1f)
                    {
                        cast_attack1_timer = cast_attack1_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(c.transform);
                        cast_attack1_target = c.transform;
                        monsterAnim.attack1();

                        cast_attack0_timer += 0.3f;
                        cast_attack2_timer += 0.3f;
                        cast_attack3_timer += 0.3f;
                        cast_skill_timer += 0.3f;
                        return;
                    }
                }
            }
        }

        //攻击动画回调
        [DoNotRename]
        private void EvtBulletCast()
        {
            // Only the master decides the volley. Nothing is sent if attack1 never picked a
            // target.
            if (!PhotonNetwork.IsMasterClient)
                return;

            if (cast_attack1_target == null)
                return;

            // The master draws one seed and sends it with the target position to all clients, the
            // master included, so each client spawns its own matching bullets.
            photonView.RPC("OnEventBulletCast", RpcTarget.All, cast_attack1_target.position, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
            return;
        }

        [PunRPC]
        protected void OnEventBulletCast(Vector3 pos, int seed)
        {
            StartCoroutine(BulletCastProcess(pos, seed));
        }

        /// <summary>
        /// Every client reseeds UnityEngine.Random with seed+i before each bullet, so all of them
        /// get the same scatter. This also sets the global random sequence on that client for any
        /// later calls.
        /// </summary>
        private IEnumerator BulletCastProcess(Vector3 t_p, int seed)
        {
            for (int i = 0; i < 8; i++)
            {
                UnityEngine.Random.InitState(seed + i);
                Vector3 t_tf = t_p;
                t_tf.x += UnityEngine.Random.Range(-2.3f, 2.3f);
                t_tf.y += UnityEngine.Random.Range(-0.5f, 0.5f);

                // Start heights go 3.7, 3.65, 3.6, 3.55, 3.55, 3.6, 3.65, 3.7 for i = 0 to 7, a
                // symmetric dip across the eight bullets.
                float start_height = 3.7f;
                if (i < 4)
                {
                    start_height += -0.05f * i;
                }
                else
                {
                    start_height += -0.05f * (7 - i);
                }

                BornBullet(m_damageInfo.transform.position, t_tf, start_height);
                // Waiting two frame ends spaces the eight bullets about two frames apart, all
                // fired from the boss's damage object.
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Creates a bullet locally (not as a network object) under the stage's temp layer, faces
        /// it toward the target side, sets it up with the target point, start height and speed 10,
        /// and copies the boss's damage value onto its damage object with the eDamage_collider tag.
        /// </summary>
        private void BornBullet(Vector3 born_pos, Vector3 t_pos, float start_height)
        {
            GameObject m_obj =(GameObject) Instantiate(attack1_obj_prefab);
            m_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            m_obj.transform.position = born_pos;

            Entity m_entity = m_obj.GetComponent<Entity>();
            if (t_pos.x > m_entity.transform.position.x)
            {
                m_entity.changeDir(1);
            }
            else
            {
                m_entity.changeDir(-1);
            }

            Anim_MagicCrystal_Bullet m_bullet =m_obj.GetComponent<Anim_MagicCrystal_Bullet>();
            // The target position goes to the bullet through SendMessage("MsgSetupAttackPos").
            m_bullet.SendMessage("MsgSetupAttackPos", t_pos);
            m_bullet.born_height = start_height;
            m_bullet.speed = 10f;

            DamageInfo m_DI = m_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            m_DI.tag = "eDamage_collider";
            m_DI.damage = m_damageInfo.damage;
        }


        /// <summary>
        /// Same pattern for attack2: a gap of 2 to 7 and a vertical gap under 0.4. Its target is
        /// used only for movement during the animation.
        /// </summary>
        private void UpdateAttack2()
        {
            if (cast_attack2_timer > 0)
            {
                cast_attack2_timer -= Time.deltaTime;
                return;
            }

            if (!monsterAnim.isCanAtk())
                return;

            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int n = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature c = attack_target_list[n];

                if (c != null && c.IsAlive)
                {
                    float distance = Mathf.Abs(c.transform.position.x - transform.position.x);
                    float d_y = Mathf.Abs(c.transform.position.y - transform.position.y);

                    if (distance > 2f && distance < 7f && d_y < 0.4f)
                    {
                        cast_attack2_timer = cast_attack2_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(c.transform);
                        cast_attack2_target = c.transform;
                        monsterAnim.attack2();

                        cast_attack0_timer += 0.3f;
                        cast_attack1_timer += 0.3f;
                        cast_attack3_timer += 0.3f;
                        cast_skill_timer += 0.3f;
                        return;
                    }
                }
            }
        }

        //攻击动画回调
        [DoNotRename]
        private void EvtCastExplosion()
        {
            // Only the master sends the explosion RPC, and it goes to every client including
            // itself, so no client spawns the rings twice.
            if (!PhotonNetwork.IsMasterClient)
                return;

            photonView.RPC("OnEventCastExplosion", RpcTarget.All);
        }

        [PunRPC]
        protected void OnEventCastExplosion()
        {
            StartCoroutine(CastExplosionProcess());
        }

        /// <summary>
        /// Four rings, 0.15 seconds apart: 4 blasts at radius 1.2, 4 at 1.4 turned 45 degrees, 8 at
        /// 2.5 and 12 at 3.9, 28 in all. Each ring is placed around where the boss is when that
        /// ring spawns.
        /// </summary>
        private IEnumerator CastExplosionProcess()
        {
            for (int i = 0; i < 360; i += 90)
            {
                Vector2 exp_p = GetPosForEllipseLike(1.2f, i);
                BornDemonExplosion(exp_p);
            }

            yield return new WaitForSeconds(0.15f);

            for (int i = 45; i < 360; i += 90)
            {
                Vector2 exp_p = GetPosForEllipseLike(1.4f, i);
                BornDemonExplosion(exp_p);
            }

            yield return new WaitForSeconds(0.15f);

            for (int i = 0; i < 360; i += 45)
            {
                Vector2 exp_p = GetPosForEllipseLike(2.5f, i);
                BornDemonExplosion(exp_p);
            }

            yield return new WaitForSeconds(0.15f);

            for (int i = 0; i < 360; i += 30)
            {
                Vector2 exp_p = GetPosForEllipseLike(3.9f, i);
                BornDemonExplosion(exp_p);
            }
        }

        /// <summary>
        /// The vertical offset is halved, so each ring is an ellipse twice as wide as it is tall.
        /// Example: dist 2.5 at 90 degrees gives an offset of (0, 1.25).
        /// </summary>
        private Vector2 GetPosForEllipseLike(float dist, float degree)
        {
            Vector2 r = transform.position;
            r.x += dist * Mathf.Cos(degree * Mathf.Deg2Rad);
            r.y += dist * Mathf.Sin(degree * Mathf.Deg2Rad)*0.5f;
            return r;
        }

        private void BornDemonExplosion(Vector2 born_pos)
        {
            // The explosion comes from effectsMgr by name instead of being instantiated here.
            GameObject m_obj = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            m_obj.transform.position = born_pos;

            DamageInfo m_DI = m_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage is 85% of the boss's attack, rounded up: attack 100 gives 85, and 101 gives
            // 85.85, which becomes 86.
            m_DI.damage = Mathf.CeilToInt(monster.propertiesInspector.attack*0.85f);
            m_DI.tag = "eDamage_collider";
        }

        /// <summary>
        /// Same pattern for attack3: a gap of 4 to 8 and a vertical gap under 0.5. During its
        /// animation, UpdateAttackingMove pushes the boss forward and sets the dash direction.
        /// </summary>
        private void UpdateAttack3()
        {
            if (cast_attack3_timer > 0)
            {
                cast_attack3_timer -= Time.deltaTime;
                return;
            }

            if (!monsterAnim.isCanAtk())
                return;

            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int n = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature c = attack_target_list[n];

                if (c != null && c.IsAlive)
                {
                    float distance = Mathf.Abs(c.transform.position.x - transform.position.x);
                    float d_y = Mathf.Abs(c.transform.position.y - transform.position.y);

                    if (distance > 4f && distance < 8f && d_y < 0.5f)
                    {
                        cast_attack3_timer = cast_attack3_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(c.transform);
                        cast_attack3_target = c.transform;
                        monsterAnim.attack3();

                        cast_attack0_timer += 0.3f;
                        cast_attack1_timer += 0.3f;
                        cast_attack2_timer += 0.3f;
                        cast_skill_timer += 0.3f;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for the skill: a gap of 5 to 10 and a vertical gap under 1. It adds 0.3
        /// seconds to all four attack cooldowns.
        /// </summary>
        private void UpdateSkill()
        {
            if (cast_skill_timer > 0)
            {
                cast_skill_timer -= Time.deltaTime;
                return;
            }

            if (!monsterAnim.isCanAtk())
                return;

            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int n = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature c = attack_target_list[n];

                if (c != null && c.IsAlive)
                {
                    float distance = Mathf.Abs(c.transform.position.x - transform.position.x);
                    float d_y = Mathf.Abs(c.transform.position.y - transform.position.y);

                    if (distance > 5f && distance < 10f && d_y < 1.0f)
                    {
                        cast_skill_timer = cast_skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                        turnToTransform(c.transform);
                        cast_skill_target = c.transform;
                        monsterAnim.skill();

                        cast_attack0_timer += 0.3f;
                        cast_attack1_timer += 0.3f;
                        cast_attack2_timer += 0.3f;
                        cast_attack3_timer += 0.3f;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Random blasts that do not need an animation, and that IsMasterClient alone does not
        /// gate. The first waits the fixed 3 seconds from Start, and later ones wait CD_Interval
        /// times 0.5 to 1.5 seconds.
        /// </summary>
        private void UpdateNearbyExplosion()
        {
            if (cast_nearby_explosion_timer > 0)
            {
                cast_nearby_explosion_timer -= Time.deltaTime;
                return;
            }

            // Every live pick resets the timer and sends two blasts, and the loop does not stop
            // after a hit. With three heroes in the list, up to six blasts can be sent in one
            // check.
            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int n = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature c = attack_target_list[n];

                if (c != null && c.IsAlive)
                {
                    cast_nearby_explosion_timer = cast_nearby_explosion_interval * UnityEngine.Random.Range(0.5f, 1.5f);

                    // The first blast lands within ±3 on x and ±1 on y of the picked hero.
                    Vector2 born_p = c.transform.position;
                    born_p.x += UnityEngine.Random.Range(-3f, 3f);
                    born_p.y += UnityEngine.Random.Range(-1f, 1f);
                    photonView.RPC("OnEventBornDemonExplosion", RpcTarget.All, born_p);

                    //公共区域生成爆炸
                    born_p.x = UnityEngine.Random.Range(LB_corner.x, RT_corner.x);
                    // The second blast lands at a uniformly random point inside the arena corners.
                    born_p.y = UnityEngine.Random.Range(LB_corner.y, RT_corner.y);
                    photonView.RPC("OnEventBornDemonExplosion", RpcTarget.All, born_p);
                }
            }
        }

        [PunRPC]
        protected void OnEventBornDemonExplosion(Vector2 born_p)
        {
            BornDemonExplosion(born_p);
        }

        /// <summary>
        /// While an attack or skill animation plays, the master adjusts the boss's position toward
        /// a preferred gap from that attack's stored target. The checks use the Animator state
        /// hashes of the base layer.
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (cast_attack0_target != null)
                {
                    Vector2 chase = cast_attack0_target.position - transform.position;
                    float distance = Mathf.Abs(chase.x);
                    float d_y = Mathf.Abs(chase.y);
                    // Attack0 is steered only while the state is in its first play (normalizedTime
                    // < 1) and the target is in front. It keeps a horizontal gap of 5 to 7,
                    // matches rows when they differ by more than 0.1, and moves at 0.8 times
                    // MoveSpeed with vertical weight 2.
                    if (monsterAnim.cur_stateInfo.normalizedTime < 1 && chase.x * monster.getDir() > 0f)
                    {
                        Vector2 dir = Vector2.zero;
                        if (distance > 7)
                        {
                            dir.x = chase.x;
                        }
                        else if (distance < 5)
                        {
                            dir.x = -chase.x;
                        }
                        if (d_y > 0.1f)
                        {
                            dir.y = chase.y;
                        }

                        if (dir.x != 0 || dir.y != 0)
                        {
                            dir.y *= 2f;
                            dir = dir.normalized * monster.MoveSpeed * 0.8f;

                            monster.moveHandler.offset_x = dir.x;
                            monster.moveHandler.offset_y = dir.y;
                        }
                    }

                    // During the dash part of the attack, the dash points along the current facing
                    // with the vertical gap as its y part, whichever side the target is on. The
                    // other clients receive it through RpcSetDashDirInDashFront.
                    if (monster.isDashFont)
                    {
                        monster.dash_dir = new Vector2(monster.getDir() * distance, chase.y).normalized;
                        photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if (cast_attack1_target != null)
                {
                    Vector2 chase = cast_attack1_target.position - transform.position;
                    float distance = Mathf.Abs(chase.x);
                    float d_y = Mathf.Abs(chase.y);

                    // During the first 60% of attack1, the gap is kept at 7 to 11 with row
                    // matching over 0.3 at full MoveSpeed, and the boss turns to face the target.
                    if (monsterAnim.cur_stateInfo.normalizedTime < 0.6)
                    {
                        Vector2 dir = Vector2.zero;
                        if (distance > 11)
                        {
                            dir.x = chase.x;
                        }
                        else if (distance < 7)
                        {
                            dir.x = -chase.x;
                        }
                        if (d_y > 0.3f)
                        {
                            dir.y = chase.y;
                        }

                        if (dir.x != 0 || dir.y != 0)
                        {
                            dir.y *= 2f;
                            dir = dir.normalized * monster.MoveSpeed * 1f;

                            monster.moveHandler.offset_x = dir.x;
                            monster.moveHandler.offset_y = dir.y;
                        }

                        if ((cast_attack1_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                if (cast_attack2_target != null)
                {
                    Vector2 chase = cast_attack2_target.position - transform.position;
                    float distance = Mathf.Abs(chase.x);
                    float d_y = Mathf.Abs(chase.y);
                    // During the first half of attack2, the gap is kept at 6 to 10 with row
                    // matching over 0.2. The two x tests cannot both pass.
                    if (monsterAnim.cur_stateInfo.normalizedTime < 0.5)
                    {
                        Vector2 dir = Vector2.zero;
                        if (distance > 10)
                        {
                            dir.x = chase.x;
                        }
                        if (distance < 6)
                        {
                            dir.x = -chase.x;
                        }
                        if (d_y > 0.2f)
                        {
                            dir.y = chase.y;
                        }

                        if (dir.x != 0 || dir.y != 0)
                        {
                            dir.y *= 2f;
                            dir = dir.normalized * monster.MoveSpeed * 0.8f;

                            monster.moveHandler.offset_x = dir.x;
                            monster.moveHandler.offset_y = dir.y;
                        }
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
            {
                if (cast_attack3_target != null)
                {
                    Vector2 chase = cast_attack3_target.position - transform.position;
                    float distance = Mathf.Abs(chase.x);

                    if (monster.isDashFont)
                    {
                        monster.dash_dir = new Vector2(monster.getDir() * distance, chase.y).normalized;
                        photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                    }
                }

                // Attack3 always pushes forward along the facing at 0.8 times MoveSpeed, whether
                // or not a target is stored. Only x is written.
                monster.moveHandler.offset_x = monster.getDir() * monster.MoveSpeed * 0.8f;
                return;
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                if (cast_skill_target != null)
                {
                    Vector2 chase = cast_skill_target.position - transform.position;
                    float distance = Mathf.Abs(chase.x);
                    // The skill has three parts. In the first 30%, the horizontal gap is kept at 5
                    // to 10 and the vertical choice is cleared. From 30% to 80%, the boss drifts
                    // vertically. After that, it does not move.
                    if (monsterAnim.cur_stateInfo.normalizedTime < 0.3f)
                    {
                        skill_move_dir = 0;

                        Vector2 dir = Vector2.zero;
                        if (distance < 5)
                        {
                            dir.x = -chase.x;
                        }
                        else if (distance > 10)
                        {
                            dir.x = chase.x;
                        }

                        if (dir.x != 0)
                        {
                            dir = dir.normalized * monster.MoveSpeed * 0.8f;

                            monster.moveHandler.offset_x = dir.x;
                        }
                    }
                    else if (monsterAnim.cur_stateInfo.normalizedTime < 0.8f)
                    {
                        // The vertical direction is chosen once per cast from the sign of the
                        // target's y gap, and a gap of exactly 0 gives -1, so the drift speed of
                        // 0.5 times MoveSpeed keeps one direction.
                        if (skill_move_dir == 0)
                        {
                            if (chase.y > 0)
                            {
                                skill_move_dir = 1;
                            }
                            else
                            {
                                skill_move_dir = -1;
                            }
                        }

                        monster.moveHandler.offset_y = skill_move_dir * monster.MoveSpeed * 0.5f;
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds the list at most once a second from the direct children of the hero layer,
        /// keeping only live Creatures. The attacks and explosions read this list.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (reset_target_list_timer > 0)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1f;

            attack_target_list.Clear();

            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature c = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (c != null && c.IsAlive)
                {
                    attack_target_list.Add(c);
                }
            }
        }

        /// <summary>
        /// Sets needTurn only when the target is strictly behind the current facing. A target at
        /// the same x does not cause a turn.
        /// </summary>
        private void turnToTransform(Transform t)
        {
            if (monster.getDir() * (t.position.x - transform.position.x) < 0)
            {
                monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Runs on every client each frame and gives Extra_DamageObject the prefab for the current
        /// attack animation: attack0, attack1 or attack2. Attack3, the skill and every other state
        /// clear it. The bullet prefab is used both here and in BornBullet.
        /// </summary>
        private void UpdateExtraDamageObj()
        {
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                extra_damageObj.extra_damageObject = attack0_obj_prefab;
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                extra_damageObj.extra_damageObject = attack1_obj_prefab;
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                extra_damageObj.extra_damageObject = attack2_obj_prefab;
            }
            else
            {
                extra_damageObj.extra_damageObject = null;
            }

        }

        /// <summary>
        /// Animation event that sets the hard_value of the boss's own damage object to the value
        /// the animation passes.
        /// </summary>
        [DoNotRename]
        private void EvtSetDamageHardValue(int hardValue)
        {
            m_damageInfo.hard_value = hardValue;
        }

        public GameObject way_tip_effect_obj;//出口指引光效


        private Monster monster;
        private MonsterAnim monsterAnim;
        private DDSystem ddSystem;
        private DamageInfo m_damageInfo;

        /// <summary>
        /// Written only by the master's state machine, StartAI, testStart and RestoreState.
        /// </summary>
        private EvilHunter_P2_State m_state;
        private float m_state_timer;

        private bool isBossDied;
        private bool isStartAI;

        /// <summary>
        /// Whole-unit grid built once in Start. getSuitMoveP draws destinations from it.
        /// </summary>
        private List<Vector2> move_points_list;

        /// <summary>
        /// Live heroes, refreshed at most once a second by UpdateAttackTargetList. Entries may have
        /// died since.
        /// </summary>
        private List<Creature> attack_target_list;

        private Extra_DamageObject extra_damageObj;


        /// <summary>
        /// Set by EvilHunterDieOver so the exit setup runs only once, whether the coroutine or
        /// OnDestroy gets there first.
        /// </summary>
        private bool isEvilHunterDieOver;

        //移动相关
        private Transform move_target;
        private float reset_move_target_timer;

        /// <summary>
        /// Active movement style in Battle. None means UpdateBattleMove picks a new one on its next
        /// frame.
        /// </summary>
        private MoveType move_type;
        private float move_type_timer;
        /// <summary>
        /// Destination used only by SelectPos, taken from getSuitMoveP.
        /// </summary>
        private Vector2 move_2_p;

        private enum MoveType
        {
            None,
            Direct,
            Away,
            SelectPos,
            Level,
        }

        private float move_block_timer;

        //攻击监听
        private float cast_attack0_timer;
        /// <summary>
        /// Each attack has a countdown timer, an interval (the base value times CD_Interval, set in
        /// Start) and the target of its last cast. A timer at zero or below means the attack is
        /// ready.
        /// </summary>
        private float cast_attack0_interval;
        private Transform cast_attack0_target;

        private float cast_attack1_timer;
        private float cast_attack1_interval;
        private Transform cast_attack1_target;

        private float cast_attack2_timer;
        private float cast_attack2_interval;
        private Transform cast_attack2_target;

        private float cast_attack3_timer;
        private float cast_attack3_interval;
        private Transform cast_attack3_target;

        private float cast_skill_timer;
        private float cast_skill_interval;
        private Transform cast_skill_target;

        private float cast_nearby_explosion_timer;
        private float cast_nearby_explosion_interval;

        /// <summary>
        /// 0 while no vertical direction is set for the skill. Otherwise it is +1 or -1, chosen
        /// once per skill cast.
        /// </summary>
        private int skill_move_dir;

        /// <summary>
        /// Counts down to the next rebuild of the target list. It starts at 0, so the first AI
        /// frame builds the list at once.
        /// </summary>
        private float reset_target_list_timer;

        //  特效prefab
        public GameObject attack0_obj_prefab;
        public GameObject attack1_obj_prefab;
        public GameObject attack2_obj_prefab;
        
        #region
        /// <summary>
        /// Saves the state machine, flags and countdown timers under fixed keys that RestoreState
        /// reads back, with enums stored as ints. Intervals are not saved because Start recomputes
        /// them, and stored Transforms are not saved, so targets are picked again after a restore.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("isStartAI", isStartAI);
            saveDict.SetAttribute("isEvilHunterDieOver", isEvilHunterDieOver);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_type", (int)move_type);
            saveDict.SetAttribute("move_type_timer", move_type_timer);
            // The Vector2 is saved as a Vector3 with z 0, and RestoreState turns it back into a
            // Vector2, dropping z.
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("move_block_timer", move_block_timer);
            saveDict.SetAttribute("cast_attack0_timer", cast_attack0_timer);
            saveDict.SetAttribute("cast_attack1_timer", cast_attack1_timer);
            saveDict.SetAttribute("cast_attack2_timer", cast_attack2_timer);
            saveDict.SetAttribute("cast_attack3_timer", cast_attack3_timer);
            saveDict.SetAttribute("cast_skill_timer", cast_skill_timer);
            saveDict.SetAttribute("cast_nearby_explosion_timer", cast_nearby_explosion_timer);
            saveDict.SetAttribute("skill_move_dir", skill_move_dir);
            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
        }

        /// <summary>
        /// Reads back the same keys that SetSaveState writes, casting the stored ints back to the
        /// two enums. A key renamed on one side must be renamed on the other.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int tempI;
            saveDict.TryGetAttribute("m_state", out tempI);
            m_state = (EvilHunter_P2_State)tempI;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            saveDict.TryGetAttribute("isStartAI", out isStartAI);
            saveDict.TryGetAttribute("isEvilHunterDieOver", out isEvilHunterDieOver);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("move_type", out tempI);
            move_type = (MoveType)tempI;
            saveDict.TryGetAttribute("move_type_timer", out move_type_timer);
            Vector3 tempV3;
            saveDict.TryGetAttribute("move_2_p", out tempV3);
            move_2_p = tempV3;
            saveDict.TryGetAttribute("move_block_timer", out move_block_timer);
            saveDict.TryGetAttribute("cast_attack0_timer", out cast_attack0_timer);
            saveDict.TryGetAttribute("cast_attack1_timer", out cast_attack1_timer);
            saveDict.TryGetAttribute("cast_attack2_timer", out cast_attack2_timer);
            saveDict.TryGetAttribute("cast_attack3_timer", out cast_attack3_timer);
            saveDict.TryGetAttribute("cast_skill_timer", out cast_skill_timer);
            saveDict.TryGetAttribute("cast_nearby_explosion_timer", out cast_nearby_explosion_timer);
            saveDict.TryGetAttribute("skill_move_dir", out skill_move_dir);
            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
        }
        #endregion
    }
}
