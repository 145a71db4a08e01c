/*
 * Fires a flame that drops from a raised height onto its flight line while travelling in a
 * direction clamped to max_angle. Start raises the noumenon child to fire_init_height and aims
 * speed_vec at attack_target when the target lies ahead; otherwise it aims straight along the
 * facing direction. Update lowers the child back over fire_fall_time, moves at full speed in born
 * and flying until the fly_Dist budget is used up, then moves at three quarters speed during fall.
 * Hits and blocking walls cross-fade to hit, where movement stops.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_GhostFire : FlyingObj
    {
        public float max_angle;

        /// <summary>
        /// The child starts at this height and is lowered back to the height it had on spawn, which
        /// is recorded in fire_to_height.
        /// </summary>
        private float fire_init_height = 1.7f;
        private float fire_to_height;
        private float fire_fall_timer = 0;
        /// <summary>
        /// Seconds the drop takes; fire_fall_timer counts up to it and is the only value this class
        /// saves.
        /// </summary>
        private float fire_fall_time = 0.4f;

        public ParticleSystem fly_particleSystem;
        public ParticleSystem explode_partivleSystem;

        float expload_damage_width_add = 0.3f;
        protected override void Start()
        {
            base.Start();
            if (null != fly_particleSystem)
            {
                fly_particleSystem.gameObject.SetActive(true);
                fly_particleSystem.Clear();
                fly_particleSystem.Play();
            }

            if (null != explode_partivleSystem)
            {
                explode_partivleSystem.gameObject.SetActive(true);
                explode_partivleSystem.Clear();
            }

            // The child's original height is read before it is overwritten, which is what lets
            // Update return it there.
            fire_to_height = noumenon.transform.localPosition.y;
            Vector3 newpos = noumenon.transform.localPosition;
            newpos.y = fire_init_height;
            noumenon.transform.localPosition = newpos;
            // Aim only if the target is on the facing side, meaning getDir() times the x gap is
            // positive.
            if (null != attack_target && m_ent.getDir() * (attack_target.localPosition.x - transform.localPosition.x) > 0)
            {
                Vector3 dirVec = attack_target.localPosition - transform.localPosition;
                // Angles are folded into -90..90 so a left-facing shot is judged like a
                // right-facing one; for example, 150° becomes 30° and -120° becomes -60°.
                float degree = Mathf.Atan2(dirVec.y, dirVec.x);
                degree *= 180 / Mathf.PI;
                if (degree > 90)
                {
                    degree = 180 - degree;
                }
                else if (degree < -90)
                {
                    degree = -180 - degree;
                }
                // Within the limit, fly straight at the target; otherwise use max_angle with the
                // signs of dirVec. Example: max_angle 30 and dirVec (-1, 2) give 116.6°, folded to
                // 63.4°, so speed_vec becomes (-0.866, 0.5).
                if (Mathf.Abs(degree) < max_angle)
                {
                    speed_vec = dirVec.normalized;
                }
                else
                {
                    speed_vec.x = 1 * Mathf.Cos((max_angle) * Mathf.PI / 180);
                    speed_vec.y = 1 * Mathf.Sin((max_angle) * Mathf.PI / 180);
                    if (dirVec.x < 0)
                    { speed_vec.x *= -1; }
                    if (dirVec.y < 0)
                    { speed_vec.y *= -1; }
                }
            }
            else
            {
                speed_vec = new Vector3(m_ent.getDir(), 0, 0);
            }
            // Both aiming branches produce a unit vector before this, so speed alone sets how fast
            // the flame moves.
            speed_vec *= speed;
        }

        protected override void Update()
        {
            base.Update();
            if (fire_fall_timer < fire_fall_time)
            {
                fire_fall_timer += Time.deltaTime;
                float percent = fire_fall_timer / fire_fall_time;
                Vector3 fire_pos = noumenon.transform.localPosition;
                // Linear from fire_init_height at percent 0 to fire_to_height at 1; with
                // fire_to_height 0.5, percent 0.5 gives 1.1.
                fire_pos.y = (fire_init_height - fire_to_height) * (1 - percent) + fire_to_height;
                noumenon.transform.localPosition = fire_pos;
            }

            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            if (state.fullPathHash == Animator.StringToHash("Base Layer.flying") || state.fullPathHash == Animator.StringToHash("Base Layer.born"))
            {


                Vector3 tem_pos = transform.localPosition;
                tem_pos += speed_vec * Time.deltaTime;
                transform.localPosition = tem_pos;
                // Here fly_Dist is used up as a remaining-distance budget, so its value shrinks
                // during flight.
                fly_Dist -= (speed_vec * Time.deltaTime).magnitude;
                // Fall starts from its first frame once the budget is negative and no transition
                // is running.
                if (fly_Dist < 0 && !animator.IsInTransition(0))
                {
                    animator.Play("fall", 0, 0);
                }
            }
            else if (state.fullPathHash == Animator.StringToHash("Base Layer.fall"))
            {

                // During fall the flame keeps drifting at 0.75 of speed_vec; in hit and any other
                // state it stays where it is.
                Vector3 tem_pos = transform.localPosition;
                tem_pos += speed_vec * Time.deltaTime * 0.75f;
                transform.localPosition = tem_pos;
            }

        }

        protected override void attackCollided()
        {
            base.attackCollided();
            if (null != animator)
            {
                animator.CrossFade("hit", normaltransitfade);
                // Each collision widens the damage width by another 0.3.
                transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage_width += expload_damage_width_add;
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != animator)
            {
                // Side walls always block; a ceiling blocks only while rising and a floor only
                // while falling. Other contacts clear isHit.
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
                    isHit = false;
                }
            }
            else
            {
                isHit = false;
            }
        }
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("fire_fall_timer", fire_fall_timer);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("fire_fall_timer", out fire_fall_timer);
        }


    }

}
