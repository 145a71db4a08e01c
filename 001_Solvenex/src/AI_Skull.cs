/*
 * Steers a skull melee monster: it targets the nearest hero, wanders toward it in short randomised
 * moves and, when lined up on the same row at the right horizontal gap, attacks and then either
 * backs off or rests.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Skull : AI_Skull_Basic
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            // Search radius is 10 to acquire a target and 15 while one is held, so a target can
            // drift a little farther before it is dropped.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15);
            }
        }
        protected override void move()
        {
            base.move();
            // A new movement is chosen only after the last one ends: 1 in 10 rests, the rest
            // approach with the three-way move.
            if (m_moveType == MonsterMoveType.None)
            {
                if (Random.Range(0, 10) == 0)
                {
                    beginRest(Random.Range(0.2f, 1.5f));
                }
                else
                {
                    beginMoveToTargetThreeWay(3,2.5f);
                }
            }
            // Block handling runs after the choice every frame, so a blocked monster switches to
            // the block move whatever it was doing.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }
        protected override void attack()
        {
            base.attack();
            // Attack needs distance below AttackDis, a vertical gap under 0.2, and a horizontal
            // gap over half AttackDis; with AttackDis 2, x must exceed 1.
            if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2.0f && doAttack && monsterAnim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();
                // attack1 is chosen 70% of the time, but only within 1.1; otherwise attack0.
                // Afterwards there is a 20% chance to retreat, else a short rest.
                if (Random.Range(0, 10) < 7 && dist_2_target < 1.1f)
                {
                    monsterAnim.attack1();
                }
                else
                {
                    monsterAnim.attack0();
                }

                if (Random.Range(0, 100) < 20)
                {
                    beginMoveAwayForTarget(Random.Range(1f, 3f), Random.Range(2f, 5f), 0.12f);
                }
                else
                {
                    beginRest(Random.Range(0.2f, 1f));
                }
            }
        }

      
    }
}
