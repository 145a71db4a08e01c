/*
 * Shields the holder against attacks from the front. PickUp attaches a shield visual to the
 * owner's noumenon and subscribes to be-attacked notifications. When the owner, matched by name,
 * is alive and hit, BeAttack reduces real_damage for frontal hits and raises the owner's
 * beAttacked_hardValue_factor while frontal hits continue. It then has ResetHardValueByArmor
 * recompute from that factor.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
namespace Solvenex
{
    public class WeirdCarapax : PropTreasure, Observer
    {

        public GameObject effect_prefab;
        Animator effect_animator;
        public float damageReduction = 0.3f;

        /// <summary>
        /// True while the ×5 hardness boost is applied. This makes repeated frontal hits multiply
        /// only once, and the first non-frontal hit divide only once.
        /// </summary>
        bool m_isReduceDamage = false;
        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();

            /*   effect   */
            GameObject effectObj = GameObject.Instantiate(effect_prefab);
            effectObj.transform.parent = props.Owner.NoumenonTransform;
            // After parenting, the effect gets a fixed local offset and the prefab's scale and
            // rotation as local values.
            effectObj.transform.localPosition = new Vector3(-0.45f, -0.3f, -0.03f);
            effectObj.transform.localScale = effect_prefab.transform.localScale;
            effectObj.transform.localRotation = effect_prefab.transform.localRotation;
            effect_animator = effectObj.GetComponentInChildren<Animator>();

            m_isReduceDamage = false;

            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {

            if (obEvent.type == ObEventType.CharacterBeAttacked)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;

                if (this.props.Owner == null)
                {
                    return;
                }

                if (attackInfo.injurer == null || attackInfo.injurer.name != this.props.Owner.transform.name)
                {
                    return;
                }

                if (this.props.Owner.IsAlive)
                {
                    BeAttack(attackInfo);
                }

            }




        }//end on notify


        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        void BeAttack(AttackInfo attackInfo)
        {
            float nor_factor = 1 - damageReduction;

            // Frontal means the attack travels against the owner's facing: LEFT against a
            // right-facing owner, or RIGHT against a left-facing one.
            if (attackInfo.attack_dir == DIR.LEFT && this.props.Owner.getDir() > 0
                ||
                attackInfo.attack_dir == DIR.RIGHT && this.props.Owner.getDir() < 0
                )
            {
                // Truncating product: with damageReduction 0.3, 45 becomes (int)31.5 = 31. The
                // result is written back into the shared AttackInfo.
                attackInfo.real_damage = (int)(attackInfo.real_damage * nor_factor);

                if (m_isReduceDamage == false)
                {
                    this.props.Owner.beAttacked_hardValue_factor *= 5;
                    m_isReduceDamage = true;
                }

                if (this.props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
                }

                // Restarts the shield animation from the start on layer 0 for each frontal hit.
                effect_animator.Play("shield", 0, 0);
            }
            else
            {
                if (m_isReduceDamage)
                {
                    m_isReduceDamage = false;
                    this.props.Owner.beAttacked_hardValue_factor /= 5;
                }
            }





            // Runs after either branch, so the owner's hardness reflects the factor just changed.
            this.props.Owner.ResetHardValueByArmor();
        }


    }//end class
}
