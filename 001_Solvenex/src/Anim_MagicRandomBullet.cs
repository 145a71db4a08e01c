/*
 * Moves a wandering bullet. In the flying state it turns by up to 30 degrees at random intervals
 * of 0.2 to 0.8 seconds and moves along speed_vector. It spends fly_Dist as it moves and falls
 * once that runs out. The turns are drawn from a stored seed, and save and restore keep the
 * velocity and the turn timer.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_MagicRandomBullet : FlyingObj
    {
        private Vector2 force;
        private Vector2 speed_vector;
        private float change_dir_timer;
        public ParticleSystem fly_particleSystem;
        public ParticleSystem explode_partivleSystem;
        protected override void Start()
        {
            base.Start();
            if (GetComponent<Entity>().getDir() < 0)
            {
                // A negative speed makes the reference direction (speed, 0) point left, so every
                // later angle is measured from the facing side.
                speed = -speed;
            }
            speed_vector.y = 0;
            if (null != fly_particleSystem) // 飛行中的特效效果
            {
                fly_particleSystem.gameObject.SetActive(true);
                fly_particleSystem.Clear();
                fly_particleSystem.Play();
            }
            if (null != explode_partivleSystem) // 爆炸特效效果
            {
                explode_partivleSystem.gameObject.SetActive(true);
                explode_partivleSystem.Clear();
            }
        }

        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying"))
            {
                change_dir_timer -= Time.deltaTime;
                if (change_dir_timer < 0)
                {
                    // Random is reseeded from seed and its previous state is put back afterwards.
                    // Other users of Random are unaffected, and the next turn draws from the newly
                    // stored seed.
                    Random.State pre_state = Random.state;
                    Random.InitState(seed);
                    change_dir_timer = Random.Range(0.2f, 0.8f);
                    // The new heading is the current one plus up to ±30°. For speed -4 and
                    // speed_vector (-4, 0), the base angle is 0, and a roll of 0.2 rad gives about
                    // (-3.92, -0.79). change_dir_timer starts at 0, so the first turn comes on the
                    // first flying frame, while speed_vector is still zero and the base angle is
                    // 0.
                    float angle = Vector2.SignedAngle(new Vector2(speed, 0), speed_vector) * Mathf.Deg2Rad
                                + Random.Range(-30f * Mathf.Deg2Rad, 30f * Mathf.Deg2Rad);
                    speed_vector.x = speed * Mathf.Cos(angle);
                    speed_vector.y = speed * Mathf.Sin(angle);
                    seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    Random.state = pre_state;
                }
                /*還沒碰到東西的時候直線飛行*/
                Vector3 temp_pos = speed_vector * Time.deltaTime;
                Vector3 pre_pos = transform.localPosition;
                pre_pos += temp_pos;
                transform.localPosition = pre_pos;
                // fly_Dist itself is consumed here, so it holds the remaining range rather than
                // the total.
                fly_Dist -= temp_pos.magnitude;
                // 如果超過攻擊距離，自動爆炸
                if (fly_Dist < 0 && !animator.IsInTransition(0))
                {
                    animator.Play("fall", 0, 0);
                }
            }
            else if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.hit"))
            {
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
                // Any wall contact, in any direction, ends the flight with hit.
                animator.CrossFade("hit", 0.1f);
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The Vector2 is stored as a Vector3 and narrowed again on restore.
            saveDict.SetAttribute("speed_vector", (Vector3)speed_vector);
            saveDict.SetAttribute("change_dir_timer", change_dir_timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            Vector3 temp;
            saveDict.TryGetAttribute("speed_vector", out temp);
            speed_vector = temp;
            saveDict.TryGetAttribute("change_dir_timer", out change_dir_timer);
        }
    }
}
