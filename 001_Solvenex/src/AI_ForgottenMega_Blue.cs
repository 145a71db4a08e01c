/*
 * Controls a boss that fires single shots at middle range and, on a cooldown, casts a ring of
 * explosions around the target. attack() picks either the shot (attack0, tagged with the target's
 * NetId through the Extra_DamageObject) or the explosion (attack1). On the master client only,
 * EvtBornExplosion starts a coroutine that spawns explosions one by one on a circle of radius
 * explode_dist around where the target stood. The explode_* fields and reverse_rate shape that
 * ring, and explosion_timer is the saved cooldown.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RuntimeBT;

namespace Solvenex
{
    /// <summary>
    /// blue boss@ai
    /// 爆炸特殊技能固定 attack1
    /// </summary>
    public class AI_ForgottenMega_Blue : MonsterAI
    {
        /// <summary>
        /// Seconds between ring explosions; below float.Epsilon they come one frame apart.
        /// </summary>
        public float explode_interval;
        /// <summary>
        /// Step in degrees between explosions. It must be non-zero because 360 is divided by it.
        /// </summary>
        public int explode_angle;
        public float explode_dist;
        /// <summary>
        /// Chance, compared against a 0–1 random value, that the ring is laid in the negative angle
        /// direction.
        /// </summary>
        public float reverse_rate;

        Extra_DamageObject extra_damage_obj;

        /// <summary>
        /// Counts down on every attack() call and starts at 0, so the first ring can be cast at
        /// once.
        /// </summary>
        float explosion_timer;
        protected override void Start()
        {
            base.Start();
            // Set after base.Start, so it replaces the base value.
            skill_rate = 5;
            extra_damage_obj = GetComponent<Extra_DamageObject>();
        }

        #region 怪物AI

        protected override void resetTarget()
        {
            base.resetTarget();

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

            reset_target_time = 3f;
        }


        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                int rValue = UnityEngine.Random.Range(0, 10);
                if (rValue < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if(isTargetMuzzy)
                {
                    beginMoveToTargetYPrefered(2f, 10, 2.5f);
                }
                else if (dist_2_target < 3.5f)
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

            if (!doAttack || !monsterAnim.isCanAtk())
            {
                return;
            }

            // The shot band runs from half of AttackDis to all of it, for example 5–10 with
            // AttackDis 10, with heights within 0.4.
            if (dist_2_target < monster.AttackDis && dist_2_target > monster.AttackDis * 0.5f && diff_y_abs < 0.4f)
            {
                // A missing target or Creature makes the monster rest without clearing doAttack.
                if (!attack_target)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 2f));
                    return;
                }

                Creature tmp = attack_target.GetComponent<Creature>();
                if (!tmp)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 2f));
                    return;
                }

                doAttack = false;
                turnToTarget();

                // 设置子弹目标
                extra_damage_obj.ExtraObj_Attack_id = tmp.NetId;
                // dash attack 0 
                monsterAnim.attack0();

                if (UnityEngine.Random.Range(0, 10) < 5)
                    beginRest(UnityEngine.Random.Range(0.3f, 1.0f));
            }
            else if (explosion_timer < 0 && dist_2_target < monster.AttackDis * 1.2f && diff_y_abs < 1.5f)
            {
                // dash attack 1
                doAttack = false;
                turnToTarget();
                // This branch is reached only when the shot band fails. It reaches out to 1.2 ×
                // AttackDis and allows up to 1.5 of height difference.
                monsterAnim.attack1();
                // Re-arms the ring for a random 3–5 seconds.
                explosion_timer = UnityEngine.Random.Range(3.0f, 5.0f);

                beginRest(UnityEngine.Random.Range(0.3f, 1.0f));
            }
        }

        void EvtBornExplosion()
        {
            // Only the master client starts the coroutine, and a null target cancels it.
            if (PhotonNetwork.IsMasterClient)
            {
                if (attack_target == null)
                {
                    return;
                }

                StartCoroutine(BornExplosion_Process());
            }
        }

        IEnumerator BornExplosion_Process()
        {
            // Integer division: explode_angle 45 gives 8 explosions, while 100 gives 3 (at 0, 100
            // and 200 degrees), which do not close the ring.
            int count = 360 / explode_angle;
            // The start is a random multiple of the step, for example 0–315 in steps of 45.
            int startAngle = UnityEngine.Random.Range(0, count) * explode_angle;
            int direct = UnityEngine.Random.value < reverse_rate ? -1 : 1;
            WaitForSeconds wait = explode_interval < float.Epsilon ? null : new WaitForSeconds(explode_interval);
            // The position is read once, so the ring stays centred where the target was when it
            // began, even if the target moves.
            Vector3 targetPos = attack_target.transform.position;
            for (int i = 0; i < count; ++i)
            {
                // Angle i = start + i × step × direct, in radians; for example, start 90, step 45
                // and direct -1 give 90, 45, 0 and so on.
                float angle = (startAngle + i * explode_angle * direct) * Mathf.Deg2Rad;
                Vector3 pos = targetPos + explode_dist * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
                pos.y -= 0.01f;
                monster.BornExplosion("madKing_explode", pos);
                // A null wait resumes on the next frame.
                yield return wait;
            }
        }
        #endregion

        #region LudeoObject
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("explosion_timer", explosion_timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("explosion_timer", out explosion_timer);
        }
        #endregion
    }
}
