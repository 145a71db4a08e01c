/*
 * Overrides the hit reaction so the boss is not interrupted while in the skill, attack1 or attack2
 * states; otherwise it cross-faces by the parity of times, even into beAttackedA and odd into
 * beAttackedB.
 */
using UnityEngine;
using Knife_and_Dagger;
using SimpleJSON;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class BossDevilSpiderAnim : MonsterAnim
    {
        public override void beAttackedA(int times)
        {
            // Refreshes cur_stateInfo so the hash check sees the current state.
            UpdateCurrentStateInfo();
            if(cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill") || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1") || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                return;
            }

            if (times % 2 == 0)
            {
                this.animator.CrossFade("beAttackedA", 0.1f);
            }
            else
            {
                this.animator.CrossFade("beAttackedB", 0.1f);
            }


        }

    }
}
