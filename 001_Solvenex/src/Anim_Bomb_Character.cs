/*
 * Simulates a bomb launched by a character, aimed 6 units ahead along m_ent's direction, that
 * bounces on a floor height and then explodes. Start derives an upward speed and a ground velocity
 * from the distance to that point. Update applies gravity to the noumenon's height, moves the root
 * while airborne and burns a fuse. The bomb explodes through bombExplode, either when the fuse has
 * run out near the floor or when it touches a body or movement collider while low. SetToCanExplode
 * ends the fuse early.
 */
using UnityEngine;
using System;
using ND;
using DrareRix;

namespace Solvenex
{
    public class Anim_Bomb_Character : FlyingObj
    {
        [NonSerialized]
        public Vector3 target_pos;

        [NonSerialized]
        public float before_explode_time = 2f;

        /// <summary>
        /// Private, but it is saved and restored; the noumenon starts at this height.
        /// </summary>
        private float start_height = 0.4f;
        private bool isExploded;

        private float y_speed;
        private Vector3 move_speed;
        private float rotation_speed;

        protected override void Start()
        {
            base.Start();
            target_pos = transform.position;
            // The target lies 6 units along x, scaled by m_ent.getDir(), and 0.15 below the
            // starting point.
            target_pos.x += m_ent.getDir() * 6f;
            target_pos.y -= 0.15f;
            // For a distance d, the upward speed is 0.9·d and the ground speed is 0.4 + 0.8·d.
            // With d = 6 these are 5.4 and 5.2, and the spin also starts at 5.2.
            y_speed = MyMath.Distance(target_pos, transform.localPosition) * 0.9f;
            move_speed = (new Vector2(target_pos.x, target_pos.y) - new Vector2(transform.localPosition.x, transform.localPosition.y)).normalized; //水平初速度
            move_speed *= (0.4f + MyMath.Distance(target_pos, transform.localPosition) * 0.8f);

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
                // Gravity of 15 units per second squared acts only on the height.
                y_speed += -15 * Time.deltaTime;
                Vector3 n_pos = noumenon.localPosition;
                n_pos.y += (y_speed * Time.deltaTime);

                // Bounce at the 0.3 floor: the vertical speed flips and keeps 55%, the ground
                // speed keeps 90% and the spin keeps 80%.
                if (n_pos.y <= 0.3f)
                {
                    move_speed *= 0.9f;
                    y_speed = -y_speed * 0.55f;
                    n_pos.y = 0.3f;
                    rotation_speed *= 0.8f;
                }
                noumenon.localPosition = n_pos;
                if (n_pos.y > 0.31f)
                {
                    Vector3 pos = transform.localPosition;
                    pos += move_speed * Time.deltaTime;
                    transform.localPosition = pos;
                    noumenon.Rotate(0, 0, -120 * rotation_speed * Time.deltaTime);
                }
                // While the vertical speed is nearly zero the fuse burns three times as fast; 2
                // seconds left at rest lasts about 0.67 seconds.
                if (Mathf.Abs(y_speed) <= 0.35f)
                {
                    before_explode_time -= Time.deltaTime * 2f;
                }
                before_explode_time -= Time.deltaTime;
                // A timed explosion happens only near the floor, below 0.35.
                if (before_explode_time < 0 && n_pos.y < 0.35f)
                {
                    bombExplode();
                }
            }
        }

        /// <summary>
        /// Zero is not yet below zero. The next Update's countdown makes it negative, and the bomb
        /// then explodes as soon as it is below 0.35.
        /// </summary>
        public void SetToCanExplode()
        {
            before_explode_time = 0;
        }
        

        /// <summary>
        /// isExploded is set so that neither Update nor the trigger calls this again; the explode
        /// clip crossfades in over 0.1 seconds.
        /// </summary>
        private void bombExplode()
        {
            isExploded = true;
            animator.CrossFade("explode", 0.1f);
        }

        /// <summary>
        /// Contact explosion against colliders tagged eBody_collider or move_collider. It fires
        /// only while the body is low, under 0.45, and only if the bomb has not exploded yet.
        /// </summary>
        void OnTriggerStay2D(Collider2D other)
        {
            if (!isExploded)
            {
                if (other.gameObject.CompareTag("eBody_collider") || other.gameObject.CompareTag("move_collider"))
                {
                    if (noumenon.localPosition.y < 0.45f)
                    {
                        bombExplode();
                    }
                }
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            // Using Abs turns the ground velocity away from the wall it hit, so repeated contacts
            // with the same wall do not turn it back.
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
            // These keys must match the ones read in RestoreState.
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("target_pos", target_pos);
            saveDict.SetAttribute("before_explode_time", before_explode_time);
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
            saveDict.TryGetAttribute("start_height", out start_height);
            saveDict.TryGetAttribute("isExploded", out isExploded);

            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("move_speed", ref move_speed);
            saveDict.TryGetAttribute("rotation_speed", out rotation_speed);
        }
    }
}
