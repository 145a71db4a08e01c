/*
 * Runs a burrowing worm monster through a four-step attack cycle. The cycle is wind up, emerge
 * near the target, hold, then either charge again or return to moving. The animation is played
 * locally and sent to every client by RPC. While the attack1 clip plays, Update clips the head's
 * sprites against a screen-height marker through a material float. It also runs a watchdog for the
 * owning client that forces the worm back to moving if the cycle stalls. The death effect fires
 * once, and all the cycle fields go into the save state.
 */
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class AI_Worm : MonsterAI
    {
        public Transform head;
        public Transform hide_sign;
        /// <summary>
        /// Ordered as the cycle runs: Move → BeforeAtk (charging) → Atk (emerging) → AfterAtk
        /// (holding) → back to BeforeAtk or Move.
        /// </summary>
        private enum WormState
        {
            Move,
            BeforeAtk,
            Atk,
            AfterAtk
        }
        /// <summary>
        /// Latches the first frame on which IsAlive is false, so BornWormBreak spawns its effect
        /// only once.
        /// </summary>
        bool isDied;
        protected override void Start()
        {
            base.Start();
            attack_rate = 5;
            monster.MaxEstimatespeed = 20;
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            // Losing the target also drops any attack in progress back to Move. With a target, the
            // search radius grows from 8 to 20.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 8);
                m_state = WormState.Move;
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 20);
            }
        }
        float check_move_state_timer;
        protected override void Update()
        {
            // Turned off every frame before base.Update runs, so position sync on the monster
            // never uses lerp for the worm.
            monster.IsSyncPosUsingLerp = false;

            if (!isDied && !monster.IsAlive)
            {
                isDied = true;
                BornWormBreak();
            }


            base.Update();
            AnimatorStateInfo state = monsterAnim.cur_stateInfo;
            if (state.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                // hide_sign's viewport y (0 at the bottom of the screen, 1 at the top) is written
                // to every sprite under head, so the head is clipped at that height while it
                // emerges. The facing is forced to the direction fixed when the attack started.
                float oy = Camera.main.WorldToViewportPoint(hide_sign.position).y;
                setClipY(head, oy);
                monster.changeDir(atk_dir);//以免动画导致方向不对
            }
            // Only the owning client runs the watchdog, and only outside Move. move() resets the
            // timer only in the Move state, so 20 seconds spent anywhere else in the cycle
            // triggers it.
            if (photonView.isActived && photonView.IsMine && monster.IsAlive && m_state != WormState.Move)
            {
                // 防卡机制
                check_move_state_timer += Time.deltaTime;
                if (check_move_state_timer > 20)
                {
                    // If the worm is sitting in idle, it is sent back to Move and replays idle. If
                    // the animator is frozen at speed 0, it replays born instead. Both paths reset
                    // the animation speed factor and push the next attack back by 1–2 seconds.
                    if (!monsterAnim.isNotInState("idle"))
                    {
                        m_state = WormState.Move;//回到移动中
                        doAttack = false;
                        attack_timer = UnityEngine.Random.Range(1.0f, 2);
                        monster.changeAnimSpeedFactor(1);
                        monsterAnim.animator.Play("idle", 0, 0);
                    }
                    else if (monsterAnim.animator.speed == 0)
                    {
                        // 防止卡在动画最后一帧的状态
                        m_state = WormState.Move;//回到移动中
                        doAttack = false;
                        attack_timer = UnityEngine.Random.Range(1.0f, 2);
                        monster.changeAnimSpeedFactor(1);
                        monsterAnim.animator.Play("born", 0, 0);
                    }
                }
            }


        }
        /// <summary>
        /// Walks the whole hierarchy under t and sets _Down_y on each SpriteRenderer's material.
        /// Accessing .material gives each renderer its own material, so the value does not leak to
        /// other objects sharing it.
        /// </summary>
        private void setClipY(Transform t, float y)
        {
            SpriteRenderer r = t.GetComponent<SpriteRenderer>();
            if (r != null)
            {
                r.material.SetFloat("_Down_y", y);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                setClipY(child, y);
            }
        }
        /// <summary>
        /// Counts down only while the move animation plays. Every 0.2–0.5 s it spawns 1 or 2 small
        /// stones at the worm's position.
        /// </summary>
        float spawnSmallStone_timer;
        protected override void move()
        {
            base.move();
            if (m_state == WormState.Move)
            {
                check_move_state_timer = 0;
                if (m_moveType == MonsterMoveType.None)
                {
                    // Beyond 4 units it heads to a spot around the target, allowing up to 3 of y
                    // offset. Nearer than that, it backs off 4–6 units.
                    if (dist_2_target > 4)
                    {
                        beginMoveToAround(1, UnityEngine.Random.Range(2f, 4f), 3);//跑向目标附近（允许有y偏差）
                    }
                    else
                    {
                        beginMoveAwayForTarget(1, UnityEngine.Random.Range(4f, 6f), 0.15f);
                    }
                }
                if (!monsterAnim.isNotInState("move"))
                {
                    spawnSmallStone_timer -= Time.deltaTime;
                    if (spawnSmallStone_timer < 0)
                    {
                        spawnSmallStone_timer = UnityEngine.Random.Range(0.2f, 0.5f);
                        monster.BornSmallStone(transform.localPosition, UnityEngine.Random.Range(1, 3),
                            UnityEngine.Random.Range(1.0f, 2.5f));
                    }
                }
            }
        }

        /// <summary>
        /// Facing captured when the worm emerges, so the attack1 clip cannot turn it around in
        /// Update.
        /// </summary>
        int atk_dir;
        WormState m_state = WormState.Move;
        float m_state_timer;
        /// <summary>
        /// The attack logic is a timed state machine. Each animation change is played locally and
        /// also sent to all clients, including this one, with the same normalized start time.
        /// </summary>
        protected override void attack()
        {
            base.attack();
            if (m_state == WormState.Move)
            {
                // Starts a charge within 5 units, clears any running move pattern, and gives a 1.5
                // s wind-up.
                if (doAttack && dist_2_target < 5)
                {
                    doAttack = false;
                    m_state = WormState.BeforeAtk;
                    m_state_timer = 1.5f;// 蓄力时间
                    
                    m_moveType = MonsterMoveType.None;

                    monsterAnim.animator.Play("attack0", 0, 0);
                    photonView.RPC("OnEventPlayAnimatorState", RpcTarget.All, "attack0", 0f);

                    monster.DoAttack("attack0");
                }
            }
            else if(m_state == WormState.BeforeAtk)
            {
                AnimatorStateInfo state = monsterAnim.cur_stateInfo;
                // When attack0 passes 70%, the animation is frozen (speed factor 0) at 75%, so the
                // charge pose holds until the timer runs out. The AnimatorSpeed check stops this
                // from repeating every frame.
                if (state.fullPathHash == Animator.StringToHash("Base Layer.attack0") && state.normalizedTime > 0.7f
                    && monster.AnimatorSpeed!= 0)
                { 
                    monster.changeAnimSpeedFactor(0);
                    monsterAnim.animator.Play("attack0", 0, 0.75f);
                    photonView.RPC("OnEventPlayAnimatorState", RpcTarget.All, "attack0", 0.75f);
                }
                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0)
                {
                    m_state = WormState.Atk;
                    monster.changeAnimSpeedFactor(1);
                    monsterAnim.animator.Play("attack1", 0, 0);// 顶出去
                    photonView.RPC("OnEventPlayAnimatorState", RpcTarget.All, "attack1", 0f);


                    Vector3 v = Vector3.zero;
                    // Emerges 1–2 units from the target: on one side 80% of the time and on the
                    // other side otherwise. Only x and y are changed, so z stays as it was.
                    if (UnityEngine.Random.Range(0,100)<80)
                    {
                        v = MyAI.getAroundForTargetOneSide(attack_target, transform, UnityEngine.Random.Range(1f, 2), 0.05f);
                    }
                    else
                    {
                        v = MyAI.getAroundForTargetAnotherSide(attack_target, transform, UnityEngine.Random.Range(1f, 2), 0.05f);
                    }
                    Vector3 localP = transform.localPosition;
                    localP.x = v.x;
                    localP.y = v.y;
                    transform.localPosition = localP;
                    
                    turnToTarget();
                    // turnToTarget can leave a turn pending instead of flipping at once. When it
                    // does, the stored direction is flipped ahead of time so it matches the side
                    // the worm will face.
                    atk_dir = monster.getDir();
                    if(monster.moveHandler.needTurn)
                    {
                        atk_dir *= -1;
                    }
                    monster.BornSmallStone(transform.localPosition, 7,3);
                }
            }
            else if (m_state == WormState.Atk)
            {
                AnimatorStateInfo state = monsterAnim.cur_stateInfo;

                // Freezes attack1 at 75% once it passes that point, holding the emerged pose for 1
                // s in AfterAtk.
                if (state.fullPathHash == Animator.StringToHash("Base Layer.attack1") && state.normalizedTime > 0.75f
                    && monster.AnimatorSpeed != 0)//留给对方的应该足够躺一会了
                { 
                    m_state_timer = 1;
                    m_state = WormState.AfterAtk;
                    monster.changeAnimSpeedFactor(0);
                    monsterAnim.animator.Play("attack1", 0, 0.75f);
                    photonView.RPC("OnEventPlayAnimatorState", RpcTarget.All, "attack1", 0.75f);
                }
            }
            else if (m_state == WormState.AfterAtk)
            {
                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0)
                {
                    // After the hold, the worm moves to the other side of the target at 1–2 units.
                    // Then there is a 30% chance it replays born, ends the cycle and waits 1–2 s
                    // before attacking again. Otherwise it charges again with a shorter 0.3–0.8 s
                    // wind-up.
                    Vector3 v = MyAI.getAroundForTargetAnotherSide(attack_target, transform, UnityEngine.Random.Range(1f, 2f), 0.12f);
                    Vector3 localP = transform.localPosition;
                    localP.x = v.x;
                    localP.y = v.y;
                    transform.localPosition = localP;
                    turnToTarget();

                    if(UnityEngine.Random.Range(0,10)<3)
                    {
                        monster.changeAnimSpeedFactor(1);
                        monsterAnim.animator.Play("born");
                        photonView.RPC("OnEventPlayAnimatorState", RpcTarget.All, "born", 0f);
                        attack_timer = UnityEngine.Random.Range(1f, 2f);
                        doAttack = false;
                        m_state = WormState.Move;
                    }
                    else
                    {
                        m_state_timer = UnityEngine.Random.Range(0.3f, 0.8f);
                        m_state = WormState.BeforeAtk;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Places the worm_break effect 1.5 units ahead of the worm in its facing direction. It
        /// does nothing while the monster is alive or when no effect is returned.
        /// </summary>
        void BornWormBreak()
        {
            if (monster != null && !monster.IsAlive)
            {
                var effect = ddSystem.effectsMgr.getEffectByName("worm_break");
                if (effect != null)
                {
                    Vector3 pos = transform.position;
                    pos.x += monster.getDir() * 1.5f;
                    effect.transform.position = pos;
                }
            }
        }


        #region
        /// <summary>
        /// Puts the worm back in Move without touching the animation or timers.
        /// </summary>
        private void MsgAnimalRecover()
        {
            m_state = WormState.Move;
        }
        /// <summary>
        /// Invoked by the RPC calls in attack with RpcTarget.All, so it also runs on the sender.
        /// The local Play just before it is then repeated with the same arguments.
        /// </summary>
        [PunRPC]
        protected void OnEventPlayAnimatorState(string state, float normalized)
        {
            monsterAnim.animator.Play(state, 0, normalized);
        }
        #endregion

        #region save system

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isDied", isDied);
            saveDict.SetAttribute("check_move_state_timer", check_move_state_timer);
            saveDict.SetAttribute("spawnSmallStone_timer", spawnSmallStone_timer);
            saveDict.SetAttribute("atk_dir", atk_dir);
            // The enum is stored as an int and cast back in RestoreState. A saved value therefore
            // depends on the order of the WormState members.
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isDied", out isDied);
            saveDict.TryGetAttribute("check_move_state_timer", out check_move_state_timer);
            saveDict.TryGetAttribute("spawnSmallStone_timer", out spawnSmallStone_timer);
            saveDict.TryGetAttribute("atk_dir", out atk_dir);
            int m_state_temp;
            saveDict.TryGetAttribute("m_state", out m_state_temp);
            m_state = (WormState)m_state_temp;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
        }

        #endregion
    }
}
