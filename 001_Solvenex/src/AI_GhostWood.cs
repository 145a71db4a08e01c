/*
 * Runs a monster that stays unactivated until a target appears, then steps through the Born,
 * Normal and Escape states held in m_state. resetTarget enters Born with a one-second timer, and
 * move advances the states while keeping the monster at a distance from its target. In Normal and
 * Escape, attack chooses a melee or a ranged attack by distance. The state and its timer go into
 * saves so a restored monster resumes the same phase.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_GhostWood : MonsterAI
    {
        /// <summary>
        /// Un_Active is the zero value, so a fresh instance starts there, and only resetTarget
        /// moves it on.
        /// </summary>
        private enum GhostWoodState
        {
            Un_Active,
            Born,
            Normal,
            Escape
        }
        GhostWoodState m_state;
        float m_state_timer;

        protected override void Start()
        {
            base.Start();
            monsterAnim.unactivated();
            attack_rate = 2.5f;
        }

        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                // With no target held, it searches within 8 units and restarts Born with a
                // one-second timer whether or not a hero was found.
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8f);
                m_state = GhostWoodState.Born;
                m_state_timer = 1f;
            }
            else
            {
                var newTarget = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 12f);
                if (newTarget != null)
                {
                    attack_target = newTarget;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            monsterAnim.born();
            // Each discovery plays the born animation and sets reset_target_time to four seconds.
            reset_target_time = 4f;
        }

        protected override void move()
        {
            base.move();
            if (m_state == GhostWoodState.Born)
            {
                // Born only counts down, and once one second of frame time has passed the state
                // becomes Normal.
                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0f)
                {
                    m_state = GhostWoodState.Normal;
                }
            }
            else if (m_state == GhostWoodState.Normal)
            {
                if (m_moveType == MonsterAI.MonsterMoveType.None)
                {
                    // Farther than 3 units horizontally, it rests for a second. Closer, it starts
                    // beginMoveAwayForTarget with random timing values.
                    if (diff_x_abs > 3f)
                    {
                        beginRest(1f);
                    }
                    else
                    {
                        beginMoveAwayForTarget(UnityEngine.Random.Range(0.5f, 2f), 7f, UnityEngine.Random.Range(0f, 0.1f));
                    }
                }
                // While resting with the target behind it, the monster turns around unless an
                // attack animation is playing.
                if (MonsterMoveType.Rest == m_moveType && this.diff_x * monster.getDir() < 0)
                {
                    if (!monsterAnim.isAttacking())
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                }

                // Below a third of max HP it switches to Escape, for example under 30 HP when
                // maxHp is 90. No code here ever leaves Escape.
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp / 3)
                {
                    m_state = GhostWoodState.Escape;
                }
            }
            else if (m_state == GhostWoodState.Escape)
            {
                if (m_moveType == MonsterAI.MonsterMoveType.None)
                {
                    // In Escape the only pattern it starts is a retreat.
                    beginMoveAwayTargetXAwayYNear(2f);
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            if (m_state == GhostWoodState.Normal || m_state == GhostWoodState.Escape)
            {
                if (doAttack && monsterAnim.isNotInState("unactivated"))
                {
                    float d_2_target = MyMath.Distance(attack_target.position, transform.position);
                    // Melee wins when both of its checks pass. At 2.2 units with a vertical gap of
                    // 0.3, it uses attack0 and a 2-second rate. At 2.2 units with a gap of 0.8, it
                    // falls through to the ranged attack1 with a 3.5-second rate.
                    if (d_2_target < 2.5f && diff_y_abs < 0.5f)
                    {
                        doAttack = false;
                        monsterAnim.attack0();
                        attack_rate = 2f;
                    }
                    else if (d_2_target > 2f && d_2_target < 20f)
                    {
                        doAttack = false;
                        monsterAnim.attack1();
                        // Sends the target through MsgSetupAttackTarget to this object and its
                        // children.
                        BroadcastMessage("MsgSetupAttackTarget", attack_target);
                        attack_rate = 3.5f;
                    }
                    else
                    {
                        // Beyond 20 units, or within 2 units without melee alignment, the retarget
                        // timer drains by an extra twice the frame time on every frame.
                        reset_target_timer -= Time.deltaTime * 2f;
                    }
                }
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The enum is stored as an int next to its timer.
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int savedState;
            // When a key is missing, savedState keeps 0 and the state falls back to Un_Active.
            saveDict.TryGetAttribute("m_state", out savedState);
            m_state = (GhostWoodState)savedState;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
        }
    }
}
