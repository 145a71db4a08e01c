/*
 * Drives a missile projectile built on FlyingObj, choosing each frame's movement from the current
 * Animator state on layer 0. In the flying state it steers with FollowingFlying or NormalFlying
 * depending on isFollowing. In the fall state it keeps moving that way and, when isFallGround is
 * set, eases the noumenon child's local height toward fallGround_height during the first
 * fallGround_time seconds. Wall collisions switch it to the hit animation and place the attack
 * effect named by the child DamageInfo beside the wall, while glancing top or bottom contacts
 * clear isHit instead.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_PigKingMissile : FlyingObj
    {
        public bool isFallGround;//是不是会掉落
        /// <summary>
        /// Length in seconds of the descent window at the start of the fall state; once it passes
        /// with isFallGround set, Update no longer moves the missile at all.
        /// </summary>
        public float fallGround_time = 0.17f;//掉落的时间
        public float fallGround_height;//地表的高度

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo info = this.animator.GetCurrentAnimatorStateInfo(0);
            if (info.fullPathHash == Animator.StringToHash(("Base Layer.flying")))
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
            else if (info.fullPathHash == Animator.StringToHash(("Base Layer.hit")))
            {

            }
            else if (info.fullPathHash == Animator.StringToHash(("Base Layer.fall")))
            {
                if (isFallGround)
                {
                    // normalizedTime times clip length gives the seconds spent in the fall state,
                    // so this branch runs only during the first fallGround_time seconds.
                    if (info.normalizedTime * info.length < fallGround_time)
                    {
                        Vector3 tmp_localPos = noumenon.localPosition;
                        // Closes the fraction deltaTime/fallGround_time of the remaining gap each
                        // frame, e.g. y 1.0, ground 0.2, deltaTime 0.017 and fallGround_time 0.17:
                        // y drops by 0.8 × 0.1 = 0.08 to 0.92.
                        tmp_localPos.y = tmp_localPos.y - (tmp_localPos.y - this.fallGround_height) * (Time.deltaTime / fallGround_time);
                        noumenon.localPosition = tmp_localPos;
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

        public override void SetFlyDir(float angle)
        {
            base.SetFlyDir(angle);
            // Captures the current local position into startPos after the base class has applied
            // the angle.
            this.startPos = transform.localPosition;
        }

        protected override void attackCollided()
        {
            base.attackCollided();
        }

        protected override void collideWall(DIR collide_dir)
        {
            // Resolves animator and ddSystem when they are not yet assigned, because the code
            // below dereferences both.
            if (null == this.animator)
            {
                this.animator = GetComponent<Animator>();
            }
            if (null == this.ddSystem)
            {
                this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            base.collideWall(collide_dir);
            AnimatorStateInfo info = this.animator.GetCurrentAnimatorStateInfo(0);
            // A fall more than halfway through ignores the wall, leaving isHit as it is.
            if (info.fullPathHash == Animator.StringToHash(("Base Layer.fall")) && info.normalizedTime > 0.5f)
            {
                return;
            }
            if (null != this.animator)
            {
                // Side walls always count; a top or bottom wall counts only when the vertical
                // velocity heads into it, otherwise isHit is reset.
                if (collide_dir == DIR.LEFT || DIR.RIGHT == collide_dir ||
                        (DIR.UP == collide_dir && this.speed_vec.y > 0) ||
                        (DIR.DOWN == collide_dir && this.speed_vec.y < 0))
                {
                    animator.CrossFade("hit", 0.1f);

                    Transform tmpTM = transform.Find("noumenon");
                    DamageInfo tmp_dmg = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    GameObject tmp_obj = ddSystem.effectsMgr.getEffectByName(tmp_dmg.attack_effect);
                    if (tmp_obj != null)
                    {
                        // The effect sits 0.5 units beyond the missile toward the struck side at
                        // root height, and its children are then raised to the noumenon's world y
                        // so they line up with the drawn missile.
                        Vector3 tmp_pos = Vector3.zero;
                        tmp_pos.x = transform.position.x;
                        if (collide_dir == DIR.LEFT)
                        {
                            tmp_pos.x = tmp_pos.x - 0.5f;
                        }
                        else if (DIR.RIGHT == collide_dir)
                        {
                            tmp_pos.x = tmp_pos.x + 0.5f;
                        }
                        tmp_pos.y = transform.position.y;
                        tmp_obj.transform.position = tmp_pos;
                        tmp_obj.GetComponent<Entity>().changeDir(m_ent.getDir());

                        Vector3 tmp_pos2 = tmp_pos;
                        tmp_pos2.y = tmpTM.position.y;
                        for (int i = 0; i < tmp_obj.transform.childCount; i++)
                        {
                            tmp_obj.transform.GetChild(i).position = tmp_pos2;
                        }
                    }
                }
                else
                {
                    isHit = false;
                }
            }
            else
            {
                isHit = false;
            }
        }

        protected virtual void arrowFall()
        {
            this.animator.Play("fall", 0, 0);
        }
    }
}
