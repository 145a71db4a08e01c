/*
 * Launches a dropping bullet. Start offsets the spawn point, raises the body by start_offset.y,
 * and picks a random landing point in a cone ahead, with speeds set so that travel and drop both
 * take fall_time. Update waits out delay_time, then steers toward attack_target for follow_time
 * before flying straight and accelerating. Meanwhile the body keeps sinking until it is low enough
 * to play hit. A debuff scaled from damage is attached to the damage object.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_MagicBullet_ForgottenMega : FlyingObj
    {
        //上下左右範圍(x,y)
        public Vector2 start_offset;
        //水平初始位置範圍
        public float start_range;
        public float fall_time = 1f;

        public Debuff.DebuffType debuffType;

        //落下最小位置
        public float min_radius;
        //落下最大位置
        public float max_radius;
        //落下打開角度範圍
        public float degree;
        //追蹤時間
        public float follow_time;

        public float unfollow_acc;

        public bool follow_hero;

        public float delay_time;

        private float follow_timer;
        private float fall_speed;



        protected override void Start()
        {
            base.Start();
            int dir = GetComponent<Entity>().getDir();
            transform.position += start_offset.x * dir * Vector3.right;
            // Random.value lies between 0 and 1, so this jitter moves the spawn only up and right,
            // by at most start_range on each axis.
            transform.position += new Vector3(Random.value * start_range, Random.value * start_range);
            noumenon.localPosition += start_offset.y * Vector3.up;

            DamageInfo damage_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            Debuff.DebuffInfo new_debuff = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, (damage_info.damage / 5) + 1);
            if (new_debuff != null)
            {
                damage_info.debuff_obj = new_debuff;
            }

            //決定掉落位置
            Vector3 target_pos = transform.position;
            // The landing angle is measured from the facing side. With degree 30 and a roll of 10,
            // a right-facing bullet aims 10 degrees up, and a left-facing one aims at 190 degrees,
            // slightly down and to the left.
            float angle = Random.Range(-degree, degree);
            if (dir < 0)
                angle += 180;
            angle *= Mathf.Deg2Rad;
            float radius = Random.Range(min_radius, max_radius);
            target_pos.x += Mathf.Cos(angle) * radius;
            target_pos.y += Mathf.Sin(angle) * radius;

            //獨立飛行
            flyDir = target_pos - transform.position;
            flyDir.z = 0;
            flyDir = flyDir.normalized;

            // Both speeds divide by fall_time, so the drop and the travel finish together. With
            // start_offset.y 2, a radius of 3 and fall_time 1, the body drops 2 per second and the
            // root moves 3 per second.
            fall_speed = start_offset.y / fall_time;
            speed = MyMath.Distance(target_pos, transform.position) / fall_time;
            speed_vec = speed * flyDir;
            follow_timer = follow_time;

            // A target is only chosen when none was set and an owner exists.
            if (attack_target == null && GetOwner() != null)
            {
                if (follow_hero)
                {
                    float min_dist = float.MaxValue;
                    foreach (var hero in ddSystem.heros)
                    {
                        float temp_dist = MyMath.Distance(target_pos, hero.transform.position);
                        // Because of <=, a tie in distance goes to the later hero in the list.
                        if (temp_dist <= min_dist)
                        {
                            attack_target = hero.transform;
                            min_dist = temp_dist;
                        }
                    }
                }
                else
                    attack_target = MyAI.getNearestTransform(DDSystem.Instance.stageCtrl.cur_stage.monster_layer, target_pos, 5);
            }
        }

        protected override void Update()
        {
            // During the delay nothing else runs, base.Update included, so the bullet neither
            // moves nor checks its animator.
            if (delay_time > 0)
            {
                delay_time -= Time.deltaTime;
                return;
            }
            base.Update();
            if (follow_timer > 0 && attack_target != null)
            {
                FollowingFlying();
                follow_timer -= Time.deltaTime;
                // flyDir is kept equal to the steered heading while following.
                flyDir = speed_vec.normalized;
            }
            else
            {
                NormalFlying();
                // After following ends, speed grows by unfollow_acc per second: with 2, half a
                // second adds 1.
                speed += unfollow_acc * Time.deltaTime;
            }

            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying") ||
                stateInfo.fullPathHash == Animator.StringToHash("Base Layer.born"))
            {
                {
                    //輕易讓彈丸往下掉
                    float dist = fall_speed * Time.deltaTime;
                    Vector3 temp_pos = noumenon.localPosition;
                    temp_pos.y -= dist;
                    noumenon.localPosition = temp_pos;

                    // Below 0.2 the body counts as landed, and hit plays with no blend.
                    if (temp_pos.y < 0.2)
                    {
                        animator.Play("hit");
                    }
                }
            }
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
            base.collideWall(collide_dir);
            if (null != animator)
            {
                if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT ||
                    ((collide_dir == DIR.UP) && speed_vec.y > 0) ||
                    ((collide_dir == DIR.DOWN) && speed_vec.y < 0)
                    )
                {
                    // Blocking walls send this bullet to fall rather than hit; other contacts
                    // clear isHit.
                    animator.CrossFade("fall", 0.1f);
                }
                else
                {
                    isHit = false;
                }
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // This class stores only these three values; the rest of the state depends on
            // base.SetSaveState.
            saveDict.SetAttribute("follow_timer", follow_timer);
            saveDict.SetAttribute("fall_speed", fall_speed);
            saveDict.SetAttribute("delay_time", delay_time);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("follow_timer", out follow_timer);
            saveDict.TryGetAttribute("fall_speed", out fall_speed);
            saveDict.TryGetAttribute("delay_time", out delay_time);
        }
    }
}
