using UnityEngine;

namespace Solvenex
{
    public class HeroAttackStateMachine : StateMachineBehaviour
    {


        // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            HeroBase hero = animator.GetComponent<HeroBase>();
            // Animators without a HeroBase are skipped.
            if (hero != null)
            {
                // The factor multiplies rather than sets, so other speed changes active at the
                // same time are kept.
                hero.multiplyAnimSpeedFactor(1.3f);
                Debug.Log("OnStateEnter" + hero.AnimatorSpeed.ToString());
            }
        }

        // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            HeroBase hero = animator.GetComponent<HeroBase>();
            if (hero != null)
            {
                // 0.7692308 is 1/1.3, so entering then exiting multiplies the speed by about 1.0
                // and undoes the boost. Changing either factor alone leaves the speed drifting
                // each attack.
                hero.multiplyAnimSpeedFactor(0.7692308f);
                Debug.Log("OnStateExit" + hero.AnimatorSpeed.ToString());
            }
        }
    }
}
