/*
 * Drives a ball that one Hero holds as its master, that gets kicked away and rolls, that bounces
 * off walls, and that another hero can take. While the ball is held, Update keeps it level with
 * the master and pushes it ahead in short, decaying nudges. HeroKickBall releases the ball into a
 * roll slowed by friction, aimed along the master's last frame of movement. HeroGetBall and
 * HeroKickBall both write the Hero's isKeepFootball and football fields, so ownership is kept on
 * both sides. A cooldown set by either call blocks pickups until it drops below zero, and each
 * frame ends by clamping to the limit box and spinning the sprite.
 */
using UnityEngine;

namespace Solvenex
{
    public class Football : MonoBehaviour
    {
        /// <summary>
        /// Current holder, null while the ball is free; it is set and cleared through HeroGetBall
        /// and HeroKickBall so the Hero's own flags stay in step.
        /// </summary>
        [System.NonSerialized]
        public Hero master;
        BoxCollider2D mCollider;
        SpriteRenderer ball_sr;

        float ball_ctrl_timer;
        /// <summary>
        /// Horizontal gap below which a held ball gets another forward nudge, and also the shift
        /// applied when the ball ends up behind the master.
        /// </summary>
        const float ball_ctrl_dist_min = 0.55f;

        /// <summary>
        /// A nudge starts at 8 units/s and falls linearly to zero over 0.15 s, covering about 8 ×
        /// 0.15 / 2 = 0.6 units, plus any carry from the master's own movement.
        /// </summary>
        bool ball_ctrl_rolling;
        const float ball_ctrl_rolling_duration = 0.15f;
        const float ball_ctrl_rolling_spd_start = 8f;
        float ball_ctrl_rolling_spd;

        /// <summary>
        /// Master position from the previous frame; the difference from it gives the master's
        /// motion per frame, which a kick uses as its direction.
        /// </summary>
        Vector3 lastFrame_master_pos;
        Vector3 lastFrame_master_diff;

        /// <summary>
        /// Pickups in OnTriggerEnter2D are allowed only once this is below zero, so a ball just
        /// taken or kicked is not grabbed again at once.
        /// </summary>
        float change_master_cooling_timer = 0f;
        const float change_master_cooling = 0.3f;

        /// <summary>
        /// A kick starts at 16 units/s and loses 20 units/s each second, so it stops after 0.8 s
        /// having travelled about 16 × 0.8 / 2 = 6.4 units, less after wall bounces.
        /// </summary>
        bool isBallKickRolling = false;
        Vector2 ball_kick_rolling_dir;
        const float ball_kick_rolling_spd_start = 16f;
        const float ball_kick_rolling_friction = 20f;
        float ball_kick_rolling_spd;

        const float ball_rolling_rotation_spd_factor = 120f;

        public Vector2 pos_limit_lb = new Vector2(-100, -100);
        public Vector2 pos_limit_rt = new Vector2(100, 100);

        // Start is called before the first frame update
        void Start()
        {
            mCollider = GetComponent<BoxCollider2D>();
            // Requires a child named ball_sr with a SpriteRenderer; only that child is rotated, so
            // the collider on this object keeps its orientation.
            ball_sr = transform.Find("ball_sr").GetComponent<SpriteRenderer>();
        }

        // Update is called once per frame
        void Update()
        {
            Vector2 prePos = transform.position;

            if (master != null)
            {
                Vector3 pos = transform.position;
                {
                    // A negative product means the ball lies on the side opposite the sign of the
                    // master's getDir(), so it is moved forward by the minimum control distance,
                    // scaled by the master's localScale.x.
                    if (master.getDir() * (pos.x - master.transform.position.x) < 0f)
                    {
                        pos.x += ball_ctrl_dist_min * master.transform.localScale.x;
                    }
                    // The held ball is locked 0.1 below the master's y.
                    pos.y = master.transform.position.y - 0.1f;
                    transform.position = pos;
                }

                if (!ball_ctrl_rolling)
                {
                    // A new nudge starts only when the master has closed to within 0.55
                    // horizontally, so the ball advances in steps as the master walks into it.
                    if (Mathf.Abs(master.transform.position.x - transform.position.x) < ball_ctrl_dist_min)
                    {
                        ball_ctrl_rolling = true;
                        ball_ctrl_rolling_spd = ball_ctrl_rolling_spd_start;
                    }
                }
                else
                {
                    // Linear decay of 8 / 0.15 ≈ 53.3 units/s each second, so the speed reaches
                    // zero after 0.15 s.
                    ball_ctrl_rolling_spd -= Time.deltaTime * ball_ctrl_rolling_spd_start / ball_ctrl_rolling_duration;
                    pos.x += master.getDir() * ball_ctrl_rolling_spd * Time.deltaTime;

                    // While the master moves, the ball also gets 70% of the master's MoveSpeed,
                    // which keeps the nudge ahead of a walking master.
                    if (lastFrame_master_pos != master.transform.position)
                    {
                        pos.x += master.getDir() * master.MoveSpeed * Time.deltaTime * 0.7f;
                    }

                    transform.position = pos;

                    if (ball_ctrl_rolling_spd < 0)
                    {
                        ball_ctrl_rolling = false;
                    }
                }

                // Updated only while the ball is held; HeroKickBall reads the value left by the
                // last held frame.
                lastFrame_master_diff = master.transform.position - lastFrame_master_pos;
                lastFrame_master_pos = master.transform.position;
            }            

            if (isBallKickRolling)
            {
                Vector3 pos = transform.position;
                pos += (Vector3)(ball_kick_rolling_dir * Time.deltaTime * ball_kick_rolling_spd);
                transform.position = pos;

                ball_kick_rolling_spd -= ball_kick_rolling_friction * Time.deltaTime;
                if (ball_kick_rolling_spd < 0)
                {
                    isBallKickRolling = false;
                }
            }

            if (change_master_cooling_timer >= 0)
            {
                change_master_cooling_timer -= Time.deltaTime;
            }

            {
                // Clamping runs after all movement in the frame. The kick direction is not changed
                // here, so a ball kicked into the edge slides along it until the roll stops.
                Vector3 pos = transform.position;
                if (pos.x < pos_limit_lb.x)
                {
                    pos.x = pos_limit_lb.x;
                }
                else if (pos.x > pos_limit_rt.x)
                {
                    pos.x = pos_limit_rt.x;
                }
                if (pos.y < pos_limit_lb.y)
                {
                    pos.y = pos_limit_lb.y;
                }
                else if (pos.y > pos_limit_rt.y)
                {
                    pos.y = pos_limit_rt.y;
                }
                transform.position = pos;
            }

            // Spin happens only when the ball moved more than 0.01 this frame. Example: moving
            // right 0.1 units at 60 fps turns z by -(0.1 × 120 + 120/60) = -14 degrees.
            if (((Vector2)transform.position - prePos).magnitude > 0.01f)
            {
                Vector2 frameMove = (Vector2)transform.position - prePos;
                Vector3 ball_rot = ball_sr.transform.rotation.eulerAngles;
                if (frameMove.x > 0f)
                {
                    ball_rot.z -= frameMove.magnitude * ball_rolling_rotation_spd_factor + ball_rolling_rotation_spd_factor * Time.deltaTime;
                }
                else
                {
                    ball_rot.z += frameMove.magnitude * ball_rolling_rotation_spd_factor + ball_rolling_rotation_spd_factor * Time.deltaTime;
                }
                ball_sr.transform.rotation = Quaternion.Euler(ball_rot);
            }
        }

        /// <summary>
        /// Clears the previous master's flags so only one Hero holds the ball, then places it 0.6
        /// ahead of hero by localScale.x. Resetting lastFrame_master_pos keeps the first diff from
        /// including the jump between holders; any kick roll is cancelled and a 0.3 s pickup
        /// cooldown starts.
        /// </summary>
        public void HeroGetBall(Hero hero)
        {
            if (master != null)
            {
                master.isKeepFootball = false;
                master.football = null;
            }
            master = hero;
            master.isKeepFootball = true;
            master.football = this;

            Vector3 pos = master.transform.position;
            pos.x += 0.6f * master.transform.localScale.x;
            transform.position = pos;

            ball_ctrl_timer = 0f;
            
            lastFrame_master_pos = master.transform.position;

            change_master_cooling_timer = change_master_cooling;
            isBallKickRolling = false;
        }

        /// <summary>
        /// master must be set here, since it is dereferenced for the direction and the release.
        /// </summary>
        public void HeroKickBall()
        {
            isBallKickRolling = true;
            ball_kick_rolling_spd = ball_kick_rolling_spd_start;
            // Uses the master's last frame of movement when it exceeds 0.01, with y scaled by 0.6
            // and renormalized: (1,1) becomes (0.707, 0.424), then about (0.857, 0.514). A master
            // standing still kicks straight along getDir().
            if (((Vector2)lastFrame_master_diff).magnitude > 0.01f)
            {
                ball_kick_rolling_dir = lastFrame_master_diff.normalized;
                ball_kick_rolling_dir.y *= 0.6f;
                ball_kick_rolling_dir = ball_kick_rolling_dir.normalized;
            }
            else
            {
                ball_kick_rolling_dir = new Vector2(master.getDir(), 0f);
            }

            // The cooldown after a kick is the 0.15 s nudge duration, shorter than the 0.3 s after
            // a pickup.
            change_master_cooling_timer = ball_ctrl_rolling_duration;
            master.isKeepFootball = false;
            master.football = null;
            master = null;
        }

        void OnTriggerEnter2D(Collider2D other)
        {            
            if (isBallKickRolling && other.tag == "wall")//碰到墙壁弹射
            {
                // The side is chosen by comparing the angle, in degrees, from the wall's center to
                // the ball against the angle to the wall's corner. Example: a wall 4 wide and 2
                // tall gives about 26.6 degrees, so a ball at 10 degrees falls in the band around
                // 0 and its x direction is made positive.
                float offsetX = transform.position.x - other.bounds.center.x;
                float atan2Y = Mathf.Atan2(transform.position.y - other.bounds.center.y, offsetX) * 57.29578f;
                float atan2Y_maxHalf = Mathf.Atan2(other.bounds.size.y, other.bounds.size.x) * Mathf.Rad2Deg;

                if (atan2Y > -atan2Y_maxHalf && atan2Y < atan2Y_maxHalf)//碰到左侧
                {
                    ball_kick_rolling_dir.x = Mathf.Abs(ball_kick_rolling_dir.x);
                }
                else if (atan2Y > atan2Y_maxHalf && atan2Y < 180 - atan2Y_maxHalf)//碰到顶部
                {
                    ball_kick_rolling_dir.y = Mathf.Abs(ball_kick_rolling_dir.y);
                }
                else if (atan2Y > 180 - atan2Y_maxHalf || atan2Y < -180 + atan2Y_maxHalf)//碰到右侧
                {
                    ball_kick_rolling_dir.x = -Mathf.Abs(ball_kick_rolling_dir.x);
                }
                else if (atan2Y < -atan2Y_maxHalf && atan2Y > -180 + atan2Y_maxHalf)//碰到底部
                {
                    ball_kick_rolling_dir.y = -Mathf.Abs(ball_kick_rolling_dir.y);
                }

                // Each wall contact costs 20% of the kick speed; an angle exactly on a corner
                // boundary matches no branch but still loses speed.
                ball_kick_rolling_spd *= 0.8f;
            }

            // The current master touching the ball again does nothing.
            if (change_master_cooling_timer < 0f && other.tag == "hero_shadow")
            {
                Hero hero = other.GetComponentInParent<Hero>();
                if (hero != master)
                {
                    HeroGetBall(hero);
                }
            }
        }

        void OnTriggerStay2D(Collider2D other)
        {

        }

        void OnTriggerExit2D(Collider2D other)
        {

        }
    }
}
