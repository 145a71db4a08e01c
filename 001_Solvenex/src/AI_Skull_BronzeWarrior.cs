/*
 * Steers the Bronze warrior skull: it holds the nearest hero within 8, or within 18 once it has
 * one. It approaches or circles with one random roll per move, and when in range on the same row
 * it attacks with a weighted choice and then rests briefly.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Skull_BronzeWarrior : AI_Skull_Basic
    {
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 8);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 18);
            }
        }
        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                // rand 0 rests. When farther than 2, 1–5 approach along y and 6–9 use the
                // three-way move. Otherwise 1–3 back off, 4–7 circle and 8–9 rest.
                int rand_num = Random.Range(0, 10);
                if (rand_num == 0)
                {
                    beginRest(Random.Range(0.5f, 1.5f));
                }
                else
                {
                    if (dist_2_target > 2)
                    {
                        if (rand_num < 6)
                        {
                            beginMoveToTargetYPrefered(4, 5, 1.2f);
                        }
                        else
                        {
                            beginMoveToTargetThreeWay(6, 2.5f);
                        }
                    }
                    else
                    {
                        if (rand_num < 4)
                        {
                            beginMoveAwayForTarget(Random.Range(1f, 2f), 4, 0.2f);
                        }
                        else if (rand_num < 8)
                        {
                            beginMoveToAround(Random.Range(0.5f, 2f), 4, 3);
                        }
                        else
                        {
                            beginRest(Random.Range(0.5f, 1f));
                        }
                    }
                }
            }
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.3f && monsterAnim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();
                // Weighted pick: 0–2 attack0 (30%), 3–7 attack1 (50%), 8–9 skill (20%).
                int rand_num = Random.Range(0, 10);
                if (rand_num < 3)
                {
                    monsterAnim.attack0();
                }
                else if (rand_num < 8)
                {
                    monsterAnim.attack1();
                }
                else
                {
                    monsterAnim.skill();
                }
                beginRest(Random.Range(0.2f, 1f));
            }
        }

    }
}
