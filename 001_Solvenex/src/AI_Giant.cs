/*
 * Runs a monster that walks straight at the nearest hero and strikes once in range. resetTarget
 * always takes the nearest hero, searching 10 units at first and 12 afterwards. move idles and
 * faces the target inside attack distance and otherwise walks toward it. attack fires attack0
 * whenever the target is in range and an attack is allowed.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Giant : MonsterAI
    {
        protected override void Start()
        {
            base.Start();
            this.attack_rate = 2f;
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 10f);
            }
            else
            {
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 12f);
            }
        }

        protected override void move()
        {
            base.move();
            // Inside attack distance it stops moving, turning first if the target is behind it.
            if (this.dist_2_target < monster.AttackDis)
            {
                if (this.diff_x * monster.getDir() < 0)
                {
                    this.monster.moveHandler.needTurn = true;
                }
                this.monsterAnim.idle();
            }
            else if (this.monsterAnim.move())
            {
                // It moves only when the move animation is accepted, and the offset comes from the
                // Y-preferred helper at full move speed.
                Vector3 offset = MyAI.moveToTargetYPreferred(this.attack_target, this.transform, monster.MoveSpeed, 10);
                this.monster.moveHandler.offset_x = offset.x;
                this.monster.moveHandler.offset_y = offset.y;
                if (offset.x * monster.getDir() < 0)
                {
                    this.monster.moveHandler.needTurn = true;
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            if (this.dist_2_target < monster.AttackDis && this.doAttack)
            {
                // Clearing doAttack keeps the attack from firing again on every frame.
                this.doAttack = false;
                this.monsterAnim.attack0();
            }
        }
    }
}
