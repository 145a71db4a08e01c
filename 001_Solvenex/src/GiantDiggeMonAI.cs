/*
 * Drives a giant digging monster through three repeating phases: melee scratching, then a rolling
 * charge that ends in a dizzy dash, then digging underground to approach and tackle. attack() owns
 * the phase machine in digge_status, counts status_timer down and asks GiantDiggeMonAnim for
 * animations. move() reads the animator's current state and turns it into offsets on
 * monster.moveHandler, plus setIgnoreHero broadcasts. The animator state is the hand-off between
 * the two, and they share the roll and underground fields. SetSaveState and RestoreState persist
 * that shared state under matching keys.
 */
using DrareRix;
using System;
using UnityEngine;

namespace Solvenex
{
    public class GiantDiggeMonAI : MonsterAI
    {
        /// <summary>
        /// Status_1 only scratches until its timer runs out. Status_2 scratches or starts the roll,
        /// and Status_3 scratches or digs; once a tackle begins, Status_3 returns to Status_1.
        /// </summary>
        enum DiggeStatus
        {
            Status_1,
            Status_2,
            Status_3,
        }


        GiantDiggeMonAnim diggeAnim;
        /// <summary>
        /// Base roll length in seconds; attack() adds an integer from -3 to 4, so a roll lasts 7 to
        /// 14 seconds. resetTarget also passes it to getNearestTransform when there is no current
        /// target.
        /// </summary>
        const float roll_duration = 10f;
        float roll_duration_timer;
        /// <summary>
        /// The roll's wind-up and its slow-down both count this down from 1, so it is set back to 1
        /// whenever a new aim or wind-up starts.
        /// </summary>
        float roll_speed_factor = 1f;
        Vector3 roll_target;
        Vector3 roll_dir;
        /// <summary>
        /// isResetDir asks the next Rolling frame to re-aim at the hero, isInplace holds the
        /// monster still for the wind-up, and isRollSlowDown marks the ease-out near roll_target.
        /// </summary>
        bool isRollSlowDown = false;
        bool isResetDir = false;
        bool isInplace = false;
        float move_underground_speed_factor;
        /// <summary>
        /// Set by move() when the monster comes within 1.5 units while underground; attack() reads
        /// it in Status_3 to start the tackle.
        /// </summary>
        bool ready_tackle;
        DiggeStatus digge_status;
        float status_timer;

        protected override void Start()
        {
            base.Start();
            diggeAnim = GetComponent<GiantDiggeMonAnim>();

            attack_rate = 2.5f;
            // Integer Random.Range excludes the maximum, so the first scratch phase lasts 10 to 29
            // seconds of attack() calls.
            status_timer = UnityEngine.Random.Range(10, 30);
            digge_status = DiggeStatus.Status_1;


            // Sent to this object and all its children; collideWall below only acts while
            // digge_status is Status_2.
            this.BroadcastMessage("setBroadcastCollideWall", true);
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
        }


        /// <summary>
        /// After the base reset, picks the nearest hero, passing roll_duration as an extra argument
        /// only when there was no target. If none is found, an active roll is cut into the dizzy
        /// state and an underground move is ended with a tackle, so neither keeps moving without a
        /// target.
        /// </summary>
        protected override void resetTarget()
        {
            base.resetTarget();

            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, roll_duration);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform);
            }

            if (attack_target == null)
            {
                if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Rolling)
                {
                    diggeAnim.dizzyAfterRolling();
                }
                else if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.MoveUnderground)
                {
                    diggeAnim.tackle();
                }
            }
        }

        /// <summary>
        /// Each block below matches one DiggeState; while the animator is blending, currentState
        /// reads Transition, so none of them run.
        /// </summary>
        protected override void move()
        {
            base.move();

            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Idle || diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Move)
            {
                // Inside attack range it only stops and turns to face the target; attack() decides
                // when to scratch.
                if (dist_2_target < monster.AttackDis)
                {
                    diggeAnim.idle();

                    if ((attack_target.transform.position.x - transform.position.x) * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
                else
                {
                    // The step is applied only when diggeAnim.move() returns true. An x offset
                    // whose sign is opposite to the facing means the step points backwards, so a
                    // turn is requested.
                    if (diggeAnim.move())
                    {
                        var move = MyAI.moveToTargetYPreferred(attack_target, transform, monster.MoveSpeed);
                        monster.moveHandler.offset_x = move.x;
                        monster.moveHandler.offset_y = move.y;
                        if (move.x * monster.getDir() < 0)
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
            }

            //换招
            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.ChangeAction)
            {
                // Primes the next roll: re-aim on its first frame, start with the wind-up and
                // clear any leftover slow-down. setIgnoreHero stays true until the dizzy state.
                isResetDir = true;
                roll_speed_factor = 1f;
                isRollSlowDown = false;
                isInplace = true;

                this.BroadcastMessage("setIgnoreHero", true);
            }

            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Rolling)
            {
                if (isResetDir)
                {
                    isResetDir = false;
                    // roll_target is a snapshot, so the roll heads to where the hero was when
                    // aiming, not where it moves afterwards.
                    roll_target = attack_target.transform.position;
                    roll_speed_factor = 1f;
                    isRollSlowDown = false;
                    if ((roll_target.x - transform.position.x) * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }

                //正式开始滚动前等一会儿，用于方便玩家应对
                if (isInplace)
                {
                    // Wind-up: the factor falls from 1 at one unit per second until it is below
                    // 0.5, so the monster waits about half a second, then the factor is restored
                    // to 1 for the later slow-down.
                    roll_speed_factor -= Time.deltaTime;
                    if (roll_speed_factor < 0.5f)
                    {
                        roll_speed_factor = 1f;
                        isInplace = false;
                    }
                }
                else
                {
                    // 2D distance to roll_target, ignoring z. Within 1 unit the roll switches to
                    // easing out, and the flag keeps it there even if the monster slides past.
                    if (Mathf.Pow(Mathf.Pow(roll_target.x - transform.position.x, 2) + Mathf.Pow(roll_target.y - transform.position.y, 2), 0.5f) < 1f
                        && !isRollSlowDown)
                    {
                        isRollSlowDown = true;
                    }
                    if (isRollSlowDown)
                    {
                        roll_speed_factor -= Time.deltaTime * 1f;
                        // While the factor is still non-negative the roll eases out. Once it drops
                        // below zero the leg is over, and both flags make the next frame re-aim at
                        // the hero's current position and wait again, so legs repeat until
                        // attack() switches to dizzy.
                        if (roll_speed_factor >= 0)
                        {
                            // Ease-out reuses the last full-speed roll_dir scaled by sin(pi/2 *
                            // factor) over one second: factor 1 gives full speed, 0.5 about 71%,
                            // and 0 none.
                            var slowMove = roll_dir * Mathf.Sin(Mathf.PI * 0.5f * roll_speed_factor);

                            monster.moveHandler.offset_x = slowMove.x;
                            monster.moveHandler.offset_y = slowMove.y;
                        }
                        else
                        {
                            //地滚球滚完了，休息休息。
                            isInplace = true;
                            isResetDir = true;
                        }
                    }
                    else
                    {
                        // Full-speed leg: the vector returned for speed 25 is both applied and
                        // kept in roll_dir for the later ease-out.
                        roll_dir = MyAI.moveToTargetYPreferred(roll_target, transform.position, 25);
                        monster.moveHandler.offset_x = roll_dir.x;
                        monster.moveHandler.offset_y = roll_dir.y;
                    }
                }
            }

            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.DizzyAfterRolling)
            {
                // Hero contact resumes with the dizzy state. The dash runs only in the first 10%
                // of the clip, where normalizedTime / 0.1 maps that window to 0..1 (0.05 gives
                // 0.5) as the dash's progress.
                this.BroadcastMessage("setIgnoreHero", false);
                var state = diggeAnim.animator.GetCurrentAnimatorStateInfo(0);
                if (state.normalizedTime <= 0.1f)
                {
                    var move = MyAI.dashX_cos_0_0x5pi(monster.getDir(), 20, state.normalizedTime / 0.1f);
                    monster.moveHandler.offset_x = move.x;
                    monster.moveHandler.offset_y = move.y;
                }
            }

            //钻地前摇
            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Dig)
            {
                // Dig wind-up resets the underground ramp to 0.2 and clears ready_tackle, so an
                // earlier approach cannot trigger an immediate tackle.
                move_underground_speed_factor = 0.2f;
                ready_tackle = false;

                this.BroadcastMessage("setIgnoreHero", true);
            }

            //地下移动
            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.MoveUnderground)
            {
                if (move_underground_speed_factor < 1)
                {
                    // The ramp rises 0.2 per second, and speed is 5 * sin(pi/2 * factor): about
                    // 1.5 at the start and 5 after four seconds. The last step may push the factor
                    // slightly past 1.
                    move_underground_speed_factor += Time.deltaTime / 5f;
                }
                float current_speed = 5f * Mathf.Sin(Mathf.PI * 0.5f * move_underground_speed_factor);
                // Unlike the roll, this follows attack_target's live position every frame.
                var move = MyAI.moveToTargetYPreferred(attack_target.transform.position, transform.position, current_speed);
                monster.moveHandler.offset_x = move.x;
                monster.moveHandler.offset_y = move.y;
                if (move.x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                // Only raises the flag; attack() starts the tackle from Status_3.
                if (dist_2_target < 1.5f)
                {
                    ready_tackle = true;
                }
            }

            //钻地冲撞
            if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Tackle)
            {
                this.BroadcastMessage("setIgnoreHero", false);
            }
        }


        /// <summary>
        /// Acts only in Status_2: re-picks the target and sets the flags so the next Rolling frame
        /// re-aims at once. Clearing isInplace skips the wind-up. In other phases a wall contact
        /// does nothing here.
        /// </summary>
        public void collideWall()
        {
            if (digge_status == DiggeStatus.Status_2)
            {
                resetTarget();
                isResetDir = true;
                isInplace = false;
            }
        }


        /// <summary>
        /// status_timer decreases on every call whatever the phase, so it also bounds how long
        /// scratching can go on in Status_2 and Status_3.
        /// </summary>
        protected override void attack()
        {
            base.attack();
            status_timer -= Time.deltaTime;

            if (digge_status == DiggeStatus.Status_1)
            {
                if (doAttack && dist_2_target < monster.AttackDis)
                {
                    doAttack = false;
                    diggeAnim.scratch();
                }

                // Status_1 is left only from Idle or Move, so a scratch in progress finishes
                // first; Status_2 then gets 5 to 14 seconds.
                if (status_timer < 0 && (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Idle || diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Move))
                {
                    digge_status = DiggeStatus.Status_2;
                    status_timer = UnityEngine.Random.Range(5, 15);
                }
            }

            else if (DiggeStatus.Status_2 == digge_status)
            {
                // Keeps scratching while within 1.5x attack distance and the timer is positive.
                // Otherwise changeAction is requested on every call until the animator accepts it
                // from Idle or Move.
                if (dist_2_target < monster.AttackDis * 1.5f && status_timer > 0)
                {
                    if (doAttack)
                    {
                        doAttack = false;
                        diggeAnim.scratch();
                    }
                }
                else
                {
                    diggeAnim.changeAction();
                }

                //换招(滚动和钻地二选一)
                if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.ChangeAction)
                {
                    // Re-rolled on every ChangeAction frame, so the value from the last such frame
                    // is the one the roll counts down.
                    roll_duration_timer = roll_duration + UnityEngine.Random.Range(-3, 5);
                }

                //滚动
                if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Rolling)
                {
                    roll_duration_timer -= Time.deltaTime;
                    if (roll_duration_timer < 0)
                    {
                        // The request only takes effect while the animator state is Rolling.
                        diggeAnim.dizzyAfterRolling();
                    }
                }

                //滚动结束后打瞌睡
                if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.DizzyAfterRolling)
                {
                    // Entering the dizzy state hands over to Status_3 right away, with a 10 to 19
                    // second timer.
                    digge_status = DiggeStatus.Status_3;
                    status_timer = UnityEngine.Random.Range(10, 20);
                }

            }

            else if (DiggeStatus.Status_3 == digge_status)
            {
                if (dist_2_target < monster.AttackDis * 1.5f && status_timer > 0)
                {
                    if (doAttack)
                    {
                        doAttack = false;
                        diggeAnim.scratch();
                    }
                }
                else
                {
                    // Same pattern as Status_2, but it digs instead of rolling.
                    diggeAnim.dig();
                }

                // tackle() itself only acts from MoveUnderground, so the flag alone cannot start
                // one.
                if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.MoveUnderground && ready_tackle)
                {
                    diggeAnim.tackle();
                }
                if (diggeAnim.currentState == GiantDiggeMonAnim.DiggeState.Tackle)
                {
                    // The phase returns to Status_1 as soon as the tackle starts.
                    digge_status = DiggeStatus.Status_1;
                    status_timer = UnityEngine.Random.Range(10, 20);
                }
            }
        }

        /// <summary>
        /// Keys must match RestoreState. digge_status is stored as an int and cast back on restore.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            //保存各参数
            saveDict.SetAttribute("roll_duration_timer", roll_duration_timer);
            saveDict.SetAttribute("roll_speed_factor", roll_speed_factor);
            saveDict.SetAttribute("roll_target", roll_target);
            saveDict.SetAttribute("roll_dir", roll_dir);
            saveDict.SetAttribute("isRollSlowDown", isRollSlowDown);
            saveDict.SetAttribute("isResetDir", isResetDir);
            saveDict.SetAttribute("isInplace", isInplace);
            saveDict.SetAttribute("move_underground_speed_factor", move_underground_speed_factor);
            saveDict.SetAttribute("ready_tackle", ready_tackle);
            saveDict.SetAttribute("digge_status", (int)digge_status);
            saveDict.SetAttribute("status_timer", status_timer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // The enum cast accepts any int, so the stored digge_status must be one written by
            // SetSaveState.
            base.RestoreState(saveDict);
            //恢复参数
            saveDict.TryGetAttribute("roll_duration_timer", out roll_duration_timer);
            saveDict.TryGetAttribute("roll_speed_factor", out roll_speed_factor);
            saveDict.TryGetAttribute("roll_target", out roll_target);
            saveDict.TryGetAttribute("roll_dir", out roll_dir);
            saveDict.TryGetAttribute("isRollSlowDown", out isRollSlowDown);
            saveDict.TryGetAttribute("isResetDir", out isResetDir);
            saveDict.TryGetAttribute("isInplace", out isInplace);
            saveDict.TryGetAttribute("move_underground_speed_factor", out move_underground_speed_factor);
            saveDict.TryGetAttribute("ready_tackle", out ready_tackle);
            saveDict.TryGetAttribute("digge_status", out int tempInt);
            digge_status = (DiggeStatus)tempInt;
            saveDict.TryGetAttribute("status_timer", out status_timer);
        }
    }
}
