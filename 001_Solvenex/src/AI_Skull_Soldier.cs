/*
 * Drives a skull soldier that moves around its target, backs off when inside 1 unit, and attacks
 * when close and level with the target. After each attack it either rests or steps away. Instead
 * of turning immediately, it flags a turn when the target lies behind its facing.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Skull_Soldier : AI_Skull_Basic
    {
        protected override void Start()
        {
            base.Start();
        }

        //重置移动目标,一般用于重置锁定的target,变为另外的target
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10.0f);
                return;
            }
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15.0f);
        }

        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // Ten percent of the time it rests. Otherwise a target within 1 unit makes it back
                // away a random 0.5 to 2, and anything farther starts a move around the target.
                if (Random.Range(0, 10) == 0)
                {//休息下吧
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (dist_2_target < 1f)
                {
                    beginMoveAwayTargetXAwayYNear(Random.Range(0.5f, 2f));
                }
                else
                {
                    beginMoveToAround(3f, 1f, 2f);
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
            if (dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f
                && doAttack == true
                && monsterAnim.isCanAtk())
            {
                doAttack = false;
                // Rolls 0 to 6 play attack0 (70%) and 7 to 9 play attack1 (30%).
                if (Random.Range(0, 10) < 7)
                {
                    monsterAnim.attack0();
                }
                else
                {
                    monsterAnim.attack1();
                }
                //judge turning move
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                // Rests 60% of the time. Otherwise it steps away from the target with randomized
                // distances.
                if (Random.Range(0, 10) < 6)
                {//要不要休息下再走？
                    beginRest(Random.Range(0.2f, 1.0f));
                    return;
                }
                //不休息的话，可能要走开点
                beginMoveAwayForTarget(Random.Range(1f, 2f), Random.Range(1f, 3f), 0.12f);
            }
        }
    }
}
