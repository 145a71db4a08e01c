/*
 * Simulates a thrown bomb that arcs toward a target, bounces on a floor height and then explodes.
 * Start derives an upward speed and a ground velocity from the distance to the target. Update
 * applies gravity to the noumenon's height while moving the root across the ground, and counts a
 * fuse down until the bomb is low enough to play the explode clip. collideWall turns the ground
 * velocity away from walls, and SetSaveState and RestoreState carry the flight state under
 * matching keys.
 */
using UnityEngine;
using System;
using DrareRix;

namespace Solvenex
{
    public class Anim_Bomb : FlyingObj
    {
        [NonSerialized]
        public Vector3 target_pos;
        
        /// <summary>
        /// Fuse in seconds. It burns at 1 per second, and at 3 per second whenever the vertical
        /// speed is nearly zero.
        /// </summary>
        [NonSerialized]
        public float before_explode_time = 2f;
        
        /// <summary>
        /// Height the noumenon starts at, on the same scale as the 0.3 floor used in Update.
        /// </summary>
        public float start_height = 1;
        /// <summary>
        /// When set, the first Update skips the flight entirely and plays explode at once.
        /// </summary>
        public bool isExplodeImmediately = false;
        private bool isExploded;

        private float y_speed;
        private Vector3 move_speed;
        private float rotation_speed;

        protected override void Start()
        {
            base.Start();
            if (attack_target == null)
            {
                target_pos = transform.position;
            }
            else
            {
                target_pos = attack_target.position;
            }
            // A non-zero attack_pos overrides the target, so a zero vector means no explicit point
            // was given.
            if (attack_pos != Vector3.zero)
            {
                target_pos = attack_pos;
            }
            target_pos.y -= 0.15f;
            // The launch values scale with the distance d. For d = 4 the upward speed is 4 and the
            // ground speed is 0.4 + 4/2 = 2.4 along the direction to the target; the spin rate
            // also starts at 2.4.
            y_speed = MyMath.Distance(target_pos, transform.localPosition) * 1f;
            move_speed = (new Vector2(target_pos.x, target_pos.y) - new Vector2(transform.localPosition.x, transform.localPosition.y)).normalized; //水平初速度
            move_speed *= (0.4f + MyMath.Distance(target_pos, transform.localPosition)/2.0f);
            rotation_speed = move_speed.magnitude;
            Vector3 np = noumenon.localPosition;
            np.y = start_height;
            noumenon.localPosition = np;
        }

        protected override void Update()
        {
            base.Update();
            if (!isExploded)
            {
                if (isExplodeImmediately)
                {
                    animator.CrossFade("explode", 0.1f);
                    isExploded = true;
                    return;
                }
                // Gravity of 10 units per second squared acts only on the noumenon's height, while
                // the root stays on the ground plane.
                y_speed += -10 * Time.deltaTime;
                Vector3 n_pos = noumenon.localPosition;
                n_pos.y += (y_speed * Time.deltaTime);

                // Bounce at the 0.3 floor: the vertical speed flips and keeps 55%, the ground
                // speed keeps 90% and the spin keeps 80%, so each bounce is lower and slower than
                // the last.
                if (n_pos.y <= 0.3f)
                {
                    move_speed *= 0.9f;
                    y_speed = -y_speed * 0.55f;
                    n_pos.y = 0.3f;
                    rotation_speed *= 0.8f;
                }
                noumenon.localPosition = n_pos;
                // Ground travel and spin happen only while the bomb is airborne, above 0.31, so it
                // does not slide along the floor.
                if (n_pos.y > 0.31f)
                {
                    Vector3 pos = transform.localPosition;
                    pos += move_speed * Time.deltaTime;
                    transform.localPosition = pos;
                    noumenon.Rotate(0, 0, -120 * rotation_speed * Time.deltaTime);
                }
                // Near the top of a bounce and once the bomb is at rest, the vertical speed is
                // small and the fuse runs three times as fast. A bomb at rest with 2 seconds left
                // explodes after about 0.67 seconds.
                if (Mathf.Abs(y_speed) <= 0.35f)
                {
                    before_explode_time -= Time.deltaTime * 2f;
                }
                before_explode_time -= Time.deltaTime;
                // The explosion also waits until the bomb is below 0.35, so a timed explosion
                // happens only near the floor.
                if (before_explode_time < 0 && n_pos.y < 0.35f)
                {
                    animator.CrossFade("explode", 0.1f);
                    isExploded = true;
                }
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            // Using Abs instead of flipping the sign points the ground velocity away from the
            // wall, so repeated contacts with the same wall do not turn it back again.
            if (collide_dir == DIR.LEFT)
            {
                move_speed.x = Mathf.Abs(move_speed.x);
            }
            else if (DIR.RIGHT == collide_dir)
            {
                move_speed.x = -Mathf.Abs(move_speed.x);
            }
            else if (DIR.UP == collide_dir)
            {
                move_speed.y = -Mathf.Abs(move_speed.y);
            }
            else if (DIR.DOWN == collide_dir)
            {
                move_speed.y = Mathf.Abs(move_speed.y);
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            // These keys must match the ones read in RestoreState; vectors are read back by ref
            // and scalars by out.
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("target_pos", target_pos);
            saveDict.SetAttribute("before_explode_time", before_explode_time);
            saveDict.SetAttribute("isExplodeImmediately", isExplodeImmediately);
            saveDict.SetAttribute("start_height", start_height);
            saveDict.SetAttribute("isExploded", isExploded);

            saveDict.SetAttribute("y_speed", y_speed);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("rotation_speed", rotation_speed);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("target_pos", ref target_pos);
            saveDict.TryGetAttribute("before_explode_time", out before_explode_time);
            saveDict.TryGetAttribute("isExplodeImmediately", out isExplodeImmediately);
            saveDict.TryGetAttribute("start_height", out start_height);
            saveDict.TryGetAttribute("isExploded", out isExploded);

            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("move_speed", ref move_speed);
            saveDict.TryGetAttribute("rotation_speed", out rotation_speed);
        }
    }
}
