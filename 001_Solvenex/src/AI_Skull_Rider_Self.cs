/*
 * Drives the separated skull rider. It retargets to the nearest hero, picks one of three weighted
 * moves whenever no move is active, and when close and nearly level with the target plays one of
 * two attacks at random before resting.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Skull_Rider_Self : AI_Skull_Basic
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
            // With a target already set, it re-picks the nearest hero within a wider 18-unit
            // radius instead of keeping the current one.
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 18.0f);
        }


        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // A roll of 0 rests (10%), 1 to 4 moves three-way (40%), and 5 to 9 moves with Y
                // preferred (50%).
                int move_value = Random.Range(0, 10);
                if (move_value == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else if (move_value < 5)
                {
                    beginMoveToTargetThreeWay(3f, 2.5f);
                }
                else
                {
                    beginMoveToTargetYPrefered(3f, 5, 1.2f);
                }
            }

            // Checked on every call, even right after a move was chosen above, so a block replaces
            // that move.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }
        //攻击
        protected override void attack()
        {
            base.attack();

            if (doAttack == true)
            {
                if (dist_2_target < monster.AttackDis
                    && diff_y_abs < 0.2f
                    && monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    turnToTarget();
                    // Rolls 0 to 4 play attack0 and 5 to 9 play attack1, an even split.
                    if (Random.Range(0, 10) < 5)
                    {
                        monsterAnim.attack0();
                    }
                    else
                    {
                        monsterAnim.attack1();
                    }
                    beginRest(Random.Range(0.2f, 1.0f));
                }
            }
        }

    }
}
