/*
 * Drives a monster that wanders between attacks and, after either attack animation, switches into
 * one of two self-driven modes: a timed roll or a series of three hops. attack() picks an attack
 * at random; once attack0 or attack1 passes 60% of its playback, it sets isRolling or isJumping,
 * plays "run", clears m_moveType and aims a direction at attack_target. Each frame, move() then
 * writes moveHandler offsets from that mode's direction and timers instead of choosing a wander
 * move. When the mode ends it replays "born", clears doAttack and sets attack_timer to 4–5
 * seconds. Save and restore carry both modes' fields and the child's local position, so a roll or
 * hop can resume part-way through.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Rollingmon : MonsterAI
    {
        /// <summary>
        /// Child transform named "noumenon"; its local y is raised during hops to show height,
        /// while the root only moves in the plane.
        /// </summary>
        Transform m_noumenon;
        /// <summary>
        /// Rest height of the child, read in Start and written back when a hop series ends and in
        /// AnimalChangeToMonsterInit.
        /// </summary>
        float noumenon_height_origin;
        bool isRolling;
        Vector2 rolling_dir;
        float rolling_timer;
        /// <summary>
        /// Scales the unit roll direction together with monster.MoveSpeed; with MoveSpeed 1, a roll
        /// along (1,0) gives an x offset of 7.
        /// </summary>
        const float rolling_speed_factor = 7.0f;

        bool isJumping;
        Vector2 jumping_dir;
        int jumping_times;
        float jumping_once_timer;
        const float jumping_speed_factor = 5.0f;
        const float jumping_height = 2;
        /// <summary>
        /// Seconds per hop; the sine arc in move() reaches jumping_height at the midpoint, 0.35 s
        /// in.
        /// </summary>
        const float jumping_once_duration = 0.7f;

        protected override void Start()
        {
            base.Start();
            // The prefab needs a direct child named "noumenon", because the next line reads its
            // position straight away.
            m_noumenon = transform.Find("noumenon");
            noumenon_height_origin = m_noumenon.localPosition.y;
            monster.MaxEstimatespeed = 12;
        }
        protected override void resetTarget()
        {
            base.resetTarget();
            // Retargets only while the animator is in "idle" or "move". With no target, it takes
            // the farthest hero transform within 10. Otherwise it tries a random discovered one
            // within 20 and keeps the current target when that returns null.
            if (!monsterAnim.isNotInState("idle") || !monsterAnim.isNotInState("move"))
            {
                if (null == attack_target)
                {
                    attack_target = MyAI.getFarthestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 10);
                }
                else
                {
                    Transform rand_trans = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 20);
                    if (rand_trans != null)
                    {
                        attack_target = rand_trans;
                    }
                }
            }
        }

        /// <summary>
        /// Reflects the roll off a wall by negating one component, so the roll keeps the same speed
        /// and only changes heading.
        /// </summary>
        void collideWall(DIR collide_dir)
        {
            if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT)
            {
                rolling_dir.x = -rolling_dir.x;
            }
            else if (collide_dir == DIR.UP || collide_dir == DIR.DOWN)
            {
                rolling_dir.y = -rolling_dir.y;
            }
        }

        protected override void move()
        {
            base.move();
            // Wander choices are made only outside both modes, and only after the previous
            // movement has ended: 1 in 10 rests, otherwise the monster backs away when closer than
            // 4 and approaches when farther.
            if (!isRolling && !isJumping)
            {
                if (m_moveType == MonsterMoveType.None)
                {
                    if (Random.Range(0, 10) == 0)
                    {
                        beginRest(Random.Range(0.2f, 1.5f));
                    }
                    else
                    {
                        if (dist_2_target < 4)
                        {
                            beginMoveAwayForTarget(Random.Range(2f, 5f), 7, Random.Range(0.0f, 0.2f));
                        }
                        else
                        {
                            beginMoveToTargetYPrefered(Random.Range(1f, 3f), 3, 3);
                        }
                    }
                }
            }
            else if (isRolling)
            {
                Vector2 speed = rolling_dir * rolling_speed_factor * monster.MoveSpeed;
                // When blocked, pushes one extra unit along the roll's own sign, parallel to the
                // wall. With rolling_dir (0.6,-0.8), MoveSpeed 1 and left blocked, speed goes from
                // (4.2,-5.6) to (4.2,-6.6). If a side and the top or bottom are both blocked, y is
                // then forced to -1 when up is blocked and +1 otherwise.
                if (monster.moveHandler.isBlock())
                {
                    if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)
                    {
                        if (rolling_dir.y > 0)
                        {
                            speed.y++;
                        }
                        else
                        {
                            speed.y--;
                        }
                    }
                    if (!monster.moveHandler.canUp || !monster.moveHandler.canDown)
                    {
                        if (rolling_dir.x > 0)
                        {
                            speed.x++;
                        }
                        else
                        {
                            speed.x--;
                        }
                        if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)
                        {
                            if (!monster.moveHandler.canUp)
                            {
                                speed.y = -1;
                            }
                            else
                            {
                                speed.y = 1;
                            }
                        }
                    }
                }
                monster.moveHandler.offset_x = speed.x;
                // Vertical offset is enlarged by 1.66 relative to horizontal, so a speed of
                // (4.2,-6.6) is written as (4.2,-10.956).
                monster.moveHandler.offset_y = speed.y * 1.66f;
                // A negative product means the monster moves against the facing sign returned by
                // getDir, so a turn is requested.
                if (speed.x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                rolling_timer -= Time.deltaTime;
                // Ending the roll also reloads attack_timer, which spaces out the next attack.
                if (rolling_timer < 0)
                {
                    isRolling = false;
                    monsterAnim.animator.Play("born");
                    doAttack = false;
                    attack_timer = Random.Range(4f, 5f);
                }
                // While the horizontal gap exceeds 10, the roll is re-aimed straight at the target
                // every frame, without the sideways widening applied when it starts. This needs
                // attack_target to be set.
                if (diff_x_abs > 10)
                {
                    Vector2 new_dir = attack_target.position - transform.position;
                    rolling_dir = new_dir.normalized;
                }
            }
            else if (isJumping)
            {
                // rate runs from 0 to 1 across one hop, so sin(rate·π) is 0 at both ends and 1
                // midway. At 0.175 s, rate is 0.25 and height ≈ 1.41. The child sits 0.1 below its
                // rest height at the ends of each hop.
                float rate = jumping_once_timer / jumping_once_duration;
                float height = jumping_height * Mathf.Sin(rate * Mathf.PI);
                Vector3 pos = m_noumenon.localPosition;
                pos.y = noumenon_height_origin + height - 0.1f;
                m_noumenon.localPosition = pos;

                Vector2 speed = jumping_dir * jumping_speed_factor * monster.MoveSpeed;
                monster.moveHandler.offset_x = speed.x;
                monster.moveHandler.offset_y = speed.y * 1.5f;
                if (speed.x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                jumping_once_timer += Time.deltaTime;
                // At the end of a hop, one hop is used up. If any remain, the timer restarts and
                // the direction is re-aimed with |x| raised to |y|. For example, (1,-3) becomes
                // (3,-3) and then (0.707,-0.707), so no hop is steeper than 45°. An x of exactly 0
                // takes the negative branch: (0,2) becomes (-2,2).
                if (jumping_once_timer > jumping_once_duration)
                {
                    jumping_times--;
                    if (jumping_times > 0)
                    {
                        jumping_once_timer = 0;
                        Vector2 new_dir = attack_target.position - transform.position;
                        if (Mathf.Abs(new_dir.x) < Mathf.Abs(new_dir.y))
                        {
                            if (new_dir.x > 0)
                            {
                                new_dir.x = Mathf.Abs(new_dir.y);
                            }
                            else
                            {
                                new_dir.x = -Mathf.Abs(new_dir.y);
                            }
                        }
                        jumping_dir = (new_dir).normalized;
                    }
                    else
                    {
                        // After the last hop the child goes back to exactly its rest height,
                        // removing the 0.1 offset used during hops.
                        Vector3 noumenonPos = m_noumenon.localPosition;
                        noumenonPos.y = noumenon_height_origin;
                        m_noumenon.localPosition = noumenonPos;
                        isJumping = false;
                        monsterAnim.animator.Play("born");
                        doAttack = false;
                        attack_timer = Random.Range(4f, 5f);
                    }
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            // Starting a new attack requires not being in "run", so no new attack begins while
            // rolling or hopping. It also needs doAttack, distance above 1 and animator
            // permission; the choice is 50/50 between attack0 (roll) and attack1 (hops).
            if (monsterAnim.isNotInState("run") && doAttack && dist_2_target > 1 && monsterAnim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();
                if (Random.Range(0, 10) < 5)
                {
                    monsterAnim.attack0();
                }
                else
                {
                    monsterAnim.attack1();
                }
            }
            if (!monsterAnim.isNotInState("attack0"))
            {
                // Checked every frame while attack0 plays; switching to "run" leaves attack0, so
                // the roll is set up once per attack.
                if (monsterAnim.cur_stateInfo.normalizedTime > 0.6f)
                {
                    isRolling = true;
                    monsterAnim.animator.Play("run");
                    m_moveType = MonsterMoveType.None;
                    Vector2 new_dir = attack_target.position - transform.position;
                    // Raises |x| to |y| when x is smaller, keeping the sign of x, steering the roll sideways.
                    if (Mathf.Abs(new_dir.x) < Mathf.Abs(new_dir.y))
                    {
                        new_dir.x = new_dir.x > 0 ? Mathf.Abs(new_dir.y) : -Mathf.Abs(new_dir.y);

                    }
                    rolling_dir = new_dir.normalized;
                    // Each roll lasts a random 3–6 seconds before move() ends it.
                    rolling_timer = Random.Range(3f, 6f);
                }
            }
            else if (!monsterAnim.isNotInState("attack1"))
            {
                if (monsterAnim.cur_stateInfo.normalizedTime > 0.6f)
                {
                    isJumping = true;
                    monsterAnim.animator.Play("run");
                    m_moveType = MonsterMoveType.None;
                    Vector2 new_dir = attack_target.position - transform.position;
                    // Same sideways widening as the roll, so the first hop is also at most 45°
                    // from horizontal.
                    if (Mathf.Abs(new_dir.x) < Mathf.Abs(new_dir.y))
                    {
                        if (new_dir.x > 0)
                        {
                            new_dir.x = Mathf.Abs(new_dir.y);
                        }
                        else
                        {
                            new_dir.x = -Mathf.Abs(new_dir.y);
                        }
                    }
                    jumping_dir = new_dir.normalized;
                    // Three hops per series, with the timer at 0 so the first hop starts from the
                    // bottom of its arc.
                    jumping_times = 3;
                    jumping_once_timer = 0;
                }
            }
        }
        protected override void AnimalChangeToMonsterInit()
        {
            // Cancels both modes and drops the child back to rest height, so a change of form
            // never keeps a half-finished roll or hop.
            base.AnimalChangeToMonsterInit();
            isRolling = false;
            isJumping = false;
            doAttack = false;
            m_moveType = MonsterMoveType.None;
            Vector3 noumenonPos = m_noumenon.localPosition;
            noumenonPos.y = noumenon_height_origin;
            m_noumenon.localPosition = noumenonPos;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_noumenon.localPosition", m_noumenon.localPosition);
            saveDict.SetAttribute("isRolling", isRolling);
            // 2D directions are stored as Vector3 with z 0 and cast back on restore.
            saveDict.SetAttribute("rolling_dir", (Vector3)rolling_dir);
            saveDict.SetAttribute("rolling_timer", rolling_timer);
            saveDict.SetAttribute("isJumping", isJumping);
            saveDict.SetAttribute("jumping_dir", (Vector3)jumping_dir);
            saveDict.SetAttribute("jumping_times", jumping_times);
            saveDict.SetAttribute("jumping_once_timer", jumping_once_timer);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            Vector3 savedVector;
            // Each vector is pre-filled with its current value before TryGetAttribute by ref, so a
            // missing key leaves that field as it was.
            savedVector = m_noumenon.localPosition;
            saveDict.TryGetAttribute("m_noumenon.localPosition", ref savedVector);
            m_noumenon.localPosition = savedVector;
            saveDict.TryGetAttribute("isRolling", out isRolling);
            savedVector = (Vector3)rolling_dir;
            saveDict.TryGetAttribute("rolling_dir", ref savedVector);
            rolling_dir = savedVector;
            saveDict.TryGetAttribute("rolling_timer", out rolling_timer);
            saveDict.TryGetAttribute("isJumping", out isJumping);
            savedVector = (Vector3)jumping_dir;
            saveDict.TryGetAttribute("jumping_dir", ref savedVector);
            jumping_dir = savedVector;
            saveDict.TryGetAttribute("jumping_times", out jumping_times);
            saveDict.TryGetAttribute("jumping_once_timer", out jumping_once_timer);
        }


    }
}
