/*
 * A slippery debuff that lowers a creature's movement speed factor by 0.5 while it lasts and turns
 * on inertia for heroes. The ground-water particles play while an affected hero is on the ground.
 * A foot-bubble animation marks the start and the end.
 */
using UnityEngine;

namespace Solvenex
{
    public class DebuffSlippery : Debuff {
        #region Serialization
        public ParticleSystem on_ground_water;
        public Animator foot_bubble_animator;
        #endregion

        private bool isTriggerSlippery;
        /// <summary>
        /// Subtracted from moveSpeed_factor on trigger and added back on end, so a factor of 1 runs
        /// at 0.5 while slippery.
        /// </summary>
        private float slippery_speed_decrease = 0.5f;       //  减速倍率
        private Hero influenced_hero;
        void Awake()
        {
            debuff_type = DebuffType.Slippery;
        }

        // Use this for initialization
        protected override void Start () {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update () {
            base.Update ();

            // 滑行效果
            if (influenced_hero != null && on_ground_water != null)
            {
                // The water particles stop while the hero is airborne and start again once it is
                // grounded.
                if (influenced_hero.IsJumping)
                {
                    on_ground_water.Stop();
                }
                else
                {
                    on_ground_water.Play();
                }
            }
        }

        protected override bool init()
        {
            if (base.init() == false)
            {
                return false;
            }
            
            // The slowdown applies only when needInit is false. isTriggerSlippery records it so
            // debuffOver restores the speed exactly once.
            if (needInit == false && creature != null)
            {
                isTriggerSlippery = true;
                creature.moveSpeed_factor -= slippery_speed_decrease;
                Hero t_hero = creature.GetComponent<Hero>();
                if (t_hero != null)
                {
                    t_hero.startInertia();
                    influenced_hero = t_hero;
                }
            }

            on_ground_water.Play();
            foot_bubble_animator.Play("debuff_slippery", 0, 0);
            return true;
        }

        public override void debuffOver()
        {
            if (isTriggerSlippery && creature != null)
            {
                isTriggerSlippery = false;
                creature.moveSpeed_factor += slippery_speed_decrease;
                Hero t_hero = creature.GetComponent<Hero>();
                if (t_hero != null)
                {
                    t_hero.stopInertia();
                } 
            }
            // The hero reference is dropped even when no slowdown was applied, so Update stops
            // driving the particles.
            influenced_hero = null;
            base.debuffOver();
            foot_bubble_animator.Play("debuff_slippery_over", 0, 0);
        }
    }
}
