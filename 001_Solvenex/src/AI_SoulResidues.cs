/*
 * Drives a monster that targets the nearest hero within 7, may later switch to a random discovered
 * hero within 5, and starts attack0 whenever an attack is allowed and the target is under 5 away.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_SoulResidues : MonsterAI
    {
        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 7);
                return;
            }

            Transform tf = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 5);

            if (tf != null)
            {
                attack_target = tf;
            }
        }

        protected override void attack()
        {
            base.attack();
            if (this.doAttack && dist_2_target < 5)
            {
                this.doAttack = false;
                monsterAnim.attack0();
            }
            // Every attack call made while the attack0 state is current resets attack_timer to
            // zero, so the timer cannot advance until that animation leaves attack0.
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                attack_timer = 0;
            }
        }
    }
}
