/*
 * Controls a boar monster that charges across long gaps and turns back after overshooting its
 * target. move picks a pattern when none is active. A separate check cuts short a forward run
 * under the soul-erosion flag once the boar is far enough past the target. attack swings only
 * while the boar is standing, not running.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    public class AI_ZombieBoar : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            // Set after base.Start. The worm uses 20 for the same field.
            monster.MaxEstimatespeed = 10;
        }
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 8f);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 15f);
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            // Called when a target is first found, right after base.discoverTarget, so the boar
            // starts attack0 through the monster at once.
            monster.DoAttack("attack0"); 
        }

        protected override void move()
        {
            base.move();
            // Checked in order: a block forces block movement, then a 1-in-10 rest. Next, a target
            // that is higher or lower by more than 0.5 but within 2 in x makes the boar back off.
            // Beyond 5 in x it charges, and otherwise it walks toward the target's height.
            if (m_moveType == MonsterMoveType.None)
            {
                if(monster.moveHandler.isBlock())
                {
                    beginBlockMove(2);
                }
                else if (UnityEngine.Random.Range(0, 10) == 0)
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
                else if(diff_y_abs > 0.5f && diff_x_abs< 2 )
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 3));//跑开
                }
                else if (diff_x_abs > 5)
                {
                    beginRunToTargetAndForward(6, 4, 2, 1, 0.4f, 1);
                }
                else
                {
                    beginMoveToTargetYPrefered(2, 5);
                }
            }
            // All of these must hold: soul erosion, a forward run in progress, the target behind
            // the facing, more than 2.5 units between them in x, and the run animation playing.
            // The boar then flips and starts a charge that cannot be stopped back toward the
            // target.
            if(m_isSoulErosion && RunToTargetAndForward_isForward && m_moveType == MonsterMoveType.RunToTargetAndForward
                && diff_x * monster.getDir() < 0 && diff_x_abs > 2.5f && monsterAnim.isRun())
            {
                // 设计成让骑猪怪超过目标之后掉头，不能等追上目标之后才掉头
                m_moveType = MonsterMoveType.None;
                monster.changeDir(-monster.getDir());
                beginRunToTargetAndForwardUnStopable(4, 5, 2, 1, 0.3f, 1);
            }
        }

        protected override void attack()
        {
            base.attack();
            // Swings only when the boar is standing and within AttackDis and 0.3 in height.
            // doAttack is cleared so one trigger gives one swing.
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.3f && !monsterAnim.isRun())
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack0();
            }
        }
    }
}
