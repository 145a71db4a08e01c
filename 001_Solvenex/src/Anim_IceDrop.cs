/*
 * Drives an ice projectile through its animator states. In "flying" it moves every frame and
 * switches to "fall" once it has travelled fly_Dist from startPos. In "fall" it can sink its body
 * toward a ground height, and a collision crossfades to "hit". SetFlyDir records startPos and
 * scales speed, and Update then measures range from that startPos. A blocking wall contact places
 * a spike effect from the effects manager, and castPuddle leaves a puddle object in the stage's
 * temporary layer.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class Anim_IceDrop : FlyingObjWithDebuff
    {
        public GameObject puddle_object;
        public bool isFallGround;
        public float fallGround_height;
        public float fallGround_time = 0.17f;
        [System.NonSerialized]
        public Transform m_generator;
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
                    // Elapsed seconds in the state are normalizedTime times length. Sinking and
                    // movement happen only in the first fallGround_time seconds, and after that
                    // the projectile stays put.
                    if ((stateInfo.normalizedTime * stateInfo.length) < fallGround_time)
                    {
                        Vector3 local_pos = noumenon.localPosition;
                        // Each frame removes the fraction deltaTime/fallGround_time of the
                        // remaining gap to fallGround_height, so the body eases down instead of
                        // landing exactly. With a gap of 1, a time of 0.17 and 60 fps, the gap
                        // shrinks about 10% per frame and about 0.35 remains when the window ends.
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

        public override void ExtraObjGenerator(Transform generator)
        {
            base.ExtraObjGenerator(generator);
            // A null generator is only logged; the base handling has already run and m_generator
            // keeps its previous value.
            if (generator == null)
            {
                Debug.Log("IceDrop generator is null");
                return;
            }
            m_generator = generator;
            Debug.LogWarning("AZ Generator:" + generator.name);
        }

        public override void SetFlyDir(float angle)
        {
            base.SetFlyDir(angle);
            startPos = transform.localPosition;
            // Speed scales linearly with range: fly_Dist 5 keeps it, 10 doubles it and 2.5 halves
            // it.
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
            // These are fetched here when still unset, so this handler works even if it runs
            // before they were assigned.
            if (animator == null)
                animator = GetComponent<Animator>();
            if (ddSystem == null)
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            base.collideWall(collide_dir);

            // Once past half of its fall animation, the projectile ignores walls, so late contacts
            // neither replay hit nor spawn a spike.
            if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.fall") && animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.5f)
                return;

            if (null != animator)
            {
                // Only contacts against the motion block it: side walls always, the ceiling only
                // while rising and the floor only while descending.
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
                        if (collide_dir == DIR.LEFT)
                            effect_pos.x -= 0.5f;
                        else if (collide_dir == DIR.RIGHT)
                            effect_pos.x += 0.5f;
                        effect_pos.y = transform.position.y;

                        effect_obj.transform.position = effect_pos;
                        effect_obj.GetComponent<Entity>().changeDir(m_ent.getDir());
                        Vector3 local_effect_pos = effect_pos;
                        // The effect's children are moved to the body's world height, which
                        // differs from the root's while the body is raised or sinking.
                        local_effect_pos.y = noumenon.position.y;
                        for (int i = 0; i < effect_obj.transform.childCount; i++)
                        {
                            effect_obj.transform.GetChild(i).position = local_effect_pos;
                        }
                    }
                }
                else
                {
                    // Non-blocking contacts clear isHit, which also lets the range check in Update
                    // trigger the fall again.
                    isHit = false;
                }
            }
        }

        protected virtual void arrowFall()
        {
            animator.Play("fall", 0, 0);
        }

        [DoNotRenameAttribute]
        private void castPuddle()
        {
            // The puddle is created as a child, then moved into the stage's temporary layer at the
            // projectile's world position, so it neither follows nor is destroyed with the
            // projectile.
            GameObject puddle = Instantiate(puddle_object, transform);
            Debug.LogWarning("AZ puddle" + puddle.name);
            puddle.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            puddle.transform.position = transform.position;
        }
    }
}
