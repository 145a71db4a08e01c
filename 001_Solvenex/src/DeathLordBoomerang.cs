/*
 * Drives a boomerang through a three-state cycle. It flies until it is fly_Dist from its leg's
 * start point or hits a wall, waits out idleTimer, then reverses and flies again. After turn_timer
 * reversals it plays the fall animation and moves vertically until fallStop is called. The state
 * and the remaining turn count go into the save object, so a restored boomerang resumes mid-cycle.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class DeathLordBoomerang : FlyingObj
    {
        enum BoomerangState
        {
            Fly, TurnDir, Fall,
        }
        BoomerangState m_state;

        [HideInInspector]
        public int turn_timer = 3;
        float idleTimer = 0.5f;
        
        bool isFallStop;
        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();

            switch (m_state)
            {
                case BoomerangState.Fly:
                    {
                        FollowingFlying();

                        if (MyMath.Distance(startPos, transform.localPosition) >= fly_Dist)
                        {
                            m_state = BoomerangState.TurnDir;
                        }
                    }
                    break;
                case BoomerangState.TurnDir:
                    {
                        idleTimer -= Time.deltaTime;
                        if (idleTimer <= 0f)
                        {
                            // Resetting startPos makes the fly_Dist check measure each leg from
                            // its own turning point.
                            startPos = transform.localPosition;
                            speed_vec *= -1;
                            // Negating reverses the direction of travel, and zeroing y removes any
                            // vertical part from the reversed velocity.
                            speed_vec.y = 0;
                            if (--turn_timer <= 0)
                            {
                                m_state = BoomerangState.Fall;
                                animator.CrossFade("fall", 0.1f);
                            }
                            else
                            {
                                m_state = BoomerangState.Fly;
                            }
                        }
                    }
                    break;
                case BoomerangState.Fall:
                    {
                        // Once fallStop has set this flag, the Fall branch no longer moves the
                        // object.
                        if (isFallStop) { break; }
                        float deltaY = speed_vec.y * Time.deltaTime;
                        Vector3 detpos = transform.localPosition;
                        detpos.y += deltaY;
                        if (flyDir.y != 0)
                        {
                            transform.localPosition = detpos;
                        }
                    }
                    break;
            }
        }
        [DoNotRename]
        void fallStop()
        {
            isFallStop = true;
        }
        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);

            // Only a wall hit during Fly forces an early turn; hits while turning or falling get
            // just the base handling.
            if (m_state == BoomerangState.Fly)
            {
                m_state = BoomerangState.TurnDir;
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("turn_timer", turn_timer);
            saveDict.SetAttribute("m_state", (int)m_state);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("turn_timer", out turn_timer);
            int _m_state;
            // The state is stored as its int value and cast back to the enum here.
            saveDict.TryGetAttribute("m_state", out _m_state);
            m_state = (BoomerangState)_m_state;
        }
    }
}
