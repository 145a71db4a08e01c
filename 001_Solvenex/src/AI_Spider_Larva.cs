/*
 * Drives a small spider that re-picks the nearest hero on every target reset, with limit 8 when it
 * has no target and 18 when it already has one. It mostly walks toward the target and bites when
 * level with it. The block check runs on every move call, not only when choosing a new pattern.
 */
using static Solvenex.Monster;
using UnityEngine;

namespace Solvenex
{
    public class AI_Spider_Larva : AI_Spider
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8);
            }
            else
            {
                // Unlike monsters that keep their current target, this always reassigns to
                // whatever the nearest search returns.
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 18);
            }
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                // A roll of 0 (1 in 10) rests for 0.2–1.5. Any other roll uses the three-way
                // approach with fixed arguments 4 and 2.5.
                int roll = Random.Range(0, 10);
                if (roll == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else
                {
                    beginMoveToTargetThreeWay(4f, 2.5f);
                }
            }
            // “障碍物阻挡移动”
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();
            if (this.doAttack && this.dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                this.doAttack = false;
                monsterAnim.attack0();
                // The product is negative when the target lies on the side opposite the facing
                // direction. For example, diff_x of -2 with dir 1 gives -2, so a turn is
                // requested.
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                // Values 0–3 of 0–9 give a 40% chance to rest briefly after each bite.
                if (Random.Range(0, 10) < 4)
                {
                    beginRest(Random.Range(0.2f, 1.0f));
                }
            }
        }
    }
}
