/*
 * Drives a PVP version of the goblin king boss: a tank pushed by three drudgeries that chases the
 * heroes. Update first waits for the match to start and plays the BeforeBossPainting intro once,
 * which sets isStart. After that every client steers its own camera offset against the boss, while
 * only the master client runs the boss_state machine and moves the tank through moveTank. When the
 * match ends, the boss switches to HeroDie and its body collider is turned off. Axe hits are
 * handled by the owner of the hit hero, with a half-second guard per hero held in hero_time_pvp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class PVP_GoblinKing_Ai : GoblinKing_AI
    {
        PVPMode pvpmode;
        DamageInfo damageInfo;
        bool is_painting = false;
        bool is_end_entered = false;
        Dictionary<Hero, bool> hero_time_pvp;

        /// <summary>
        /// Turns every hero to direction 1 and the king toward the drudgeries. Sets the camera's
        /// horizontal follow offset to 5.8 and starts the poses shown until the intro begins.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            king_animator = king.GetComponent<Animator>();
            tank_animator = tank.GetComponent<Animator>();
            drudgery0_animator = drudgery0.GetComponent<Animator>();
            drudgery1_animator = drudgery1.GetComponent<Animator>();
            drudgery2_animator = drudgery2.GetComponent<Animator>();

            tank_animator.Play("idle");

            damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            hero_time_pvp = new Dictionary<Hero, bool>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            run_tips = Camera.main.transform.Find("ui_run").gameObject;
            foreach (var h in ddSystem.heros)
            {
                h.changeDir(1);
            }
            kingToDrudgery();
            Camera.main.GetComponent<CameraCtrl>().follow_offset.x = 5.8f;
            king_animator.Play("fire");
            tank_animator.Play("idle");
            drudgery0_animator.Play("idle");
            drudgery1_animator.Play("idle");
            drudgery2_animator.Play("idle");
        }
        /// <summary>
        /// Scripted intro of about 2.6 s (waits of 1, 0.3, 1 and 0.3 s) that turns the king between
        /// the heroes and the drudgeries. Only its last step sets isStart, start_timer 3 and
        /// tankSpeed 2, which unlock the rest of Update.
        /// </summary>
        IEnumerator BeforeBossPainting()
        {
            kingToHero();
            king_animator.CrossFade("discover", 0.1f);
            yield return new WaitForSeconds(1f);

            kingToDrudgery();
            king_animator.CrossFade("angry", 0.1f);
            yield return new WaitForSeconds(0.3f);

            drudgery0_animator.CrossFade("shocked", 0.1f);
            drudgery1_animator.CrossFade("shocked", 0.1f);
            drudgery2_animator.CrossFade("shocked", 0.1f);
            yield return new WaitForSeconds(1f);

            kingToHero();
            yield return new WaitForSeconds(0.3f);

            king_animator.CrossFade("fire", 0.1f);
            tank_animator.CrossFade("move", 0.1f);
            drudgery0_animator.CrossFade("push", 0.1f);
            drudgery1_animator.CrossFade("push", 0.1f);
            drudgery2_animator.CrossFade("push", 0.1f);
            isStart = true;
            start_timer = 3;
            tankSpeed = 2f;
            pvpmode = ddSystem.pvpMgr.pvpMode;
        }

        private void Update()
        {
            // is_painting makes the intro start only once, on the first frame the match is in
            // start mode.
            if (!is_painting)
            {
                if (ddSystem.pvpMgr.pvpMode != null && ddSystem.pvpMgr.pvpMode.IsStartMode)
                {
                    is_painting = true;
                    StartCoroutine(BeforeBossPainting());
                }
            }

            if (!isStart) return;
            if (null == pvpmode)
            {
                pvpmode = ddSystem.pvpMgr.pvpMode;
            }

            // is_end_entered makes the switch to HeroDie happen once, overriding whatever state
            // the boss was in.
            if (pvpmode.IsEndMode && !is_end_entered)
            {
                is_end_entered = true;
                boss_state = GoblinKing_state.HeroDie;
                transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = false;
            }

            var hero = ddSystem.GetLocalPlayer();
            if (hero == null)
            {
                return;
            }

            //修改相机，不让boss完全暴露，防止走到结束点的timing操作
            if (!pvpmode.IsEndMode)
            {
                
                var left = new Vector3(int.MaxValue, 0);
                var right = new Vector3(-int.MaxValue, 0);
                // The camera focus x is the local hero's x while that hero is alive. Once it dies,
                // the midpoint between the leftmost and rightmost living heroes is used.
                if (hero.IsAlive)
                {
                    var p = hero.transform.position;
                    if (p.x < left.x)
                    {
                        left.x = p.x;
                    }
                    if (p.x > right.x)
                    {
                        right.x = p.x;
                    }
                }
                else
                {
                    foreach (var i in ddSystem.heros)
                    {
                        if(i.IsAlive)
                        {
                            var p = i.transform.position;
                            if (p.x < left.x)
                            {
                                left.x = p.x;
                            }
                            if (p.x > right.x)
                            {
                                right.x = p.x;
                            }
                        }
                    }
                }
                var camFocs = (left + right) / 2;

                // Example: boss at x 20 and focus at x 5 give 15, minus 10 in Move, so
                // follow_offset.x is 5. During Move_2_Dash or Dash it would be 3.
                var offset = (Vector2)(transform.position - camFocs);
                if (boss_state == GoblinKing_state.Move)
                {
                    offset.x -= 10;
                }
                else if (boss_state == GoblinKing_state.Move_2_Dash || boss_state == GoblinKing_state.Dash)
                {
                    offset.x -= 12;
                }
                else
                {
                    offset.x -= 10;
                }
                Camera.main.GetComponent<CameraCtrl>().follow_offset = offset;
            }
            // Everything below changes the boss state and runs on the master client only; other
            // clients only update their camera.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (boss_state == GoblinKing_state.Start)
            {
                if (!run_tips.activeSelf)
                {
                    run_tips.SetActive(true);
                }
                // Speed grows by half of tank_move_speed per second until it reaches that value.
                // The check runs before adding, so the last step can go slightly past it.
                if (tankSpeed < tank_move_speed)
                {
                    tankSpeed += Time.deltaTime * tank_move_speed * 0.5f;
                }
                moveTank();
                start_timer -= Time.deltaTime;
                if (start_timer < 0)
                {
                    boss_state = GoblinKing_state.Move;
                    // Integer Random.Range excludes 10, so Move lasts 7, 8 or 9 s. The tank
                    // animation change is sent to all clients because only the master client
                    // reaches this point.
                    move_timer = Random.Range(7, 10);
                    this.photonView.RPC("OnEventPlayTankAnimatorState", RpcTarget.All, "move");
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
                    tankSpeed += Time.deltaTime * tank_move_speed * 0.5f;
                }
                moveTank();
                move_timer -= Time.deltaTime;
                if (move_timer < 0)
                {
                    // Move_2_Dash is a 0.8 s wind-up before Dash.
                    boss_state = GoblinKing_state.Move_2_Dash;
                    move_2_dash_timer = 0.8f;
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
                    dash_timer = Random.Range(5f, 7f);
                    drudgery0_animator.CrossFade("pushHeavily", 0.2f);
                    drudgery1_animator.CrossFade("pushHeavily", 0.2f);
                    drudgery2_animator.CrossFade("pushHeavily", 0.2f);
                }
            }
            else if (boss_state == GoblinKing_state.Dash)
            {
                // Dash accelerates toward tank_dash_speed at 35% of that speed per second.
                if (tankSpeed < tank_dash_speed)
                {
                    tankSpeed += Time.deltaTime * tank_dash_speed * 0.35f;
                }
                moveTank();
            }
            else if (boss_state == GoblinKing_state.Dash_2_Stop)
            {
                // Slows by tank_dash_speed per second until below tank_move_speed, then resumes
                // Move at exactly tank_move_speed. This state is entered from HeroDie_GetClose.
                tankSpeed -= Time.deltaTime * tank_dash_speed;
                if (tankSpeed < tank_move_speed)
                {
                    boss_state = GoblinKing_state.Move;
                    stop_timer = 1f;
                    tankSpeed = tank_move_speed;
                }
                else
                {
                    moveTank();
                }
            }
            else if (boss_state == GoblinKing_state.Stop)
            {
                boss_state = GoblinKing_state.Move;
            }
            else if (boss_state == GoblinKing_state.HeroDie)
            {
                // After hero_die_timer runs out, the nearest hero is measured. If it is farther
                // than 9 units, the tank rolls closer; otherwise the crew celebrates and the state
                // ends at HeroDie_Over.
                hero_die_timer -= Time.deltaTime;
                if (hero_die_timer < 0)
                {
                    float minDist = int.MaxValue;
                    foreach (var h in ddSystem.heros)
                    {
                        if (MyMath.Distance(h.transform.position, transform.position) < minDist)
                        {
                            minDist = MyMath.Distance(h.transform.position, transform.position);
                        }
                    }
                    if (minDist > 9f)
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
                    }
                }
            }
            else if (boss_state == GoblinKing_state.HeroDie_GetClose)
            {
                // Rolls at a fixed speed of 3 until some hero is within 7 units, then hands over
                // to Dash_2_Stop with the celebration animations.
                tankSpeed = 3;
                moveTank();
                float minDist = int.MaxValue;
                foreach (var h in ddSystem.heros)
                {
                    if (MyMath.Distance(h.transform.position, transform.position) < minDist)
                    {
                        minDist = MyMath.Distance(h.transform.position, transform.position);
                    }
                }
                if (minDist < 7f)
                {
                    boss_state = GoblinKing_state.Dash_2_Stop;
                    king_animator.CrossFade("excited", 0.1f);
                    drudgery0_animator.CrossFade("fire", 0.1f);
                    drudgery1_animator.CrossFade("fire", 0.1f);
                    drudgery2_animator.CrossFade("fire", 0.1f);
                    tank_animator.CrossFade("idle", 0.1f);
                }
            }
        }
        /// <summary>
        /// Only the client that owns the hit hero acts, and it broadcasts the knockback to all
        /// clients, so each hit is sent once.
        /// </summary>
        public override void axeCollideHero(Collider2D other)
        {
            var h = other.attachedRigidbody.GetComponent<Hero>();

            if (!h.IsOwner) return;

            //无敌状态下不伤害，类似重击
            if (h.GetIsCanBeAttacked()) return;

            // A hero stored with true was knocked down less than 0.5 s ago and is skipped. The
            // entry is dropped when DelayDeleteHero ends.
            if (!hero_time_pvp.ContainsKey(h))
            {
                hero_time_pvp.Add(h, false);
            }
            else
            {
                if (hero_time_pvp[h]) return;
            }
            var dir = new Vector3(-1f, 0f, 0f);
            h.photonView.RPC("RpcFellDownPVP", RpcTarget.All, dir, damageInfo.fell_dowm_dis, 25, damageInfo.fell_down_height);
            // StartCoroutine runs DelayDeleteHero up to its first yield at once, so the guard flag
            // is already true before this method returns.
            StartCoroutine(DelayDeleteHero(h));
        }
        IEnumerator DelayDeleteHero(Hero h)
        {
            hero_time_pvp[h] = true;
            yield return new WaitForSeconds(0.5f);
            hero_time_pvp.Remove(h);
        }
        /// <summary>
        /// A scale x of 1 faces the king toward the drudgeries and -1 (kingToHero) faces it toward
        /// the heroes. A missing king is ignored.
        /// </summary>
        void kingToDrudgery()
        {
            if (king == null) return;
            var sc = king.localScale;
            sc.x = 1;
            king.localScale = sc;
        }
        void kingToHero()
        {
            if (king == null) return;
            var sc = king.localScale;
            sc.x = -1;
            king.localScale = sc;
        }
        void moveTank()
        {
            // Speed is scaled up with distance to the nearest hero. Example: tankSpeed 2 with the
            // nearest hero 20 units away gives offset_x = -2 × (1 + 20/40) = -3.
            float minDist = int.MaxValue;
            foreach (var h in ddSystem.heros)
            {
                if (MyMath.Distance(h.transform.position, transform.position) < minDist)
                {
                    minDist = MyMath.Distance(h.transform.position, transform.position);
                }
            }
            monster.moveHandler.offset_x = -tankSpeed * (1 + minDist / (40));
        }

        /// <summary>
        /// Runs on every client, so all clients show the same tank animation.
        /// </summary>
        [PunRPC]
        void OnEventPlayTankAnimatorState(string state)
        {
            tank_animator.Play(state);
        }
    }
}
