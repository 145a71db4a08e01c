/*
 * Drives a multiplayer goblin-king boss, made of a king, a tank and three pushing drudgery, as a
 * timer-driven state machine stepped in Update. An intro coroutine plays until PaintingEnd sets
 * isStart. After that, every client watches for hero deaths and moves the camera, while only the
 * Photon master client advances boss_state, moves the tank through moveTank, spawns soldiers with
 * bornSoldier and culls them in UpdateSoldiers. Axe collisions cut a run short, and BossDie sends
 * the master through a break-and-die sequence that ends in DropSoul. SetSaveState and RestoreState
 * write and read the same keys, so a saved fight resumes at the same state, timers and animation
 * frames.
 */
using ND;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// Inherits from BossAI. Each override below (Start, StartAnim, StopPainting, PaintingEnd,
    /// BossDie, SetSaveState, RestoreState) calls the base version first and then adds its own
    /// steps.
    /// </summary>
    public class GoblinKing_AI : BossAI
    {
        /// <summary>
        /// States in the order Update normally walks them: a run phase from Start to Stop, a volley
        /// phase from Rest to Ready_Move that loops back to Move, the death phase entered from
        /// BossDie, and the hero-death phase. SetSaveState stores the numeric value as an int, so
        /// reordering or inserting members changes what an existing save restores to.
        /// </summary>
        public enum GoblinKing_state
        {
            Start,
            Move,
            Move_2_Dash,

            Dash,
            Dash_2_Stop,
            Stop,

            Rest,
            King_Angry,
            Angry_Over,

            Order_2_Fire,
            Fire,
            Fire_Over,
            Fire_Over_2_Ready_Move,
            Ready_Move,

            /// <summary>
            /// Only the master client reaches TankBreak; OnEventTankBreak puts every other client
            /// straight into Destroy.
            /// </summary>
            TankBreak,
            KingFrightened,
            KingDie,
            /// <summary>
            /// Destroy has no branch in Update, so once here the state machine stays idle.
            /// </summary>
            Destroy,

            /// <summary>
            /// Entered only by the hero-death check near the top of Update, never by another
            /// state's timer.
            /// </summary>
            HeroDie,
            HeroDie_GetClose,
            /// <summary>
            /// HeroDie_Over has no branch in Update either; it is left only when the revival check
            /// in Update switches to Rest.
            /// </summary>
            HeroDie_Over,
        }

    /// <summary>
    /// Child parts of the boss. Start reads an Animator from each of the five, so all must be
    /// assigned and carry one.
    /// </summary>
    public Transform king;
        public Transform tank;
        public Transform drudgery0;
        public Transform drudgery1;
        public Transform drudgery2;

        /// <summary>
        /// Target speed that Start and Move accelerate toward, at half this value per second.
        /// PaintingEnd starts tankSpeed at 2, so with the default of 1.0 no acceleration happens
        /// until tankSpeed drops below it.
        /// </summary>
        public float tank_move_speed = 1.0f;
        /// <summary>
        /// Target speed in Dash, approached at 0.35 of this value per second. It is also the rate
        /// per second at which Dash_2_Stop slows the tank.
        /// </summary>
        public float tank_dash_speed = 1.0f;
        public int tank_axe_damage = 5;
        public int tank_bomb_damage = 7;

        protected Animator king_animator;
        protected Animator tank_animator;
        protected Animator drudgery0_animator;
        protected Animator drudgery1_animator;
        protected Animator drudgery2_animator;

        /// <summary>
        /// Stepped by Update only on the master client. On other clients it changes only through
        /// the hero-death checks, axeCollideHero, RpcAxeColliderHero, OnEventTankBreak and
        /// RestoreState, yet every client reads it for the camera offset.
        /// </summary>
        public GoblinKing_state boss_state = GoblinKing_state.Start;
        /// <summary>
        /// Found in Start through the GameObject named system; supplies the hero list, the current
        /// stage, the soul manager and the kill records.
        /// </summary>
        protected DDSystem ddSystem;
        /// <summary>
        /// False until PaintingEnd; while it is false, Update returns before doing anything.
        /// </summary>
        protected bool isStart = false;
        /// <summary>
        /// Speed fed to moveTank each frame. It is raised toward tank_move_speed or
        /// tank_dash_speed, halved by axe hits and run down to 0 by Dash_2_Stop.
        /// </summary>
        protected float tankSpeed = 0.0f;

        //fsm
        protected float start_timer = 0.0f;

        /// <summary>
        /// Each timer is loaded when its state is entered and counted down by Time.deltaTime while
        /// that state runs; the state ends on the first frame the timer falls below 0. move_timer
        /// is read again in Angry_Over to size the volley.
        /// </summary>
        protected float move_timer = 0.0f;
        protected float move_2_dash_timer = 0.0f;

        protected float dash_timer = 0.0f;

        protected float stop_timer = 0.0f;
        protected float rest_timer = 0.0f;

        protected float king_angry_timer = 0.0f;
        protected float angry_over_timer = 0.0f;
        protected float order_2_fire_timer = 0.0f;
        protected float fire_timer = 0.0f;
        /// <summary>
        /// Shots left in the current volley; set in Angry_Over and decremented each time Fire
        /// expires.
        /// </summary>
        protected int fire_count = 0;
        protected float fire_over_timer = 0.0f;
        protected float fire_over_2_ready_move_timer = 0.0f;
        protected float ready_move_timer = 0.0f;

        protected float tank_break_timer = 0.0f;
        protected float king_frightened_timer = 0.0f;
        protected float king_die_timer = 0.0f;

        protected float hero_die_timer = 0.0f;

        /// <summary>
        /// Set by OnEventTankBreak. It turns off the general camera follow and the hero-death
        /// handling, and makes UpdateSoldiers knock out one soldier per frame.
        /// </summary>
        protected bool isBreak = false;
        /// <summary>
        /// Guards the hero-death check, so HeroDie is entered once per wipe instead of every frame.
        /// </summary>
        protected bool isHeroDie = false;

        /// <summary>
        /// The ui_run child of the main camera. It is shown in Start and Move and hidden in Stop
        /// and TankBreak.
        /// </summary>
        protected GameObject run_tips;

        /// <summary>
        /// The Monster on this object; moveTank writes its moveHandler.offset_x each frame the tank
        /// moves.
        /// </summary>
        protected Monster monster;

        /// <summary>
        /// Caches components and places the heroes for the fight. The soldiers list is created here
        /// because UpdateSoldiers and RestoreState add to it without a null check, so Start must
        /// run before either.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            monster = GetComponent<Monster>();

            king_animator = king.GetComponent<Animator>();
            tank_animator = tank.GetComponent<Animator>();
            drudgery0_animator = drudgery0.GetComponent<Animator>();
            drudgery1_animator = drudgery1.GetComponent<Animator>();
            drudgery2_animator = drudgery2.GetComponent<Animator>();

            tank_animator.Play("idle");

            // Relies on a scene object named system carrying DDSystem, and on a ui_run child under
            // the main camera.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            soldiers = new List<Monster>();
            if (null != monster)
            {
                monster.IsNeedChangeAnimWhenSyncPos = false;
            }

            run_tips = Camera.main.transform.Find("ui_run").gameObject;

            foreach (var hero in ddSystem.heros)
            {
                if (null == hero)
                {
                    continue;
                }
                // Each hero is sent to an x of 1.8 to 2.2. Its y depends on the entry side: 1.5 to
                // 1.9 when the stage entry moves DOWN, otherwise -1.7 to -1.3. changeDir(1) then
                // sets each hero's facing.
                if (DIR.DOWN == ddSystem.stageCtrl.cur_stage.entry_way.inputToMove)
                {
                    hero.setToNextStageParam(1.5f, new Vector3(Random.Range(1.8f, 2.2f), Random.Range(1.5f, 1.9f), 0), false);
                }
                else
                {
                    hero.setToNextStageParam(1.5f, new Vector3(Random.Range(1.8f, 2.2f), Random.Range(-1.7f, -1.3f), 0), false);
                }

                hero.changeDir(1);
            }

            // Leaves the king at localScale.x +1, the facing the intro coroutine starts from.
            kingToDrudgery();
        }

        /// <summary>
        /// Intro timeline of about 8.6 s: fire at 0, angry at 1.5, fire at 3, angry at 4.5,
        /// discover facing the heroes at 6, angry facing the drudgery at 7, drudgery shocked at
        /// 7.3, turn to the heroes at 8.3 and fire at 8.6. It only animates; the fight itself
        /// begins in PaintingEnd.
        /// </summary>
        IEnumerator BeforeBossPainting()
        {
            king_animator.Play("fire");

            tank_animator.Play("idle");

            drudgery0_animator.Play("idle");
            drudgery1_animator.Play("idle");
            drudgery2_animator.Play("idle");

            yield return new WaitForSeconds(1.5f);
            king_animator.CrossFade("angry", 0.1f);

            yield return new WaitForSeconds(1.5f);
            king_animator.CrossFade("fire", 0.1f);

            yield return new WaitForSeconds(1.5f);
            king_animator.CrossFade("angry", 0.1f);

            yield return new WaitForSeconds(1.5f);
            kingToHero();
            king_animator.CrossFade("discover", 0.1f);

            yield return new WaitForSeconds(1);
            kingToDrudgery();
            king_animator.CrossFade("angry", 0.1f);
            yield return new WaitForSeconds(0.3f);

            drudgery0_animator.CrossFade("shocked", 0.1f);
            drudgery1_animator.CrossFade("shocked", 0.1f);
            drudgery2_animator.CrossFade("shocked", 0.1f);

            yield return new WaitForSeconds(1);
            kingToHero();
            yield return new WaitForSeconds(0.3f);
            king_animator.CrossFade("fire", 0.1f);
        }

        public override void StartAnim()
        {
            base.StartAnim();
            // Started by name so that StopPainting can end it with StopCoroutine(string), which
            // only stops coroutines that were started by that same name.
            StartCoroutine("BeforeBossPainting");
        }

        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("BeforeBossPainting");
        }


        /// <summary>
        /// Starts the fight. The king faces the heroes and fires, the drudgery push and the tank
        /// moves. isStart then lets Update run, with a 3 s Start phase at tankSpeed 2.
        /// </summary>
        [DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();

            kingToHero();
            king_animator.CrossFade("fire", 0.1f);

            drudgery0_animator.CrossFade("push", 0.1f);
            drudgery1_animator.CrossFade("push", 0.1f);
            drudgery2_animator.CrossFade("push", 0.1f);

            tank_animator.CrossFade("move", 0.1f);

            isStart = true;
            this.start_timer = 3.0f;
            this.tankSpeed = 2.0f;
        }

        /// <summary>
        /// Runs on every client once isStart is set. The hero-death checks and the camera follow
        /// run everywhere. Past the master-client return, only the master steps boss_state: each
        /// branch counts its own timer down and, on expiry, sets the next state, that state's timer
        /// and the animations.
        /// </summary>
        void Update()
        {
            if (!isStart)
            {
                return;
            }

            // Enters HeroDie once when all heroes are dead, unless the tank has already broken.
            // The body collider named noumenon is switched off until the heroes revive.
            if (!isHeroDie && ddSystem.isHerosDie() && !isBreak)
            {
                isHeroDie = true;

                boss_state = GoblinKing_state.HeroDie;
                hero_die_timer = 1.0f;

                transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = false;
            }

            // move camera
            if (!isBreak && !isHeroDie)
            {
                // Finds the leftmost and rightmost hero x to centre on: the local player alone
                // while it lives, otherwise every living hero. The sentinels start at plus and
                // minus int.MaxValue, so the first hero checked replaces both.
                Vector3 heroLeftPos = new Vector3(int.MaxValue, 0);
                Vector3 heroRightPos = new Vector3(-int.MaxValue, 0);
                if(ddSystem.GetLocalPlayer().IsAlive){
                    Vector3 itemPos = ddSystem.GetLocalPlayer().transform.position;
                    if (itemPos.x < heroLeftPos.x)
                    {
                        heroLeftPos.x = itemPos.x;
                    }
                    if (itemPos.x > heroRightPos.x)
                    {
                        heroRightPos.x = itemPos.x;
                    }
                }
                else{
                    foreach (var hero in ddSystem.heros)
                    {
                        if (hero.IsAlive)
                        {
                            Vector3 itemPos = hero.transform.position;
                            if (itemPos.x < heroLeftPos.x)
                            {
                                heroLeftPos.x = itemPos.x;
                            }
                            if (itemPos.x > heroRightPos.x)
                            {
                                heroRightPos.x = itemPos.x;
                            }
                        }
                    }
                }
                // cameraPos is the x midpoint with y 0, because only x was written. Example:
                // player at x 10 and boss at (20, 1) during Move give followOffset (20 - 10 - 7,
                // 1) = (3, 1). The same positions give 2 in Move_2_Dash or Dash and 4 in any other
                // state.
                Vector3 cameraPos = (heroLeftPos + heroRightPos) / 2;
                Vector2 followOffset = transform.position - cameraPos;
                if (boss_state == GoblinKing_state.Move)
                {
                    followOffset.x -= 7.0f;
                }
                else if (boss_state == GoblinKing_state.Move_2_Dash || boss_state == GoblinKing_state.Dash)
                {
                    followOffset.x -= 8.0f;
                }
                else
                {
                    followOffset.x -= 6.0f;
                }
                Camera.main.GetComponent<CameraCtrl>().follow_offset = followOffset;
            }

            // Heroes came back during the hero-death phase. The boss returns to Rest for 1 s,
            // which leads on to King_Angry, and the body collider is enabled again.
            if (isHeroDie && !isBreak && !ddSystem.isHerosDie())
            {
                isHeroDie = false;

                boss_state = GoblinKing_state.Rest;
                rest_timer = 1.0f;

                transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = true;
            }

            // Everything below, including UpdateSoldiers at the end, runs only on the master.
            // Other clients get tank animation changes through OnEventPlayTankAnimatorState.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // Start and Move both accelerate by half of tank_move_speed per second until reaching
            // it, so from 0 it takes about 2 s; the last frame can overshoot slightly.
            if (boss_state == GoblinKing_state.Start)
            {
                if (!run_tips.activeSelf)
                {
                    run_tips.SetActive(true);
                }
                if (tankSpeed < tank_move_speed)
                {
                    tankSpeed += tank_move_speed * Time.deltaTime * 0.5f;
                }
                moveTank();
                start_timer -= Time.deltaTime;
                if (start_timer < 0)
                {
                    boss_state = GoblinKing_state.Move;
                    
                    // Integer Random.Range excludes its maximum, so Move lasts 7, 8 or 9 s.
                    this.move_timer = Random.Range(7, 10);

                    // Sent to all clients through the server, this one included, so the tank plays
                    // move everywhere.
                    photonView.RPC("OnEventPlayTankAnimatorState", RpcTarget.AllViaServer, "move");
                }
            }
            else if (boss_state == GoblinKing_state.Move)
            {
                if (!run_tips.activeSelf)
                {
                    run_tips.SetActive(true);
                }
                if (tankSpeed < tank_move_speed)
                {
                    tankSpeed += tank_move_speed * Time.deltaTime * 0.5f;
                }
                moveTank();
                move_timer -= Time.deltaTime;
                if (move_timer < 0)
                {
                    // A 0.8 s wind-up with the king excited, still moving at the current speed,
                    // before the dash begins.
                    boss_state = GoblinKing_state.Move_2_Dash;

                    this.move_2_dash_timer = 0.8f;
                    king_animator.CrossFade("excited", 0.2f);
                }
            }
            else if (boss_state == GoblinKing_state.Move_2_Dash)
            {
                moveTank();
                move_2_dash_timer -= Time.deltaTime;
                if (move_2_dash_timer < 0)
                {
                    boss_state = GoblinKing_state.Dash;

                    // Dash lasts 5 to 7 s, and the drudgery switch to pushHeavily for it.
                    this.dash_timer = Random.Range(5.0f, 7.0f);
                    drudgery0_animator.CrossFade("pushHeavily", 0.2f);
                    drudgery1_animator.CrossFade("pushHeavily", 0.2f);
                    drudgery2_animator.CrossFade("pushHeavily", 0.2f);
                }
            }
            else if (boss_state == GoblinKing_state.Dash)
            {
                // Gains 0.35 of tank_dash_speed per second. Example: with a move speed of 2 and a
                // dash speed of 4, it gains 1.4 per second and reaches 4 in about 1.4 s.
                if (tankSpeed < tank_dash_speed)
                {
                    tankSpeed += tank_dash_speed * Time.deltaTime * 0.35f;
                }
                moveTank();
                dash_timer -= Time.deltaTime;
                if (dash_timer < 0)
                {
                    boss_state = GoblinKing_state.Dash_2_Stop;

                    king_animator.CrossFade("idle", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.Dash_2_Stop)
            {
                // Slows by tank_dash_speed per second and keeps moving until speed goes below 0,
                // then clamps speed to 0 and stops. Example: speed 4 with dash speed 4 halts after
                // about 1 s, and after an axe hit halves speed to 2 it halts after about 0.5 s.
                tankSpeed -= tank_dash_speed * Time.deltaTime;
                if (tankSpeed < 0)
                {
                    boss_state = GoblinKing_state.Stop;

                    stop_timer = 1.0f;
                    tankSpeed = 0;
                    tank_animator.CrossFade("idle", 0.1f);
                    drudgery0_animator.CrossFade("exhausted", 0.1f);
                    drudgery1_animator.CrossFade("exhausted", 0.1f);
                    drudgery2_animator.CrossFade("exhausted", 0.1f);

                    // The master crossfades the tank locally, and this RPC also plays idle on
                    // every client.
                    photonView.RPC("OnEventPlayTankAnimatorState", RpcTarget.AllViaServer, "idle");
                }
                else
                {
                    moveTank();
                }
            }
            else if (boss_state == GoblinKing_state.Stop)
            {
                if (run_tips.activeSelf)
                {
                    run_tips.SetActive(false);
                }
                stop_timer -= Time.deltaTime;
                if (stop_timer < 0)
                {
                    boss_state = GoblinKing_state.Rest;

                    this.rest_timer = 1.5f;
                    this.kingToDrudgery();
                    king_animator.CrossFade("idle", 0.1f);

                    // Stop spawns the first wave of adds through bornSoldiers as the king turns
                    // back to the drudgery.
                    bornSoldiers();
                }
            }
            else if (boss_state == GoblinKing_state.Rest)
            {
                rest_timer -= Time.deltaTime;
                if (rest_timer < 0)
                {
                    boss_state = GoblinKing_state.King_Angry;

                    king_angry_timer = 3.5f;

                    king_animator.CrossFade("silence", 0.1f);


                    // A berserker joins only when ddSystem.heros holds more than one entry.
                    if (ddSystem.heros.Count > 1)
                    {
                        bornSoldier(goblin_berserker_prefab);
                    }
                }
            }
            else if (boss_state == GoblinKing_state.King_Angry)
            {
                king_angry_timer -= Time.deltaTime;

                if (king_angry_timer < 0)
                {
                    boss_state = GoblinKing_state.Angry_Over;
                    angry_over_timer = 0.5f;
                    this.kingToHero();

                    // Every volley is preceded by one shooter and one soldier, spawned as the king
                    // turns to the heroes.
                    bornSoldier(goblin_shooter_prefab);
                    bornSoldier(goblin_soldier_prefab);
                }
            }
            else if (boss_state == GoblinKing_state.Angry_Over)
            {
                angry_over_timer -= Time.deltaTime;
                if (angry_over_timer < 0)
                {
                    boss_state = GoblinKing_state.Order_2_Fire;
                    order_2_fire_timer = 1.0f;
                    // Volley size. move_timer is still positive only if an axe hit ended Move
                    // before its timer ran out, which gives 2 or 3 shots. Otherwise it gives 4 or
                    // 5, including a hit during Start, when move_timer is still 0. More than two
                    // players add 2, so a full Move with three players leads to 6 or 7 shots.
                    if(this.move_timer > 0){
                        fire_count = Random.Range(2, 4);
                    }else{
                        fire_count = Random.Range(4, 6);
                    }

                    if (GameSettingMgr.singleton.player_num > 2)
                    {
                        fire_count += 2;
                    }

                    this.kingToHero();
                }
            }
            else if (boss_state == GoblinKing_state.Order_2_Fire)
            {
                // The first shot comes 1 s after Angry_Over. Later shots wait 4 s, or 2 s with
                // more than two players, as set in the Fire branch.
                order_2_fire_timer -= Time.deltaTime;
                if (order_2_fire_timer < 0)
                {
                    boss_state = GoblinKing_state.Fire;

                    fire_timer = 0.8f;

                    king_animator.CrossFade("fire", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.Fire)
            {
                // Each expiry uses one shot and crossfades the tank to fire. Example: fire_count 3
                // gives three tank fires; the first two lead back to Order_2_Fire with the
                // drudgery firing too, and the last leads to Fire_Over.
                fire_timer -= Time.deltaTime;
                if (fire_timer < 0)
                {
                    fire_count--;
                    if (fire_count > 0)
                    {
                        boss_state = GoblinKing_state.Order_2_Fire;

                        if (GameSettingMgr.singleton.player_num > 2)
                        {
                            order_2_fire_timer = 2.0f;
                        }
                        else
                        {
                            order_2_fire_timer = 4.0f;
                        }
                        drudgery0_animator.CrossFade("fire", 0.1f);
                        drudgery1_animator.CrossFade("fire", 0.1f);
                        drudgery2_animator.CrossFade("fire", 0.1f);
                    }
                    else
                    {
                        boss_state = GoblinKing_state.Fire_Over;

                        fire_over_timer = 1.5f;
                    }
                    tank_animator.CrossFade("fire", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.Fire_Over)
            {
                // Wind-down. 1.5 s after the last shot the king turns angry to the drudgery, 1 s
                // later they are shocked, and 1.5 s after that Ready_Move restarts Move with a
                // fresh 7 to 9 s timer.
                fire_over_timer -= Time.deltaTime;
                if (fire_over_timer < 0)
                {
                    boss_state = GoblinKing_state.Fire_Over_2_Ready_Move;

                    fire_over_2_ready_move_timer = 1.0f;
                    
                    this.kingToDrudgery();
                    king_animator.CrossFade("angry", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.Fire_Over_2_Ready_Move)
            {
                fire_over_2_ready_move_timer -= Time.deltaTime;
                if (fire_over_2_ready_move_timer < 0)
                {
                    boss_state = GoblinKing_state.Ready_Move;

                    ready_move_timer = 1.5f;
                 
                    drudgery0_animator.CrossFade("shocked", 0.1f);
                    drudgery1_animator.CrossFade("shocked", 0.1f);
                    drudgery2_animator.CrossFade("shocked", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.Ready_Move)
            {
                ready_move_timer -= Time.deltaTime;
                if (ready_move_timer < 0)
                {
                    boss_state = GoblinKing_state.Move;

                    move_timer = Random.Range(7, 10);
                    
                    this.kingToHero();
                    king_animator.CrossFade("excited", 0.1f);
                    tank_animator.CrossFade("move", 0.1f);

                    photonView.RPC("OnEventPlayTankAnimatorState", RpcTarget.AllViaServer, "move");
                }
            }
            else if (boss_state == GoblinKing_state.TankBreak)
            {
                // The general follow is off once isBreak is set, so this branch sets the camera
                // itself. It uses only heroes owned by this client, by localPosition, and keeps
                // the rightmost of them with a 3-unit shift.
                if (run_tips.activeSelf)
                {
                    run_tips.SetActive(false);
                }
                Vector3 heroRightPos = new Vector3(-int.MaxValue, 0);
                foreach (var hero in ddSystem.heros)
                {
                    if (hero.IsOwner)
                    {
                        Vector3 itemPos = hero.transform.localPosition;
                        if (itemPos.x > heroRightPos.x)
                        {
                            heroRightPos.x = itemPos.x;
                        }
                    }
                }
                Vector2 followOffset = transform.localPosition - heroRightPos;
                followOffset.x -= 3.0f;
                Camera.main.GetComponent<CameraCtrl>().follow_offset = followOffset;
            
                // The death sequence runs 1.5 s of TankBreak, 1.5 s of KingFrightened and 6.1 s of
                // KingDie. So the king's die animation and the soul drop come about 9.1 s after
                // OnEventTankBreak.
                tank_break_timer -= Time.deltaTime;
                if (tank_break_timer < 0)
                {
                    boss_state = GoblinKing_state.KingFrightened;

                    king_frightened_timer = 1.5f;

                    king_animator.CrossFade("shocked", 0.1f);

                    drudgery0_animator.CrossFade("shocked", 0.1f);
                    drudgery1_animator.CrossFade("shocked", 0.1f);
                    drudgery2_animator.CrossFade("shocked", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.KingFrightened)
            {
                king_frightened_timer -= Time.deltaTime;
                if (king_frightened_timer < 0)
                {
                    boss_state = GoblinKing_state.KingDie;

                    king_die_timer = 6.1f;

                    drudgery0_animator.CrossFade("beKnockedDown", 0.1f);
                    drudgery1_animator.CrossFade("beKnockedDown", 0.1f);
                    drudgery2_animator.CrossFade("beKnockedDown", 0.1f);
                }
            }
            else if (boss_state == GoblinKing_state.KingDie)
            {
                king_die_timer -= Time.deltaTime;
                if (king_die_timer < 0)
                {
                    boss_state = GoblinKing_state.Destroy;

                    king_animator.CrossFade("die", 0.1f);

                    DropSoul();
                }
            }
            else if (boss_state == GoblinKing_state.HeroDie)
            {
                // After 1 s, if the nearest hero is more than 9 units away, the tank drives in
                // through HeroDie_GetClose. Otherwise it goes straight to HeroDie_Over, with the
                // king excited and the drudgery firing.
                hero_die_timer -= Time.deltaTime;
                if (hero_die_timer < 0)
                {
                    float min_distance = int.MaxValue;

                    foreach (var hero in ddSystem.heros)
                    {
                        if (MyMath.Distance(hero.transform.position, transform.position) < min_distance)
                        {
                            min_distance = MyMath.Distance(hero.transform.position, transform.position);
                        }
                    }

                    if (min_distance > 9.0f)
                    {
                        boss_state = GoblinKing_state.HeroDie_GetClose;

                        king_animator.CrossFade("idle", 0.1f);
                        drudgery0_animator.CrossFade("push", 0.1f);
                        drudgery1_animator.CrossFade("push", 0.1f);
                        drudgery2_animator.CrossFade("push", 0.1f);
                        tank_animator.CrossFade("move", 0.1f);
                    }
                    else
                    {
                        boss_state = GoblinKing_state.HeroDie_Over;

                        king_animator.CrossFade("excited", 0.1f);
                        drudgery0_animator.CrossFade("fire", 0.1f);
                        drudgery1_animator.CrossFade("fire", 0.1f);
                        drudgery2_animator.CrossFade("fire", 0.1f);
                        tank_animator.CrossFade("idle", 0.1f);
                        heroDie();
                    }
                }
            }
            else if (boss_state == GoblinKing_state.HeroDie_GetClose)
            {
                // Speed is forced to 3 on every frame of this state, regardless of
                // tank_move_speed. The approach ends once any hero is within 7 units.
                this.tankSpeed = 3.0f;
                moveTank();

                float min_distance = int.MaxValue;

                foreach (var hero in ddSystem.heros)
                {
                    if (MyMath.Distance(hero.transform.position, transform.position) < min_distance)
                    {
                        min_distance = MyMath.Distance(hero.transform.position, transform.position);
                    }
                }

                if (min_distance < 7.0f)
                {

                    boss_state = GoblinKing_state.HeroDie_Over;

                    king_animator.CrossFade("excited", 0.1f);
                    drudgery0_animator.CrossFade("fire", 0.1f);
                    drudgery1_animator.CrossFade("fire", 0.1f);
                    drudgery2_animator.CrossFade("fire", 0.1f);
                    tank_animator.CrossFade("idle", 0.1f);
                    heroDie();
                }
            }

            // Runs on every master frame after the state branch, whatever the state.
            UpdateSoldiers();
        }

        /// <summary>
        /// Each loop runs once, so normally one soldier and one shooter are spawned. Nightmare
        /// difficulty adds a soldier, a shooter and a berserker, for five in all.
        /// </summary>
        private void bornSoldiers()
        {
            for (int i = 0; i < 1; ++i)
            {
                bornSoldier(goblin_soldier_prefab);
            }
            for (int i = 0; i < 1; ++i)
            {
                bornSoldier(goblin_shooter_prefab);
            }
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                bornSoldier(goblin_soldier_prefab);
                bornSoldier(goblin_shooter_prefab);
                bornSoldier(goblin_berserker_prefab);
            }

        }

        /// <summary>
        /// Spawns a networked add through PunGameLobbyCtrl.InstantiateMasterObject, looked up by
        /// prefab.name. It appears 17 units toward negative x from the boss and between 2 below and
        /// 4 above it, and targets the nearest transform in the hero layer. Item drops and soul
        /// count are turned off, and the add is tracked in soldiers for UpdateSoldiers.
        /// </summary>
        private void bornSoldier(GameObject prefab)
        {
            Vector3 pos = transform.localPosition;
            pos.x -= 17.0f;
            pos.y += Random.Range(-2f, 4f);
            var monster = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, pos, Quaternion.identity, 0, null);
            Transform attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, monster.transform);
            monster.GetComponent<MonsterAI>().setAttackTarget(attack_target);
            var GoblinKingSoldier = monster.GetComponent<Monster>();
            GoblinKingSoldier.m_isDropThings = false;
            // Assigning transform.parent keeps the world position, so localPosition is set again
            // afterwards to place the add at pos inside monster_layer.
            monster.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            monster.transform.localPosition = pos;
            soldiers.Add(GoblinKingSoldier);
            GoblinKingSoldier.m_dropSoulNum = 0;
        }

        /// <summary>
        /// Adds filled by bornSoldier and by RestoreState.
        /// </summary>
        private List<Monster> soldiers;
        public GameObject goblin_soldier_prefab;
        public GameObject goblin_shooter_prefab;
        public GameObject goblin_berserker_prefab;
        /// <summary>
        /// A single timer shared by every blocked soldier; see UpdateSoldiers.
        /// </summary>
        float soldier_atk_timer = 0.0f;
        /// <summary>
        /// Each master frame this removes at most one add that came within 3.3 units of the boss,
        /// lets blocked adds attack, and, after the break, knocks down the first add. An add that
        /// reaches the boss is first moved far away, to x -100 to 99 and y 200, then removed from
        /// the list and network-destroyed.
        /// </summary>
        void UpdateSoldiers()
        {
            Monster removeMonster = null;
            foreach (var one in soldiers)
            {
                if (null != one
                    && MyMath.Distance(one.transform.position, transform.position) < 3.3f)
                {
                    one.transform.position = new Vector3(Random.Range(-100, 100), 200, 0);
                    removeMonster = one;
                    break;
                }
            }

            // Removal waits until after the loop because the list cannot change while foreach
            // walks it. When no add was close, removeMonster is null and Remove just returns
            // false.
            soldiers.Remove(removeMonster);

            if (null != removeMonster && removeMonster.photonView.isActived)
            {
                PhotonNetwork.Destroy(removeMonster.gameObject);
            }

            // soldier_atk_timer drops once per blocked soldier per frame, so two blocked soldiers
            // run it down twice as fast. When it expires, only the soldier that crossed zero
            // attacks, and the timer resets to 2 s.
            foreach (var one in soldiers)
            {
                if (one.moveHandler.isBlock())
                {
                    soldier_atk_timer -= Time.deltaTime;
                    if (soldier_atk_timer < 0)
                    {
                        soldier_atk_timer = 2f;
                        one.GetComponent<MonsterAnim>().attack0();
                    }
                }
            }

            // After the break, one add per frame is marked dead, hit through HardValueHandle with
            // a -x direction and dropped from the list, so five adds are cleared in five master
            // frames.
            if (isBreak)
            {
                if (soldiers.Count != 0)
                {
                    var monster = soldiers[0];
                    if (null != monster)
                    {
                        monster.IsAlive = false;
                        monster.HardValueHandle(1, -1, new Vector3(-1.0f, 0, 0), 1.0f, 10, 0.8f);
                    }


                    soldiers.Remove(monster);
                }
            }
        }

        /// <summary>
        /// Halves tankSpeed on every hit. If the tank was still running (Start, Move, Move_2_Dash
        /// or Dash), it also jumps to Dash_2_Stop, which brakes from the halved speed. In other
        /// states only the speed changes.
        /// </summary>
        public virtual void axeCollideHero(Collider2D other)
        {
            this.tankSpeed /= 2;
            if (boss_state == GoblinKing_state.Move_2_Dash || boss_state == GoblinKing_state.Dash
                || boss_state == GoblinKing_state.Move || boss_state == GoblinKing_state.Start)
            {
                boss_state = GoblinKing_state.Dash_2_Stop;
            }
        }

        /// <summary>
        /// Same body as axeCollideHero, marked PunRPC so it can be invoked over the network; it
        /// takes no collider.
        /// </summary>
        [PunRPC]
        public void RpcAxeColliderHero()
        {
            this.tankSpeed /= 2;
            if (boss_state == GoblinKing_state.Move_2_Dash || boss_state == GoblinKing_state.Dash
                || boss_state == GoblinKing_state.Move || boss_state == GoblinKing_state.Start)
            {
                boss_state = GoblinKing_state.Dash_2_Stop;
            }
        }

        /// <summary>
        /// Starts the break sequence through OnEventTankBreak, then records drudgery0 and king as
        /// killed, by their GameObject names.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            OnEventTankBreak();
             ddSystem.manualDataMgr.AddKilledMonster(drudgery0.name);
            ddSystem.manualDataMgr.AddKilledMonster(king.name);
        }

        /// <summary>
        /// Marks the tank broken on this client. The master enters TankBreak and plays the tank
        /// break animation; other clients go straight to Destroy. The 1.5 s timer and the disabled
        /// noumenon collider apply on every client.
        /// </summary>
        [DoNotRename]
        protected void OnEventTankBreak()
        {
            isBreak = true;

            if (PhotonNetwork.IsMasterClient)
            {
                boss_state = GoblinKing_state.TankBreak;
            }
            else
            {
                boss_state = GoblinKing_state.Destroy;
            }
            tank_break_timer = 1.5f;

            if (PhotonNetwork.IsMasterClient)
            {
                tank_animator.CrossFade("break", 0.1f);
            }

            transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = false;
        }

        /// <summary>
        /// Lets other code ask whether OnEventTankBreak has run on this client.
        /// </summary>
        public bool isTankBroken()
        {
            return this.isBreak;
        }



        /// <summary>
        /// Master only. Rolls m_dropSoulNum small souls, each kept with m_dropSoulProb percent
        /// chance because integer Random.Range(0, 100) yields 0 to 99; a probability of 30 passes
        /// on rolls 0 to 29. All m_dropBigSoulNum big souls always appear. Each soul starts within
        /// 2 x and 1 y of a point 7 units toward negative x and 0.5 up, then is launched through
        /// DropEntity.Drop with random x -6 to 6 and y -3 to 3.
        /// </summary>
        private void DropSoul()
        {
            // This local shadows the field of the same name; both are read from this object's
            // Monster.
            Monster monster = this.GetComponent<Monster>();
            Vector3 pos = transform.position;
            pos.x -= 7.0f;
            pos.y += 0.5f;

            if (PhotonNetwork.IsMasterClient)
            {
                if (monster.m_dropSoulNum != 0)
                {
                    for (int i = 0; i < monster.m_dropSoulNum; ++i)
                    {
                        if (Random.Range(0, 100) < monster.m_dropSoulProb)
                        {
                            Component soul = ddSystem.soulMgr.GetSoul();
                            Vector3 dropPos = pos;
                            dropPos.x += Random.Range(-2.0f, 2.0f);
                            dropPos.y += Random.Range(-1.0f, 1.0f);
                            soul.transform.position = dropPos;
                            soul.gameObject.SetActive(true);
                            DropEntity dropEntity = soul.GetComponent<DropEntity>();

                            float x = Random.Range(-6.0f, 6.0f);
                            float y = Random.Range(-3.0f, 3.0f);

                            dropEntity.Drop(x, y, dropPos);
                        }
                    }
                }

                for (int i = 0; i < monster.m_dropBigSoulNum; ++i)
                {
                    Component soul = ddSystem.soulMgr.GetBigSoul();
                    Vector3 dropPos = pos;
                    dropPos.x += Random.Range(-2.0f, 2.0f);
                    dropPos.y += Random.Range(-1.0f, 1.0f);
                    soul.transform.position = dropPos;
                    soul.gameObject.SetActive(true);
                    DropEntity dropEntity = soul.GetComponent<DropEntity>();
                    float x = Random.Range(-6.0f, 6.0f);
                    float y = Random.Range(-3.0f, 3.0f);

                    dropEntity.Drop(x, y, dropPos);
                }
            }

        }

        private void heroDie()
        {

        }

        /// <summary>
        /// Turns the king by setting only localScale.x, to +1 here and -1 in kingToHero, leaving y
        /// and z as they are. An unassigned king is ignored.
        /// </summary>
        private void kingToDrudgery()
        {
            if (null == king)
            {
                return;
            }

            var scale = king.localScale;
            scale.x = 1.0f;
            this.king.localScale = scale;
        }
        private void kingToHero()
        {
            if (null == king)
            {
                return;
            }
            var scale = king.localScale;
            scale.x = -1.0f;
            this.king.localScale = scale;
        }

        /// <summary>
        /// Sets the horizontal offset to -tankSpeed, scaled up by the distance to the nearest hero,
        /// so the boss is pushed toward negative x. Example: tankSpeed 2 with the nearest hero 20
        /// units away gives -2 * (1 + 20/40) = -3.
        /// </summary>
        private void moveTank()
        {
            float min_distance = int.MaxValue;

            foreach (var hero in ddSystem.heros)
            {
                if (MyMath.Distance(hero.transform.position, transform.position) < min_distance)
                {
                    min_distance = MyMath.Distance(hero.transform.position, transform.position);
                }
            }
            this.monster.moveHandler.offset_x = -this.tankSpeed * (1 + min_distance / 40);
        }


        /// <summary>
        /// Switches the tank animator to the named state without a crossfade. The master sends it
        /// at Start to Move, Dash_2_Stop to Stop and Ready_Move to Move.
        /// </summary>
        [PunRPC]
        void OnEventPlayTankAnimatorState(string state)
        {
            tank_animator.Play(state);
        }

        /// <summary>
        /// Writes the boss's visual and state-machine data under fixed string keys that
        /// RestoreState reads back, so a key renamed or added here needs the same change there. For
        /// each animator it keeps layer 0's current state hash, normalizedTime and loop flag. Adds
        /// are stored as scene paths keyed by list index.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The !! applies UnityEngine.Object's bool conversion, so each block runs only for a
            // reference that is assigned and not destroyed.
            if (!!this.king)
            {
                saveDict.SetAttribute("king.localScale", this.king.localScale);
            }
            if (!!this.king_animator)
            {
                saveDict.SetAttribute("king_animator.animFullPathHash", this.king_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("king_animator.normalizedTime", this.king_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("king_animator.loop", this.king_animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            if (!!this.tank_animator)
            {
                saveDict.SetAttribute("tank_animator.animFullPathHash", this.tank_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("tank_animator.normalizedTime", this.tank_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("tank_animator.loop", this.tank_animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            if (!!this.drudgery0_animator)
            {
                saveDict.SetAttribute("drudgery0_animator.animFullPathHash", this.drudgery0_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("drudgery0_animator.normalizedTime", this.drudgery0_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("drudgery0_animator.loop", this.drudgery0_animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            if (!!this.drudgery1_animator)
            {
                saveDict.SetAttribute("drudgery1_animator.animFullPathHash", this.drudgery1_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("drudgery1_animator.normalizedTime", this.drudgery1_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("drudgery1_animator.loop", this.drudgery1_animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            if (!!this.drudgery2_animator)
            {
                saveDict.SetAttribute("drudgery2_animator.animFullPathHash", this.drudgery2_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("drudgery2_animator.normalizedTime", this.drudgery2_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("drudgery2_animator.loop", this.drudgery2_animator.GetCurrentAnimatorStateInfo(0).loop);
            }

            saveDict.SetAttribute("boss_state", (int)this.boss_state);
            saveDict.SetAttribute("isStart", this.isStart);
            saveDict.SetAttribute("tankSpeed", this.tankSpeed);

            saveDict.SetAttribute("start_timer", this.start_timer);

            saveDict.SetAttribute("move_timer", this.move_timer);
            saveDict.SetAttribute("move_2_dash_timer", this.move_2_dash_timer);

            saveDict.SetAttribute("dash_timer", this.dash_timer);

            saveDict.SetAttribute("stop_timer", this.stop_timer);
            saveDict.SetAttribute("rest_timer", this.rest_timer);

            saveDict.SetAttribute("king_angry_timer", this.king_angry_timer);
            saveDict.SetAttribute("angry_over_timer", this.angry_over_timer);
            saveDict.SetAttribute("order_2_fire_timer", this.order_2_fire_timer);
            saveDict.SetAttribute("fire_timer", this.fire_timer);
            saveDict.SetAttribute("fire_count", this.fire_count);
            saveDict.SetAttribute("fire_over_timer", this.fire_over_timer);
            saveDict.SetAttribute("fire_over_2_ready_move_timer", this.fire_over_2_ready_move_timer);
            saveDict.SetAttribute("ready_move_timer", this.ready_move_timer);

            saveDict.SetAttribute("tank_break_timer", this.tank_break_timer);
            saveDict.SetAttribute("king_frightened_timer", this.king_frightened_timer);
            saveDict.SetAttribute("king_die_timer", this.king_die_timer);

            saveDict.SetAttribute("hero_die_timer", this.hero_die_timer);

            saveDict.SetAttribute("isBreak", this.isBreak);
            saveDict.SetAttribute("isHeroDie", this.isHeroDie);
            if (!!this.run_tips)
            {
                saveDict.SetAttribute("run_tips.activeSelf", this.run_tips.activeSelf);
            }

            if (null != this.soldiers)
            {
                TorritroStateComponent soldierArray;
                saveDict.CreateOrGetStateComponent("soldiers", out soldierArray);
                for (int i = 0; i < this.soldiers.Count; i++)
                {
                    var soldier = this.soldiers[i];
                    // GetGameObjectPath produces the string that RestoreState later passes to
                    // GameObject.Find.
                    soldierArray.SetAttribute(i.ToString(), ND.Utility.GetGameObjectPath(soldier.gameObject, true, false));
                }
            }
            saveDict.SetAttribute("soldier_atk_timer", this.soldier_atk_timer);
        }

        /// <summary>
        /// Reverses SetSaveState on an object whose Start has already run, since soldiers is added
        /// to without a null check. It restores scale, animator positions, state-machine fields and
        /// the run tips flag, then re-links adds by path.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            if (!!this.king)
            {
                var localScale = this.king.localScale;
                saveDict.TryGetAttribute("king.localScale", ref localScale);
                this.king.localScale = localScale;
            }
            if (!!this.king_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("king_animator.animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("king_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("king_animator.loop", out loop);

                // A finished non-looping clip (normalizedTime above 1) resumes at its end, 1.0. A
                // looping one keeps only the fraction, so 2.3 becomes 0.3, since normalizedTime
                // counts completed loops. The other four animators below follow the same rule.
                if (normalizedTime > 1.0f && !loop)
                {
                    this.king_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1.0f;
                    }
                    this.king_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
            if (!!this.tank_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("tank_animator.animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("tank_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("tank_animator.loop", out loop);

                if (normalizedTime > 1.0f && !loop)
                {
                    this.tank_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1.0f;
                    }
                    this.tank_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
            if (!!this.drudgery0_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("drudgery0_animator.animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("drudgery0_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("drudgery0_animator.loop", out loop);

                if (normalizedTime > 1.0f && !loop)
                {
                    this.drudgery0_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1.0f;
                    }
                    this.drudgery0_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
            if (!!this.drudgery1_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("drudgery1_animator.animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("drudgery1_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("drudgery1_animator.loop", out loop);

                if (normalizedTime > 1.0f && !loop)
                {
                    this.drudgery1_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1.0f;
                    }
                    this.drudgery1_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
            if (!!this.drudgery2_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("drudgery2_animator.animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("drudgery2_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("drudgery2_animator.loop", out loop);

                if (normalizedTime > 1.0f && !loop)
                {
                    this.drudgery2_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime = normalizedTime % 1.0f;
                    }
                    this.drudgery2_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }

            int boss_state_as_int = 0;
            saveDict.TryGetAttribute("boss_state", out boss_state_as_int);
            // The stored int is cast back to the enum; a value outside GoblinKing_state still
            // casts, but matches no branch in Update.
            this.boss_state = (GoblinKing_state)boss_state_as_int;
            saveDict.TryGetAttribute("isStart", out this.isStart);
            saveDict.TryGetAttribute("tankSpeed", out this.tankSpeed);

            saveDict.TryGetAttribute("start_timer", out this.start_timer);

            saveDict.TryGetAttribute("move_timer", out this.move_timer);
            saveDict.TryGetAttribute("move_2_dash_timer", out this.move_2_dash_timer);

            saveDict.TryGetAttribute("dash_timer", out this.dash_timer);

            saveDict.TryGetAttribute("stop_timer", out this.stop_timer);
            saveDict.TryGetAttribute("rest_timer", out this.rest_timer);

            saveDict.TryGetAttribute("king_angry_timer", out this.king_angry_timer);
            saveDict.TryGetAttribute("angry_over_timer", out this.angry_over_timer);
            saveDict.TryGetAttribute("order_2_fire_timer", out this.order_2_fire_timer);
            saveDict.TryGetAttribute("fire_timer", out this.fire_timer);
            saveDict.TryGetAttribute("fire_count", out this.fire_count);
            saveDict.TryGetAttribute("fire_over_timer", out this.fire_over_timer);
            saveDict.TryGetAttribute("fire_over_2_ready_move_timer", out this.fire_over_2_ready_move_timer);
            saveDict.TryGetAttribute("ready_move_timer", out this.ready_move_timer);

            saveDict.TryGetAttribute("tank_break_timer", out this.tank_break_timer);
            saveDict.TryGetAttribute("king_frightened_timer", out this.king_frightened_timer);
            saveDict.TryGetAttribute("king_die_timer", out this.king_die_timer);

            saveDict.TryGetAttribute("hero_die_timer", out this.hero_die_timer);

            saveDict.TryGetAttribute("isBreak", out this.isBreak);
            saveDict.TryGetAttribute("isHeroDie", out this.isHeroDie);
            if (!!this.run_tips)
            {
                bool activeSelf = this.run_tips.activeSelf;
                saveDict.TryGetAttribute("run_tips.activeSelf", out activeSelf);
                this.run_tips.SetActive(activeSelf);
            }

            TorritroStateComponentRestore soldierDict;
            // Adds are re-linked only when the saved soldiers component is obtained successfully.
            if (TorritroResult.Success == saveDict.CreateOrGetStateComponent("soldiers", out soldierDict))
            {
                Dictionary<string, string> allWeathers = null;
                soldierDict.GetAllAttributes(out allWeathers);
                // Each saved path is looked up with GameObject.Find and added to the existing
                // list, which is not cleared first. A soldier that has since been destroyed or
                // renamed makes Find return null and is skipped.
                foreach (var weather in allWeathers)
                {
                    var goblinSoldierObject = UnityEngine.GameObject.Find(weather.Value);
                    if (null == goblinSoldierObject)
                    {
                        continue;
                    }
                    var goblinSoldier = goblinSoldierObject.GetComponent<Monster>();
                    this.soldiers.Add(goblinSoldier);
                }
            }
            saveDict.TryGetAttribute("soldier_atk_timer", out this.soldier_atk_timer);
        }
    }
}
