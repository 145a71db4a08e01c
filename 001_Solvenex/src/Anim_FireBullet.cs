/*
 * Drives a straight-flying projectile that carries a debuff on its damage object and ends in a hit
 * animation. Start prepares its two particle systems and attaches a debuff whose strength comes
 * from the damage value. Update moves the projectile only in the born, flying and fall animator
 * states, and switches to fall once it has covered fly_Dist from startPos. Hitting a target, or a
 * wall that blocks its motion, cross-fades to hit; that ends movement because Update ignores that
 * state.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_FireBullet : FlyingObj
    {

        /// <summary>
        /// Added to the damage object's width each time attackCollided runs, so repeated collisions
        /// keep widening it.
        /// </summary>
        float expload_damage_width_add = 0.3f;

        public Debuff.DebuffType debuffType;
        public ParticleSystem fly_particleSystem;
        public ParticleSystem explode_partivleSystem;
        protected override void Start()
        {
            base.Start();
            if (null != fly_particleSystem)
            {
                fly_particleSystem.gameObject.SetActive(true);
                fly_particleSystem.Clear();
                fly_particleSystem.Play();
            }

            // The explosion particles are made active and cleared but not played here.
            if (null != explode_partivleSystem)
            {
                explode_partivleSystem.gameObject.SetActive(true);
                explode_partivleSystem.Clear();
            }

            var dmg_ = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Debuff strength is damage / 5 + 1, so 20 damage gives 5. A null result leaves any
            // existing debuff_obj in place.
            Debuff.DebuffInfo deb = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, dmg_.damage / 5 + 1);
            if (deb != null)
            {
                dmg_.debuff_obj = deb;
            }


        }

        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            if (state.fullPathHash == Animator.StringToHash("Base Layer.flying") || state.fullPathHash == Animator.StringToHash("Base Layer.born") || state.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {
                if (isFollowing)
                {
                    FollowingFlying();
                }
                else
                {
                    NormalFlying();
                }

                // The not-in-fall condition starts the fall state once, instead of restarting it
                // from time 0 every frame.
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) && state.fullPathHash != Animator.StringToHash("Base Layer.fall") && !isHit)
                {
                    animator.Play("fall", 0, 0);

                }
            }
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            if (null != animator)
            {
                animator.CrossFade("hit", normaltransitfade);
                transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage_width += expload_damage_width_add;
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != animator)
            {
                // Side walls always count; a ceiling counts only while moving up and a floor only
                // while moving down. If the state is already hit or fall, no new cross-fade
                // starts.
                if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT || (collide_dir == DIR.UP && speed_vec.y > 0) || (collide_dir == DIR.DOWN && speed_vec.y < 0))
                {

                    AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
                    if (state.fullPathHash == Animator.StringToHash("Base Layer.hit") || state.fullPathHash == Animator.StringToHash("Base Layer.fall"))
                    {

                    }
                    else
                    {
                        animator.CrossFade("hit", normaltransitfade);
                    }
                }
                else
                {
                    // Any other contact, or a missing animator, clears isHit, which turns the
                    // range check in Update back on.
                    isHit = false;
                }
            }
            else
            {
                isHit = false;
            }

        }
    }


}
