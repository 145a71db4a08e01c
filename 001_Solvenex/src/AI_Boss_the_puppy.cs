/*
 * Boss AI run as a timer-driven state machine. Update does nothing on non-master clients or once
 * the boss is dead; on the master it moves m_state through Ready, Rest, Battle, Dash and EatMeat.
 * Each state calls helpers that write monster.moveHandler offsets and start MonsterAnim attacks.
 * The helpers share attack_target, the cooldown timers and run_dir, and most state changes null
 * attack_target so the next state picks its own target. Dash direction and the dinner achievement
 * reach other clients through RPCs. SetSaveState and RestoreState persist the flags and timers but
 * not the target or meat transforms.
 */
using ExitGames.Client.Photon;
using DrareRix;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class AI_Boss_The_Puppy : BossAI
    {
        /// <summary>
        /// Base seconds between bites, jittered by 0.8–1.2 per use. Start scales it by hero count
        /// and difficulty: four heroes on Nightmare give 2 × 0.65 × 0.64 = 0.832 s.
        /// </summary>
        private float attack_bite_interval = 2f;
        /// <summary>
        /// Base trail cooldown, scaled the same way as the bite interval: two or three heroes give
        /// 2.5 × 0.8 = 2 s.
        /// </summary>
        private float attack_trail_interval = 2.5f;
        /// <summary>
        /// Base seconds between hunger checks, jittered by 0.8–1.2 each time a meal is chosen; more
        /// than three heroes cut it to 20 s.
        /// </summary>
        private float can_eat_interval = 25f;

        private Monster monster;
        private DDSystem ddSystem;
        private MonsterAnim monsterAnim;

        /// <summary>
        /// Set once when the monster stops being alive; from then on Update returns early and
        /// LateUpdate disables the colliders every frame.
        /// </summary>
        private bool isBossDie = false;

        private ThePuppyState m_state = ThePuppyState.Ready;
        /// <summary>
        /// Counts down only in Rest and Battle. Dash sets it but never decrements it, since Dash
        /// ends through UpdateDashAttack instead.
        /// </summary>
        private float m_state_timer = 0f;



        /// <summary>
        /// Battle fills this with the nearest hero and Dash with the hero farthest by
        /// DistanceYHalf. Nulling it on a state change makes the next state choose again.
        /// </summary>
        private Transform attack_target = null;
        /// <summary>
        /// Limits Battle re-targeting to once per 0.5 s while the boss is not running or
        /// dash-attacking.
        /// </summary>
        private float reset_target_timer = 0f;


        private bool isBattleMoveAway = false;
        private float battleMoveAway_timer = 0f;

        private float attack_bite_timer = 0f;
        private float attack_trail_timer = 0f;


        private bool isMoveAway = false;
        private float move_away_timer = 0f;

        /// <summary>
        /// Seconds of running left before a dash attack is forced; it drains faster while the
        /// target is behind or within 2 units.
        /// </summary>
        private float run_timer = 0f;
        /// <summary>
        /// Seconds spent running so far; a dash attack triggered by distance is allowed only after
        /// 1 s.
        /// </summary>
        private float run_timer_add = 0f;
        /// <summary>
        /// Unit direction of the Dash run; it is also copied into monster.dash_dir during
        /// dashAttack.
        /// </summary>
        private Vector2 run_dir;

        /// <summary>
        /// Seconds until the boss may become hungry again; it only ticks while UpdateEatMeat runs,
        /// in Rest and Battle.
        /// </summary>
        private float can_eat_timer = 0f;
        private bool can_eat = false;
        private Transform meat_transform = null;

        /// <summary>
        /// Only the master client plays attack1, the same animation UpdateEatMeat plays when hunger
        /// starts.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            if (PhotonNetwork.IsMasterClient)
            {
                monsterAnim.attack1();
            }

            Debug.Log("puppy hungry");
        }

        /// <summary>
        /// GameObject.Find returns null when no object has that name, so the eating animation is
        /// stopped only if it exists.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            var ob = GameObject.Find("ThePuppy_Eat_GoblinKing");
            if (ob != null)
            {
                ob.GetComponent<ThePuppyEatGoblinKing>().StopAnim();
            }

        }

        protected override void Start()
        {
            base.Start();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();

            // Halved before the hero-count scaling, so the first hunger check always comes after
            // 12.5 s of Rest or Battle time.
            can_eat_timer = can_eat_interval / 2f;

            //随人数变化

            if (ddSystem.heros.Count > 3)
            {
                // More than three heroes: shorter attack cooldowns and more frequent hunger.
                attack_bite_interval *= 0.65f;
                attack_trail_interval *= 0.65f;
                can_eat_interval *= 0.8f;
            }
            else if (ddSystem.heros.Count > 1)
            {
                // Two or three heroes: attacks only, hunger unchanged.
                attack_bite_interval *= 0.8f;
                attack_trail_interval *= 0.8f;
            }

            //噩梦难度

            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                // Nightmare stacks on top of the hero scaling.
                attack_bite_interval *= 0.64f;
                attack_trail_interval *= 0.64f;
            }
        }

        public override void BossDie()
        {
            base.BossDie();
            monster.die();
        }

        /// <summary>
        /// The order of checks matters: the death latch is set on every client before the master
        /// check, so LateUpdate disables colliders everywhere, while only the master runs the state
        /// logic.
        /// </summary>
        void Update()
        {
            if (!photonView.isActived)
                return;

            if (isBossDie)
                return;

            if (!monster.IsAlive)
            {
                isBossDie = true;
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
                return;

            if (m_state == ThePuppyState.Ready)
            {
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    // Any hero within 10 units wakes the boss, alive or not.
                    if (MyMath.Distance(ddSystem.heros[i].transform.position, transform.position) < 10f)
                    {
                        this.m_state = ThePuppyState.Battle;
                        this.m_state_timer = UnityEngine.Random.Range(8f, 15f);
                    }
                }

                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    this.m_state = ThePuppyState.Battle;
                    this.m_state_timer = UnityEngine.Random.Range(8f, 15f);
                }


                // Repeats the previous check, so a damaged boss always leaves with an 8–10 s
                // Battle timer.
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    this.m_state = ThePuppyState.Battle;
                    this.m_state_timer = UnityEngine.Random.Range(8f, 10f);
                }

                return;
            }

            // Rest idles until its timer runs out, but bites, trails and hunger still fire during
            // it.
            if (m_state == ThePuppyState.Rest)
            {
                monsterAnim.idle();

                this.m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0f)
                {
                    // Dash wins if any living hero is more than 6 units away horizontally;
                    // otherwise Battle resumes for 4–8 s.
                    bool needBattle = true;
                    for (int i = 0; i < ddSystem.heros.Count; i++)
                    {
                        if (ddSystem.heros[i].IsAlive
                            && Mathf.Abs(ddSystem.heros[i].transform.position.x - transform.position.x) > 6f)
                        {
                            needBattle = false;
                            m_state = ThePuppyState.Dash;
                            this.m_state_timer = UnityEngine.Random.Range(4f, 6f);
                            this.attack_target = null;
                            break;
                        }
                    }

                    if (needBattle)
                    {
                        m_state = ThePuppyState.Battle;
                        attack_target = null;
                        this.m_state_timer = UnityEngine.Random.Range(4f, 8f);
                    }


                    return;
                }

                UpdateTrailAttack();
                UpdateBiteAttack();
                UpdateEatMeat();
                return;
            }

            // When the timer runs out, the state switches to Dash, but the Battle helpers still
            // run this frame and can change m_state or attack_target again.
            if (m_state == ThePuppyState.Battle)
            {
                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0f)
                {
                    m_state = ThePuppyState.Dash;
                    this.m_state_timer = UnityEngine.Random.Range(4f, 6f);
                    this.attack_target = null;
                }

                UpdateBattleMove();
                UpdateBiteAttack();
                UpdateTrailAttack();
                UpdateEatMeat();

                return;
            }

            if (m_state == ThePuppyState.Dash)
            {
                UpdateDashMove();
                UpdateDashAttack();
                return;
            }

            if (m_state == ThePuppyState.EatMeat)
            {
                UpdateEatMeatMove();
                return;
            }
        }

        /// <summary>
        /// Runs on every client once the death latch is set. It turns off the damage box and moves
        /// the movement box's offset to (100, 100), away from the body.
        /// </summary>
        void LateUpdate()
        {
            if (isBossDie)
            {
                transform.Find("noumenon/damageObject").GetComponent<BoxCollider2D>().enabled = false;
                transform.Find("move_collide").GetComponent<BoxCollider2D>().offset = new Vector2(100f, 100f);
            }
        }

        /// <summary>
        /// Chases the nearest hero or backs away from them, then decides whether to stay, rest,
        /// dash or back off. It does nothing while an attack animation plays.
        /// </summary>
        void UpdateBattleMove()
        {
            if (monsterAnim.isAttacking())
                return;

            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
            }
            else
            {
                if (monsterAnim.isNotInState("run") && monsterAnim.isNotInState("dashAttack"))
                {
                    reset_target_timer -= Time.deltaTime;
                    if (reset_target_timer < 0f)
                    {
                        reset_target_timer = 0.5f;
                        attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                    }
                }
            }

            // No hero found: rest for 1 s and try again.
            if (attack_target == null)
            {
                m_state = ThePuppyState.Rest;
                m_state_timer = 1f;
                return;
            }

            float dis_x = Mathf.Abs(attack_target.position.x - transform.position.x);
            float dis_y_single = Mathf.Abs(attack_target.position.y - transform.position.y);
            float dis_y_double = MyMath.DistanceYHalf(attack_target.position, transform.position);

            // Backing off pushes dir.x one unit farther from zero and doubles dir.y, then negates
            // x. For a target at (2, 0.5): dir = (3, 1), normalized to (0.95, 0.32) × 1.2 speed,
            // giving offset (−1.14, 0.38) × speed. The boss moves away horizontally but toward the
            // target vertically, and needTurn keeps it facing the target.
            if (isBattleMoveAway)
            {
                if (monsterAnim.move())
                {
                    Vector2 dir = attack_target.position - transform.position;
                    if (dir.x > 0f) dir.x++;
                    else dir.x--;
                    dir.y *= 2f;

                    dir = dir.normalized * monster.MoveSpeed * 1.2f;

                    monster.moveHandler.offset_x = -dir.x;
                    monster.moveHandler.offset_y = dir.y;
                    if (dir.x * monster.getDir() < 0f)
                        monster.moveHandler.needTurn = true;
                }

                this.battleMoveAway_timer -= Time.deltaTime;
                if (this.battleMoveAway_timer < 0f)
                {
                    this.isBattleMoveAway = false;
                }
            }
            else
            {
                // Weighting y by 4 closes the vertical gap first: a target at (4, 1) gives (4, 4),
                // so both axes move at about 0.71 speed.
                Vector3 target = attack_target.position;
                if (monsterAnim.move())
                {
                    Vector2 dir = target - transform.position;
                    dir.y *= 4f;
                    dir = dir.normalized * monster.MoveSpeed;

                    monster.moveHandler.offset_x = dir.x;
                    monster.moveHandler.offset_y = dir.y;
                    if (dir.x * monster.getDir() < 0f)
                        monster.moveHandler.needTurn = true;
                }
            }

            // Too close horizontally (under 1.5) or more offset vertically than twice the
            // horizontal gap starts a 0.5–1.5 s back-off. The return skips the roll below for this
            // frame.
            if (dis_x < dis_y_single * 2f || dis_x < 1.5f)
            {
                if (!isBattleMoveAway)
                {
                    this.isBattleMoveAway = true;
                    this.battleMoveAway_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                    return;
                }
            }

            // When roughly in line, a 0–9 roll decides. 0–2 rest, but only if the target is more
            // than 1 unit away and within 0.5 vertically; otherwise those rolls fall through to
            // Dash along with 3–5. 6–9 back off.
            if (dis_y_double < 2.5f)
            {
                int index = UnityEngine.Random.Range(0, 10);
                if (index < 3 && dis_x > 1f && dis_y_single < 0.5f)
                {
                    m_state = ThePuppyState.Rest;
                    m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                }
                else if (index < 6)
                {
                    m_state = ThePuppyState.Dash;
                    this.m_state_timer = UnityEngine.Random.Range(4f, 6f);
                    this.attack_target = null;
                }
                else
                {
                    this.isBattleMoveAway = true;
                    this.battleMoveAway_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                }
            }
        }

        /// <summary>
        /// Bites the first living hero within 0.5 vertically and 3 horizontally, turning toward
        /// them first. The cooldown only ticks while this method is called, and a bite pushes the
        /// trail cooldown to at least 1 s so the two attacks don't follow each other at once.
        /// </summary>
        void UpdateBiteAttack()
        {
            if (attack_bite_timer > 0f)
            {
                attack_bite_timer -= Time.deltaTime;
                return;
            }

            if (!monsterAnim.isCanAtk())
                return;

            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                if (hero.IsAlive)
                {
                    float dis_single_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    if (Mathf.Abs(hero.transform.position.y - transform.position.y) < 0.5f && dis_single_x < 3f)
                    {
                        attack_bite_timer = attack_bite_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                        if (attack_trail_timer < 1f)
                        {
                            attack_trail_timer = 1f;
                        }

                        turnToTransform(hero.transform);

                        monsterAnim.attack0();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Trail attack on the first living hero behind the boss: the product of dx and facing is
        /// negative, with the hero within 0.4 vertically and 2.5 horizontally. There is no turn
        /// first. It pushes the bite cooldown to at least 1 s.
        /// </summary>
        void UpdateTrailAttack()
        {
            if (attack_trail_timer > 0f)
            {
                attack_trail_timer -= Time.deltaTime;
                return;
            }

            if (!monsterAnim.isCanAtk())
                return;

            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                if (hero.IsAlive)
                {
                    float dis_single_x = Mathf.Abs(hero.transform.position.x - transform.position.x);
                    if (Mathf.Abs(hero.transform.position.y - transform.position.y) < 0.4f && dis_single_x < 2.5f)
                    {
                        if ((hero.transform.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            attack_trail_timer = attack_trail_interval * UnityEngine.Random.Range(0.8f, 1.2f);

                            if (attack_bite_timer < 1f)
                            {
                                attack_bite_timer = 1f;
                            }

                            monsterAnim.attack2();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets up and drives a Dash: pick the farthest living hero, back away from them if they
        /// are too close, then run at them.
        /// </summary>
        void UpdateDashMove()
        {
            if (monsterAnim.isAttacking())
                return;

            if (this.attack_target == null)
            {
                // Starting from 0 with a strict comparison means a hero at zero distance is never
                // chosen. If no hero is chosen, the method returns and retries next frame while
                // staying in Dash.
                float max_dis_dy = 0f;
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (ddSystem.heros[i].IsAlive)
                    {
                        float dis_dy = MyMath.DistanceYHalf(ddSystem.heros[i].transform.position, transform.position);
                        if (dis_dy > max_dis_dy)
                        {
                            max_dis_dy = dis_dy;
                            this.attack_target = ddSystem.heros[i].transform;
                        }
                    }
                }

                if (this.attack_target != null)
                {
                    // A target within 7 units horizontally is first backed away from for 2–3 s to
                    // make room for the run; a farther target starts the run at once.
                    if (Mathf.Abs(this.attack_target.position.x - transform.position.x) < 7f)
                    {
                        this.isMoveAway = true;
                        this.move_away_timer = UnityEngine.Random.Range(2f, 3f);
                    }
                    else
                    {
                        this.isMoveAway = false;
                        this.run_timer = UnityEngine.Random.Range(2f, 3f);
                        this.run_timer_add = 0f;
                        monster.DoAttack("run", false);
                    }

                    // Taken before turnToTransform, so this is the pre-turn facing; the running
                    // branch replaces it while the target is ahead.
                    this.run_dir = new Vector2(monster.getDir(), 0f);

                    turnToTransform(this.attack_target);
                }
                else
                {
                    return;
                }
            }

            // Same back-off maths as Battle, but with y scaled by 1.5 and 1.4 × speed.
            if (this.isMoveAway)
            {
                if (monsterAnim.move())
                {
                    Vector2 dir = attack_target.position - transform.position;
                    if (dir.x > 0f) dir.x++;
                    else dir.x--;
                    dir.y *= 1.5f;

                    dir = dir.normalized * monster.MoveSpeed * 1.4f;

                    monster.moveHandler.offset_x = -dir.x;
                    monster.moveHandler.offset_y = dir.y;
                    if (dir.x * monster.getDir() < 0f)
                        monster.moveHandler.needTurn = true;
                }

                // The run starts once the boss is more than 7.5 units away horizontally, or when
                // the back-off timer expires, whichever comes first.
                if (Mathf.Abs(attack_target.transform.position.x - transform.position.x) > 7.5f)
                {
                    this.isMoveAway = false;
                    this.run_dir = new Vector2(monster.getDir(), 0f);

                    this.run_timer = UnityEngine.Random.Range(2f, 3f);
                    this.run_timer_add = 0f;
                    monster.DoAttack("run", false);
                }

                this.move_away_timer -= Time.deltaTime;
                if (this.isMoveAway && this.move_away_timer < 0f)
                {
                    this.isMoveAway = false;
                    this.run_dir = new Vector2(monster.getDir(), 0f);

                    this.run_timer = UnityEngine.Random.Range(2f, 3f);
                    this.run_timer_add = 0f;
                    monster.DoAttack("run", false);
                    return;
                }
            }
            else
            {
                // run_dir is refreshed only while the target is ahead; once the boss passes it,
                // the last direction is kept and the boss overshoots. x is raised to at least |y|,
                // capping the angle at 45°. Example: (2, 3) becomes (3, 3), normalized to (0.71,
                // 0.71), at 2 × speed.
                if (((Vector2)(attack_target.position - transform.position)).x * monster.getDir() > 0f)
                {
                    run_dir = (attack_target.position - transform.position);
                    run_dir.y *= 1f;
                    if (Mathf.Abs(run_dir.x) < Mathf.Abs(run_dir.y))
                        run_dir.x = monster.getDir() * Mathf.Abs(run_dir.y);
                    run_dir = run_dir.normalized;
                }
                if (monsterAnim.run())
                {
                    monster.moveHandler.offset_x = run_dir.x * monster.MoveSpeed * 2f;
                    monster.moveHandler.offset_y = run_dir.y * monster.MoveSpeed * 2f;
                    if (monster.moveHandler.offset_x * monster.getDir() < 0f)
                        monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// Ends a run with dashAttack and 3–4 s of Rest. This happens early after at least 1 s of
        /// running when the target is 1–5 units ahead and within 1 vertically, or when run_timer
        /// runs out.
        /// </summary>
        void UpdateDashAttack()
        {
            if (attack_target != null)
            {
                Vector2 dis = attack_target.position - transform.position;

                if (monsterAnim.isNotInState("run") == false)
                {
                    if (run_timer_add > 1f
                        && dis.x * monster.getDir() < 5f && dis.x * monster.getDir() > 1f
                        && Mathf.Abs(dis.y) < 1f)
                    {
                        monsterAnim.dashAttack();
                        m_state = ThePuppyState.Rest;
                        m_state_timer = UnityEngine.Random.Range(3f, 4f);
                    }

                    // Being behind the target or within 2 units horizontally each drain an extra
                    // deltaTime, so the run ends up to three times sooner.
                    if (dis.x * monster.getDir() < 0)
                    {
                        run_timer -= Time.deltaTime;
                    }
                    if (Mathf.Abs(dis.x) < 2f)
                    {
                        run_timer -= Time.deltaTime;
                    }
                }
            }

            if (monsterAnim.isNotInState("run") == false)
            {
                run_timer_add += Time.deltaTime;

                run_timer -= Time.deltaTime;
                if (run_timer < 0f)
                {
                    monsterAnim.dashAttack();
                    m_state = ThePuppyState.Rest;
                    m_state_timer = UnityEngine.Random.Range(3f, 4f);
                }
            }

            // While in dashAttack and while monster.isDashFont holds, each frame copies run_dir to
            // dash_dir and sends it to the other clients.
            if (!monsterAnim.isNotInState("dashAttack"))
            {
                if (monster.isDashFont)
                {
                    monster.dash_dir = run_dir;
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
            }
        }

        /// <summary>
        /// Counts down hunger. When the timer has run out and the boss is idle or moving, it plays
        /// attack1 and becomes hungry. While hungry, it looks every frame for the first unpicked
        /// Chicken supply within 10 by DistanceYHalf and more than 3 units away horizontally.
        /// Finding one resets the timer and switches to EatMeat.
        /// </summary>
        void UpdateEatMeat()
        {
            this.can_eat_timer -= Time.deltaTime;
            if (!this.can_eat)
            {
                if (this.can_eat_timer < 0f)
                {
                    if (!this.monsterAnim.isNotInState("idle") || !this.monsterAnim.isNotInState("move"))
                    {
                        this.monsterAnim.attack1();
                        this.can_eat = true;
                    }
                }
            }

            // Not hungry yet: skip the item scan.
            if (!this.can_eat)
                return;

            if (this.meat_transform == null)
            {
                for (int i = 0; i < ddSystem.stageCtrl.cur_stage.item_layer.childCount; i++)
                {
                    Transform tfm = ddSystem.stageCtrl.cur_stage.item_layer.GetChild(i);
                    if (tfm != null)
                    {
                        Supply supply = tfm.GetComponent<Supply>();
                        if (supply != null)
                        {
                            if (!supply.isPickup)
                            {
                                if (supply.supplyType == Supply.SupplyType.Chicken)
                                {
                                    if (MyMath.DistanceYHalf(supply.transform.position, transform.position) < 10f
                                        && UnityEngine.Mathf.Abs(supply.transform.position.x - transform.position.x) > 3f)
                                    {
                                        this.meat_transform = supply.transform;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // No suitable meat yet: stay hungry and rescan next frame.
            if (this.meat_transform == null)
                return;

            this.can_eat_timer = UnityEngine.Random.Range(0.8f, 1.2f) * this.can_eat_interval;
            this.can_eat = false;

            this.m_state = ThePuppyState.EatMeat;
            this.attack_target = null;
        }

        /// <summary>
        /// Walks to the chosen meat and eats it. If the meat is gone or was picked up, it switches
        /// to Dash for 3–6 s instead.
        /// </summary>
        void UpdateEatMeatMove()
        {
            if (this.meat_transform == null || this.meat_transform.GetComponent<Supply>().isPickup)
            {
                m_state = ThePuppyState.Dash;
                m_state_timer = UnityEngine.Random.Range(3f, 6f);
                this.attack_target = null;
                return;
            }

            if (monsterAnim.move())
            {
                Vector2 dir = this.meat_transform.position - transform.position;
                dir = dir.normalized * this.monster.MoveSpeed;

                this.monster.moveHandler.offset_x = dir.x;
                // The y component is tripled after normalizing, so vertical speed can reach 3 ×
                // MoveSpeed.
                this.monster.moveHandler.offset_y = dir.y * 3f;
                if (this.monster.moveHandler.offset_x * this.monster.getDir() < 0f)
                    this.monster.moveHandler.needTurn = true;
            }

            // Within 2.5 and with the skill ready, it plays the skill. Rest follows 0.5 s later,
            // and the meat is removed after 1.5 s.
            if (MyMath.DistanceYHalf(this.meat_transform.position, transform.position) < 2.5f)
            {
                if (monsterAnim.isCanSkill())
                {
                    monsterAnim.skill();
                    base.StartCoroutine(toRestStateDelay());
                    base.StartCoroutine(DestroyMeatDelay());
                }
            }
        }

        /// <summary>
        /// The supply is destroyed only if no hero picked it up or owns it by then. The achievement
        /// RPC is sent either way.
        /// </summary>
        IEnumerator DestroyMeatDelay()
        {
            yield return new WaitForSeconds(1.5f);
            if (this.meat_transform != null)
            {
                Supply sp = this.meat_transform.GetComponent<Supply>();
                if (!sp.isPickup && sp.Owner == null)
                {
                    sp.DestorySelf();
                }
            }
            photonView.RPC("RpcGainAchievement", RpcTarget.All);
        }

        /// <summary>
        /// Sent with RpcTarget.All, so every client, including the master, grants the achievement
        /// locally.
        /// </summary>
        [PunRPC]
        void RpcGainAchievement()
        {
            ddSystem.achievementMgr.GainAchievement(AchievementType.Its_time_for_dinner);
        }

        IEnumerator toRestStateDelay()
        {
            yield return new WaitForSeconds(0.5f);
            m_state = ThePuppyState.Rest;
            this.m_state_timer = UnityEngine.Random.Range(3f, 4f);
        }

        /// <summary>
        /// Spawns the blood effect 2.5–3.5 units ahead in the facing direction and 0.05 lower,
        /// parented to the stage effect layer.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        void EvtBornEatBlood()
        {
            GameObject b = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
            Vector3 pos = transform.position;
            pos.x += UnityEngine.Random.Range(2.5f, 3.5f) * monster.getDir();
            pos.y -= 0.05f;
            b.transform.position = pos;
            b.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
        }

        /// <summary>
        /// Equal x counts as left, so the boss faces −1.
        /// </summary>
        void turnToTransform(Transform t)
        {
            if (t.transform.position.x > transform.position.x)
            {
                monster.changeDir(1);
            }
            else
            {
                monster.changeDir(-1);
            }
        }



        //存档

        override public void SetSaveState(TorritroStateObject saveDict)
        {
            // m_state is stored as its int value and run_dir is widened to Vector3. attack_target
            // and meat_transform are not saved, so the restored AI picks them again; a restored
            // EatMeat with no meat switches straight to Dash.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isBossDie", isBossDie);

            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("reset_target_timer", reset_target_timer);
            saveDict.SetAttribute("isBattleMoveAway", isBattleMoveAway);
            saveDict.SetAttribute("battleMoveAway_timer", battleMoveAway_timer);
            saveDict.SetAttribute("attack_bite_timer", attack_bite_timer);
            saveDict.SetAttribute("attack_trail_timer", attack_trail_timer);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("move_away_timer", move_away_timer);
            saveDict.SetAttribute("run_timer", run_timer);
            saveDict.SetAttribute("run_timer_add", run_timer_add);
            saveDict.SetAttribute("run_dir", (Vector3)run_dir);
            saveDict.SetAttribute("can_eat_timer", can_eat_timer);
            saveDict.SetAttribute("can_eat", can_eat);
        }

        override public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // Keys must match SetSaveState. The stored int is cast straight back to ThePuppyState,
            // so enum order must stay stable.
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isBossDie", out isBossDie);
            int mstate;
            saveDict.TryGetAttribute("m_state", out mstate);
            m_state = (ThePuppyState)mstate;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("reset_target_timer", out reset_target_timer);
            saveDict.TryGetAttribute("isBattleMoveAway", out isBattleMoveAway);
            saveDict.TryGetAttribute("battleMoveAway_timer", out battleMoveAway_timer);
            saveDict.TryGetAttribute("attack_bite_timer", out attack_bite_timer);
            saveDict.TryGetAttribute("attack_trail_timer", out attack_trail_timer);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("move_away_timer", out move_away_timer);
            saveDict.TryGetAttribute("run_timer", out run_timer);
            saveDict.TryGetAttribute("run_timer_add", out run_timer_add);
            Vector3 dir;
            saveDict.TryGetAttribute("run_dir", out dir);
            run_dir = (Vector2)dir;
            saveDict.TryGetAttribute("can_eat_timer", out can_eat_timer);
            saveDict.TryGetAttribute("can_eat", out can_eat);
        }

        /// <summary>
        /// Numbered from 0 in declaration order. Saves store these ints, so inserting or reordering
        /// members changes what old saves restore to.
        /// </summary>
        private enum ThePuppyState
        {
            Ready = 0,  //玩家离近了才会开始
            Rest,       //可以吃东西
            Battle,     //追击玩家
            Dash,       //快速冲刺
            EatMeat
        }
    }
}
