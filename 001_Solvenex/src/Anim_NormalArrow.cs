/*
 * Drives an arrow through its animator states. In flying it moves every frame and switches to fall
 * once it has gone fly_Dist from startPos. In fall it either sinks toward fallGround_height for
 * fallGround_time seconds or keeps flying until it collides. SetFlyDir sets startPos and scales
 * speed by range, and a blocking wall contact plays hit and places a spike effect. Subclasses
 * extend arrowFall, attackCollided and collideWall.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_NormalArrow : FlyingObj
    {
        public bool isFallGround;
        public float fallGround_height;
        public float fallGround_time = 0.17f;
        protected override void Start()
        {
            base.Start();
        }
        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying"))
            {
                if (isFollowing)
                    FollowingFlying();
                else
                    NormalFlying();

                // 如果超過攻擊距離，自動下落
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) && !isHit)
                    arrowFall();
            }
            else if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.hit"))
            {
            }
            else if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {
                //飛行中，並且要下降至地面來消失
                if (isFallGround)
                {
                    // Sinking and movement happen only in the first fallGround_time seconds of the
                    // state; afterwards the arrow stays put.
                    if ((stateInfo.normalizedTime * stateInfo.length) < fallGround_time)
                    {
                        Vector3 local_pos = noumenon.localPosition;
                        // Each frame takes the fraction deltaTime/fallGround_time off the gap to
                        // fallGround_height, so the body eases down. A gap of 1 with 0.17 seconds
                        // at 60 fps leaves about 0.35 at the end.
                        local_pos.y -= (local_pos.y - fallGround_height) * (Time.deltaTime / fallGround_time);
                        noumenon.localPosition = local_pos;

                        if (isFollowing)
                            FollowingFlying();
                        else
                            NormalFlying();
                    }
                }
                //飛行中，且直到檢測到碰撞才會消失
                else
                {
                    if (isFollowing)
                        FollowingFlying();
                    else
                        NormalFlying();
                }
            }
        }

        public override void SetFlyDir(float angle)
        {
            base.SetFlyDir(angle);
            startPos = transform.localPosition;
            // Speed scales with range: fly_Dist 5 keeps it, 10 doubles it and 2.5 halves it.
            speed *= ((fly_Dist - 5f) / 5f) + 1f;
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
            // These are fetched here when unset, so this handler can run before those fields are
            // assigned.
            if (animator == null)
                animator = GetComponent<Animator>();
            if (ddSystem == null)
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            base.collideWall(collide_dir);

            // Past half of the fall animation, wall contacts are ignored entirely.
            if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.fall") && animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.5f)
                return;

            if (null != animator)
            {
                // Blocking contacts are side walls, the ceiling while rising and the floor while
                // descending.
                if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT ||
                    ((collide_dir == DIR.UP) && speed_vec.y > 0) ||
                    ((collide_dir == DIR.DOWN) && speed_vec.y < 0)
                    )
                {
                    animator.CrossFade("hit", 0.1f);
                    // 尖刺效果
                    Transform noumenon = transform.Find("noumenon");
                    DamageInfo damage_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    GameObject effect_obj = ddSystem.effectsMgr.getEffectByName(damage_info.attack_effect);
                    if (effect_obj != null)
                    {
                        Vector3 effect_pos = Vector3.zero;
                        effect_pos.x = transform.position.x;
                        // The effect sits 0.5 units toward the wall that was hit and at the
                        // arrow's y, and its children are then moved to the body's height.
                        if (collide_dir == DIR.LEFT)
                            effect_pos.x -= 0.5f;
                        else if (collide_dir == DIR.RIGHT)
                            effect_pos.x += 0.5f;
                        effect_pos.y = transform.position.y;

                        effect_obj.transform.position = effect_pos;
                        effect_obj.GetComponent<Entity>().changeDir(m_ent.getDir());
                        Vector3 local_effect_pos = effect_pos;
                        local_effect_pos.y = noumenon.position.y;
                        for (int i = 0; i < effect_obj.transform.childCount; i++)
                        {
                            effect_obj.transform.GetChild(i).position = local_effect_pos;
                        }
                    }
                }
                else
                {
                    // Non-blocking contacts clear isHit, which also lets the range fall trigger
                    // again.
                    isHit = false;
                }
            }
        }

        protected virtual void arrowFall()
        {
            // Restarts fall from time 0 with no blend; subclasses add their own effects on top.
            animator.Play("fall", 0, 0);
        }
    }
}
