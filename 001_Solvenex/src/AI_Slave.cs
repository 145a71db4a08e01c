/*
 * Drives a slave enemy with four attacks and a skill. Update counts down the attack2 and attack3
 * cooldowns in seconds, then UpdateAttackingMovement reads the current animator state. Inside a
 * time window of attack0, attack1, attack2 or dashAttack, it writes an offset toward a point
 * beside the target into the move handler. attack() chooses a dash attack while running; otherwise
 * it chooses among a close attack, a cooldown-gated mid-range attack2 or attack3, and the skill.
 * The dash direction is sent to other clients once per dash through _sync_dash_info_flag. The
 * cooldowns, the flag and move_dir are saved and restored.
 */
using Photon.Pun;
using UnityEngine;
using DrareRix;
using System;

namespace Solvenex
{
    public class AI_Slave : MonsterAI
    {
        /// <summary>
        /// Looked up in Start from the child path noumenon/damageObject, so that child must exist
        /// on the prefab.
        /// </summary>
        private DamageInfo d_info;

        /// <summary>
        /// Set while not dashing and cleared by the first dashing call, which limits the
        /// dash-direction RPC to one per dash.
        /// </summary>
        bool _sync_dash_info_flag = false;

        /// <summary>
        /// Counts down in Update. attack3 is allowed at zero or below and restarts at
        /// _attack3_interval (10 s).
        /// </summary>
        float _attack3_timer = 0;
        float _attack3_interval = 10;

        /// <summary>
        /// Same pattern for attack2 with a 6-second interval. Both the mid-range attack2 and
        /// AnimEvt_AttackAfterSkill restart it.
        /// </summary>
        float _attack2_timer = 0;
        float _attack2_interval = 6;

        //移动
        Vector2 move_dir = Vector2.zero;
        //移动速度
        float mvoe_speed = 3f;

        protected override void Start()
        {
            base.Start();
            // Assigned after base.Start(), so 5.0 is the value left in place for this type.
            skill_rate = 5.0f;
            d_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        }

        //重置移动目标,一般用于重置锁定的target,变为另外的target
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9.0f);
                return;
            }

            // While running to a target, the current target is kept instead of switching to a
            // random discovered hero.
            if (m_moveType != MonsterMoveType.RunToTargetYPrefered)
            {
                //优先选择cu
                Transform new_t = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 10f);
                if (null != new_t)
                {
                    attack_target = new_t;
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            // Countdowns stop once at or below zero and may overshoot slightly negative, which the
            // <= 0 checks accept.
            if (_attack3_timer > 0)
            {
                _attack3_timer -= Time.deltaTime;
            }
            if (_attack2_timer > 0)
            {
                _attack2_timer -= Time.deltaTime;
            }

            // Runs every frame after the timers, independent of the move and attack planning.
            UpdateAttackingMovement();
        }


        protected override void discoverTarget()
        {
            base.discoverTarget();
            reset_target_time = 2f;
        }

        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // The roll is reused: 0 to 1 rests (20%). Far x runs and a muzzy target gets a
                // Y-preferred approach. A target within 1.2 triggers backing away; only after
                // these do rolls 2 to 7 move three-way and 8 to 9 move away.
                int move_value = UnityEngine.Random.Range(0, 10);
                if (move_value < 2)
                {//休息下吧
                    beginRest(UnityEngine.Random.Range(1f, 1.5f));
                }
                else if (diff_x_abs > 6f)
                {//距离比较远而x轴比较远
                    beginRunToTargetYPrefered(5f, 2f, 3);
                }
                else if (isTargetMuzzy)
                {
                    beginMoveToTargetYPrefered(2f, 8, 1.5f);
                }
                else if (dist_2_target < 1.2f)
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 2f));
                }
                else if (move_value < 8)
                {
                    beginMoveToTargetThreeWay(3f, 2.5f);
                }
                else
                {
                    beginMoveAwayForTarget(2f, 7f, UnityEngine.Random.Range(-0.1f, 0.1f));
                }
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }
        //攻击
        protected override void attack()
        {
            base.attack();
            // While running, a target within 4 units triggers a dash attack, with no vertical or
            // isCanAtk check.
            if (monsterAnim.isRun())
            {//跑步新加了冲刺攻击
                if (dist_2_target < 4.0f && doAttack)
                {
                    doAttack = false;
                    turnToTarget();
                    monsterAnim.dashAttack();
                    beginRest(UnityEngine.Random.Range(0.4f, 1.5f));
                }
            }
            else
            {
                // The first matching branch wins. Example: AttackDis 1, dist 1.5, diff_y 0.1. If
                // the attack2 timer is zero, attack2 fires; if it is still counting, attack3 fires
                // when ready, since 1.5 < 2 and 0.1 < 0.5.
                if (doAttack == true && diff_y_abs < 0.2f && dist_2_target < monster.AttackDis
                    && monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    turnToTarget();
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        monsterAnim.attack0();
                    }
                    else
                    {
                        // This close-range attack2 does not restart _attack2_timer; only the
                        // mid-range branch below does.
                        monsterAnim.attack2();
                    }
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {//连续攻击概率
                        beginRest(UnityEngine.Random.Range(0.3f, 1f));
                    }
                }
                else if (doAttack == true && diff_y_abs < 0.2f
                    && dist_2_target < monster.AttackDis * 3f && dist_2_target > monster.AttackDis
                    && monsterAnim.isCanAtk() && _attack2_timer <= 0)
                {
                    doAttack = false;
                    turnToTarget();
                    monsterAnim.attack2();
                    beginRest(UnityEngine.Random.Range(0.3f, 1f));
                    _attack2_timer = _attack2_interval;
                }
                else if (doAttack == true && diff_y_abs < 0.5f
                    && dist_2_target < monster.AttackDis * 2f
                    && monsterAnim.isCanAtk() && _attack3_timer <= 0)
                {
                    doAttack = false;
                    turnToTarget();
                    monsterAnim.attack3();
                    beginRest(UnityEngine.Random.Range(0.3f, 1f));
                    _attack3_timer = _attack3_interval;
                }

                // Checked independently of the attack chain above, so the skill can start in the
                // same call as an attack.
                if (doSkill == true && diff_y_abs < 0.2f && dist_2_target < 3f && monsterAnim.isCanSkill())
                {
                    doSkill = false;
                    turnToTarget();
                    monsterAnim.skill();
                    //judge turning move
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {//连续攻击概率
                        beginRest(UnityEngine.Random.Range(0.3f, 1f));
                    }
                }
            }

            // dash_dir is recomputed every dashing call, including when the flag below is false.
            // attack_target is read here without a null check.
            if (monster.isDashFont)
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                if (_sync_dash_info_flag)
                {
                    _sync_dash_info_flag = false;
                    monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
            }
            else
            {//非冲刺状态，不用向多人其他玩家同步位置信息，但是单人也需要设置，以免下次冲刺的时候方向不对
                _sync_dash_info_flag = true;
            }
        }

        //攻击0移动
        void UpdateAttackingMovement()
        {
            // Each branch turns the state's normalized time into seconds. It aims at a point
            // offset along the facing, steers only during the early part of the window, then keeps
            // that direction until the window ends or the point is within 0.2. Example: target
            // (10,0), dir 1, self (5,0) gives aim (7.2,0), move_dir (1,0), offset_x 3.
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (attack_target != null)
                {
                    // normalizedTime times clip length gives elapsed seconds in the state.
                    float atkupdate = monsterAnim.cur_stateInfo.normalizedTime * monsterAnim.cur_stateInfo.length;
                    if (atkupdate > 1.25f && atkupdate < 2.0f)//1.25~2.0之间朝着目标移动
                    {
                        Vector3 target_p = attack_target.position;
                        //向目标左念
                        target_p.x -= monster.getDir() * 2.8f;

                        // After 1.6 s move_dir is no longer updated, so the monster keeps the
                        // heading chosen earlier in the window.
                        if (atkupdate < 1.6f)
                        {//1.25~1.6之间要计算move_dir
                            move_dir = (target_p - transform.position).normalized;
                        }

                        Vector2 dist = target_p - transform.position;
                        // Within 0.2 of the aim point the direction is zeroed, so the offset stops
                        // instead of jittering around it.
                        if (dist.magnitude < 0.2f)
                        {
                            move_dir = Vector2.zero;
                        }

                        Vector2 offset = move_dir * mvoe_speed;
                        monster.moveHandler.offset_x = offset.x * 1.0f;
                        monster.moveHandler.offset_y = offset.y * 1.0f;
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if (attack_target != null)
                {
                    float atkupdate = monsterAnim.cur_stateInfo.normalizedTime * monsterAnim.cur_stateInfo.length;
                    if (atkupdate > 0.25f && atkupdate < 0.75f)
                    {
                        Vector3 target_p = attack_target.position;
                        //向目标左念
                        target_p.x -= monster.getDir() * 2f;

                        if (atkupdate < 0.5f)
                        {//0.25~0.5之间要计算move_dir
                            move_dir = (target_p - transform.position).normalized;
                        }
                        Vector2 dist = target_p - transform.position;
                        if (dist.magnitude < 0.2f)
                        {
                            move_dir = Vector2.zero;
                        }

                        Vector2 offset = move_dir * mvoe_speed;
                        monster.moveHandler.offset_x = offset.x * 1.0f;
                        monster.moveHandler.offset_y = offset.y * 1.0f;
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                if (attack_target != null)
                {
                    float atkupdate = monsterAnim.cur_stateInfo.normalizedTime * monsterAnim.cur_stateInfo.length;
                    if (atkupdate > 0f && atkupdate < 0.82f)
                    {
                        Vector3 target_p = attack_target.position;
                        //向目标左念
                        target_p.x -= monster.getDir() * 3f;

                        if (atkupdate < 0.6f)
                        {//0~0.6之间要计算move_dir
                            move_dir = (target_p - transform.position).normalized;
                        }

                        Vector2 dist = target_p - transform.position;
                        if (dist.magnitude < 0.2f)
                        {
                            move_dir = Vector2.zero;
                        }
                        Vector2 offset = move_dir * mvoe_speed;
                        monster.moveHandler.offset_x = offset.x * 1.0f;
                        monster.moveHandler.offset_y = offset.y * 1.0f;
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                if (attack_target != null)
                {
                    float atkupdate = monsterAnim.cur_stateInfo.normalizedTime * monsterAnim.cur_stateInfo.length;
                    if (atkupdate > 0.25f && atkupdate < 0.75f)
                    {
                        Vector3 target_p = attack_target.position;
                        //向目标左念
                        target_p.x -= monster.getDir() * 3f;

                        if (atkupdate < 0.5f)
                        {//0.25~0.5之间要计算move_dir
                            move_dir = (target_p - transform.position).normalized;
                        }

                        Vector2 dist = target_p - transform.position;
                        if (dist.magnitude < 0.2f)
                        {
                            move_dir = Vector2.zero;
                        }

                        Vector2 offset = move_dir * mvoe_speed;
                        monster.moveHandler.offset_x = offset.x * 1.0f;
                        monster.moveHandler.offset_y = offset.y * 1.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Animation event that only the owning client acts on. It turns toward the target, then
        /// passes one of two parameter strings to DashFront depending on whether the horizontal gap
        /// is inside AttackDis.
        /// </summary>
        private void AnimEvt_DashFront()
        {
            if (!monster.IsOwner)
            {
                return;
            }
            turnToTarget();
            //离目标比较近的情况下看着目标移动
            if (diff_x_abs < monster.AttackDis)
            {
                monster.DashFront("15_0.5");
            }
            else
            {
                monster.DashFront("-10_0.5");
            }
        }

        /// <summary>
        /// Animation event that only the owning client acts on. It cross-fades into attack2 over
        /// 0.1, reports the attack, rests, and restarts the attack2 cooldown so the mid-range
        /// attack2 waits the full interval.
        /// </summary>
        private void AnimEvt_AttackAfterSkill()
        {
            if (!monster.IsOwner)
            {
                return;
            }
            turnToTarget();
            monsterAnim.animator.CrossFade("attack2", 0.1f);
            monster.DoAttack("attack2", false);
            beginRest(UnityEngine.Random.Range(0.3f, 1f));
            _attack2_timer = _attack2_interval;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
            saveDict.SetAttribute("_attack3_timer", _attack3_timer);
            saveDict.SetAttribute("_attack2_timer", _attack2_timer);

            // The Vector2 is stored as a Vector3 with z 0 and converted back on restore.
            saveDict.SetAttribute("move_dir", (Vector3)move_dir);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
            saveDict.TryGetAttribute("_attack3_timer", out _attack3_timer);
            saveDict.TryGetAttribute("_attack2_timer", out _attack2_timer);

            // Starts as the zero vector and is passed by ref, then narrowed back to Vector2.
            Vector3 modi_move_dir = default;
            saveDict.TryGetAttribute("move_dir", ref modi_move_dir);
            move_dir = modi_move_dir;
        }
    }
}
