/*
 * Steers a skull dragon that keeps a middle distance and bites with a charging skill. move()
 * chooses by a vertical band that widens with horizontal distance: approach, move away, or stand
 * and face. attack() starts the skill when the target is within 8 and inside that band. While the
 * "skill" state plays, it builds a charge speed and drives the move handler toward the target
 * captured at cast time.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Skull_Dragon : AI_Skull_Basic
    {
        Transform cast_charge_target;
        float charge_speed;
        protected override void Start()
        {
            base.Start();
            // Sets the skill interval to 5 and the first skill delay to 2, in the base class's
            // timer fields.
            skill_rate = 5;
            skill_timer = 2;
            monster.MaxEstimatespeed = 10;
        }
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 10);
            }
            else
            {
                //（仿法师，怪物与玩家的距离小于等于 5m的时候，爬墙龙会持续拍打玩家）
                Transform trans = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 5.0f);
                if( null != trans )
                {
                    attack_target = trans;
                }
                
            }
        }
        protected override void discoverTarget()
        {
            base.discoverTarget();
            reset_target_time = 2.5f;
        }
        protected override void move()
        {
            base.move();
            if( m_moveType == MonsterMoveType.None )
            {
                // Band test: a vertical gap of at least 0.8 + x/5 counts as off-row. With x 5, the
                // limit is 1.8. Far or off-row while wide leads to an approach; too close or
                // off-row while narrow leads to moving away.
                if (dist_2_target > 5.5f || (diff_x_abs > 3 && diff_y_abs >= 0.8f + diff_x_abs / 5 ))
                {
                    beginMoveToTargetYPrefered(Random.Range(0.5f, 1.5f),5,2);
                }
                else if (dist_2_target < 1.5 || (diff_x_abs <= 3 && diff_y_abs >= 0.8f + diff_x_abs / 5))
                {
                    beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 1.2f));
                }
                else
                {
                    beginRest(Random.Range(0.5f, 1.2f));// 需要站立，近战攻击造成玩家闪避后也不能直接追
                    if (diff_x * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }
        }
        protected override void attack()
        {
            base.attack();
            // Casting snapshots the target and zeroes charge_speed, so the charge below always
            // starts from rest.
            if (true == doSkill && dist_2_target < 8 && diff_y_abs < 0.8f + diff_x_abs / 5  && monsterAnim.isCanSkill())
            {
                doSkill = false;
                monsterAnim.skill();
                turnToTarget();
                m_moveType = MonsterMoveType.None;
                cast_charge_target = attack_target;
                charge_speed = 0;
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                // 玩家近身时，释放啃咬技能期间朝着玩家方向冲刺
                if (monsterAnim.cur_stateInfo.normalizedTime < 0.9f)
                {
                    // Speed grows 12 per second and stops being added once it reaches 12, so it
                    // can end just above 12.
                    if (charge_speed < 12)
                    {
                        charge_speed += Time.deltaTime * 12; // 比移动速度2m/s 大
                    }
                }
                else
                {
                    if (charge_speed > 0)
                    {
                        // After 90% of the skill, speed drops 100 per second and is then clamped
                        // to 0.
                        charge_speed -= Time.deltaTime * 100;
                    }
                    else
                    {
                        charge_speed = 0;
                    }
                }
                Vector2 speed = new Vector2(monster.getDir(), 0);
                if (null != cast_charge_target)
                {
                    // x is forced to the facing sign and widened to at least |y|. With facing +1
                    // and gap (-1,3), x becomes 1, then 3, giving (3,3) normalised. Without a
                    // captured target the charge goes straight along facing.
                    speed = cast_charge_target.position - transform.position;
                    speed.x = Mathf.Abs(speed.x) * monster.getDir();
                    if (Mathf.Abs(speed.x) < Mathf.Abs(speed.y))
                    {
                        if (speed.x > 0)
                        {
                            speed.x = Mathf.Abs(speed.y);
                        }
                        else
                        {
                            speed.x = -1 * Mathf.Abs(speed.y);
                        }
                    }
                }
              
                speed = speed.normalized * charge_speed;
                monster.moveHandler.offset_x = speed.x;
                monster.moveHandler.offset_y = speed.y;
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Only whether a charge target existed is saved; restore then points it at the first
            // hero.
            if( cast_charge_target) saveDict.SetAttribute("cast_charge_target", true);
            saveDict.SetAttribute("charge_speed", charge_speed);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            TorritroDataType dataType = default;
            if (saveDict.IsAttributeExists("cast_charge_target", out dataType))
            {
                cast_charge_target = ddSystem.heros[0].transform;
            }
            saveDict.TryGetAttribute("charge_speed", out charge_speed);
        }
    }
}
