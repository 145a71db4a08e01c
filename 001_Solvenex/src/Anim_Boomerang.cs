/*
 * Flies a projectile out and back as a small state machine kept in m_state. The forward leg lasts
 * until fly_Dist is covered or a wall is hit, then comes a short pause, a homing return over a
 * longer distance, and finally a drop. Update advances the states in that order, the
 * FollowingFlying override steers toward attack_target on the way back, and fallStop ends the
 * drop's sliding. SetSaveState and RestoreState add m_state, stored as an int, and idleTimer to
 * the base state.
 */
using UnityEngine;
using ND;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_Boomerang : FlyingObj
    {
        enum BoomerangState
        {
            Fly_forward,
            Fly_back,
            TurnDir,
            Fall
        }
        /// <summary>
        /// Pause in seconds, spent in TurnDir, before the return leg starts.
        /// </summary>
        float idleTimer = 0.5f;
        BoomerangState m_state;
        public float fallGround_height;
        public float fallGround_time = 0.17f;
        /// <summary>
        /// Once fallStop sets this, the drop stops moving the boomerang.
        /// </summary>
        private bool isFallStop;
        protected override void Update()
        {
            base.Update();
            if (m_state == BoomerangState.Fly_forward)
            {
                NormalFlying();
                // The distance is measured from startPos, which the turn resets to the turning
                // point.
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist)
                {
                    m_state = BoomerangState.TurnDir;
                }
            }
            else if (BoomerangState.TurnDir == m_state)
            {
                idleTimer -= Time.deltaTime;
                if (idleTimer <= 0)
                {
                    // Return leg: the velocity is reversed and flattened to horizontal, and the
                    // range grows by 20%, so 5 becomes 6.
                    startPos = transform.localPosition;
                    speed_vec *= -1;
                    speed_vec.y = 0;
                    fly_Dist *= 1.2f;
                    m_state = BoomerangState.Fly_back;
                }
            }
            // This is a plain if rather than else if, so the first frame of the return leg moves
            // in the same Update as the turn.
            if (m_state == BoomerangState.Fly_back)
            {
                FollowingFlying();
                if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist)
                {
                    m_state = BoomerangState.Fall;
                    // Once the return range is covered, the boomerang drops and the fall clip
                    // starts.
                    animator.CrossFade("fall", 0.1f);
                }
            }
            else if (BoomerangState.Fall == m_state && !isFallStop)
            {
                AnimatorStateInfo state_info = animator.GetCurrentAnimatorStateInfo(0);
                // normalizedTime * length is the number of seconds into the fall clip. For the
                // first fallGround_time seconds the height eases toward fallGround_height by the
                // fraction deltaTime / fallGround_time of the gap, while the root keeps moving at
                // its last velocity.
                if (state_info.normalizedTime * state_info.length < fallGround_time)
                {
                    Vector3 temp = noumenon.localPosition;
                    temp.y -= (temp.y - fallGround_height) * (Time.deltaTime / fallGround_time);
                    noumenon.localPosition = temp;
                    Vector3 v = (speed_vec * Time.deltaTime);
                    Vector3 pos = transform.localPosition;
                    pos += v;
                    transform.localPosition = pos;
                }
            }
        }

        /// <summary>
        /// Steers by nudging only the y component by y_a per second and then rescaling to speed, so
        /// the heading turns while the magnitude stays at speed. Steering needs a target and
        /// temp_angle below follow_max_angle, and is skipped when the heading is within 5 degrees
        /// of the target. The root advances every frame either way.
        /// </summary>
        protected override void FollowingFlying()
        {
            float temp_angle = Mathf.Atan2(speed_vec.y, speed_vec.x);
            temp_angle = Mathf.Abs(temp_angle);
            if (temp_angle > 90)
            {
                temp_angle = 180 - temp_angle;
            }
            if (attack_target != null && temp_angle < follow_max_angle)
            {
                Vector3 target_vec = attack_target.position - transform.position;
                float angle1 = Mathf.Atan2(target_vec.y, target_vec.x) * Mathf.Rad2Deg;
                float angle2 = Mathf.Atan2(speed_vec.y, speed_vec.x) * Mathf.Rad2Deg;
                if (Mathf.Abs(angle1 - angle2) > 5)
                {
                    // When the target is in the front half, the two angles are compared directly.
                    if (angle1 > -90 && angle1 < 90)
                    {
                        if (angle1 > angle2)
                        {
                            speed_vec.y += y_a * Time.deltaTime;
                        }
                        else
                        {
                            speed_vec.y -= y_a * Time.deltaTime;
                        }
                        speed_vec = speed_vec.normalized * speed;
                    }
                    else
                    {
                        // When the target is in the back half, both angles are mapped to 0..360 so
                        // headings on either side of 180 compare correctly. For example, a target
                        // at 170 and a heading of -170 become 170 and 190, so y increases and the
                        // leftward heading turns up toward the target.
                        if (angle1 < 0)
                        {
                            angle1 += 360;
                        }
                        if (angle2 < 0)
                        {
                            angle2 += 360;
                        }
                        if (angle1 < angle2)
                        {
                            speed_vec.y += y_a * Time.deltaTime;
                        }
                        else
                        {
                            speed_vec.y -= y_a * Time.deltaTime;
                        }
                        speed_vec = speed_vec.normalized * speed;
                    }
                }
            }
            Vector3 pos = transform.localPosition;
            pos += speed_vec * Time.deltaTime;
            transform.localPosition = pos;
        }

        [DoNotRename]
        void fallStop()
        {
            isFallStop = true;
        }

        /// <summary>
        /// A wall ends the forward leg early; in any other state it changes nothing here.
        /// </summary>
        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (m_state == BoomerangState.Fly_forward)
            {
                m_state = BoomerangState.TurnDir;
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The enum is stored as its int and cast back on restore.
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("idleTimer", idleTimer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int t;
            saveDict.TryGetAttribute("m_state", out t);
            m_state = (BoomerangState)t;
            saveDict.TryGetAttribute("idleTimer", out idleTimer);
        }
    }
}
