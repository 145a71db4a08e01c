/*
 * Cyclops with a mid-range main swing and a close-range skill swing. Once a target exists, it
 * re-picks a random discovered hero within 5, and discovering a target sets reset_target_time to
 * 2. move() mostly circles the target, with occasional rests or switches to the other side. It
 * reuses the dormant start and save state of AI_Cyclops_Basic unchanged.
 */
using UnityEngine;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    public class AI_Cyclops_FireStick : AI_Cyclops_Basic
    {
        protected override void resetTarget()
        {
            base.resetTarget();

            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9f);

            }
            else
            {
                // Keeps the current target when no discovered hero is within 5.
                Transform discovered_target = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 5f);
                if (discovered_target != null)
                {
                    attack_target = discovered_target;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            reset_target_time = 2;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // Idle choice from 0..9: 0 rests (10%), 1 circles to the other side (10%), and
                // anything else circles one side (80%).
                int t = Random.Range(0, 10);

                if (t == 0)
                {
                    beginRest(Random.Range(0.5f, 1.2f));
                }
                else if (t == 1)
                {
                    beginMoveAroundForTargetAnotherSide(4f, 6, 0.2f);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(3f, 3, 0.2f);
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

            // Main swing requires an x gap above 2, while the skill below requires dist < 2; the
            // two trigger zones do not overlap.
            if (doAttack
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f
                && diff_x_abs > 2f
                && monsterAnim.isCanAtk())
            {
                doAttack = false;

                monsterAnim.attack0();

                turnToTarget();

                // 40% chance to pause after the main swing; otherwise it keeps moving.
                if (Random.Range(0, 100) < 40)
                {
                    beginRest(Random.Range(0.3f, 1));
                }
            }
            else if (doSkill &&
                dist_2_target < 2f
                && diff_y_abs < 0.2f
                && monsterAnim.isCanAtk())
            {
                doSkill = false;

                monsterAnim.attack1();
                turnToTarget();
                beginRest(Random.Range(0.3f, 1));
            }
        }


    }
}
