/*
 * Runs a goblin that approaches heroes and, while m_isSoulErosion is set, sprints in from afar and
 * ends the run with a dash attack. move chooses a new pattern only when none is running. attack
 * either dash-attacks out of a run or uses a basic attack followed by a retreat or a rest.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    public class AI_Goblin : MonsterAI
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
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 7f);
            }
            else
            {
                // Once engaged, it re-picks the nearest hero within a much wider 20 units.
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 20f);
            }
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterAI.MonsterMoveType.None)
            {
                // One roll in ten gives a rest. Otherwise it sprints when soul erosion is on and
                // the target is over 5 units away horizontally, and in every other case it uses
                // the three-way approach.
                if (UnityEngine.Random.Range(0, 10) == 0)
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
                }
                else if (this.m_isSoulErosion && this.diff_x_abs > 5)
                {
                    beginRunToTargetYPrefered(3f, 3f, 5);
                }
                else
                {
                    beginMoveToTargetThreeWay(3f, 2.0f);
                }
            }
            else if (m_moveType == MonsterAI.MonsterMoveType.RunToTargetYPrefered)
            {
                // A run that is in the beKnockedDown state, within 4 units horizontally, switches
                // to a one-second Y-preferred walk.
                if (!monsterAnim.isNotInState("beKnockedDown") && this.diff_x_abs < 4)
                {
                    beginMoveToTargetYPrefered(1f, 5, 1.2f);
                }
            }
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        protected override void attack()
        {
            base.attack();
            if (m_isSoulErosion && monsterAnim.isRun())
            {
                // This dash attack neither checks nor clears doAttack.
                if (dist_2_target < 2.5f && monsterAnim.isCanAtk())
                {
                    monsterAnim.dashAttack();
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
                }
            }
            else if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2 && doAttack && monsterAnim.isCanAtk())
            {
                // Reaching here also required a horizontal gap above half the attack distance, so
                // a target right beside the goblin is not hit by attack0.
                this.doAttack = false;
                this.turnToTarget();
                monsterAnim.attack0();
                // Forty percent of basic attacks are followed by beginMoveAwayForTarget with an
                // int second argument from 3 to 5, and the rest by a short pause.
                if (UnityEngine.Random.Range(0, 100) < 40)
                {
                    beginMoveAwayForTarget(UnityEngine.Random.Range(0.5f, 3f), UnityEngine.Random.Range(3, 6), 0.15f);
                }
                else
                {
                    beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
                }
            }
        }
    }
}
