/*
 * Gives the owner a speed burst after each of their attacks, fading out over duration. PickUp
 * subscribes to attack events and attaches a trail particle effect to the owner's body. When the
 * owner attacks, Trigger plays the trail and either starts the bonus or, if one is already
 * running, resets its timer. Update lowers the bonus along a sine curve. It applies only the
 * change since the last frame to moveSpeed_factor, so other changes to that factor stay intact.
 */
using UnityEngine;
namespace Solvenex
{
    public class FightingHorn : PropTreasure, Observer
    {
        public float speed_add_percent = 0.5f;
        public float duration = 2f;
        /// <summary>
        /// Remaining seconds of the current burst; zero means no bonus is active.
        /// </summary>
        private float timer =0;
        /// <summary>
        /// Bonus currently included in moveSpeed_factor, kept so Update can apply only the
        /// difference.
        /// </summary>
        private float old_percent;
        public GameObject move_tail_effect_prefab;
        private GameObject move_tail_effect_obj;
        private ParticleSystem move_tail_effect_ps;
        protected override void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);

            move_tail_effect_obj = GameObject.Instantiate(move_tail_effect_prefab);
            move_tail_effect_obj.transform.parent = props.Owner.NoumenonTransform;
            move_tail_effect_obj.transform.localPosition = new Vector3(-0.3f, -0.3f, 0.1f);
            // Scale and rotation are copied from the prefab as local values after the trail is
            // parented to the body.
            move_tail_effect_obj.transform.localScale = move_tail_effect_prefab.transform.localScale;
            move_tail_effect_obj.transform.localRotation = move_tail_effect_prefab.transform.localRotation;
            move_tail_effect_ps = move_tail_effect_obj.GetComponentInChildren<ParticleSystem>();
            // Adds the trail's particle system to the owner's ParticlePlayEvent scale list.
            props.Owner.GetComponent<ParticlePlayEvent>().ps_sacle_list.Add(move_tail_effect_ps);
        }
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if ((null == props.Owner))
                {
                    return;
                }
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                if (attackInfo.attacker == null)
                {
                    return;
                }
                if (!attackInfo.attacker.name.Equals(props.Owner.transform.name))
                {
                    return;
                }
                Trigger();
            }
        }
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }

        void Trigger()
        {
            move_tail_effect_ps.Play();
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
            // The full bonus is added only when no burst is active. A repeat attack just resets
            // the timer, so bonuses never stack. After a reset, the next Update computes a value
            // near the full bonus and adds the difference, bringing the bonus back up.
            if (timer <= 0)
            {
                timer = duration;
                old_percent = speed_add_percent;
                props.Owner.moveSpeed_factor += speed_add_percent;
            }
            else
            {
                timer = duration;
            }
        }
        private void Update()
        {
            if(timer > 0)
            {
                timer -= Time.deltaTime;
                if(timer <= 0)
                {
                    // Clamped so that the last sine value is exactly zero and the total removed
                    // equals what was added.
                    timer = 0;
                }
                // Example with 0.5 and a 2-second duration: at timer 1, sin(π/4) is about 0.707,
                // giving about 0.354; at timer 0 the bonus is 0.
                float cur_percent = speed_add_percent * Mathf.Sin(timer / duration * Mathf.PI/2);
                props.Owner.moveSpeed_factor += cur_percent - old_percent;
                old_percent = cur_percent;
            }
        }
    }
}
