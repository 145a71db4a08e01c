/*
 * Flies an arrow for up to fly_Dist, then lets it fall, optionally dropping its noumenon child to
 * fallGround_height, and removes it after a fixed lifetime. Start spawns a one-shot effect as a
 * child in front of the arrow. Update moves the arrow during flying and fall, calls the
 * overridable arrowFall at the end of its range, and counts duration down to DestorySelf.
 * SetFlyDir scales speed with the range.
 */
using UnityEngine;
using DrareRix;
namespace Solvenex
{
    public class Anim_GodArrow : FlyingObj
    {
        public float fallGround_time = 0.17f;
        /// <summary>
        /// Lifetime in seconds, counted down in Update whatever the animator state.
        /// </summary>
        float duration = 5;
        public bool isFallGround;

        public float fallGround_height;

        [SerializeField]
        GameObject effect_prefab;
        protected override void Start()
        {
            base.Start();
            GameObject o = Instantiate(effect_prefab);
            o.transform.parent = transform;
            // The effect is placed 1.8 units ahead along the facing direction and 1.75 up;
            // changeDir(1) then fixes the effect's own facing.
            o.transform.position = transform.position + new Vector3(transform.GetComponent<Entity>().getDir() * 1.8f, 1.75f, 0);
            o.GetComponent<Entity>().changeDir(1);
            o.GetComponent<Animator>().Play("Skill_wideImpact_EE_god", 0, 0);
            // Update(0) applies the first frame of the played state right away instead of on the
            // next animator tick.
            o.GetComponent<Animator>().Update(0);
        }
        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

            if (state.fullPathHash == Animator.StringToHash("Base Layer.flying"))
            {
                if (isFollowing)
                {
                    FollowingFlying();
                }
                else
                {
                    NormalFlying();
                }


                // arrowFall has no body in this class and is called every frame while these
                // conditions hold, so an override that changes state should expect repeated calls.
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) && !isHit)
                {
                    arrowFall();
                }
            }
            else if (state.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {
                if (isFallGround)
                {
                    // The arrow moves only during the first fallGround_time seconds of fall. Each
                    // frame closes deltaTime / fallGround_time of the gap to fallGround_height:
                    // 0.017 / 0.17 closes 10%, so with a target of 0, 2 becomes 1.8 and then 1.62.
                    if (state.normalizedTime * state.length < fallGround_time)
                    {
                        Vector3 newpos = noumenon.localPosition;
                        newpos.y = newpos.y - (newpos.y - fallGround_height) * (Time.deltaTime / fallGround_time);
                        noumenon.localPosition = newpos;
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
            // The check comes before the decrement, so destruction happens on the first frame
            // after duration goes negative.
            if (duration < 0)
            {
                GetComponent<Entity>().DestorySelf();
            }
            else
            {
                duration -= Time.deltaTime;
            }
        }

        public override void SetFlyDir(float angle)
        {
            base.SetFlyDir(angle);
            startPos = transform.localPosition;
            // (fly_Dist - 5) / 5 + 1 equals fly_Dist / 5, so fly_Dist 10 doubles the speed and 5
            // leaves it unchanged; the travel time over fly_Dist is then 5 / speed whatever the
            // range.
            speed *= (fly_Dist - 5) / 5 + 1;
        }
        protected override void attackCollided()
        {
            base.attackCollided();
        }

        /// <summary>
        /// Empty and does not call base.collideWall, so walls do not affect the arrow.
        /// </summary>
        protected override void collideWall(DIR collide_dir)
        {
        }

        protected virtual void arrowFall()
        {

        }

    }

}
