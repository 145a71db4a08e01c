/*
 * Runs a second sword soldier that moves like the basic one but splits its melee choice three
 * ways, adding attack2. After any swing it backs off on a 20% roll and otherwise rests.
 */
using UnityEngine;

namespace Solvenex;

/*
Game Design

    巡逻：在不同的点移动， 极为散漫状态或警觉状态
    攻击：靠近，外加打断玩家的技能

状态：
    散漫状态 -> 巡逻， 没东西
    警觉状态 -> 巡逻， 跟随

    攻击距离 1.5
    敏锐度：
        1. 跟踪锁定的敌人


*/


public class AI_ForgottenSoldier_Sword_Lv2 : AI_ForgottenSoldier_Basic
{

    protected override void resetTarget()
    {
        base.resetTarget();
        if (null == attack_target)
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 10f);
        }
        else
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15f);
        }
    }


    protected override void move()
    {
        base.move();

        if (m_moveType == MonsterMoveType.None)
        {
            if (Random.Range(0, 10) == 0)
            {
                beginRest(Random.Range(0.2f, 1.5f));
            }
            else
            {
                beginMoveToTargetThreeWay(3f, 2.5f);
            }
        }
        if (this.monster.moveHandler.isBlock())
        {
            beginBlockMove(2f);
        }
    }

    protected override void attack()
    {
        base.attack();

        // With AttackDis 2, the hero must be under 2 away, less than 0.2 apart vertically, and
        // more than 1 away in x.
        if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2f)
        {
            if (doAttack)
            {
                if (monsterAnim.isCanAtk())
                {
                    doAttack = false;
                    turnToTarget();

                    // One roll of 0–9 decides. Rolls 0–3 give attack1 only when dist is below 0.85
                    // × AttackDis. When farther, those rolls fall through to the next test and
                    // give attack2, as does roll 4. Rolls 5–9 give attack0. This makes attack2 10%
                    // close in and 50% farther out.
                    int randomInt = Random.Range(0, 10);
                    if (randomInt < 4 && dist_2_target < monster.AttackDis * 0.85f)
                    {
                        monsterAnim.attack1();
                    }
                    else if (randomInt < 5)
                    {
                        monsterAnim.attack2(); // 三连击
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
                        beginRest(Random.Range(0.2f, 1.0f));
                    }
                }
            }
        }
    }
}
