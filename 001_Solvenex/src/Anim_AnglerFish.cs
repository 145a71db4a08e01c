/*
 * Drives a flying projectile that travels until it has covered fly_Dist from its launch point and
 * then drops. Each frame it picks its behaviour from the current state of animator layer 0, which
 * is flying, hit or fall. SetFlyDir records the launch point and scales the speed, and Update
 * moves the projectile with the inherited NormalFlying or FollowingFlying routines until arrowFall
 * starts the fall clip. A wall contact in collideWall either counts as a hit, playing the hit clip
 * and placing the damage object's attack effect at the wall, or clears isHit so flight goes on.
 */
using UnityEngine;
using ND;

namespace Solvenex
{
    public class Anim_AnglerFish : FlyingObjWithDebuff
    {
        /// <summary>
        /// When true, the fall clip eases the body down to fallGround_height over its first
        /// fallGround_time seconds and movement stops after that; when false, the projectile keeps
        /// flying for the whole fall state.
        /// </summary>
        public bool isFallGround;
        public float fallGround_height;
        public float fallGround_time = 0.17f;
        /// <summary>
        /// Set only by ExtraObjGenerator, and only when the generator passed in is not null.
        /// </summary>
        [System.NonSerialized]
        public Transform m_generator;
        protected override void Start()
        {
            base.Start();
            animator.Play("Base Layer.flying");
            // Assigned after base.Start, so it replaces any inherited value; SetFlyDir reads
            // fly_Dist to work out its speed factor.
            fly_Dist = 6f;
        }

        protected override void Update()
        {
            base.Update();
            // Every branch below keys off layer 0's current state; in the hit state nothing here
            // moves the projectile.
            AnimatorStateInfo state_info = animator.GetCurrentAnimatorStateInfo(0);
            if (state_info.fullPathHash == Animator.StringToHash("Base Layer.flying"))
            {
                if (isFollowing)
                {
                    FollowingFlying();
                }
                else
                {
                    NormalFlying();
                }
                // Checked only while flying, and skipped during a transition or after a counted
                // hit, so the fall clip is started only from a settled flying state.
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) && !isHit)
                {
                    arrowFall();
                }
            }
            else if (state_info.fullPathHash == Animator.StringToHash("Base Layer.hit"))
            {

            }
            else if (state_info.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {
                if (isFallGround)
                {
                    // normalizedTime * length is the number of seconds spent in the fall clip.
                    // Each frame closes the fraction deltaTime / fallGround_time of the remaining
                    // gap: with y 1, a target of 0, deltaTime 0.017 and a time of 0.17, y moves to
                    // 0.9.
                    if (state_info.normalizedTime * state_info.length < fallGround_time)
                    {
                        Vector3 temp = noumenon.localPosition;
                        temp.y -= (temp.y - fallGround_height) * (Time.deltaTime / fallGround_time);
                        noumenon.localPosition = temp;
                        if (isFollowing)
                        {
                            FollowingFlying();
                        }
                        else
                        {
                            NormalFlying();
                        }
                    }
                }
                else
                {
                    if (isFollowing)
                    {
                        FollowingFlying();
                    }
                    else
                    {
                        NormalFlying();
                    }
                }
            }
        }

        public override void ExtraObjGenerator(Transform generator)
        {
            base.ExtraObjGenerator(generator);
            // The base call has already run, so a null generator is only logged and m_generator
            // keeps its old value.
            if (generator == null)
            {
                Debug.Log("AnglerFish generator is null");
                return;
            }
            m_generator = generator;
        }

        public override void SetFlyDir(float angle)
        {
            base.SetFlyDir(angle);
            startPos = transform.localPosition;
            // The factor grows with fly_Dist: 6 gives (6-5)/5+1 = 1.2 and 5 gives 1. It uses
            // fly_Dist as it stands at the moment of the call.
            speed *= ((fly_Dist - 5) / 5 + 1);
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            if (null != animator)
            {
                animator.CrossFade("hit", 0.1f);
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            // animator and ddSystem are looked up here when not yet set, so a wall contact that
            // arrives before they are assigned still works; ddSystem is taken from the object
            // named "system".
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            base.collideWall(collide_dir);
            AnimatorStateInfo state_info = animator.GetCurrentAnimatorStateInfo(0);
            // Past the middle of the fall clip, walls are ignored and isHit is left as it is.
            if (state_info.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {
                if (state_info.normalizedTime > 0.5f)
                {
                    return;
                }
            }
            if (null != animator)
            {
                {
                    // A side wall always counts as a hit; a top or bottom wall counts only when
                    // speed_vec.y is heading into it.
                    if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT
                        || (collide_dir == DIR.UP && speed_vec.y > 0) || (collide_dir == DIR.DOWN && speed_vec.y < 0))
                    {
                        animator.CrossFade("hit", 0.1f);
                        // This local noumenon is found by name and hides the inherited field; its
                        // height is used for the effect's children.
                        Transform noumenon = transform.Find("noumenon");
                        DamageInfo damageObject = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                        GameObject effect_obj = ddSystem.effectsMgr.getEffectByName(damageObject.attack_effect);
                        if (effect_obj != null)
                        {
                            // The effect sits 0.5 to the side of the root, toward the wall, at the
                            // root's height with z 0. It faces m_ent's direction, and each of its
                            // children is lifted to the body's height.
                            Vector3 effect_pos = Vector3.zero;
                            effect_pos.x = transform.position.x;
                            if (collide_dir == DIR.LEFT)
                            {
                                effect_pos.x -= 0.5f;
                            }
                            else if (collide_dir == DIR.RIGHT)
                            {
                                effect_pos.x += 0.5f;
                            }
                            effect_pos.y = transform.position.y;
                            effect_obj.transform.position = effect_pos;
                            effect_obj.GetComponent<Entity>().changeDir(m_ent.getDir());
                            Vector3 effect_p = effect_pos;
                            effect_p.y = noumenon.position.y;
                            for (int i = 0; i < effect_obj.transform.childCount; ++i)
                            {
                                Transform temp = effect_obj.transform.GetChild(i);
                                temp.position = effect_p;
                            }
                        }
                        // A counted hit returns here, before isHit can be cleared.
                        return;
                    }
                }
            }
            // A contact that does not count clears isHit, which lets the distance check in Update
            // call arrowFall again.
            isHit = false;
        }

        protected virtual void arrowFall()
        {
            // Restarts the fall clip on layer 0 from its beginning.
            animator.Play("fall", 0, 0);
        }
    }
}
