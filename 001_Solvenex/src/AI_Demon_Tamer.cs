/*
 * Drives a demon tamer enemy by overriding the MonsterAI hooks for targeting, movement and attack,
 * each running the base version first and then adding its own rules. Movement only picks a new
 * pattern when no pattern is running. Attack chooses between a close hit (attack0), an explosion
 * cast (attack1) gated by explosion_timer, and a skill. The explosion itself is spawned by
 * EvtBornDemonExplosion at the target's position on the master client. explosion_timer is the only
 * extra state, and it is written to and read from the save object so a restored monster keeps its
 * cooldown.
 */
using Photon.Pun;
using System;
using UnityEngine;
using DrareRix;
using OPS.Obfuscator.Attribute;
using RuntimeBT;

namespace Solvenex
{
    public class AI_Demon_Tamer : MonsterAI
    {
        /// <summary>
        /// Seconds left before attack1 may be chosen again. It counts down in attack() and starts
        /// at 0, so the first explosion is available as soon as the other conditions hold.
        /// </summary>
        float explosion_timer;

        protected override void Start()
        {
            base.Start();
            // Set after base.Start, so it replaces any value the base assigned.
            skill_rate = 5f;
        }

        #region 怪物AI

        protected override void resetTarget()
        {
            base.resetTarget();

            // With no target the nearest hero is taken. With one, a random discovered hero may
            // replace it, and a null result keeps the current target.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform
                );
            }
            else
            {
                Transform t = MyAI.getRandomTransformDiscovered(
                    hero_layer.transform, transform
                );
                if (null != t)
                {
                    attack_target = t;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            // Assigned after base.discoverTarget, so this 3-second value replaces the base's.
            reset_target_time = 3f;
        }

        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // rValue is 0–9, and values 0–1 (20%) rest. Later branches reuse the same roll, so
                // rValue < 6 only matches 2–5 once the earlier checks fail.
                int rValue = UnityEngine.Random.Range(0, 10);
                if (rValue < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if(isTargetMuzzy)
                {
                    beginMoveToTargetYPrefered(2f, 10, 2.5f);
                }
                else if (dist_2_target < 3f)
                {
                    beginMoveAwayTargetXAwayYNear(2f);
                }
                else if (rValue < 6)
                {
                    beginMoveToTargetYPrefered(3f, 5);
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(4f, 5f);
                }
            }

            // Checked outside the None branch, so a blocked monster switches to block movement
            // whatever pattern it was in.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        protected override void attack()
        {
            base.attack();

            // 爆炸计时器
            explosion_timer -= Time.deltaTime;

            // The close hit has priority: it allows 1 unit beyond AttackDis but needs heights
            // within 0.2. Example: a diff_y_abs of 0.8 fails here and falls to the explosion
            // branch, which accepts up to 1.3 but only inside AttackDis.
            if (doAttack && dist_2_target < monster.AttackDis + 1f && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
            {
                // dash attack 0
                doAttack = false;
                turnToTarget();
                monsterAnim.attack0();

                if (UnityEngine.Random.Range(0, 10) < 5)
                    beginRest(UnityEngine.Random.Range(0.3f, 1.0f));
            }
            else if (explosion_timer < 0 &&
                doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 1.3f && monsterAnim.isCanAtk())
            {
                // dash attack 1
                doAttack = false;
                turnToTarget();
                monsterAnim.attack1();
                // Re-arms the explosion for a random 3–5 seconds.
                explosion_timer = UnityEngine.Random.Range(3f, 5f);

                beginRest(UnityEngine.Random.Range(0.3f, 1.0f));
            }

            // 特殊攻击
            if (doSkill && dist_2_target < 2.5f && diff_y_abs < 0.4f && monsterAnim.isCanSkill())
            {
                // The skill test runs whether or not an attack fired above, and it uses its own
                // doSkill flag and a 2.5-unit range.
                doSkill = false;

                monsterAnim.skill();
                turnToTarget();
            }
        }

        [DoNotRename]
        void EvtBornDemonExplosion()
        {
            // Only the master client calls BornExplosion; other clients do nothing here, and a
            // null target skips the spawn.
            if (PhotonNetwork.IsMasterClient && attack_target != null)
            {
                Vector3 pos = attack_target.transform.position;
                pos.y -= 0.01f;
                monster.BornExplosion("demon_power_explode", pos);
            }
        }

        #endregion
        #region LudeoObject
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            // The key must match the one read back in RestoreState.
            saveDict.SetAttribute("explosion_timer", explosion_timer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("explosion_timer", out explosion_timer);
        }
        #endregion
    }
}
