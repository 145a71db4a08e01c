using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Drives a monster that alternates between a close attack and a mid-range skill. skill_rate is
    /// set to 5 after base.Start. Targeting works the same way as in AI_SoulFly: the nearest hero
    /// within 10 is taken first, and a random discovered hero within 5 may replace it later.
    /// Movement picks from a single 0–9 roll whose meaning depends on distance, and the block check
    /// runs on every move call.
    /// </summary>
    public class AI_Succubus : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            skill_rate = 5;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 10);
                return;
            }

            Transform tf = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 5);

            if (null != tf)
            {
                attack_target = tf;
            }
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // The one roll drives all branches. Rolls 0–1 rest. If the target is under 1 away,
                // rolls 2–4 back off and 5–9 move away on x while closing on y. If the target is
                // farther, rolls 2–4 approach Y-preferred and 5–9 use the three-way approach.
                int rand = Random.Range(0, 10);
                if (rand < 2)
                {
                    beginRest(Random.Range(0.5f, 1));
                }
                else if (dist_2_target < 1)
                {
                    if (rand < 5)
                    {
                        beginMoveAwayForTarget(Random.Range(1f, 2), Random.Range(3f, 6), Random.Range(0, 0.15f));
                    }
                    else
                    {
                        beginMoveAwayTargetXAwayYNear(Random.Range(1f, 2));
                    }
                }
                else if (rand < 5)
                {
                    beginMoveToTargetYPrefered(Random.Range(1f, 2), 5, 1f);
                }
                else
                {
                    beginMoveToTargetThreeWay(Random.Range(1f, 3), 2);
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

            // The close attack wins when diff_x_abs is under 1. The skill needs diff_x_abs
            // strictly between 1 and 6, so at exactly 1 neither fires. Both require vertical
            // alignment within 0.2.
            if (this.doAttack && diff_x_abs < 1f && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                this.doAttack = false;
                monsterAnim.attack0();
                turnToTarget();
            }
            else if (this.doSkill && diff_x_abs < 6f && diff_x_abs > 1f && diff_y_abs < 0.2f && monsterAnim.isCanSkill())
            {
                this.doSkill = false;
                monsterAnim.skill();
                turnToTarget();
            }
        }
    }
}
