/*
 * Controls a wolf monster that keeps hunting the hero with the smallest vertical gap. It walks
 * toward that hero, stops to face it when close, and attacks with a lunge. The lunge is a forward
 * burst driven by the attack animation's progress.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Wolf: MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            // Set after base.Start so it replaces whatever attack rate MonsterAI starts with.
            attack_rate = 1.5f;
            
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            // Without a target it looks within 12. Once it has one, it searches again within 14 on
            // every reset, so it can switch to any hero that is more level with it.
            if (null == attack_target)
            {
                attack_target = MyAI.getLeastYDiffTransform(hero_layer.transform, transform, 12);
            }
            else
            {
                attack_target = MyAI.getLeastYDiffTransform(hero_layer.transform, transform, 14);
            }
        }

        protected override void move()
        {
            base.move();
            // Close means under 60% of AttackDis and within 0.4 in height. If the target is then
            // behind (diff_x has the opposite sign to the facing), a turn is requested and the
            // wolf idles rather than moving.
            if (dist_2_target < monster.AttackDis * 0.6f && diff_y_abs < 0.4f)
            {
                if (diff_x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                monsterAnim.idle();
            }
            else if (monsterAnim.move())
            {
                // Only applied when monsterAnim.move() returns true. The offset is aimed at the
                // target, and a turn is requested if its x points against the current facing.
                Vector3 v = MyAI.moveToTargetYPreferred(attack_target, transform, monster.MoveSpeed,10);
                monster.moveHandler.offset_x = v.x;
                monster.moveHandler.offset_y = v.y;
                if (v.x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            if (dist_2_target < monster.AttackDis && doAttack)
            {
                doAttack = false;
                monsterAnim.attack0();
            }
            if (monsterAnim.isAttacking())
            {
                AnimatorStateInfo state = monsterAnim.animator.GetCurrentAnimatorStateInfo(0);
                // The lunge covers only 30%–60% of the attack clip, remapped to t from 0 to 1. For
                // example, normalizedTime 0.45 gives t = 0.5. That value is passed to the dash
                // curve with strength 15, and only the x offset is used.
                if (state.normalizedTime > 0.3f && state.normalizedTime < 0.6f)
                {
                    float t = (state.normalizedTime - 0.3f) / 0.3f;
                    Vector3 v = MyAI.dashX_cos_0_0x5pi(monster.getDir(), 15f, t);
                    monster.moveHandler.offset_x = v.x;
                    if (v.x * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }
        }
    }
}
