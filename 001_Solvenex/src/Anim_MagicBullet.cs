/*
 * Runs a homing magic bullet. In the born, flying and fall states it follows its target every
 * frame, and once it has travelled fly_Dist from startPos it jumps to fall. Hitting a target or a
 * blocking wall crossfades to hit, and a target hit also widens the damage area. Save and restore
 * carry startPos and the playback time of both particle systems.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_MagicBullet : FlyingObj
    {
        /// <summary>
        /// This is added to the damage width on each target hit, so repeated hits keep widening it.
        /// </summary>
        private float expload_damage_width_add = 0.3f;
        public ParticleSystem fly_particleSystem;
        public ParticleSystem explode_partivleSystem;
        protected override void Start()
        {
            base.Start();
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
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying") ||
                stateInfo.fullPathHash == Animator.StringToHash("Base Layer.born") ||
                stateInfo.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {
                // Unlike the arrows, the bullet always homes, and it keeps moving during fall as
                // well.
                FollowingFlying();

                // 如果超過攻擊距離，自動爆炸
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) &&
                    stateInfo.fullPathHash != Animator.StringToHash("Base Layer.fall"))
                {
                    // The fall state is excluded in the check above, so reaching the range starts
                    // the fall once instead of restarting it every frame.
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
                transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage_width += expload_damage_width_add;
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != animator)
            {
                // Blocking contacts are side walls, the ceiling while rising and the floor while
                // descending; other contacts clear isHit.
                if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT ||
                    ((collide_dir == DIR.UP) && speed_vec.y > 0) ||
                    ((collide_dir == DIR.DOWN) && speed_vec.y < 0)
                    )
                {
                    AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

                    // A bullet already in hit or fall is left alone, so a wall does not restart
                    // its ending animation.
                    if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.hit") ||
                        stateInfo.fullPathHash == Animator.StringToHash("Base Layer.fall"))
                    {
                    }
                    else
                        animator.CrossFade("hit", 0.1f);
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
            // The start position is saved under startPos. On restore only startPos is read from
            // it, and the current position is kept.
            saveDict.SetAttribute("startPos", startPos);
            // Each particle system is saved only when it is assigned, as in RestoreState.
            if (null != fly_particleSystem)
                saveDict.SetAttribute("fly_particleSystem.time", fly_particleSystem.time);
            if (null != explode_partivleSystem)
                saveDict.SetAttribute("explode_partivleSystem.time", explode_partivleSystem.time);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // base.RestoreState runs first. The position it leaves is captured here and put back
            // after startPos is read.
            Vector3 now_pos = transform.position;
            saveDict.TryGetAttribute("startPos", out startPos);
            transform.position = now_pos;

            if (fly_particleSystem)
            {
                float time;
                saveDict.TryGetAttribute("fly_particleSystem.time", out time);
                // Each system is fast-forwarded from a restart to the saved time, children
                // included, and then played, so the effect resumes mid-play instead of from its
                // start.
                fly_particleSystem.Simulate(time, true, true);
                fly_particleSystem.Play(true);
            }
            if (explode_partivleSystem)
            {
                float time;
                saveDict.TryGetAttribute("explode_partivleSystem.time", out time);
                explode_partivleSystem.Simulate(time, true, true);
                explode_partivleSystem.Play(true);
            }
        }
    }
}
